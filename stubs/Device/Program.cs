// The device's console (host's part of the Android stand-in): boots the app, prints its screen and
// reads one command a line from the keyboard or a piped file; the app's own log goes to a file.
using System;
using System.IO;
using System.Reflection;
using Android.App;

namespace Device
{
    static class Program
    {
        static int Main(string[] args)
        {
            // --app PATH runs another app assembly than Garrino.Mobile.
            var app = args.Length == 2 && args[0] == "--app" ? Assembly.LoadFrom(args[1]) : Assembly.Load("Garrino.Mobile");
            var screen = Console.Out;
            var log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "android", "logcat.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            Console.SetOut(new StreamWriter(log, false) { AutoFlush = true });
            screen.WriteLine($"Device: {app.GetName().Name} (app log: {log})");
            screen.WriteLine("commands: click ID [N], type ID TEXT, select ID N, ok, cancel, back, wait, quit");

            var phone = new Phone(app);
            try { phone.Boot(); }
            catch (DeviceException e) { screen.WriteLine("error: " + e.Message); return 1; }
            screen.Write(phone.Run("wait"));
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                if (Console.IsInputRedirected) screen.WriteLine("> " + line);
                if (line == "quit") break;
                screen.Write(phone.Run(line));
                if (ActivityThread.Top == null) break;
            }
            return 0;
        }
    }
}
