namespace Xerox.EIP.DeviceConfiguration
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.6.1055.0")]
    [System.Xml.Serialization.XmlType(Namespace = "http://schemas.xerox.com/office/cui/deviceinformation/1")]
    public enum colorSpaceType
    {
        monochrome = 0,
        color = 1
    }
}
