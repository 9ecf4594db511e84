// Stand-in for Android.Content(.PM/.Res): Context (every call goes to the device's system services),
// Intent with typed extras, the package manager (version from the head's AndroidManifest.xml) and assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1, GrantWriteUriPermission = 0x2, FromBackground = 0x4, NoHistory = 0x40000000,
        LaunchedFromHistory = 0x100000, ClearTop = 0x4000000, NewTask = 0x10000000, SingleTop = 0x20000000,
    }

    [Flags] public enum Bind { AutoCreate = 1 }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, Android.OS.IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        // The device a context lives on: calls of a context left over from an earlier boot go nowhere.
        readonly DeviceSystem mSys = Phone.CurrentSys;
        internal DeviceSystem Sys => mSys ?? Phone.Sys;

        public virtual string PackageName => Sys.PackageName;
        public virtual PackageManager PackageManager => Sys.Packages;
        public virtual Resources Resources => Sys.Resources;
        public virtual AssetManager Assets => Sys.Assets;
        public virtual Context ApplicationContext => App.Application.Context;
        /// <summary>
        /// Only the notification service is known here and any other name gives null, whereas
        /// Android returns a manager for each of its system service names.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name == NotificationService ? Sys.Notifications : null;

        public virtual void StartActivity(Intent intent)
        {
            if (!(this is App.Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
                throw new Java.Lang.RuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            Sys.StartActivity(this, new Intent(intent));
        }
        public virtual ComponentName StartService(Intent intent) => Sys.StartService(new Intent(intent), false);
        public virtual ComponentName StartForegroundService(Intent intent) => Sys.StartService(new Intent(intent), true);
        public virtual bool StopService(Intent intent) => Sys.StopService(intent.Component);
        public virtual bool BindService(Intent intent, IServiceConnection connection, Bind flags) => Sys.BindService(new Intent(intent), connection, flags);
        public virtual void UnbindService(IServiceConnection connection) => Sys.UnbindService(connection);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        internal Dictionary<string, object> Extras = new Dictionary<string, object>();
        internal System.Type Component;
        internal string MimeType;

        public Intent() { }
        public Intent(string action) { Action = action; }
        /// <summary>
        /// The context is ignored; Android builds the component name from the context's package and
        /// the class.
        /// </summary>
        public Intent(Context context, System.Type type) { Component = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Intent o)
        {
            Action = o.Action; Data = o.Data; Flags = o.Flags; Component = o.Component; MimeType = o.MimeType;
            Extras = new Dictionary<string, object>(o.Extras);
        }

        public virtual string Action { get; set; }
        public virtual Android.Net.Uri Data { get; set; }
        public virtual ActivityFlags Flags { get; set; }

        public virtual Intent SetAction(string action) { Action = action; return this; }
        public virtual Intent SetData(Android.Net.Uri data) { Data = data; MimeType = null; return this; }
        public virtual Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; MimeType = type; return this; }
        public virtual Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public virtual Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public virtual Intent PutExtra(string name, int value) { Extras[name] = value; return this; }
        public virtual Intent PutExtra(string name, long value) { Extras[name] = value; return this; }
        public virtual Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        // As Java's Bundle: a value of another type reads as the default.
        public virtual int GetIntExtra(string name, int defaultValue) => Extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public virtual long GetLongExtra(string name, long defaultValue) => Extras.TryGetValue(name, out var v) && v is long l ? l : defaultValue;
        public virtual string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;

        /// <summary>Intent.filterEquals: action, data, type and class; extras and flags do not count.</summary>
        internal string FilterKey => Action + "|" + Data + "|" + MimeType + "|" + Component?.FullName;

        public override string ToString() =>
            "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") +
            (MimeType != null ? "typ=" + MimeType + " " : "") + (Component != null ? "cmp=" + Component.Name + " " : "") +
            (Extras.Count > 0 ? "(has extras) " : "") + "}";
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800,
    }

    public enum ForegroundService { None = 0, TypeDataSync = 1, TypeMediaPlayback = 2 }
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, FullUser = 13 }
    [Flags] public enum PackageInfoFlags { Activities = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
        public int VersionCode => (int)LongVersionCode;
    }

    public class PackageManager : Java.Lang.Object
    {
        readonly PackageInfo mInfo;
        internal PackageManager(PackageInfo info) { mInfo = info; }
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Android throws PackageManager.NameNotFoundException here, not a RuntimeException,
            // and fills the parts of PackageInfo the flags ask for, such as activities; this stub
            // ignores the flags.
            if (packageName != mInfo.PackageName) throw new Java.Lang.RuntimeException("NameNotFoundException: " + packageName);
            return mInfo;
        }
    }
}

namespace Android.Content.Res
{
    public class AssetFileDescriptor : Java.Lang.Object
    {
        public Java.IO.FileDescriptor FileDescriptor { get; internal set; }
        /// <summary>
        /// Fixed at 0 because the descriptor stands for the asset's own file; on Android it is the
        /// asset's offset inside the APK, where the asset lies uncompressed.
        /// </summary>
        public long StartOffset => 0;
        public long Length { get; internal set; }
        /// <summary>The descriptor here holds the asset's path, not an open file, so there is nothing to close.</summary>
        public void Close() { }
    }

    /// <summary>The head's Assets/ folder, as packed into the APK.</summary>
    public class AssetManager : Java.Lang.Object
    {
        readonly string mRoot;
        internal AssetManager(string root) { mRoot = root; }
        public AssetFileDescriptor OpenFd(string fileName)
        {
            string path = Path.Combine(mRoot, fileName);
            if (!File.Exists(path)) throw new FileNotFoundException(fileName);
            return new AssetFileDescriptor { FileDescriptor = new Java.IO.FileDescriptor { FilePath = path }, Length = new FileInfo(path).Length };
        }
    }

    public class Resources : Java.Lang.Object
    {
        public virtual Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}
