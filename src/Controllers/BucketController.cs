using System;
using System.Linq;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using static Garrino.Mobile.CouchBase.DatabaseManager;

namespace Garrino.Mobile.Controllers
{
    /// <summary>
    /// Stores one sync version per BucketId in the "bucket" document database, with a parallel
    /// SQLite table.
    /// </summary>
    public class BucketController : Bucket
    {
        private static string nombreDB = "bucket";
        private static DatabaseManager databaseManager;

        /// <summary>
        /// Funcion que inicializa la base de datos de buckets
        /// </summary>
        public static void InicializarBucket()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
        }

        /// <summary>
        /// Obtiene un bucket con el id especificado; si no existe lo crea con version 0
        /// </summary>
        /// <param name="bucketId">Id del bucket</param>
        /// <returns>Bucket</returns>
        public static Bucket GetBucket(int bucketId)
        {
            var _Bucket = new Bucket();

            // Get the database.
            var collection = databaseManager.GetLocalDataBase();


            var query = QueryBuilder.Select(SelectResult.All())
            .From(DataSource.Database(collection))
            .Where(Expression.Property("BucketId")
            .EqualTo(Expression.Int(bucketId)));

            // Run the query.
            var result = query.Execute().AllResults();
            // Query the resulset.

            if (result.Count > 0)
            {
                // SetBucket returns null when the nested dictionary is missing, so callers can
                // receive null here.
                _Bucket = SetBucket(result[0]);
            }
            else
            {
                // Create a new document (i.e. a record) 
                MutableDocument documentBucket = new MutableDocument();
                // Store the document’s properties
                documentBucket.SetInt("BucketId", bucketId);
                documentBucket.SetInt("Version",0);


                _Bucket.BucketId = bucketId;
                _Bucket.Version = 0;

                // Save the document to the database
                collection.Save(documentBucket);


            }

            return _Bucket;
        }

        /// <summary>
        /// Guarda un bucket en CouchBase
        /// </summary>
        public static void Save(Bucket bucket)
        {

            // Get the database (and create it if it doesn’t exist).
            var collection = databaseManager.GetLocalDataBase();
            //Verificar si existe un registro del mismo id lo borra
            // Create a query to fetch all documents
            var query = QueryBuilder.Select(SelectResult.Expression(Meta.ID))
            .From(DataSource.Database(collection))
            .Where(Expression.Property("BucketId")
            .EqualTo(Expression.Int(bucket.BucketId))
            );

            // Run the query.
            var result = query.Execute().AllResults();
            if (result.Count > 0)
            {
                foreach (var data in result)
                {
                    var documentId = data.GetString(0);
                    //Obtiene el registro a borrar
                    Document document = collection.GetDocument(documentId);
                    if (document != null)
                    {
                        //Borra el registro
                        collection.Delete(document);
                    }
                }

            }
            // Create a new document (i.e. a record) 
            MutableDocument documentBucket = new MutableDocument();
            // Store the document’s properties
            documentBucket.SetInt("BucketId", bucket.BucketId);
            documentBucket.SetInt("Version", bucket.Version);
            // Save the document to the database
            collection.Save(documentBucket);
        }
        /// <summary>
        /// Creates and stores a Version 0 row on first access; any exception gives null.
        /// </summary>
        public static BucketController GetLocalDataForId(int bucketId)
        {
            try
            {
                var buckets = Local.Instance.Table<BucketController>().ToList();
                var bucket = buckets.Where(p => p.BucketId == bucketId).FirstOrDefault();

                //Si no existe en la base local, crea uno nuevo
                if (bucket == null)
                {
                    bucket = new BucketController{
                        BucketId= bucketId,
                        Version=0
                    };
                    bucket.SaveLocal();
                    return bucket;
                }
                else
                {
                    return bucket;
                }
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.Message);
                return null;
            }

        }
        public void SaveLocal()
        {
            Local.Instance.InsertOrReplace(this);

        }

        public void DeleteLocal()
        {
            Local.Instance.Delete(this);

        }
        /// <summary>
        /// Transforma el resultSet a un objeto de tipo Bucket
        /// </summary>
        private static Bucket SetBucket(Result result)
        {
            // The dictionary key must match the database name used by DatabaseManager.
            DictionaryObject dictionaryObject = result.GetDictionary(nombreDB);

            if (dictionaryObject != null)
            {
                var bucket = new Bucket
                {
                    BucketId = dictionaryObject.GetInt("BucketId"),
                    Version = dictionaryObject.GetInt("Version"),

                };

                return bucket;
            }
            else
            {
                return null;
            }
        }
    }
}
