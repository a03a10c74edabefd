using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace dorleNor.Common.Library.ELDATIA.SinglePackServices
{
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:wsdltypes.nmvs.eu:v5.0")]
    public class G161Request : I3_UndoSinglePack_Type
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:wsdltypes.nmvs.eu:v5.0")]
    public class G161Response : O1_SinglePack_Type
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:wsdltypes.nmvs.eu:v5.0")]
    public class G170Request : I1_SinglePack_Type
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:wsdltypes.nmvs.eu:v5.0")]
    public class G170Response : O1_SinglePack_Type
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:wsdltypes.nmvs.eu:v5.0")]
    public class G171Request : I3_UndoSinglePack_Type
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:wsdltypes.nmvs.eu:v5.0")]
    public class G171Response : O1_SinglePack_Type
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:wsdltypes.nmvs.eu:v5.0")]
    public class G180Request : I1_SinglePack_Type
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:wsdltypes.nmvs.eu:v5.0")]
    public class G180Response : O1_SinglePack_Type
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:wsdltypes.nmvs.eu:v5.0")]
    public class G182Request : I2_ManualSinglePack_Type
    {
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "urn:wsdltypes.nmvs.eu:v5.0")]
    public class G182Response : O1_SinglePack_Type
    {
    }

}

#pragma warning restore 1591
