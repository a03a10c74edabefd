namespace dorleNor.Common.Library.ELDATIA.MixedBulkServices {
    using System;
    
    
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
    public enum CatalogUndoUseCaseMixed_Type {
        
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogUseCaseMixedManualUndo_Type {
        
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogUseCaseMixedManual_Type {
        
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:types.nmvs.eu:v5.0")]
    public enum CatalogUseCaseMixed_Type {
        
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
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:services.nmvs.eu:v5.0", ConfigurationName="ELDATIA.MixedBulkServices.IMixedBulkServices")]
    public interface IMixedBulkServices {
        
        // CODEGEN: Generating message contract since the wrapper name (PingMixedBulkRequest)
        // of message PingMixedBulkRequest does not match the default value (PingMixedBulk)
        [System.ServiceModel.OperationContractAttribute(Action="ns:PingRequestMessage", ReplyAction="ns:PingResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ResponsePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O5_ResultMixedBulk_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O2_Bulk_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ManualRequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        PingMixedBulkResponse PingMixedBulk(PingMixedBulkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:PingRequestMessage", ReplyAction="ns:PingResponseMessage")]
        System.Threading.Tasks.Task<PingMixedBulkResponse> PingMixedBulkAsync(PingMixedBulkRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G195SubmitBulkTransactionRequest)
        // of message G195SubmitBulkTransactionRequest does not match the default value (G195SubmitBulkTransaction)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G195RequestMessage", ReplyAction="ns:G195ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ResponsePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O5_ResultMixedBulk_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O2_Bulk_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ManualRequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        G195SubmitBulkTransactionResponse G195SubmitBulkTransaction(G195SubmitBulkTransactionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G195RequestMessage", ReplyAction="ns:G195ResponseMessage")]
        System.Threading.Tasks.Task<G195SubmitBulkTransactionResponse> G195SubmitBulkTransactionAsync(G195SubmitBulkTransactionRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (G196RequestBulkTransactionResultRequest)
        // of message G196RequestBulkTransactionResultRequest does not match the default value (G196RequestBulkTransactionResult)
        [System.ServiceModel.OperationContractAttribute(Action="ns:G196RequestMessage", ReplyAction="ns:G196ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ResponsePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O5_ResultMixedBulk_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O2_Bulk_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ManualRequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        G196RequestBulkTransactionResultResponse G196RequestBulkTransactionResult(G196RequestBulkTransactionResultRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G196RequestMessage", ReplyAction="ns:G196ResponseMessage")]
        System.Threading.Tasks.Task<G196RequestBulkTransactionResultResponse> G196RequestBulkTransactionResultAsync(G196RequestBulkTransactionResultRequest request);
    }
}
