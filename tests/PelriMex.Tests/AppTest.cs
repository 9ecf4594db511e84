using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelriMex.Tests
{
    /// <summary>
    /// Each test: a fresh backend stand-in on 127.0.0.1 and phones with their own data folders,
    /// the app driven through the device's text screen as a user would.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        // App.BASE_URL is read once per process, so every test uses the same port.
        static readonly int sPort = FreePort();
        protected static readonly string BaseUrl = "http://127.0.0.1:" + sPort + "/";
        static AppTest() => Environment.SetEnvironmentVariable("PELRIMEX_BASE_URL", BaseUrl);

        protected WebApplication Server;
        protected Phone Phone;
        readonly string mRoot = Path.Combine(AppContext.BaseDirectory, "devices", Guid.NewGuid().ToString("N"));

        protected AppTest() => StartServer();

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Starts the backend: fresh, or again with the state it had when stopped.</summary>
        protected void StartServer(global::Server.State state = null) => Server = global::Server.ServerHost.Start(BaseUrl.TrimEnd('/'), null, state);

        /// <summary>Stops the backend and hands back its state.</summary>
        protected global::Server.State StopServer()
        {
            var state = State;
            Server.StopAsync().Wait();
            Server = null;
            return state;
        }

        protected global::Server.State State => Server.Services.GetRequiredService<global::Server.State>();

        /// <summary>Switches a phone on (device "a" unless named) and launches the app, or opens a link that starts it.</summary>
        protected Phone Boot(string device = "a", string link = null)
        {
            Phone?.Dispose();
            // What the device prints goes to a log beside its data folder, to read when a test fails.
            Directory.CreateDirectory(mRoot);
            var log = new StreamWriter(Path.Combine(mRoot, device + ".log"), true) { AutoFlush = true };
            Phone = Phone.Boot(typeof(PelriMex.Droid.SplashActivity).Assembly, Path.Combine(mRoot, device), log, link);
            return Phone;
        }

        /// <summary>First start on a new device: agree to the terms and land on home.</summary>
        protected void Register(string device = "a")
        {
            Boot(device);
            See("(loaded)");
            Tap("[同意する]");
            See("== ≡ DMVホーム");
        }

        /// <summary>Waits until done holds.</summary>
        protected void Until(Func<bool> done, int ms = 20000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            while (!done())
            {
                if (DateTime.UtcNow > until) throw new TimeoutException("not reached in " + ms + " ms. Screen:\n" + Phone.Screen);
                Thread.Sleep(30);
            }
        }

        /// <summary>Waits until the screen shows text (alerts, popups and menus included).</summary>
        protected string See(string text, int ms = 20000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            while (!Phone.Screen.Contains(text))
            {
                if (DateTime.UtcNow > until) throw new TimeoutException("\"" + text + "\" not on the screen:\n" + Phone.Screen);
                Thread.Sleep(30);
            }
            return Phone.Screen;
        }

        /// <summary>Taps the numbered item that shows text, once it is shown and enabled.</summary>
        protected void Tap(string text, string typed = null) => Tap(text, typed, false);

        /// <summary>Taps the numbered item whose whole text is text (a button in a row, not the row that shows it too).</summary>
        protected void TapItem(string text) => Tap(text, null, true);

        void Tap(string text, string typed, bool whole)
        {
            var until = DateTime.UtcNow.AddMilliseconds(20000);
            while (true)
            {
                var line = See(text).Split('\n').FirstOrDefault(l => (whole ? Regex.IsMatch(l, @"^\d+\. " + Regex.Escape(text) + "$") : l.Contains(text) && Regex.IsMatch(l, @"^\d+\. ")) && !l.Contains("(disabled)"));
                // Items are numbered anew as a page fills in (an image's loading indicator, a list): tap only an item
                // that keeps its number for a moment, or the number may name another item by then.
                if (line != null) Thread.Sleep(150);
                if (line != null && Phone.Screen.Split('\n').Contains(line))
                {
                    Phone.Command(line.Substring(0, line.IndexOf('.')) + (typed == null ? "" : " " + typed));
                    return;
                }
                if (DateTime.UtcNow > until) throw new TimeoutException("\"" + text + "\" not tappable:\n" + Phone.Screen);
                Thread.Sleep(30);
            }
        }

        /// <summary>Opens the flyout and picks a menu entry.</summary>
        protected void Menu(string entry)
        {
            // A navigation still settling closes the flyout a moment later (MainPage.NavigateFromMenu): open it again.
            for (int i = 0; !Phone.Screen.Contains("-- menu --"); i++)
            {
                Phone.Command("menu");
                Thread.Sleep(300);
                if (i == 10) See("-- menu --", 0);
            }
            Tap(entry);
            var until = DateTime.UtcNow.AddMilliseconds(20000);
            while (Phone.Screen.Contains("-- menu --"))
            {
                if (DateTime.UtcNow > until) throw new TimeoutException("the menu stays open:\n" + Phone.Screen);
                Thread.Sleep(30);
            }
        }

        /// <summary>Registers a package as the user does with "URL読込".</summary>
        protected void RegisterUrl(string url)
        {
            Menu("URL読込");
            Tap("entry:", url);
            Tap("[読込]");
            See("URL読込に成功しました");
            Tap("OK");
            See("== ≡ DMVホーム");
            See("(pull to refresh)");
        }

        public virtual void Dispose()
        {
            Phone?.Dispose();
            Server?.StopAsync().Wait();
        }
    }
}
