/*
 * Carries four colors as bindable properties: the accent, its light and dark variants, and an
 * accent background. Each setter stores the color and raises PropertyChanged under that property's
 * name, so views bound to any one color repaint when it is replaced. Unlike MultiContext, no
 * setter compares the new value with the old one, so assigning an equal color still raises the
 * event.
 */
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace PrinoLin
{
    class Theme : INotifyPropertyChanged
    {
        private Color _AccentColor;
        private Color _AccentColorLight;
        private Color _AccentColorDark;
        private Color _AccentBackground;
        public Color AccentColor 
        {
            get { return _AccentColor; }
            set
            {
                _AccentColor = value;
                NotifyPropertyChanged("AccentColor");
            }
        }

        public Color AccentColorLight 
        { 
            get { return _AccentColorLight; }
            set
            {
                _AccentColorLight = value;
                NotifyPropertyChanged("AccentColorLight");
            }
        }

        public Color AccentColorDark
        {
            get { return _AccentColorDark; }
            set
            {
                _AccentColorDark = value;
                NotifyPropertyChanged("AccentColorDark");
            }
        }
        
        public Color AccentBackground 
        {
            get { return _AccentBackground; }
            set
            {
                _AccentBackground = value;
                NotifyPropertyChanged("AccentBackground");
            }
        }
  
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            // The local copy keeps the null check and the invocation on the same delegate, even if
            // a subscriber detaches in between.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
