// Stand-in for Android's system services: the activity manager (task stack and lifecycle), the service
// manager (start/bind/stop), intent resolution from the head's [Activity]/[Service]/[IntentFilter], and FCM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Life = Android.App.Activity.Life;

namespace Android.Host
{
    internal sealed class DeviceSystem
    {
        sealed class ServiceRec
        {
            public Service Svc;
            public bool Started, Bound;
            public int StartId;
            public IBinder Binder;
            public Intent BindIntent;
            public readonly List<IServiceConnection> Conns = new List<IServiceConnection>();
        }

        readonly Phone mPhone;
        readonly List<Type> mActivities, mServices;
        readonly List<Activity> mStack = new List<Activity>();
        readonly Dictionary<Type, ServiceRec> mRunning = new Dictionary<Type, ServiceRec>();
        public readonly Looper Main;
        public readonly string DataDir, PackageName;
        public readonly int TargetSdk;
        public readonly PackageManager Packages;
        public readonly Resources Resources = new Resources();
        public readonly AssetManager Assets;
        public readonly Context AppContext = new Android.App.Application();
        public readonly NotificationManager Notifications;
        public readonly Dictionary<string, PendingIntent> PendingIntents = new Dictionary<string, PendingIntent>();
        public readonly ConditionalWeakTable<Activity, IScreen> Screens = new ConditionalWeakTable<Activity, IScreen>();
        public bool Foreground { get; private set; } = true;
        public Activity Top => mStack.Count > 0 ? mStack[mStack.Count - 1] : null;

        public DeviceSystem(Phone phone)
        {
            mPhone = phone;
            DataDir = phone.DataDir;
            var types = phone.App.GetTypes();
            mActivities = types.Where(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>() != null).ToList();
            mServices = types.Where(t => typeof(Service).IsAssignableFrom(t) && t.GetCustomAttribute<ServiceAttribute>() != null).ToList();
            // A new process: statics of the head that hold activities or services start empty again.
            foreach (var f in types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                if (!f.IsInitOnly && !f.IsLiteral && !f.DeclaringType.ContainsGenericParameters && typeof(Context).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);

            string dir = Path.GetDirectoryName(phone.App.Location);
            var info = new PackageInfo { PackageName = "com." + phone.App.GetName().Name.ToLowerInvariant(), VersionName = "1.0", LongVersionCode = 1 };
            string manifest = Path.Combine(dir, "Properties", "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                var root = XDocument.Load(manifest).Root;
                XNamespace a = "http://schemas.android.com/apk/res/android";
                info.PackageName = (string)root.Attribute("package") ?? info.PackageName;
                info.VersionName = (string)root.Attribute(a + "versionName") ?? info.VersionName;
                if (long.TryParse((string)root.Attribute(a + "versionCode"), out long code)) info.LongVersionCode = code;
                int.TryParse((string)root.Element("uses-sdk")?.Attribute(a + "targetSdkVersion"), out TargetSdk);
            }
            PackageName = info.PackageName;
            Packages = new PackageManager(info);
            Assets = new AssetManager(Path.Combine(dir, "Assets"));
            string system = Path.Combine(DataDir, "system");
            Directory.CreateDirectory(system);
            Notifications = new NotificationManager(system);
            Main = new Looper("main") { Crash = e => Phone.Print("FATAL EXCEPTION: main\n" + e), Idle = Refresh };
            Looper.MainLooper = Main;
        }

        public void Start(string link)
        {
            Main.Post(() => { if (link == null) Launch(LauncherIntent()); else Link(link); });
            Main.Post(Tick);
        }

        void Tick() => Main.Post(Tick, 200);

        public IScreen ScreenOf(Activity a) => a != null && Screens.TryGetValue(a, out var s) ? s : null;

        string mRenderError;

        /// <summary>Draws the screen of the activity in front (printed when it changed).</summary>
        public void Refresh()
        {
            var top = Top;
            string text;
            if (!Foreground || top == null) text = "== home screen ==";
            else
            {
                var screen = ScreenOf(top);
                try { text = screen != null ? screen.Render() : "== " + top.GetType().Name + " =="; }
                catch (Exception e)
                {
                    if (e.Message != mRenderError) Phone.Print("E/screen: " + (mRenderError = e.Message) + "\n" + e);
                    return;
                }
            }
            mRenderError = null;
            mPhone.ShowScreen(text);
        }

        Intent LauncherIntent()
        {
            var type = mActivities.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher)
                ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] in " + mPhone.App.GetName().Name);
            return new Intent(Intent.ActionMain) { Component = type, Flags = ActivityFlags.NewTask };
        }

