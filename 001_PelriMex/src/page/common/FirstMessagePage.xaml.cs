/*
 * Modal page that shows a title and a message bound to its own properties, with an OK button and a
 * switch. On OK, if the switch is on, false is stored under EnvKey through AEnv, and then the page
 * is popped. The caller sets Title, Message and EnvKey, each of which defaults to an empty string,
 * and must push the page modally, since it closes with PopModalAsync.
 */
using System;
using System.Runtime.CompilerServices;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PelriMex.data;
using PelriMex.native;
using PelriMex.util;

namespace PelriMex.page.common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstMessagePage : ContentPage
    {
        /// <summary>
        /// タイトルバインダブルプロパティ
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            "Title",
            typeof(string),
            typeof(FirstMessagePage),
            "",
            BindingMode.TwoWay);

        /// <summary>
        /// メッセージバインダブルプロパティ
        /// </summary>
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(
            "Message",
            typeof(string),
            typeof(FirstMessagePage),
            "",
            BindingMode.TwoWay);

        /// <summary>
        /// 環境変数キーバインダブルプロパティ
        /// </summary>
        public static readonly BindableProperty EnvKeyProperty = BindableProperty.Create(
            "EnvKey",
            typeof(string),
            typeof(FirstMessagePage),
            "",
            BindingMode.TwoWay);

        /// <summary>
        /// タイトル
        /// </summary>
        public string Title {
            get {
                return (string)GetValue(FirstMessagePage.TitleProperty);
            }
            set {
                SetValue(FirstMessagePage.TitleProperty,value);
            }
        }

        /// <summary>
        /// 説明メッセージ
        /// </summary>
        public string Message{
            get {
                return (string)GetValue(FirstMessagePage.MessageProperty);
            }
            set {
                SetValue(FirstMessagePage.MessageProperty,value);
            }
        } 

        /// <summary>
        /// 環境変数キー
        /// </summary>
        public string EnvKey {
            get {
                return (string)GetValue(FirstMessagePage.EnvKeyProperty);
            }
            set {
                SetValue(FirstMessagePage.EnvKeyProperty,value);
            }
        }

        /// <summary>
        /// InitializeComponent must run first, so that the XAML controls such as mSwitchDisplay
        /// exist.
        /// </summary>
        public FirstMessagePage()
        {
            InitializeComponent();

            // Binding to itself lets the XAML read Title, Message and EnvKey. Their TwoWay mode
            // lets the XAML write them back.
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

        /// <summary>
        /// The setting is written before the await, so it is stored before the modal closes.
        /// </summary>
        private async void OnClickedOk(object sender, EventArgs e)
        {
            // If the switch is off, the stored value is left unchanged.
            if(mSwitchDisplay.IsToggled)
            {
                AEnv.Self.setBoolean(EnvKey,false);
            }

            await Navigation.PopModalAsync();
        }

    } // class
} // namespace
