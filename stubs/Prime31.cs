// Stand-in for Prime31 Google In-App Billing (namespace Prime31).
// The billing service answers as for a player who does not pay: init raises billingSupportedEvent;
// queryInventory succeeds with empty lists (no owned purchases, no SKU details); consumeProduct
// raises consumePurchaseFailedEvent (nothing to consume); purchaseProduct raises
// purchaseFailedEvent. Only a test's own call to GoogleIAB.CompletePurchaseForTest makes a purchase
// succeed; no setting turns it on. Events are raised synchronously; calls print "[billing] ..." lines.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Prime31
{
    public class GooglePurchase
    {
        public string packageName { get; private set; }

        public string orderId { get; private set; }

        public string productId { get; private set; }

        public string developerPayload { get; private set; }

        public string purchaseToken { get; private set; }

        public long purchaseTime { get; private set; }

        public string originalJson { get; private set; }

        public string signature { get; private set; }

        internal static GooglePurchase Make(string sku, string developerPayload)
        {
            GooglePurchase p = new GooglePurchase();
            p.packageName = "com.quatevio.battledarkchess";
            p.orderId = "GPA.TEST-" + Guid.NewGuid().ToString("N").Substring(0, 16);
            p.productId = sku;
            p.developerPayload = developerPayload ?? string.Empty;
            p.purchaseToken = "token-" + Guid.NewGuid().ToString("N");
            p.purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Dictionary<string, object> json = new Dictionary<string, object>();
            json["orderId"] = p.orderId;
            json["packageName"] = p.packageName;
            json["productId"] = p.productId;
            json["purchaseTime"] = p.purchaseTime;
            json["purchaseState"] = 0;
            json["developerPayload"] = p.developerPayload;
            json["purchaseToken"] = p.purchaseToken;
            p.originalJson = JsonSerializer.Serialize(json);
            // Here a fixed text; a purchase from the store carries the store's signature of
            // originalJson.
            p.signature = "test-signature";
            return p;
        }
    }

    public class GoogleSkuInfo
    {
        public string title { get; private set; }

        public string price { get; private set; }

        public string type { get; private set; }

        public string description { get; private set; }

        public string productId { get; private set; }

        public string priceCurrencyCode { get; private set; }
    }

    public class GoogleIABManager : MonoBehaviour
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void RaiseBillingSupported()
        {
            if (billingSupportedEvent != null)
            {
                billingSupportedEvent();
            }
        }

        internal static void RaiseQueryInventorySucceeded()
        {
            if (queryInventorySucceededEvent != null)
            {
                queryInventorySucceededEvent(new List<GooglePurchase>(), new List<GoogleSkuInfo>());
            }
        }

        internal static void RaisePurchaseFailed(string error, int response)
        {
            if (purchaseFailedEvent != null)
            {
                purchaseFailedEvent(error, response);
            }
        }

        internal static void RaiseConsumeFailed(string error)
        {
            if (consumePurchaseFailedEvent != null)
            {
                consumePurchaseFailedEvent(error);
            }
        }

        internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
        {
            if (purchaseCompleteAwaitingVerificationEvent != null)
            {
                purchaseCompleteAwaitingVerificationEvent(purchase.originalJson, purchase.signature);
            }
            if (purchaseSucceededEvent != null)
            {
                purchaseSucceededEvent(purchase);
            }
        }
    }

    public class GoogleIAB
    {
        // The payload of the last purchaseProduct call for each SKU, used by CompletePurchaseForTest.
        private static readonly Dictionary<string, string> lastPayloads = new Dictionary<string, string>();

        /// <summary>
        /// publicKey and skus are not used here, and billing is reported as supported before init
        /// returns. The Prime31 plugin keeps the key to check purchase signatures and answers only
        /// after it has connected to the billing service.
        /// </summary>
        public static void init(string publicKey, string[] skus)
        {
            Console.WriteLine("[billing] init");
            GoogleIABManager.RaiseBillingSupported();
        }

        /// <summary>
        /// Empty here, so the setting changes nothing; in the plugin it turns the plugin's own
        /// signature check on or off.
        /// </summary>
        public static void setAutoVerifySignatures(bool shouldVerify)
        {
        }

        /// <summary>
        /// Empty here; the plugin drops its connection to the billing service.
        /// </summary>
        public static void unbindService()
        {
        }

        /// <summary>
        /// skus is not used here; the plugin asks the store for those SKUs' details.
        /// </summary>
        public static void queryInventory(string[] skus)
        {
            GoogleIABManager.RaiseQueryInventorySucceeded();
        }

        public static void consumeProduct(string sku)
        {
            Console.WriteLine("[billing] consume " + sku + ": nothing to consume");
            GoogleIABManager.RaiseConsumeFailed("Item not owned: " + sku);
        }

        public static void purchaseProduct(string sku, string developerPayload)
        {
            if (sku != null)
            {
                lastPayloads[sku] = developerPayload;
            }
            Console.WriteLine("[billing] purchase " + sku + ": failed (no payment)");
            GoogleIABManager.RaisePurchaseFailed("Unable to buy item (response: 3:Billing Unavailable)", 3);
        }

        /// <summary>
        /// For tests only: completes a purchase of `sku` as if the store had charged the player.
        /// Raises purchaseCompleteAwaitingVerificationEvent(purchaseJson, signature), then
        /// purchaseSucceededEvent(purchase). A null payload means the payload that the game gave to
        /// the last purchaseProduct call for this SKU.
        /// </summary>
        public static GooglePurchase CompletePurchaseForTest(string sku, string developerPayload = null)
        {
            if (developerPayload == null && sku != null)
            {
                lastPayloads.TryGetValue(sku, out developerPayload);
            }
            GooglePurchase purchase = GooglePurchase.Make(sku, developerPayload);
            Console.WriteLine("[billing] purchase " + sku + ": completed by test");
            GoogleIABManager.RaisePurchaseSucceeded(purchase);
            return purchase;
        }
    }
}
