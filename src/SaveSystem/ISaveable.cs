namespace GarviTec.Core.SaveSystem
{
    /// <summary>
    /// State that SaveManagerSO keeps in save.json under SaveKey.
    /// </summary>
    public interface ISaveable
    {
        string SaveKey { get; }
        object CaptureState();
        void RestoreState(object state);
    }
}
