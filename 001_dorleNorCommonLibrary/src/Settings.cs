/*
 * Defines classes that XmlSerializer maps to and from two XML shapes. One is rooted at
 * HardwareProviders and holds a flat list of HardwareProvider strings. The other is rooted at
 * Settings and nests CA certificates with revocation addresses, signing and time-stamping
 * certificate elements, a time-stamping host, hardware providers with name and URI, algorithm
 * names and two flags. Each public property becomes a child element named after it unless an
 * attribute says otherwise; the private fields only back the properties. Absent elements leave
 * reference properties null and bools false, so readers must check for null.
 */
using System.Xml;
using System.Xml.Serialization;
namespace dorleNor.Common.Library
{
    /// <summary>
    /// The root element lies in no namespace and is never written as xsi:nil; AnonymousType keeps
    /// the class name out of any generated schema type.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class HardwareProviders
    {

        private string[] hardwareProviderField;

        /// <summary>
        /// XmlElement gives no wrapper: each string is its own HardwareProvider child directly
        /// under the root, so two such children with texts A and B yield the array {A, B}.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("HardwareProvider")]
        public string[] HardwareProvider
        {
            get
            {
                return this.hardwareProviderField;
            }
            set
            {
                this.hardwareProviderField = value;
            }
        }
    }

    /// <summary>
    /// Also a root in no namespace; the element name HardwareProvider reappears inside
    /// CryptoProviders with a different shape, having Name and URI children rather than plain text.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Settings
    {

        private SettingsCACertificate[] localStoreField;

        private SettingsSigning signingField;

        private SettingsTimeStamping timeStampingField;

        private SettingsHardwareProvider[] cryptoProvidersField;

        private SettingsAlgorithms algorithmsField;

        private bool allowNonWindowForQCField;

        private bool useOCSPOverCRLField;

        /// <summary>
        /// XmlArrayItem wraps the list: a LocalStore element holds repeated CACertificate elements,
        /// and null entries are not emitted as nil items.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("CACertificate", IsNullable = false)]
        public SettingsCACertificate[] LocalStore
        {
            get
            {
                return this.localStoreField;
            }
            set
            {
                this.localStoreField = value;
            }
        }

        public SettingsSigning Signing
        {
            get
            {
                return this.signingField;
            }
            set
            {
                this.signingField = value;
            }
        }

        public SettingsTimeStamping TimeStamping
        {
            get
            {
                return this.timeStampingField;
            }
            set
            {
                this.timeStampingField = value;
            }
        }

        /// <summary>
        /// Wrapped like LocalStore: a CryptoProviders element contains HardwareProvider items, each
        /// mapped to SettingsHardwareProvider.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("HardwareProvider", IsNullable = false)]
        public SettingsHardwareProvider[] CryptoProviders
        {
            get
            {
                return this.cryptoProvidersField;
            }
            set
            {
                this.cryptoProvidersField = value;
            }
        }

        public SettingsAlgorithms Algorithms
        {
            get
            {
                return this.algorithmsField;
            }
            set
            {
                this.algorithmsField = value;
            }
        }

        /// <summary>
        /// Read from element text in xs:boolean form, such as true, false, 1 or 0; an absent
        /// element leaves false.
        /// </summary>
        public bool AllowNonWindowForQC
        {
            get
            {
                return this.allowNonWindowForQCField;
            }
            set
            {
                this.allowNonWindowForQCField = value;
            }
        }

        public bool UseOCSPOverCRL
        {
            get
            {
                return this.useOCSPOverCRLField;
            }
            set
            {
                this.useOCSPOverCRLField = value;
            }
        }
    }

    /// <summary>
    /// One CACertificate item: the certificate as a string plus CRL and OCSP addresses, each a
    /// child element holding text.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SettingsCACertificate
    {

        private string x509CertificateField;

        private string cRLAddressField;

        private string oCSPAddressField;

        public string X509Certificate
        {
            get
            {
                return this.x509CertificateField;
            }
            set
            {
                this.x509CertificateField = value;
            }
        }

        public string CRLAddress
        {
            get
            {
                return this.cRLAddressField;
            }
            set
            {
                this.cRLAddressField = value;
            }
        }

        public string OCSPAddress
        {
            get
            {
                return this.oCSPAddressField;
            }
            set
            {
                this.oCSPAddressField = value;
            }
        }
    }

    /// <summary>
    /// Wraps one SigningCertificate element; if it is absent, the property stays null.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SettingsSigning
    {

        private SettingsSigningSigningCertificate signingCertificateField;

        public SettingsSigningSigningCertificate SigningCertificate
        {
            get
            {
                return this.signingCertificateField;
            }
            set
            {
                this.signingCertificateField = value;
            }
        }
    }

    /// <summary>
    /// Maps a TimeStamping element whose certificate and Host are child elements while
    /// Authorisation is an attribute.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SettingsTimeStamping
    {

        private SettingsTimeStampingTimeStampingCertificate timeStampingCertificateField;

        private string hostField;

        private bool authorisationField;

        public SettingsTimeStampingTimeStampingCertificate TimeStampingCertificate
        {
            get
            {
                return this.timeStampingCertificateField;
            }
            set
            {
                this.timeStampingCertificateField = value;
            }
        }

        public string Host
        {
            get
            {
                return this.hostField;
            }
            set
            {
                this.hostField = value;
            }
        }

        /// <summary>
        /// XmlAttribute makes this an attribute on the TimeStamping element instead of a child
        /// element; an absent attribute gives false.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Authorisation
        {
            get
            {
                return this.authorisationField;
            }
            set
            {
                this.authorisationField = value;
            }
        }
    }

    /// <summary>
    /// Name and URI are both child elements, not attributes.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SettingsHardwareProvider
    {

        private string nameField;

        private string uRIField;

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public string URI
        {
            get
            {
                return this.uRIField;
            }
            set
            {
                this.uRIField = value;
            }
        }
    }

    /// <summary>
    /// Both are child elements holding algorithm identifier strings; the serializer does not check
    /// their values.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SettingsAlgorithms
    {

        private string canonicalizationAlgorithmField;

        private string digestAlgorithmField;

        public string CanonicalizationAlgorithm
        {
            get
            {
                return this.canonicalizationAlgorithmField;
            }
            set
            {
                this.canonicalizationAlgorithmField = value;
            }
        }

        public string DigestAlgorithm
        {
            get
            {
                return this.digestAlgorithmField;
            }
            set
            {
                this.digestAlgorithmField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SettingsSigningSigningCertificate
    {

        private object anyQualifiedCertificateField;

        /// <summary>
        /// Typed as object; the property stays null when the element is absent, so presence can be
        /// tested without knowing what the element holds.
        /// </summary>
        public object AnyQualifiedCertificate
        {
            get
            {
                return this.anyQualifiedCertificateField;
            }
            set
            {
                this.anyQualifiedCertificateField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SettingsTimeStampingTimeStampingCertificate
    {

        private object anyCertificateField;

        /// <summary>
        /// Same rule as AnyQualifiedCertificate: an absent AnyCertificate element leaves null.
        /// </summary>
        public object AnyCertificate
        {
            get
            {
                return this.anyCertificateField;
            }
            set
            {
                this.anyCertificateField = value;
            }
        }
    }
}
