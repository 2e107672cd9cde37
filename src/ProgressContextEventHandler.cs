/// <summary>
/// Signature for ProgressContext events, passing the sending context and its arguments.
/// </summary>
public delegate void ProgressContextEventHandler(ProgressContext sender, ProgressContextEventArgs args);
