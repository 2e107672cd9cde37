/*
 * Disposable progress reporter holding a message, a current step out of Count, and a float
 * progress.
 */
using System;

public interface IProgress : IDisposable
{
    void SetMessage(string message);
    void Step(string message = null);
    string Message { get; }
    int CurrentStep { get; }
    int Count { get; }
    float Progress { get; }
    void SetProgress(int step);
}
