namespace De.Lantavo.Installer
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.FlagsAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public enum LantavoPackageFileTypes {
        
        Unknown = 1,
        
        Msi = 2,
    }
}
