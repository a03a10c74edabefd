/*
 * Exposes six static wrappers around ELDATIAServiceProxy calls, and all of them follow one fixed
 * sequence: write an entry log line, convert most string inputs with Ansi2Utf8, log the inputs,
 * call the proxy, log its nine string results, convert those results with Uft82Ansi and write an
 * exit log line holding the proxy's boolean. That boolean is then returned unchanged. The only
 * shared state is the static logger, so no data is kept between calls. LogParamIn and LogParamOut
 * fix the names and order of the logged parameters for every wrapper. The proxy's out values reach
 * the caller only after both logging and conversion.
 */
namespace dorleNor.Common.Library
{
    /// <summary>
    /// All members are static, so callers need no instance, and calls on different threads share
    /// only the logger.
    /// </summary>
    public class ExportELDATIA
    {
        /// <summary>
        /// Obtained once, when the class is first used, from the configuration singleton; every
        /// wrapper and both logging helpers write through it.
        /// </summary>
        private static readonly Logger logger = Logger.GetInstance(Config.Instance);

        private static void LogParamIn(bool isGTIN, string productNumber, string expirationDate, string serialNumber,
            string batch, string operationId, string softVersion, string url, int envConfigMode, string certBase64,
            string certPassword, string clientId, string userId, string password)
        {
            // Wrappers pass values that have already gone through Ansi2Utf8, so these entries show
            // what the proxy receives rather than what the caller passed in.
            logger.WriteInParam("isGTIN", isGTIN);
            logger.WriteInParam("productNumber", productNumber);
            logger.WriteInParam("expirationDate", expirationDate);
            logger.WriteInParam("serialNumber", serialNumber);
            logger.WriteInParam("batch", batch);
            logger.WriteInParam("operationId", operationId);
            logger.WriteInParam("softVersion", softVersion);
            logger.WriteInParam("url", url);
            logger.WriteInParam("envConfigMode", envConfigMode);
            // The certificate and both passwords are written through the SHA-256 variant instead
            // of WriteInParam, unlike every other input.
            logger.WriteInParamAsSHA256("certBase64", certBase64);
            logger.WriteInParamAsSHA256("certPassword", certPassword);
            logger.WriteInParam("clientId", clientId);
            logger.WriteInParam("userId", userId);
            logger.WriteInParamAsSHA256("password", password);
        }

        /// <summary>
        /// Wrappers call this before the Uft82Ansi step, so the log keeps each result exactly as
        /// the proxy returned it.
        /// </summary>
        private static void LogParamOut(string nmvsOperationId, string notificationDesc, string notificationCode,
            string errorDesc, string errorCode, string state, string stateReason, string intermarketFlag, string NHRN)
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
        /// Calls ELDATIAServiceProxy.Verify; serialNumber and certBase64 go to the proxy exactly as
        /// received, while the strings converted below go in converted form.
        /// </summary>
        public static bool ELDATIAVerify(bool isGTIN, string productNumber, string expirationDate, string serialNumber,
            string batch, string operationId, string softVersion, string url, int envConfigMode, string certBase64,
            string certPassword, string clientId, string userId, string password, out string nmvsOperationId,
            out string notificationDesc, out string notificationCode, out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN)
        {
            // Entry and exit lines use a fixed label that differs from the C# method name, so
            // searches in the log must use that label.
            logger.WriteFuncIn("ELDATIASprawdz");

            // Reassigning the parameters means both LogParamIn and the proxy call see the
            // converted values; the caller's own variables are untouched because these are
            // by-value parameters.
            productNumber = productNumber.Ansi2Utf8();
            expirationDate = expirationDate.Ansi2Utf8();
            batch = batch.Ansi2Utf8();
            softVersion = softVersion.Ansi2Utf8();
            url = url.Ansi2Utf8();
            certPassword = certPassword.Ansi2Utf8();
            clientId = clientId.Ansi2Utf8();
            userId = userId.Ansi2Utf8();
            password = password.Ansi2Utf8();

            // Runs after the conversion, so the log shows converted inputs.
            LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url,
                envConfigMode, certBase64, certPassword, clientId, userId, password);

            // All failure reporting comes from the proxy: its boolean is returned as is, and an
            // exception thrown here leaves the method before LogParamOut and WriteFuncOut run.
            var success = ELDATIAServiceProxy.Verify(isGTIN, productNumber, expirationDate, serialNumber, batch,
                operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password,
                out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state,
                out stateReason, out intermarketFlag, out NHRN);

            // Logged before conversion, so the log holds the proxy's own form of each result.
            LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason,
                intermarketFlag, NHRN);

