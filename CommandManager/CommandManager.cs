using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EventManager;

namespace CommandManager {
  public class CommandManager {
    public static CommandManager Instance { get { return instance; } }

    private static readonly CommandManager instance = new CommandManager();

    /// <summary>
    /// Each entry is one batch; a batch is only dequeued once every command of the previous batch
    /// has been joined and removed.
    /// </summary>
    private ConcurrentQueue<IList<Command>> commandQueue =
      new ConcurrentQueue<IList<Command>>();
    /// <summary>
    /// Also used as the lock object guarding itself, so it must never be reassigned.
    /// </summary>
    private IList<Command> currentCommands = new List<Command>();
    private Dictionary<Command, Object> commandMasters =
      new Dictionary<Command, Object>();

    private Thread managerThread;
    private volatile bool _running;

    private CommandManager() {
      managerThread = new Thread(Run);
      managerThread.IsBackground = true;
      managerThread.Name = "Command Manager Thread";
      _running = true;
      managerThread.Start();
    }

    ~CommandManager() {
      Stop();
    }

    public void EnqueueCommand(Command command, Object client) {
      IList<Command> commands = new List<Command>();
      commands.Add(command);
      commandQueue.Enqueue(commands);
    }

    public void EnqueueCommands(IList<Command> commands, Object client) {
      commandQueue.Enqueue(commands);
    }

    /// <summary>
    /// Joins the batch now running instead of waiting in the queue; no started event is posted for
    /// commands added this way. As in Run, the command is started before it is listed, so the
    /// manager thread never joins a command that has not started.
    /// </summary>
    public void AddCommandToCurrentBatch(Command command, Object client) {
      lock (currentCommands) {
        command.Start();
        currentCommands.Add(command);
      }
    }

    private void FireCommandStartedEvent(Command command) {
      ComunicationEventManager.Instance.PostMessage(new CommandEventMessage(CommandManagementEventType.CommandStarted, command));
    }

    private void FireCommandCanceledEvent(Command command) {
      ComunicationEventManager.Instance.PostMessage(new CommandEventMessage(CommandManagementEventType.CommandCanceled, command));
    }

    private void FireCommandEndedEvent(Command command) {
      ComunicationEventManager.Instance.PostMessage(new CommandEventMessage(CommandManagementEventType.CommandEnded, command));
    }

    /// <summary>
    /// Each pass joins every current command for at most 10 ms and then sleeps 50 ms, so a finished
    /// command is noticed within roughly 60 ms.
    /// </summary>
    private void Run() {
      bool shouldJoin = false;
      while (_running) {
        // Pick up the next queue off of the queue of queues.
        // Add all of the commands inside to our list.
        // Start each of the commands.
        // For this chunk of commands, perform a join.
        // When the join completes
        //   Realize that this batch of commands is done.
        //   Delete the batched commands.

        lock (currentCommands) {
          if (currentCommands.Count == 0) {
            IList<Command> commands;
            // When the queue is empty, shouldJoin stays false and the pass only sleeps.
            shouldJoin = commandQueue.TryDequeue(out commands);

            if (shouldJoin) {
              foreach (var command in commands) {
                command.Start();
                currentCommands.Add(command);
                FireCommandStartedEvent(command);
              }
            }
          } else {
            // Commands are still unfinished, so no new batch is taken until they all end.
            shouldJoin = true;
          }
        }

        if (shouldJoin) {
          Command[] localCommandBatch = null;
          lock (currentCommands) {
            // A snapshot lets the joins below wait without holding the lock, so commands added
            // meanwhile are picked up on the next pass.
            localCommandBatch = currentCommands.ToArray();
          }
          
          Parallel.ForEach(localCommandBatch, command => {
            // A command not finished within 10 ms stays in the list and is retried on the next
            // pass.
            if (command.Join(10)) {
              FireCommandEndedEvent(command);
              lock (currentCommands) {
                currentCommands.Remove(command);
              }
            }
          });
        }

        Thread.Sleep(50);
      }
    }

    /// <summary>
    /// Blocks until the running pass and its sleep finish; a command still unfinished is abandoned,
    /// not joined.
    /// </summary>
    public void Stop() {
      _running = false;
      managerThread.Join();
    }
  }
}
