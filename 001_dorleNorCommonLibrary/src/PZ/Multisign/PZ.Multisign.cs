namespace dorleNor.Common.Library.PZ.Multisign {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ws.multisign.zp.epuap.gov.pl", ConfigurationName="PZ.Multisign.TPMultisignServiceInterface")]
    public interface TPMultisignServiceInterface {
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="addDocumentToRequest", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(MultiSignWsException), Action="addDocumentToRequest", Name="MultiSignWsException", Namespace="http://exception.ws.multisign.zp.epuap.gov.pl")]
        addDocumentToRequestResponse addDocumentToRequest(addDocumentToRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="addDocumentToRequest", ReplyAction="*")]
        System.Threading.Tasks.Task<addDocumentToRequestResponse> addDocumentToRequestAsync(addDocumentToRequestRequest request);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="initRequest", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(MultiSignWsException), Action="initRequest", Name="MultiSignWsException", Namespace="http://exception.ws.multisign.zp.epuap.gov.pl")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="initRequestReturn")]
        initRequestResponse initRequest(initRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="initRequest", ReplyAction="*")]
        System.Threading.Tasks.Task<initRequestResponse> initRequestAsync(initRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getSignedDocument", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(MultiSignWsException), Action="getSignedDocument", Name="MultiSignWsException", Namespace="http://exception.ws.multisign.zp.epuap.gov.pl")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="getSignedDocumentReturn")]
        getSignedDocumentResponse getSignedDocument(getSignedDocumentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getSignedDocument", ReplyAction="*")]
        System.Threading.Tasks.Task<getSignedDocumentResponse> getSignedDocumentAsync(getSignedDocumentRequest request);
    }
}
