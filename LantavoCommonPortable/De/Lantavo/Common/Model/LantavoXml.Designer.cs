namespace De.Lantavo.Common.Model {
    using System;
    using System.Xml.Serialization;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;
    using System.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [XmlRootAttribute("Howto", Namespace="http://tempuri.org/LantavoXml.xsd", IsNullable=false)]
    [DataContractAttribute(Name="LantavoHowto", Namespace="http://tempuri.org/LantavoXml.xsd")]
    public class LantavoHowto : System.ComponentModel.INotifyPropertyChanged {
        
        [field: System.NonSerializedAttribute()]
        private System.Collections.Generic.List<long> _cECallCodesAsLongValues;
        
        private De.Lantavo.Common.LantavoHeader _header;

        private LantavoHowToGroup _group;
        
        private ObservableCollection<LantavoTextWithLanguage> _category;
        
        private ObservableCollection<LantavoTextWithLanguage> _name;
        
        private string _iconPathData;
        
        private ObservableCollection<string> _deviceIds;
        
        private ObservableCollection<string> _cECallCodes;
        
        private ObservableCollection<string> _jamCodes;
        
        private ObservableCollection<string> _doorOpenCodes;
        
        private ObservableCollection<LantavoStep> _steps;
        
        [System.NonSerializedAttribute()]
        private long? _jamCodesAsFlexEnum;
        
        [System.NonSerializedAttribute()]
        private long? _doorOpenCodesAsFlexEnum;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.Collections.Generic.List<long> CECallCodesAsLongValues {
            get {
                if (this._cECallCodesAsLongValues == null) {
                    try {
                        this._cECallCodesAsLongValues = new System.Collections.Generic.List<long>(this.CECallCodes.Select(x => Convert.ToInt64(x.Remove(0,2),16)));
                    } catch (ArgumentOutOfRangeException) {
                    } catch (FormatException) {
                    } catch (OverflowException) {
                    } catch (ArgumentNullException) {
                    } catch (ArgumentException) {
                    } finally {
                        this._cECallCodesAsLongValues ??= new System.Collections.Generic.List<long>(); 
                    }
                    
                }
                return this._cECallCodesAsLongValues;
            }
        }


        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long JamCodesAsFlexEnum {
            get {
                if (this._jamCodesAsFlexEnum == null) {
                    try {
                        this._jamCodesAsFlexEnum = this.JamCodes.Sum(x => Convert.ToInt64(x.Remove(0,2),16));
                    } catch (ArgumentOutOfRangeException) {
                    } catch (FormatException) {
                    } catch (OverflowException) {
                    } catch (ArgumentNullException) {
                    } catch (ArgumentException) {
                    } finally {
                        this._jamCodesAsFlexEnum ??= 0; 
                    }
                }
                return this._jamCodesAsFlexEnum.Value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long DoorOpenCodesAsFlexEnum {
            get {
                if (this._doorOpenCodesAsFlexEnum == null) {
                    try {
                        this._doorOpenCodesAsFlexEnum = this.DoorOpenCodes.Sum(x => Convert.ToInt64(x.Remove(0, 2), 16));
                    } catch (ArgumentOutOfRangeException) {
                    } catch (FormatException) {
                    } catch (OverflowException) {
                    } catch (ArgumentNullException) {
                    } catch (ArgumentException) {
                    } finally {
                        this._doorOpenCodesAsFlexEnum ??= 0; 
                    }
                    
                }
                return this._doorOpenCodesAsFlexEnum.Value;
            }
        }
        
        public LantavoHowto() {
            this._steps = new ObservableCollection<LantavoStep>();
            this._name = new ObservableCollection<LantavoTextWithLanguage>();
            this._header = new De.Lantavo.Common.LantavoHeader();
        }
        
        [DataMember()]
        public De.Lantavo.Common.LantavoHeader Header {
            get {
                return this._header;
            }
            set {
                if ((object.ReferenceEquals(this._header, value) == true)) {
                    return;
                }
                if (((this._header == null) 
                            || (this._header.Equals(value) != true))) {
                    this._header = value;
                    this.OnPropertyChanged("Header");
                }
            }
        }
        
        [DataMember()]
        public LantavoHowToGroup Group {
            get {
                return this._group;
            }
            set {
                if ((this._group.Equals(value) != true)) {
                    this._group = value;
                    this.OnPropertyChanged("Group");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Category")]
        [DataMember()]
        public ObservableCollection<LantavoTextWithLanguage> Category {
            get {
                return this._category;
            }
            set {
                if ((object.ReferenceEquals(this._category, value) == true)) {
                    return;
                }
                if (((this._category == null) 
                            || (this._category.Equals(value) != true))) {
                    this._category = value;
                    this.OnPropertyChanged("Category");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        [DataMember()]
        public ObservableCollection<LantavoTextWithLanguage> Name {
            get {
                return this._name;
            }
            set {
                if ((object.ReferenceEquals(this._name, value) == true)) {
                    return;
                }
                if (((this._name == null) 
                            || (this._name.Equals(value) != true))) {
                    this._name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }
        
        [DataMember()]
        public string IconPathData {
            get {
                return this._iconPathData;
            }
            set {
                if ((object.ReferenceEquals(this._iconPathData, value) == true)) {
                    return;
                }
                if (((this._iconPathData == null) 
                            || (this._iconPathData.Equals(value) != true))) {
                    this._iconPathData = value;
                    this.OnPropertyChanged("IconPathData");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DeviceIds")]
        [DataMember()]
        public ObservableCollection<string> DeviceIds {
            get {
                return this._deviceIds;
            }
            set {
                if ((object.ReferenceEquals(this._deviceIds, value) == true)) {
                    return;
                }
                if (((this._deviceIds == null) 
                            || (this._deviceIds.Equals(value) != true))) {
                    this._deviceIds = value;
                    this.OnPropertyChanged("DeviceIds");
                }
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Code", IsNullable=false)]
        [DataMember()]
        public ObservableCollection<string> CECallCodes {
            get {
                return this._cECallCodes;
            }
            set {
                if ((object.ReferenceEquals(this._cECallCodes, value) == true)) {
                    return;
                }
                if (((this._cECallCodes == null) 
                            || (this._cECallCodes.Equals(value) != true))) {
                    this._cECallCodes = value;
                    this.OnPropertyChanged("CECallCodes");
                }
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Code", IsNullable=false)]
        [DataMember()]
        public ObservableCollection<string> JamCodes {
            get {
                return this._jamCodes;
            }
            set {
                if ((object.ReferenceEquals(this._jamCodes, value) == true)) {
                    return;
                }
                if (((this._jamCodes == null) 
                            || (this._jamCodes.Equals(value) != true))) {
                    this._jamCodes = value;
                    this.OnPropertyChanged("JamCodes");
                }
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Code", IsNullable=false)]
        [DataMember()]
        public ObservableCollection<string> DoorOpenCodes {
            get {
                return this._doorOpenCodes;
            }
            set {
                if ((object.ReferenceEquals(this._doorOpenCodes, value) == true)) {
                    return;
                }
                if (((this._doorOpenCodes == null) 
                            || (this._doorOpenCodes.Equals(value) != true))) {
                    this._doorOpenCodes = value;
                    this.OnPropertyChanged("DoorOpenCodes");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Steps")]
        [DataMember()]
        public ObservableCollection<LantavoStep> Steps {
            get {
                return this._steps;
            }
            set {
                if ((object.ReferenceEquals(this._steps, value) == true)) {
                    return;
                }
                if (((this._steps == null) 
                            || (this._steps.Equals(value) != true))) {
                    this._steps = value;
                    this.OnPropertyChanged("Steps");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        public virtual void OnPropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler = this.PropertyChanged;
            if ((propertyChangedHandler != null)) {
                propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [DataContractAttribute(Name="LantavoTextWithLanguage", Namespace="http://tempuri.org/LantavoXml.xsd")]
    public class LantavoTextWithLanguage : System.ComponentModel.INotifyPropertyChanged {
        
        private string _body;
        
        private string _languageId;

        [DataMember()]
        public string Body {
            get {
                return this._body;
            }
            set {
                if ((object.ReferenceEquals(this._body, value) == true)) {
                    return;
                }
                if (((this._body == null) 
                            || (this._body.Equals(value) != true))) {
                    this._body = value;
                    this.OnPropertyChanged("Body");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        [DataMember()]
        public string LanguageId {
            get {
                return this._languageId;
            }
            set {
                if ((object.ReferenceEquals(this._languageId, value) == true)) {
                    return;
                }
                if (((this._languageId == null) 
                            || (this._languageId.Equals(value) != true))) {
                    this._languageId = value;
                    this.OnPropertyChanged("LanguageId");
                }
            }
        }

        public static string? GetLocalizedText(System.Collections.Generic.IEnumerable<LantavoTextWithLanguage>? allTexts, string languageId) {
            if (allTexts != null && allTexts.Any()) {
                LantavoTextWithLanguage? result = allTexts.FirstOrDefault(x => !string.IsNullOrEmpty(x.LanguageId) && x.LanguageId.StartsWith(languageId, StringComparison.OrdinalIgnoreCase));
                if (result == null) {
                    string baseLanguage = languageId.Substring(0, 2);
                    result = allTexts.FirstOrDefault(x => !string.IsNullOrEmpty(x.LanguageId) && x.LanguageId.StartsWith(baseLanguage, StringComparison.OrdinalIgnoreCase));
                }
                if (result == null) {
                    result = allTexts.FirstOrDefault(x => string.IsNullOrEmpty(x.LanguageId));
                }
                if (result == null) {
                    result = allTexts.FirstOrDefault(x => x.LanguageId == "en-US");
                }
                if (result == null) {
                    result = allTexts.First();
                }
                return result.Body;
            } else {
                return null;
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        public virtual void OnPropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler = this.PropertyChanged;
            if ((propertyChangedHandler != null)) {
                propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [DataContractAttribute(Name="LantavoStep", Namespace="http://tempuri.org/LantavoXml.xsd")]
    public class LantavoStep : System.ComponentModel.INotifyPropertyChanged {
        
        private string _imageFileName;
        
        private ObservableCollection<LantavoTextWithLanguage> _text;
        
        private int _id;
        
        public LantavoStep() {
            this._text = new ObservableCollection<LantavoTextWithLanguage>();
        }
        
        [DataMember()]
        public string ImageFileName {
            get {
                return this._imageFileName;
            }
            set {
                if ((object.ReferenceEquals(this._imageFileName, value) == true)) {
                    return;
                }
                if (((this._imageFileName == null) 
                            || (this._imageFileName.Equals(value) != true))) {
                    this._imageFileName = value;
                    this.OnPropertyChanged("ImageFileName");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Text")]
        [DataMember()]
        public ObservableCollection<LantavoTextWithLanguage> Text {
            get {
                return this._text;
            }
            set {
                if ((object.ReferenceEquals(this._text, value) == true)) {
                    return;
                }
                if (((this._text == null) 
                            || (this._text.Equals(value) != true))) {
                    this._text = value;
                    this.OnPropertyChanged("Text");
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
        [DataMember()]
        public int Id {
            get {
                return this._id;
            }
            set {
                if ((this._id.Equals(value) != true)) {
                    this._id = value;
                    this.OnPropertyChanged("Id");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        public virtual void OnPropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler = this.PropertyChanged;
            if ((propertyChangedHandler != null)) {
                propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/LantavoXml.xsd", IsNullable=true)]
    [DataContractAttribute(Name="LantavoCECallCodes", Namespace="http://tempuri.org/LantavoXml.xsd")]
    public class LantavoCECallCodes : System.ComponentModel.INotifyPropertyChanged {
        
        private ObservableCollection<string> _code;
        
        public LantavoCECallCodes() {
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Code")]
        [DataMember()]
        public ObservableCollection<string> Code {
            get {
                return this._code;
            }
            set {
                if ((object.ReferenceEquals(this._code, value) == true)) {
                    return;
                }
                if (((this._code == null) 
                            || (this._code.Equals(value) != true))) {
                    this._code = value;
                    this.OnPropertyChanged("Code");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        public virtual void OnPropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler = this.PropertyChanged;
            if ((propertyChangedHandler != null)) {
                propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/LantavoXml.xsd", IsNullable=true)]
    [DataContractAttribute(Name="LantavoJamCodes", Namespace="http://tempuri.org/LantavoXml.xsd")]
    public class LantavoJamCodes : System.ComponentModel.INotifyPropertyChanged {
        
        private ObservableCollection<string> _code;
        
        public LantavoJamCodes() {
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Code")]
        [DataMember()]
        public ObservableCollection<string> Code {
            get {
                return this._code;
            }
            set {
                if ((object.ReferenceEquals(this._code, value) == true)) {
                    return;
                }
                if (((this._code == null) 
                            || (this._code.Equals(value) != true))) {
                    this._code = value;
                    this.OnPropertyChanged("Code");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        public virtual void OnPropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler = this.PropertyChanged;
            if ((propertyChangedHandler != null)) {
                propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/LantavoXml.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/LantavoXml.xsd", IsNullable=true)]
    [DataContractAttribute(Name="LantavoDoorOpenCodes", Namespace="http://tempuri.org/LantavoXml.xsd")]
    public class LantavoDoorOpenCodes : System.ComponentModel.INotifyPropertyChanged {
        
        private ObservableCollection<string> _code;
        
        public LantavoDoorOpenCodes() {
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Code")]
        [DataMember()]
        public ObservableCollection<string> Code {
            get {
                return this._code;
            }
            set {
                if ((object.ReferenceEquals(this._code, value) == true)) {
                    return;
                }
                if (((this._code == null) 
                            || (this._code.Equals(value) != true))) {
                    this._code = value;
                    this.OnPropertyChanged("Code");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        public virtual void OnPropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler = this.PropertyChanged;
            if ((propertyChangedHandler != null)) {
                propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
