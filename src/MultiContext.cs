/*
 * Holds the current Game, User and Theme as one bindable object, and raises PropertyChanged with
 * the property's name whenever one of them is replaced by a different instance.
 */
using System.ComponentModel;

namespace PrinoLin
{
    class MultiContext : INotifyPropertyChanged
    {
        private Game _Game;
        public Game Game
        {
            get { return _Game; }
            set 
            {
                // Assigning the value already held raises no event, so setting the same object
                // again does not make bound views refresh.
                if (_Game == value) return;
                _Game = value; 
                NotifyPropertyChanged("Game");
            }
        }
        private User _User;
        public User User
        {
            get { return _User; }
            set
            {
                if (_User == value) return;
                _User = value;
                NotifyPropertyChanged("User");
            }
        }
        private Theme _Theme;
        public Theme Theme
        {
            get { return _Theme; }
            set
            {
                if (_Theme == value) return;
                _Theme = value;
                NotifyPropertyChanged("Theme");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate first means that a handler detaching between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
