/*
 * Base for messages sent through IMessenger, carrying an Id and a Name and raising change
 * notifications through ObservableObject when either changes.
 */
using System.Linq.Expressions;
using RefresherCore.Interfaces;

namespace RefresherCore.Classes
{
    public class BaseMessageModel : ObservableObject, IMessage
    {
        private string _id;
        private string _name;

        public string Id
        {
            get { return _id; }
            set
            {
                // Returning early on an equal value means a same-value assignment raises no change
                // notification.
                if (_id == value) return;

                _id = value;
                NotifyPropertyChanged(() => Id);
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (SetProperty(ref _name, value, () => Name))
                {
                    NotifyPropertyChanged(() => Name);
                }
            }
        }
    }
}
