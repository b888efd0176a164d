using System;
using System.Xml;
using System.Xml.Serialization;

namespace De.Lantavo.Common.Model
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.7.3190.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    [System.Runtime.Serialization.DataContract(Name = "LantavoBidiStateContainer", Namespace = "http://tempuri.org/LantavoXml.xsd")]
    public class LantavoBidiStateContainer : System.ComponentModel.INotifyPropertyChanged
    {
        public const string StatePropertyName = "State";

        private LantavoBidiState _state;
        
        private string _interfaceVersion;
        private LantavoUpdateMode _updateMode = LantavoUpdateMode.Bidi;

        /// <summary>
        /// Tests if this instance has exactly the same values as another instance.
        /// </summary>
        public bool ValueEquals(LantavoBidiStateContainer other)
        {
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            if (!string.Equals(this.InterfaceVersion, other.InterfaceVersion, StringComparison.Ordinal))
            {
                return false;
            }

            if (this.State != other.State)
            {
                return false;
            }


            if (this.UpdateMode != other.UpdateMode)
            {
                return false;
            }

            return true;
        }

        public void Merge(LantavoBidiStateContainer other, LantavoUpdateMode updateMode)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            if (this.UpdateMode == updateMode)
            {
                this.InterfaceVersion = other.InterfaceVersion;
                this.State = other.State;
            }
        }
        public void ResetContent(LantavoUpdateMode updateMode)
        {
            if (this.UpdateMode == updateMode)
            {
                this.InterfaceVersion = String.Empty;
                this.State = LantavoBidiState.Unknown;
            }
        }

        #region LantavoBidiStateContainer

        [System.Runtime.Serialization.DataMember()]
        public LantavoBidiState State
        {
            get
            {
                return this._state;
            }
            set
            {
                if ((this._state.Equals(value) != true))
                {
                    this._state = value;
                    this.OnPropertyChanged(LantavoBidiStateContainer.StatePropertyName);
                }
            }
        }
        [System.Runtime.Serialization.DataMember()]
        public string InterfaceVersion
        {
            get
            {
                return this._interfaceVersion;
            }
            set
            {
                if (this._interfaceVersion != value)
                {
                    if (((this._interfaceVersion == null) 
                                || (this._interfaceVersion.Equals(value) != true)))
                    {
                        this._interfaceVersion = value;
                        this.OnPropertyChanged("InterfaceVersion");
                    }
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(LantavoUpdateMode.Bidi)]
        [System.Runtime.Serialization.DataMember()]
        public LantavoUpdateMode UpdateMode
        {
            get
            {
                return this._updateMode;
            }
            set
            {
                if ((this._updateMode.Equals(value) != true))
                {
                    this._updateMode = value;
                    this.OnPropertyChanged("UpdateMode");
                }
            }
        }

        #endregion  // LantavoBidiStateContainer

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if ((handler != null))
            {
                // base not required
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion  // INotifyPropertyChanged Members
    }
}
