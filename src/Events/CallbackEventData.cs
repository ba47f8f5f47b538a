/*
 * Serializable record pairing a message string with an integer that defaults to zero when omitted.
 */
namespace GarviTec.Core.Events
{
    [System.Serializable]
    public class CallbackEventData
    {
        public string message;
        public int value;

        public CallbackEventData(string message, int value = 0)
        {
            this.message = message;
            this.value = value;
        }
    }
}
