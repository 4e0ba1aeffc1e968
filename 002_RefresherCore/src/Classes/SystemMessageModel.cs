/*
 * Message model that adds a numeric id, a title, a text and accept and cancel labels to the
 * inherited Id and Name, with every setter going through SetProperty.
 */
namespace RefresherCore.Classes
{
    public class SystemMessageModel : BaseMessageModel
    {
        /// <summary>
        /// This int is separate from the inherited string Id, and the two exist side by side.
        /// </summary>
        private int _messageId;
        private string _title;
        private string _message;

        private string _accept;
        private string _cancel;

        public int MessageId
        {
            get { return _messageId; }
            set
            {
                // SetProperty's result is ignored here, unlike in BaseMessageModel.Name, which
                // uses it to decide on a further notification.
                SetProperty(ref _messageId, value, () => MessageId);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value, () => Title);
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                SetProperty(ref _message, value, () => Message);
            }
        }

        public string Accept
        {
            get { return _accept; }
            set
            {
                SetProperty(ref _accept, value, () => Accept);
            }
        }

        public string Cancel
        {
            get { return _cancel; }
            set
            {
                SetProperty(ref _cancel, value, () => Cancel);
            }
        }
    }
}
