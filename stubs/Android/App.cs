// Stand-in for Android.App: activities and services driven by the device's activity/service manager
// (Android.Host), the component attributes it reads, notifications (printed) and pending intents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Activity : Context
    {
        internal enum Life { New, Created, Started, Resumed, Paused, Stopped, Destroyed }
        internal Life State;
        ScreenOrientation mOrientation = ScreenOrientation.Unspecified;
        readonly ViewGroup mContent;

        public Activity() { Window = new Window(); mContent = new ViewGroup(this); }

        public virtual Intent Intent { get; set; }
        public virtual Window Window { get; }
        public bool IsFinishing { get; internal set; }
        public virtual ScreenOrientation RequestedOrientation
        {
            get => mOrientation;
            set
            {
                if (mOrientation == value) return;
                mOrientation = value;
                if (State != Life.Destroyed) Phone.Print("orientation: " + value);
            }
        }

        /// <summary>
        /// In this stub, only Android.Resource.Id.Content finds a view (the activity's root
        /// ViewGroup) and any other id gives null, unlike Android, which searches the activity's
        /// view hierarchy.
        /// </summary>
        public virtual View FindViewById(int id) => id == Android.Resource.Id.Content ? mContent : null;
        public virtual void Finish() => Sys.Finish(this);
        /// <summary>Finishes this activity and every one below it in the task.</summary>
        public void FinishAffinity() => Sys.FinishAffinity(this);
        public virtual void OnBackPressed() => Finish();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) => OnCreate(savedInstanceState);
        protected virtual void OnRestart() { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>Every permission is granted: the answer comes back through OnRequestPermissionsResult.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // A finished activity shows no permission dialog, so it gets no answer.
            if (State == Life.Destroyed) { Phone.Print("permission request of a destroyed " + GetType().Name + " ignored"); return; }
            Phone.Print("permission granted: " + string.Join(", ", permissions.Select(p => p.Substring(p.LastIndexOf('.') + 1))));
            // Unlike Android, no dialog is shown and no permission can be denied; the answer is
            // posted to the main looper, so it arrives after this call returns.
            Sys.Main.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        internal void Drive(Life to)
        {
            if (to == Life.Started && State == Life.Stopped) OnRestart();
            switch (to)
            {
                // OnCreate always gets a null bundle here, unlike Android, which passes the saved
                // state when an activity is re-created.
                case Life.Created: OnCreate(null); break;
                case Life.Started: OnStart(); break;
                case Life.Resumed: OnResume(); break;
                case Life.Paused: OnPause(); break;
                case Life.Stopped: OnStop(); break;
                case Life.Destroyed: OnDestroy(); break;
            }
            State = to;
        }
        internal void DeliverNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Application : Context
    {
        public static Context Context => Phone.Sys.AppContext;
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    [Flags] public enum StopForegroundFlags { Remove = 1, Detach = 2 }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public void StartForeground(int id, Notification notification) => Sys.Notifications.Post(id, notification, this);
        public void StopForeground(StopForegroundFlags flags) => Sys.Notifications.StopForeground(this, (flags & StopForegroundFlags.Remove) != 0);
        public void StopForeground(bool removeNotification) => Sys.Notifications.StopForeground(this, removeNotification);
        public void StopSelf() => Sys.StopService(GetType());
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) : this(id, name?.ToString(), importance) { }
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Channel, Title, Text;
        internal int Icon;
        internal bool AutoCancel, Ongoing;
        internal PendingIntent ContentIntent;
        internal readonly List<Action> Actions = new List<Action>();

        public class Action : Java.Lang.Object
        {
            internal string Title;
            internal PendingIntent Intent;
            public class Builder
            {
                readonly Action mAction;
                /// <summary>
                /// The icon argument is dropped in this stub, whereas Android's action builder
                /// keeps it with the action.
                /// </summary>
                public Builder(int icon, string title, PendingIntent intent) { mAction = new Action { Title = title, Intent = intent }; }
                public Action Build() => mAction;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification mN = new Notification();
            public Builder(Context context, string channelId) { mN.Channel = channelId; }
            public Builder AddAction(Action action) { mN.Actions.Add(action); return this; }
            public Builder SetAutoCancel(bool autoCancel) { mN.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { mN.ContentIntent = intent; return this; }
            public Builder SetContentText(string text) { mN.Text = text; return this; }
            public Builder SetContentTitle(string title) { mN.Title = title; return this; }
            public Builder SetOngoing(bool ongoing) { mN.Ongoing = ongoing; return this; }
            public Builder SetSmallIcon(int icon) { mN.Icon = icon; return this; }
            public Notification Build() => mN;
        }
    }

    /// <summary>The notification shade: posts are printed on the device console; channels are kept by the system.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly string mChannelFile;
        readonly HashSet<string> mChannels;
        readonly Dictionary<int, (Notification n, Service owner)> mActive = new Dictionary<int, (Notification, Service)>();
        int mLast = -1;

        internal NotificationManager(string systemDir)
        {
            mChannelFile = Path.Combine(systemDir, "notification_channels");
            mChannels = new HashSet<string>(File.Exists(mChannelFile) ? File.ReadAllLines(mChannelFile) : new string[0]);
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (mChannels) if (mChannels.Add(channel.Id)) File.AppendAllText(mChannelFile, channel.Id + "\n");
        }

        public void Notify(int id, Notification notification) => Post(id, notification, null);

        public void Cancel(int id)
        {
            lock (mActive) if (!mActive.Remove(id)) return;
            Phone.Print("notification #" + id + " removed");
        }

        internal void Post(int id, Notification n, Service owner)
        {
            if ((int)Build.VERSION.SdkInt >= 26)
                lock (mChannels)
                    if (n.Channel == null || !mChannels.Contains(n.Channel))
                    {
                        Phone.Print("notification #" + id + " dropped: no channel \"" + n.Channel + "\"");
                        return;
                    }
            lock (mActive) { mActive[id] = (n, owner); mLast = id; }
            var line = "notification #" + id + (owner != null ? " (foreground " + owner.GetType().Name + ")" : "") + ": " + n.Title + (n.Text != null ? " - " + n.Text : "");
            if (n.ContentIntent != null) line += "  [0 open]";
            for (int i = 0; i < n.Actions.Count; i++) line += "  [" + (i + 1) + " " + n.Actions[i].Title + "]";
            Phone.Print(line);
        }

        internal void StopForeground(Service owner, bool remove)
        {
            List<int> ids;
            lock (mActive) ids = mActive.Where(e => e.Value.owner == owner).Select(e => e.Key).ToList();
            foreach (int id in ids) if (remove) Cancel(id); else lock (mActive) mActive[id] = (mActive[id].n, null);
        }

        /// <summary>The user taps the last notification (0) or its action N.</summary>
        internal void Tap(int index)
        {
            Notification n;
            int id;
            lock (mActive)
            {
                if (!mActive.TryGetValue(mLast, out var e)) { Phone.Print("no notification to tap"); return; }
                n = e.n; id = mLast;
            }
            var pi = index == 0 ? n.ContentIntent : index <= n.Actions.Count ? n.Actions[index - 1].Intent : null;
            if (pi == null) { Phone.Print("notification #" + id + " has no action " + index); return; }
            if (index == 0 && n.AutoCancel) Cancel(id);
            pi.Send();
        }
    }

    [Flags]
    public enum PendingIntentFlags { Mutable = 0x2000000, Immutable = 0x4000000, UpdateCurrent = 0x8000000, OneShot = 0x40000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        Intent mIntent;
        bool mService, mOneShot, mCanceled;
        string mKey;
        DeviceSystem mSys;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(context.Sys, false, requestCode, intent, flags);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(context.Sys, true, requestCode, intent, flags);

        /// <summary>Equal intents (filterEquals) with the same request code share one PendingIntent; UpdateCurrent replaces its extras.</summary>
        static PendingIntent Get(DeviceSystem sys, bool service, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            if ((int)Build.VERSION.SdkInt >= 31 && sys.TargetSdk >= 31 && (flags & (PendingIntentFlags.Mutable | PendingIntentFlags.Immutable)) == 0)
                throw new ArgumentException("Targeting S+ (version 31 and above) requires that one of FLAG_IMMUTABLE or FLAG_MUTABLE be specified when creating a PendingIntent.");
            var table = sys.PendingIntents;
            string key = service + "|" + requestCode + "|" + intent.FilterKey;
            lock (table)
            {
                if (table.TryGetValue(key, out var pi) && !pi.mCanceled)
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0) pi.mIntent.Extras = new Dictionary<string, object>(intent.Extras);
                    return pi;
                }
                pi = new PendingIntent { mIntent = new Intent(intent), mService = service, mOneShot = (flags & PendingIntentFlags.OneShot) != 0, mKey = key, mSys = sys };
                table[key] = pi;
                return pi;
            }
        }

        internal void Send()
        {
            var table = mSys.PendingIntents;
            lock (table)
            {
                if (mCanceled) { Phone.Print("PendingIntent was canceled"); return; }
                if (mOneShot) { mCanceled = true; table.Remove(mKey); }
            }
            var intent = new Intent(mIntent);
            if (mService) mSys.StartService(intent, false);
            else { intent.AddFlags(ActivityFlags.NewTask); mSys.StartActivity(null, intent); }
        }
    }
}
