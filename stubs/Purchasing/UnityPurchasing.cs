// Stand-in for Unity IAP (UnityEngine.Purchasing): the store initialises with each product's price as the store lists it
// (its catalogue: the shipped StoreData's real-money packages, by sku); a purchase answers unpaid unless a test's own call lets it be paid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }
	public enum PurchaseProcessingResult { Pending }
	public enum PurchaseFailureReason { PaymentDeclined, ProductUnavailable, ExistingPurchasePending }
	public enum InitializationFailureReason { NoProductsAvailable }

	public interface IExtensionProvider { }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	// Store-specific ids of a product: store name to id.
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores) { foreach (var store in stores) ids[store] = id; }

		internal string For(string store, string fallback) { string id; return ids.TryGetValue(store, out id) ? id : fallback; }

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return ids.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return ids.GetEnumerator(); }
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		internal ProductDefinition(string id, string storeSpecificId)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
		}
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public string localizedPriceString { get { return localizedPrice.ToString("0.00", CultureInfo.InvariantCulture) + " " + isoCurrencyCode; } }

		internal ProductMetadata(decimal price, string currency)
		{
			localizedPrice = price;
			isoCurrencyCode = currency;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; internal set; }
		internal bool pending;

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			availableToPurchase = metadata != null;
		}
	}

	public class ProductCollection
	{
		readonly List<Product> products;
		internal ProductCollection(List<Product> products) { this.products = products; }
		public Product[] all { get { return products.ToArray(); } }
		internal Product WithID(string id) { return products.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			if (products.All(p => p.id != id))
				products.Add(new ProductDefinition(id, storeIDs == null ? id : storeIDs.For(GooglePlay.Name, id)));
			return this;
		}
	}

	// The state of the stand-in store lives on a hidden object, so that a reset of the engine starts it afresh.
	class PurchasingState : MonoBehaviour
	{
		public bool paid;
	}

	public static class UnityPurchasing
	{
		static PurchasingState state;

		internal static PurchasingState State
		{
			get
			{
				if (state == null)
				{
					var go = new GameObject("~UnityPurchasing");
					go.hideFlags = HideFlags.HideAndDontSave;
					state = go.AddComponent<PurchasingState>();
				}
				return state;
			}
		}

		// For tests: let the purchases that follow be paid (true) or declined (false, as at the start).
		public static void SetPurchasesPaid(bool paid) { State.paid = paid; }

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			var prices = Catalogue();
			var products = builder.products.Select(d => new Product(d, prices.TryGetValue(d.storeSpecificId, out var price) ? new ProductMetadata(price, "USD") : null)).ToList();
			listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
		}

		// The store's catalogue, kept apart from the game: each product's price in US dollars by its sku, as the shipped StoreData lists it.
		static Dictionary<string, decimal> Catalogue()
		{
			var path = Path.Combine(GameServer.Server.FindDataFolder(), "bundles", "gameData", "StoreData.json");
			var packages = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path))["iapPackages"];
			return packages.Properties().ToDictionary(p => (string)p.Value["sku"], p => decimal.Parse((string)p.Value["price"], CultureInfo.InvariantCulture));
		}

		class ExtensionProvider : IExtensionProvider { }

		class StoreController : IStoreController
		{
			readonly IStoreListener listener;
			public ProductCollection products { get; private set; }

			public StoreController(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			// Pays for the product when a test has allowed it: the listener gets the receipt; else the payment is declined.
			public void InitiatePurchase(string productId)
			{
				var product = products.WithID(productId);
				if (product == null) { listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable); return; }
				if (product.pending) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
				if (!State.paid) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }

				string orderId = "GPA." + Guid.NewGuid().ToString("N");
				string json = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, object>
				{
					{ "orderId", orderId },
					{ "productId", product.definition.storeSpecificId },
					{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
					{ "purchaseState", 0 },
					{ "purchaseToken", Guid.NewGuid().ToString("N") },
				});
				string signature;
				using (var sha = SHA256.Create()) signature = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(json)));
				string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string> { { "json", json }, { "signature", signature } });
				product.receipt = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string>
				{
					{ "Store", GooglePlay.Name }, { "TransactionID", orderId }, { "Payload", payload },
				});
				product.pending = listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending;
			}

			public void ConfirmPendingPurchase(Product product) { if (product != null) product.pending = false; }
		}
	}
}
