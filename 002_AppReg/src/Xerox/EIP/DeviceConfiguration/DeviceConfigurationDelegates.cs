namespace Xerox.EIP.DeviceConfiguration
{
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void GetAddressBookCompletedEventHandler(object sender, GetAddressBookCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void GetDeviceCapabilitiesCompletedEventHandler(object sender, GetDeviceCapabilitiesCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void GetDeviceInformationCompletedEventHandler(object sender, GetDeviceInformationCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void GetInterfaceVersionCompletedEventHandler(object sender, GetInterfaceVersionCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCode("wsdl", "4.8.3928.0")]
    public delegate void GetWorkflowManagementStateCompletedEventHandler(object sender, GetWorkflowManagementStateCompletedEventArgs e);
}
