/*
 * Sends the text from mEntryMoving to AApi.Self.Moving after making sure an id is stored under
 * env_key_uuid, then runs App.Self.Auth on an OK status or toasts the returned message.
 */
using System;
using PelriMex.native;
using PelriMex.util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MovingPage : ContentPage
    {
        public MovingPage()
        {
            InitializeComponent();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        async void OnClickOkMove(object sender, EventArgs e)
        {
            var button = sender as Button;
            // Blocks repeat taps while the awaits run; the button is re-enabled after either
            // outcome.
            button.IsEnabled = false;

            var uuid = AEnv.Self.getString("env_key_uuid", "");
            // An empty value means no id is stored yet, so one is fetched from IAssemblyInfo and
            // saved for reuse.
            if (uuid.Length == 0)
            {
                uuid = DependencyService.Get<IAssemblyInfo>().GetId();
                AEnv.Self.setString("env_key_uuid", uuid);
            }

            var res = await AApi.Self.Moving(mEntryMoving.Text);
            if (res.status == "OK")
            {
                await App.Self.Auth(this, false);
            }
            else
            {
                AUtil.Toast(res.message, false);
            }
            button.IsEnabled = true;
        }
    }
}
