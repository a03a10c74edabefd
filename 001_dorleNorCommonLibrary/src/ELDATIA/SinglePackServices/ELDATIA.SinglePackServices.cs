namespace dorleNor.Common.Library.ELDATIA.SinglePackServices {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogNotificationCode_Type {
        
        NMVS_NOTIFY_AU_01,
        
        NMVS_NOTIFY_AU_02,
        
        NMVS_NOTIFY_PMS_01,
        
        NMVS_NOTIFY_PMS_03,
        
        NMVS_NOTIFY_PMS_04,
        
        NMVS_NOTIFY_IMT_01,
        
        NMVS_FE_AU_25,
        
        NMVS_NOTIFY_PCK_01,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogProductSchema_Type {
        
        GTIN,
        
        PPN,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogReturnCode_Type {
        
        NMVS_ERROR,
        
        NMVS_FE_AU_01,
        
        NMVS_FE_AU_02,
        
        NMVS_FE_AU_03,
        
        NMVS_FE_AU_05,
        
        NMVS_FE_AU_09,
        
        NMVS_FE_AU_10,
        
        NMVS_FE_AU_11,
        
        NMVS_FE_AU_12,
        
        NMVS_FE_AU_15,
        
        NMVS_FE_AU_26,
        
        NMVS_FE_AU_27,
        
        NMVS_FE_AU_29,
        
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
        
        NMVS_TE_IF_01,
        
        NMVS_FE_TX_07,
        
        NMVS_TE_TX_03,
        
        NMVS_FE_TX_08,
        
        NMVS_FE_TX_09,
        
        NMVS_NC_PC_15,
        
        NMVS_NC_PC_16,
        
        NMVS_NC_PC_17,
        
        NMVS_NC_PC_18,
        
        NMVS_NC_PC_19,
        
        NMVS_FE_TX_10,
        
        NMVS_TE_REQ_03,
        
        NMVS_TE_REQ_04,
        
        NMVS_TE_REQ_05,
        
        NMVS_FE_LOT_15,
        
        NMVS_NC_PCK_28,
        
        NMVS_NC_PCK_29,
        
        NMVS_NC_PCK_30,
        
        NMVS_NC_PCK_31,
        
        NMVS_NC_PCK_32,
        
        NMVS_FE_LOT_17,
        
        NMVS_FE_LOT_18,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogState_Type {
        
        ACTIVE,
        
        INACTIVE,
        
        UNKNOWN,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:services.nmvs.eu:v5.0", ConfigurationName="ELDATIA.SinglePackServices.ISinglePackServices")]
    public interface ISinglePackServices {
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="ns:PingRequestMessage", ReplyAction="ns:PingResponseMessage")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        PingSinglePackResponse PingSinglePack(PingSinglePackRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:PingRequestMessage", ReplyAction="ns:PingResponseMessage")]
        System.Threading.Tasks.Task<PingSinglePackResponse> PingSinglePackAsync(PingSinglePackRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G110RequestMessage", ReplyAction="ns:G110ResponseMessage")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G110VerifyResponse G110Verify(G110VerifyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G110RequestMessage", ReplyAction="ns:G110ResponseMessage")]
        System.Threading.Tasks.Task<G110VerifyResponse> G110VerifyAsync(G110VerifyRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G112RequestMessage", ReplyAction="ns:G112ResponseMessage")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G112ManualVerifyResponse G112ManualVerify(G112ManualVerifyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G112RequestMessage", ReplyAction="ns:G112ResponseMessage")]
        System.Threading.Tasks.Task<G112ManualVerifyResponse> G112ManualVerifyAsync(G112ManualVerifyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G120RequestMessage", ReplyAction="ns:G120ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        G120DispenseResponse G120Dispense(G120DispenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G120RequestMessage", ReplyAction="ns:G120ResponseMessage")]
        System.Threading.Tasks.Task<G120DispenseResponse> G120DispenseAsync(G120DispenseRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G121RequestMessage", ReplyAction="ns:G121ResponseMessage")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G121UndoDispenseResponse G121UndoDispense(G121UndoDispenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G121RequestMessage", ReplyAction="ns:G121ResponseMessage")]
        System.Threading.Tasks.Task<G121UndoDispenseResponse> G121UndoDispenseAsync(G121UndoDispenseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G122RequestMessage", ReplyAction="ns:G122ResponseMessage")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G122DispenseManualEntryResponse G122DispenseManualEntry(G122DispenseManualEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G122RequestMessage", ReplyAction="ns:G122ResponseMessage")]
        System.Threading.Tasks.Task<G122DispenseManualEntryResponse> G122DispenseManualEntryAsync(G122DispenseManualEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G123RequestMessage", ReplyAction="ns:G123ResponseMessage")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        G123UndoDispenseManualEntryResponse G123UndoDispenseManualEntry(G123UndoDispenseManualEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G123RequestMessage", ReplyAction="ns:G123ResponseMessage")]
        System.Threading.Tasks.Task<G123UndoDispenseManualEntryResponse> G123UndoDispenseManualEntryAsync(G123UndoDispenseManualEntryRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G130RequestMessage", ReplyAction="ns:G130ResponseMessage")]
        G130DestroyResponse G130Destroy(G130DestroyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G130RequestMessage", ReplyAction="ns:G130ResponseMessage")]
        System.Threading.Tasks.Task<G130DestroyResponse> G130DestroyAsync(G130DestroyRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G140RequestMessage", ReplyAction="ns:G140ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        G140ExportResponse G140Export(G140ExportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G140RequestMessage", ReplyAction="ns:G140ResponseMessage")]
        System.Threading.Tasks.Task<G140ExportResponse> G140ExportAsync(G140ExportRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G141RequestMessage", ReplyAction="ns:G141ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        G141UndoExportResponse G141UndoExport(G141UndoExportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G141RequestMessage", ReplyAction="ns:G141ResponseMessage")]
        System.Threading.Tasks.Task<G141UndoExportResponse> G141UndoExportAsync(G141UndoExportRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G150RequestMessage", ReplyAction="ns:G150ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        G150SampleResponse G150Sample(G150SampleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G150RequestMessage", ReplyAction="ns:G150ResponseMessage")]
        System.Threading.Tasks.Task<G150SampleResponse> G150SampleAsync(G150SampleRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G151RequestMessage", ReplyAction="ns:G151ResponseMessage")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        G151UndoSampleResponse G151UndoSample(G151UndoSampleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G151RequestMessage", ReplyAction="ns:G151ResponseMessage")]
        System.Threading.Tasks.Task<G151UndoSampleResponse> G151UndoSampleAsync(G151UndoSampleRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G160RequestMessage", ReplyAction="ns:G160ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G160FreeSampleResponse G160FreeSample(G160FreeSampleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G160RequestMessage", ReplyAction="ns:G160ResponseMessage")]
        System.Threading.Tasks.Task<G160FreeSampleResponse> G160FreeSampleAsync(G160FreeSampleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G161RequestMessage", ReplyAction="ns:G161ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G161UndoFreeSampleResponse G161UndoFreeSample(G161UndoFreeSampleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G161RequestMessage", ReplyAction="ns:G161ResponseMessage")]
        System.Threading.Tasks.Task<G161UndoFreeSampleResponse> G161UndoFreeSampleAsync(G161UndoFreeSampleRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G170RequestMessage", ReplyAction="ns:G170ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G170LockResponse G170Lock(G170LockRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G170RequestMessage", ReplyAction="ns:G170ResponseMessage")]
        System.Threading.Tasks.Task<G170LockResponse> G170LockAsync(G170LockRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G171RequestMessage", ReplyAction="ns:G171ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G171UndoLockResponse G171UndoLock(G171UndoLockRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G171RequestMessage", ReplyAction="ns:G171ResponseMessage")]
        System.Threading.Tasks.Task<G171UndoLockResponse> G171UndoLockAsync(G171UndoLockRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G180RequestMessage", ReplyAction="ns:G180ResponseMessage")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        G180StolenResponse G180Stolen(G180StolenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G180RequestMessage", ReplyAction="ns:G180ResponseMessage")]
        System.Threading.Tasks.Task<G180StolenResponse> G180StolenAsync(G180StolenRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G182RequestMessage", ReplyAction="ns:G182ResponseMessage")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O1_SinglePack_Type))]
        G182StolenManualEntryResponse G182StolenManualEntry(G182StolenManualEntryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G182RequestMessage", ReplyAction="ns:G182ResponseMessage")]
        System.Threading.Tasks.Task<G182StolenManualEntryResponse> G182StolenManualEntryAsync(G182StolenManualEntryRequest request);
    }
}
