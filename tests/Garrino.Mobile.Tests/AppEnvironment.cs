using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garrino.Mobile.Tests
{
    // The app keeps its SQLite file and document databases in the user's local data folder:
    // every test run gets a fresh one.
    static class AppEnvironment
    {
        public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "garrino-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Path.Combine(DataHome, ".local", "share"));
            Environment.SetEnvironmentVariable("HOME", DataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(DataHome, ".local", "share"));
        }
    }
}
