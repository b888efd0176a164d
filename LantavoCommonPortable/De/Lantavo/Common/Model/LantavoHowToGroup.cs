namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Id of a group of how to items
    /// </summary>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    public enum LantavoHowToGroup
    {
        /// <summary>
        /// User guide
        /// </summary>
        HowTo = 0,

        /// <summary>
        /// Service information
        /// </summary>
        Troubleshooting = 1,
    }
}
