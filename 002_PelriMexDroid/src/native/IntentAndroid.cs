using System;

using Android.Content;
using AndroidX.Core.Content;

using Android.Graphics;
using Android.Net;
using Android.Provider;
using Java.IO;

using PelriMex.data;
using PelriMex.native;

using PelriMex.util;

[assembly: Xamarin.Forms.Dependency(typeof(PelriMex.Droid.native.IntentAndroid))]
namespace PelriMex.Droid.native
{
    public class IntentAndroid : IIntent
    {
        public void SetElapsedPlaybackTime(long milliSeconds, long duration)
        {
        }

        public void SetPlayData(PlayData playData)
        {
        }

        public void StartImage(string filePath)
        {
            try
            {
                Intent intent = new Intent();
                intent.SetAction(Intent.ActionView);

                if ((int)global::Android.OS.Build.VERSION.SdkInt < 24)
                {
                    intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(filePath)), "image/*");
                }
                else
                {
                    // The authority is the package name plus ".fileprovider", and it must match a
                    // provider declared for the app. The file must also lie inside that provider's
                    // configured paths.
                    intent.SetDataAndType(FileProvider.GetUriForFile(MainActivity.Self, MainActivity.Self.PackageName + ".fileprovider", new Java.IO.File(filePath)), "image/*");
                }
                intent.AddFlags(ActivityFlags.NewTask);
                // The grant flags let the receiving app open the content URI.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                MainActivity.Self.StartActivity(intent);
            }
            catch (Exception ex)
            {
                ALog.Error($"{ex.Message}");
            }
        }
    }
}
