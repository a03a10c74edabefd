/*
 * Sends single-pack operations to the service. Each public method builds a header from the stored
 * credentials and a body for one pack, sends it through ServiceMethodCaller to the SinglePack
 * endpoint, and maps the O1_SinglePack_Type reply into SinglePackResult. Verify, Dispense, Destroy
 * and Simple share CreateRequestBody. UndoDispense and UndoSimple use CreateUndoRequestBody, which
 * adds the referenced client transaction id. Validation happens while the body is built, so bad
 * input throws before any client exists.
 */
using dorleNor.Common.Library.ELDATIA.SinglePackServices;
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace dorleNor.Common.Library.ELDATIA
{
	public class ELDATIASinglePackService : ELDATIAService
	{
		public ELDATIASinglePackService(int envConfigMode, X509Certificate2 cert, string clientId, string userId, string password, string softVersion, string url = default(string))
		: base(ParseEnvConfig(envConfigMode), cert, clientId, userId, password, softVersion, url)
		{ }

		#region internal methods

		/// <summary>
		/// Creates a client for the SinglePack endpoint on each call, configures it, runs the given
		/// call on it and passes the work to the base GetResult.
		/// </summary>
		private O1_SinglePack_Type ServiceMethodCaller(Func<SinglePackServicesClient, O1_SinglePack_Type> serviceCallFunc)
		{
			return GetResult(() =>
			{
				var client = new SinglePackServicesClient(GetBinding(), GetEndpointAddress(UrlTypes.SinglePack));
				ConfigureServiceClient<ISinglePackServices>(client);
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
		/// A null reply gives IsSentSuccess true with every other field null. Any exception raised
		/// while reading fields is rethrown as HandledException carrying the original message.
		/// </summary>
		private SinglePackResult ReadResponse(O1_SinglePack_Type response)
		{
			try
			{
				var result = new SinglePackResult();
				result.IsSentSuccess = true;
				if (response == null)
					return result;

				if (response.Header != null)
				{
					// Only the first notification is copied, and the same applies to pack reasons
					// below.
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
					if (response.Body.Pack != null)
					{
						result.State = response.Body.Pack.state.ToString();
						if (response.Body.Pack.Reason.AnyLazy())
							result.StateReason = response.Body.Pack.Reason.First().ToString();
					}
					if (response.Body.Product != null)
					{
						// IntermarketFlag stays null unless the reply marks it as specified, so a
						// missing flag is not read as false.
						if (response.Body.Product.IntermarketFlagSpecified)
							result.IntermarketFlag = response.Body.Product.IntermarketFlag;
						result.NHRN = response.Body.Product.NHRN;
					}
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

		#region subfunctions

		/// <summary>
		/// ClientTrxId uses operationId when it is non-null, otherwise a newly generated GUID.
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
		/// Validates the four pack fields before building the body, so every method that uses this
		/// body fails here on bad input. isGTIN chooses between the GTIN and NHRN schemes.
		/// </summary>
		private RequestData_Type CreateRequestBody(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch)
		{
			ValidateOperationParams(productNumber, expirationDate, serialNumber, batch);

			return new RequestData_Type
			{
				Pack = new RequestPack_Type
				{
					sn = serialNumber
				},
				Product = new RequestProduct_Type
				{
					Batch = new BaseBatch_Type
					{
						ExpDate = expirationDate,
						Id = batch
					},
					ProductCode = new ProductIdentifier_Type
					{
						scheme = isGTIN ? CatalogProductSchema_Type.GTIN : CatalogProductSchema_Type.NHRN,
						Value = productNumber
					}
				}
			};
		}

		/// <summary>
		/// Same body as CreateRequestBody plus RefClientTrxId. undoOperationId is included in
		/// validation, and it names the earlier client transaction the undo refers to.
		/// </summary>
		private RequestUndoSingleData_Type CreateUndoRequestBody(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string undoOperationId)
		{
			ValidateOperationParams(productNumber, expirationDate, serialNumber, batch, undoOperationId);

			return new RequestUndoSingleData_Type
			{
				Pack = new RequestPack_Type
				{
					sn = serialNumber
				},
				Product = new RequestProduct_Type
				{
					Batch = new BaseBatch_Type
					{
						ExpDate = expirationDate,
						Id = batch
					},
					ProductCode = new ProductIdentifier_Type
					{
						scheme = isGTIN ? CatalogProductSchema_Type.GTIN : CatalogProductSchema_Type.NHRN,
						Value = productNumber
					}
				},
				RefClientTrxId = undoOperationId
			};
		}

		#endregion

		#region methods

		/// <summary>
		/// operationId is optional, and a GUID is generated for the header when it is omitted.
		/// </summary>
		public SinglePackResult Verify(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId = default(string))
		{
			var request = new G110Request
			{
				Header = CreateRequestHeader(operationId),
				Body = CreateRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch)
			};
			var response = ServiceMethodCaller(client => client.G110Verify(request));
			return ReadResponse(response);
		}

		/// <summary>
		/// Unlike Verify, operationId has no default, though a null value still falls back to a
		/// generated GUID.
		/// </summary>
		public SinglePackResult Dispense(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId)
		{
			var request = new G120Request
			{
				Header = CreateRequestHeader(operationId),
				Body = CreateRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch)
			};
			var response = ServiceMethodCaller(client => client.G120Dispense(request));
			return ReadResponse(response);
		}

		/// <summary>
		/// undoOperationId is sent as RefClientTrxId, while operationId is this request's own
		/// transaction id.
		/// </summary>
		public SinglePackResult UndoDispense(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string undoOperationId, string operationId = default(string))
		{
			var request = new G121Request
			{
				Header = CreateRequestHeader(operationId),
				Body = CreateUndoRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch, undoOperationId)
			};
			var response = ServiceMethodCaller(client => client.G121UndoDispense(request));
			return ReadResponse(response);
		}

		public SinglePackResult Destroy(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId)
		{
			var request = new G130Request
			{
				Header = CreateRequestHeader(operationId),
				Body = CreateRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch)
			};
			var response = ServiceMethodCaller(client => client.G130Destroy(request));
			return ReadResponse(response);
		}

		public SinglePackResult Simple(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string operationId)
		{
			var request = new G150Request
			{
				Header = CreateRequestHeader(operationId),
				Body = CreateRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch)
			};
			// The call made here is G150Sample, sent with the shared request body.
			var response = ServiceMethodCaller(client => client.G150Sample(request));
			return ReadResponse(response);
		}

		public SinglePackResult UndoSimple(bool isGTIN, string productNumber, string expirationDate, string serialNumber, string batch, string undoOperationId, string operationId = default(string))
		{
			var request = new G151Request
			{
				Header = CreateRequestHeader(operationId),
				Body = CreateUndoRequestBody(isGTIN, productNumber, expirationDate, serialNumber, batch, undoOperationId)
			};
			// Pairs with Simple in the same way that UndoDispense pairs with Dispense, sending the
			// referenced id as RefClientTrxId.
			var response = ServiceMethodCaller(client => client.G151UndoSample(request));
			return ReadResponse(response);
		}

		#endregion
	}
}
