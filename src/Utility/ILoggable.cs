namespace GarviTec.Core.Utility
{
    /// <summary>
    /// A component that logs through GameLogger: LogTag prefixes its messages and EnableLogging
    /// turns them off.
    /// </summary>
    public interface ILoggable
    {
        string LogTag { get; }
        bool EnableLogging { get; }
    }
}
