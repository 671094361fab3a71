using System;
using System.Collections.Generic;
using Twitchy;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Bridges the server-side catalog and Unity IAP. At most one initialize callback and one purchase
/// callback are pending at a time.
/// </summary>
public class VirtualStoreManager : TwitchySingleton<VirtualStoreManager>, IStoreListener
{
    // Purchasing service
    protected IStoreController          mStoreController;
    protected IExtensionProvider        mExtensionProvider;

    // List of grouped virtual store items
    protected List<object>                      mStoreList;

    // List of raw metadata from store
    protected Dictionary<string, object>        mStoreMetaList;

    // Callbacks for Store Initialzation
    protected Action<bool, Dictionary<string, object>>   mInitializeCallback;

    // Callback on Purchase
    protected Action<bool, Dictionary<string, object>>   mPurchaseCallback;

    // Callback on queries for store product ids
    protected Action<bool, Dictionary<string, object>>   mQueryCallback;

    /// <summary>
    /// Initializes In-App purchasing from UnityIAP.
    /// Any values in callback should not be stored as they may no longer be valid information.
    /// </summary>
    /// <param name="callback"></param>
    public static void Initialize(Action<bool, Dictionary<string, object>> callback)
    {
        // Once the store list is cached, later calls succeed immediately with it.
        instance._getProductList(callback);
    }

    /// <summary>
    /// Purchase a product from the store.
    /// Any values in callback should not be stored as they may no longer be valid information.
    /// </summary>
    /// <param name="productId">The Store ID.</param>
    /// <param name="callback">Callback.</param>
    public static void PurchaseProduct(string productId, Action<bool, Dictionary<string, object>> callback)
    {
        instance._purchaseProduct(productId, callback);
    }

    #region IStoreListener
    /// <summary>
    /// Store Initialized callback
    /// </summary>
    /// <param name="controller">Controller.</param>
    /// <param name="extensions">Extensions.</param>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        mStoreController = controller;
        mExtensionProvider = extensions;

        mStoreMetaList = new Dictionary<string, object>();
        // Only products available to purchase get metadata, keyed by the product definition id.
        foreach (var product in controller.products.all)
        {
            if (product.availableToPurchase)
            {
                var meta = new Dictionary<string, object>
                {
                    { "Sku", product.definition.storeSpecificId },
                    { "Price", product.metadata.localizedPriceString },
                    { "PriceValue",  product.metadata.localizedPrice.ToString()},
                    { "CurrencyCode", product.metadata.isoCurrencyCode },
                };

                mStoreMetaList.Add(product.definition.id, meta);
            }
        }

