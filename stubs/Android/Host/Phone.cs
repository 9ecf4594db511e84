// Stand-in for the phone itself: boots the head assembly on a device (main looper, app data folder as HOME,
// console), takes the user's commands and prints the screen of the activity in front after every change.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android.Host
{
    /// <summary>What an activity shows: its text screen, and the screen commands it takes (taps, typing, ...).</summary>
    internal interface IScreen
    {
        string Render();
        bool Command(string line);
    }

    public sealed class Phone : IDisposable
    {
        static readonly object sGate = new object();
        static Phone sCurrent;
        /// <summary>Build.VERSION.SdkInt of the next and the running phone.</summary>
        public static int SdkInt { get; set; } = 33;
        public static Phone Current => sCurrent;
        internal static DeviceSystem Sys => sCurrent?.mSys ?? throw new InvalidOperationException("No phone is on.");
        internal static DeviceSystem CurrentSys => sCurrent?.mSys;

        readonly DeviceSystem mSys;
        readonly StringBuilder mConsole = new StringBuilder();
        readonly TextWriter mOut, mOldOut;
        readonly string[] mOldEnv;
        static readonly string[] sEnv = { "HOME", "XDG_CONFIG_HOME", "XDG_DOCUMENTS_DIR" };
        string mScreen = "";
        int mMark;
        bool mOff;

        /// <summary>Raised on the main loop when the phone is switched off (stand-ins drop their per-boot state).</summary>
        public event Action ShuttingDown;
        public string DataDir { get; }
        public Assembly App { get; }
        /// <summary>The last screen printed.</summary>
        public string Screen { get { lock (mConsole) return mScreen; } }
        /// <summary>Everything printed on the device console (screens, notifications, toasts, logs).</summary>
        public string Console { get { lock (mConsole) return mConsole.ToString(); } }

        Phone(Assembly app, string dataDir, TextWriter console)
        {
            App = app;
            DataDir = Path.GetFullPath(dataDir);
            mOldOut = System.Console.Out;
            mOut = TextWriter.Synchronized(console ?? mOldOut);
            mOldEnv = sEnv.Select(Environment.GetEnvironmentVariable).ToArray();
            // Each Android app has its own home: HOME, and Documents (files/) inside it, are the app's data folder.
            string files = Path.Combine(DataDir, "files"), config = Path.Combine(DataDir, ".config");
            Directory.CreateDirectory(files);
            Directory.CreateDirectory(config);
            File.WriteAllText(Path.Combine(config, "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"$HOME/files\"\n");
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
            System.Console.SetOut(TextWriter.Synchronized(new Tee(this)));
            mSys = new DeviceSystem(this);
        }

        /// <summary>Switches a phone on with the app installed (data kept in dataDir) and launches its launcher
        /// activity, or, given a link, starts the app by opening that link.</summary>
        public static Phone Boot(Assembly app, string dataDir, TextWriter console = null, string link = null)
        {
            Phone phone;
            lock (sGate)
            {
                if (sCurrent != null) throw new InvalidOperationException("A phone is on already: dispose it first.");
                sCurrent = phone = new Phone(app, dataDir, console);
            }
            phone.mSys.Start(link);
            return phone;
        }

        /// <summary>One user command: home, open, back, link URL, notify [N], push TITLE|BODY[|k=v,...], token, quit, or a screen command.</summary>
        public void Command(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0 || mOff) return;
            lock (mConsole) mMark = mConsole.Length;
            string word = line.Split(' ')[0], rest = line.Substring(word.Length).Trim();
            if (word == "quit") { Dispose(); return; }
            if (word == "notify" && rest.Length > 0 && !int.TryParse(rest, out _)) { Print("? notify N"); return; }
            Action act = word switch
            {
                "home" => mSys.Home,
                "open" => mSys.Open,
                "back" => mSys.Back,
                "link" => () => mSys.Link(rest),
                "notify" => () => mSys.Notifications.Tap(rest.Length == 0 ? 0 : int.Parse(rest)),
                "token" => mSys.NewToken,
                "push" => () => mSys.Push(rest),
                _ => () =>
                {
                    mSys.Refresh();
                    var screen = mSys.Foreground ? mSys.ScreenOf(mSys.Top) : null;
                    if (screen == null || !screen.Command(line)) Print("? " + line + " (nothing to do on this screen)");
                },
            };
            // Runs on the main loop; what the app throws there crashes as on the phone (printed, the device goes on).
            mSys.Main.Send(() => { try { act(); } catch (Exception e) { mSys.Main.Crash(e); } });
        }

        /// <summary>Waits until the screen, or the console since the last command, shows text; else TimeoutException with the screen.</summary>
        public string WaitFor(string text, int ms = 15000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            while (true)
            {
                lock (mConsole)
                {
                    if (mScreen.Contains(text)) return mScreen;
                    if (mConsole.ToString(mMark, mConsole.Length - mMark).Contains(text)) return mScreen;
                }
                if (DateTime.UtcNow > until) throw new TimeoutException("\"" + text + "\" not seen in " + ms + " ms. Screen:\n" + Screen);
                Thread.Sleep(30);
            }
        }

        /// <summary>Runs code on the device's main loop and waits for it.</summary>
        public void Run(Action action) => mSys.Main.Send(action);
        public T Run<T>(Func<T> func) { T result = default; mSys.Main.Send(() => result = func()); return result; }

        /// <summary>Prints a line on the device console of the phone that is on.</summary>
        public static void Print(string line) => System.Console.Out.WriteLine(line);

        /// <summary>Gives an activity its screen (the Forms stand-in does this in LoadApplication).</summary>
        internal static void SetScreen(Activity activity, IScreen screen) => Sys.Screens.AddOrUpdate(activity, screen);

        internal void ShowScreen(string text)
        {
            lock (mConsole)
            {
                if (text == mScreen || mOff) return;
                mScreen = text;
            }
            Print(text);
        }

        public void Dispose()
        {
            lock (sGate)
            {
                if (mOff) return;
                mOff = true;
            }
            // The main loop quits within the same turn, so nothing the app posts while going down runs after it.
            try { mSys.Main.Send(() => { mSys.PowerOff(); ShuttingDown?.Invoke(); mSys.Main.Quit(); }); } catch (Exception e) { Print("shutdown: " + e.Message); }
            mSys.Main.Quit();
            System.Console.SetOut(mOldOut);
            for (int i = 0; i < sEnv.Length; i++) Environment.SetEnvironmentVariable(sEnv[i], mOldEnv[i]);
            lock (sGate) sCurrent = null;
        }

        sealed class Tee : TextWriter
        {
            readonly Phone mPhone;
            public Tee(Phone phone) { mPhone = phone; }
            public override Encoding Encoding => Encoding.UTF8;
            public override void Write(char value) { lock (mPhone.mConsole) mPhone.mConsole.Append(value); mPhone.mOut.Write(value); }
            public override void Write(string value) { lock (mPhone.mConsole) mPhone.mConsole.Append(value); mPhone.mOut.Write(value); }
            public override void Flush() => mPhone.mOut.Flush();
        }
    }
}
