/*
 * Defines a XAML-compiled view with a bindable IsDownload flag that defaults to true and binds one
 * way, so markup or a source object can set it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace PelriMex.page {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PackageContentView : ContentView {
		public static readonly BindableProperty IsDownloadProperty =
			BindableProperty.Create(
				nameof(IsDownload),
				typeof(bool), 
				typeof(PackageContentView),
				true,
				BindingMode.OneWay);

		/// <summary>
		/// The getter and setter use the bindable property store, so bindings and styles apply to
		/// it.
		/// </summary>
		public bool IsDownload {
			get { return (bool)GetValue(IsDownloadProperty); }
			set { SetValue(IsDownloadProperty, value); }
		}

		public PackageContentView() {
			InitializeComponent();
		}
    }
}
