using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary> The game's analytics events; each event is logged with its value </summary>
    public static class Statistics
    {
        public static void SetEvent(string _event, string _value)
        {
            Debug.Log("Statistics: " + _event + " " + _value);
        }
    }
}
