using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace De.Lantavo.Common
{
    // Naming of type to "ReaderModule" chosen to have a naming convention when the module is part of a bigger object, e.g.
    // "Lantavo.LantavoExtractors.ReaderModules"
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.7.3190.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    [XmlRoot(Namespace = "http://tempuri.org/LantavoXml.xsd", IsNullable = true)]
    [DataContract(Name = "LantavoReaderModule", Namespace = "http://tempuri.org/LantavoXml.xsd")]
    public class LantavoReaderModule : INotifyPropertyChanged
    {
        private string _name;
        [XmlAttribute]
        [DataMember]
        public string Name
        {
            get { return _name; }
            set 
            {
                if (_name != value)
                {
                    if (_name == null || (!_name.Equals(value)))
                    {
                        _name = value;
                        OnPropertyChanged("Name");
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
