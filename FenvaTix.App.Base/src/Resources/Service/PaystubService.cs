/*
 * Holds store product ids, a purchase-reporting interface, the purchase and report models, and a
 * service that posts a report. SendPurchaseResponseAPI flattens a PaystubRequest into form fields,
 * posts them to the configured service base plus sendpurchaseresponse, and logs the raw reply. It
 * then hands either the deserialized Response to onSuccess or the exception to onError. The
 * injected logger is the only state the service keeps, and a null logger or callback is skipped.
 */
using FenvaTix.Base.Common;
using FenvaTix.Base.Resources.Model;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace FenvaTix.App.Base
{
    /// <summary>
    /// Store product ids of the purchases that are reported.
    /// </summary>
    public static class Constants
    {
        public const string PAID_NJ_DRIVERS_COURSE_2013 = "paid_nj_drivers_course_2013";
        public const string PAID_SZ_SAFEDRIVER_COURSE = "paid_sz_safedriver_course";
        public const string NJ_PURCHASE_FEE = "nj_purchase_fee";
        public const string HI_PURCHASE_FEE = "hi_purchase_fee";
        public const string SZ_NJ_PURCHASE_FEE = "sz_nj_purchase_fee";
        public const string SZ_HI_PURCHASE_FEE = "sz_hi_purchase_fee";
        public const string NJ_CA_PURCHASE_FEE_2016 = "nj_ca_purchase_fee_2016";
        public const string HI_CA_PURCHASE_FEE_2017 = "hi_ca_purchase_fee_2017";
        public const string SZ_NJ_CA_PURCHASE_FEE_2016 = "sz_nj_ca_purchase_fee_2016";
        public const string SZ_HI_CA_PURCHASE_FEE_2017 = "sz_hi_ca_purchase_fee_2017";
    }
}

namespace FenvaTix.App.Base.Resources.Service
{
    public interface IPurchasePaystubService
    {
        void ReadyForPurchase();

        void QueryAllPurchaseAsyn();

        void OnPurchasesUpdated(List<Purchase> purchases, string content, int classType);

        void DoPaystub(Purchase pur, int userId, int classType, ILogger<IPurchaseLogger> logger, string content);
    }
}

namespace FenvaTix.Base.Common
{
    /// <summary>
    /// Category of the purchase log.
    /// </summary>
    public interface IPurchaseLogger
    {
    }
}

namespace FenvaTix.Base.Resources.Model
{
    /// <summary>
    /// A store purchase: its product ids, order id and the store's raw JSON.
    /// </summary>
    public class Purchase
    {
        public List<string> Products { get; set; }

        public string OrderId { get; set; }

        public string OriginalJson { get; set; }
    }

    public class PaystubRequest
    {
        public int PlatformId { get; set; }

        public int Username { get; set; }

        public string PackageType { get; set; }

        public string TransactionId { get; set; }

        public string ReceiptData { get; set; }

        public string CsharpLog { get; set; }

        /// <summary>
        /// Carried on the request object but not put into the form that SendPurchaseResponseAPI
        /// sends.
        /// </summary>
        public Purchase Purchase { get; set; }
    }
}

namespace FenvaTix.Base.Resources.Singleton
{
    /// <summary>
    /// Sends purchase reports to the service as a form POST, the way RequestManager sends its calls.
    /// </summary>
    public class PaystubService
    {
        private readonly ILogger<IPurchaseLogger> _logger;

        public PaystubService(ILogger<IPurchaseLogger> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Reports every outcome through the callbacks rather than throwing, since the whole body
        /// sits in the try. An exception raised inside onSuccess therefore also reaches onError.
        /// </summary>
        public async Task SendPurchaseResponseAPI(PaystubRequest request, Action<Response> onSuccess, Action<Exception> onError)
        {
            try
            {
                // FormUrlEncodedContent sends a null string value as an empty field.
                var parameters = new Dictionary<string, string>
                {
                    { "platform_id", request.PlatformId.ToString() },
                    { "username", request.Username.ToString() },
                    { "package_type", request.PackageType },
                    { "transaction_id", request.TransactionId },
                    { "receipt_data", request.ReceiptData },
                    { "csharp_log", request.CsharpLog }
                };
                // A reply slower than 30 seconds makes PostAsync throw, which ends in onError. The
                // client is disposed when the method returns.
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
                // Plain string concatenation, so the base must end with a slash: a base ending in
                // /api/ gives /api/sendpurchaseresponse.
                var httpResponse = await client.PostAsync(ConfigManager.Instance.ServiceUrlBase + "sendpurchaseresponse", new FormUrlEncodedContent(parameters));
                var content = await httpResponse.Content.ReadAsStringAsync();
                // Logged before the status check so that error bodies are recorded as well.
                _logger?.LogInformation("SendPurchaseResponseAPI response: {Content}", content);
                httpResponse.EnsureSuccessStatusCode();
                // An empty or "null" body deserializes to null, which onSuccess receives as is.
                // Malformed JSON throws and goes to onError.
                onSuccess?.Invoke(JsonConvert.DeserializeObject<Response>(content));
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "SendPurchaseResponseAPI failed");
                onError?.Invoke(ex);
            }
        }
    }
}
