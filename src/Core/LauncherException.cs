namespace Lorrerio.Launcher.Core;

/// <summary>The launcher's own error. Its message is written for the user and shown as it is.</summary>
public sealed class LauncherException(string message, Exception? inner) : Exception(message, inner);
