// Stand-in for the Java, AndroidX, Material, Play Services and Firebase bindings the head calls
// (Java.Lang/IO/Util, ActivityCompat, ContextCompat, FileProvider, NotificationCompat, Snackbar, FCM).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Host;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }
    public interface ICharSequence { }
    public sealed class String : Object, ICharSequence
    {
        readonly string mValue;
        public String(string value) { mValue = value; }
        public override string ToString() => mValue;
    }
    public class RuntimeException : Exception { public RuntimeException(string message) : base(message) { } }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
    public class FileDescriptor : Java.Lang.Object
    {
        internal string FilePath;
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid mGuid;
        UUID(Guid guid) { mGuid = guid; }
        public static UUID RandomUUID() => new UUID(Guid.NewGuid());
        public override string ToString() => mGuid.ToString("D");
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Id { public const int Content = 16908290; }
        public static class Drawable
        {
            public const int IcMediaPause = 17301539;
            public const int IcMediaPlay = 17301540;
            public const int IcMenuDelete = 17301564;
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Always false in this stub; AndroidX returns true after the user has denied the
        /// permission once without choosing not to be asked again.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }

    public class NotificationCompat
    {
        public class Action : Java.Lang.Object
        {
            internal Notification.Action Inner;
            public class Builder
            {
                readonly Notification.Action.Builder mInner;
                public Builder(int icon, string title, PendingIntent intent) { mInner = new Notification.Action.Builder(icon, title, intent); }
                public Action Build() => new Action { Inner = mInner.Build() };
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification.Builder mInner;
            public Builder(Context context) { mInner = new Notification.Builder(context, null); }
            public Builder AddAction(Action action) { mInner.AddAction(action.Inner); return this; }
            public Builder SetAutoCancel(bool autoCancel) { mInner.SetAutoCancel(autoCancel); return this; }
            public Builder SetContentIntent(PendingIntent intent) { mInner.SetContentIntent(intent); return this; }
            public Builder SetContentText(string text) { mInner.SetContentText(text); return this; }
            public Builder SetContentTitle(string title) { mInner.SetContentTitle(title); return this; }
            public Builder SetSmallIcon(int icon) { mInner.SetSmallIcon(icon); return this; }
            public Notification Build() => mInner.Build();
        }
    }

    public sealed class NotificationManagerCompat
    {
        readonly NotificationManager mManager;
        NotificationManagerCompat(NotificationManager manager) { mManager = manager; }
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context.Sys.Notifications);
        public void Notify(int id, Notification notification) => mManager.Notify(id, notification);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Every permission reads as granted here, whereas ContextCompat returns Denied for a
        /// runtime permission the user has not granted.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>content://AUTHORITY/files/PATH-INSIDE-THE-APP-FOLDER (a file outside it is refused, as Android does).</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // Only the app's data folder serves as a root, under the fixed name root; the AndroidX
            // FileProvider takes its roots and their names from the provider's XML paths resource.
            string full = file.AbsolutePath, root = Path.GetFullPath(context.Sys.DataDir);
            if (!full.StartsWith(root + "/")) throw new ArgumentException("Failed to find configured root that contains " + full);
            return Android.Net.Uri.Parse("content://" + authority + "/root/" + full.Substring(root.Length + 1));
        }
    }
}

namespace AndroidX.Core.Text
{
    public static class HtmlCompat { }
}

namespace Google.Android.Material.Snackbar
{
    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        readonly string mText;
        string mAction;
        Action<global::Android.Views.View> mClick;
        Snackbar(string text) { mText = text; }
        /// <summary>
        /// The view and the duration are ignored, and Show only prints the text; on Android the bar
        /// appears in the view and a tap on the action calls the click handler, which this stub
        /// never calls.
        /// </summary>
        public static Snackbar Make(global::Android.Views.View view, string text, int duration) => new Snackbar(text);
        public Snackbar SetAction(string text, Action<global::Android.Views.View> click) { mAction = text; mClick = click; return this; }
        public void Show()
        {
            Phone.Print("snackbar: " + mText + (mAction != null ? "  [" + mAction + "]" : ""));
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult { public const int Success = 0; }
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Always reports Success here; on a device the result depends on whether Play Services is
        /// installed and up to date.
        /// </summary>
        public virtual int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public virtual bool IsUserResolvableError(int errorCode) => errorCode != ConnectionResult.Success;
        public virtual string GetErrorString(int errorCode) => errorCode == 0 ? "SUCCESS" : "UNKNOWN_ERROR_CODE(" + errorCode + ")";
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>A Play Services task: completes once, with a Java object.</summary>
    public class Task : Java.Lang.Object
    {
        internal readonly TaskCompletionSource<Java.Lang.Object> Source = new TaskCompletionSource<Java.Lang.Object>(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.Source.Task.GetAwaiter();
    }
}

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        static FirebaseApp sInstance;
        public static FirebaseApp InitializeApp(Context context) => sInstance ??= new FirebaseApp();
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>The install's token: made once and kept in the app's data folder.</summary>
        public virtual Android.Gms.Tasks.Task GetToken()
        {
            var task = new Android.Gms.Tasks.Task();
            System.Threading.Tasks.Task.Run(() =>
            {
                try { task.Source.SetResult(new Java.Lang.String(Phone.Sys.FcmToken(false))); }
                catch (Exception e) { task.Source.SetException(e); }
            });
            return task;
        }
    }

    public class FirebaseMessagingService : Service
    {
        public override Android.OS.IBinder OnBind(Intent intent) => null;
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        readonly Notification mNotification;
        internal RemoteMessage(string from, string title, string body, IDictionary<string, string> data)
        {
            From = from;
            // No title and no body: a data-only message, without a notification part.
            mNotification = string.IsNullOrEmpty(title) && string.IsNullOrEmpty(body) ? null : new Notification { Title = title, Body = body };
            Data = data;
        }
        public string From { get; }
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => mNotification;

        public sealed class Notification : Java.Lang.Object
        {
            public string Title { get; internal set; }
            public string Body { get; internal set; }
        }
    }
}
