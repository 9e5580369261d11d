/*
 * Plain data holder for one message: its text, display time and history flag.
 */
namespace Ixmezo
{
    public class MessageData
    {
        public string _messageContent;
        public float _displayTime;
        public bool _shouldBeKeptInHistory;
    }
}
