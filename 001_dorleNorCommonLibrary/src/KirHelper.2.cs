using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace dorleNor.Common.Library
{
    internal static class KirHelper
    {
        public static string PreparePath(string path)
        {
            return $"file:///{Uri.EscapeDataString(path.Replace(@"\", "/"))}";
        }

        public static string CreateStatementToSign(string docToSign)
        {
            var oswiadczenie = new Oswiadczenie(docToSign);
            string oswiadczenieAsString = Utils.ToXmlDocumentString(oswiadczenie, false);
            string statementToSign = oswiadczenieAsString;
            // The statement is passed as UTF-8 bytes and the signature is requested as base64, so
            // GetSignedDoc can read it back.
            string taskListStr = Utils.ToXmlDocumentString(CommonSignTaskList("EPO-XAdES-BES", true, true, statementToSign));
            return taskListStr;
        }

        /// <summary>
        /// Always builds one task with one item, and every reader in this class depends on index 0.
        /// When base64signtaure is true, it overwrites any createdSign value that was set just
        /// before.
        /// </summary>
        public static TaskListType CommonSignTaskList(string signFormat, bool encodingToSign, bool base64signtaure, string toSign, string createdSign = null)
        {
            TaskListType taskList = new TaskListType();
            SigningTaskType signingTask = new SigningTaskType();
            taskList.Items = new object[] { signingTask };
            signingTask.Format = signFormat;
            signingTask.DataEmbedding = true;
            SigningTaskItemType signingTaskItem = new SigningTaskItemType();
            signingTask.Items = new object[] { signingTaskItem };
            signingTaskItem.Id = "ID-16f54cf2-0112-0389-7714-508000f27877";
            signingTaskItem.DataToSign = new SigningTaskItemTypeDataToSign();
            signingTaskItem.SignatureToCreate = new SigningTaskItemTypeSignatureToCreate();
            if (encodingToSign)
                signingTaskItem.DataToSign.Item = Encoding.UTF8.GetBytes(toSign);
            else
                signingTaskItem.DataToSign.Item = toSign;
            if (!string.IsNullOrEmpty(createdSign))
                signingTaskItem.SignatureToCreate.Item = createdSign;
            if (base64signtaure)
                signingTaskItem.SignatureToCreate.Item = new SigningTaskItemTypeSignatureToCreateBase64Binary();
            return taskList;
        }

        public static bool VeryfiIfDocIsSigned(TaskListType signTaskListResult)
        {
            const short SIGN_SUCCESSFUL = 0;
            // Assumes the result has the same single task and item layout that CommonSignTaskList
            // builds. A missing element throws.
            var task = signTaskListResult.Items[0] as SigningTaskType;
            var signing = task.Items[0] as SigningTaskItemType;
            return signing.SigningResult.Result.code == SIGN_SUCCESSFUL;
        }

        public static byte[] GetSignedDoc(TaskListType signTaskListResult)
        {
            return (((signTaskListResult.Items[0] as SigningTaskType).Items[0] as SigningTaskItemType).SignatureToCreate.Item as SigningTaskItemTypeSignatureToCreateBase64Binary).Value;
        }

        public static bool CheckIfSignIsQualified(TaskListType signTaskListResult)
        {
            var task = signTaskListResult.Items[0] as SigningTaskType;
            var signing = task.Items[0] as SigningTaskItemType;
            return signing.SigningResult.SigningCertificate.certificateType == CertificateTypeCertificateType.qualified;
        }

        /// <summary>
        /// Returns the component's description, adds reader and card hints for code 2017, and falls
        /// back to a generic message when the description is null or the result is malformed.
        /// </summary>
        public static string GetError(TaskListType signTaskListResult)
        {
            if (signTaskListResult != null)
            {
                try
                {
                    var task = signTaskListResult.Items[0] as SigningTaskType;
                    var signing = task.Items[0] as SigningTaskItemType;
                    if (signing.SigningResult.Description != null)
                    {
                        string result;
                        result = string.Format("{0} {1}",
                            signing.SigningResult.Description.Value,
                            signing.SigningResult.Description.codeSpecified ? string.Format("(kod błędu: {0})", signing.SigningResult.Description.code) : string.Empty);

                        if(signing.SigningResult.Description.code == 2017)
                        {
                            result = string.Format("{0}. Sprawdź, czy czytnik jest podpięty do komputera oraz czy karta z podpisem jest włożona do czytnika.", result);
                        }

                        return result;
                    }
                }
                catch (Exception) { }
            }
            return "Dokument nie został podpisany";
        }

        public static bool GetSignedDocUserData(string xmlResult, ref string serialNumber, ref string firstName, ref string lastName, ref string PESEL, ref string dateOfBirth, ref char gender, ref string errorDesc)
        {
            // Returns false only when deserialisation gives null. A result without a signing
            // certificate throws.
            var taskListObj = Utils.Deserialize<TaskListType>(xmlResult.Trim());
            if (taskListObj == null)
            {
                return false;
            }
            var certData = (((taskListObj.Items[0] as SigningTaskType).Items[0] as SigningTaskItemType)).SigningResult.SigningCertificate.Base64Binary;
            return CertificateHelper.GetSignedDocUserData(new X509Certificate2(certData), ref serialNumber, ref firstName, ref lastName, ref PESEL, ref dateOfBirth, ref gender, ref errorDesc);
        }

    }
}
