using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace De.Lantavo.Installer
{
    [GeneratedCode("System.Xml", "4.6.81.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlRoot("Package", Namespace = "", IsNullable = false)]
    [DataContract(Name = "LantavoPackage", Namespace = "http://tempuri.org/LantavoXml.xsd", IsReference = true)]
    public partial class LantavoPackage
    {
        private LantavoPackageFile fileField;

        private LantavoMaintenance maintenanceField;

        private string formatVersionField;

        private string productNameField;

        public LantavoPackage()
        {
            this.maintenanceField = new LantavoMaintenance();
            this.fileField = new LantavoPackageFile();
        }

        [XmlElement(Order = 0)]
        [DataMember]
        public LantavoPackageFile File
        {
            get
            {
                return this.fileField;
            }
            set
            {
                this.fileField = value;
            }
        }

        [XmlElement(Order = 1)]
        [DataMember]
        public LantavoMaintenance Maintenance
        {
            get
            {
                return this.maintenanceField;
            }
            set
            {
                this.maintenanceField = value;
            }
        }

        [XmlAttribute]
        [DataMember]
        public string FormatVersion
        {
            get
            {
                return this.formatVersionField;
            }
            set
            {
                this.formatVersionField = value;
            }
        }

        [XmlAttribute]
        [DataMember]
        public string ProductName
        {
            get
            {
                return this.productNameField;
            }
            set
            {
                this.productNameField = value;
            }
        }
    }

    [GeneratedCode("System.Xml", "4.6.81.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlRoot(Namespace = "", IsNullable = true)]
    [DataContract(Name = "LantavoPackageFile", Namespace = "http://tempuri.org/LantavoXml.xsd", IsReference = true)]
    public partial class LantavoPackageFile
    {
        private LantavoPackageFileTypes fileTypeField;

        private string msiFileNameField;

        private string msiHashField;

        private string versionField;

        [XmlAttribute]
        [DataMember]
        public LantavoPackageFileTypes FileType
        {
            get
            {
                return this.fileTypeField;
            }
            set
            {
                this.fileTypeField = value;
            }
        }

        [XmlAttribute]
        [DataMember]
        public string MsiFileName
        {
            get
            {
                return this.msiFileNameField;
            }
            set
            {
                this.msiFileNameField = value;
            }
        }

        [XmlAttribute]
        [DataMember]
        public string MsiHash
        {
            get
            {
                return this.msiHashField;
            }
            set
            {
                this.msiHashField = value;
            }
        }

        [XmlAttribute]
        [DataMember]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    [GeneratedCode("System.Xml", "4.6.81.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlRoot(Namespace = "", IsNullable = true)]
    [DataContract(Name = "LantavoPathEntry", Namespace = "http://tempuri.org/LantavoXml.xsd", IsReference = true)]
    public partial class LantavoPathEntry
    {
        private string pathField;

        private string commentField;

        private string localizationKeyField;

        [XmlAttribute]
        [DataMember]
        public string Path
        {
            get
            {
                return this.pathField;
            }
            set
            {
                this.pathField = value;
            }
        }

        [XmlAttribute]
        [DataMember]
        public string Comment
        {
            get
            {
                return this.commentField;
            }
            set
            {
                this.commentField = value;
            }
        }

        [XmlAttribute]
        [DataMember]
        public string LocalizationKey
        {
            get
            {
                return this.localizationKeyField;
            }
            set
            {
                this.localizationKeyField = value;
            }
        }
    }

    [GeneratedCode("System.Xml", "4.6.81.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlRoot(Namespace = "", IsNullable = true)]
    [DataContract(Name = "LantavoExecutePathEntry", Namespace = "http://tempuri.org/LantavoXml.xsd", IsReference = true)]
    public partial class LantavoExecutePathEntry : LantavoPathEntry
    {
        private string commandLineField;

        private int maxWaitTimeField;

        [XmlAttribute]
        [DataMember]
        public string CommandLine
        {
            get
            {
                return this.commandLineField;
            }
            set
            {
                this.commandLineField = value;
            }
        }

        [XmlAttribute]
        [DataMember]
        public int MaxWaitTime
        {
            get
            {
                return this.maxWaitTimeField;
            }
            set
            {
                this.maxWaitTimeField = value;
            }
        }
    }

    [GeneratedCode("System.Xml", "4.6.81.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlRoot(Namespace = "", IsNullable = true)]
    [DataContract(Name = "LantavoMaintenance", Namespace = "http://tempuri.org/LantavoXml.xsd", IsReference = true)]
    public partial class LantavoMaintenance
    {
        private List<LantavoPathEntry> folderToDeleteField;

        private List<LantavoPathEntry> fileToDeleteField;

        private List<LantavoExecutePathEntry> fileToExecuteField;

        public LantavoMaintenance()
        {
            this.fileToExecuteField = new List<LantavoExecutePathEntry>();
            this.fileToDeleteField = new List<LantavoPathEntry>();
            this.folderToDeleteField = new List<LantavoPathEntry>();
        }

        [XmlElement("FolderToDelete", Order = 0)]
        [DataMember]
        public List<LantavoPathEntry> FolderToDelete
        {
            get
            {
                return this.folderToDeleteField;
            }
            set
            {
                this.folderToDeleteField = value;
            }
        }

        [XmlElement("FileToDelete", Order = 1)]
        [DataMember]
        public List<LantavoPathEntry> FileToDelete
        {
            get
            {
                return this.fileToDeleteField;
            }
            set
            {
                this.fileToDeleteField = value;
            }
        }

        [XmlElement("FileToExecute", Order = 2)]
        [DataMember]
        public List<LantavoExecutePathEntry> FileToExecute
        {
            get
            {
                return this.fileToExecuteField;
            }
            set
            {
                this.fileToExecuteField = value;
            }
        }
    }

    [GeneratedCode("System.Xml", "4.6.81.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlRoot("PackageList", Namespace = "", IsNullable = false)]
    [DataContract(Name = "LantavoPackageInfoList", Namespace = "http://tempuri.org/LantavoXml.xsd", IsReference = true)]
    public partial class LantavoPackageInfoList
    {
        private List<LantavoPackageInfo> packageField;

        public LantavoPackageInfoList()
        {
            this.packageField = new List<LantavoPackageInfo>();
        }

        [XmlElement("Package", Order = 0)]
        [DataMember]
        public List<LantavoPackageInfo> Package
        {
            get
            {
                return this.packageField;
            }
            set
            {
                this.packageField = value;
            }
        }
    }

    [GeneratedCode("System.Xml", "4.6.81.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlRoot(Namespace = "", IsNullable = true)]
    [DataContract(Name = "LantavoPackageInfo", Namespace = "http://tempuri.org/LantavoXml.xsd", IsReference = true)]
    public partial class LantavoPackageInfo
    {
        private string packageNameField;

        private string projectNameField;

        [XmlAttribute]
        [DataMember]
        public string PackageName
        {
            get
            {
                return this.packageNameField;
            }
            set
            {
                this.packageNameField = value;
            }
        }

        [XmlAttribute]
        [DataMember]
        public string ProjectName
        {
            get
            {
                return this.projectNameField;
            }
            set
            {
                this.projectNameField = value;
            }
        }
    }
}
