/// <summary>
/// Lets a type expose the ProgressContext through which it reports progress.
/// </summary>
public interface IHasProgressContext
{
    ProgressContext ProgressContext { get; }
}