        // ---- activities ----------------------------------------------------------------------------

        public void StartActivity(Context from, Intent intent) => Main.Post(() => Launch(intent));

        static bool NoHistory(Activity a) => a.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;

        void Launch(Intent intent)
        {
            var type = intent.Component ?? Resolve(intent);
            // Any intent that no activity of the app takes counts as handled by some other app; on
            // Android startActivity throws ActivityNotFoundException when nothing on the device
            // can handle it.
            if (type == null)
            {
                string data = intent.Data?.ToString();
                Phone.Print(data != null && (data.StartsWith("http://") || data.StartsWith("https://")) && intent.Action == Intent.ActionView
                    ? "browser: " + data : "another app opens " + intent);
                return;
            }
            intent.Component = type;
            // Only the intent flags shape the stack here: the activity's launch mode is not
            // consulted, NewTask opens no separate task, and SingleTop without ClearTop still
            // creates a new instance even when that class is on top, where Android would reuse it
            // through onNewIntent.
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                int i = mStack.FindLastIndex(a => a.GetType() == type);
                if (i >= 0)
                {
                    if ((intent.Flags & ActivityFlags.SingleTop) != 0)
                    {
                        foreach (var above in mStack.Skip(i + 1).Reverse().ToList()) Destroy(above);
                        Foreground = true;
                        Bring(mStack[i], intent);
                        return;
                    }
                    foreach (var gone in mStack.Skip(i).Reverse().ToList()) Destroy(gone);
                }
            }
            var prev = Top;
            if (prev != null && prev.State == Life.Resumed) prev.Drive(Life.Paused);
            var act = (Activity)Activator.CreateInstance(type);
            act.Intent = intent;
            mStack.Add(act);
            Foreground = true;
            act.Drive(Life.Created);
            if (act.IsFinishing) return;
            act.Drive(Life.Started);
            act.Drive(Life.Resumed);
            if (prev != null && mStack.Contains(prev) && prev.State == Life.Paused)
            {
                prev.Drive(Life.Stopped);
                if (NoHistory(prev)) Destroy(prev);
            }
        }

        void Bring(Activity a, Intent intent)
        {
            a.DeliverNewIntent(intent);
            if (a.State == Life.Stopped) a.Drive(Life.Started);
            if (a.State != Life.Resumed) a.Drive(Life.Resumed);
        }

        void Destroy(Activity a)
        {
            a.IsFinishing = true;
            if (a.State == Life.Resumed) a.Drive(Life.Paused);
            if (a.State == Life.Started || a.State == Life.Paused) a.Drive(Life.Stopped);
            mStack.Remove(a);
            if (a.State != Life.Destroyed) a.Drive(Life.Destroyed);
        }

        public void FinishAffinity(Activity a)
        {
            foreach (var below in mStack.Take(mStack.IndexOf(a)).ToList()) Finish(below);
            Finish(a);
        }

        public void Finish(Activity a)
        {
            a.IsFinishing = true;
            Main.Post(() => Close(a));
        }

        void Close(Activity a)
        {
            if (!mStack.Contains(a)) return;
            bool wasTop = a == Top;
            if (a.State == Life.Resumed) a.Drive(Life.Paused);
            mStack.Remove(a);
            if (wasTop && Foreground && Top != null)
            {
                if (Top.State == Life.Stopped) Top.Drive(Life.Started);
                if (Top.State != Life.Resumed) Top.Drive(Life.Resumed);
            }
            if (a.State == Life.Started || a.State == Life.Paused) a.Drive(Life.Stopped);
            a.Drive(Life.Destroyed);
            if (mStack.Count == 0) Phone.Print("(the app has closed its last activity)");
        }

        public void Home()
        {
            if (!Foreground || Top == null) return;
            Foreground = false;
            var top = Top;
            top.Drive(Life.Paused);
            top.Drive(Life.Stopped);
            if (NoHistory(top)) Destroy(top);
        }

        /// <summary>
        /// Switching off: as Android's shutdown does, the activity in front goes to sleep (paused, stopped); then the
        /// app's process ends. Its threads can't be ended here, so its services are destroyed instead, and nothing they
        /// play or poll runs on into the next boot. Runs on the main loop, which quits right after.
        /// </summary>
        public void PowerOff()
        {
            try { Home(); } catch (Exception e) { Main.Crash(e); }
            foreach (var e in mRunning.ToList())
            {
                mRunning.Remove(e.Key);
                try { e.Value.Svc.OnDestroy(); } catch (Exception x) { Main.Crash(x); }
            }
        }

        public void Open()
        {
            if (Top == null) { Launch(LauncherIntent()); return; }
            if (Foreground) return;
            Foreground = true;
            Top.Drive(Life.Started);
            Top.Drive(Life.Resumed);
        }

        public void Back()
        {
            if (Foreground && Top != null) Top.OnBackPressed();
        }

        /// <summary>The user opens a link (browser, QR app, ...): whatever activity's intent filter takes it.</summary>
        public void Link(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)) { Flags = ActivityFlags.NewTask };
            Launch(intent);
        }

        /// <summary>Whether some activity (the app's, a browser, mail, phone, maps, store) takes an ACTION_VIEW of this URI.</summary>
        public bool CanView(string uri) => Resolve(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri))) != null
            || new[] { "http", "https", "mailto", "tel", "sms", "geo", "market" }.Contains(Android.Net.Uri.Parse(uri).Scheme);

        /// <summary>
        /// Matching checks action, scheme, host and path prefix only; categories are not compared,
        /// while Android lets an implicit startActivity reach only filters that list
        /// CATEGORY_DEFAULT.
        /// </summary>
        Type Resolve(Intent intent)
        {
            var uri = intent.Data != null && System.Uri.TryCreate(intent.Data.ToString(), UriKind.Absolute, out var u) ? u : null;
            foreach (var t in mActivities)
                foreach (var f in t.GetCustomAttributes<IntentFilterAttribute>())
                {
                    if (intent.Action == null || !f.Actions.Contains(intent.Action)) continue;
                    if (f.DataScheme != null && (uri == null || uri.Scheme != f.DataScheme)) continue;
                    if (f.DataHost != null && uri.Host != f.DataHost) continue;
                    if (f.DataPathPrefix != null && !uri.AbsolutePath.StartsWith(f.DataPathPrefix)) continue;
                    if (f.DataScheme == null && uri != null) continue;
                    return t;
                }
            return null;
        }

        // ---- services ------------------------------------------------------------------------------

        ComponentName Name(Type t) => new ComponentName(PackageName, t.FullName);

        ServiceRec Ensure(Type t)
        {
            if (mRunning.TryGetValue(t, out var r)) return r;
            r = new ServiceRec { Svc = (Service)Activator.CreateInstance(t) };
            mRunning[t] = r;
            r.Svc.OnCreate();
            return r;
        }

        void MaybeDestroy(Type t, ServiceRec r)
        {
            if (r.Started || r.Conns.Count > 0 || !mRunning.Remove(t)) return;
            r.Svc.OnDestroy();
            Notifications.StopForeground(r.Svc, true);
        }

        public ComponentName StartService(Intent intent, bool foreground)
        {
            var t = intent.Component ?? throw new ArgumentException("Service Intent must be explicit: " + intent);
            // The foreground argument changes nothing here; Android stops a service started with
            // startForegroundService that does not call startForeground within a few seconds.
            Main.Post(() =>
            {
                var r = Ensure(t);
                r.Started = true;
                r.Svc.OnStartCommand(intent, 0, ++r.StartId);
            });
            return Name(t);
        }

        public bool StopService(Type t)
        {
            bool running;
            lock (mRunning) running = mRunning.ContainsKey(t);
            Main.Post(() => { if (mRunning.TryGetValue(t, out var r)) { r.Started = false; MaybeDestroy(t, r); } });
            return running;
        }

        public bool BindService(Intent intent, IServiceConnection conn, Bind flags)
        {
            var t = intent.Component ?? throw new ArgumentException("Service Intent must be explicit: " + intent);
            Main.Post(() =>
            {
                if (!mRunning.TryGetValue(t, out var r))
                {
                    // Without AutoCreate the connection is dropped when the service is not
                    // running, and the call still returns true; Android keeps such a binding and
                    // connects it once the service is started.
                    if ((flags & Bind.AutoCreate) == 0) return;
                    r = Ensure(t);
                }
                r.Conns.Add(conn);
                // OnBind runs once, with the first bind's intent, and its binder goes to every
                // later client; Android calls onBind once for each intent that differs by
                // filterEquals.
                if (!r.Bound) { r.Bound = true; r.BindIntent = intent; r.Binder = r.Svc.OnBind(intent); }
                if (r.Binder != null) conn.OnServiceConnected(Name(t), r.Binder);
            });
            return true;
        }

        public void UnbindService(IServiceConnection conn) => Main.Post(() =>
        {
            foreach (var e in mRunning.Where(e => e.Value.Conns.Contains(conn)).ToList())
            {
                var r = e.Value;
                r.Conns.Remove(conn);
                // The value OnUnbind returns is ignored, so nothing like Android's onRebind
                // follows a later bind.
                if (r.Conns.Count == 0 && r.Bound) { r.Bound = false; r.Binder = null; r.Svc.OnUnbind(r.BindIntent); }
                MaybeDestroy(e.Key, r);
            }
        });

        // ---- Firebase Cloud Messaging ----------------------------------------------------------------

        string TokenFile => Path.Combine(DataDir, "shared_prefs", "fcm_token");

        /// <summary>The install's FCM token (made on first use); renew makes a new one.</summary>
        public string FcmToken(bool renew)
        {
            lock (this)
            {
                if (!renew && File.Exists(TokenFile)) return File.ReadAllText(TokenFile).Trim();
                var rnd = new Random();
                // The token is made locally at random; on a device FCM's servers issue it.
                string Chars(int n) => new string(Enumerable.Range(0, n).Select(_ => "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_"[rnd.Next(64)]).ToArray());
                string token = Chars(22) + ":APA91b" + Chars(134);
                Directory.CreateDirectory(Path.GetDirectoryName(TokenFile));
                File.WriteAllText(TokenFile, token);
                return token;
            }
        }

        /// <summary>FCM starts the app's messaging service and hands it the event on a worker thread, then stops it.</summary>
        void Deliver(Action<Firebase.Messaging.FirebaseMessagingService> handler)
        {
            var t = mServices.FirstOrDefault(s => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(s));
            if (t == null) { Phone.Print("FCM: the app has no FirebaseMessagingService"); return; }
            Main.Post(() =>
            {
                var r = Ensure(t);
                r.Started = true;
                Task.Run(() =>
                {
                    try { handler((Firebase.Messaging.FirebaseMessagingService)r.Svc); }
                    catch (Exception e) { Phone.Print("FATAL EXCEPTION: Firebase-Messaging-Intent-Handle\n" + e); }
                    Main.Post(() => { r.Started = false; MaybeDestroy(t, r); });
                });
            });
        }

        public void NewToken()
        {
            string token = FcmToken(true);
            Phone.Print("FCM: new token " + token.Substring(0, 12) + "...");
            Deliver(s => s.OnNewToken(token));
        }

        /// <summary>push TITLE|BODY[|key=value,key=value]; no title and no body make a data-only message.</summary>
        public void Push(string text)
        {
            var parts = text.Split('|');
            var data = new Dictionary<string, string>();
            if (parts.Length > 2)
                foreach (var kv in parts[2].Split(',', StringSplitOptions.RemoveEmptyEntries))
                    data[kv.Split('=')[0].Trim()] = kv.Contains('=') ? kv.Substring(kv.IndexOf('=') + 1).Trim() : "";
            var msg = new Firebase.Messaging.RemoteMessage("1:000000000000", parts[0], parts.Length > 1 ? parts[1] : "", data);
            // Every message reaches OnMessageReceived, even while the app is in the background;
            // FCM shows a notification message for a backgrounded app in the system tray without
            // calling the service.
            Deliver(s => s.OnMessageReceived(msg));
        }
    }
}
