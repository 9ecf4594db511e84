// Stand-in for the phone's host: switches the device on with the head installed (app data in --data DIR,
// or PELRIMEX_DEVICE_DATA, default .device/phone; --link URL starts the app by opening that link), then passes each line of standard input to it until quit/EOF.
using System;
using System.IO;
using Android.Host;

static class Program
{
    static int Main(string[] args)
    {
        string data = Environment.GetEnvironmentVariable("PELRIMEX_DEVICE_DATA") ?? Path.Combine(".device", "phone"), link = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--sdk" && i + 1 < args.Length) Phone.SdkInt = int.Parse(args[++i]);
            else if (args[i] == "--link" && i + 1 < args.Length) link = args[++i];
            else { Console.Error.WriteLine("usage: Device [--data DIR] [--sdk N] [--link URL]"); return 2; }
        }
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        using var phone = Phone.Boot(typeof(PelriMex.Droid.SplashActivity).Assembly, data, null, link);
        string line;
        while (Phone.Current == phone && (line = Console.In.ReadLine()) != null)
        {
            try { phone.Command(line); }
            catch (Exception e) { Console.WriteLine("? " + (e.InnerException ?? e).Message); }
        }
        return 0;
    }
}
