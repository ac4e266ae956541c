/*
 * Runs a command's Run body on a background thread created once at construction, so each instance
 * can start only once; Join waits on that thread up to the timeout.
 */
using System.Threading;

namespace CommandManager {
  public abstract class ThreadCommand : Command {
    protected Thread thread;

    public ThreadCommand(string name) : base(name) {
      thread = new Thread(Run);
      thread.IsBackground = true;
    }

    public override void Start() {
      thread.Start();
    }

    public override bool Join(int timeout = int.MaxValue) {
      return thread.Join(timeout);
    }
  }
}
