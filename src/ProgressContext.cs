using System.Collections.Generic;

/// <summary>
/// Keeps the open progress items as a stack whose last entry is Current, and raises Changed with
/// that item on every create, change and end.
/// </summary>
public class ProgressContext
{
    private readonly List<IProgress> open = new List<IProgress>();

    public event ProgressContextEventHandler Changed;

    public IProgress Current
    {
        get
        {
            lock (open)
            {
                return open.Count == 0 ? null : open[open.Count - 1];
            }
        }
    }

    public IProgress Create(string message, int count)
    {
        var progress = new ContextProgress(this, message, count);
        lock (open)
        {
            open.Add(progress);
            OnChanged();
        }

        return progress;
    }

    internal void End(IProgress progress)
    {
        lock (open)
        {
            if (open.Remove(progress))
            {
                OnChanged();
            }
        }
    }

    internal void OnChanged()
    {
        lock (open)
        {
            // Changed is raised inside the lock, which the same thread re-enters in Current, so
            // events arrive one at a time, each with the Current of that moment.
            Changed?.Invoke(this, new ProgressContextEventArgs(Current));
        }
    }
}
