using System;
using System.Collections.Generic;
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
    /// Records which RegistroId values were handled per bucket, in the "bucketRegistro" document
    /// database and, separately, in SQLite.
    /// </summary>
    public class BucketRegistroController : BucketRegistro
    {
        private static string nombreDB = "bucketRegistro";
        private static DatabaseManager databaseManager;
        /// <summary>
        /// Funcion que inicializa la base de datos de registros de bucket
        /// </summary>
        public static void InicializarBucket()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
        }
        /// <summary>
        /// Returns the records for one BucketId, or an empty list when none exist.
        /// </summary>
        public static List<BucketRegistro> Get(Models.Bucket bucket, bool reintentar = true)
        {

            // Get the database (and create it if it doesn’t exist).
            var collection = databaseManager.GetLocalDataBase();
            try
            {
                List<BucketRegistro> _ListaBucket = new List<BucketRegistro>();


                var query = QueryBuilder.Select(SelectResult.All())
                .From(DataSource.Database(collection))
                .Where(Expression.Property("BucketId")
                .EqualTo(Expression.Int(bucket.BucketId)));

                // Run the query.
                var result = query.Execute().AllResults();
                // Query the resulset.

                if (result.Count > 0)
                {
                    foreach (var data in result)
                    {
                        var registro = SetBucketRegistro(data);
                        if (registro != null)
                        {
                            _ListaBucket.Add(registro);
                        }
                    }
                }
                return _ListaBucket;

            }
            catch (Exception ex)
            {
                // On any failure the database is closed, reopened and the query retried once; a
                // failure that persists is thrown to the caller.
                System.Console.Write(ex.Message);
                if (!reintentar) throw;
                collection.Close();
                InicializarBucket();
                return Get(bucket, false);
            }
        }

        /// <summary>
        /// Guarda un registro de bucket en CouchBase
        /// </summary>
        public static void Save(Garrino.Mobile.Models.BucketRegistro bucket, bool reintentar = true)
        {

            // Get the database (and create it if it doesn’t exist).
            var collection = databaseManager.GetLocalDataBase();
            // Deletes every document with the same BucketId and RegistroId before inserting, so at
            // most one copy remains afterwards.
            try
            {
                //Verificar si existe un registro del mismo id lo borra
                // Create a query to fetch all documents
                var query = QueryBuilder.Select(SelectResult.Expression(Meta.ID))
                .From(DataSource.Database(collection))
                .Where(Expression.Property("BucketId")
                .EqualTo(Expression.Int(bucket.BucketId))
                .And(Expression.Property("RegistroId")
                .EqualTo(Expression.String(bucket.RegistroId)))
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
                MutableDocument documentRegistro = new MutableDocument();
                // Store the document’s properties
                documentRegistro.SetInt("BucketId", bucket.BucketId);
                documentRegistro.SetString("RegistroId", bucket.RegistroId);



                // Save the document to the database
                collection.Save(documentRegistro);
            }
            catch (Exception ex)
            {
                // Same close, reopen and single retry as Get.
                System.Console.Write(ex.Message);
                if (!reintentar) throw;
                collection.Close();
                InicializarBucket();
                Save(bucket, false);
            }

        }
        /// <summary>
        /// Loads the whole table and filters in memory; returns null rather than an empty list when
        /// reading fails.
        /// </summary>
        public static List<BucketRegistroController> GetLocalDataForId(int bucketId)
        {
            try
            {
                return Local.Instance.Table<BucketRegistroController>().ToList().Where(p => p.BucketId == bucketId).ToList();
            }
            catch (Exception ex)
            {

                return null;
            }

        }
        /// <summary>
        /// Returns null both when nothing matches and when reading fails.
        /// </summary>
        public static BucketRegistroController GetLocalDataForId(int bucketId, string registroId)
        {
            try
            {
                return Local.Instance.Table<BucketRegistroController>().ToList().Where(p => p.BucketId == bucketId && p.RegistroId == registroId).FirstOrDefault();
            }
            catch (Exception ex)
            {

                return null;
            }

        }
        /// <summary>
        /// Borra el registro de la base de datos
        /// </summary>
        public void Delete(bool reintentar = true)
        {

            // Get the database (and create it if it doesn’t exist).
            var collection = databaseManager.GetLocalDataBase();
            try
            {
                //Verificar si existe un registro del mismo id lo borra
                // Create a query to fetch all documents
                var query = QueryBuilder.Select(SelectResult.Expression(Meta.ID))
                .From(DataSource.Database(collection))
                .Where(Expression.Property("BucketId")
                .EqualTo(Expression.Int(BucketId))
                .And(Expression.Property("RegistroId")
                .EqualTo(Expression.String(RegistroId)))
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
            }
            catch (Exception ex)
            {
                // Same close, reopen and single retry, calling Delete again on this instance.
                System.Console.Write(ex.Message);
                if (!reintentar) throw;
                collection.Close();
                InicializarBucket();
                Delete(false);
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
        /// Transforma el resultSet a un objeto de tipo BucketRegistro
        /// </summary>
        private static Models.BucketRegistro SetBucketRegistro(Result result)
        {
            // Reads under the nested "bucketRegistro" key that SelectResult.All() produces.
            DictionaryObject dictionaryObject = result.GetDictionary(nombreDB);

            if (dictionaryObject != null)
            {
                var bucket = new Models.BucketRegistro
                {
                    BucketId = dictionaryObject.GetInt("BucketId"),
                    RegistroId = dictionaryObject.GetString("RegistroId"),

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
