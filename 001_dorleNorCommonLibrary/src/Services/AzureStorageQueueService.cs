/*
 * Wraps one Azure Storage queue. The constructor picks a secret or certificate credential and
 * builds a QueueClient with the same network timeout and no retries. ReceiveMessages copies
 * received messages into AzureStorageQueueMessage objects. DeleteMessage removes one using the
 * MessageId and PopReceipt taken from those objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Azure.Core;
using Azure.Identity;
using Azure.Storage.Queues;

namespace dorleNor.Common.Library.Services
{
    /// <summary>
    /// Wiadomość pobrana z kolejki; MessageId i PopReceipt służą do jej usunięcia.
    /// </summary>
    public class AzureStorageQueueMessage
    {
        public string MessageId { get; set; }

        /// <summary>
        /// Changes on every receive of the message, so only the receipt from the latest receive can
        /// delete it.
        /// </summary>
        public string PopReceipt { get; set; }

        public string MessageText { get; set; }

        public long DequeueCount { get; set; }

        public DateTimeOffset? InsertedOn { get; set; }

        public DateTimeOffset? ExpiresOn { get; set; }

        public DateTimeOffset? NextVisibleOn { get; set; }
    }

    /// <summary>
    /// Kolejka Azure Storage (queueServiceUri/queueName) z uwierzytelnieniem Microsoft Entra ID aplikacji
    /// tenantId/clientId: hasłem klienta, a bez niego certyfikatem. Adres dostawcy tożsamości bierze Azure.Identity
    /// (zmienna AZURE_AUTHORITY_HOST). communicationTimeout w milisekundach.
    /// </summary>
    public class AzureStorageQueueService
    {
        private readonly QueueClient queueClient;

        public AzureStorageQueueService(string queueServiceUri, string queueName, string tenantId, string clientId, string clientSecret,
            X509Certificate2 certificate, int communicationTimeout)
        {
            var timeout = TimeSpan.FromMilliseconds(communicationTimeout);
            // Utils.HasValue on clientSecret decides the credential; when it rejects the secret,
            // the certificate is used instead.
            TokenCredential credential = Utils.HasValue(clientSecret, true)
                ? new ClientSecretCredential(tenantId, clientId, clientSecret, new ClientSecretCredentialOptions { Retry = { NetworkTimeout = timeout, MaxRetries = 0 } })
                : (TokenCredential)new ClientCertificateCredential(tenantId, clientId, certificate, new ClientCertificateCredentialOptions { Retry = { NetworkTimeout = timeout, MaxRetries = 0 } });
            // MaxRetries = 0 here and on both credentials means each call makes one attempt and
            // surfaces its failure at once; the timeout applies per network operation.
            var options = new QueueClientOptions { Retry = { NetworkTimeout = timeout, MaxRetries = 0 } };
            // TrimEnd removes trailing slashes so exactly one slash separates the service URI from
            // the queue name, e.g. ".../account/" and "jobs" give ".../account/jobs".
            queueClient = new QueueClient(new Uri(queueServiceUri.TrimEnd('/') + "/" + queueName), credential, options);
        }

        /// <summary>
        /// Pobiera do maxMessages wiadomości, ukrywając je na visibilityTimeout sekund (null - domyślnie usługi).
        /// </summary>
        public List<AzureStorageQueueMessage> ReceiveMessages(int maxMessages, int? visibilityTimeout)
        {
            // A null visibilityTimeout passes null, so the service default applies; a value of 30
            // hides each received message for 30 seconds.
            var messages = queueClient.ReceiveMessages(maxMessages, visibilityTimeout.HasValue ? TimeSpan.FromSeconds(visibilityTimeout.Value) : (TimeSpan?)null).Value;
            return messages.Select(x => new AzureStorageQueueMessage
            {
                MessageId = x.MessageId,
                PopReceipt = x.PopReceipt,
                MessageText = x.Body.ToString(),
                DequeueCount = x.DequeueCount,
                InsertedOn = x.InsertedOn,
                ExpiresOn = x.ExpiresOn,
                NextVisibleOn = x.NextVisibleOn
            }).ToList();
        }

        public void DeleteMessage(string messageId, string popReceipt)
        {
            queueClient.DeleteMessage(messageId, popReceipt);
        }
    }
}
