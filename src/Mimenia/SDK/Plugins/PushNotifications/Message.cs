namespace Mimenia.SDK.Plugins.PushNotifications
{
    /// <summary>
    /// A local notification to schedule: its id (a newer one with the same id replaces it), the
    /// seconds from now until it shows, and the localisation key of its text.
    /// </summary>
    public class Message
    {
        public Message(string _id, int _seconds, string _textKey)
        {
        }
    }
}
