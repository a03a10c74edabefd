/*
 * Sends mixed bulk requests to the single-pack service's bulk endpoint and reads the replies. A
 * caller passes a list of BulkData items: ValidateOperationParams checks each item and parses its
 * OperationType into Type, CreateRequestBody turns the list into a TrxList, and
 * SubmitBulkTransaction sends it with a header built from the stored credentials. That reply
 * carries only header and return-code data, read into BasicResult. RequestBulkTransactionResult
 * sends a given id as RefNMVSTrxId and maps the per-item outcomes into MixedBulkResult.Items. Both
 * calls go through ServiceMethodCaller, which builds a fresh client for each call.
 */
using dorleNor.Common.Library.ELDATIA.MixedBulkServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library.ELDATIA
{
	/// <summary>
	/// One operation within a bulk request, filled by the caller except for Type.
	/// </summary>
	public class BulkData
	{
		public string OperationType { get; set; }
		/// <summary>
		/// Stays null until ValidateOperationParams parses OperationType; CreateRequestBody reads
		/// Type.Value, so it depends on that validation running first.
		/// </summary>
		public CatalogUseCaseMixed_Type? Type { get; set; }
		public bool IsGTIN { get; set; }
		public string ProductNumber { get; set; }
		public string ExpirationDate { get; set; }
		public string SerialNumber { get; set; }
		public string Batch { get; set; }
		public string OperationId { get; set; }
		/// <summary>
		/// Only passed to base validation for G120 and G150 items; CreateRequestBody does not copy
		/// it into the request.
		/// </summary>
		public string UndoOperationId { get; set; }
	}

	public class BasicResult : BasicItemBulkResult
	{
		public string NotificationDesc { get; set; }
		public string NotificationCode { get; set; }
		/// <summary>
		/// Set to true by ReadResponse whenever a reply is read, including a null reply, so it says
		/// nothing about the error fields.
		/// </summary>
		public bool IsSentSuccess { get; set; }
	}

	public class ELDATIAMixedBulkService : ELDATIAService
	{
		public ELDATIAMixedBulkService(int envConfigMode, X509Certificate2 cert, string clientId, string userId, string password, string softVersion, string url = default(string))
		: base(ParseEnvConfig(envConfigMode), cert, clientId, userId, password, softVersion, url)
		{ }

		#region internal methods

		/// <summary>
		/// Each call creates a client for the MixedBulk endpoint, configures it, runs the given
		/// service call on it and hands that work to the base GetResult.
		/// </summary>
		private T ServiceMethodCaller<T>(Func<MixedBulkServicesClient, T> serviceCallFunc)
			where T : class
		{
			return GetResult(() =>
			{
				var client = new MixedBulkServicesClient(GetBinding(), GetEndpointAddress(UrlTypes.MixedBulk));
				ConfigureServiceClient<IMixedBulkServices>(client);
				// The client is released after the call, whether it succeeded or threw.
				try
				{
					return serviceCallFunc(client);
				}
				finally
				{
					client.Abort();
				}
			});
		}

		/// <summary>
		/// Reads the submit reply. A null reply gives IsSentSuccess true with every other field
		/// null. Only the first header notification is kept, and any exception while reading is
		/// rethrown as HandledException carrying the original message.
		/// </summary>
		private BasicResult ReadResponse(O2_Bulk_Type response)
		{
			try
			{
				var result = new BasicResult();
				result.IsSentSuccess = true;
				if (response == null)
					return result;

				if (response.Header != null)
				{
					if (response.Header.Notification.AnyLazy())
					{
						result.NotificationDesc = response.Header.Notification.First().notificationDesc;
						result.NotificationCode = response.Header.Notification.First().notificationCode.ToString();
					}
					if (response.Header.Transaction != null)
						result.NMVSOperationId = response.Header.Transaction.NMVSTrxId;
				}

				if (response.Body != null && response.Body.ReturnCode != null)
				{
					// The code value is stored as its ToString text, so callers compare strings
					// rather than enum values.
					result.ErrorCode = response.Body.ReturnCode.code.ToString();
					result.ErrorMessage = response.Body.ReturnCode.desc;
				}
				return result;
			}
			catch (Exception e)
			{
				throw new HandledException(string.Format("Wystąpił błąd podczas parsowania odpowiedzi z serwisu ELDATIA: {0}.", e.Message));
			}
		}

		/// <summary>
		/// Items is always a non-null list. It stays empty when the reply is null or TrxList has no
		/// entries, and otherwise holds one BulkItemResult per TrxList entry, in the same order.
		/// </summary>
		private MixedBulkResult ReadResponse(O5_ResultMixedBulk_Type response)
		{
			try
			{
				var result = new MixedBulkResult();
				result.Items = new List<BulkItemResult>();
				result.IsSentSuccess = true;
				if (response == null)
					return result;

				if (response.Header != null)
				{
					if (response.Header.Notification.AnyLazy())
					{
						result.NotificationDesc = response.Header.Notification.First().notificationDesc;
						result.NotificationCode = response.Header.Notification.First().notificationCode.ToString();
					}
					if (response.Header.Transaction != null)
						result.NMVSOperationId = response.Header.Transaction.NMVSTrxId;
				}

				if (response.Body != null)
				{
					if (response.Body.TrxList.AnyLazy())
					{
						foreach (var i in response.Body.TrxList)
						{
							var itemResult = new BulkItemResult();
							itemResult.OperationType = i.reqType.ToString();
							if (i.Transaction != null)
							{
								itemResult.NMVSOperationId = i.Transaction.NMVSTrxId;
								itemResult.ClientOperationId = i.Transaction.ClientTrxId;
							}
							if (i.Pack != null)
							{
								itemResult.SerialNumber = i.Pack.sn;
								itemResult.State = i.Pack.state.ToString();
								if (i.Pack.Reason.AnyLazy())
									itemResult.StateReason = i.Pack.Reason.First().ToString();
								if (i.Pack.ReturnCode != null)
								{
									itemResult.ErrorCode = i.Pack.ReturnCode.code.ToString();
									itemResult.ErrorMessage = i.Pack.ReturnCode.desc;
								}
								itemResult.SerialNumber = i.Pack.sn;
							}
							if (i.Product != null)
							{
								if (i.Product.ProductCode != null)
								{
									// Any scheme other than GTIN yields false, so NHRN and any
									// other scheme read the same here.
									itemResult.IsGTIN = i.Product.ProductCode.scheme == CatalogProductSchema_Type.GTIN;
									itemResult.ProductNumber = i.Product.ProductCode.Value;
								}
								if (i.Product.Batch != null)
								{
									itemResult.Batch = i.Product.Batch.Id;
									itemResult.ExpirationDate = i.Product.Batch.ExpDate;
								}
								// Left null unless the Specified flag is set, so null means the
								// value was absent, not false.
								if (i.Product.IntermarketFlagSpecified)
									itemResult.IntermarketFlag = i.Product.IntermarketFlag;
								itemResult.NHRN = i.Product.NHRN;
							}
							result.Items.Add(itemResult);
						}
					}
					// The body-level return code is stored on the result itself, separately from
					// each item's own ErrorCode.
					if (response.Body.ReturnCode != null)
					{
						result.ErrorCode = response.Body.ReturnCode.code.ToString();
						result.ErrorMessage = response.Body.ReturnCode.desc;
					}
				}
				return result;
			}
			catch (Exception e)
			{
				throw new HandledException(string.Format("Wystąpił błąd podczas parsowania odpowiedzi z serwisu ELDATIA: {0}.", e.Message));
			}
		}

		#endregion

		/// <summary>
		/// Stops at the first bad item with a HandledException, and an empty list is rejected. As a
		/// side effect it sets Type, so items before a failing one keep their parsed Type. Example:
		/// "g120" is uppercased to G120, parsed, accepted and checked together with
		/// UndoOperationId. A value that parses but is not G110, G120, G130 or G150 is rejected.
		/// </summary>
		protected void ValidateOperationParams(List<BulkData> items)
		{
			if (!items.AnyLazy())
				throw new HandledException("Pusta lista operacji");
			foreach (var i in items)
			{
				if (!i.OperationType.HasValue(true))
					throw new HandledException("Pusty typ operacji");
				CatalogUseCaseMixed_Type operationType;
				if (!Enum.TryParse(i.OperationType.ToUpper(), out operationType))
					throw new HandledException(string.Format("Nieprawidłowy typ operacji '{0}'", i.OperationType));
				if (!operationType.In(CatalogUseCaseMixed_Type.G110, CatalogUseCaseMixed_Type.G120, CatalogUseCaseMixed_Type.G130, CatalogUseCaseMixed_Type.G150))
					throw new HandledException(string.Format("Operacja '{0}' jest poza obsługiwanym zakresem.", i.OperationType));
				i.Type = operationType;
				// G120 and G150 items are checked with UndoOperationId as well, while G110 and
				// G130 items are checked without it.
				if (operationType.In(CatalogUseCaseMixed_Type.G120, CatalogUseCaseMixed_Type.G150))
					base.ValidateOperationParams(i.ProductNumber, i.ExpirationDate, i.SerialNumber, i.Batch, i.UndoOperationId);
				else
					base.ValidateOperationParams(i.ProductNumber, i.ExpirationDate, i.SerialNumber, i.Batch);
			}
		}

		/// <summary>
		/// ClientTrxId falls back to a generated GUID only when operationId is null; an empty
		/// string is passed through unchanged.
		/// </summary>
		protected RequestHeaderData_Type CreateRequestHeader(string operationId = null)
		{
			return new RequestHeaderData_Type
			{
				Auth = new RequestAuthHeaderData_Type
				{
					ClientLoginId = clientId,
					UserId = userId,
					Password = password
				},
				Transaction = new RequestTransactionHeaderData_Type
				{
					ClientTrxId = operationId ?? GenerateGuid(),
					Language = LANG
				},
				UserSoftware = new UserSoftware_Type
				{
					name = APP_NAME,
					supplier = APP_SUPPLIER,
					version = softVersion
				}
			};
		}

		/// <summary>
		/// Validation runs first because the projection below reads x.Type.Value. Item order is
		/// kept, and each item gets its own ClientTrxId, taken from OperationId or newly generated.
		/// </summary>
		private RequestMixedBulkData_Type CreateRequestBody(List<BulkData> items)
		{
			ValidateOperationParams(items);
			return new RequestMixedBulkData_Type
			{
				TrxList = items.Select(x => new RequestMixedBulkData_TypeTrxItem
				{
					Item = new MixedSingle_Type
					{
						reqType = x.Type.Value,
						Product = new RequestProduct_Type
						{
							Batch = new BaseBatch_Type { Id = x.Batch, ExpDate = x.ExpirationDate },
							ProductCode = new ProductIdentifier_Type
							{
								scheme = x.IsGTIN ? CatalogProductSchema_Type.GTIN : CatalogProductSchema_Type.NHRN,
								Value = x.ProductNumber
							}
						},
						Pack = new RequestPack_Type { sn = x.SerialNumber },
						Transaction = new RequestTransactionHeaderData_Type
						{
							Language = LANG,
							ClientTrxId = x.OperationId ?? GenerateGuid()
						}
					}
				}).ToArray()
			};
		}

		#region methods		

		/// <summary>
		/// The header is built before the body, so invalid items throw during body creation, before
		/// any client is created or any call is sent.
		/// </summary>
		public BasicResult SubmitBulkTransaction(List<BulkData> data, string operationId)
		{
			var request = new G195Request
			{
				Header = CreateRequestHeader(operationId),
				Body = CreateRequestBody(data)
			};
			var response = ServiceMethodCaller(client => client.G195SubmitBulkTransaction(request));
			return ReadResponse(response);
		}

		public MixedBulkResult RequestBulkTransactionResult(string returnResultOperationId, string operationId)
		{
			// The id is checked before any request is built or sent.
			if (!returnResultOperationId.HasValue(true))
				throw new HandledException("Pusty identyfikator do sprawdzenia wyników");
			var request = new G196Request
			{
				Header = CreateRequestHeader(operationId),
				Body = new I6_ResultTransactionData_Type
				{
					RefNMVSTrxId = returnResultOperationId
				}
			};
			var response = ServiceMethodCaller(client => client.G196RequestBulkTransactionResult(request));
			return ReadResponse(response);
		}

		#endregion
	}

	/// <summary>
	/// Per-item outcomes returned by RequestBulkTransactionResult, in TrxList order.
	/// </summary>
	public class MixedBulkResult : BasicResult
	{
		public List<BulkItemResult> Items { get; set; }
	}

	public class BasicItemBulkResult
	{
		public string NMVSOperationId { get; set; }
		public string ErrorCode { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class BulkItemResult : BasicItemBulkResult
	{
		public bool IsGTIN { get; set; }
		public string ProductNumber { get; set; }
		public string ExpirationDate { get; set; }
		public string SerialNumber { get; set; }
		public string Batch { get; set; }
		public string OperationType { get; set; }
		public string State { get; set; }
		public string StateReason { get; set; }
		public bool? IntermarketFlag { get; set; }
		public string NHRN { get; set; }
		public string ClientOperationId { get; set; }
	}
}
