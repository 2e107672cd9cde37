/// <summary>
/// One progress item of a ProgressContext: each change raises the context's Changed event, and
/// Dispose removes the item from the context.
/// </summary>
public class ContextProgress : IProgress
{
    private readonly ProgressContext context;

    public ContextProgress(ProgressContext context, string message, int count)
    {
        this.context = context;
        Message = message;
        Count = count;
    }

    public string Message { get; private set; }
    public int CurrentStep { get; private set; }
    public int Count { get; }
    /// <summary>
    /// One step of four gives 0.25; a Count of 0 gives 0 instead of dividing by zero.
    /// </summary>
    public float Progress => Count == 0 ? 0 : (float)CurrentStep / Count;

    public void SetMessage(string message)
    {
        Message = message;
        context.OnChanged();
    }

    public void Step(string message = null)
    {
        CurrentStep++;
        if (message != null)
        {
            Message = message;
        }

        context.OnChanged();
    }

    public void SetProgress(int step)
    {
        CurrentStep = step;
        context.OnChanged();
    }

    public void Dispose()
    {
        context.End(this);
    }
}
