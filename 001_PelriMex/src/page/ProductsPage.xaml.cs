/*
 * Sells points in a modal page. Each time the page appears, the server's product list is fetched,
 * and only the enabled products that the store also knows are kept. Tapping buy runs a store
 * purchase through the in-app billing plugin. Its token and signature then go to the server for
 * verification, and only an OK answer updates the user and closes the page. Each store step
 * connects and disconnects around its own calls, and mGridRunning covers the page while a load or
 * a purchase runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PelriMex.data;
using PelriMex.util;

namespace PelriMex.page
{
    /// <summary>
    /// DMVポイント購入（モーダル）
    /// The server's products, each joined to the store's product of the same id; a store purchase
    /// is verified by the server, whose answer carries the new points.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsPage : AContentPage
    {
        public ProductsPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await OnRefresh();
        }

        private async Task OnRefresh()
        {
            mGridRunning.IsVisible = true;
            // Stays empty when offline or when a request fails, so in those cases the no-items
            // label shows.
            var products = new List<ProductData>();
            // A purchase can only be credited through the server, so nothing is offered offline.
            if (App.Self.IsOffline)
            {
                await PopupControl.WarningAlert("DMVポイント購入", "オフラインのためDMVポイントを購入できません。");
            }
            else
            {
                var response = await AApi.Self.Products();
                // Both an OK status and a product list are needed; anything else shows the
                // server's message.
                if (response.status == "OK" && response.data?.products != null)
                {
                    products = await JoinStoreProducts(response.data.products);
                }
                else
                {
                    await PopupControl.WarningAlert("DMVポイント購入", "商品一覧を取得できませんでした。" + response.message);
                }
            }
            mListView.ItemsSource = products;
            mLabelNoItems.IsVisible = products.Count == 0;
            mGridRunning.IsVisible = false;
        }

        /// <summary>
        /// Products the store does not sell are left out.
        /// </summary>
        private async Task<List<ProductData>> JoinStoreProducts(IEnumerable<ProductData> products)
        {
            // Disabled products are never asked of the store.
            var enabled = products.Where(p => p.is_enabled).ToList();
            var billing = CrossInAppBilling.Current;
            try
            {
                if (!await billing.ConnectAsync())
                {
                    await PopupControl.WarningAlert("DMVポイント購入", "ストアに接続できませんでした。");
                    return new List<ProductData>();
                }
                // A single store query is made for all enabled codes.
                var storeProducts = await billing.GetProductInfoAsync(ItemType.InAppPurchase, enabled.Select(p => p.code).ToArray());
                foreach (var product in enabled)
                {
                    // Example: the server offers codes A, B and C, and the store returns A and C;
                    // B gets a null Product, so the filter below drops it.
                    product.Product = storeProducts.FirstOrDefault(sp => sp.ProductId == product.code);
                }
                return enabled.Where(p => p.Product != null).ToList();
            }
            catch (Exception ex)
            {
                ALog.Error(ex.Message);
                await PopupControl.WarningAlert("DMVポイント購入", "ストアの商品情報を取得できませんでした。");
                return new List<ProductData>();
            }
            finally
            {
                // Runs on every path, including a failed connect, an exception and each return, so
                // the billing connection is always closed.
                await billing.DisconnectAsync();
            }
        }

        private async void OnClickBuy(object sender, EventArgs e)
        {
            // The button's BindingContext is its row's product; if it is missing or not a
            // ProductData, nothing happens.
            var product = (sender as Button).BindingContext as ProductData;
            if (product == null)
            {
                return;
            }
            mGridRunning.IsVisible = true;
            var billing = CrossInAppBilling.Current;
            try
            {
                if (!await billing.ConnectAsync())
                {
                    await PopupControl.WarningAlert("DMVポイント購入", "ストアに接続できませんでした。");
                    return;
                }
                // A cancelled or refused purchase comes back as null or as a state other than
                // Purchased, and is handled next.
                var purchase = await billing.PurchaseAsync(product.code, ItemType.InAppPurchase);
                // Not purchased (cancelled or refused by the store): nothing goes to the server.
                if (purchase == null || purchase.State != PurchaseState.Purchased)
                {
                    await PopupControl.WarningAlert("DMVポイント購入", product.name + "は購入されませんでした。");
                    return;
                }
                // The server receives the product code and price, the store's token and signature,
                // and the platform name.
                var response = await AApi.Self.Verify(product.code, product.price, purchase.PurchaseToken, purchase.Signature, Device.RuntimePlatform);
                if (response.status == "OK")
                {
                    // The answer is the user with the new points (shown by the menu).
                    App.Self.SetUserUuid(response.data);
                    await PopupControl.InfoAlert("購入完了", product.name + "の購入が完了しました。");
                    // The page is closed only after a verified purchase; on failure it stays open
                    // so that the user can retry or close it.
                    await Navigation.PopModalAsync();
                }
                else
                {
                    await PopupControl.ErrorAlert("購入失敗", product.name + "の購入確認に失敗しました。お手数ですがお問い合わせください。" + response.message);
                }
            }
            catch (Exception ex)
            {
                ALog.Error(ex.Message);
                await PopupControl.ErrorAlert("購入失敗", product.name + "の購入に失敗しました。" + ex.Message);
            }
            finally
            {
                await billing.DisconnectAsync();
                // The overlay is hidden here so that it clears on every path, including the early
                // returns above.
                mGridRunning.IsVisible = false;
            }
        }

        private async void OnClickClose(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Back closes this modal page instead of the page beneath it (AContentPage's back).
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The pop is posted to run later, and returning true marks the back press as handled.
            Device.BeginInvokeOnMainThread(async () => await Navigation.PopModalAsync());
            return true;
        }
    }
}
