/*
 * Exposes six pack operations against the register as static methods, each taking the same flat
 * set of product, connection and credential strings and returning a bool plus nine out strings.
 * Control runs from a public method through the shared static logger, via LogParamIn, into the
 * matching ELDATIAServiceProxy call, and back out through LogParamOut. Because logging sits
 * between the two encoding conversions, the log records inputs after their UTF-8 conversion and
 * outputs before their ANSI conversion. The methods differ only in which input is converted
 * besides the common set and in which proxy method they call. No state is shared other than the
 * logger.
 */
namespace dorleNor.Common.Library
{
	/// <summary>
	/// Entry points for pack operations against the register. Every method follows the same order:
	/// convert text inputs from ANSI to UTF-8, log the inputs, call ELDATIAServiceProxy, log the raw
	/// results, then convert the text outputs back to ANSI for the caller.
	/// </summary>
	public class ExportELDATIA
	{
		/// <summary>
		/// Odwołanie do loggera
		/// </summary>
		static readonly Logger logger = Logger.GetInstance(Config.Instance);

		/// <summary>
		/// Writes each request field to the log under its parameter name. It takes no
		/// undoOperationId, so the undo methods pass their inputs here without that id.
		/// </summary>
		private static void LogParamIn(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId, string softVersion, string url, int envConfigMode, string certBase64, string certPassword, string clientId, string userId, string password)
		{
			// isGTIN and envConfigMode are non-string values and go through the same WriteInParam
			// call as the strings.
			logger.WriteInParam("isGTIN", isGTIN);
			logger.WriteInParam("productNumber", productNumber);
			logger.WriteInParam("expirationDate", expirationDate);
			logger.WriteInParam("serialNumber", serialNumber);
			logger.WriteInParam("batch", batch);
			logger.WriteInParam("operationId", operationId);
			logger.WriteInParam("softVersion", softVersion);
			logger.WriteInParam("url", url);
			logger.WriteInParam("envConfigMode", envConfigMode);
			// certBase64, certPassword and password go through WriteInParamAsSHA256 instead of
			// WriteInParam. A new credential parameter should use the same call, not the plain
			// one.
			logger.WriteInParamAsSHA256("certBase64", certBase64);
			logger.WriteInParamAsSHA256("certPassword", certPassword);
			logger.WriteInParam("clientId", clientId);
			logger.WriteInParam("userId", userId);
			logger.WriteInParamAsSHA256("password", password);
		}

		/// <summary>
		/// Writes the nine proxy outputs under their names. Callers pass the values straight from
		/// the proxy, before any ANSI conversion.
		/// </summary>
		private static void LogParamOut(string nmvsOperationId, string notificationDesc, string notificationCode, string errorDesc, string errorCode, string state, string stateReason, string intermarketFlag, string NHRN)
		{
			logger.WriteOutParam("nmvsOperationId", nmvsOperationId);
			logger.WriteOutParam("notificationDesc", notificationDesc);
			logger.WriteOutParam("notificationCode", notificationCode);
			logger.WriteOutParam("errorDesc", errorDesc);
			logger.WriteOutParam("errorCode", errorCode);
			logger.WriteOutParam("state", state);
			logger.WriteOutParam("stateReason", stateReason);
			logger.WriteOutParam("intermarketFlag", intermarketFlag);
			logger.WriteOutParam("NHRN", NHRN);
		}


		/// <summary>
		/// Checks a pack against the register without changing it. It is the only method here that
		/// converts neither operationId nor undoOperationId, so operationId reaches the proxy and
		/// the log exactly as the caller gave it.
		/// </summary>
		public static bool ELDATIAVerify(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId, string softVersion, string url, int envConfigMode, string certBase64, string certPassword, string clientId, string userId, string password, out string nmvsOperationId, out string notificationDesc, out string notificationCode, out string errorDesc, out string errorCode, out string state, out string stateReason, out string intermarketFlag, out string NHRN)
		{
			// The tag written here and at the end is a fixed string unrelated to the method name.
			// Searching the log for "ELDATIAVerify" finds nothing; the same holds for every method
			// in this class.
			logger.WriteFuncIn("ELDATIASprawdz");

			// Only the listed fields are converted. serialNumber and certBase64 are never
			// converted in any method and pass through in the caller's encoding, as do the
			// non-string isGTIN and envConfigMode.
			productNumber = productNumber.Ansi2Utf8();
			expirationDate = expirationDate.Ansi2Utf8();
			batch = batch.Ansi2Utf8();
			softVersion = softVersion.Ansi2Utf8();
			url = url.Ansi2Utf8();
			certPassword = certPassword.Ansi2Utf8();
			clientId = clientId.Ansi2Utf8();
			userId = userId.Ansi2Utf8();
			password = password.Ansi2Utf8();

			// Called after the conversions, so logged text shows the UTF-8 forms that are actually
			// sent to the proxy.
			LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password);
			// The proxy fills all nine out strings and returns the result flag. There is no
			// try/catch, so if it throws, LogParamOut, the ANSI conversions and WriteFuncOut are
			// all skipped and the exception reaches the caller.
			bool result = ELDATIAServiceProxy.Verify(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password, out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag, out NHRN);
			// Runs before the conversions below, so the log keeps the proxy's own UTF-8 text
			// rather than what the caller receives.
			LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason, intermarketFlag, NHRN);

