namespace dorleNor.Common.Library.ELDATIA.MixedBulkServices {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:services.nmvs.eu:v5.0", ConfigurationName="ELDATIA.MixedBulkServices.IMixedBulkServices")]
    public interface IMixedBulkServices {
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O2_Bulk_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ResponsePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O5_ResultMixedBulk_Type))]
        [System.ServiceModel.OperationContractAttribute(Action="ns:PingRequestMessage", ReplyAction="ns:PingResponseMessage")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ManualRequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        PingMixedBulkResponse PingMixedBulk(PingMixedBulkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:PingRequestMessage", ReplyAction="ns:PingResponseMessage")]
        System.Threading.Tasks.Task<PingMixedBulkResponse> PingMixedBulkAsync(PingMixedBulkRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G195RequestMessage", ReplyAction="ns:G195ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ResponsePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O5_ResultMixedBulk_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O2_Bulk_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ManualRequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        G195SubmitBulkTransactionResponse G195SubmitBulkTransaction(G195SubmitBulkTransactionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G195RequestMessage", ReplyAction="ns:G195ResponseMessage")]
        System.Threading.Tasks.Task<G195SubmitBulkTransactionResponse> G195SubmitBulkTransactionAsync(G195SubmitBulkTransactionRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O2_Bulk_Type))]
        [System.ServiceModel.OperationContractAttribute(Action="ns:G196RequestMessage", ReplyAction="ns:G196ResponseMessage")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ResponsePack_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(O5_ResultMixedBulk_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ManualRequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RequestData_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Header_Type))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PingRequest))]
        G196RequestBulkTransactionResultResponse G196RequestBulkTransactionResult(G196RequestBulkTransactionResultRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="ns:G196RequestMessage", ReplyAction="ns:G196ResponseMessage")]
        System.Threading.Tasks.Task<G196RequestBulkTransactionResultResponse> G196RequestBulkTransactionResultAsync(G196RequestBulkTransactionResultRequest request);
    }
}
