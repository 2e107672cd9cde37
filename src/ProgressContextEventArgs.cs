/*
 * Carries the context's Current at raise time; null means nothing is open.
 */
using System;

public class ProgressContextEventArgs : EventArgs
{
    public ProgressContextEventArgs(IProgress progress)
    {
        Progress = progress;
    }

    public IProgress Progress { get; }
}