			// Each out string is reassigned in place, and the caller gets only the converted
			// values. The same nine fields are converted in the same order in every method.
			nmvsOperationId = nmvsOperationId.Uft82Ansi();
			notificationDesc = notificationDesc.Uft82Ansi();
			notificationCode = notificationCode.Uft82Ansi();
			errorDesc = errorDesc.Uft82Ansi();
			errorCode = errorCode.Uft82Ansi();
			state = state.Uft82Ansi();
			stateReason = stateReason.Uft82Ansi();
			intermarketFlag = intermarketFlag.Uft82Ansi();
			NHRN = NHRN.Uft82Ansi();

			// Logs the same bool that is returned, so the log's result always matches what the
			// caller sees.
			logger.WriteFuncOut("ELDATIASprawdz", result);
			return result;
		}

		/// <summary>
		/// Marks a pack as dispensed in the register. It has the same parameters and flow as
		/// ELDATIAVerify, with operationId converted as well.
		/// </summary>
		public static bool ELDATIADispense(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId, string softVersion, string url, int envConfigMode, string certBase64, string certPassword, string clientId, string userId, string password, out string nmvsOperationId, out string notificationDesc, out string notificationCode, out string errorDesc, out string errorCode, out string state, out string stateReason, out string intermarketFlag, out string NHRN)
		{
			// This tag differs from the method name, as in ELDATIAVerify.
			logger.WriteFuncIn("ELDATIAWydaj");

			productNumber = productNumber.Ansi2Utf8();
			expirationDate = expirationDate.Ansi2Utf8();
			batch = batch.Ansi2Utf8();
			softVersion = softVersion.Ansi2Utf8();
			url = url.Ansi2Utf8();
			// Unlike ELDATIAVerify, this method converts operationId before it is logged and sent.
			operationId = operationId.Ansi2Utf8();
			certPassword = certPassword.Ansi2Utf8();
			clientId = clientId.Ansi2Utf8();
			userId = userId.Ansi2Utf8();
			password = password.Ansi2Utf8();

			// The argument order must match LogParamIn's signature exactly. Every argument is a
			// string except isGTIN and envConfigMode, so a swapped pair would compile and silently
			// log values under the wrong names.
			LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password);
			// The proxy call takes the same arguments as ELDATIAVerify; only the target method
			// differs.
			bool result = ELDATIAServiceProxy.Dispense(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password, out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag, out NHRN);
			LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason, intermarketFlag, NHRN);

			// Converted after logging, as in ELDATIAVerify.
			nmvsOperationId = nmvsOperationId.Uft82Ansi();
			notificationDesc = notificationDesc.Uft82Ansi();
			notificationCode = notificationCode.Uft82Ansi();
			errorDesc = errorDesc.Uft82Ansi();
			errorCode = errorCode.Uft82Ansi();
			state = state.Uft82Ansi();
			stateReason = stateReason.Uft82Ansi();
			intermarketFlag = intermarketFlag.Uft82Ansi();
			NHRN = NHRN.Uft82Ansi();

			// Logged with the same tag used at entry so the two log lines pair up.
			logger.WriteFuncOut("ELDATIAWydaj", result);
			return result;
		}

		/// <summary>
		/// Reverses an earlier dispense. It takes undoOperationId between operationId and
		/// softVersion, so positional callers must insert it there.
		/// </summary>
		public static bool ELDATIAUndoDispense(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId, string undoOperationId, string softVersion, string url, int envConfigMode, string certBase64, string certPassword, string clientId, string userId, string password, out string nmvsOperationId, out string notificationDesc, out string notificationCode, out string errorDesc, out string errorCode, out string state, out string stateReason, out string intermarketFlag, out string NHRN)
		{
			// This tag differs from the method name, as in ELDATIAVerify.
			logger.WriteFuncIn("ELDATIAAnulujWydaj");

			productNumber = productNumber.Ansi2Utf8();
			expirationDate = expirationDate.Ansi2Utf8();
			batch = batch.Ansi2Utf8();
			softVersion = softVersion.Ansi2Utf8();
			url = url.Ansi2Utf8();
			// undoOperationId is converted here, but operationId is not, so operationId reaches
			// the proxy in the caller's encoding.
			undoOperationId = undoOperationId.Ansi2Utf8();
			certPassword = certPassword.Ansi2Utf8();
			clientId = clientId.Ansi2Utf8();
			userId = userId.Ansi2Utf8();
			password = password.Ansi2Utf8();

			// undoOperationId is not passed here, because LogParamIn has no parameter for it, so
			// it never appears in the input log.
			LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password);
			// Both operationId and undoOperationId are passed, in that order, matching the proxy's
			// parameter positions.
			bool result = ELDATIAServiceProxy.UndoDispense(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, undoOperationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password, out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag, out NHRN);
			LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason, intermarketFlag, NHRN);

			// Same output conversion as the other operations.
			nmvsOperationId = nmvsOperationId.Uft82Ansi();
			notificationDesc = notificationDesc.Uft82Ansi();
			notificationCode = notificationCode.Uft82Ansi();
			errorDesc = errorDesc.Uft82Ansi();
			errorCode = errorCode.Uft82Ansi();
			state = state.Uft82Ansi();
			stateReason = stateReason.Uft82Ansi();
			intermarketFlag = intermarketFlag.Uft82Ansi();
			NHRN = NHRN.Uft82Ansi();

			// Closes the log entry opened above with the same tag.
			logger.WriteFuncOut("ELDATIAAnulujWydaj", result);
			return result;
		}

		/// <summary>
		/// Marks a pack as destroyed in the register, with the same parameters and conversion rules
		/// as ELDATIADispense.
		/// </summary>
		public static bool ELDATIADestroy(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId, string softVersion, string url, int envConfigMode, string certBase64, string certPassword, string clientId, string userId, string password, out string nmvsOperationId, out string notificationDesc, out string notificationCode, out string errorDesc, out string errorCode, out string state, out string stateReason, out string intermarketFlag, out string NHRN)
		{
			// This tag differs from the method name, as in ELDATIAVerify.
			logger.WriteFuncIn("ELDATIAZniszcz");

			productNumber = productNumber.Ansi2Utf8();
			expirationDate = expirationDate.Ansi2Utf8();
			batch = batch.Ansi2Utf8();
			softVersion = softVersion.Ansi2Utf8();
			url = url.Ansi2Utf8();
			// operationId is converted here, matching ELDATIADispense.
			operationId = operationId.Ansi2Utf8();
			certPassword = certPassword.Ansi2Utf8();
			clientId = clientId.Ansi2Utf8();
			userId = userId.Ansi2Utf8();
			password = password.Ansi2Utf8();

			// Logs the converted inputs, as in the other methods.
			LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password);
			// Forwards to the proxy's Destroy with the same argument list as Dispense.
			bool result = ELDATIAServiceProxy.Destroy(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password, out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag, out NHRN);
			LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason, intermarketFlag, NHRN);

			// Outputs are converted only after LogParamOut has run.
			nmvsOperationId = nmvsOperationId.Uft82Ansi();
			notificationDesc = notificationDesc.Uft82Ansi();
			notificationCode = notificationCode.Uft82Ansi();
			errorDesc = errorDesc.Uft82Ansi();
			errorCode = errorCode.Uft82Ansi();
			state = state.Uft82Ansi();
			stateReason = stateReason.Uft82Ansi();
			intermarketFlag = intermarketFlag.Uft82Ansi();
			NHRN = NHRN.Uft82Ansi();

			// The result is logged and returned unchanged.
			logger.WriteFuncOut("ELDATIAZniszcz", result);
			return result;
		}

		/// <summary>
		/// Records a pack as used as a medical sample, with the same parameters and conversion
		/// rules as ELDATIADispense.
		/// </summary>
		public static bool ELDATIASimple(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId, string softVersion, string url, int envConfigMode, string certBase64, string certPassword, string clientId, string userId, string password, out string nmvsOperationId, out string notificationDesc, out string notificationCode, out string errorDesc, out string errorCode, out string state, out string stateReason, out string intermarketFlag, out string NHRN)
		{
			// This tag differs from the method name, as in ELDATIAVerify.
			logger.WriteFuncIn("ELDATIAZuzyjProbkeLekarska");

			productNumber = productNumber.Ansi2Utf8();
			expirationDate = expirationDate.Ansi2Utf8();
			batch = batch.Ansi2Utf8();
			softVersion = softVersion.Ansi2Utf8();
			url = url.Ansi2Utf8();
			// operationId is converted here, matching ELDATIADispense.
			operationId = operationId.Ansi2Utf8();
			certPassword = certPassword.Ansi2Utf8();
			clientId = clientId.Ansi2Utf8();
			userId = userId.Ansi2Utf8();
			password = password.Ansi2Utf8();

			// Logs the converted inputs, as in the other methods.
			LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password);
			// Forwards to the proxy's Simple with the same argument list as Dispense.
			bool result = ELDATIAServiceProxy.Simple(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password, out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag, out NHRN);
			LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason, intermarketFlag, NHRN);

			// Same nine output conversions as the other operations.
			nmvsOperationId = nmvsOperationId.Uft82Ansi();
			notificationDesc = notificationDesc.Uft82Ansi();
			notificationCode = notificationCode.Uft82Ansi();
			errorDesc = errorDesc.Uft82Ansi();
			errorCode = errorCode.Uft82Ansi();
			state = state.Uft82Ansi();
			stateReason = stateReason.Uft82Ansi();
			intermarketFlag = intermarketFlag.Uft82Ansi();
			NHRN = NHRN.Uft82Ansi();

			// The result is logged and returned unchanged.
			logger.WriteFuncOut("ELDATIAZuzyjProbkeLekarska", result);
			return result;
		}

		/// <summary>
		/// Reverses an earlier medical sample use. Like ELDATIAUndoDispense, it converts
		/// undoOperationId and passes both ids to the proxy.
		/// </summary>
		public static bool ELDATIAUndoSimple(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId, string undoOperationId, string softVersion, string url, int envConfigMode, string certBase64, string certPassword, string clientId, string userId, string password, out string nmvsOperationId, out string notificationDesc, out string notificationCode, out string errorDesc, out string errorCode, out string state, out string stateReason, out string intermarketFlag, out string NHRN)
		{
			// This tag differs from the method name, as in ELDATIAVerify.
			logger.WriteFuncIn("ELDATIAAnulujZuzyjProbkeLekarska");

			productNumber = productNumber.Ansi2Utf8();
			expirationDate = expirationDate.Ansi2Utf8();
			batch = batch.Ansi2Utf8();
			softVersion = softVersion.Ansi2Utf8();
			url = url.Ansi2Utf8();
			// As in ELDATIAUndoDispense, only undoOperationId is converted, not operationId.
			undoOperationId = undoOperationId.Ansi2Utf8();
			certPassword = certPassword.Ansi2Utf8();
			clientId = clientId.Ansi2Utf8();
			userId = userId.Ansi2Utf8();
			password = password.Ansi2Utf8();

			// undoOperationId is omitted from the input log, as in ELDATIAUndoDispense.
			LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password);
			// Passes operationId and undoOperationId in the same positions as the UndoDispense
			// proxy call.
			bool result = ELDATIAServiceProxy.UndoSimple(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, undoOperationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password, out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state, out stateReason, out intermarketFlag, out NHRN);
			LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason, intermarketFlag, NHRN);

			// The outputs are converted back after being logged in their UTF-8 form.
			nmvsOperationId = nmvsOperationId.Uft82Ansi();
			notificationDesc = notificationDesc.Uft82Ansi();
			notificationCode = notificationCode.Uft82Ansi();
			errorDesc = errorDesc.Uft82Ansi();
			errorCode = errorCode.Uft82Ansi();
			state = state.Uft82Ansi();
			stateReason = stateReason.Uft82Ansi();
			intermarketFlag = intermarketFlag.Uft82Ansi();
			NHRN = NHRN.Uft82Ansi();

			// The final log line and the return value carry the same proxy result.
			logger.WriteFuncOut("ELDATIAAnulujZuzyjProbkeLekarska", result);
			return result;
		}
	}
}
