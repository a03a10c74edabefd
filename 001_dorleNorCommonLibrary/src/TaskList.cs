using System.Xml;
using System.Xml.Serialization;

namespace dorleNor.Common.Library
{
    /// <summary>
    /// Lista zadań wymieniana z biblioteką podpisu KIR (Java): zadania podpisu i weryfikacji wraz z wynikami.
    /// </summary>
    [XmlRoot("TaskList")]
    public class TaskListType
    {
        [XmlElement("SigningTask", typeof(SigningTaskType))]
        [XmlElement("VerifyingTask", typeof(VerifyingTaskType))]
        public object[] Items { get; set; }

        /// <summary>
        /// Lista jako element XML (bez deklaracji), tak jak wysyłają ją metody KIRService.
        /// </summary>
        public static implicit operator XmlNode(TaskListType taskList)
        {
            return Utils.ToXmlDocument(taskList, false).DocumentElement;
        }
    }

    public class SigningTaskType
    {
        [XmlElement("SigningTaskItem", typeof(SigningTaskItemType))]
        public object[] Items { get; set; }

        [XmlAttribute]
        public string Format { get; set; }

        [XmlAttribute]
        public bool DataEmbedding { get; set; }
    }

    public class SigningTaskItemType
    {
        [XmlAttribute]
        public string Id { get; set; }

        public SigningTaskItemTypeDataToSign DataToSign { get; set; }

        public SigningTaskItemTypeSignatureToCreate SignatureToCreate { get; set; }

        public OperationResultType SigningResult { get; set; }
    }

    /// <summary>
    /// Dane: bajty (Base64Binary) albo adres pliku (URI).
    /// </summary>
    public class DataObjectType
    {
        [XmlElement("Base64Binary", typeof(byte[]))]
        [XmlElement("URI", typeof(string))]
        public object Item { get; set; }
    }

    public class SigningTaskItemTypeDataToSign : DataObjectType
    {
    }

    /// <summary>
    /// Miejsce na podpis: pusty element Base64Binary wypełniany podpisem albo adres pliku wynikowego (URI).
    /// </summary>
    public class SigningTaskItemTypeSignatureToCreate
    {
        [XmlElement("Base64Binary", typeof(SigningTaskItemTypeSignatureToCreateBase64Binary))]
        [XmlElement("URI", typeof(string))]
        public object Item { get; set; }
    }

    public class SigningTaskItemTypeSignatureToCreateBase64Binary
    {
        [XmlText(DataType = "base64Binary")]
        public byte[] Value { get; set; }
    }

    /// <summary>
    /// Wynik podpisu albo weryfikacji: kod (0 - sukces), opis błędu i certyfikat podpisującego.
    /// </summary>
    public class OperationResultType
    {
        public ResultType Result { get; set; }

        public DescriptionType Description { get; set; }

        public CertificateType SigningCertificate { get; set; }
    }

    public class ResultType
    {
        [XmlAttribute]
        public int code { get; set; }
    }

    public class DescriptionType
    {
        [XmlAttribute]
        public int code { get; set; }

        [XmlIgnore]
        public bool codeSpecified { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    public class CertificateType
    {
        [XmlAttribute]
        public CertificateTypeCertificateType certificateType { get; set; }

        public byte[] Base64Binary { get; set; }
    }

    public enum CertificateTypeCertificateType
    {
        qualified,
        nonQualified
    }

    public class VerifyingTaskType
    {
        [XmlElement("VerifyingTaskItem")]
        public VerifyingTaskItemType[] VerifyingTaskItem { get; set; }
    }

    public class VerifyingTaskItemType
    {
        [XmlElement("Signature")]
        public SignatureType[] Signature { get; set; }
    }

    public class SignatureType
    {
        public OperationResultType VerificationResult { get; set; }
    }

    /// <summary>
    /// Zlecenie, z którego biblioteka KIR najpierw tworzy listę zadań (TaskList), a potem ją wykonuje.
    /// </summary>
    [XmlRoot("MakeTaskList")]
    public class MakeTaskListType
    {
        [XmlElement("MakeSigningTask")]
        public MakeSigningTaskType[] MakeSigningTask { get; set; }

        [XmlElement("MakeVerifyingTask")]
        public MakeVerifyingTaskType[] MakeVerifyingTask { get; set; }
    }

    public class MakeSigningTaskType
    {
        public MakeSigningTaskPropertiesType MakeSigningTaskProperties { get; set; }

        [XmlElement("DataToSign")]
        public DataObjectType[] DataToSign { get; set; }
    }

    public class MakeSigningTaskPropertiesType
    {
        public MakeSigningTaskPropertiesTypeSignatureFormat SignatureFormat { get; set; }

        public bool DataEmbedding { get; set; }
    }

    public enum MakeSigningTaskPropertiesTypeSignatureFormat
    {
        EDEKLARACJE
    }

    public class MakeVerifyingTaskType
    {
        public MakeVerifyingTaskPropertiesType MakeVerifyingTaskProperties { get; set; }

        [XmlElement("SignatureContainer")]
        public DataObjectType[] SignatureContainer { get; set; }
    }

    public class MakeVerifyingTaskPropertiesType
    {
        public MakeVerifyingTaskPropertiesTypePreferredPKCS7Format PreferredPKCS7Format { get; set; }

        public MakeVerifyingTaskPropertiesTypePreferredXAdESFormat PreferredXAdESFormat { get; set; }

        public PreferredTimeSourceType PreferredTimeSource { get; set; }
    }

    public enum MakeVerifyingTaskPropertiesTypePreferredPKCS7Format
    {
        PKCS7
    }

    public enum MakeVerifyingTaskPropertiesTypePreferredXAdESFormat
    {
        [XmlEnum("XAdES-BES")]
        XAdESBES
    }

    public class PreferredTimeSourceType
    {
    }
}
