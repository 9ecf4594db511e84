/*
 * Android side of IAssemblyInfo, registered with the Forms DependencyService. It reads the
 * package's version code and version name, generates a random id, returns the asset URL base,
 * fetches the Firebase messaging token, checks and requests camera permission, measures free
 * storage and closes the app. The camera and quit members go through MainActivity.Self, so that
 * activity must exist when they are called.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Extensions;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;

using Firebase.Messaging;
using Java.Util;

using AndroidX.Core.App;
using AndroidX.Core.Content;

using PelriMex.native;

[assembly: Xamarin.Forms.Dependency(typeof(PelriMex.Droid.native.AssemblyInfoAndroid))]
namespace PelriMex.Droid.native
{
    public class AssemblyInfoAndroid : IAssemblyInfo
    {
        public int GetBuild()
        {
            Context context = global::Android.App.Application.Context;
            PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            long versionCode;
            // LongVersionCode exists from API 28 (P). Older devices only have the int VersionCode.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                versionCode = info.LongVersionCode;
            }
            else
            {
                versionCode = info.VersionCode;
            }
            // LongVersionCode holds the major version in its upper 32 bits. The int cast keeps the
            // lower 32 bits, which is the plain version code.
            return (int)versionCode;
        }

        public string GetVersion()
        {
            Context context = global::Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public string GetId()
        {
            // A new random UUID is generated on each call, so the value is not stable across
            // calls.
            return UUID.RandomUUID().ToString();
        }

        public string GetHtmlFilePath()
        {
            // Base URL under which files in the APK's assets folder are addressed.
            return "file:///android_asset/";
        }

        public async Task<string> GetFcmToken()
        {
            var token = await FirebaseMessaging.Instance.GetToken();
            return token.ToString();
        }

        public Task<bool> IsCameraPermission()
        {
            TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
            // The check is synchronous, so the result is returned as an already completed task.
            bool gotCameraPermission = ContextCompat.CheckSelfPermission(MainActivity.Self, Android.Manifest.Permission.Camera) == Permission.Granted;
            taskCompletionSource.SetResult(gotCameraPermission);
            return taskCompletionSource.Task;
        }

        public void RequestCameraPermission()
        {
            // The user's answer is delivered to the activity's permission-result callback with
            // request code 1; this method returns before the user responds.
            ActivityCompat.RequestPermissions(MainActivity.Self, new string[] { Android.Manifest.Permission.Camera }, 1);
        }

        public double GetUsableSpace(string path)
        {
            try
            {
                // Statistics are taken for the directory that contains the path, so the path
                // should name a file. For example, 4096-byte blocks × 1000 available blocks gives
                // 4,096,000 bytes.
                StatFs fs = new StatFs(Path.GetDirectoryName(path));
                long bytesPerBlock = fs.BlockSizeLong;                      // ブロック当たりのバイト数
                long numAvailableBlocks = fs.AvailableBlocksLong;          // 使用可能なブロック数
                return (bytesPerBlock * numAvailableBlocks);               // 使用可能なスペース
            }
            catch
            {
                // Any failure, such as a missing directory, is reported as 0 bytes free.
                return 0;
            }
        }

        public Task<bool?> GetNotificationSetting()
        {
            // Null tells the caller that the notification setting is not reported on this
            // platform.
            return Task.FromResult<bool?>(null);
        }

        public void Quit()
        {
            // Closing a main window does nothing on a phone: the app's activities are finished.
            MainActivity.Self.FinishAffinity();
        }
    }
}
