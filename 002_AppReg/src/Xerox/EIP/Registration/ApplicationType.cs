namespace Xerox.EIP.Registration
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("svcutil", "3.0.4506.2152")]
    [System.Xml.Serialization.XmlType(Namespace = "http://www.xerox.com/webservices/office/cuiregistration/1")]
    public enum ApplicationType
    {
        xeSERVICE = 0,
        xeACCOUNTING = 1,
        xeAUTHORIZATION = 2,
        xeAUTHENTICATION = 3
    }
}
