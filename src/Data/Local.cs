/*
 * Opens one shared SQLite connection to appdb.db3 in the local application data folder, creating
 * it on the first read of Instance. That first read also sets up the table for each listed
 * controller type, and the controllers reach their rows through this instance. If creating a table
 * throws, the table is dropped and created again, so its stored rows are lost.
 */
using Garrino.Mobile.Controllers;
using SQLite;

namespace Garrino.Mobile.Data
{
    /// <summary>
    /// Clase para acceder a nuestra sqlite e insertar transacciones
    /// </summary>
    public class Local : SQLiteConnection
    {
        /// <summary>
        /// Holds the connection once it is built; the getter checks it for null, so the setup block
        /// runs only on the first access.
        /// </summary>
        private static Local instance;

        /// <summary>
        /// storeDateTimeAsTicks is passed through to SQLiteConnection and decides how DateTime
        /// columns are stored.
        /// </summary>
        public Local(string databasePath, bool storeDateTimeAsTicks = true) : base(databasePath, storeDateTimeAsTicks)
        {
            
       
        }

        /// <summary>
        /// Instancia del manejador local
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static Local Instance
        {
            get
            {
                if (instance == null)
                {
                    var folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);


                    var path = System.IO.Path.Combine(folderPath, "appdb.db3");
                    // Assigned before the tables are set up, because CreateOrReplaceTable works
                    // through this static field.
                    instance = new Local(path);

                    
                    // Inicializacion de cada una de las tablas de nuestra local db
                    CreateOrReplaceTable<AddressController>();
                    CreateOrReplaceTable<BranchController>();
                    CreateOrReplaceTable<CartController>();
                    CreateOrReplaceTable<CartProductController>();
                    CreateOrReplaceTable<CatalogController>();
                    CreateOrReplaceTable<CategoryController>();
                    CreateOrReplaceTable<NotificationController>();
                    CreateOrReplaceTable<OrderController>();
                    CreateOrReplaceTable<OrderItemController>();
                    CreateOrReplaceTable<OrderProductController>();
                    CreateOrReplaceTable<OrderTrackController>();
                    CreateOrReplaceTable<ProductController>();
                    CreateOrReplaceTable<RegistryKeyController>();
                    CreateOrReplaceTable<UserPreferencesController>();
                    CreateOrReplaceTable<UserSessionController>();
                    CreateOrReplaceTable<SaldoFavorController>();
                    CreateOrReplaceTable<PaqueteriaController>();
                    CreateOrReplaceTable<BucketController>();
                    CreateOrReplaceTable<BucketRegistroController>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Crear o remplazar la tabla correspondiente
        /// </summary>
        private static void CreateOrReplaceTable<T>() {

            try
            {
                // sqlite-net's CreateTable also adds new columns to an existing table; if it
                // throws, the code falls back to dropping and recreating the table.
                instance.CreateTable<T>();
           
            }
            catch (System.Exception ex )
            {
                System.Console.WriteLine(ex);
        
                instance.DropTable<T>();
                instance.CreateTable<T>();
           

            }

        }
    }
}
