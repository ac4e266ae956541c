/*
 * Runs a command's Run body through the Task Parallel Library. Start schedules a new task with the
 * stored creation options, Join waits on that task up to the timeout, and Dispose releases it.
 */
using System;
using System.Threading.Tasks;

namespace CommandManager {
  // A command that will use the Task Parallel Library to
  // schedule itself.
  public abstract class TaskCommand : Command, IDisposable {
    private bool _disposed = false;
    protected Task task;

    protected TaskCreationOptions options;

    public TaskCommand(string name, TaskCreationOptions options)
        : base(name) {
      this.options = options;
    }

    public TaskCommand(string name)
      : base(name) {
      this.options = TaskCreationOptions.LongRunning;
    }

    public Task GetTask() {
      return task;
    }

    public override void Start() {
      // The running flag is set inside the task, so it turns true only when the scheduler begins
      // the delegate, just before Run; each call replaces the task.
      task = Task.Factory.StartNew(() => {
        running = true;
        Run();
      }, options);
    }

    /// <summary>
    /// Start must come first, because the task stays null until then.
    /// </summary>
    public override bool Join(int timeout = int.MaxValue) {
      return task.Wait(timeout);
    }

    #region Dispose Pattern
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      if (!_disposed) {
        if (disposing && task != null) {
          task.Dispose();
        }
      }

      _disposed = true;
    }

    ~TaskCommand() {
      Dispose(false);
    }
    #endregion
  }
}
