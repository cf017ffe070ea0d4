/*
 * Downloads changed records for each data bucket from the server and mirrors them into local
 * Couchbase Lite databases. Sincronizar runs SincronizarDB on a background worker. SincronizarDB
 * fetches the bucket's changed ids and new version, stores unseen ids as pending BucketRegistro
 * records, saves the bucket, and hands the pending list to GetRegistrosBucket. GetRegistrosBucket
 * posts the ids in pages of paginacion through GetRegistrosBucketRemote, which passes the JSON
 * reply to the Save method for that bucket id; that method replaces the matching documents and
 * deletes their pending records. Static fields hold the page size, the bucket 1 counters and the
 * status for every bucket and call.
 */
using System;
using SQLite;
using System.Linq;
using Newtonsoft.Json;
using Garrino.Mobile.Models;
using Garrino.Mobile.Data;
using Android.OS;
using System.Collections.Generic;
using Garrino.Mobile.Controllers;
using System.ComponentModel;
using Couchbase.Lite.Query;
using Couchbase.Lite;
using Garrino.Mobile.Models.Ecommerce;
using Garrino.Mobile.Models.ProductsModel;

namespace Garrino.Mobile.CouchBase
{
    /// <summary>
    /// Static coordinator with no instance state; everything it tracks lives in the static fields
    /// and properties below, so concurrent bucket syncs read and write the same values.
    /// </summary>
    public class Sincronizador
    {
        /// <summary>
        /// Number of pending ids sent per POST. Starts at 50 and is overwritten by the Paginacion
        /// value of each successful bucket response, so the last server reply sets the page size
        /// for every bucket still paging.
        /// </summary>
        private static int paginacion = 50;

        /// <summary>
        /// This is the total number of product records to download. It is set once from the pending
        /// list when bucket 1 starts, and lowered by the ids the server leaves out of a page.
        /// </summary>
        public static int ProductosPendientes { get; set; } = 0;
        /// <summary>
        /// Incremented once per product document saved by SaveProducto. Compared with
        /// ProductosPendientes to decide when bucket 1 is Sincronizado and to compute the
        /// percentage text.
        /// </summary>
        public static int ProductosDescargados { get; set; } = 0;

        /// <summary>
        /// Set the first time bucket 1 is processed, so ProductosPendientes is only taken from that
        /// first pending list and later bucket 1 runs do not replace the total.
        /// </summary>
        public static bool BucketProductoInciado { get; set; } = false;

        /// <summary>
        /// Status reported for bucket 1 only. It moves to Desconexion when a bucket 1 request or
        /// save fails, and back to Sincronizado when the downloaded count reaches the pending total
        /// or nothing is pending.
        /// </summary>
        public static EstatusSincronizadorEnum EstatusSync { get; set; } = EstatusSincronizadorEnum.Sincronizado;



        /// <summary>
        /// Raised with the bucket id (a boxed int) as sender and null args whenever a bucket stops,
        /// whether it finished or failed, so listeners cannot treat it as success on its own.
        /// </summary>
        public static event EventHandler BucketSincronizado;
        /// <summary>
        /// Raised through NotificarProgreso with the current EstatusSync as sender, once per saved
        /// product and at each status change for bucket 1.
        /// </summary>
        public static event EventHandler ProductoSync;

        /// <summary>
        /// Returns at once; the bucket travels as the worker argument and is unpacked again in
        /// SincronizarDB.
        /// </summary>
        public static void Sincronizar(Bucket bucket)
        {            

            var worker = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };

            worker.DoWork += SincronizarDB;

            worker.RunWorkerAsync(bucket);
        }

