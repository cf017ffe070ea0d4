// Plain stand-in of the device-side libraries for running the app here: Firebase (analytics and
// crashlytics log to the console, messaging gives this device's token), FFImageLoading (records
// what an ImageView shows) and Plugin.Media (the camera and the gallery give a blank picture).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp Instance { get; } = new FirebaseApp();
        public string Name => "[DEFAULT]";
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();
        public static FirebaseAnalytics GetInstance(Context context) => instance;

        public void LogEvent(string name, Bundle parameters) =>
            Console.WriteLine($"[analytics] {name} {string.Join(", ", parameters?.Map.Select(p => $"{p.Key}={p.Value}") ?? Enumerable.Empty<string>())}");
        public void SetUserId(string id) => Console.WriteLine($"[analytics] user id {id}");
        public void SetUserProperty(string name, string value) => Console.WriteLine($"[analytics] user property {name}={value}");

        public class Event
        {
            public const string ScreenView = "screen_view";
        }

        public class Param
        {
            public const string ScreenClass = "screen_class";
            public const string ScreenName = "screen_name";
        }
    }
}

namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();
        public void SetUserId(string identifier) => Console.WriteLine($"[crashlytics] user id {identifier}");
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        // This device's token: made once, then kept in the device's private storage.
        public Task<string> GetToken()
        {
            var dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "android");
            var file = Path.Combine(dir, "firebase-token");
            lock (Instance)
            {
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(file, Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"));
                }
                return Task.FromResult(File.ReadAllText(file));
            }
        }
    }

    public class FirebaseMessagingService : Android.App.Service { }
}

namespace FFImageLoading
{
    public interface IImageService
    {
        TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null);
        TaskParameter LoadFile(string filepath);
    }

    public class ImageService : IImageService
    {
        public static IImageService Instance { get; } = new ImageService();
        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null) => new TaskParameter(url, false);
        public TaskParameter LoadFile(string filepath) => new TaskParameter(filepath, true);
    }

    // What to load; Into records it on the ImageView (a file that isn't there is an error).
    public class TaskParameter
    {
        readonly string source;
        readonly bool file;
        Action<Exception> error;

        internal TaskParameter(string source, bool file) { this.source = source; this.file = file; }

        /// <summary>
        /// Width, height and upscaling are ignored in this stub and the picture is never resized,
        /// whereas FFImageLoading downsamples the decoded image to them.
        /// </summary>
        public TaskParameter DownSample(int width = 0, int height = 0, bool allowUpscale = false) => this;
        public TaskParameter DownSampleInDip(int width = 0, int height = 0, bool allowUpscale = false) => this;
        public TaskParameter Error(Action<Exception> action) { error = action; return this; }

        /// <summary>
        /// In this stub this runs synchronously and only records the source, so a URL never reaches
        /// the Error callback; FFImageLoading loads and decodes in the background and reports a
        /// failed download there too.
        /// </summary>
        public void Into(ImageView imageView)
        {
            if (file && !File.Exists(source)) error?.Invoke(new FileNotFoundException("No image file", source));
            else imageView.ImageSource = source;
        }
    }
}

namespace FFImageLoading.Cache { public class Placeholder { } }
namespace FFImageLoading.Config { public class Placeholder { } }
namespace FFImageLoading.Transformations { public class Placeholder { } }

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Abstractions.IMedia Current { get; } = new Abstractions.Media();
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class PickMediaOptions { }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public void Dispose() { }
    }

    // The device's camera and gallery: each gives a new blank (white) picture in Pictures/.
    sealed class Media : IMedia
    {
        /// <summary>
        /// Always gives a picture in this stub, whereas Plugin.Media gives null when the user
        /// cancels the camera or the gallery, so a caller's branch for that case never runs here.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) =>
            Task.FromResult(Picture(options?.Directory, options?.Name ?? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.jpg"));

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) =>
            Task.FromResult(Picture(null, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}.png"));

        static MediaFile Picture(string folder, string name)
        {
            var dir = Android.OS.Environment.Storage(System.IO.Path.Combine(Android.OS.Environment.DirectoryPictures, folder ?? ""));
            var path = System.IO.Path.Combine(dir, name);
            File.WriteAllBytes(path, BlankPng(64, 64));
            return new MediaFile(path);
        }

        static byte[] BlankPng(int width, int height)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            void Chunk(string type, byte[] data)
            {
                var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                png.Write(Be(data.Length));
                png.Write(body);
                png.Write(Be((int)Crc(body)));
            }
            var header = Be(width).Concat(Be(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray();
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = 0; y < height; y++)
                {
                    z.WriteByte(0);
                    z.Write(Enumerable.Repeat((byte)255, width * 3).ToArray());
                }
            Chunk("IHDR", header);
            Chunk("IDAT", raw.ToArray());
            Chunk("IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static uint Crc(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
