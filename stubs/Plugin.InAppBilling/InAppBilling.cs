// Stand-in for Plugin.InAppBilling: the store (Google Play Billing) is a service that can't be had here.
// It lists the products of its own catalogue (store.json beside this assembly) and answers unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase }

    public enum PurchaseState { Purchased, Canceled }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public string Signature { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
    }

    public static class CrossInAppBilling
    {
        private static readonly Lazy<Store> sStore = new Lazy<Store>(() => new Store());

        public static IInAppBilling Current => sStore.Value;

        /// <summary>
        /// Test hook, and the only way to set a purchase: the next PurchaseAsync for productId (a catalogue
        /// id) comes back Purchased, once. Without it every purchase comes back not purchased (null).
        /// </summary>
        public static void SetPurchase(string productId) => sStore.Value.SetPurchase(productId);

        private sealed class Store : IInAppBilling
        {
            private readonly object mLock = new object();
            private readonly HashSet<string> mPending = new HashSet<string>();
            private List<InAppBillingProduct> mCatalogue;
            private bool mConnected;

            private List<InAppBillingProduct> Catalogue
            {
                get
                {
                    lock (mLock)
                    {
                        if (mCatalogue == null)
                        {
                            var path = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "store.json");
                            mCatalogue = JsonSerializer.Deserialize<List<InAppBillingProduct>>(File.ReadAllText(path));
                        }
                        return mCatalogue;
                    }
                }
            }

            public Task<bool> ConnectAsync()
            {
                lock (mLock) mConnected = true;
                return Task.FromResult(true);
            }

            public Task DisconnectAsync()
            {
                lock (mLock) mConnected = false;
                return Task.CompletedTask;
            }

            public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
            {
                EnsureConnected();
                var catalogue = Catalogue;
                // Requested order; ids the store doesn't know are left out.
                IEnumerable<InAppBillingProduct> found = (productIds ?? Array.Empty<string>())
                    .Select(id => catalogue.FirstOrDefault(p => p.ProductId == id))
                    .Where(p => p != null)
                    .Select(p => new InAppBillingProduct { ProductId = p.ProductId, Name = p.Name, Description = p.Description, LocalizedPrice = p.LocalizedPrice })
                    .ToList();
                return Task.FromResult(found);
            }

            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
            {
                EnsureConnected();
                lock (mLock)
                {
                    if (!mPending.Remove(productId)) return Task.FromResult<InAppBillingPurchase>(null);
                }
                string token = Guid.NewGuid().ToString();
                string time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                string signature = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(productId + "|" + token + "|" + time))).ToLowerInvariant();
                return Task.FromResult(new InAppBillingPurchase
                {
                    ProductId = productId, PurchaseToken = token, Signature = signature, State = PurchaseState.Purchased,
                });
            }

            public void SetPurchase(string productId)
            {
                if (!Catalogue.Any(p => p.ProductId == productId))
                    throw new ArgumentException("not in the store catalogue: " + productId, nameof(productId));
                lock (mLock) mPending.Add(productId);
            }

            private void EnsureConnected()
            {
                lock (mLock)
                {
                    if (!mConnected) throw new InvalidOperationException("The billing service is not connected; call ConnectAsync first.");
                }
            }
        }
    }
}
