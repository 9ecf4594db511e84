// Stand-in for Forms.Init on Android: platform services on the device's main looper, the head's Dependency/
// ExportRenderer registrations, and Application.Properties kept in the app's data folder (PropertyStore.forms).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static Phone sBooted;
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            var phone = Phone.Current ?? throw new InvalidOperationException("Forms.Init runs on a phone.");
            if (sBooted != phone)
            {
                // A new process (the phone's first Init); the earlier boot's Forms state went at its shutdown.
                sBooted = phone;
                Device.PlatformServices = new AndroidPlatformServices(Looper.MainLooper);
                Device.Info = new AndroidDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Ticker.SetDefault(null);
                DependencyService.RegisterSingleton<IDeserializer>(new PropertyStore(Path.Combine(phone.DataDir, "files", "PropertyStore.forms")));
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute) });
                Dialogs.Subscribe();
                phone.ShuttingDown += () =>
                {
                    var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance;
                    while (popups.PopupStack.Count > 0) popups.PopAsync(false);
                    Dialogs.Clear();
                    Application.ClearCurrent();
                    Reset();
                };
            }
            IsInitialized = true;
        }

        /// <summary>Drops message subscriptions and the dependency instances made so far.</summary>
        static void Reset()
        {
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic)?.Invoke(null, null);
            var impls = typeof(DependencyService).GetField("DependencyImplementations", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
            impls?.GetType().GetMethod("Clear")?.Invoke(impls, null);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient sHttp = new HttpClient();
        readonly Looper mMain;
        public AndroidPlatformServices(Looper main) { mMain = main; }

        public bool IsInvokeRequired => !mMain.IsCurrentThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// This stub always reports Light, whereas Xamarin.Forms on Android reads the night-mode
        /// flag of the current UI mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => mMain.Post(action);
        public Ticker CreateTicker() => new LooperTicker(mMain);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => sHttp.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new Storage(Path.Combine(Phone.Current.DataDir, "files", ".isolated"));
        /// <summary>
        /// This stub always gives a zero size; Xamarin.Forms on Android measures the view's native
        /// renderer against the given constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        public void QuitApplication() => (Xamarin.Essentials.Platform.CurrentActivity)?.Finish();

        public void OpenUriAction(Uri uri)
        {
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri));
            intent.SetFlags(ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            long ms = (long)interval.TotalMilliseconds;
            void Tick() { if (callback()) mMain.Post(Tick, ms); }
            mMain.Post(Tick, ms);
        }

        /// <summary>Android's text sizes (sp) for Forms' named sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
            NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, _ => 14,
        };

        sealed class Storage : IIsolatedStorageFile
        {
            readonly string mRoot;
            public Storage(string root) { mRoot = root; Directory.CreateDirectory(root); }
            string P(string path) => Path.Combine(mRoot, path.TrimStart('/'));
            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(P(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }

    /// <summary>Animation frames at 60 Hz, delivered on the main looper (as Choreographer does).</summary>
    sealed class LooperTicker : Ticker
    {
        readonly Looper mMain;
        Timer mTimer;
        int mPending;
        public LooperTicker(Looper main) { mMain = main; }
        protected override void EnableTimer() => mTimer = new Timer(_ =>
        {
            if (Interlocked.Exchange(ref mPending, 1) == 0) mMain.Post(() => { mPending = 0; SendSignals(); });
        }, null, 0, 16);
        protected override void DisableTimer() { mTimer?.Dispose(); mTimer = null; }
    }

    sealed class AndroidDeviceInfo : Internals.DeviceInfo
    {
        /// <summary>
        /// These sizes and the scale factor are fixed in this stub; Xamarin.Forms on Android reads
        /// them from the device's display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(360, 780);
        public override double ScalingFactor => 3;
    }

    /// <summary>Application.Properties as a DataContract dictionary file: strings, bools, ints, longs keep their types.</summary>
    sealed class PropertyStore : IDeserializer
    {
        readonly string mPath;
        public PropertyStore(string path) { mPath = path; }
        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (File.Exists(mPath))
                try
                {
                    using var stream = File.OpenRead(mPath);
                    return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)Serializer.ReadObject(stream));
                }
                catch (Exception e) { Phone.Print("W/Forms: could not read " + mPath + ": " + e.Message); }
            return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            string tmp = mPath + ".tmp";
            using (var stream = File.Create(tmp)) Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            File.Move(tmp, mPath, true);
            return Task.CompletedTask;
        }
    }

    /// <summary>Android's Device.Styles (TitleStyle, ListItemTextStyle, ...) for labels.</summary>
    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var d = new ResourceDictionary();
            void Add(string key, double size) => d[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            Add(Device.Styles.TitleStyleKey, 24); Add(Device.Styles.SubtitleStyleKey, 16); Add(Device.Styles.BodyStyleKey, 16);
            Add(Device.Styles.CaptionStyleKey, 12); Add(Device.Styles.ListItemTextStyleKey, 16); Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return d;
        }
    }
}
