namespace dorleNor.Common.Library.PZ.Signing {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://signing.ws.comarch.gov", ConfigurationName="ePUAP.TpSigning.TPSigning")]
    public interface TPSigning {
        
        [System.ServiceModel.OperationContractAttribute(Action="hasTrustedProfileInstitution", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSSigningException), Action="hasTrustedProfileInstitution", Name="WSSigningException", Namespace="http://exception.ws.comarch.gov")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        hasTrustedProfileInstitutionResponse hasTrustedProfileInstitution(hasTrustedProfileInstitutionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="hasTrustedProfilePerson", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSSigningException), Action="hasTrustedProfilePerson", Name="WSSigningException", Namespace="http://exception.ws.comarch.gov")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        hasTrustedProfilePersonResponse hasTrustedProfilePerson(hasTrustedProfilePersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="addDocumentToSigning", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSSigningException), Action="addDocumentToSigning", Name="WSSigningException", Namespace="http://exception.ws.comarch.gov")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        addDocumentToSigningResponse addDocumentToSigning(addDocumentToSigningRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="getSignedDocument", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSSigningException), Action="getSignedDocument", Name="WSSigningException", Namespace="http://exception.ws.comarch.gov")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        getSignedDocumentResponse getSignedDocument(getSignedDocumentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="verifySignedDocument", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WSSigningException), Action="verifySignedDocument", Name="WSSigningException", Namespace="http://exception.ws.comarch.gov")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        verifySignedDocumentResponse verifySignedDocument(verifySignedDocumentRequest request);
    }
}