            // Each out value is passed through Uft82Ansi, the counterpart of the Ansi2Utf8 step
            // applied to the inputs, before the caller sees it.
            nmvsOperationId = nmvsOperationId.Uft82Ansi();
            notificationDesc = notificationDesc.Uft82Ansi();
            notificationCode = notificationCode.Uft82Ansi();
            errorDesc = errorDesc.Uft82Ansi();
            errorCode = errorCode.Uft82Ansi();
            state = state.Uft82Ansi();
            stateReason = stateReason.Uft82Ansi();
            intermarketFlag = intermarketFlag.Uft82Ansi();
            NHRN = NHRN.Uft82Ansi();

            // Only the boolean is written here; the converted out values are not logged a second
            // time.
            logger.WriteFuncOut("ELDATIASprawdz", success);

            return success;
        }

        /// <summary>
        /// Same sequence as ELDATIAVerify, but it calls ELDATIAServiceProxy.Dispense and also
        /// converts operationId.
        /// </summary>
        public static bool ELDATIADispense(bool isGTIN, string productNumber, string expirationDate, string serialNumber,
            string batch, string operationId, string softVersion, string url, int envConfigMode, string certBase64,
            string certPassword, string clientId, string userId, string password, out string nmvsOperationId,
            out string notificationDesc, out string notificationCode, out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN)
        {
            // This label, like the others, is the text to search for in the log, not the method
            // name.
            logger.WriteFuncIn("ELDATIAWydaj");

            productNumber = productNumber.Ansi2Utf8();
            expirationDate = expirationDate.Ansi2Utf8();
            batch = batch.Ansi2Utf8();
            softVersion = softVersion.Ansi2Utf8();
            url = url.Ansi2Utf8();
            // Converted here, so operationId reaches both the log and the proxy in converted form.
            operationId = operationId.Ansi2Utf8();
            certPassword = certPassword.Ansi2Utf8();
            clientId = clientId.Ansi2Utf8();
            userId = userId.Ansi2Utf8();
            password = password.Ansi2Utf8();

            // The log records the converted inputs, with the secret values routed through the
            // SHA-256 writer.
            LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url,
                envConfigMode, certBase64, certPassword, clientId, userId, password);

            // An exception from Dispense propagates straight to the caller, so neither LogParamOut
            // nor the exit line is written.
            var success = ELDATIAServiceProxy.Dispense(isGTIN, productNumber, expirationDate, serialNumber, batch,
                operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password,
                out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state,
                out stateReason, out intermarketFlag, out NHRN);

            // Raw proxy results are logged first; the conversion below changes only what the
            // caller receives.
            LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason,
                intermarketFlag, NHRN);

            // Every one of the nine out values is converted, including identifiers and codes.
            nmvsOperationId = nmvsOperationId.Uft82Ansi();
            notificationDesc = notificationDesc.Uft82Ansi();
            notificationCode = notificationCode.Uft82Ansi();
            errorDesc = errorDesc.Uft82Ansi();
            errorCode = errorCode.Uft82Ansi();
            state = state.Uft82Ansi();
            stateReason = stateReason.Uft82Ansi();
            intermarketFlag = intermarketFlag.Uft82Ansi();
            NHRN = NHRN.Uft82Ansi();

            // The exit line records success as returned by the proxy.
            logger.WriteFuncOut("ELDATIAWydaj", success);

            return success;
        }

        /// <summary>
        /// Takes undoOperationId in addition to operationId; undoOperationId is converted and sent
        /// to the proxy, but LogParamIn has no slot for it, so it is not listed among the logged
        /// inputs.
        /// </summary>
        public static bool ELDATIAUndoDispense(bool isGTIN, string productNumber, string expirationDate,
            string serialNumber, string batch, string operationId, string undoOperationId, string softVersion,
            string url, int envConfigMode, string certBase64, string certPassword, string clientId, string userId,
            string password, out string nmvsOperationId, out string notificationDesc, out string notificationCode,
            out string errorDesc, out string errorCode, out string state, out string stateReason,
            out string intermarketFlag, out string NHRN)
        {
            logger.WriteFuncIn("ELDATIAAnulujWydaj");

            productNumber = productNumber.Ansi2Utf8();
            expirationDate = expirationDate.Ansi2Utf8();
            batch = batch.Ansi2Utf8();
            softVersion = softVersion.Ansi2Utf8();
            url = url.Ansi2Utf8();
            // undoOperationId is converted together with the other strings before both logging and
            // the proxy call.
            undoOperationId = undoOperationId.Ansi2Utf8();
            certPassword = certPassword.Ansi2Utf8();
            clientId = clientId.Ansi2Utf8();
            userId = userId.Ansi2Utf8();
            password = password.Ansi2Utf8();

            LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url,
                envConfigMode, certBase64, certPassword, clientId, userId, password);

            // The argument order matters: undoOperationId sits between operationId and
            // softVersion, which differs from the proxies that take a single operation id.
            var success = ELDATIAServiceProxy.UndoDispense(isGTIN, productNumber, expirationDate, serialNumber, batch,
                operationId, undoOperationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId,
                userId, password, out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc,
                out errorCode, out state,
                out stateReason, out intermarketFlag, out NHRN);

            // Results are logged in the same order as in every other wrapper.
            LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason,
                intermarketFlag, NHRN);

            nmvsOperationId = nmvsOperationId.Uft82Ansi();
            notificationDesc = notificationDesc.Uft82Ansi();
            notificationCode = notificationCode.Uft82Ansi();
            errorDesc = errorDesc.Uft82Ansi();
            errorCode = errorCode.Uft82Ansi();
            state = state.Uft82Ansi();
            stateReason = stateReason.Uft82Ansi();
            intermarketFlag = intermarketFlag.Uft82Ansi();
            NHRN = NHRN.Uft82Ansi();

            // The boolean result is logged and returned without further checks.
            logger.WriteFuncOut("ELDATIAAnulujWydaj", success);

            return success;
        }

        /// <summary>
        /// Same sequence as ELDATIADispense, calling ELDATIAServiceProxy.Destroy with an identical
        /// argument list.
        /// </summary>
        public static bool ELDATIADestroy(bool isGTIN, string productNumber, string expirationDate, string serialNumber,
            string batch, string operationId, string softVersion, string url, int envConfigMode, string certBase64,
            string certPassword, string clientId, string userId, string password, out string nmvsOperationId,
            out string notificationDesc, out string notificationCode, out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN)
        {
            logger.WriteFuncIn("ELDATIAZniszcz");

            productNumber = productNumber.Ansi2Utf8();
            expirationDate = expirationDate.Ansi2Utf8();
            batch = batch.Ansi2Utf8();
            softVersion = softVersion.Ansi2Utf8();
            url = url.Ansi2Utf8();
            // operationId is converted here just as in ELDATIADispense.
            operationId = operationId.Ansi2Utf8();
            certPassword = certPassword.Ansi2Utf8();
            clientId = clientId.Ansi2Utf8();
            userId = userId.Ansi2Utf8();
            password = password.Ansi2Utf8();

            LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url,
                envConfigMode, certBase64, certPassword, clientId, userId, password);

            // Any exception from Destroy bypasses the result logging and the exit line.
            var success = ELDATIAServiceProxy.Destroy(isGTIN, productNumber, expirationDate, serialNumber, batch,
                operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password,
                out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state,
                out stateReason, out intermarketFlag, out NHRN);

            LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason,
                intermarketFlag, NHRN);

            // The results are converted only after LogParamOut has recorded them.
            nmvsOperationId = nmvsOperationId.Uft82Ansi();
            notificationDesc = notificationDesc.Uft82Ansi();
            notificationCode = notificationCode.Uft82Ansi();
            errorDesc = errorDesc.Uft82Ansi();
            errorCode = errorCode.Uft82Ansi();
            state = state.Uft82Ansi();
            stateReason = stateReason.Uft82Ansi();
            intermarketFlag = intermarketFlag.Uft82Ansi();
            NHRN = NHRN.Uft82Ansi();

            // Written under its own label, which differs from the method name.
            logger.WriteFuncOut("ELDATIAZniszcz", success);

            return success;
        }

        /// <summary>
        /// Same shape as ELDATIADestroy but routed to ELDATIAServiceProxy.Simple; its log label
        /// also differs from the method name.
        /// </summary>
        public static bool ELDATIASimple(bool isGTIN, string productNumber, string expirationDate, string serialNumber,
            string batch, string operationId, string softVersion, string url, int envConfigMode, string certBase64,
            string certPassword, string clientId, string userId, string password, out string nmvsOperationId,
            out string notificationDesc, out string notificationCode, out string errorDesc, out string errorCode,
            out string state, out string stateReason, out string intermarketFlag, out string NHRN)
        {
            logger.WriteFuncIn("ELDATIAZuzyjProbkeLekarska");

            productNumber = productNumber.Ansi2Utf8();
            expirationDate = expirationDate.Ansi2Utf8();
            batch = batch.Ansi2Utf8();
            softVersion = softVersion.Ansi2Utf8();
            url = url.Ansi2Utf8();
            operationId = operationId.Ansi2Utf8();
            certPassword = certPassword.Ansi2Utf8();
            clientId = clientId.Ansi2Utf8();
            userId = userId.Ansi2Utf8();
            password = password.Ansi2Utf8();

            LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url,
                envConfigMode, certBase64, certPassword, clientId, userId, password);

            // The out values come entirely from the proxy; this wrapper sets none of them itself.
            var success = ELDATIAServiceProxy.Simple(isGTIN, productNumber, expirationDate, serialNumber, batch,
                operationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId, userId, password,
                out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode, out state,
                out stateReason, out intermarketFlag, out NHRN);

            LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason,
                intermarketFlag, NHRN);

            // The converted results overwrite the raw ones, so the caller never sees the
            // unconverted proxy output.
            nmvsOperationId = nmvsOperationId.Uft82Ansi();
            notificationDesc = notificationDesc.Uft82Ansi();
            notificationCode = notificationCode.Uft82Ansi();
            errorDesc = errorDesc.Uft82Ansi();
            errorCode = errorCode.Uft82Ansi();
            state = state.Uft82Ansi();
            stateReason = stateReason.Uft82Ansi();
            intermarketFlag = intermarketFlag.Uft82Ansi();
            NHRN = NHRN.Uft82Ansi();

            logger.WriteFuncOut("ELDATIAZuzyjProbkeLekarska", success);

            return success;
        }

        /// <summary>
        /// Mirrors ELDATIAUndoDispense: undoOperationId is converted and passed to
        /// ELDATIAServiceProxy.UndoSimple, but it is absent from the logged inputs.
        /// </summary>
        public static bool ELDATIAUndoSimple(bool isGTIN, string productNumber, string expirationDate, string serialNumber,
            string batch, string operationId, string undoOperationId, string softVersion, string url, int envConfigMode,
            string certBase64, string certPassword, string clientId, string userId, string password,
            out string nmvsOperationId, out string notificationDesc, out string notificationCode, out string errorDesc,
            out string errorCode, out string state, out string stateReason, out string intermarketFlag, out string NHRN)
        {
            logger.WriteFuncIn("ELDATIAAnulujZuzyjProbkeLekarska");

            productNumber = productNumber.Ansi2Utf8();
            expirationDate = expirationDate.Ansi2Utf8();
            batch = batch.Ansi2Utf8();
            softVersion = softVersion.Ansi2Utf8();
            url = url.Ansi2Utf8();
            // undoOperationId is converted alongside the other strings so that the proxy receives
            // it in the same form.
            undoOperationId = undoOperationId.Ansi2Utf8();
            certPassword = certPassword.Ansi2Utf8();
            clientId = clientId.Ansi2Utf8();
            userId = userId.Ansi2Utf8();
            password = password.Ansi2Utf8();

            LogParamIn(isGTIN, productNumber, expirationDate, serialNumber, batch, operationId, softVersion, url,
                envConfigMode, certBase64, certPassword, clientId, userId, password);

            // As in UndoDispense, undoOperationId comes right after operationId in the proxy's
            // argument list.
            var success = ELDATIAServiceProxy.UndoSimple(isGTIN, productNumber, expirationDate, serialNumber, batch,
                operationId, undoOperationId, softVersion, url, envConfigMode, certBase64, certPassword, clientId,
                userId,
                password, out nmvsOperationId, out notificationDesc, out notificationCode, out errorDesc, out errorCode,
                out state,
                out stateReason, out intermarketFlag, out NHRN);

            LogParamOut(nmvsOperationId, notificationDesc, notificationCode, errorDesc, errorCode, state, stateReason,
                intermarketFlag, NHRN);

            // The same nine out values are converted back here as in every other wrapper.
            nmvsOperationId = nmvsOperationId.Uft82Ansi();
            notificationDesc = notificationDesc.Uft82Ansi();
            notificationCode = notificationCode.Uft82Ansi();
            errorDesc = errorDesc.Uft82Ansi();
            errorCode = errorCode.Uft82Ansi();
            state = state.Uft82Ansi();
            stateReason = stateReason.Uft82Ansi();
            intermarketFlag = intermarketFlag.Uft82Ansi();
            NHRN = NHRN.Uft82Ansi();

            logger.WriteFuncOut("ELDATIAAnulujZuzyjProbkeLekarska", success);

            // The return value is the proxy's boolean; converting the out values does not affect
            // it.
            return success;
        }
    }
}
