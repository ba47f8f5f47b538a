namespace GarviTec.Core.Utility
{
    /// <summary>
    /// GameLogger under the name the ScriptableObjects use; an ISOLoggable is an ILoggable, so the
    /// same methods serve both.
    /// </summary>
    public class SOLogger : GameLogger
    {
    }
}
