using System;
using Android.Media;
using Android.Content.Res;

using PelriMex.util;
using PelriMex.native;

[assembly: Xamarin.Forms.Dependency(typeof(PelriMex.Droid.native.AudioAndroid))]
namespace PelriMex.Droid.native
{
    public class AudioAndroid : IAudio
    {
        /// <summary>
        /// A single static player is shared by all instances, so only one sound is held at a time.
        /// </summary>
        static MediaPlayer _player;
        static bool _isPausing = false;

        public bool Play(string filePath)
		{
            try
            {
                if(string.IsNullOrEmpty(filePath))
                {
                    return false;
                }

                // A new player is built unless one exists and is paused. A paused player is
                // resumed instead.
                if(_player == null || ! _isPausing)
                {
                    // The earlier sound, still playing or kept after its end, is released first.
                    _player?.Release();
                    _player = new MediaPlayer();
                    // filePath is relative to the APK's assets folder.
                    AssetFileDescriptor fd = MainActivity.Self.Assets.OpenFd(filePath);
                    _player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
                    // The player holds its own reference to the data, so the descriptor is closed.
                    fd.Close();
                    _player.Prepared += (s, e) =>
                    {
                        ((MediaPlayer)s).Start();
                    };
                    _player.Completion += async (s, e) =>
                    {
                        // After playback ends, the player is kept for 3 seconds, then released and
                        // cleared so the next Play builds a new one, unless a later Play has
                        // already released it and taken its place.
                        await System.Threading.Tasks.Task.Delay(3000);
                        if (s == _player)
                        {
                            _player.Stop();
                            _player.Dispose();
                            _player = null;
                        }
                    };
                    //Prepare()でMediaPlayerのライフサイクルのPreparedに遷移して
                    // この処理が終わるとPreparedイベントが発行される
                    _player.Prepare();
                }
                else
                {
                    _player.Start();
                    _isPausing = false;
                }
            }
            catch(Exception ex)
            {
                ALog.Error($"{ex.Message}");
                // Errors return false, just as a null or empty path does.
                return false;
            }
            return true;
        }
    }
}
