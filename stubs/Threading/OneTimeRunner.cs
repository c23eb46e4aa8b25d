// Stand-in for the Galralin framework's OneTimeRunner: runs its action once per instance, thread-safe.
namespace Ixtetor.Galralin.Threading;

public class OneTimeRunner
{
    private readonly object _lock = new();
    private volatile bool _done;

    public void Run(Action action)
    {
        if (_done)
        {
            return;
        }

        lock (_lock)
        {
            if (!_done)
            {
                action();
                _done = true;
            }
        }
    }
}
