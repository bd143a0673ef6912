/// <summary>
/// Callback with one flag: true when the state operation succeeded.
/// </summary>
public delegate void SaveStateCompleted(bool success);
