// Stand-in for Android.OS: the main thread's Looper/Handler (one thread, a queue, a SynchronizationContext),
// Build.VERSION, Bundle, Binder and StatFs (real free space of the file system holding a path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        [ThreadStatic] static Looper tCurrent;
        public static Looper MainLooper { get; internal set; }
        public static Looper MyLooper() => tCurrent;

        readonly List<(long due, long seq, Action work)> mQueue = new List<(long, long, Action)>();
        readonly Thread mThread;
        readonly System.Diagnostics.Stopwatch mClock = System.Diagnostics.Stopwatch.StartNew();
        long mSeq;
        bool mQuit;
        internal Action<Exception> Crash = e => Console.Error.WriteLine(e);
        internal Action Idle;

        internal Looper(string name)
        {
            mThread = new Thread(Loop) { Name = name, IsBackground = true };
            mThread.Start();
        }

        public Thread Thread => mThread;
        public bool IsCurrentThread => Thread.CurrentThread == mThread;
        internal bool IsAlive => !mQuit;

        internal bool Post(Action work, long delayMs = 0)
        {
            lock (mQueue)
            {
                if (mQuit) return false;
                long due = mClock.ElapsedMilliseconds + Math.Max(0, delayMs);
                int i = mQueue.Count;
                while (i > 0 && mQueue[i - 1].due > due) i--;
                mQueue.Insert(i, (due, ++mSeq, work));
                Monitor.PulseAll(mQueue);
            }
            return true;
        }

        /// <summary>Runs work on this looper and waits for it (inline when already on it).</summary>
        internal void Send(Action work)
        {
            if (IsCurrentThread) { work(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                if (!Post(() => { try { work(); } catch (Exception e) { error = e; } finally { done.Set(); } }))
                    throw new InvalidOperationException("The device is off.");
                while (!done.Wait(100)) if (!IsAlive) throw new InvalidOperationException("The device is off.");
            }
            if (error != null) throw new AggregateException(error);
        }

        internal void Quit()
        {
            lock (mQueue) { mQuit = true; mQueue.Clear(); Monitor.PulseAll(mQueue); }
            if (!IsCurrentThread) mThread.Join(3000);
        }

        void Loop()
        {
            tCurrent = this;
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            while (true)
            {
                Action work = null;
                bool idle = false;
                lock (mQueue)
                {
                    while (!mQuit && work == null)
                    {
                        long now = mClock.ElapsedMilliseconds;
                        if (mQueue.Count > 0 && mQueue[0].due <= now)
                        {
                            work = mQueue[0].work;
                            mQueue.RemoveAt(0);
                        }
                        else Monitor.Wait(mQueue, mQueue.Count > 0 ? (int)Math.Min(int.MaxValue, mQueue[0].due - now) : 1000);
                    }
                    if (mQuit) return;
                }
                // What the work throws goes to Crash and the loop carries on, whereas on Android
                // an uncaught exception on the main thread ends the process.
                try { work(); } catch (Exception e) { Crash(e); }
                lock (mQueue) idle = mQueue.Count == 0 || mQueue[0].due > mClock.ElapsedMilliseconds;
                if (idle && Idle != null) { try { Idle(); } catch (Exception e) { Crash(e); } }
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper mLooper;
            public LooperContext(Looper looper) { mLooper = looper; }
            public override void Post(SendOrPostCallback d, object state) => mLooper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => mLooper.Send(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper mLooper;
        public Handler(Looper looper) { mLooper = looper; }
        public bool Post(Action action) => mLooper.Post(action);
        public bool PostDelayed(Action action, long delayMillis) => mLooper.Post(action, delayMillis);
    }

    public enum BuildVersionCodes { M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>33 unless a test sets it (Android.Host.Phone.SdkInt).</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Host.Phone.SdkInt;
        }
        /// <summary>
        /// Fixed strings here, where Android reports the model and maker of the device it runs on.
        /// </summary>
        public static string Model => "Pixel 7";
        public static string Manufacturer => "Google";
    }

    /// <summary>
    /// Stores no keys or values, unlike Android's Bundle, which is a key-value map.
    /// </summary>
    public class Bundle : Java.Lang.Object { }
    public class PersistableBundle : Java.Lang.Object { }
    public interface IBinder { }
    public class Binder : Java.Lang.Object, IBinder { }

    public class StatFs : Java.Lang.Object
    {
        readonly long mAvailable;
        public StatFs(string path)
        {
            if (!Directory.Exists(path) && !File.Exists(path)) throw new ArgumentException("Invalid path: " + path);
            string full = Path.GetFullPath(path);
            DriveInfo best = null;
            foreach (var d in DriveInfo.GetDrives())
            {
                try
                {
                    string root = d.RootDirectory.FullName;
                    if ((full == root.TrimEnd('/') || full.StartsWith(root.EndsWith("/") ? root : root + "/")) && d.IsReady
                        && (best == null || root.Length > best.RootDirectory.FullName.Length)) best = d;
                }
                catch (Exception) { }
            }
            mAvailable = best?.AvailableFreeSpace ?? 0;
        }
        /// <summary>
        /// A fixed 4096 here, not the file system's block size as on Android; AvailableBlocksLong
        /// divides the free bytes by the same figure, so the two multiplied give the free space
        /// rounded down to a multiple of 4096.
        /// </summary>
        public virtual long BlockSizeLong => 4096;
        public virtual long AvailableBlocksLong => mAvailable / 4096;
    }
}
