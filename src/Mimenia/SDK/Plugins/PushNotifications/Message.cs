namespace Mimenia.SDK.Plugins.PushNotifications
{
    /// <summary>
    /// A local notification to schedule: its id (a newer one with the same id replaces it), the
    /// seconds from now until it shows, and the localisation key of its text.
    /// </summary>
    public class Message
    {
        public readonly string Id;
        public readonly int Seconds;
        public readonly string TextKey;

        public Message(string _id, int _seconds, string _textKey)
        {
            Id = _id;
            Seconds = _seconds;
            TextKey = _textKey;
        }
    }
}
