/*
 * Prepares and reads signing task lists for an external signer. CreateStatementToSign serializes
 * an Oswiadczenie document and wraps it, through CommonSignTaskList, in a task list holding one
 * signing task with one item. The other methods read the first task and first item of a returned
 * list. They check the result code, extract the Base64 signature and check whether the certificate
 * is qualified. They also build an error text and pass the signing certificate to
 * CertificateHelper for the signer's personal data.
 */
namespace dorleNor.Common.Library
{
	using System;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;

	internal static class KirHelper
	{
		public static string PreparePath(string path)
		{
			return new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri;
		}

		public static string CreateStatementToSign(string docToSign)
		{
			string declarationToSign = new Oswiadczenie(docToSign).ToXmlDocumentString(false);
			// The statement is signed in the EPO-XAdES-BES format, with its UTF-8 bytes as the
			// data and a Base64 signature requested.
			return CommonSignTaskList("EPO-XAdES-BES", true, true, declarationToSign).ToXmlDocumentString();
		}

		public static TaskListType CommonSignTaskList(string signFormat,
			bool encodingToSign, bool base64Signature, string toSign, string createdSign = null)
		{
			TaskListType taskList = new TaskListType();
			SigningTaskType pkcs7DetatchedSigningTask = new SigningTaskType();
			taskList.Items = new object[] { pkcs7DetatchedSigningTask };
			pkcs7DetatchedSigningTask.Format = signFormat;
			pkcs7DetatchedSigningTask.DataEmbedding = true;
			SigningTaskItemType pkcs7DetatchedSigningTaskItem = new SigningTaskItemType();
			pkcs7DetatchedSigningTask.Items = new object[] { pkcs7DetatchedSigningTaskItem };
			// Every item gets this same fixed Id; each list built here holds exactly one item.
			pkcs7DetatchedSigningTaskItem.Id = "ID-16f54cf2-0112-0389-7714-508000f27877";
			pkcs7DetatchedSigningTaskItem.DataToSign = new SigningTaskItemTypeDataToSign();
			pkcs7DetatchedSigningTaskItem.SignatureToCreate = new SigningTaskItemTypeSignatureToCreate();
			// With encodingToSign the text is stored as UTF-8 bytes, otherwise as the string
			// itself.
			if (encodingToSign)
			{
				pkcs7DetatchedSigningTaskItem.DataToSign.Item = Encoding.UTF8.GetBytes(toSign);
			}
			else
			{
				pkcs7DetatchedSigningTaskItem.DataToSign.Item = toSign;
			}
			if (!string.IsNullOrEmpty(createdSign))
			{
				pkcs7DetatchedSigningTaskItem.SignatureToCreate.Item = createdSign;
			}
			// When base64Signature is true, the Base64 placeholder replaces any createdSign set
			// just above, so createdSign takes effect only when it is false.
			if (base64Signature)
			{
				pkcs7DetatchedSigningTaskItem.SignatureToCreate.Item = new SigningTaskItemTypeSignatureToCreateBase64Binary();
			}
			return taskList;
		}

		public static bool VeryfiIfDocIsSigned(TaskListType signTaskListResult)
		{
			// A result code of 0 means signed. Like the readers below, this assumes the first task
			// and the first item exist and throws on a list of another shape.
			return (((signTaskListResult.Items[0] as SigningTaskType)
				.Items[0] as SigningTaskItemType).SigningResult.Result.code) == 0;
		}

		public static byte[] GetSignedDoc(TaskListType signTaskListResult)
		{
			// Reads the signature bytes from the Base64 element that CommonSignTaskList requested.
			return (((signTaskListResult.Items[0] as SigningTaskType)
				.Items[0] as SigningTaskItemType).SignatureToCreate.Item as SigningTaskItemTypeSignatureToCreateBase64Binary).Value;
		}

		public static bool CheckIfSignIsQualified(TaskListType signTaskListResult)
		{
			return (((signTaskListResult.Items[0] as SigningTaskType)
				.Items[0] as SigningTaskItemType).SigningResult.SigningCertificate.certificateType)
				== CertificateTypeCertificateType.qualified;
		}

		public static string GetError(TaskListType signTaskListResult)
		{
			// Falls back to the generic 'not signed' text when the list is null, when there is no
			// description, or when any read throws, because the catch swallows every exception.
			if (signTaskListResult != null)
			{
				try
				{
					SigningTaskItemType pkcs7DetatchedSigningTaskItem = (signTaskListResult.Items[0] as SigningTaskType)
						.Items[0] as SigningTaskItemType;

					if (pkcs7DetatchedSigningTaskItem.SigningResult.Description != null)
					{
						string str = string.Format("{0} {1}", pkcs7DetatchedSigningTaskItem.SigningResult.Description.Value,
							pkcs7DetatchedSigningTaskItem.SigningResult.Description.codeSpecified ?
							string.Format("(kod błędu: {0})", pkcs7DetatchedSigningTaskItem.SigningResult.Description.code)
							: string.Empty);

						// For code 2017 a hint is appended telling the user to check that the
						// reader is connected and the card is inserted.
						if (pkcs7DetatchedSigningTaskItem.SigningResult.Description.code == 2017)
						{
							str = string.Format("{0}. Sprawdź, czy czytnik jest podpięty do komputera oraz czy karta z podpisem jest włożona do czytnika.", str);
						}
						return str;
					}
				}
				catch (Exception)
				{
				}
			}
			return "Dokument nie został podpisany";
		}

		public static bool GetSignedDocUserData(string xmlResult, ref string serialNumber, ref string firstName,
			ref string lastName, ref string PESEL, ref string dateOfBirth, ref char gender, ref string errorDesc)
		{
			// The result XML is trimmed and deserialized. A null result returns false with
			// errorDesc untouched; otherwise the signer data comes from the certificate in the
			// first item.
			TaskListType taskList = Utils.Deserialize<TaskListType>(xmlResult.Trim());
			if (taskList == null)
			{
				return false;
			}
			return CertificateHelper.GetSignedDocUserData(new X509Certificate2(((taskList.Items[0]
				as SigningTaskType).Items[0] as SigningTaskItemType).SigningResult.SigningCertificate.Base64Binary), 
				ref serialNumber, ref firstName, ref lastName, ref PESEL, ref dateOfBirth, ref gender, ref errorDesc);
		}
	}
}
