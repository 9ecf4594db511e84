/*
 * Modal page for editing the player's nickname: the constructor seeds the bound Nickname from the
 * stored player settings, and the OK handler optionally clears an environment flag, sends a
 * changed nickname to the server, and then closes the modal.
 */
using System;
using System.Text.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelriMex.data;
using PelriMex.util;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NicknamePage : ContentPage
    {
        public string Nickname { get; set; } = "";
        public bool IsFirst { get; set; } = true;

        public NicknamePage()
        {
            this.InitializeComponent();

            // Set before BindingContext is assigned, so bindings read the stored nickname.
            this.Nickname = App.Self.UserData.psetting.nickname;

            BindingContext = this;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void OnClickedOk(object sender, EventArgs e)
        {
            // A toggled switch sets the flag to false; an untoggled switch leaves it as it is.
            if (mSwitchDisplay.IsToggled)
            {
                AEnv.Self.setBoolean("env_nickname", false);
            }

            // Unchanged text skips the API call and goes straight to closing.
            if (App.Self.UserData.psetting.nickname != mEntryNickname.Text)
            {
                // The copy is edited so the stored settings stay untouched if the request fails.
                PsettingData data = AUtil.DeepCopy(App.Self.UserData.psetting);
                data.nickname = mEntryNickname.Text;

		        APlayerSettingResponse response = await AApi.Self.PlayerSetting(data);
		        if (response.status == "OK")
		        {
			        // On success the settings returned by the server replace the stored ones.
			        App.Self.UserData.psetting = response.data;
		        }
		        else
		        {
			        await PelriMex.util.PopupControl.WarningAlert(
				        "ニックネーム設定",
				        "ニックネーム設定に失敗しました。設定画面より再度お試しください。"
			        );
		        }
            }

            // The modal closes after success, after the failure warning, or when nothing changed.
            await Navigation.PopModalAsync();
        }

    }
}
