/*
 * Holds one name/value pair read from an XML node's attributes and announces changes to either one
 * through PropertyChanged, so a bound view updates when the value is edited.
 */
using System.Windows;
using System.Xml;
using System.ComponentModel;

namespace PrinoLin
{
    class Setting : INotifyPropertyChanged
    {
        private string _value;
        private string _name;

        public string value
        {
            get
            {
                return _value;
            }
            set
            {
                // The event fires on every assignment, even when the new string equals the old
                // one.
                _value = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("value"));
            }
        }

        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("name"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Setting(XmlNode data)
        {
            // No handler can be attached before the constructor returns, so the events raised here
            // reach no one; a missing attribute throws.
            this.name = data.Attributes["name"].Value;
            this.value = data.Attributes["value"].Value;
        }
    }
}
