/*
 * Each instance opens one local Couchbase Lite database by name and replicates it with a Sync
 * Gateway; the counter, the offline flag, the secondary-bucket list, the credentials and the
 * events are static, so all instances share them. StartReplicationAsync opens the database lazily,
 * builds the replicator and routes status changes to OnReplicatorUpdate. OnReplicatorUpdate raises
 * the static events and, on Stopped, hands off to BucketTerminoSincronizado to count the bucket.
 * IniciarBucketSincronizado must run before any replicator reports status, because both status
 * methods read the list without a null check.
 */
using Couchbase.Lite;
using Couchbase.Lite.Sync;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Garrino.Mobile.CouchBase
{
    /// <summary>
    /// Clase que sirve para el manejo de BucketsSecundarios
    /// </summary>
    public class DatabaseManager
    {

        /// <summary>
        /// Only the name is stored here; the database itself is opened later by GetDataBase or
        /// IniciarDataBase.
        /// </summary>
        public DatabaseManager(string nombre)
        {
            nombreDB = nombre;
        }

        /// <summary>
        /// Holds Base64 text of the gateway base URL. StartReplicationAsync decodes it as UTF-8 and
        /// resolves the database name against it, so a base without a trailing slash has its last
        /// path segment replaced by the name.
        /// </summary>
        readonly string uriGateway ="";

        private Database database;
        private string nombreDB;
        private Replicator replicator;
        private ListenerToken replicatorListenerToken;

        /// <summary>
        /// Raised by every instance when its replicator stops; the sender is the database name.
        /// </summary>
        public static event EventHandler BucketSincronizado;

        /// <summary>
        /// Raised with a null sender when a listed secondary bucket stops, whether or not it was
        /// offline.
        /// </summary>
        public static event EventHandler BucketSecundarioSincronizado;

        /// <summary>
        /// The sender is a boxed bool: true when a listed secondary bucket goes Offline, false when
        /// it turns Busy.
        /// </summary>
        public static event EventHandler BucketSecundarioEstatus;

        

        /// <summary>
        /// Counts listed secondary buckets that stopped while IsOffline was false. Total is fixed
        /// at 1, and IniciarBucketSincronizado registers one name.
        /// </summary>
        public static int Sincronizado { get; set; } = 0;
        public static int Total { get => 1; }

        /// <summary>
        /// Usuario que utiliza couchbase
        /// </summary>
        public static string User { get; set; }

        /// <summary>
        /// Codigo que utiliza couchbase
        /// </summary>
        public static string Codigo { get; set; }

        //Declaracion de bucket Secundarios, para contador de sincronizacion
        static System.Collections.Generic.List<string> bucketsSecundarios;

        //Variable para manejar si la sincronizacion es Offline u error al acceder el bucket
        public static bool IsOffline { get; set; } = false;


        /// <summary>
        /// Calling this again replaces the list and resets the counter to 0.
        /// </summary>
        public static void IniciarBucketSincronizado()
        {

            bucketsSecundarios = new System.Collections.Generic.List<string>();

            bucketsSecundarios.Add("producto");

            Sincronizado = 0;
        }

        

        /// <summary>
        /// Creates the database on first use and then returns the same instance until Dispose
        /// clears it. The result is an already completed task, so awaiting it does not yield.
        /// </summary>
        public Task<Database> GetDataBase()
        {
            if (database == null)
            {
                database = new Database(nombreDB);
            }                

            return Task.FromResult(database);
        }

        /// <summary>
        /// Opens the database just as GetDataBase does, but returns nothing, for callers that need
        /// no Task.
        /// </summary>
        public void IniciarDataBase()
        {

            if (database == null)
            {
                database = new Database(nombreDB);
            }

        }

        /// <summary>
        /// Returns null if the database was never opened, or if Dispose has run since.
        /// </summary>
        public Database GetLocalDataBase()
        {
            return database;
        }

        /// <summary>
        /// Null channels leave the channel filter unset. Otherwise each name gets the "channel."
        /// prefix, so {"a","b"} becomes {"channel.a","channel.b"}. Credentials come from the static
        /// User and Codigo at call time. Any exception, such as bad Base64 or a bad URI, is written
        /// to the console with the database name and swallowed, so the returned task still
        /// completes.
        /// </summary>
        public async Task StartReplicationAsync(string[] channels, ReplicatorType replicationType = ReplicatorType.Pull, bool continuous = false)
        {

            try
            {
                Database database = await GetDataBase();

                var url = new Uri(Encoding.UTF8.GetString(Convert.FromBase64String(uriGateway)));
                var target = new URLEndpoint(new Uri(url, nombreDB));
                var config = new ReplicatorConfiguration(database, target)
                {
                    ReplicatorType = replicationType,
                    Continuous = continuous,
                    Authenticator = new BasicAuthenticator(User, Codigo)
                };

                config.Channels = channels?.Select(x => "channel." + x).ToArray();

                // Detaches the listener from the previous replicator and stops it before replacing
                // it, so the old replicator no longer calls OnReplicatorUpdate.
                StopReplication();
                replicator = new Replicator(config);
                replicatorListenerToken = replicator.AddChangeListener(OnReplicatorUpdate);
                replicator.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex + " " + nombreDB);
            }

        }

        public void OnReplicatorUpdate(object sender, ReplicatorStatusChangedEventArgs e)
        {


            var status = e.Status;

            switch (status.Activity)
            {
                case ReplicatorActivityLevel.Busy:
                    
                    

                    // Only names in bucketsSecundarios change the shared IsOffline flag and raise
                    // BucketSecundarioEstatus.
                    if (bucketsSecundarios.Any(p=> p == nombreDB))
                    {
                        IsOffline = false;                        
                        BucketSecundarioEstatus?.Invoke(false, null);
                    }
                                        

                    Console.WriteLine("CBStatus Busy transferring data.");
                    break;
                case ReplicatorActivityLevel.Connecting:
                    Console.WriteLine("CBStatus Connecting to Sync Gateway.");
                    break;
                case ReplicatorActivityLevel.Idle:
                    Console.WriteLine("CBStatus Replicator in idle state.");
                    break;
                case ReplicatorActivityLevel.Offline:

                    if (bucketsSecundarios.Any(p => p == nombreDB))
                    {
                        IsOffline = true;
                        BucketSecundarioEstatus?.Invoke(true, null);
                    }                    

                    Console.WriteLine("CBStatus Replicator in offline state.");
                    break;
                case ReplicatorActivityLevel.Stopped:
                    Console.WriteLine("CBStatus Completed syncing documents.");                    
                    break;
                default:
                    Console.WriteLine("CBStatus otro: " + status.Activity.ToString());
                    break;
            }

            // On Stopped, BucketSincronizado is raised before the secondary counter is updated.
            if (status.Activity == Couchbase.Lite.Sync.ReplicatorActivityLevel.Stopped)
            {
                Console.WriteLine("CBStatus All documents synced " + nombreDB);
                BucketSincronizado?.Invoke(nombreDB, null);
                BucketTerminoSincronizado();
            }


            // Both values are compared as reported, so 0 of 0 also logs as synced.
            if (status.Progress.Completed == status.Progress.Total)
            {
                Console.WriteLine("CBStatus Sincronizado pero buscando " + nombreDB);
            }
            else
            {
                Console.WriteLine($"CBStatus Documents {status.Progress.Total - status.Progress.Completed} still pending sync en " + nombreDB);
            }

        }
        //Metodo que valida y suma bucket secundarios para el contador de bucket sincronizados
        public void BucketTerminoSincronizado()
        {
            // A bucket that stops while offline is not counted, but listeners still get the event
            // so they can react to it.
            if (bucketsSecundarios.Any(p => p == nombreDB))
            {
                if (!IsOffline)
                {
                    Sincronizado++;
                }

                BucketSecundarioSincronizado?.Invoke(null, null);
            }

        }

        /// <summary>
        /// Both calls are null-safe. The replicator field stays set, so Dispose can still wait for
        /// it and dispose it.
        /// </summary>
        public void StopReplication()
        {
            replicator?.RemoveChangeListener(replicatorListenerToken);
            replicator?.Stop();
        }

        /// <summary>
        /// Stops replication, waits for the replicator, disposes it, then closes the database.
        /// Clearing the field lets a later GetDataBase reopen the database.
        /// </summary>
        public void Dispose()
        {
            if (replicator != null)
            {

                StopReplication();

                // Blocks the calling thread until the replicator reports Stopped.
                while (replicator.Status.Activity != ReplicatorActivityLevel.Stopped)
                {

                }
                replicator.Dispose();
            }

            database?.Close();
            database = null;
        }
    }
}
