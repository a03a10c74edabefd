using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

#pragma warning disable 1591

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
[XmlTypeAttribute(AnonymousType = true)]
public enum CertificateTypeCertificateType
{
    /// <remarks/>
    qualified,
    /// <remarks/>
    unqualified,
    /// <remarks/>
    nonqualified,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
public enum CommitmentTypeIndicationType
{
    /// <remarks/>
    [XmlEnumAttribute("Proof of creation")]
    Proofofcreation,
    /// <remarks/>
    [XmlEnumAttribute("Proof of approval")]
    Proofofapproval,
    /// <remarks/>
    [XmlEnumAttribute("Proof of sender")]
    Proofofsender,
    /// <remarks/>
    [XmlEnumAttribute("Proof of delivery")]
    Proofofdelivery,
    /// <remarks/>
    [XmlEnumAttribute("Proof of receipt")]
    Proofofreceipt,
    /// <remarks/>
    [XmlEnumAttribute("Proof of origin")]
    Proofoforigin,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
[XmlTypeAttribute(AnonymousType = true)]
public enum EncryptingPropertiesEncryptingAlgorithm
{
    /// <remarks/>
    DES3,
    /// <remarks/>
    AES,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
[XmlTypeAttribute(IncludeInSchema = false)]
public enum ItemChoiceType
{
    /// <remarks/>
    SigningTime,
    /// <remarks/>
    SystemTime,
    /// <remarks/>
    TimeStampTime,
    /// <remarks/>
    UserTime,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
[XmlTypeAttribute(IncludeInSchema = false)]
public enum ItemChoiceType1
{
    /// <remarks/>
    Base64Binary,
    /// <remarks/>
    URI,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
[XmlTypeAttribute(IncludeInSchema = false)]
public enum ItemsChoiceType
{
    /// <remarks/>
    ArchiveTimeStamp,
    /// <remarks/>
    TimeStamp,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
[XmlTypeAttribute(AnonymousType = true)]
public enum MakeSigningTaskPropertiesTypeSignatureFormat
{
    /// <remarks/>
    [XmlEnumAttribute("XAdES-BES")]
    XAdESBES,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-T")]
    XAdEST,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-A")]
    XAdESA,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-C")]
    XAdESC,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-A")]
    XAdESA1,
    /// <remarks/>
    [XmlEnumAttribute("EPO-XAdES-BES")]
    EPOXAdESBES,
    /// <remarks/>
    [XmlEnumAttribute("EPO-XAdES-T")]
    EPOXAdEST,
    /// <remarks/>
    [XmlEnumAttribute("EPO-XAdES-C")]
    EPOXAdESC,
    /// <remarks/>
    [XmlEnumAttribute("EPO-XAdES-A")]
    EPOXAdESA,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-A-REFRESH")]
    XAdESAREFRESH,
    /// <remarks/>
    [XmlEnumAttribute("EPO-XAdES-A-REFRESH")]
    EPOXAdESAREFRESH,
    /// <remarks/>
    XMLDSIG,
    /// <remarks/>
    EPO_XMLDSIG,
    /// <remarks/>
    [XmlEnumAttribute("PKCS#7")]
    PKCS7,
    /// <remarks/>
    [XmlEnumAttribute("PKCS#7 with Time")]
    PKCS7withTime,
    /// <remarks/>
    CERBER,
    /// <remarks/>
    ELS,
    /// <remarks/>
    [XmlEnumAttribute("E-DEKLARACJE")]
    EDEKLARACJE,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
[XmlTypeAttribute(AnonymousType = true)]
public enum MakeVerifyingTaskPropertiesTypePreferredPKCS7Format
{
    /// <remarks/>
    [XmlEnumAttribute("PKCS#7")]
    PKCS7,
    /// <remarks/>
    [XmlEnumAttribute("PKCS#7 with Time")]
    PKCS7withTime,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
[XmlTypeAttribute(AnonymousType = true)]
public enum MakeVerifyingTaskPropertiesTypePreferredSMIMEFormat
{
    /// <remarks/>
    SMIME,
    /// <remarks/>
    [XmlEnumAttribute("SMIME with Time")]
    SMIMEwithTime,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
[XmlTypeAttribute(AnonymousType = true)]
public enum MakeVerifyingTaskPropertiesTypePreferredXAdESFormat
{
    /// <remarks/>
    [XmlEnumAttribute("XAdES-BES")]
    XAdESBES,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-T")]
    XAdEST,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-C")]
    XAdESC,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-A")]
    XAdESA,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-A-REFRESH")]
    XAdESAREFRESH,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
public enum PKCS7FormType
{
    /// <remarks/>
    [XmlEnumAttribute("PKCS#7")]
    PKCS7,
    /// <remarks/>
    [XmlEnumAttribute("PKCS#7 with Time")]
    PKCS7withTime,
    /// <remarks/>
    [XmlEnumAttribute("PKCS#7-T")]
    PKCS7T,
    /// <remarks/>
    ELS,
    /// <remarks/>
    PAdES,
    /// <remarks/>
    [XmlEnumAttribute("PAdES with Time")]
    PAdESwithTime,
    /// <remarks/>
    [XmlEnumAttribute("PAdES-T")]
    PAdEST,
    /// <remarks/>
    [XmlEnumAttribute("PAdES-LTV")]
    PAdESLTV,
    /// <remarks/>
    [XmlEnumAttribute("PAdES-LTV-REFRESH")]
    PAdESLTVREFRESH,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
public enum SMIMEFormType
{
    /// <remarks/>
    SMIME,
    /// <remarks/>
    [XmlEnumAttribute("SMIME with Time")]
    SMIMEwithTime,
}

/// <remarks/>
[GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[SerializableAttribute()]
public enum XAdESFormType
{
    /// <remarks/>
    [XmlEnumAttribute("XAdES-BES")]
    XAdESBES,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-T")]
    XAdEST,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-C")]
    XAdESC,
    /// <remarks/>
    CERBER,
    /// <remarks/>
    EPO,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-A")]
    XAdESA,
    /// <remarks/>
    [XmlEnumAttribute("EPO-XAdES-BES")]
    EPOXAdESBES,
    /// <remarks/>
    [XmlEnumAttribute("EPO-XAdES-T")]
    EPOXAdEST,
    /// <remarks/>
    [XmlEnumAttribute("EPO-XAdES-C")]
    EPOXAdESC,
    /// <remarks/>
    [XmlEnumAttribute("EPO-XAdES-A")]
    EPOXAdESA,
    /// <remarks/>
    [XmlEnumAttribute("XAdES-A-REFRESH")]
    XAdESAREFRESH,
    /// <remarks/>
    [XmlEnumAttribute("EPO-XAdES-A-REFRESH")]
    EPOXAdESAREFRESH,
    /// <remarks/>
    XMLDSIG,
    /// <remarks/>
    EPO_XMLDSIG,
}

#pragma warning restore 1591
