using System;
using System.IO;
using Garrino.Mobile.Controllers;
using SQLite;

namespace Garrino.Mobile.Data
{
    /// <summary>
    /// SQLite Conection Context Class
    /// </summary>
    public class LocalAsync : SQLiteAsyncConnection
    {
        /// <summary>
        /// Singleton variable
        /// </summary>
        private static LocalAsync instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalAsync" /> class
        /// </summary>
        /// <param name="databasePath">Path of the conection file</param>
        /// <param name="storeDateTimeAsTicks">value to store time as ticks</param>
        public LocalAsync(string databasePath, bool storeDateTimeAsTicks = true) : base(databasePath, storeDateTimeAsTicks)
        {
        }

        /// <summary>
        /// Gets singleton property that instantiates the class and returns his object, also creates the database tables
        /// </summary>
        public static LocalAsync Instance
        {
            // Synchronized: concurrent first calls wait for the one connection and its tables.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get
            {
                if (instance == null)
                {
                    var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "appdbasync.db3");
                    // storeDateTimeAsTicks defaults to true. Changing it alters how existing
                    // DateTime columns are read back.
                    instance = new LocalAsync(path);
                    // Both tables are set up synchronously before the first caller gets the
                    // instance. This blocks the calling thread on the first access.
                    CreateOrReplaceTableBucket();
                    CreateOrReplaceTableBucketRegistros();
                }

                return instance;
            }
        }
        /// <summary>
        /// Create the Bucket table in the database and if that fails, it will replace it (overwrite)
        /// </summary>
        private static void CreateOrReplaceTableBucket()
        {
            try
            {
                // CreateTableAsync also migrates an existing table by adding missing columns. The
                // catch handles the cases where that fails.
                instance.CreateTableAsync<BucketController>().Wait();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Dropping the table deletes all of its cached rows. The table is treated as a
                // rebuildable cache.
                instance.DropTableAsync<BucketController>().Wait();
                instance.CreateTableAsync<BucketController>().Wait();
            }
        }

        /// <summary>
        /// Create the BucketRegistro table in the database and if that fails, it will replace it (overwrite)
        /// </summary>
        private static void CreateOrReplaceTableBucketRegistros()
        {
            try
            {
                // Same rule as the Bucket table: if the create fails, the table is dropped and
                // rebuilt empty.
                instance.CreateTableAsync<BucketRegistroController>().Wait();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // If the drop or the second create also fails, the exception escapes from the
                // Instance getter, and instance is left set, so setup is not retried on the next
                // access.
                instance.DropTableAsync<BucketRegistroController>().Wait();
                instance.CreateTableAsync<BucketRegistroController>().Wait();
            }
        }
    }
}
