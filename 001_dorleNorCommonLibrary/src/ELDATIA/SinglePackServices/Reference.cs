namespace dorleNor.Common.Library.ELDATIA.SinglePackServices {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogNotificationCode_Type {
        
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogProductSchema_Type {
        
        /// <remarks/>
        GTIN,
        
        /// <remarks/>
        PPN,

        /// <remarks/>
        NDC,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogReturnCode_Type {
        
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogStateReason_Type {
        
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogState_Type {
        
        /// <remarks/>
        ACTIVE,
        
        /// <remarks/>
        INACTIVE,
        
        /// <remarks/>
        UNKNOWN,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogUseCase_Type {
        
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:services.nmvs.eu:v5.0", ConfigurationName="ELDATIA.SinglePackServices.ISinglePackServices")]
    public interface ISinglePackServices {
        
        // CODEGEN: Generating message contract since the wrapper name (PingSinglePackRequest)
        // of message PingSinglePackRequest does not match the default value (PingSinglePack)
        [System.ServiceModel.OperationContractAttribute(Action="ns:PingRequestMessage", ReplyAction="ns:PingResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        PingSinglePackResponse PingSinglePack(PingSinglePackRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:PingRequestMessage", ReplyAction="ns:PingResponseMessage")]
        System.Threading.Tasks.Task<PingSinglePackResponse> PingSinglePackAsync(PingSinglePackRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G110VerifyRequest)
        // of message G110VerifyRequest does not match the default value (G110Verify)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G110RequestMessage", ReplyAction="ns:G110ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        G110VerifyResponse G110Verify(G110VerifyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G110RequestMessage", ReplyAction="ns:G110ResponseMessage")]
        System.Threading.Tasks.Task<G110VerifyResponse> G110VerifyAsync(G110VerifyRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G112ManualVerifyRequest)
        // of message G112ManualVerifyRequest does not match the default value (G112ManualVerify)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G112RequestMessage", ReplyAction="ns:G112ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        G112ManualVerifyResponse G112ManualVerify(G112ManualVerifyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G112RequestMessage", ReplyAction="ns:G112ResponseMessage")]
        System.Threading.Tasks.Task<G112ManualVerifyResponse> G112ManualVerifyAsync(G112ManualVerifyRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G120DispenseRequest)
        // of message G120DispenseRequest does not match the default value (G120Dispense)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G120RequestMessage", ReplyAction="ns:G120ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G120DispenseResponse G120Dispense(G120DispenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G120RequestMessage", ReplyAction="ns:G120ResponseMessage")]
        System.Threading.Tasks.Task<G120DispenseResponse> G120DispenseAsync(G120DispenseRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G121UndoDispenseRequest)
        // of message G121UndoDispenseRequest does not match the default value (G121UndoDispense)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G121RequestMessage", ReplyAction="ns:G121ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G121UndoDispenseResponse G121UndoDispense(G121UndoDispenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G121RequestMessage", ReplyAction="ns:G121ResponseMessage")]
        System.Threading.Tasks.Task<G121UndoDispenseResponse> G121UndoDispenseAsync(G121UndoDispenseRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G122DispenseManualEntryRequest)
        // of message G122DispenseManualEntryRequest does not match the default value (G122DispenseManualEntry)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G122RequestMessage", ReplyAction="ns:G122ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        G122DispenseManualEntryResponse G122DispenseManualEntry(G122DispenseManualEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G122RequestMessage", ReplyAction="ns:G122ResponseMessage")]
        System.Threading.Tasks.Task<G122DispenseManualEntryResponse> G122DispenseManualEntryAsync(G122DispenseManualEntryRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G123UndoDispenseManualEntryRequest)
        // of message G123UndoDispenseManualEntryRequest does not match the default value (G123UndoDispenseManualEntry)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G123RequestMessage", ReplyAction="ns:G123ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        G123UndoDispenseManualEntryResponse G123UndoDispenseManualEntry(G123UndoDispenseManualEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G123RequestMessage", ReplyAction="ns:G123ResponseMessage")]
        System.Threading.Tasks.Task<G123UndoDispenseManualEntryResponse> G123UndoDispenseManualEntryAsync(G123UndoDispenseManualEntryRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G130DestroyRequest)
        // of message G130DestroyRequest does not match the default value (G130Destroy)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G130RequestMessage", ReplyAction="ns:G130ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G130DestroyResponse G130Destroy(G130DestroyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G130RequestMessage", ReplyAction="ns:G130ResponseMessage")]
        System.Threading.Tasks.Task<G130DestroyResponse> G130DestroyAsync(G130DestroyRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G140ExportRequest)
        // of message G140ExportRequest does not match the default value (G140Export)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G140RequestMessage", ReplyAction="ns:G140ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G140ExportResponse G140Export(G140ExportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G140RequestMessage", ReplyAction="ns:G140ResponseMessage")]
        System.Threading.Tasks.Task<G140ExportResponse> G140ExportAsync(G140ExportRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G141UndoExportRequest)
        // of message G141UndoExportRequest does not match the default value (G141UndoExport)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G141RequestMessage", ReplyAction="ns:G141ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G141UndoExportResponse G141UndoExport(G141UndoExportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G141RequestMessage", ReplyAction="ns:G141ResponseMessage")]
        System.Threading.Tasks.Task<G141UndoExportResponse> G141UndoExportAsync(G141UndoExportRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G150SampleRequest)
        // of message G150SampleRequest does not match the default value (G150Sample)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G150RequestMessage", ReplyAction="ns:G150ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G150SampleResponse G150Sample(G150SampleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G150RequestMessage", ReplyAction="ns:G150ResponseMessage")]
        System.Threading.Tasks.Task<G150SampleResponse> G150SampleAsync(G150SampleRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G151UndoSampleRequest)
        // of message G151UndoSampleRequest does not match the default value (G151UndoSample)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G151RequestMessage", ReplyAction="ns:G151ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G151UndoSampleResponse G151UndoSample(G151UndoSampleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G151RequestMessage", ReplyAction="ns:G151ResponseMessage")]
        System.Threading.Tasks.Task<G151UndoSampleResponse> G151UndoSampleAsync(G151UndoSampleRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G160FreeSampleRequest)
        // of message G160FreeSampleRequest does not match the default value (G160FreeSample)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G160RequestMessage", ReplyAction="ns:G160ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G160FreeSampleResponse G160FreeSample(G160FreeSampleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G160RequestMessage", ReplyAction="ns:G160ResponseMessage")]
        System.Threading.Tasks.Task<G160FreeSampleResponse> G160FreeSampleAsync(G160FreeSampleRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G161UndoFreeSampleRequest)
        // of message G161UndoFreeSampleRequest does not match the default value (G161UndoFreeSample)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G161RequestMessage", ReplyAction="ns:G161ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G161UndoFreeSampleResponse G161UndoFreeSample(G161UndoFreeSampleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G161RequestMessage", ReplyAction="ns:G161ResponseMessage")]
        System.Threading.Tasks.Task<G161UndoFreeSampleResponse> G161UndoFreeSampleAsync(G161UndoFreeSampleRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G170LockRequest)
        // of message G170LockRequest does not match the default value (G170Lock)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G170RequestMessage", ReplyAction="ns:G170ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G170LockResponse G170Lock(G170LockRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G170RequestMessage", ReplyAction="ns:G170ResponseMessage")]
        System.Threading.Tasks.Task<G170LockResponse> G170LockAsync(G170LockRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G171UndoLockRequest)
        // of message G171UndoLockRequest does not match the default value (G171UndoLock)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G171RequestMessage", ReplyAction="ns:G171ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G171UndoLockResponse G171UndoLock(G171UndoLockRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G171RequestMessage", ReplyAction="ns:G171ResponseMessage")]
        System.Threading.Tasks.Task<G171UndoLockResponse> G171UndoLockAsync(G171UndoLockRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G180StolenRequest)
        // of message G180StolenRequest does not match the default value (G180Stolen)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G180RequestMessage", ReplyAction="ns:G180ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G180StolenResponse G180Stolen(G180StolenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G180RequestMessage", ReplyAction="ns:G180ResponseMessage")]
        System.Threading.Tasks.Task<G180StolenResponse> G180StolenAsync(G180StolenRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G182StolenManualEntryRequest)
        // of message G182StolenManualEntryRequest does not match the default value (G182StolenManualEntry)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G182RequestMessage", ReplyAction="ns:G182ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        G182StolenManualEntryResponse G182StolenManualEntry(G182StolenManualEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G182RequestMessage", ReplyAction="ns:G182ResponseMessage")]
        System.Threading.Tasks.Task<G182StolenManualEntryResponse> G182StolenManualEntryAsync(G182StolenManualEntryRequest request);
    }
}
