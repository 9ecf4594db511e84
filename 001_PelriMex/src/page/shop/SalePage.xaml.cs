/*
 * Shows a sale package and, on buy, sends users short of points to the points store after
 * confirmation, otherwise to the package purchase page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PelriMex.util;
using PelriMex.data;

namespace PelriMex.page.shop
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SalePage : AContentPage
	{
		protected PackageData mPackage;

		public SalePage(PackageData package = null)
		{
			InitializeComponent();
			// Binding waits until OnAppearing, so a null package leaves the binding context
			// unchanged.
			this.mPackage = package;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if(this.mPackage != null) {
				this.BindingContext = this.mPackage;
				// The no-item label shows only for an empty contents list.
				this.mLabelNoItem.IsVisible = this.mPackage.contents.Count == 0;
			}
		}

		private async void OnClickBuy(object sender, EventArgs e) {

			// Equal points count as enough.
			if(App.Self.UserData.points < mPackage.points) {

				if (await PopupControl.OkCancelAlert(
					"DMVポイント不足",
					"DMVポイントが不足しています。DMVポイントを購入しますか？",
					"OK",
					"キャンセル"
				)) {
					
					// Cancelling leaves the user on this page.
					await App.Self.CurrentMainPage.Navigation.PushModalAsync(new ProductsPage());
				}

			}else {
				await App.Self.CurrentMainPage.Navigation.PushModalAsync(new SaleBuyPage(mPackage));
			}
		}
	}
}