        if (mInitializeCallback != null)
        {
            var callback = mInitializeCallback;

            var data = new Dictionary<string, object>
            {
                { "data", mStoreList },
            };
            // The field is cleared before invoking so the callback fires once and a new Initialize
            // from inside it is not rejected as pending.
            mInitializeCallback = null;
            callback(true, data);
        }
    }

    /// <summary>
    /// Store Failed to Initialize Callback
    /// </summary>
    /// <param name="error">Error.</param>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // mStoreList was already cached by the server step. A later Initialize therefore reports
        // success, while purchases still fail with IAPNotInitialized.
        if (mInitializeCallback != null)
        {
            var callback = mInitializeCallback;

            var conditions = new Dictionary<string, object>
            {
                { "error", error.ToString() },
                { "desc", "InitializationFailure"},
            };

            this.mInitializeCallback = null;
            callback(false, conditions);
        }
    }

    /// <summary>
    /// On Purchase Completed. Must confirm purchase here.
    /// If we do not confirm the purchase on this, the same purchase will become
    /// a PendingPurchase note and the purchase will not have complete.
    /// This can happen if the app crashes on the callback.
    /// </summary>
    /// <returns>The purchase.</returns>
    /// <param name="e">E. Arguments.</param>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // The receipt must be a JSON object whose Payload is itself JSON with json and signature
        // keys. Any other shape throws here, before the server is contacted.
        var validate = GetReceiptValidationInformation(e.purchasedProduct);

        var receipt = (string)validate.receipt;
        var signature = (string)validate.signature;

        // Confirmation happens only after the server accepts. Until then Unity IAP keeps the
        // purchase pending and redelivers it to ProcessPurchase on a later initialization.
        ServerCommManager.CompleteVirtualStoreTransaction(receipt, signature, (bool success, Dictionary<string, object> response) => 
        {
            // Confirm purchase on success to let the store know we completed the transaction.
            if (success)
            {
                mStoreController.ConfirmPendingPurchase(e.purchasedProduct);
            }
            else 
            {
                // This marks a server-side rejection so callers can tell it apart from a store
                // failure.
                response.Add("COMP_TRANS_FAIL", true);
            }

            // Redelivered purchases can arrive with no purchase in progress. They are still
            // confirmed on success, but nobody is notified.
            if (mPurchaseCallback != null)
            {
                var callback = mPurchaseCallback;
                mPurchaseCallback = null;
                callback(success, response);
            }
        });

        // Wait until async callback to confirm.
        return PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// Purchase Failed Callback
    /// </summary>
    /// <param name="i">The item.</param>
    /// <param name="p">P. Reason.</param>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        var data = new Dictionary<string, object>
        {
            { "error", p.ToString() },
            { "desc", Util.GetName(p)},
        };

        if (mPurchaseCallback != null)
        {
            var callback = mPurchaseCallback;
            this.mPurchaseCallback = null;
            callback(false, data);
        }
    }

    /// <summary>
    /// Both references are set only in OnInitialized.
    /// </summary>
    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return mStoreController != null && mExtensionProvider != null;
    }

    /// <summary>
    /// Gets the receipt validation information.
    /// </summary>
    /// <returns>The receipt validation information.</returns>
    /// <param name="product">Product ID.</param>
    private ReceiptValidationInformation GetReceiptValidationInformation(Product product)
    {
        var wrapper = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(product.receipt);

		var payload = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(wrapper["Payload"]);
        return new ReceiptValidationInformation(payload["json"], payload["signature"]);
    }
    
	private class ReceiptValidationInformation 
	{
		public string receipt;
		public string signature;

		public ReceiptValidationInformation(string receipt, string signature)
		{
			this.receipt = receipt;
			this.signature = signature;
		}
	}
    #endregion
    #region Static Store Meta Data Accessors

    protected void Awake()
    {
        EstablishTwitchySingleton(this);
    }

    /// <summary>
    /// Get the total Store Product Data
    /// </summary>
    /// <example>
    /// var productList = VirtualStoreManager.GetStoreProductData();
    /// foreach (KeyValuePair<string, object> store in productList) {
    /// // store.Key is the virtualCurrencyPackages[id]
    /// // store.Value is the virtualCurrencyPackages[id] data
    /// }
    /// </example>
    /// <returns>List of Store Product Data, null if none exist.</returns>
    public static Dictionary<string, object> GetStoreProductData()
    {
        // A new dictionary is built on every call, keyed by productId. A duplicate productId in
        // the server list throws ArgumentException.
        if (instance != null && instance.mStoreList != null)
        {
            var results = new Dictionary<string, object>();
            for (int i = 0; i < instance.mStoreList.Count; i++) 
            {
                var data = (Dictionary<string, object>)instance.mStoreList[i];
                results.Add((string)data["productId"], data);
            }     

            return results;
        }

        return null;
    }

    /// <summary>
    /// Determines whether this instance has product data for the specified productId.
    /// </summary>
    /// <param name="productId">The virtualCurrencyPackages[id].</param>
    /// <returns><c>true</c> if this instance has product data the specified productId; otherwise, <c>false</c>.</returns>
    public static bool HasProductData(string productId)
    {
        // Each check rebuilds the full product dictionary.
        var data = VirtualStoreManager.GetStoreProductData();
        if (data != null && data.ContainsKey(productId))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Get the specific product data for a product Id.
    /// </summary>
    /// <param name="productId">The virtualCurrencyPackages[id].</param>
    /// <returns>The meta data.</returns>
    public static Dictionary<string, object> GetProductData(string productId)
    {
        var data = VirtualStoreManager.GetStoreProductData();
        if (data != null && data.ContainsKey(productId)) 
        {
            return (Dictionary<string, object>)data[productId];
        }

        return null;
    }

    /// <summary>
    /// Get the purchase store meta data.
    /// </summary>
    /// <example>
    /// var metaData = VirtualStoreManager.GetStoreMetaData();
    /// foreach (KeyValuePair<string, object> data in metaData) {
    /// // data.Key is the virtualCurrencyPackages[id]
    /// // data.Value.Sku is the product sku
    /// // data.Value.Price is the localized price string to use for the product
    /// // data.Value.PriceValue is the actual price value
    /// // data.Value.CurrencyCode is the ISO currency code
    /// }
    /// </example>
    /// <returns>The store meta data.</returns>
    public static Dictionary<string, object> GetStoreMetaData()
    {
        if (VirtualStoreManager.instance != null && VirtualStoreManager.instance.mStoreMetaList != null)
        {
            return VirtualStoreManager.instance.mStoreMetaList;
        }

        return null;
    }

    /// <summary>
    /// Get the specific purchase meta data
    /// </summary>
    /// <param name="productId">Virtual currency pack id.</param>
    /// <returns>The meta data.</returns>
    public static Dictionary<string, object> GetProductMetaData(string productId)
    {
        // This holds only products that were available to purchase when the store initialized.
        if (VirtualStoreManager.instance.mStoreMetaList != null && VirtualStoreManager.instance.mStoreMetaList.ContainsKey(productId))
        {
            return (Dictionary<string, object>)VirtualStoreManager.instance.mStoreMetaList[productId];
        }

        return null;
    }
    #endregion
    #region Private Functions

    /// <summary>
    /// Query backend for store list and intialize the purchase library if no errors.
    /// </summary>
    /// <param name="callback">Callback.</param>
    protected void _getProductList(Action<bool, Dictionary<string, object>> callback)
    {
        // There are three cases: a cached list succeeds at once, a running initialize is rejected,
        // and otherwise a fresh fetch starts.
        if (mStoreList != null)
        {
            var data = new Dictionary<string, object>
            {
                { "data", mStoreList },
            };
            callback(true, data);
        }
        else if (mInitializeCallback != null)
        {
            var data = new Dictionary<string, object>
            {
                { "error", "TransactionPending" },
                { "desc", "Initialize() is already in progress."},
            };

            callback(false, data);
        }
        else
        {
            // The callback is stored before the server call so overlapping Initialize calls get
            // TransactionPending.
            mInitializeCallback = callback;

            // get store products from virtual server
            ServerCommManager.GetVirtualStore((bool success, Dictionary<string, object> result) =>
                                              {
                if (success)
                {
                    // The server data must be a list of dictionaries, each with productId and sku
                    // strings.
                    var productList = (List<object>)result["data"];
                    mStoreList = productList;
                    InitializePurchasing(productList);
                }
                else
                {
                    var error = mInitializeCallback;
                    mInitializeCallback = null;
                    error(success, result);
                }
            });
        }
    }

    /// <summary>
    /// Helper function to initialize the purchasing library
    /// </summary>
    /// <param name="productList">Product list.</param>
    private void InitializePurchasing(List<object> productList)
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Track sku so we do not have duplicates.
        var dupFilter = new HashSet<string>();

        // Construct the catalog based on the products in scene
        foreach (var product in productList)
        {
            var p = (Dictionary<string, object>)product;
            var productId = (string)p["productId"];
            var sku = (string)p["sku"];
            // Every product is registered for Google Play only.
            string store = GooglePlay.Name;
            
            // When skus repeat, the first product keeps the sku and later ones are left out of the
            // catalog.
            if (dupFilter.Contains(sku))
            {
                Debug.Log("Duplicated sku " + sku);
                continue;
            }

            dupFilter.Add(sku);
            // Consumable, so the same product can be bought again after each confirmation.
            builder.AddProduct(productId, ProductType.Consumable, new IDs { { sku, store } });
        }

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class's instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Starts a purchase of the cash item with the store.
    /// </summary>
    /// <param name="productId">Store product ID.</param>
    /// <param name="callback">Returns boolean success, and data.</param>
    protected void _purchaseProduct(string productId, Action<bool, Dictionary<string, object>> callback)
    {
        // If nothing has been set, ie the user has not accessed the store of this session, then not initialized.
        if (!IsInitialized())
        {
            var data = new Dictionary<string, object>
            {
                { "error", "IAPNotInitialized" },
                { "desc", "IAP not initialized"},
            };

            callback(false, data);
            return;
        }

        // Only one purchase may run. The slot frees when OnPurchaseFailed or the server reply to
        // ProcessPurchase clears it.
        if (mPurchaseCallback != null)
        {
            var data = new Dictionary<string, object>
            {
                { "error", "PendingTransaction" },
                { "desc", "Another transaction is in progress."},
            };

            callback(false, data);
        }
        else
        {
            mPurchaseCallback = callback;
            // The result arrives later in ProcessPurchase or OnPurchaseFailed.
            mStoreController.InitiatePurchase(productId);
        }
    }
    #endregion
}
