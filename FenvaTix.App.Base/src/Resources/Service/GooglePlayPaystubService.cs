/*
 * Turns a completed Google Play purchase into a paystub request. DoPaystub maps the purchase's
 * first product id to a canonical package identifier through GetProductIdentifier. It then fills a
 * PaystubRequest with platform id 1, the order id, the raw purchase JSON and the caller's log
 * text, and sends it through a fresh PaystubService. Purchases whose product is not recognised are
 * dropped without any request being sent.
 */
using FenvaTix.App.Base.Extensions;
using FenvaTix.Base.Common;
using FenvaTix.Base.Resources.Singleton;
using Plugin.InAppBilling;
using Microsoft.Extensions.Logging;
using FenvaTix.Base.Resources.Model;

namespace FenvaTix.App.Base.Resources.Service
{
    public class GooglePlayPaystubService : IPurchasePaystubService
    {
        private readonly Plugin.InAppBilling.IInAppBilling _service;

        public GooglePlayPaystubService(Plugin.InAppBilling.IInAppBilling service)
        {
            this._service = service;
        }

        public async void ReadyForPurchase()
        {
        }

        public async void QueryAllPurchaseAsyn()
        {
        }

        public async void OnPurchasesUpdated(
            List<FenvaTix.Base.Resources.Model.Purchase> purchases, String content, int classType)
        {
        }

        public void DoPaystub(FenvaTix.Base.Resources.Model.Purchase pur, 
            int userId, int classType, ILogger<IPurchaseLogger> logger, String content)
        {
                // Only the first product of the purchase is examined, so pur.Products must contain
                // at least one entry or the indexing throws.
                String productIdentifier = GetProductIdentifier(pur.Products[0]);
                // A null identifier marks an unrecognised product, and the method returns before
                // any request is built.
                if (string.IsNullOrEmpty(productIdentifier))
                {
                    return;
                }

                // A new PaystubService is created on each call, using the logger the caller
                // supplied.
                PaystubService service = new PaystubService(logger);
                PaystubRequest request = new PaystubRequest();
                request.PlatformId = 1;
                request.Username = userId;
                request.PackageType = productIdentifier;
                request.TransactionId = pur.OrderId.ToString();
                request.ReceiptData = pur.OriginalJson;
                request.Purchase = pur;
                request.CsharpLog = content;

                service.SendPurchaseResponseAPI(request, null, null);
        }

        /// <summary>
        /// Folds regional variants onto one canonical id: HI_PURCHASE_FEE returns NJ_PURCHASE_FEE,
        /// and HI_CA_PURCHASE_FEE_2017 returns NJ_CA_PURCHASE_FEE_2016. The two course ids map to
        /// themselves, and any other id yields null.
        /// </summary>
        private string GetProductIdentifier(string productId)
        {
            if (productId == Constants.PAID_NJ_DRIVERS_COURSE_2013)
            {
                return Constants.PAID_NJ_DRIVERS_COURSE_2013;
            }
            else if (productId == Constants.PAID_SZ_SAFEDRIVER_COURSE)
            {
                return Constants.PAID_SZ_SAFEDRIVER_COURSE;
            }
            else if (productId == Constants.NJ_PURCHASE_FEE || productId == Constants.HI_PURCHASE_FEE)
            {
                return Constants.NJ_PURCHASE_FEE;
            }
            else if (productId == Constants.SZ_NJ_PURCHASE_FEE || productId == Constants.SZ_HI_PURCHASE_FEE)
            {
                return Constants.SZ_NJ_PURCHASE_FEE;
            }
            else if (productId == Constants.NJ_CA_PURCHASE_FEE_2016 || productId == Constants.HI_CA_PURCHASE_FEE_2017)
            {
                return Constants.NJ_CA_PURCHASE_FEE_2016;
            }
            else if (productId == Constants.SZ_NJ_CA_PURCHASE_FEE_2016 || productId == Constants.SZ_HI_CA_PURCHASE_FEE_2017)
            {
                return Constants.SZ_NJ_CA_PURCHASE_FEE_2016;
            }
            else
            {
                return null;
            }
        }
    }
}
