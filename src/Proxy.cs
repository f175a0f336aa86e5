/*
 * Wraps one proxy entry read from an XML node's name and ip attributes; only name raises
 * PropertyChanged, so later changes to ip are not announced to bindings.
 */
using System.ComponentModel;
using System.Xml;

namespace PrinoLin
{
    class Proxy : INotifyPropertyChanged
    {
        private string _name;
        public string ip { get; set; }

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

        public Proxy(XmlNode data)
        {
            // If the node lacks either attribute, the indexer returns null and this line throws.
            this.name = data.Attributes["name"].Value;
            this.ip = data.Attributes["ip"].Value;
        }
    }
}
