/*
 * Holds the placement settings (anchor roll, automatic rotation and maximum wastage) as a bindable
 * object. It can be serialized as XML attributes or through DataContract, and Merge takes over
 * another instance's values.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
	[Serializable(), 
    DebuggerStepThrough(), 
    System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0"),
	System.ComponentModel.DesignerCategoryAttribute("code"), 
    XmlType(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [DataContract(Name = "LantavoPlacement", Namespace = "http://tempuri.org/LantavoXml.xsd")]
    public class LantavoPlacement : INotifyPropertyChanged
	{
        private LantavoAnchorRoll _anchorRoll;
        private LantavoAutoRotation _autoRotation;
        private double _maximumWastage;

        /// <summary>
        /// Copies all three values through the setters, so change events fire only for values that
        /// differ. A null argument throws.
        /// </summary>
        public void Merge(LantavoPlacement other)
        {
            if (other == null) throw new ArgumentNullException("other");
            AnchorRoll = other.AnchorRoll;
            AutoRotation = other.AutoRotation;
            MaximumWastage = other.MaximumWastage;
        }

        /// <summary>
        /// These defaults match the DefaultValue attributes, which XmlSerializer uses to omit
        /// attributes that hold the default value.
        /// </summary>
        public LantavoPlacement()
        {
            _anchorRoll = LantavoAnchorRoll.Left;
            _autoRotation = LantavoAutoRotation.FastPrint;
            _maximumWastage = 0.0;
        }

		[XmlAttribute]
		[DefaultValue(LantavoAnchorRoll.Left)]
        [DataMember]
        public LantavoAnchorRoll AnchorRoll
        {
            get { return _anchorRoll; }
            set
            {
                if (!_anchorRoll.Equals(value))
                {
                    _anchorRoll = value;
                    OnPropertyChanged("AnchorRoll");
                }
            }
        }

		[XmlAttribute]
		[DefaultValue(LantavoAutoRotation.FastPrint)]
        [DataMember]
        public LantavoAutoRotation AutoRotation
        {
            get { return _autoRotation; }
            set
            {
                if (!_autoRotation.Equals(value))
                {
                    _autoRotation = value;
                    OnPropertyChanged("AutoRotation");
                }
            }
        }

		[XmlAttribute]
		[DefaultValue(0d)]
        [DataMember]
        public double MaximumWastage
        {
            get { return _maximumWastage; }
            set
            {
                // double.Equals treats NaN as equal to NaN, so assigning NaN again raises no
                // event, unlike the != operator.
                if (!_maximumWastage.Equals(value))
                {
                    _maximumWastage = value;
                    OnPropertyChanged("MaximumWastage");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
		
		public virtual void OnPropertyChanged(string propertyName)
		{
			// The handler is copied to a local first so that an unsubscribe between the null check
			// and the call cannot make it null.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
