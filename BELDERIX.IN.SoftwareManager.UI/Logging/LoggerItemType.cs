namespace BELDERIX.IN.SoftwareManager.UI.Logging;

/// <summary>
/// The kind of a log entry.
/// </summary>
public enum LoggerItemType
{
    Information,
    Warning,
    Error,
    Exception
}
