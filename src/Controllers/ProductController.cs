/*
 * Represents a catalog product and gathers its data access in one place. Static methods query a
 * local Couchbase Lite database named "producto", which one of Sincronizar, InicializarCatalogo or
 * InicializarSinSincronizar must open first, and turn each stored dictionary into a
 * ProductController through MapearProducto. Instance members add views over the mapped data: split
 * lists, lazily cached details and related products, and display prices adjusted by the user's
 * branch and preferences. A separate SQLite table serves SaveLocal, DeleteLocal and the category
 * lookup. Remote calls for the wish list and inventory answer through callbacks, and the wish list
 * itself is stored as a pipe-joined id string in the local user preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Couchbase.Lite.Sync;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
using Newtonsoft.Json;
using SQLite;


namespace Garrino.Mobile.Controllers
{
    public class ProductController : Product
    {
        /// <summary>
        /// How many related products GetProductosRelacionadosPorCategoria keeps. It is static, so
        /// every call overwrites it with the current parameter value.
        /// </summary>
        static int numeroProductosRelacionados;
        /// <summary>
        /// Final digits that RedondearPrecio raises to 5.
        /// </summary>
        static char[] digitos5 = new char[] { '0', '1', '2', '3', '4' };
        /// <summary>
        /// Final digits that RedondearPrecio raises to 9. A final 5 or 9 is in neither set and
        /// stays as it is.
        /// </summary>
        static char[] digitos9 = new char[] { '6', '7', '8' };
        /// <summary>
        /// Shared by all static queries. Each initializer replaces it with a new manager, so the
        /// most recent initializer decides which database the queries read.
        /// </summary>
        static DatabaseManager databaseManager;
        /// <summary>
        /// Name of the Couchbase database. The same text is the key under which SelectResult.All()
        /// nests each document, which is why results are read with GetDictionary("producto").
        /// </summary>
        private static readonly string nombreDB = "producto";
        /// <summary>
        /// Cache for Detalles. It stays null until the first read.
        /// </summary>
        Dictionary<string, string> details;
        /// <summary>
        /// Cache for ProductosRelacionados. It stays null until the first read.
        /// </summary>
        List<ProductController> relatedProducts;
        /// <summary>
        /// Refreshed on every price call instead of being read once.
        /// </summary>
        private UserSessionController userSession;
        /// <summary>
        /// Builds the product's web address from Nombre with '/' and ' ' turned into '-'. For
        /// example, Nombre "Bota Negra/Café" with Id 12 ends in "/Bota-Negra-Café/12".
        /// </summary>
        public string Url { get { return $"https://beta.tienda.example/garrino/store/browse/products/{Nombre.Replace('/','-').Replace(' ', '-')}/{Id}"; } }

        /// <summary>
        /// Gives Colores as one comma-joined string, and the setter splits it back. A color that
        /// itself holds a comma splits into two entries.
        /// </summary>
        public string ColoresString
        {
            get
            {
                return String.Join(',', Colores);
            }

            set
            {
                Colores = value.Split(',');
            }
        }

        /// <summary>
        /// Comma-joined view of Imagenes. It round-trips through Split the same way ColoresString
        /// does.
        /// </summary>
        public string ImagenesString
        {
            get
            {
                return String.Join(',', Imagenes);
            }

            set
            {
                Imagenes = value.Split(',');
            }
        }

        /// <summary>
        /// Comma-joined view of the related product ids. The setter parses every piece with
        /// long.Parse, so an empty string or any non-numeric piece throws a FormatException.
        /// </summary>
        public string ProductosRelacionadosString
        {
            get
            {
                return String.Join(',', ProductosRelacionadosIds);
            }

            set
            {
                ProductosRelacionadosIds = Array.ConvertAll(value.Split(','), long.Parse);
            }
        }

        /// <summary>
        /// Comma-joined view of Tallas.
        /// </summary>
        public string TallasString
        {
            get
            {
                return string.Join(',', Tallas);
            }

            set
            {
                Tallas = value.Split(',');
            }
        }

        /// <summary>
        /// Builds the dictionary once from the non-empty descriptive fields, in a fixed key order,
        /// and returns the same instance afterwards. Fields changed later do not show until the
        /// setter replaces the dictionary or resets it to null. Products from MapearProducto always
        /// have Pagina 0, so they never carry a "Pagina" entry.
        /// </summary>
        [Ignore]
        public Dictionary<string, string> Detalles
        {
            get
            {
                if (details == null)
                {
                    details = new Dictionary<string, string>();
                    if (!string.IsNullOrEmpty(Marca))
                        details["Marca"] = Marca;
                    if (!string.IsNullOrEmpty(Color))
                        details["Color"] = Color;
                    if (!string.IsNullOrEmpty(Talla))
                        details["Talla"] = Talla;
                    if (!string.IsNullOrEmpty(Acabado))
                        details["Acabado"] = Acabado;
                    if (!string.IsNullOrEmpty(Calce))
                        details["Calce"] = Calce;
                    if (!string.IsNullOrEmpty(Suela))
                        details["Suela"] = Suela;
                    if (!string.IsNullOrEmpty(Alto))
                        details["Alto"] = Alto;
                    if (Pagina > 0)
                        details["Pagina"] = Pagina.ToString();
                    if (!string.IsNullOrEmpty(Catalogo))
                        details["Catalogo"] = Catalogo;
                }
                return details;
            }
            set
            {
                details = value;
            }
            
        }

        /// <summary>
        /// Loads the related products on first read through GetProductosRelacionadosPorCategoria.
        /// That call also overwrites this product's ProductoRelacionado string as a side effect.
        /// </summary>
        [Ignore]
        public List<ProductController> ProductosRelacionados
        {
            get
            {
                if (relatedProducts == null)
                {
                    relatedProducts = GetProductosRelacionadosPorCategoria(this);
                }
                return relatedProducts;
            }
            set
            {
                relatedProducts = value;
            }
        }
        /// <summary>
        /// A product counts as on sale only when an offer price exists and differs from the regular
        /// price. An offer equal to the regular price does not count.
        /// </summary>
        public bool IsOnSale => PrecioOferta > 0 && PrecioOferta != PrecioRegular;

        /// <summary>
        /// Recomputed on every read, because the price depends on the current session and
        /// preferences.
        /// </summary>
        public double AdjustedCurrentPrice => GetPrecioFinalMostrar();

        public double AdjustedOriginalPrice => GetPrecioOriginalMostrar();

        /// <summary>
        /// Gives the offer price minus the regular price. An offer of 80 against a regular price of
        /// 100 yields -20. With no offer it gives 0.
        /// </summary>
        public double TotalDiscount
        {
            get
            {
                if (PrecioOferta > 0)
                {
                    return PrecioOferta - PrecioRegular;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Reports the outcome of a remote wish-list call, together with the error or message text.
        /// </summary>
        public delegate void Callback(RequestStatusEnum requestStatus, string message);
        /// <summary>
        /// Like Callback, and also hands over the inventory list. The list is empty, never null,
        /// when nothing could be read.
        /// </summary>
        public delegate void CallbackInventario(RequestStatusEnum requestStatus, string message, List<Inventario> invetario);
        
        /// <summary>
        /// Opens the local database, then starts syncing bucket 1. The status is set to Pendiente
        /// before Sincronizar runs, so observers see the sync as pending from the start.
        /// </summary>
        public static void Sincronizar()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
            Bucket bucket = BucketController.GetBucket(1);
            Sincronizador.EstatusSync = Data.EstatusSincronizadorEnum.Pendiente;
            Sincronizador.Sincronizar(bucket);
        }

        /// <summary>
        /// Writes every "producto" dictionary as a JSON array to producto1.json in the personal
        /// folder. Elements are joined with commas, so the output is "[a,b]", and an empty
        /// database gives "[]".
        /// </summary>
        public static void GenerarJSONDatabase()
        {
            Database dbase = databaseManager.GetLocalDataBase();
            var query = QueryBuilder.Select(SelectResult.All()).From(DataSource.Database(dbase));
            List<Result> resultados = query.Execute().AllResults();

            string productoJSON = "[";
            if (resultados.Count() > 0)
            {
                foreach (var resultado in resultados)
                {
                    // Each result nests the whole document under the database name. A result
                    // without that key yields null, which Json.NET writes as "null".
                    var dic = resultado.GetDictionary("producto");
                    productoJSON += JsonConvert.SerializeObject(dic) + ",";
                }
            }
            productoJSON = productoJSON.TrimEnd(',') + "]";
            var destino = "producto1.json";
            // The file goes to the platform's Personal special folder and replaces any earlier
            // copy.
            var rutaJSON = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), destino);
            System.IO.File.WriteAllText(rutaJSON, productoJSON);
        }

        public static Database GetDatabase()
        {
            return databaseManager.GetLocalDataBase();
        }

        /// <summary>
        /// Creates a new manager and runs a pull-only replication for DatabaseManager.User on a
        /// worker thread. Unlike the other initializers, it does not call IniciarDataBase here.
        /// </summary>
        public static Task InicializarCatalogo()
        {
            databaseManager = new DatabaseManager(nombreDB);
            return Task.Run(async () =>
            {
                await databaseManager.StartReplicationAsync(new string[] { DatabaseManager.User }, ReplicatorType.Pull, false);
            });
        }

        /// <summary>
        /// Opens the local database without any replication. This is enough for the static queries
        /// to read data that is already stored.
        /// </summary>
        public static void InicializarSinSincronizar()
        {
            databaseManager = new DatabaseManager(nombreDB);
            databaseManager.IniciarDataBase();
        }

        /// <summary>
        /// Parses a pipe-joined id list: "12| 34 ||12" loses its spaces, splits on '|', drops empty
        /// pieces and duplicates, and gives 12 and 34. Any piece that is not numeric makes
        /// Int64.Parse throw. Discontinued products are excluded, and when esOferta is true only
        /// products with EsOferta equal to 1 are kept.
        /// </summary>
        public static async Task<List<ProductController>> GetProductosIdAsync(string productosIdCadena, bool esOferta = false)
        {
            List<ProductController> productosFiltro = new List<ProductController>();
            var productosIdsCadena = productosIdCadena.Replace(" ", String.Empty).Split('|').Where(p => !String.IsNullOrEmpty(p)).Distinct().ToList();

            // One long literal per distinct id, used as the operand list of the In() filter.
            var values = new IExpression[productosIdsCadena.Count];
            int i = 0;
            productosIdsCadena.ForEach(id =>
            {
                values[i] = Expression.Long(Int64.Parse(productosIdsCadena[i]));
                i++;
            });

            Database dbase = databaseManager.GetLocalDataBase();

            List<Result> resultados;

            if (!esOferta)
            {
                var query = QueryBuilder.Select(SelectResult.All())
                         .From(DataSource.Database(dbase))
                         .Where(Expression.Property("Id").In(values).And(Expression.Property("Descontinuado").EqualTo(Expression.Boolean(false))));
                resultados = query.Execute().AllResults();
            }
            else
            {
                var query = QueryBuilder.Select(SelectResult.All())
                    .From(DataSource.Database(dbase))
                    .Where(Expression.Property("Id").In(values).And(Expression.Property("Descontinuado").EqualTo(Expression.Boolean(false))).And(Expression.Property("EsOferta").EqualTo(Expression.Int(1))));
                resultados = query.Execute().AllResults();
            }

            if (resultados.Count > 0)
            {
                foreach (Result result in resultados)
                {
                    // Each mapping runs as its own task, awaited before the next one starts. The
                    // tasks therefore never add to productosFiltro at the same time.
                    await Task.Factory.StartNew(() =>
                    {
                        var dic = result.GetDictionary("producto");
                        if (dic != null)
                        {
                            var producto = MapearProducto(dic);
                            if (producto != null)
                            {
                                productosFiltro.Add(producto);
                            }
                        }
                    });
                }
            }

            // The input order is lost. Results come back sorted by Codigo as a number, highest
            // first, which works because MapearProducto always fills Codigo from an integer.
            return productosFiltro.OrderByDescending(p => long.Parse(p.Codigo)).ToList();
        }

        /// <summary>
        /// Synchronous form of GetProductosIdAsync without the offer filter. Parsing, the
        /// discontinued filter and the descending Codigo order are the same.
        /// </summary>
        public static List<ProductController> GetProductosId(string productosIdCadena)
        {
            List<ProductController> productosFiltro = new List<ProductController>();
            var productosIdsCadena = productosIdCadena.Replace(" ", String.Empty).Split('|').Where(p => !String.IsNullOrEmpty(p)).Distinct().ToList();

            var values = new IExpression[productosIdsCadena.Count];
            int i = 0;
            productosIdsCadena.ForEach(id =>
            {
                values[i] = Expression.Long(Int64.Parse(productosIdsCadena[i]));
                i++;
            });

            Database dbase = databaseManager.GetLocalDataBase();

            var query = QueryBuilder.Select(SelectResult.All())
                                      .From(DataSource.Database(dbase))
                .Where(Expression.Property("Id").In(values).And(Expression.Property("Descontinuado").EqualTo(Expression.Boolean(false))));

            List<Result> resultados = query.Execute().AllResults();

            if (resultados.Count > 0)
            {
                foreach (Result result in resultados)
                {
                    var dic = result.GetDictionary("producto");
                    if (dic != null)
                    {
                        var producto = MapearProducto(dic);
                        if (producto != null)
                        {
                            productosFiltro.Add(producto);
                        }
                    }
                }
            }

            return productosFiltro.OrderByDescending(p => long.Parse(p.Codigo)).ToList();
        }

        /// <summary>
        /// Finds related products through the first category listed in the product's pipe-joined
        /// CategoriaId. It also stores the candidate ids in producto.ProductoRelacionado, and
        /// stores an empty string when there is no category.
        /// </summary>
        public static List<ProductController> GetProductosRelacionadosPorCategoria(ProductController producto)
        {
            var categoria = producto.CategoriaId.DivideByPipeArray();

            if (categoria.Length > 0)
            {
                var cat = CategoryController.GetCategoriaPorCategoria(categoria[0]);
                // Takes the first matching category, or null when the lookup returns nothing.
                CategoryController categoriaProducto = cat.Count > 0 ? cat[0] != null ? cat[0] : null : null;
                string productosIdsCadena = String.Empty;
                // The count comes from the "NumeroProductoRelacionados" parameter and defaults to
                // 5 when that parameter is empty. A non-numeric value makes int.Parse throw.
                numeroProductosRelacionados = string.IsNullOrEmpty(ParametroController.GetParametroValor("NumeroProductoRelacionados")) ? 5 : int.Parse(ParametroController.GetParametroValor("NumeroProductoRelacionados"));
                if (categoriaProducto != null)
                {
                    var productosRelacionados = categoriaProducto.ProductosCadena.DivideByPipeList();

                    for (int i = 0; i < productosRelacionados.Count; i++)
                    {
                        // Category lists may pad ids with zeros. "000123" becomes "123", so it can
                        // match Id.ToString() in the Remove below.
                        productosRelacionados[i] = productosRelacionados[i].TrimStart('0');
                    }

                    // Keeps the product out of its own related list. List.Remove drops only the
                    // first occurrence.
                    productosRelacionados.Remove(producto.Id.ToString());

                    int c = productosRelacionados.Count;

                    for (int i = 0; i < c; i++)
                    {
                        if (String.IsNullOrEmpty(productosIdsCadena))
                        {
                            productosIdsCadena += productosRelacionados[i];
                        }
                        else
                        {
                            productosIdsCadena += '|' + productosRelacionados[i];
                        }
                    }

                    producto.ProductoRelacionado = productosIdsCadena;
                    // GetProductosId drops discontinued and unknown ids and sorts by Codigo in
                    // descending order.
                    var productos =  GetProductosId(productosIdsCadena);

                    var productosFiltro = new List<ProductController>();

                    // The limit applies after sorting, so the products kept are those with the
                    // highest codes. With the parameter at 3 and 7 valid candidates, the 3 highest
                    // codes remain.
                    if (productos.Count > numeroProductosRelacionados)
                        c = numeroProductosRelacionados;
                    else
                        c = productos.Count;

                    for (int i = 0; i < c; i++)
                    {
                        productosFiltro.Add(productos[i]);
                    }

                    return productosFiltro.OrderByDescending(p => long.Parse(p.Codigo)).ToList();
                }
                else
                {
                    producto.ProductoRelacionado = String.Empty;
                }
                return new List<ProductController>();
            }
            else
            {
                producto.ProductoRelacionado = String.Empty;
                return new List<ProductController>();
            }
        }

        /// <summary>
        /// Keyword search over all non-discontinued products. It returns the matching ids joined by
        /// pipes, or an empty string when nothing matches, the query is empty or an exception
        /// occurs.
        /// </summary>
        public static string GetProductosBusqueda(string busqueda)
        {
            try
            {
                if (!string.IsNullOrEmpty(busqueda))
                {
                    List<ProductController> productos = new List<ProductController>();

                    Database dbase = databaseManager.GetLocalDataBase();

                    var query = QueryBuilder.Select(SelectResult.All())
                         .From(DataSource.Database(dbase))
                         .Where(Expression.Property("Descontinuado").EqualTo(Expression.Boolean(false)));

                    List<Result> resultados = query.Execute().AllResults();

                    List<BusquedaProducto> productosCaracteristicas = new List<BusquedaProducto>();

                    if (resultados.Count() > 0)
                    {
                        foreach (var resultado in resultados)
                        {
                            var dic = resultado.GetDictionary("producto");
                            if (dic != null)
                            {
                                // Skips documents whose Id reads as 0.
                                if (dic.GetLong("Id") != 0)
                                {
                                    var sku = dic.GetLong("Codigo").ToString();
                                    var marca = dic.GetString("Marca");
                                    var nombre = dic.GetString("Nombre");
                                    var color = dic.GetString("Color");
                                    var acabado = dic.GetString("Acabado");
                                    var categoria = dic.GetString("Categoria");
                                    // A null field becomes an empty string in the concatenation.
                                    // The extra spaces this leaves are removed by the empty-token
                                    // filter below. Slashes in Color turn into spaces, so
                                    // "Negro/Rojo" gives two keywords.
                                    var producto = sku?.ToLower() + " " + marca?.ToLower() + " " + nombre?.ToLower() + " " + acabado?.ToLower() + " " + color?.Replace('/', ' ').ToLower();
                                    // The keywords are the lowercased category names plus every
                                    // word of the SKU, brand, name, finish and color.
                                    var caracteristicas = categoria.DivideByPipeList().Select(p => p.ToLower()).ToList();
                                    caracteristicas.AddRange(producto.Split(" ").Where(p => !String.IsNullOrEmpty(p)).ToList());
                                    productosCaracteristicas.Add(new BusquedaProducto() { ProductoId = dic.GetLong("Id"), Caracteristicas = caracteristicas.Distinct().ToList() });
                                }
                            }
                        }

                        // The query is split on spaces and lowercased, just like the keywords.
                        var paralabras = busqueda.Split(" ").Select(p => p.ToLower()).Where(p => !String.IsNullOrEmpty(p)).ToList();

                        // A product matches when any query word equals any of its keywords
                        // exactly. Partial words do not match, so "bot" finds no product named
                        // "bota".
                        return productosCaracteristicas.Where(p => p.Caracteristicas.Intersect(paralabras).Any()).Select(p => p.ProductoId.ToString()).ToList().GetStringDivedeByPipeFromList();
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                System.Console.Write(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks whether any word of a color, and then of a category name, equals one of the
        /// search words. Intersect compares case-sensitively here, so callers must pass words in
        /// the same case as the data. It returns true at the first hit.
        /// </summary>
        public static bool CoincideColorCategoria(ProductController producto, List<string> busqueda)
        {
            foreach (var color in producto.Colores)
            {
                var resultado = color.Split(" ").Where(p => !String.IsNullOrEmpty(p)).Intersect(busqueda).Any();
                if (resultado)
                {
                    return resultado;
                }
            }
            var categorias = CatalogController.GetCategoriaProducto(producto.Id);

            foreach (var categoria in categorias)
            {
                var resultado = categoria.Nombre.Split(" ").Where(p => !String.IsNullOrEmpty(p)).Intersect(busqueda).Any();
                if (resultado)
                {
                    return resultado;
                }
            }

            return false;
        }
        

        /// <summary>
        /// Returns the first document with this Id, mapped. It returns null when there is no
        /// document, the document lacks the nested dictionary, or any exception is raised.
        /// </summary>
        public static ProductController GetLocalDataForId(Int64 id)
        {
            try
            {
                Database dbase = databaseManager.GetLocalDataBase();
                var query = QueryBuilder.Select(SelectResult.All()).From(DataSource.Database(dbase)).Where(Expression.Property("Id").EqualTo(Expression.Long(id)));
                List<Result> resultados = query.Execute().AllResults();
                if (resultados.Count > 0)
                {
                    var dic = resultados[0].GetDictionary("producto");
                    return dic != null ? MapearProducto(dic) : null;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads the wish-list products through GetProductosIdAsync. Discontinued ids are dropped,
        /// duplicates collapse, and the result is ordered by Codigo.
        /// </summary>
        public static async Task<List<ProductController>> GetAllLocalDataInWishlist()
        {
            var preferencias = UserPreferencesController.GetLocalData();
            var productoIdLista = string.Empty;
            if (preferencias != null)
            {
                return await ProductController.GetProductosIdAsync(preferencias.WishList);
            }
            return new List<ProductController>();
        }

        /// <summary>
        /// Reads every stored product, discontinued ones included, and writes their codes to the
        /// console before returning.
        /// </summary>
        public static async Task<List<ProductController>> GetAllLocalData()
        {

            List<ProductController> productosFiltro = new List<ProductController>();
            Database dbase = databaseManager.GetLocalDataBase();
            var query = QueryBuilder.Select(SelectResult.All()).From(DataSource.Database(dbase));
            List<Result> resultados = query.Execute().AllResults();

            if (resultados.Count > 0)
            {
                foreach (var resultado in resultados)
                {
                    await Task.Factory.StartNew(() =>
                    {
                        var dic = resultado.GetDictionary("producto");

                        if (dic != null)
                        {
                            var producto = MapearProducto(dic);
                            if (producto != null)
                            {
                                productosFiltro.Add(producto);
                            }
                        }
                    });
                }
            }

            var productosCodigos = string.Empty;
            productosFiltro.ForEach(p=> { productosCodigos += p.Codigo + ", "; });
            Console.WriteLine(productosCodigos);

            return productosFiltro;
        }


        /// <summary>
        /// Counts the entries in the stored wish-list string without checking them against the
        /// database. The count can differ from what GetAllLocalDataInWishlist returns.
        /// </summary>
        public static int GetTotalLocalDataInWishlist()
        {
            var preferencias = UserPreferencesController.GetLocalData();
            if (preferencias != null)
            {
                if (!string.IsNullOrEmpty(preferencias.WishList))
                {
                    return preferencias.WishList.DivideByPipeList().Count();
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Appends the id to the pipe-joined wish list and saves it. There is no duplicate check,
        /// so adding twice stores the id twice. Nothing happens when no preferences exist.
        /// </summary>
        public static void AddLocalWishList(long productId)
        {
            var preferencias = UserPreferencesController.GetLocalData();
            var productoIdLista = preferencias?.WishList.DivideByPipeList();
            productoIdLista?.Add(productId.ToString());
            if (preferencias != null)
            {
                preferencias.WishList = productoIdLista.GetStringDivedeByPipeFromList();
            }
            preferencias?.SaveLocal();
        }

        /// <summary>
        /// Removes only the first occurrence of the id, then saves the list. Nothing happens when
        /// no preferences exist.
        /// </summary>
        public static void RemoveLocalWishList(long productId)
        {
            var preferencias = UserPreferencesController.GetLocalData();
            var productoIdLista = preferencias?.WishList.DivideByPipeList();
            productoIdLista?.Remove(productId.ToString());
            if (preferencias != null)
            {
                preferencias.WishList = productoIdLista.GetStringDivedeByPipeFromList();
            }
            preferencias?.SaveLocal();
        }

        /// <summary>
        /// Returns the ids of active offer products that belong to none of categories 101, 102,
        /// 103, 104 and 401. For example, offers "5|7|9" with category products resolving to 5 and
        /// 9 give "7".
        /// </summary>
        public static string CompararProductosOfertasConCategorias()
        {
            var categoria101 = CategoryController.GetTodosProductosPorCategoria(101);
            var categoria102 = CategoryController.GetTodosProductosPorCategoria(102);
            var categoria103 = CategoryController.GetTodosProductosPorCategoria(103);
            var categoria104 = CategoryController.GetTodosProductosPorCategoria(104);
            var categoria401 = CategoryController.GetTodosProductosPorCategoria(401);

            var productosOferta = ProductController.GetProductosOferta();

            var categorias = categoria101 + '|' + categoria102 + '|' + categoria104 + '|' + categoria103 + '|' + categoria401;

            List<string> productosOfertaList = productosOferta.DivideByPipeList();
            List<string> categoriasList = categorias.DivideByPipeList();

            // Int64.Parse accepts leading zeros, so padded category entries still resolve here.
            var categoriasTAll = GetProductosId(categorias);

            // The category set is rebuilt from products that actually exist and are not
            // discontinued. Category entries that resolve to nothing drop out of the comparison.
            categoriasList = new List<string>();
            categoriasTAll.ForEach(producto =>
            {
                categoriasList.Add(producto.Id.ToString());
            });

            //final en ofertas y no en categorias

            var ofertasSinCategoria = productosOfertaList.Except(categoriasList).ToList();
            var productosOfertasSinCategoria = GetProductosId(ofertasSinCategoria.GetStringDivedeByPipeFromList());

            return ofertasSinCategoria.GetStringDivedeByPipeFromList();
        }

        public static List<ProductController> GetProductosConAtributos()
        {
            List<ProductDynamicAttribute> productoDinamicoSetatributos = new List<ProductDynamicAttribute>();

            productoDinamicoSetatributos = ProductDynamicAttributeController.GetAllLocalData();
            string productoid = string.Empty;

            productoDinamicoSetatributos.ForEach(atributo =>
            {
                if (string.IsNullOrEmpty(productoid))
                    productoid += atributo.Id;
                else
                    productoid += " | " + atributo.Id;
            });

            return new List<ProductController>();
        }

        /// <summary>
        /// Returns the pipe-joined ids of products with EsOferta 1 that are not discontinued. It
        /// returns an empty string when there are none.
        /// </summary>
        public static string GetProductosOferta()
        {
            ProductController producto = new ProductController();
            Database dbase = databaseManager.GetLocalDataBase();
            var query = QueryBuilder.Select(SelectResult.All()).From(DataSource.Database(dbase)).Where(Expression.Property("EsOferta").EqualTo(Expression.Int(1)).And(Expression.Property("Descontinuado").EqualTo(Expression.Boolean(false))));
            List<Result> resultados = query.Execute().AllResults();

            if (resultados.Count > 0)
            {
                var productosId = new List<string>();

                resultados.ForEach(result =>
                {
                    var dic = result.GetDictionary("producto");
                    if (dic != null)
                    {
                        var id = dic.GetLong("Id");
                        if (id != 0)
                        {
                            productosId.Add(id.ToString());
                        }
                    }
                });

                return productosId.GetStringDivedeByPipeFromList();
            }
            return String.Empty;
        }

        /// <summary>
        /// SKU and Talla hold parallel pipe lists, and the size sits at the same index as the SKU.
        /// With SKU "1001|1002|1003", Talla "24|25|26" and sku "1002", the result is "25". An
        /// unknown SKU or a too-short size list gives an empty string.
        /// </summary>
        public static string GetTallaProducto(long productoId, string sku)
        {
            ProductController producto = new ProductController();
            Database dbase = databaseManager.GetLocalDataBase();
            var query = QueryBuilder.Select(SelectResult.All()).From(DataSource.Database(dbase)).Where(Expression.Property("Id").EqualTo(Expression.Long(productoId)));
            List<Result> resultados = query.Execute().AllResults();

            if (resultados.Count > 0)
            {
                var dic = resultados[0].GetDictionary("producto");
                if (dic != null)
                {
                    var skus = dic.GetString("SKU");
                    var tallas = dic.GetString("Talla");
                    var lista = skus.DivideByPipeList();
                    var sk = lista.FindIndex(p => p == sku);
                    var tll = tallas.DivideByPipeList();
                    if (sk < 0 || tll.Count <= sk)
                    {
                        return string.Empty;
                    }
                    return tll[sk];
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Works on the SQLite table, not on the Couchbase database, and deletes each row one at a
        /// time through DeleteLocal.
        /// </summary>
        public static void DeleteAllLocalData()
        {
            List<ProductController> productos = Local.Instance.Table<ProductController>().ToList();
            productos.ForEach(item => { item.DeleteLocal(); });
        }

        /// <summary>
        /// Loads the whole SQLite table, then filters in memory. The category id must equal one of
        /// the CategoriaId pieces as text, so a zero-padded piece would not match.
        /// </summary>
        public static List<ProductController> GetAllLocalDataForCategory(long categoryId)
        {
            return Local.Instance.Table<ProductController>().ToList().Where(item => item.CategoriaId.DivideByPipeList().Contains(categoryId.ToString())).ToList();
        }

        /// <summary>
        /// Replaces the local wish list with the server's copy. The request goes out without a
        /// body, and the callback receives the original status and error text unless parsing fails.
        /// </summary>
        public static void GetRemoteWishlist(Callback callback)
        {
            var url = Remote.Instance.ApiGetFavoritos;

            var request = new Dictionary<string, string>()
            {
                { "Content-Type", "application/json" }
            };

            Remote.Instance.RequestString("POST", url, request, null, delegate (RequestStatusEnum requestStatus, string response, string error)
            {
                var message = error;
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var preferencias = UserPreferencesController.GetLocalData();
                        var productoIdLista = string.Empty;
                        if (preferencias != null)
                            preferencias.WishList = string.Empty;
                        var jsonObject = JsonConvert.DeserializeObject<WishListOutput>(response);
                        if (jsonObject != null)
                        {
                            // The server's answer carries the status in Output[0] and the items in
                            // Output[1]. Fewer than two elements throws, and the catch below turns
                            // that into an Error status.
                            if (jsonObject.Output[0].Status == "success" && jsonObject.Output[1].WishList != null)
                            {
                                jsonObject.Output[1].WishList.ForEach(sku =>
                                {
                                    // Leading zeros are stripped, then the last two characters are
                                    // dropped to get the product id. "00012345601" becomes
                                    // "12345601", which becomes "123456". SKUs shorter than two
                                    // characters give an empty id.
                                    var skuSinCeros = sku.Sku.TrimStart('0');
                                    var productoid = skuSinCeros.Substring(0, Math.Max(0, skuSinCeros.Length - 2));

                                    if (preferencias != null)
                                    {
                                        if (string.IsNullOrEmpty(productoIdLista))
                                        {
                                            productoIdLista += productoid;
                                        }
                                        else
                                        {
                                            productoIdLista += '|' + productoid;

                                        }
                                    }
                                });
                            }
                            if (preferencias != null)
                                preferencias.WishList = productoIdLista;
                        }
                        preferencias?.SaveLocal();
                    }
                    catch (Exception ex)
                    {
                        // The failure text is taken from the response when that response is a JSON
                        // string, and from the exception message otherwise.
                        requestStatus = RequestStatusEnum.Error;
                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(ex);
                            message = ex.Message;
                        }
                    }
                }
                callback?.Invoke(requestStatus, message);
            });
        }

        /// <summary>
        /// Posts this product to the remote wish list. The first SKU goes in as catalogRefIds, or 0
        /// when the product has none. The quantity is fixed at 1.
        /// </summary>
        public void AddProductWishlist(Callback callback)
        {
            var url = Remote.Instance.ApiAddFavorito;

            var request = new Dictionary<string, string>()
            {
                { "Content-Type", "application/json" }
            };

            var values = new Dictionary<string, object>
            {
                { "productId", Id },
                { "catalogRefIds", Sku.Length>0 ? Sku[0] : (object)0 },
                { "quantity", 1 },
                { "quantityWithFraction", 1 }
            };

            Remote.Instance.RequestString("POST", url, request, values, delegate (RequestStatusEnum requestStatus, string response, string error)
            {
                callback?.Invoke(requestStatus, error);
            });
        }

        /// <summary>
        /// Asks the server for this product's stock without sending any location. On success the
        /// callback receives the Inventories list, and it receives an empty list when the response
        /// is empty or has none.
        /// </summary>
        public void GetInventarioProdutoPorTalla(CallbackInventario callback)
        {
            var url = Remote.Instance.ApiGetDisponidadProductoSinCumplimientoZonas;

            var request = new Dictionary<string, string>()
            {
                { "Content-Type", "application/json" }
            };

            var values = new Dictionary<string, object>
            {
                { "productId", Id },
            };

            Remote.Instance.RequestString("POST", url, request, values, delegate (RequestStatusEnum requestStatus, string response, string error)
            {
                string message = error;
                List<Inventario> inventario = new List<Inventario>();
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var respuesta = JsonConvert.DeserializeObject<InventarioByStore>(response);
                        if (inventario != null)
                        {
                            if (respuesta.Inventories != null)
                                inventario = respuesta.Inventories;
                        }
                    }
                    catch (Exception ex)
                    {
                        requestStatus = RequestStatusEnum.Error;
                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(ex);
                            message = ex.Message;
                        }
                    }
                }
                callback?.Invoke(requestStatus, message, inventario);
            });
        }

        /// <summary>
        /// Same as GetInventarioProdutoPorTalla, but it also sends the current branch id from the
        /// user session as locationId.
        /// </summary>
        public void GetInventarioProdutoPorTallaPorLocacion(CallbackInventario callback)
        {
            var url = Remote.Instance.ApiGetDisponidadProducto;

            var request = new Dictionary<string, string>()
            {
                { "Content-Type", "application/json" }
            };

            var values = new Dictionary<string, object>
            {
                { "productId", Id },
                { "locationId", UserSessionController.GetLocalData().CurrentBranchId},
            };

            Remote.Instance.RequestString("POST", url, request, values, delegate (RequestStatusEnum requestStatus, string response, string error)
            {
                string message = error;
                List<Inventario> inventario = new List<Inventario>();
                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        var respuesta = JsonConvert.DeserializeObject<InventarioByStore>(response);
                        if (inventario != null)
                        {
                            if (respuesta.Inventories != null)
                                inventario = respuesta.Inventories;
                        }
                    }
                    catch (Exception ex)
                    {
                        requestStatus = RequestStatusEnum.Error;
                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("[JsonObject] Unkown type: {0}", response);
                            Console.WriteLine(ex);
                            message = ex.Message;
                        }
                    }
                }
                callback?.Invoke(requestStatus, message, inventario);
            });
        }

        /// <summary>
        /// Sku and Tallas are parallel arrays, so the matching size's index picks the SKU. With
        /// Tallas {"24","25"}, Sku {"A","B"} and size "25", the result is "B". A size that is not
        /// listed falls back to the first SKU.
        /// </summary>
        public string GetSkuTalla(string talla)
        {
            int i = 0;
            for (int j = 0; j < this.Tallas.Length; j++)
            {
                if (Tallas[j] == talla)
                {
                    i = j;
                    break;
                }
            }
            return Sku[i];
        }

        /// <summary>
        /// Sends the first SKU in the productId field, or an empty string when there is none.
        /// </summary>
        public void DeleteProductWishlist(Callback callback)
        {
            var url = Remote.Instance.ApiDeleteFavorito;

            var request = new Dictionary<string, string>()
            {
                { "Content-Type", "application/json" }
            };

            var values = new Dictionary<string, object>
            {
                { "productId", Sku.Count()>0 ? Sku[0] : String.Empty },
            };

            Remote.Instance.RequestString("POST", url, request, values, delegate (RequestStatusEnum requestStatus, string response, string error)
            {
                callback?.Invoke(requestStatus, error);
            });
        }
        #region ACTUALIZANDO LISTAS
        /// <summary>
        /// Only demo mode is handled. It saves the product locally and reports success after the
        /// delayed response. Any other mode reports an error at once.
        /// </summary>
        public void UpdateRemoteWishlist(Callback callback)
        {
            if (Remote.Instance.UseLocalDemo)
            {
                this.SaveLocal();
                Remote.Instance.DelayedResponse(delegate
                {
                    callback?.Invoke(RequestStatusEnum.Success, "El producto ha sido actualizado con éxito");
                }, 1000);
            }
            else
            {
                callback?.Invoke(RequestStatusEnum.Error, "Método no implementado.");
            }
        }
        #endregion

        #region FUNCIONES LOCALES

        /// <summary>
        /// Removes this product's row from the SQLite table.
        /// </summary>
        public void DeleteLocal()
        {
            Console.WriteLine("[{0}] Deleting id{1}…", nameof(ProductController), this.Id);
            Local.Instance.Delete(this);
            Console.WriteLine("[{0}] Deleted id{1}.", nameof(ProductController), this.Id);
        }

        /// <summary>
        /// Writes this product to the SQLite table, replacing an existing row that has the same
        /// primary key.
        /// </summary>
        public void SaveLocal()
        {
            Console.WriteLine("[{0}] Saving id{1}…", nameof(ProductController), this.Id);
            Local.Instance.InsertOrReplace(this);
            Console.WriteLine("[{0}] Saved id{1}.", nameof(ProductController), this.Id);
        }

        /// <summary>
        /// The branch's "mercantil" prices win when the branch uses them and a mercantil regular
        /// price exists. Otherwise the normal prices apply. Either way the offer price is used when
        /// it is positive, and the regular price otherwise.
        /// </summary>
        public double GetPrecioFinalMostrar()
        {
            userSession = UserSessionController.GetLocalData();
            if (userSession.CurrentBranch?.IsMercantilPrice == true && PrecioRegularMercantil > 0)
            {
                // An adjustment of 1 or less leaves the price unrounded. With no preferences the
                // lifted comparison is false, so the other branch runs with a factor of 1.0 and
                // the price is still rounded.
                if (UserPreferencesController.GetLocalData()?.PriceAdjustment <= 1)
                {
                    return PrecioOfertaMercantil > 0 ? PrecioOfertaMercantil : PrecioRegularMercantil; // Ajuste completo
                }
                else
                {
                    var precio = (PrecioOfertaMercantil > 0 ? PrecioOfertaMercantil : PrecioRegularMercantil) * (UserPreferencesController.GetLocalData()?.PriceAdjustment ?? 1.0); // Precio con ajuste
                    return RedondearPrecio(precio); // Redondear precio con ajuste
                }
            }
            if (UserPreferencesController.GetLocalData()?.PriceAdjustment <= 1)
            {
                return PrecioOferta > 0 ? PrecioOferta : PrecioRegular; // Ajuste completo
            }
            else
            {
                // With an adjustment of 1.5 and a regular price of 500, the result is 750, which
                // RedondearPrecio turns into 755.
                var precio = (PrecioOferta > 0 ? PrecioOferta : PrecioRegular) * (UserPreferencesController.GetLocalData()?.PriceAdjustment ?? 1.0); // Precio con ajuste
                return RedondearPrecio(precio); // Redondear precio con ajuste
            }
        }

        /// <summary>
        /// Same branch and adjustment logic as GetPrecioFinalMostrar, but it always starts from the
        /// regular price, so the crossed-out price can be shown next to the offer.
        /// </summary>
        public double GetPrecioOriginalMostrar()
        {
            userSession = UserSessionController.GetLocalData();
            if (userSession.CurrentBranch?.IsMercantilPrice == true && PrecioRegularMercantil > 0)
            {
                if (UserPreferencesController.GetLocalData()?.PriceAdjustment <= 1)
                {
                    return PrecioRegularMercantil; // Ajuste completo
                }
                else
                {
                    var precio = PrecioRegularMercantil * (UserPreferencesController.GetLocalData()?.PriceAdjustment ?? 1.0); // Precio con ajuste
                    return RedondearPrecio(precio); // Redondear precio con ajuste
                }
            }
            if (UserPreferencesController.GetLocalData()?.PriceAdjustment <= 1)
            {
                return PrecioRegular; // Ajuste completo
            }
            else
            {
                var precio = PrecioRegular * (UserPreferencesController.GetLocalData()?.PriceAdjustment ?? 1.0); // Precio con ajuste
                return RedondearPrecio(precio); // Redondear precio con ajuste
            }
        }

        /// <summary>
        /// Rounds up to a whole number, then moves the last digit up to 5 or 9. For example, 1210.3
        /// becomes 1211 and then 1215, and 347 becomes 349. Non-positive input gives 0.
        /// </summary>
        static int RedondearPrecio(double precio)
        {
            if (precio > 0)
            {
                // Redondear el precio hacia arriba al siguiente entero si tiene decimales
                precio = Math.Ceiling(precio);
                var ultimoDigito = precio.ToString().Last();
                int segundoPaso = 0;

                // Ajustar terminaciones a 9s y 5s basándose en los dígitos finales
                if (digitos9.Contains(ultimoDigito))
                    segundoPaso = 9 - int.Parse(ultimoDigito.ToString());
                else if (digitos5.Contains(ultimoDigito))
                    segundoPaso = 5 - int.Parse(ultimoDigito.ToString());
                precio += segundoPaso;

                // Asignar terminaciones de 9 y 5
                var precioInt = (int)precio;
                // The price is split into hundreds (m) and the last two digits (c).
                var m = precioInt / 100;
                var c = precioInt - 100 * m;
                var excepcion = 0;

                // Each price band sets a threshold. When the last two digits are at or below it,
                // the price drops to the previous hundred minus one. For example, 1215 (m=12,
                // c=15, threshold 15) becomes 1199, and 205 becomes 199. Below 200 the threshold
                // is 0, and c is never 0 after the step above, so nothing changes there.
                if (precio >= 200 && precio < 599)
                    excepcion = 5;
                else if (precio >= 600 && precio < 899)
                    excepcion = 9;
                else if (precio >= 900 && precio < 1599)
                    excepcion = 15;
                else if (precio >= 1600)
                    excepcion = 19;

                if (excepcion >= c)
                    precioInt = (m * 100) - 1;

                return precioInt;
            }

            return 0;
        }

        /// <summary>
        /// Copies the stored fields into a new product. It then splits the pipe lists, turns image
        /// names into full .jpg addresses under the images folder, and takes the Wishlist flag from
        /// local preferences when they exist.
        /// </summary>
        private static ProductController MapearProducto(DictionaryObject dictionary)
        {
            ProductController producto = new ProductController
            {
                Id = dictionary.GetLong("Id"),
                Nombre = dictionary.GetString("Nombre"),
                CategoriaId = dictionary.GetString("CategoriaId"),
                Categoria = dictionary.GetString("Categoria"),
                Catalogo = dictionary.GetString("Catalogo"),
                CatalogoId = dictionary.GetString("CatalogoId"),
                SKU = dictionary.GetString("SKU"),
                Imagen = dictionary.GetString("Imagen"),
                Thumbnail = dictionary.GetString("Thumbnail"),
                Wishlist = dictionary.GetBoolean("Wishlist"),
                Color = dictionary.GetString("Color"),
                Alto = dictionary.GetString("Alto"),
                PrecioRegular = dictionary.GetDouble("PrecioRegular"),
                PrecioOferta = dictionary.GetDouble("PrecioOferta"),
                Talla = dictionary.GetString("Talla"),
                Codigo = dictionary.GetInt("Codigo").ToString(),
                Descripcion = dictionary.GetString("Descripcion"),
                DescripcionLarga = dictionary.GetString("DescripcionLarga"),
                Suela = dictionary.GetString("Suela"),
                Acabado = dictionary.GetString("Acabado"),
                Calce = dictionary.GetString("Calce"),
                Pagina = 0,
                Marca = dictionary.GetString("Marca"),
                Visitas = (Int16)dictionary.GetInt("Visitas"),
                PrecioRegularMercantil = dictionary.GetDouble("PrecioRegularMercantil"),
                PrecioOfertaMercantil = dictionary.GetDouble("PrecioOfertaMercantil")
            };
            // The three splits keep index i of Sku, Imagenes and Tallas aligned with the same
            // position in the stored pipe strings. GetSkuTalla and GetTallaProducto depend on that
            // alignment.
            producto.Sku = producto.SKU.DivideByPipeArray();
            producto.Imagenes = producto.Imagen.DivideByPipeArray();
            producto.Tallas = producto.Talla.DivideByPipeArray();

            var images = Remote.Instance.ImagesAccess + "images/";
            for (int i = 0; i < producto.Imagenes.Length; i++)
                producto.Imagenes[i] = images + producto.Imagenes[i] + ".jpg";
            producto.Thumbnail = images + producto.Thumbnail + ".jpg";

            var preferencias = UserPreferencesController.GetLocalData();
            if (preferencias != null)
            {
                // Overrides the stored Wishlist value, so the flag follows the local wish list
                // whenever preferences are present.
                producto.Wishlist = preferencias.WishList.DivideByPipeList().Contains(producto.Id.ToString());
            }
            return producto;
        }

        #endregion FUNCIONES LOCALES

        /// <summary>
        /// Shape of the wish-list response. Output holds entries of one type: the first carries
        /// Status and the second carries the WishList items.
        /// </summary>
        class WishListOutput
        {
            public List<WishListProducts> Output { get; set; }
        }

        class WishListProducts
        {
            public List<WishList> WishList { get; set; }
            public string Status { get; set; }
        }

        class WishList
        {
            public string Sku { get; set; }
        }

        /// <summary>
        /// In-memory search entry that pairs a product id with its deduplicated lowercase keywords.
        /// </summary>
        class BusquedaProducto
        {
            public Int64 ProductoId { get; set; }
            public bool Descontinuado { get; set; }
            public List<string> Caracteristicas { get; set; }
        }

        /// <summary>
        /// Wrapper that the inventory responses are deserialized into.
        /// </summary>
        class InventarioByStore
        {
            public List<Inventario> Inventories { get; set; }
        }
    }
}
