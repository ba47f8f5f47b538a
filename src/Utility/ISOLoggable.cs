namespace GarviTec.Core.Utility
{
    /// <summary>
    /// The ScriptableObject form of ILoggable, for assets that log through SOLogger.
    /// </summary>
    public interface ISOLoggable : ILoggable
    {
    }
}
