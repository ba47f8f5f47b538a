namespace GarviTec.Core.Events
{
    /// <summary>
    /// The value of an event that carries nothing.
    /// </summary>
    [System.Serializable]
    public struct Void
    {
    }
}
