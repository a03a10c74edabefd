/*
 * Wraps four card operations for callers that pass wide (LPWStr) strings: signing a document
 * string, signing at an XPath, signing an XML file from a source path to a target path, and
 * reading the card holder's data. Each method follows the same sequence. It logs entry and each
 * input, calls the matching EDowodService method, logs the out values and the boolean result, and
 * then returns that result unchanged. All four methods share one static logger and hold no other
 * state.
 */
using System.Runtime.InteropServices;

namespace dorleNor.Common.Library
{
  public class ExportEDowod
  {
    /// <summary>
    /// Built once from Config.Instance when the class is first used; every call from every method
    /// writes through this same instance.
    /// </summary>
    private static readonly Logger logger = Logger.GetInstance(Config.Instance);

    /// <summary>
    /// The log label "EDowodPodpisz" differs from the method name, so log searches must use the
    /// label.
    /// </summary>
    public static bool EDowodSignDocExport(
      [MarshalAs(UnmanagedType.LPWStr)] string docToSign, 
      bool withVerifySign, 
      bool returnOnlyDigitialSign, 
      [MarshalAs(UnmanagedType.LPWStr)] string driverPath ,
      [MarshalAs(UnmanagedType.LPWStr)] string pin , 
      [MarshalAs(UnmanagedType.LPWStr)] string deviceName,
      [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, 
      [MarshalAs(UnmanagedType.LPWStr)] out string xmlResult
    ) {
      // Entry and exit use the same label string so their log lines pair up; change both together.
      logger.WriteFuncIn("EDowodPodpisz");
      logger.WriteInParam(nameof (docToSign), docToSign);
      logger.WriteInParam(nameof(withVerifySign), withVerifySign);
      logger.WriteInParam(nameof(returnOnlyDigitialSign), returnOnlyDigitialSign);
      logger.WriteInParam(nameof (driverPath), driverPath);
      // Any new secret parameter should go through WriteInParamAsSHA256 like pin, not
      // WriteInParam.
      logger.WriteInParamAsSHA256(nameof (pin), pin);
      logger.WriteInParam(nameof (deviceName), deviceName);
      
      // The argument order differs from this method's own parameters: pin comes before
      // withVerifySign, and a fixed true follows driverPath. Keep this order if either signature
      // changes.
      bool result = EDowodService.SignDoc(docToSign, pin, withVerifySign, returnOnlyDigitialSign, driverPath, true, deviceName , out errorDesc, out xmlResult);
      
      // The out values are only logged here because the service call assigns them.
      logger.WriteOutParam(nameof (errorDesc), errorDesc);
      logger.WriteOutParam(nameof (xmlResult), xmlResult);
      logger.WriteFuncOut("EDowodPodpisz", result);
      
      return result;
    }

    /// <summary>
    /// Like EDowodSignDocExport but takes an xpath and has no returnOnlyDigitialSign flag.
    /// </summary>
    public static bool EDowodSignDocXPathExport(
      [MarshalAs(UnmanagedType.LPWStr)] string docToSign, 
      [MarshalAs(UnmanagedType.LPWStr)] string xpath, 
      bool withVerifySign,
      [MarshalAs(UnmanagedType.LPWStr)] string driverPath, 
      [MarshalAs(UnmanagedType.LPWStr)] string pin, 
      [MarshalAs(UnmanagedType.LPWStr)] string deviceName, 
      [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc, 
      [MarshalAs(UnmanagedType.LPWStr)] out string xmlResult) 
    { 
      logger.WriteFuncIn("EDowodPodpiszXPath");
      logger.WriteInParam(nameof (docToSign), docToSign);
      logger.WriteInParam(nameof (xpath), xpath);
      logger.WriteInParam(nameof(withVerifySign), withVerifySign);
      logger.WriteInParam(nameof (driverPath), driverPath);
      logger.WriteInParamAsSHA256(nameof (pin), pin);
      logger.WriteInParam(nameof (deviceName), deviceName);
      
      // xpath is passed second, and the same fixed true follows driverPath as in SignDoc.
      bool result = EDowodService.SignDocXPath(docToSign, xpath, pin, withVerifySign, driverPath, true, deviceName, out errorDesc, out xmlResult);
      
      logger.WriteOutParam(nameof (errorDesc), errorDesc);
      logger.WriteOutParam(nameof (xmlResult), xmlResult);
      logger.WriteFuncOut("EDowodPodpiszXPath", result);
      
      return result;
    }

    /// <summary>
    /// File-based variant with no xmlResult out value; only errorDesc and the boolean come back to
    /// the caller.
    /// </summary>
    public static bool EDowodSignXMLExport(
      [MarshalAs(UnmanagedType.LPWStr)] string pathToSource, 
      [MarshalAs(UnmanagedType.LPWStr)] string pathToTarget, 
      [MarshalAs(UnmanagedType.LPWStr)] string xpath,
      [MarshalAs(UnmanagedType.LPWStr)] string driverPath, 
      [MarshalAs(UnmanagedType.LPWStr)] string pin, 
      [MarshalAs(UnmanagedType.LPWStr)] string deviceName, 
      [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc) 
    { 
      logger.WriteFuncIn("EDowodPodpiszXML");
      logger.WriteInParam(nameof (pathToSource), pathToSource);
      logger.WriteInParam(nameof (pathToTarget), pathToTarget);
      logger.WriteInParam(nameof (xpath), xpath);
      logger.WriteInParam(nameof (driverPath), driverPath);
      logger.WriteInParamAsSHA256(nameof (pin), pin);
      logger.WriteInParam(nameof (deviceName), deviceName);
      
      // Both boolean arguments are fixed here (true before driverPath, false after) rather than
      // taken from the caller, unlike the two methods above.
      bool result = EDowodService.SignXML(pathToSource, pathToTarget, xpath, pin, true, driverPath, false, deviceName, out errorDesc);

      logger.WriteOutParam(nameof (errorDesc), errorDesc);
      logger.WriteFuncOut("EDowodPodpiszXML", result);
      
      return result;
    }

    /// <summary>
    /// Takes docToSign and withVerifySign like the signing methods, but returns identity fields
    /// instead of signed output.
    /// </summary>
    public static bool EDowodGetUserDataExport(
      [MarshalAs(UnmanagedType.LPWStr)] string docToSign, 
      bool withVerifySign,
      [MarshalAs(UnmanagedType.LPWStr)] string driverPath, 
      [MarshalAs(UnmanagedType.LPWStr)] string pin,
      [MarshalAs(UnmanagedType.LPWStr)] string deviceName,
      [MarshalAs(UnmanagedType.LPWStr)] out string serialNumber,
      [MarshalAs(UnmanagedType.LPWStr)] out string firstName, 
      [MarshalAs(UnmanagedType.LPWStr)] out string lastName, 
      [MarshalAs(UnmanagedType.LPWStr)] out string PESEL,
      [MarshalAs(UnmanagedType.LPWStr)] out string dateOfBirth,
      out char gender,
      [MarshalAs(UnmanagedType.LPWStr)] out string errorDesc) 
    { 
      logger.WriteFuncIn("EDowodPobierzDane");
      logger.WriteInParam(nameof(docToSign), docToSign); 
      logger.WriteInParam(nameof(withVerifySign), withVerifySign); 
      logger.WriteInParam(nameof(driverPath), driverPath);
      logger.WriteInParamAsSHA256(nameof(pin), pin);
      logger.WriteInParam(nameof(deviceName), deviceName);
      
      // The arguments are passed in the same order as this method's parameters, with gender as a
      // char.
      bool result = EDowodService.GetUserData(docToSign, withVerifySign, driverPath, pin, deviceName, out serialNumber, out firstName, out lastName, out PESEL, out dateOfBirth, out gender, out errorDesc);
      
      // Every out value is logged except gender.
      logger.WriteOutParam(nameof(serialNumber), serialNumber);
      logger.WriteOutParam(nameof(firstName), firstName);
      logger.WriteOutParam(nameof(lastName), lastName);
      logger.WriteOutParam(nameof(PESEL), PESEL);
      logger.WriteOutParam(nameof(dateOfBirth), dateOfBirth);
      logger.WriteOutParam(nameof(errorDesc), errorDesc); 
      logger.WriteFuncOut("EDowodPobierzDane", result);
      return result;
    }
  }
}
