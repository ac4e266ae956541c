using System;
using System.Threading;

namespace CommandManager {
  public abstract class Command {
    /// <summary>
    /// Raised atomically, so commands constructed concurrently still get Ids of their own.
    /// </summary>
    protected static volatile int refCount = 0;
    protected volatile bool running = false;

    protected string Name { get; set; }
    protected int Id { get; set; }

    public Command(string name) {
      Name = name;
      Id = Interlocked.Increment(ref Command.refCount) - 1;
      running = false;
    }

    // Start needs to set running to true before the computational
    // part of the command begins.
    public abstract void Start();
    public abstract bool Join(int timeout = int.MaxValue);
    protected abstract void Run();

    public abstract void RouteEvents(Object client);
    public abstract void UnrouteEvents(Object client);

    public override bool Equals(Object obj) {
      // Equality is by Id alone, so the manager's Remove drops the first command with the same Id.
      if ((obj is Command) && ((Command)obj).Id == this.Id) {
        return true;
      }

      return false;
    }
  }
}
