/*
 * Runs the app's startup, sign-in, deep-link handling and root navigation. The constructor
 * compares the stored base URL with the current one, applies the theme and shows a splash page.
 * OnStart and OnResume subscribe to push-token and link messages, and OnSleep unsubscribes from
 * them. Auth calls the server on a worker thread, stores the returned user through SetUserUuid,
 * and then replaces the root page with the move, main, terms or error page. Links either reset the
 * base URL or are held in mUrl until a user is signed in, so that RegisterQrcode can submit them.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using PelriMex.data;
using PelriMex.util;
using PelriMex.page;

namespace PelriMex
{
    public partial class App : Application
    {
        /// <summary>
        /// These are preference keys for AEnv. In this file only the UUID and base URL keys are
        /// read or written.
        /// </summary>
        public const string ENV_KEY_UUID = "env_key_uuid";
        public const string ENV_KEY_BASE_URL = "env_key_base_url";
        public const string ENV_KEY_REPEAT = "env_repeat";
        public const string ENV_NICKNAME = "env_nickname";
        public const string ENV_KEY_TERMS = "env_terms";
        public const string ENV_KEY_PACKAGE_PLAY = "env_package_play";

        /// <summary>
        /// OnStart loads the settings file through AUtil.LoadXml. The two message names are used
        /// for MessagingCenter subscriptions whose sender type is Application.
        /// </summary>
        public const string FILENAME_SETTINGS = "settings.xml";
        public const string MSG_FCM_TOKEN = "MSG_FCM_TOKEN";
        public const string MSG_LINK = "MSG_LINK";

        /// <summary>
        /// The PELRIMEX_BASE_URL environment variable overrides this value, and the fixed default
        /// applies when that variable is unset.
        /// </summary>
        protected static readonly string BASE_URL = Environment.GetEnvironmentVariable("PELRIMEX_BASE_URL") ?? "https://app.dmvtokyo.example/";
        protected string mTermsUrl = "terms-elnenor.html";

        /// <summary>
        /// mUserData stays null until SetUserUuid accepts a user, and IsOffline depends on that.
        /// </summary>
        protected UserData mUserData;
        protected string mFcmToken;
        /// <summary>
        /// mUrl holds a received link that could not yet be registered. It is cleared once
        /// RegisterQrcode takes it.
        /// </summary>
        protected string mUrl;

        protected Settings mSettings;
        protected DataMngr mDataMngr;
        /// <summary>
        /// mIsRegistMessaging keeps OnStart and OnResume from subscribing twice. mIsOldHosts is set
        /// only by the constructor.
        /// </summary>
        protected bool mIsRegistMessaging, mIsOldHosts;
        
        public App()
        {
            InitializeComponent();
            // When a non-empty stored URL differs from BASE_URL, the host is flagged as old. On a
            // first launch the stored value is "", so no flag is set. Because the stored URL is
            // overwritten with BASE_URL right after, a URL saved by a reset link flags the next
            // launch.
            string url = AEnv.Self.getString(ENV_KEY_BASE_URL, "");
            if (!string.IsNullOrEmpty(url) && url != BASE_URL)
            {
                mIsOldHosts = true;
            }
            AEnv.Self.setString(ENV_KEY_BASE_URL, BASE_URL);
            // The theme resources are recomputed whenever the system theme changes.
            Current.RequestedThemeChanged += (s, a) => ApplyTheme();
            Self.ApplyTheme();
            IsReload = true;
            MainPage = new NavigationPage(new SplashPage());
        }

        protected override void OnStart()
        {
            base.OnStart();

            // The lifecycle event is broadcast to LibVLCSharp.Forms subscribers under the same
            // name as the callback.
            var message = new LibVLCSharp.Forms.Shared.LifecycleMessage();

            MessagingCenter.Send<LibVLCSharp.Forms.Shared.LifecycleMessage>(message, "OnStart");

            mSettings = AUtil.LoadXml<Settings>(FILENAME_SETTINGS);
            // When LoadXml yields null, default settings are used so mSettings is never null
            // afterwards.
            if (mSettings == null) mSettings = new Settings();
            
            // OnSleep resets this flag, so after a resume the subscriptions are made again.
            if (!mIsRegistMessaging)
            {
                mIsRegistMessaging = true;
                MessagingCenter.Subscribe<Application, string>(this, MSG_FCM_TOKEN, OnRecvFcmToken);
                MessagingCenter.Subscribe<Application, string>(this, MSG_LINK, OnRecvLink);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            var message = new LibVLCSharp.Forms.Shared.LifecycleMessage();

            MessagingCenter.Send<LibVLCSharp.Forms.Shared.LifecycleMessage>(message, "OnResume");

            if (!mIsRegistMessaging)
            {
                mIsRegistMessaging = true;
                MessagingCenter.Subscribe<Application, string>(this, MSG_FCM_TOKEN, OnRecvFcmToken);
                MessagingCenter.Subscribe<Application, string>(this, MSG_LINK, OnRecvLink);
            }
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            var message = new LibVLCSharp.Forms.Shared.LifecycleMessage();

            MessagingCenter.Send<LibVLCSharp.Forms.Shared.LifecycleMessage>(message, "OnSleep");

            // While the app sleeps, token and link messages are no longer handled.
            if (mIsRegistMessaging)
            {
                mIsRegistMessaging = false;
                MessagingCenter.Unsubscribe<Application, string>(this, MSG_FCM_TOKEN);
                MessagingCenter.Unsubscribe<Application, string>(this, MSG_LINK);
            }
        }

        public void ApplyTheme()
        {
            try
            {
                // Each resource takes its dark or light value from the OS theme, and UserAppTheme
                // is pinned to match. Any exception is logged as a warning and not rethrown.
                Current.Resources["PageBackgroundColor"] = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("#2b2b2b") : Color.FromHex("#e5e5e5");
                Current.Resources["PrimaryTextColor"] = AppInfo.RequestedTheme == AppTheme.Dark ? Color.White : Color.DarkGray;
                Current.Resources["SecondaryTextColor"] = AppInfo.RequestedTheme == AppTheme.Dark ? Color.LightGray : Color.DarkGray;
                Current.Resources["ItemBackgroundColor"] = AppInfo.RequestedTheme == AppTheme.Dark ? Color.Black : Color.White;
                Current.UserAppTheme = AppInfo.RequestedTheme == AppTheme.Dark ? OSAppTheme.Dark : OSAppTheme.Light;
            }
            catch (Exception e)
            {
                ALog.Warning(e.Message);
            }
        }
        
        /// <summary>
        /// The token is always cached. It is sent now only if a user is signed in; otherwise
        /// SetUserUuid sends it after sign-in.
        /// </summary>
        protected async void OnRecvFcmToken(Application sender, string arg)
        {
            mFcmToken = arg;
            if (mUserData != null)
            {
                var result = await AApi.Self.FcmToken(arg);
                if (result.status != "OK")
                {
                    await PopupControl.WarningAlert("FCM Token error", "FCM Token登録失敗しました。");
                }
            }
        }

        public async void OnRecvLink(Application sender, string arg)
        {
            var uri = new System.Uri(arg);
            // valdevel://reset?https://blah/blah
            // elnenor://reset?https://blah/blah
            if (uri.Scheme == "valdevel" || uri.Scheme == "elnenor")
            {
                if (uri.Host == "reset")
                {
                    var url = uri.Query.TrimStart('?');
                    // Only BASE_URL, the staging host, a 192.168.1 address or the dev prefix are
                    // accepted. Any other reset target is ignored without a message.
                    if (url != BASE_URL && url != "https://stg.dmvtokyo.example/" && !IsLocalNetworkUrl(url) && url.IndexOf("http://dev1.anon.local/") != 0)
                    {
                        return;
                    }
                    var r = await PopupControl.OkCancelAlert("リセット", "アプリを+「"+url+" 」にリセットしますか？", "OK", "キャンセル");
                    if (!r)
                    {
                        return;
                    }

                    // The new base URL is stored and the user is sent to the terms page in
                    // registration mode.
                    AEnv.Self.setString(ENV_KEY_BASE_URL, url);
                    Self.ToPageTop(Self.MainPage, new TermsPage(true));
                    return;
                }
            }
            // Any other link is treated as QR content. If no user is signed in yet, RegisterQrcode
            // returns false and the link waits in mUrl for Auth or SetUserUuid.
            mUrl = arg;
            if (await RegisterQrcode(mUrl))
            {
                mUrl = null;
            }
        }

        private static bool IsLocalNetworkUrl(string url)
        {
            if (url.IndexOf("http://192.168.1") != 0) return false;
            return System.Uri.TryCreate(url, UriKind.Absolute, out var u)
                && u.HostNameType == UriHostNameType.IPv4
                && u.Host.StartsWith("192.168.1", StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true only when a user is signed in, the link parses and the server answers OK.
        /// When signed out, it returns false and leaves mUrl untouched.
        /// </summary>
        public async Task<bool> RegisterQrcode(string url)
        {
            if (mUserData != null)
            {
                // A link waiting for sign-in is taken once: Auth and SetUserUuid both offer it.
                if (url == mUrl) mUrl = null;
                // A null parse result means the link is not a recognised QR URL.
                string result = QrcodeReaderPage.ParseQrcode(url);
                if (result == null)
                {
                    await PopupControl.WarningAlert("QR読込", "不明なURLを読み込みました。再度お試しください。");
                    return false;
                }
                else
                {
                    var res = await AApi.Self.Register(result);
                    if (res.status == "OK")
                    {
                        await PopupControl.InfoAlert("登録成功", "QRコード登録に成功しました。");
                        // The app navigates home only when the root is a MainPage.
                        if (Self.CurrentMainPage != null) await Self.CurrentMainPage.NavigateToHome();
                        return true;
                    }
                }
            }
            return false;
        }

        public Task Auth(Page page, bool is_register)
        {
            // The body runs on the thread pool, so every page change below is marshalled to the
            // main thread. The stored UUID is used when there is one; otherwise the device ID is
            // used. Registration sends 1 with no notification setting, and login sends 0 with the
            // current setting.
            return Task.Run(async () =>
            {
                string uuid = AEnv.Self.getString(ENV_KEY_UUID, "");
                bool? notification = null;
                if (uuid.Length == 0)
                {
                    uuid = DependencyService.Get<PelriMex.native.IAssemblyInfo>().GetId();
                }
                if (!is_register)
                {
                    notification = await DependencyService.Get<PelriMex.native.IAssemblyInfo>().GetNotificationSetting();

                }
                var res = await AApi.Self.Auth(uuid, (is_register) ? 1 : 0, notification);
                if (res.status == "OK")
                {
                    // SetUserUuid is not awaited, so its own attempt at the pending link runs
                    // alongside the one below.
                    Self.SetUserUuid(res.data);
                    if (mUrl != null)
                    {
                        if (await RegisterQrcode(mUrl))
                        {
                            mUrl = null;
                        }
                    }
                    // A nonzero is_moving shows the move page, and the UUID is not saved in that
                    // branch.
                    if (res.data.is_moving != 0)
                    {
                        _ = MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            MainPage = new NavigationPage(new MovePage());
                        });
                    }
                    else
                    {
                        // A UUID is persisted only after a successful registration. A login keeps
                        // the UUID that was already stored.
                        if (is_register)
                        {
                            // 認証成功したので、Uuidを保存する
                            AEnv.Self.setString(ENV_KEY_UUID, uuid);
                        }
                        Self.ToMain(page);
                    }
                }
                else if (res.status == "WARNING")
                {
                    // On WARNING, a registration ends on the error page. A login continues offline
                    // to the main page.
                    if (is_register)
                    {
                        var _ = AEnv.Self.getString(ENV_KEY_BASE_URL, "") + " " + res.message;
                        Self.ToErrorPage("新規登録エラー。ネットワーク環境をご確認の上、アプリを再起動して再度お試しください。", "新規登録エラー");
                    }
                    else
                    {
                        await PopupControl.InfoAlert("オフライン", "認証に失敗しました。オフラインで動作します（いくつかの機能は制限されます。）。再認証する場合は、右上のアイコンをタップしてください。");
                        Self.ToMain(page);
                    }
                }
                else if (mIsOldHosts == true)
                {
                    await PopupControl.WarningAlert("アプリバージョンアップ", "アプリケーションが更新されました。これまでのデータは使用できません。QRコードを再度読み込みしてください。");
                    _ = MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        Self.ToPageTop(page, new TermsPage(true));
                    });

                }
                else
                {
                    // NGが帰ってくる場合
                    // ①別端末にお引越し
                    // ②存在しないユーザ
                    // ③通信エラー
                    // を考慮
                    string title = "ネットワークエラー";
                    string msg = "ログインエラーが発生しました。新規登録を行いますか？（新規登録を行うと以前のデータは全て削除され復旧できなくなりますのでご注意ください。）";
                    // An is_moving value of 2 replaces the generic network-error wording with the
                    // moved-device wording.
                    if (res.data.is_moving == 2)
                    {
                        title = "お引越し完了";
                        msg = "別端末へのお引越しが完了しています。本端末でDMVを再度ご利用いただく場合は新規登録してください。";
                    }
                    // Confirming clears the stored UUID, so the next Auth falls back to the device
                    // ID. Cancelling shows the error page.
                    if (await PopupControl.OkCancelAlert(title, msg, "新規登録", "キャンセル"))
                    {
                        // 直前に保持していたUUIDを取り消す
                        AEnv.Self.setString(ENV_KEY_UUID, "");
                        _ = MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            Self.ToPageTop(page, new TermsPage(true));
                        });
                    }
                    else
                    {
                        Self.ToErrorPage("認証エラー。ネットワーク環境をご確認の上、アプリを再起動して再度お試しください。", "認証エラー");
                    }
                }
            });
        }

        public async void SetUserUuid(UserData userData)
        {
            // A user without a UUID is logged and ignored, which leaves the app offline.
            if (userData.user_uuid == null)
            {
                ALog.Error("user_uuid is null!");
                return;
            }
            // UserDataクラスをセットする
            mUserData = userData;
            if (mUserData.psetting == null)
            {
                mUserData.psetting = new PsettingData();
            }
            // 関連するプロパティのイベント発生
            OnPropertyChanged("IsOffline");
            OnPropertyChanged("UserData");

            if (mFcmToken == null) { 
                // If no token has arrived by message, it is fetched from the native side.
                mFcmToken = await DependencyService.Get<PelriMex.native.IAssemblyInfo>().GetFcmToken();
                ALog.Debug("FCM Token: " + mFcmToken);
            }

            if (mFcmToken != null)
            {
                var res = await AApi.Self.FcmToken(mFcmToken);
                if (res.status != "OK")
                {
                    ALog.Error("FCM Token error.");
                }
                else
                {
                    ALog.Info("fmc token send success! ");
                }
                // The pending link is retried here only when a token exists.
                if (mUrl != null)
                {
                    if (await RegisterQrcode(mUrl))
                    {
                        mUrl = null;
                    }
                }
            }
        }

        public void ToPageTop(Page fromPage, Page toPage)
        {
            // PageのTopを変更したい
            _ = MainThread.InvokeOnMainThreadAsync(() =>
            {
                MainPage = new NavigationPage(toPage);
            });
        }

        public void ToErrorPage(string message, string title)
        {
            // PageのTopを変更したい
            _ = MainThread.InvokeOnMainThreadAsync(() =>
            {
                MainPage = new NavigationPage(new ErrorPage(message, title));
            });
        }

        public void ToMain(Page fromPage)
        {
            // PageのTopを変更したい
            _ = MainThread.InvokeOnMainThreadAsync(() =>
            {
                // The main page's home loads packages at once, so their manager comes first.
                mDataMngr = new DataMngr();
                MainPage = new MainPage();
            });
        }

        
        /// <summary>
        /// Pops the detail stack when it holds more than its root page; otherwise it goes home. It
        /// does nothing when the root is not a MainPage.
        /// </summary>
        public async void BackPage()
        {
            var page = CurrentMainPage;
            if (page != null)
            {
                var stackCount = page.Detail.Navigation.NavigationStack.Count;
                if (stackCount > 1)
                {
                    await page.Detail.Navigation.PopAsync();
                }
                else
                {
                    await page.NavigateToHome();
                }
            }
        }


        /// <summary>
        /// This is null whenever Current is not an App.
        /// </summary>
        public static App Self => Current as App;

        public string TermsUrl { get => mTermsUrl; set => mTermsUrl = value; }
        public string UserUuid => mUserData?.user_uuid;
        public UserData UserData => mUserData;
        public string FcmToken => mFcmToken;
        public Settings Settings => mSettings;
        public DataMngr DataMngr => mDataMngr;

        public double ScreenWidth { get; set; }
        public double ScreenHeight { get; set; }

        /// <summary>
        /// Remains true until SetUserUuid stores a user with a UUID.
        /// </summary>
        public bool IsOffline => UserUuid == null;
        public bool IsReload { get; set; }
        public string PackageUuid { get; set; }
        public MainPage CurrentMainPage => MainPage as MainPage;

        /// <summary>
        /// Returns the top page of the detail navigation. It is null when the root is not a
        /// MainPage or its detail is not a NavigationPage.
        /// </summary>
        public Page CurrentPage
        {
            get
            {
                MainPage main = MainPage as MainPage;
                if (main != null && main.Detail != null)
                {
                    NavigationPage nav = main.Detail as NavigationPage;
                    if (nav != null)
                    {
                        return nav.CurrentPage;
                    }
                }
                return null;
            }
        }
    }
}