        /// <summary>
        /// Because this DoWork handler is async void, the worker's DoWork ends at the first await
        /// and the rest of the sync continues inside the request callback, on whatever thread
        /// RequestString calls it from.
        /// </summary>
        public static async void SincronizarDB(object sender, DoWorkEventArgs args)
        {
            Bucket bucket = (Bucket)(args.Argument);
            
            try
            {
                // The configured URL is a template; with BucketId 3 and Version 12, the {bucketId}
                // and {version} tokens become 3 and 12, so the server returns only changes newer
                // than the stored version.
                string url = Data.Remote.Instance.SincronizadorGetSincronizar;

                url = url.Replace("{bucketId}", bucket.BucketId.ToString()).Replace("{version}", bucket.Version.ToString());
                var headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };

                await Data.Remote.Instance.RequestString("GET", url, headers, null, (requestStatus, response, error) =>
                {
                    ActualizacionBucket actualizacionBucket = new ActualizacionBucket();
                    // Pending ids are loaded before the status is checked, so ids left over from
                    // an earlier interrupted run are still downloaded even when this change
                    // request fails.
                    List<BucketRegistro> registrosPendientes = Garrino.Mobile.Controllers.BucketRegistroController.Get(bucket);

                    if (requestStatus == RequestStatusEnum.Success)
                    {
                        actualizacionBucket = JsonConvert.DeserializeObject<ActualizacionBucket>(response);
                        // The server sets the page size and the new version; the version is
                        // persisted by the Save call below, so the next run asks only for later
                        // changes.
                        paginacion = actualizacionBucket.Paginacion;
                        bucket.Version = actualizacionBucket.Version;

                        if (!String.IsNullOrEmpty(actualizacionBucket.Cambios))
                        {                            
                            // Each id from Cambios is added only if the bucket does not already
                            // hold it as pending. With pending id "7" in bucket 2 and changes "7"
                            // and "8", only "8" is saved.
                            actualizacionBucket.Cambios.DivideByPipeList().ForEach(cambio =>
                            {                                
                                // The controller instance doubles as the pending record: it is
                                // saved through the controller and also added to the
                                // List<BucketRegistro> used for the download.
                                var registroNuevo = new Controllers.BucketRegistroController() { BucketId = bucket.BucketId, RegistroId = cambio };

                                if (!registrosPendientes.Any(p=>p.BucketId == registroNuevo.BucketId && p.RegistroId == registroNuevo.RegistroId))
                                {
                                    Garrino.Mobile.Controllers.BucketRegistroController.Save(registroNuevo);
                                    // Adding to the in-memory list also stops the same id from
                                    // being saved twice when it repeats within one Cambios value.
                                    registrosPendientes.Add(registroNuevo);
                                }
                            });

                            
                        }

                        // Only reached on success, so a failed request leaves the stored version
                        // unchanged and the same changes are asked for again next time.
                        Garrino.Mobile.Controllers.BucketController.Save(bucket);
                    }
                    else
                    {
                        // A failed change request is only logged; the code below still downloads
                        // whatever was already pending.
                        Console.Write("\nBucket no cargado : " + bucket.BucketId.ToString() + " " + error);
                    }

                    // Sets the product total from the pending list the first time only. With 120
                    // pending products, ProductosPendientes becomes 120 and the percentage counts
                    // toward it.
                    if (bucket.BucketId == 1 && !BucketProductoInciado)
                    {
                        BucketProductoInciado = true;
                        //Productos cargados = 0, pendiente por cargar = total de registros
                        ProductosPendientes = registrosPendientes.Count();

                    }

                    // A non-empty list starts paging at index 0; GetRegistrosBucket raises
                    // BucketSincronizado when paging ends. An empty list ends the bucket at once.
                    if (registrosPendientes.Count > 0)
                    {
                        GetRegistrosBucket(new RegistroSync
                        {
                            Registros = registrosPendientes,
                            IndiceInicio = 0
                        });
                    }
                    else
                    {
                        BucketSincronizado?.Invoke(bucket.BucketId, null);

                        // Bucket 1 with nothing pending counts as fully synced, and listeners are
                        // told right away.
                        if (bucket.BucketId == 1)
                        {
                            EstatusSync = EstatusSincronizadorEnum.Sincronizado;
                            NotificarProgreso();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                BucketSincronizado?.Invoke(bucket.BucketId, null);
                if (bucket.BucketId == 1)
                {
                    EstatusSync = EstatusSincronizadorEnum.Desconexion;
                    NotificarProgreso();
                }
            }
        }

        /// <summary>
        /// State carried between recursive page calls: the full pending list for one bucket and the
        /// index where the next page starts.
        /// </summary>
        private class RegistroSync
        {
            public int IndiceInicio { get; set; }
            public List<BucketRegistro> Registros { get; set; }
        }
        /// <summary>
        /// Requests one page, the slice from IndiceInicio of length paginacion, and asks for the
        /// next page only after this one's callback reports Success. With 120 ids and paginacion
        /// 50, pages start at 0, 50 and 100; after the third, 100 + 50 &gt;= 120 so the bucket is
        /// reported done. Any other status, including Warning from a failed local save, stops
        /// paging.
        /// </summary>
        public static void GetRegistrosBucket(object registroSync)
        {
            RegistroSync registroData = (RegistroSync)registroSync;
            var registros = registroData.Registros;
            var indexInicio = registroData.IndiceInicio;
            // ToList makes a separate list for the page, so SaveProducto can remove entries from
            // it without shifting the indexes of the full list used here.
            GetRegistrosBucketRemote(registros.Skip(indexInicio).Take(paginacion).ToList(), (respuestaStatus, mensaje) =>
            {
                if (respuestaStatus == RequestStatusEnum.Success)
                {
                    // Compared against the full list's count, not the page size, so a short last
                    // page still ends the run.
                    if ((indexInicio + paginacion) >= registros.Count)
                    {
                        // Every record in the list belongs to the same bucket, so the first one
                        // gives the bucket id.
                        BucketSincronizado?.Invoke(registros.First().BucketId, null);
                    }
                    else
                    {
                        GetRegistrosBucket(new RegistroSync
                        {
                            Registros = registros,
                            IndiceInicio = indexInicio + paginacion
                        });
                    }
                }
                else
                {
                    // A failed or Warning page ends the bucket; ids not yet downloaded stay
                    // pending for the next sync.
                    BucketSincronizado?.Invoke(registros.First().BucketId, null);
                    if (registros.First().BucketId == 1)
                    {
                        EstatusSync = EstatusSincronizadorEnum.Desconexion;
                        NotificarProgreso();
                    }
                }


            });
        }
        /// <summary>
        /// Posts the page's record ids and bucket id, then passes the JSON array in the reply to
        /// the saver for that bucket: 1 SaveProducto, 2 SaveCategoria, 3 SaveCatalogo, 4
        /// SaveTienda, 5 SaveNivel, 6 SaveParametro, 7 SavePaqueteria, 8 SaveProductoPorCatalogo.
        /// The callback gets Success only when that saver returns true.
        /// </summary>
        public static async void GetRegistrosBucketRemote(List<BucketRegistro> registros, CallbackRegistros callback)
        {
            string url = Data.Remote.Instance.SincronizadorGetRegistros;
            var headers = new Dictionary<string, string>() { { "Content-Type", "application/json" } };

            var data = new Dictionary<string, object>();
            // The list is non-empty because GetRegistrosBucket calls this only for indexes below
            // the count, as long as paginacion is positive.
            var bucketId = registros.First().BucketId;
            data = new Dictionary<string, object>
            {
                {"RegistrosId", registros.Select(p => p.RegistroId).ToList().GetStringDivedeByPipeFromList() },
                {"BucketId", bucketId }
            };

            await Data.Remote.Instance.RequestString("POST", url, headers, data, (requestStatus, response, error) =>
            {

                if (requestStatus == RequestStatusEnum.Success)
                {
                    bool sincronizado = false;
                    switch (bucketId)
                    {
                        case 6:
                            sincronizado = SaveParametro(new SaveBucket
                            {
                                Datos = response,
                                BucketId = bucketId
                            });
                            break;
                        case 4:
                            sincronizado = SaveTienda(new SaveBucket
                            {
                                Datos = response,
                                BucketId = bucketId
                            });
                            break;
                        // Products also receive the requested page so SaveProducto can detect ids
                        // the server did not return.
                        case 1:
                            sincronizado = SaveProducto(new SaveBucket
                            {
                                Datos = response,
                                BucketId = bucketId
                            }, registros);
                            break;
                        case 8:
                            sincronizado = SaveProductoPorCatalogo(new SaveBucket
                            {
                                Datos = response,
                                BucketId = bucketId
                            });
                            break;
                        case 5:
                            sincronizado = SaveNivel(new SaveBucket
                            {
                                Datos = response,
                                BucketId = bucketId
                            });
                            break;
                        case 7:
                            sincronizado = SavePaqueteria(new SaveBucket
                            {
                                Datos = response,
                                BucketId = bucketId
                            });
                            break;
                        case 3:
                            sincronizado = SaveCatalogo(new SaveBucket
                            {
                                Datos = response,
                                BucketId = bucketId
                            });
                            break;
                        case 2:
                            sincronizado = SaveCategoria(new SaveBucket
                            {
                                Datos = response,
                                BucketId = bucketId
                            });
                            break;
                    }

                    // A saver returns false as soon as any item throws. Items saved before that
                    // already had their pending records deleted, so only the rest stay pending.
                    if (sincronizado)
                    {
                        callback?.Invoke(requestStatus, "Registros guardados.");
                    }
                    else
                    {
                        // A bucket id with no case also lands here, because sincronizado stays
                        // false; GetRegistrosBucket then treats the page as failed.
                        callback?.Invoke(RequestStatusEnum.Warning, "Sin poder sincronizar en couchbase");
                    }
                }
                else
                {
                    // Network or server failure: the original status and error text are passed up
                    // unchanged.
                    callback?.Invoke(requestStatus, error);
                }


            });
        }

        /// <summary>
        /// Returns a suffix for a progress label. With 30 of 120 downloaded it gives " - 25.00%";
        /// values above 100 are capped to "100%"; with no total yet it shows the starting text
        /// instead of dividing by zero.
        /// </summary>
        public static string GetPorcentajeProductoSync()
        {
            if(ProductosPendientes ==0)
            {
                return ". Iniciando...";
            }
            else
            {
                double porcentaje = (ProductosDescargados * 100d) / ProductosPendientes;
                return " - " + ((porcentaje > 100) ? "100%" : porcentaje.ToString("##0.00") + "%");
            }
        }
        /// <summary>
        /// Reply JSON and bucket id, passed to each saver as a single object.
        /// </summary>
        private class SaveBucket
        {
            public string Datos { get; set; }
            public int BucketId { get; set; }
        }
       
        /// <summary>
        /// Each category replaces any stored document with the same "id" property; the local
        /// document id is generated by MutableDocument, so matches are found by query, deleted, and
        /// a fresh document is saved. The pending record key is bucket and id joined by "_", for
        /// example "2_15" for category 15 in bucket 2. An empty array returns true with nothing
        /// changed.
        /// </summary>
        private static bool  SaveCategoria(object registros)
        {
            SaveBucket bucket = (SaveBucket)registros;
            var registrosJson = bucket.Datos;
            var bucketId = bucket.BucketId;

            try
            {
                List<CategoriaSync> categorias = new List<CategoriaSync>();
                categorias = JsonConvert.DeserializeObject<List<CategoriaSync>>(registrosJson);

                var dataBase = CategoryController.GetDatabase();
                categorias.ForEach(item =>
                {
                    var document = new MutableDocument();

                    document.SetLong("id", item.Id);
                    document.SetString("auxiliaryMedia", item.AuxiliaryMedia);
                    document.SetString("categoryInfos", item.CategoryInfos);
                    document.SetString("categoryItemType", item.CategoryItemType);
                    document.SetString("childCategories", item.ChildCategories);
                    document.SetString("childCategoryGroup", item.ChildCategoryGroup);
                    document.SetString("childProductGroup", item.ChildProductGroup);
                    document.SetString("childProducts", item.ChildProducts);
                    document.SetString("computedCatalogs", item.ComputedCatalogs);
                    document.SetString("creationDate", item.CreationDate);
                    document.SetString("defaultParentCategory", item.DefaultParentCategory);
                    document.SetString("description", item.Description);
                    document.SetString("displayName", item.DisplayName);
                    document.SetString("dynamicChildCategories", item.DynamicChildCategories);
                    document.SetString("dynamicChildProducts", item.DynamicChildProducts);
                    document.SetString("dynamicRelatedCategories", item.DynamicRelatedCategories);
                    document.SetString("endDate", item.EndDate);
                    document.SetString("fixedParentCategories", item.FixedParentCategories);
                    document.SetString("fixedChildCategories", item.FixedChildCategories);
                    document.SetString("fixedChildProducts", item.FixedChildProducts);
                    document.SetString("itemAcl", item.ItemAcl);
                    document.SetString("keywords", item.Keywords);
                    document.SetString("largeImage", item.LargeImage);
                    document.SetString("longDescription", item.LongDescription);
                    document.SetString("onlineSiteIds", item.OnlineSiteIds);
                    document.SetString("parentCatalogs", item.ParentCatalogs);
                    document.SetString("parentCategoriesForCatalog", item.ParentCategoriesForCatalog);
                    document.SetString("parentCategory", item.ParentCategory);
                    document.SetString("parentCategoryForCatalog", item.ParentCategoryForCatalog);
                    document.SetString("relatedCategories", item.RelatedCategories);
                    document.SetString("relatedCategoryGroup", item.RelatedCategoryGroup);
                    document.SetString("siteGroupIds", item.SiteGroupIds);
                    document.SetString("siteIds", item.SiteIds);
                    document.SetString("smallImage", item.SmallImage);
                    document.SetString("startDate", item.StartDate);
                    document.SetString("subCatalogs", item.SubCatalogs);
                    document.SetString("template", item.Template);
                    document.SetString("thumbnailImage", item.ThumbnailImage);
                    document.SetString("type", item.Type);
                    document.SetString("version", item.Version);
                    document.SetString("ancestorCategories", item.AncestorCategories);
                    document.SetString("ancestorCategoryIds", item.AncestorCategoryIds);
                    // Null flags and order fall back to false and 0 so each stored document always
                    // has these fields.
                    document.SetBoolean("active", item.Active ?? false);
                    document.SetInt("order", item.Order??0);

                    // Looks up local documents by the "id" property, since the record id is not
                    // the document id.
                    IWhere whereQuery = QueryBuilder
                      .Select(SelectResult.Expression(Meta.ID))
                      .From(DataSource.Database(dataBase))
                      .Where(Expression.Property("id").EqualTo(Expression.Long(item.Id)));

                    var Consulta = whereQuery.Execute().AllResults();

                    // Every match is deleted, so duplicates for the same id are also cleared
                    // before the new copy is saved.
                    foreach (var query in Consulta)
                    {

                        string DocumentId = query.GetString(0);
                        Document doc = dataBase.GetDocument(DocumentId);

                        if (doc != null)
                        {
                            dataBase.Delete(doc);
                        }
                    }

                    // Saved only after the old copies are gone, so the database ends with one
                    // document for this id.
                    dataBase.Save(document);

                    // Removing the pending record marks this id as downloaded; it is built with
                    // the same bucket, id and composite key used when it was queued.
                    var registroPendiente = new Garrino.Mobile.Controllers.BucketRegistroController() { BucketId = bucketId, RegistroId = item.Id.ToString(), BucketRegistroId = bucketId.ToString() + "_" + item.Id.ToString() };
                    registroPendiente.Delete();
                });

                return true;
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same replace-then-clear steps as SaveCategoria, keyed by the long "catalogId" property;
        /// a null Active is stored as false.
        /// </summary>
        private static bool SaveCatalogo(object registros)
        {
            SaveBucket bucket = (SaveBucket)registros;
            var registrosJson = bucket.Datos;
            var bucketId = bucket.BucketId;


            try
            {
                List<CatalogoSync> catalogos = new List<CatalogoSync>();
                catalogos = JsonConvert.DeserializeObject<List<CatalogoSync>>(registrosJson);

                var dataBase = CatalagoCBController.GetDatabase();
                catalogos.ForEach(item =>
                {
                    var document = new MutableDocument();

                    document.SetLong("catalogId", item.CatalogId);
                    document.SetString("catalogName", item.CatalogName);
                    document.SetString("url", item.Url);
                    document.SetBoolean("active", item.Active??false);
                    document.SetString("media", item.Media);

                    IWhere whereQuery = QueryBuilder
                      .Select(SelectResult.Expression(Meta.ID))
                      .From(DataSource.Database(dataBase))
                      .Where(Expression.Property("catalogId").EqualTo(Expression.Long(item.CatalogId)));

                    var Consulta = whereQuery.Execute().AllResults();

                    foreach (var query in Consulta)
                    {

                        string DocumentId = query.GetString(0);
                        Document doc = dataBase.GetDocument(DocumentId);

                        if (doc != null)
                        {
                            dataBase.Delete(doc);
                        }
                    }

                    dataBase.Save(document);

                    var registroPendiente = new Garrino.Mobile.Controllers.BucketRegistroController() { BucketId = bucketId, RegistroId = item.CatalogId.ToString(), BucketRegistroId = bucketId.ToString() + "_" + item.CatalogId.ToString() };
                    registroPendiente.Delete();
                });


                return true;
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return false;

            }
        }

        /// <summary>
        /// Same replace-then-clear steps as SaveCategoria, keyed by the long "Id" property
        /// (capitalised, unlike the category and level buckets).
        /// </summary>
        private static bool  SavePaqueteria(object registros)
        {
            SaveBucket bucket = (SaveBucket)registros;
            var registrosJson = bucket.Datos;
            var bucketId = bucket.BucketId;


            try
            {
                List<PaqueteriaSync> paqueteria = new List<PaqueteriaSync>();
                paqueteria = JsonConvert.DeserializeObject<List<PaqueteriaSync>>(registrosJson);

                var dataBase = PaqueteriaRastreoController.GetDatabase();
                paqueteria.ForEach(item =>
                {
                    var document = new MutableDocument();

                    document.SetLong("Id", item.Id);
                    document.SetString("Tipo", item.Tipo);
                    document.SetString("Enlace", item.Enlace);
                    document.SetString("Nombre", item.Nombre);


                    IWhere whereQuery = QueryBuilder
                       .Select(SelectResult.Expression(Meta.ID))
                       .From(DataSource.Database(dataBase))
                       .Where(Expression.Property("Id").EqualTo(Expression.Long(item.Id)));

                    var Consulta = whereQuery.Execute().AllResults();

                    foreach (var query in Consulta)
                    {

                        string DocumentId = query.GetString(0);
                        Document doc = dataBase.GetDocument(DocumentId);

                        if (doc != null)
                        {
                            dataBase.Delete(doc);
                        }
                    }

                    dataBase.Save(document);

                    var registroPendiente = new Garrino.Mobile.Controllers.BucketRegistroController() { BucketId = bucketId, RegistroId = item.Id.ToString(), BucketRegistroId = bucketId.ToString() + "_" + item.Id.ToString() };
                    registroPendiente.Delete();
                });

                return true;
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same replace-then-clear steps as SaveCategoria, but the level id is a string, matched
        /// with Expression.String; null min, max, percentage and extra values are stored as 0.
        /// </summary>
        private static bool  SaveNivel(object registros)
        {
            SaveBucket bucket = (SaveBucket)registros;
            var registrosJson = bucket.Datos;
            var bucketId = bucket.BucketId;


            try
            {
                List<NivelSync> nivel = new List<NivelSync>();
                nivel = JsonConvert.DeserializeObject<List<NivelSync>>(registrosJson);

                var dataBase = NivelController.GetDatabase();
                nivel.ForEach(item =>
                {
                    var document = new MutableDocument();

                    document.SetString("id", item.Id);
                    document.SetInt("min", item.Min??0);
                    document.SetInt("max", item.Max??0);
                    document.SetInt("percentage", item.Percentage??0);
                    document.SetInt("adicional", item.Aditional??0);


                    IWhere whereQuery = QueryBuilder
                      .Select(SelectResult.Expression(Meta.ID))
                      .From(DataSource.Database(dataBase))
                      .Where(Expression.Property("id").EqualTo(Expression.String(item.Id)));

                    var Consulta = whereQuery.Execute().AllResults();

                    foreach (var query in Consulta)
                    {

                        string DocumentId = query.GetString(0);
                        Document doc = dataBase.GetDocument(DocumentId);

                        if (doc != null)
                        {
                            dataBase.Delete(doc);
                        }
                    }

                    dataBase.Save(document);

                    var registroPendiente = new Garrino.Mobile.Controllers.BucketRegistroController() { BucketId = bucketId, RegistroId = item.Id.ToString(), BucketRegistroId = bucketId.ToString() + "_" + item.Id.ToString() };
                    registroPendiente.Delete();
                });

                return true;
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same replace-then-clear steps as SaveCategoria, keyed by the string "id"; missing
        /// product, catalog and category ids and the page are stored as 0. These documents go to
        /// CatalogController's database, not CatalagoCBController's.
        /// </summary>
        private static bool  SaveProductoPorCatalogo(object registros)
        {
            SaveBucket bucket = (SaveBucket)registros;
            var registrosJson = bucket.Datos;
            var bucketId = bucket.BucketId;


            try
            {
                List<ProductoPorCatalogoSync> productosPorCatalogo = new List<ProductoPorCatalogoSync>();
                productosPorCatalogo = JsonConvert.DeserializeObject<List<ProductoPorCatalogoSync>>(registrosJson);

                var dataBase = CatalogController.GetDatabase();
                productosPorCatalogo.ForEach(item =>
                {
                    var document = new MutableDocument();
                    document.SetString("id", item.Id);
                    document.SetLong("productId", item.ProductId??0);
                    document.SetLong("catalogId", item.CatalogId??0);
                    document.SetString("catalogName", item.CatalogName);
                    document.SetInt("page", item.Page??0);
                    document.SetLong("categoryId", item.CategoryId??0);


                    IWhere whereQuery = QueryBuilder
                      .Select(SelectResult.Expression(Meta.ID))
                      .From(DataSource.Database(dataBase))
                      .Where(Expression.Property("id").EqualTo(Expression.String(item.Id)));

                    var Consulta = whereQuery.Execute().AllResults();

                    foreach (var query in Consulta)
                    {

                        string DocumentId = query.GetString(0);
                        Document doc = dataBase.GetDocument(DocumentId);

                        if (doc != null)
                        {
                            dataBase.Delete(doc);
                        }
                    }

                    dataBase.Save(document);

                    // The string id is used as it is for both the pending id and the composite
                    // key, for example "8_" followed by the id.
                    var registroPendiente = new Garrino.Mobile.Controllers.BucketRegistroController() { BucketId = bucketId, RegistroId = item.Id, BucketRegistroId = bucketId.ToString() + "_" + item.Id };
                    registroPendiente.Delete();
                });

                return true;
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves one page of products like SaveCategoria, keyed by the long "Id", and also updates
        /// the bucket 1 counters and status. dataRegistros is the page that was requested, so it is
        /// compared with what came back to clear ids the server left out.
        /// </summary>
        private static bool  SaveProducto(object registros, List<BucketRegistro> dataRegistros)
        {
            try {
                SaveBucket bucket = (SaveBucket)registros;
                var registrosJson = bucket.Datos;
                var bucketId = bucket.BucketId;

                List<ProductoSync> productos = new List<ProductoSync>();
                productos = JsonConvert.DeserializeObject<List<ProductoSync>>(registrosJson);

                var dataBase = ProductController.GetDatabase();
                productos.ForEach(item =>
                {
                    var document = new MutableDocument();

                    document.SetLong("Id", item.Id);
                    document.SetString("Nombre", item.Nombre);
                    document.SetString("CategoriaId", item.CategoriaId);
                    document.SetString("Categoria", item.Categoria);
                    document.SetString("Catalogo", item.Catalogo);
                    document.SetString("CatalogoId", item.CatalogoId);
                    document.SetString("SKU", item.SKU);
                    document.SetString("Imagen", item.Imagen);
                    document.SetString("Thumbnail", item.Thumbnail);
                    document.SetBoolean("Wishlist", item.Wishlist??false);
                    document.SetString("Color", item.Color);
                    document.SetString("Alto", item.Alto);
                    // The four prices are read with .Value, so a product without them throws and
                    // the whole page returns false.
                    document.SetDouble("PrecioRegular", (double)item.PrecioRegular.Value);
                    document.SetDouble("PrecioOferta",  (double)item.PrecioOferta.Value);
                    document.SetString("Talla", item.Talla);
                    document.SetInt("Codigo", item.Codigo??0);
                    document.SetString("Descripcion", item.Descripcion);
                    document.SetString("DescripcionLarga", item.DescripcionLarga);
                    document.SetString("Suela", item.Suela);
                    document.SetString("Marca", item.Marca);
                    document.SetInt("Visitas", item.Visitas??0);
                    document.SetBoolean("Descontinuado", item.Descontinuado ?? false);
                    document.SetString("Calce", item.Calce);
                    document.SetString("Acabado", item.Acabado);
                    document.SetBoolean("EsOferta", item.EsOferta ?? false);
                    document.SetDouble("PrecioRegularMercantil",(double) item.PrecioRegularMercantil.Value);
                    document.SetDouble("PrecioOfertaMercantil", (double)item.PrecioOfertaMercantil.Value);


                    IWhere whereQuery = QueryBuilder
                        .Select(SelectResult.Expression(Meta.ID))
                        .From(DataSource.Database(dataBase))
                        .Where(Expression.Property("Id").EqualTo(Expression.Long(item.Id)));

                    var Consulta = whereQuery.Execute().AllResults();

                    foreach (var query in Consulta)
                    {

                        string DocumentId = query.GetString(0);
                        Document doc = dataBase.GetDocument(DocumentId);

                        if (doc != null)
                        {
                            dataBase.Delete(doc);
                        }
                    }

                    dataBase.Save(document);

                    //Cntador de productos descargados
                    ProductosDescargados++;
                    // Exact equality marks completion at the moment the last expected product is
                    // saved; progress is announced for every product, not just at the end.
                    if (ProductosDescargados == ProductosPendientes)
                    {
                        EstatusSync = EstatusSincronizadorEnum.Sincronizado;
                    }
                    NotificarProgreso();

                    var registroPendiente = new Garrino.Mobile.Controllers.BucketRegistroController() { BucketId = bucketId, RegistroId = item.Id.ToString(), BucketRegistroId = bucketId.ToString() + "_" + item.Id.ToString() };
                    registroPendiente.Delete();
                });

                // The server returned fewer products than were requested. The missing ids are
                // removed from the pending list so they are not requested forever, and from
                // ProductosPendientes, so the sync is complete once the rest is downloaded.
                if(productos.Count != dataRegistros.Count)
                {
                    // After this, dataRegistros holds only the requested ids with no returned
                    // product. With 50 requested and 48 returned, 2 remain, their pending records
                    // are deleted, and the total drops by 2.
                    dataRegistros.RemoveAll(p => productos.Any(p2 => p.RegistroId == p2.Id.ToString()));

                    foreach (var item in dataRegistros)
                    {
                        var registroPendiente = new Garrino.Mobile.Controllers.BucketRegistroController() { BucketId = bucketId, RegistroId = item.RegistroId.ToString(), BucketRegistroId = bucketId.ToString() + "_" + item.RegistroId.ToString() };
                        registroPendiente.Delete();
                    }

                    ProductosPendientes -= dataRegistros.Count;
                    // Uses >= because the total can drop below the downloaded count once missing
                    // ids are subtracted.
                    if (ProductosDescargados >= ProductosPendientes)
                        EstatusSync = EstatusSincronizadorEnum.Sincronizado;
                    NotificarProgreso();
               }

                // With an empty reply, every requested id in the page has its pending record
                // deleted and the status is checked again, so the page is not requested again.
                if (productos.Count==0)
                {
                    foreach (var item in dataRegistros)
                    {
                        var registroPendiente = new Garrino.Mobile.Controllers.BucketRegistroController() { BucketId = bucketId, RegistroId = item.RegistroId.ToString(), BucketRegistroId = bucketId.ToString() + "_" + item.RegistroId.ToString() };
                        registroPendiente.Delete();
                    }

                    if (ProductosDescargados >= ProductosPendientes)
                        EstatusSync = EstatusSincronizadorEnum.Sincronizado;
                    NotificarProgreso();
                }


                return true;
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Sends the current status as the sender so listeners can read it and call
        /// GetPorcentajeProductoSync for the text.
        /// </summary>
        private static void NotificarProgreso()
        {
            ProductoSync?.Invoke(EstatusSync, null);
        }

        /// <summary>
        /// Same replace-then-clear steps as SaveCategoria, keyed by the string "Id" property; the
        /// string id is used as it is in the pending record key.
        /// </summary>
        private static bool SaveParametro(object registros)
        {
            SaveBucket bucket = (SaveBucket)registros;
            var registrosJson = bucket.Datos;
            var bucketId = bucket.BucketId;

            try
            {
                List<ParametroSync> parametros = new List<ParametroSync>();
                parametros = JsonConvert.DeserializeObject<List<ParametroSync>>(registrosJson);

                var dataBase = ParametroController.GetDatabase();
                parametros.ForEach(item =>
                {
                    var document = new MutableDocument();

                    document.SetString("Id", item.Id);
                    document.SetString("Valor", item.Valor);
                    document.SetString("TipoValor", item.TipoValor);
                    document.SetString("Descripcion", item.Descripcion);

                    IWhere whereQuery = QueryBuilder
                                .Select(SelectResult.Expression(Meta.ID))
                                .From(DataSource.Database(dataBase))
                                .Where(Expression.Property("Id").EqualTo(Expression.String(item.Id)));

                    var Consulta = whereQuery.Execute().AllResults();

                    foreach (var query in Consulta)
                    {

                        string DocumentId = query.GetString(0);
                        Document doc = dataBase.GetDocument(DocumentId);

                        if (doc != null)
                        {
                            dataBase.Delete(doc);
                        }
                    }

                    dataBase.Save(document);

                    var registroPendiente = new Garrino.Mobile.Controllers.BucketRegistroController() { BucketId = bucketId, RegistroId = item.Id, BucketRegistroId = bucketId.ToString() + "_" + item.Id };
                    registroPendiente.Delete();
                });

                return true;
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same replace-then-clear steps as SaveCategoria, keyed by the long "locationId"; null
        /// distance and postal code become 0, and null pickup, active and mercantil price flags
        /// become false.
        /// </summary>
        private static bool  SaveTienda(object registros)
        {
            SaveBucket bucket = (SaveBucket)registros;
            var registrosJson = bucket.Datos;
            var bucketId = bucket.BucketId;

            try
            {
                List<TiendaSync> tiendas = new List<TiendaSync>();
                tiendas = JsonConvert.DeserializeObject<List<TiendaSync>>(registrosJson);

                var dataBase = BranchController.GetDatabase();
                tiendas.ForEach(item =>
                {

                    var document = new Couchbase.Lite.MutableDocument();

                    document.SetLong("locationId", item.LocationId);
                    document.SetString("name", item.Name);
                    document.SetString("address1", item.Address1);
                    document.SetString("address2", item.Address2);
                    document.SetString("address3", item.Address3);
                    document.SetString("city", item.City);
                    document.SetString("colony", item.Colony);
                    document.SetString("country", item.Country);
                    document.SetInt("distance", item.Distance?? 0);
                    document.SetString("email", item.Email);
                    document.SetString("endDate", item.EndDate);
                    document.SetString("externalLocationId", item.ExternalLocationId);
                    document.SetString("faxNumber", item.FaxNumber);
                    document.SetString("geoCode", item.GeoCode);
                    document.SetString("hours", item.Hours);
                    document.SetString("latitude", item.Latitude);
                    document.SetString("neighbourhood", item.Neighbourhood);
                    document.SetString("phoneNumber", item.PhoneNumber);
                    document.SetBoolean("pickup", item.PickUp??false);
                    document.SetInt("postalCode", item.PostalCode??0);
                    document.SetString("relatedArticles", item.RelatedArticles);
                    document.SetString("relatedMediaContent", item.RelatedMediaContent);
                    document.SetString("siteGroups", item.SiteGroups);
                    document.SetString("sites", item.Sites);
                    document.SetString("startDate", item.StartDate);
                    document.SetString("stateAddress", item.StateAdress);
                    document.SetString("type", item.Type);
                    document.SetString("version", item.Version);
                    document.SetBoolean("active",item.Active ?? false);
                    document.SetBoolean("IsMercantilPrice", item.IsMercantilPrice ?? false);

                    IWhere whereQuery = QueryBuilder
                                .Select(SelectResult.Expression(Meta.ID))
                                .From(DataSource.Database(dataBase))
                                .Where(Expression.Property("locationId").EqualTo(Expression.Long(item.LocationId)));

                    var Consulta = whereQuery.Execute().AllResults();

                    foreach (var query in Consulta)
                    {

                        string DocumentId = query.GetString(0);
                        Document doc = dataBase.GetDocument(DocumentId);

                        if (doc!=null)
                        {
                            dataBase.Delete(doc);
                        }
                    }

                    dataBase.Save(document);

                    var registroPendiente = new Garrino.Mobile.Controllers.BucketRegistroController() { BucketId = bucketId, RegistroId = item.LocationId.ToString(), BucketRegistroId = bucketId.ToString() + "_" + item.LocationId.ToString() };
                    registroPendiente.Delete();
                });

                return true;
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return false;
            }
        }
    }
}
