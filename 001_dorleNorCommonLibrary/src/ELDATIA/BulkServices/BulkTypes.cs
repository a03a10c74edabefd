namespace dorleNor.Common.Library.ELDATIA.BulkServices {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v3.0")]
    public enum CatalogUseCase_Type {
        
        G110,
        
        G112,
        
        G115,
        
        G120,
        
        G121,
        
        G122,
        
        G123,
        
        G125,
        
        G127,
        
        G130,
        
        G132,
        
        G135,
        
        G140,
        
        G141,
        
        G142,
        
        G143,
        
        G145,
        
        G147,
        
        G150,
        
        G151,
        
        G152,
        
        G153,
        
        G155,
        
        G157,
        
        G160,
        
        G161,
        
        G165,
        
        G167,
        
        G170,
        
        G171,
        
        G172,
        
        G173,
        
        G175,
        
        G177,
        
        G180,
        
        G182,
        
        G185,
        
        G188,
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v3.0")]
    public enum CatalogReturnCode_Type {
        
        NMVS_ERROR,
        
        NMVS_FE_AU_01,
        
        NMVS_FE_AU_02,
        
        NMVS_FE_AU_03,
        
        NMVS_FE_AU_05,
        
        NMVS_FE_AU_06,
        
        NMVS_FE_AU_09,
        
        NMVS_FE_AU_10,
        
        NMVS_FE_AU_11,
        
        NMVS_FE_AU_12,
        
        NMVS_FE_AU_15,
        
        NMVS_FE_GR_01,
        
        NMVS_FE_GR_02,
        
        NMVS_FE_GR_03,
        
        NMVS_FE_GR_04,
        
        NMVS_FE_LOT_01,
        
        NMVS_FE_LOT_02,
        
        NMVS_FE_LOT_03,
        
        NMVS_FE_LOT_04,
        
        NMVS_FE_LOT_05,
        
        NMVS_FE_LOT_06,
        
        NMVS_FE_LOT_07,
        
        NMVS_FE_LOT_08,
        
        NMVS_FE_LOT_12,
        
        NMVS_FE_LOT_13,
        
        NMVS_FE_PKI_01,
        
        NMVS_FE_PKI_06,
        
        NMVS_FE_PKI_07,
        
        NMVS_FE_TX_01,
        
        NMVS_FE_TX_02,
        
        NMVS_FE_TX_03,
        
        NMVS_FE_TX_05,
        
        NMVS_FE_TX_06,
        
        NMVS_FI_CFG_02,
        
        NMVS_FI_CFG_03,
        
        NMVS_NC_PCK_01,
        
        NMVS_NC_PCK_02,
        
        NMVS_NC_PCK_03,
        
        NMVS_NC_PCK_04,
        
        NMVS_NC_PCK_05,
        
        NMVS_NC_PCK_06,
        
        NMVS_NC_PCK_11,
        
        NMVS_NC_PCK_13,
        
        NMVS_NC_PCK_15,
        
        NMVS_NC_PCK_18,
        
        NMVS_NC_PCK_19,
        
        NMVS_NC_PCK_20,
        
        NMVS_NC_PCK_21,
        
        NMVS_NC_PCK_22,
        
        NMVS_NC_PCK_23,
        
        NMVS_NC_PCK_27,
        
        NMVS_NC_PC_01,
        
        NMVS_NC_PC_02,
        
        NMVS_NC_PC_03,
        
        NMVS_NC_PC_04,
        
        NMVS_NC_PC_05,
        
        NMVS_NC_PC_06,
        
        NMVS_NC_PC_12,
        
        NMVS_SUCCESS,
        
        NMVS_TE_XM_01,
        
        NMVS_TE_XM_02,
        
        NMVS_TE_REQ_01,
        
        NMVS_TI_AU_01,
        
        NMVS_TI_TO_01,
        
        NMVS_TI_XM_01,
        
        NMVS_FE_PMS_02,
        
        NMVS_FE_PMS_03,
        
        NMVS_FE_PMS_04,
        
        NMVS_NC_PMS_11,
        
        NMVS_NC_PMS_23,
        
        NMVS_NC_PMS_24,
        
        NMVS_FE_AU_23,
        
        NMVS_FE_AU_24,
        
        NMVS_TI_RT_03,
        
        NMVS_FE_SN_01,
        
        NMVS_NC_PC_14,
        
        NMVS_NC_PCK_26,
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v3.0")]
    public enum CatalogState_Type {
        
        ACTIVE,
        
        INACTIVE,
        
        UNKNOWN,
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v3.0")]
    public enum CatalogProductScheme_Type {
        
        GTIN,
        
        PPN,
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v3.0")]
    public enum CatalogStateReason_Type {
        
        SUPPLIED,
        
        DESTROYED,
        
        LOCKED,
        
        EXPORTED,
        
        SAMPLE,
        
        STOLEN,
        
        CHECKED_OUT,
        
        FREESAMPLE,
        
        RECALLED,
        
        EXPIRED,
        
        WITHDRAWN,
        
        UNKNOWN,
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v3.0")]
    public enum CatalogNotificationCode_Type {
        
        NMVS_NOTIFY_AU_01,
        
        NMVS_NOTIFY_AU_02,
        
        NMVS_NOTIFY_PMS_01,
        
        NMVS_NOTIFY_PMS_03,
        
        NMVS_NOTIFY_PMS_04,
        
        NMVS_FE_AU_25,
    }
}
