// Stand-in for Xamarin.Essentials on Android: MainThread on the device's main looper; DeviceInfo, AppInfo;
// Launcher/Share/Clipboard/Vibration do on the device what a phone does (and print it on its console).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }
        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;
        /// <summary>
        /// The body is empty in this stub, so permission results go nowhere; in Xamarin.Essentials
        /// this call passes the results on to any pending permission requests.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Looper.MainLooper?.IsCurrentThread == true;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else new Handler(Looper.MainLooper).Post(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                try { return Task.FromResult(func()); }
                catch (Exception e) { return Task.FromException<T>(e); }
            }
            var tcs = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() =>
            {
                try { tcs.TrySetResult(func()); }
                catch (Exception e) { tcs.TrySetException(e); }
            });
            return tcs.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync(async () => { await funcTask(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (IsMainThread) return funcTask();
            var tcs = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(async () =>
            {
                try { tcs.TrySetResult(await funcTask()); }
                catch (Exception e) { tcs.TrySetException(e); }
            });
            return tcs.Task;
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string mName;
        DevicePlatform(string name) { mName = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
        public bool Equals(DevicePlatform other) => mName == other.mName;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => mName?.GetHashCode() ?? 0;
        public override string ToString() => mName ?? "";
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        static readonly Dictionary<int, string> sReleases = new Dictionary<int, string>
            { [23] = "6.0", [24] = "7.0", [25] = "7.1", [26] = "8.0", [27] = "8.1", [28] = "9", [29] = "10", [30] = "11", [31] = "12", [32] = "12", [33] = "13", [34] = "14" };
        public static string Model => Build.Model;
        public static DevicePlatform Platform => DevicePlatform.Android;
        /// <summary>
        /// This stub maps the SDK level through the table above and gives "13" for a level not in
        /// it, whereas Xamarin.Essentials returns the device's own release string.
        /// </summary>
        public static string VersionString => sReleases.TryGetValue((int)Build.VERSION.SdkInt, out var v) ? v : "13";
    }

    public enum AppTheme { Unspecified = 0, Light = 1, Dark = 2 }

    public static class AppInfo
    {
        /// <summary>
        /// This stub always reports Light; in Xamarin.Essentials the value follows the device's
        /// night-mode setting.
        /// </summary>
        public static AppTheme RequestedTheme => AppTheme.Light;
    }

    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(Phone.Sys.CanView(uri));

        public static Task OpenAsync(string uri)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
            intent.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        /// <summary>The share sheet (ACTION_SEND chooser) opens with the file; the user picks a target outside the app.</summary>
        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null) throw new ArgumentNullException(nameof(request));
            if (!System.IO.File.Exists(request.File.FullPath)) throw new System.IO.FileNotFoundException(request.File.FullPath);
            Phone.Print("share: " + (request.Title != null ? request.Title + " - " : "") + System.IO.Path.GetFileName(request.File.FullPath));
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Phone.Print("clipboard: " + text);
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate(double duration) => Phone.Print("vibrate: " + duration + " ms");
    }
}
