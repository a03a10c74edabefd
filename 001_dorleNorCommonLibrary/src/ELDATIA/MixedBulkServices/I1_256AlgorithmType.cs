using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace dorleNor.Common.Library.ELDATIA.MixedBulkServices
{
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [XmlType(Namespace = "urn:types.nmvs.eu:v5.0")]
    public enum CatalogNotificationCode_Type
    {
        /// <remarks/>
        NMVS_NOTIFY_AU_01,
        /// <remarks/>
        NMVS_NOTIFY_AU_02,
        /// <remarks/>
        NMVS_NOTIFY_PMS_01,
        /// <remarks/>
        NMVS_NOTIFY_PMS_03,
        /// <remarks/>
        NMVS_NOTIFY_PMS_04,
        /// <remarks/>
        NMVS_NOTIFY_IMT_01,
        /// <remarks/>
        NMVS_FE_AU_25,
        /// <remarks/>
        NMVS_NOTIFY_PCK_01,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [XmlType(Namespace = "urn:types.nmvs.eu:v5.0")]
    public enum CatalogProductSchema_Type
    {
        /// <remarks/>
        GTIN,
        /// <remarks/>
        PPN,
        /// <remarks/>
        NDC,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [XmlType(Namespace = "urn:types.nmvs.eu:v5.0")]
    public enum CatalogReturnCode_Type
    {
        /// <remarks/>
        NMVS_ERROR,
        /// <remarks/>
        NMVS_FE_AU_01,
        /// <remarks/>
        NMVS_FE_AU_02,
        /// <remarks/>
        NMVS_FE_AU_03,
        /// <remarks/>
        NMVS_FE_AU_05,
        /// <remarks/>
        NMVS_FE_AU_09,
        /// <remarks/>
        NMVS_FE_AU_10,
        /// <remarks/>
        NMVS_FE_AU_11,
        /// <remarks/>
        NMVS_FE_AU_12,
        /// <remarks/>
        NMVS_FE_AU_15,
        /// <remarks/>
        NMVS_FE_AU_26,
        /// <remarks/>
        NMVS_FE_AU_27,
        /// <remarks/>
        NMVS_FE_AU_29,
        /// <remarks/>
        NMVS_FE_GR_01,
        /// <remarks/>
        NMVS_FE_GR_02,
        /// <remarks/>
        NMVS_FE_GR_03,
        /// <remarks/>
        NMVS_FE_GR_04,
        /// <remarks/>
        NMVS_FE_LOT_01,
        /// <remarks/>
        NMVS_FE_LOT_02,
        /// <remarks/>
        NMVS_FE_LOT_03,
        /// <remarks/>
        NMVS_FE_LOT_04,
        /// <remarks/>
        NMVS_FE_LOT_05,
        /// <remarks/>
        NMVS_FE_LOT_06,
        /// <remarks/>
        NMVS_FE_LOT_07,
        /// <remarks/>
        NMVS_FE_LOT_08,
        /// <remarks/>
        NMVS_FE_LOT_12,
        /// <remarks/>
        NMVS_FE_LOT_13,
        /// <remarks/>
        NMVS_FE_PKI_01,
        /// <remarks/>
        NMVS_FE_PKI_06,
        /// <remarks/>
        NMVS_FE_PKI_07,
        /// <remarks/>
        NMVS_FE_TX_01,
        /// <remarks/>
        NMVS_FE_TX_02,
        /// <remarks/>
        NMVS_FE_TX_03,
        /// <remarks/>
        NMVS_FE_TX_05,
        /// <remarks/>
        NMVS_FE_TX_06,
        /// <remarks/>
        NMVS_FI_CFG_02,
        /// <remarks/>
        NMVS_FI_CFG_03,
        /// <remarks/>
        NMVS_NC_PCK_01,
        /// <remarks/>
        NMVS_NC_PCK_02,
        /// <remarks/>
        NMVS_NC_PCK_03,
        /// <remarks/>
        NMVS_NC_PCK_04,
        /// <remarks/>
        NMVS_NC_PCK_05,
        /// <remarks/>
        NMVS_NC_PCK_06,
        /// <remarks/>
        NMVS_NC_PCK_11,
        /// <remarks/>
        NMVS_NC_PCK_13,
        /// <remarks/>
        NMVS_NC_PCK_15,
        /// <remarks/>
        NMVS_NC_PCK_18,
        /// <remarks/>
        NMVS_NC_PCK_19,
        /// <remarks/>
        NMVS_NC_PCK_20,
        /// <remarks/>
        NMVS_NC_PCK_21,
        /// <remarks/>
        NMVS_NC_PCK_22,
        /// <remarks/>
        NMVS_NC_PCK_23,
        /// <remarks/>
        NMVS_NC_PCK_27,
        /// <remarks/>
        NMVS_NC_PC_01,
        /// <remarks/>
        NMVS_NC_PC_02,
        /// <remarks/>
        NMVS_NC_PC_03,
        /// <remarks/>
        NMVS_NC_PC_04,
        /// <remarks/>
        NMVS_NC_PC_05,
        /// <remarks/>
        NMVS_NC_PC_06,
        /// <remarks/>
        NMVS_NC_PC_12,
        /// <remarks/>
        NMVS_SUCCESS,
        /// <remarks/>
        NMVS_TE_XM_01,
        /// <remarks/>
        NMVS_TE_XM_02,
        /// <remarks/>
        NMVS_TE_REQ_01,
        /// <remarks/>
        NMVS_TI_AU_01,
        /// <remarks/>
        NMVS_TI_TO_01,
        /// <remarks/>
        NMVS_TI_XM_01,
        /// <remarks/>
        NMVS_FE_PMS_02,
        /// <remarks/>
        NMVS_FE_PMS_03,
        /// <remarks/>
        NMVS_FE_PMS_04,
        /// <remarks/>
        NMVS_NC_PMS_11,
        /// <remarks/>
        NMVS_NC_PMS_23,
        /// <remarks/>
        NMVS_NC_PMS_24,
        /// <remarks/>
        NMVS_FE_AU_23,
        /// <remarks/>
        NMVS_FE_AU_24,
        /// <remarks/>
        NMVS_TI_RT_03,
        /// <remarks/>
        NMVS_FE_SN_01,
        /// <remarks/>
        NMVS_NC_PC_14,
        /// <remarks/>
        NMVS_NC_PCK_26,
        /// <remarks/>
        NMVS_TE_IF_01,
        /// <remarks/>
        NMVS_FE_TX_07,
        /// <remarks/>
        NMVS_TE_TX_03,
        /// <remarks/>
        NMVS_FE_TX_08,
        /// <remarks/>
        NMVS_FE_TX_09,
        /// <remarks/>
        NMVS_NC_PC_15,
        /// <remarks/>
        NMVS_NC_PC_16,
        /// <remarks/>
        NMVS_NC_PC_17,
        /// <remarks/>
        NMVS_NC_PC_18,
        /// <remarks/>
        NMVS_NC_PC_19,
        /// <remarks/>
        NMVS_FE_TX_10,
        /// <remarks/>
        NMVS_TE_REQ_03,
        /// <remarks/>
        NMVS_TE_REQ_04,
        /// <remarks/>
        NMVS_TE_REQ_05,
        /// <remarks/>
        NMVS_FE_LOT_15,
        /// <remarks/>
        NMVS_NC_PCK_28,
        /// <remarks/>
        NMVS_NC_PCK_29,
        /// <remarks/>
        NMVS_NC_PCK_30,
        /// <remarks/>
        NMVS_NC_PCK_31,
        /// <remarks/>
        NMVS_NC_PCK_32,
        /// <remarks/>
        NMVS_FE_LOT_17,
        /// <remarks/>
        NMVS_FE_LOT_18,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [XmlType(Namespace = "urn:types.nmvs.eu:v5.0")]
    public enum CatalogStateReason_Type
    {
        /// <remarks/>
        SUPPLIED,
        /// <remarks/>
        DESTROYED,
        /// <remarks/>
        LOCKED,
        /// <remarks/>
        EXPORTED,
        /// <remarks/>
        SAMPLE,
        /// <remarks/>
        STOLEN,
        /// <remarks/>
        CHECKED_OUT,
        /// <remarks/>
        FREESAMPLE,
        /// <remarks/>
        RECALLED,
        /// <remarks/>
        EXPIRED,
        /// <remarks/>
        WITHDRAWN,
        /// <remarks/>
        UNKNOWN,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [XmlType(Namespace = "urn:types.nmvs.eu:v5.0")]
    public enum CatalogState_Type
    {
        /// <remarks/>
        ACTIVE,
        /// <remarks/>
        INACTIVE,
        /// <remarks/>
        UNKNOWN,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [XmlType(Namespace = "urn:types.nmvs.eu:v5.0")]
    public enum CatalogUndoUseCaseMixed_Type
    {
        /// <remarks/>
        G121,
        /// <remarks/>
        G141,
        /// <remarks/>
        G151,
        /// <remarks/>
        G161,
        /// <remarks/>
        G171,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [XmlType(Namespace = "urn:types.nmvs.eu:v5.0")]
    public enum CatalogUseCaseMixedManualUndo_Type
    {
        /// <remarks/>
        G123,
        /// <remarks/>
        G143,
        /// <remarks/>
        G153,
        /// <remarks/>
        G173,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [XmlType(Namespace = "urn:types.nmvs.eu:v5.0")]
    public enum CatalogUseCaseMixedManual_Type
    {
        /// <remarks/>
        G112,
        /// <remarks/>
        G122,
        /// <remarks/>
        G132,
        /// <remarks/>
        G142,
        /// <remarks/>
        G152,
        /// <remarks/>
        G172,
        /// <remarks/>
        G182,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [XmlType(Namespace = "urn:types.nmvs.eu:v5.0")]
    public enum CatalogUseCaseMixed_Type
    {
        /// <remarks/>
        G110,
        /// <remarks/>
        G120,
        /// <remarks/>
        G130,
        /// <remarks/>
        G140,
        /// <remarks/>
        G150,
        /// <remarks/>
        G160,
        /// <remarks/>
        G170,
        /// <remarks/>
        G180,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [SerializableAttribute()]
    [XmlType(Namespace = "urn:types.nmvs.eu:v5.0")]
    public enum CatalogUseCase_Type
    {
        /// <remarks/>
        G110,
        /// <remarks/>
        G112,
        /// <remarks/>
        G115,
        /// <remarks/>
        G120,
        /// <remarks/>
        G121,
        /// <remarks/>
        G122,
        /// <remarks/>
        G123,
        /// <remarks/>
        G125,
        /// <remarks/>
        G127,
        /// <remarks/>
        G130,
        /// <remarks/>
        G132,
        /// <remarks/>
        G135,
        /// <remarks/>
        G140,
        /// <remarks/>
        G141,
        /// <remarks/>
        G142,
        /// <remarks/>
        G143,
        /// <remarks/>
        G145,
        /// <remarks/>
        G147,
        /// <remarks/>
        G150,
        /// <remarks/>
        G151,
        /// <remarks/>
        G152,
        /// <remarks/>
        G153,
        /// <remarks/>
        G155,
        /// <remarks/>
        G157,
        /// <remarks/>
        G160,
        /// <remarks/>
        G161,
        /// <remarks/>
        G165,
        /// <remarks/>
        G167,
        /// <remarks/>
        G170,

        /// <remarks/>
        G171,
        /// <remarks/>
        G172,

        /// <remarks/>
        G173,

        /// <remarks/>
        G175,
        /// <remarks/>
        G177,
        /// <remarks/>
        G180,
        /// <remarks/>
        G182,
        /// <remarks/>
        G185,
        /// <remarks/>
        G188,
    }
}
#pragma warning restore 1591
