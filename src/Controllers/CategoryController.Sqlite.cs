/*
 * Stores CategoryController rows and their products in the local SQLite database reached through
 * Local.Instance, linked as a tree. A child row's CategoryId holds its parent's Id, and a
 * product's CategoriaId holds that Id as text. Categorias and Productos load these children lazily
 * from the tables unless a list was assigned in memory. SaveLocal walks the tree downward, writing
 * each node before stamping and saving its children. DeleteLocal walks it the same way but removes
 * children before the node itself. GetRemoteDataForUser checks the user id, then either builds,
 * saves and reports a fixed demo tree or reports an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Garrino.Mobile.CouchBase;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
using Newtonsoft.Json;

namespace Garrino.Mobile.Controllers
{
    partial class CategoryController
    {
        /// <summary>
        /// Reads every stored category and calls DeleteLocal on each. DeleteLocal also deletes each
        /// row's children, so a child may be reached both from its parent and from this list, and
        /// Local.Instance.Delete can be called for it more than once.
        /// </summary>
        public static void DeleteAllLocalData()
        {
            var elements = Garrino.Mobile.Data.Local.Instance.Table<CategoryController>().ToList();
            elements.ForEach(item =>
            {
                item.DeleteLocal();
            });
        }


        /// <summary>
        /// Cache behind Categorias; null means not loaded yet. Once filled from the table it is
        /// never refreshed, so rows added later for this Id stay hidden until the property is set
        /// again.
        /// </summary>
        List<CategoryController> categories;
        /// <summary>
        /// SQLite.Ignore keeps this list out of the table's columns. The relation is stored only
        /// through each child's CategoryId.
        /// </summary>
        [SQLite.Ignore]
        public List<CategoryController> Categorias
        {
            get
            {
                // The first read loads the rows whose CategoryId equals this Id. An empty result
                // is cached as an empty list and not retried.
                if (categories == null)
                {
                    categories = GetAllLocalDataForCategory(Id);
                }
                return categories;
            }
            // Assigning a list, as the demo data does, replaces the cache, so the getter returns
            // it without touching the table.
            set
            {
                categories = value;
            }
        }

        /// <summary>
        /// Cache behind Productos, loaded once and replaced by the setter in the same way as the
        /// category cache.
        /// </summary>
        List<ProductController> products;
        [SQLite.Ignore]
        public List<ProductController> Productos
        {
            get
            {
                if (products == null)
                {
                    // Product children come from ProductController.GetAllLocalDataForCategory with
                    // this Id.
                    products = ProductController.GetAllLocalDataForCategory(Id);
                }
                return products;
            }
            set
            {
                products = value;
            }
        }

        /// <summary>
        /// Children of a category are the rows whose CategoryId equals the parent's Id, which is
        /// the link SaveLocal writes.
        /// </summary>
        public static List<CategoryController> GetAllLocalDataForCategory(long? categoryId)
        {
            return Local.Instance.Table<CategoryController>().Where(item => item.CategoryId == categoryId).ToList();
        }

        /// <summary>
        /// Local.Instance.Get looks the row up by id. Any exception it throws becomes a null
        /// result, so callers cannot tell a missing row from another failure.
        /// </summary>
        public static CategoryController GetLocalDataForId(long id)
        {
            try
            {
                return Local.Instance.Get<CategoryController>(id);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Receives the outcome. The message is null on demo success and a fixed text on warning or
        /// error.
        /// </summary>
        public delegate void Callback(RequestStatusEnum requestStatus, string message);

        /// <summary>
        /// Never contacts a server. It validates userId, then either loads the demo catalog into
        /// the local tables or reports an error. The callback may be null, since every invoke is
        /// null-conditional.
        /// </summary>
        public static void GetRemoteDataForUser(long userId, Callback callback)
        {
            // Ids of 0 or below, such as 0 or -5, produce a Warning and leave the tables
            // untouched.
            if (userId <= 0)
            {
                callback?.Invoke(RequestStatusEnum.Warning, "El identificador de usuario es inválido");
                return;
            }


            // Demo mode builds the whole catalog in memory and persists it through SaveLocal.
            if (Remote.Instance.UseLocalDemo)
            {
                // Every demo image URL is this base plus a slash and a file name. Top-level nodes
                // use APP_*.png files, and the rest use product photo names of the form <product
                // id>-<n>-medium.jpg.
                var imagenUrl = "https://demo-media.example/catalog/demo";
                // The demo tree has 28 categories (5 top-level, 7 second-level, 16 leaves) and 35
                // products. Top-level ids are thousands, their children add hundreds (1100, 1200),
                // and leaves add units (1101, 1102). Inner nodes set only Categorias and leaves
                // set only Productos. The list set here is used as is, while the other list is
                // read from the tables when SaveLocal touches it. No initializer sets CategoryId;
                // SaveLocal fills it in for every child.
                var categorias = new List<CategoryController>
                {
                    new CategoryController
                    {
                        // Top-level "Dama" node with three children: 1100 with two leaves, 1200
                        // with five and 1300 with one, 14 products in all. Its image is an
                        // APP_*.png file rather than a product photo, as for the other top-level
                        // nodes. Like them it has no products of its own, so SaveLocal's Productos
                        // read for it asks ProductController.GetAllLocalDataForCategory for Id
                        // 1000.
                        Id = 1000,
                        Nombre = "Dama",
                        ImageUrl = imagenUrl + "/APP_DAMA.png",
                        Categorias = new List<CategoryController>
                        {
                            new CategoryController
                            {
                                // Second-level node holding leaves 1101 and 1102, three products
                                // each. Its ImageUrl repeats the first photo of the first product
                                // in its first leaf. Every second-level and leaf node in the demo
                                // follows this rule.
                                Id = 1100,
                                Nombre = "Zapatilla",
                                ImageUrl = imagenUrl + "/158642-1-medium.jpg",
                                Categorias = new List<CategoryController>
                                {
                                     new CategoryController
                                     {
                                         // Leaf node: only Productos is set. When SaveLocal reads
                                         // Categorias for it, the getter queries the table for
                                         // rows whose CategoryId is 1101, which on a fresh table
                                         // returns none.
                                         Id = 1101,
                                         Nombre = "Cerrada",
                                         ImageUrl = imagenUrl + "/158642-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                             {
                                                 // First demo product. Its ProductosRelacionadosIds
                                                 // lists its own id and the other two in leaf 1101.
                                                 // The same holds across the tree: each product's
                                                 // related ids are exactly the products of its own
                                                 // leaf, itself included. Tallas holds each size as a
                                                 // string, while Talla is one text giving the range.
                                                 Id = 158642,
                                                 Codigo = "632254",
                                                 Pagina = 394,
                                                 PrecioRegular = 459.00,

                                                  ProductosRelacionadosIds = new long[]
                                                 {
                                                     158642,
                                                     158653,
                                                     159142
                                                 },
                                                 Tallas = new []
                                                 {
                                             "22", "23", "24", "25", "26"
                                                 },

                                                  Visitas = 7,
                                                 Acabado = "TEXTIL DURAZNO",
                                                 Alto = "ENTRE 6 Y 7 CMS",
                                                 Calce = "NORMAL",
                                                 Catalogo = "DAMA OTOÑO INVIERNO 2020",
                                                 Colores = new []
                                                 {
                                                     "OCRE"
                                                 },
                                                 Descripcion = "Las alpargatas son el zapato más inmortal del verano. Son un calzado tan clásico como actual, no resultan pretenciosas, son tremendamente elegantes en su simplicidad. La marca Uh Lulu by Eh te ofrece este diseño con plataforma elaborado en gamuza sintética con detalles de corte láser. Átalas a tus tobillos con ayuda de su hebilla. Esta versión color ocre podrás lucirla con una blusa de manga corta celeste y unos jeans de corte pitillo azules para un almuerzo en domingo con amigos.",
                                                Imagenes = new string[]
                                                 {
                                                     imagenUrl + "/158642-1-medium.jpg",
                                                     imagenUrl + "/158642-2-medium.jpg",
                                                     imagenUrl + "/158642-3-medium.jpg",
                                                     imagenUrl + "/158642-4-medium.jpg",
                                                     imagenUrl + "/158642-5-medium.jpg"
                                                 },
                                                 Marca = "UH LULU by EH!",
                                                 Nombre = "PHU LULU BY EH 14003 DURZ OCRE 22/26",
                                                 Suela = "BAHAMAS",
                                                 Talla = "22/26 E"
                                             },
                                              new ProductController
                                             {
                                                 Id = 158653,
                                                 Codigo = "632369",
                                                 Pagina = 119,
                                                 PrecioRegular = 639.00,

                                                  ProductosRelacionadosIds = new long[]
                                                 {
                                                     158642, 158653, 159142
                                                 },
                                                  Tallas = new []
                                                 {
                                             "23", "24", "25", "26"
                                                 },
                                                  Visitas = 7,
                                                 Acabado = "SINTETICO CABRA",
                                                 Alto = "ENTRE 5 Y 6 CMS",
                                                 Calce = "NORMAL",
                                                 Catalogo = "DAMA OTOÑO INVIERNO 2020",
                                                 Colores = new []
                                                 {
                                                     "NEGRO", "MAQUILLAJE"
                                                 },
                                                 Descripcion = "Un solo par de zapatos nunca será suficiente. La marca Ursula Ferrer trae para ti esta propuesta 2 Pack. Su diseño clásico y formal los hace el duo perfecto para que puedan acompañarte a la oficina. Disponible en dos colores muy combinables: nude y negro.",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/158653-1-medium.jpg",
                                                     imagenUrl + "/158653-2-medium.jpg",
                                                     imagenUrl + "/158653-3-medium.jpg",
                                                     imagenUrl + "/158653-4-medium.jpg",
                                                     imagenUrl + "/158653-5-medium.jpg"
                                                 },
                                                 Marca = "URSULA FERRER",
                                                 Nombre = "URSULA FERR 75220 SINT CAB NGO/MAQ 23/26",
                                                 Suela = "ROMA",
                                                 Talla = "23/26 E"
                                             },
                                              new ProductController
                                             {
                                                 Id = 159142,
                                                 Codigo = "637130",

                                                 PrecioOferta = 324.00,
                                                 PrecioRegular = 709.00,

                                                  ProductosRelacionadosIds = new long[]
                                                 {
                                                     158642, 158653, 159142
                                                 },
                                                  Tallas = new []
                                                 {
                                             "23", "24", "25", "26"
                                                 },
                                                  Visitas = 7,
                                                 Acabado = "TEXTIL DURAZNO",
                                                 Alto = "ENTRE 5 Y 6 CMS",
                                                 Calce = "NORMAL",
                                                 Colores = new []
                                                 {
                                                     "NEGRO", "OCRE"
                                                 },
                                                 Descripcion = "Dale a tus pasos un toque trendy con este 2 pack de zapatos estilo slingback con tacón bajo de la marca La Gioconda. Si buscas un modelo casual y a la moda, estas zapatillas cerradas son perfectas para ti. Las encontrarás en color negro y ocre.",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/159142-1-medium.jpg",
                                                     imagenUrl + "/159142-2-medium.jpg",
                                                     imagenUrl + "/159142-3-medium.jpg",
                                                     imagenUrl + "/159142-4-medium.jpg",
                                                     imagenUrl + "/159142-5-medium.jpg"
                                                 },
                                                 Marca = "LA GIOCONDA",
                                                 Nombre = "LA GIOCONDA 8703 DURZ NEGRO/OCRE 23/26",
                                                 Suela = "FLOR",
                                                 Talla = "23/26 E"
                                             },
                                         }
                                     },
                                     new CategoryController
                                     {
                                         Id = 1102,
                                         Nombre = "Abierta",
                                         ImageUrl = imagenUrl + "/158688-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                             {
                                                 // Offer-priced product in leaf 1102: PrecioOferta
                                                 // 255 sits below PrecioRegular 389, and every
                                                 // PrecioOferta in the demo is below its regular
                                                 // price. Products with an offer set neither Pagina
                                                 // nor Catalogo, while every product with a Pagina
                                                 // also has a Catalogo. Code reading these rows must
                                                 // therefore allow either pair to be unset.
                                                 Id = 158688,
                                                 Codigo = "632704",

                                                 PrecioOferta = 255.00,
                                                 PrecioRegular = 389.00,

                                                  ProductosRelacionadosIds = new long[]
                                                 {
                                                     158688,
                                                     158750,
                                                     160751
                                                 },
                                                  Tallas = new []
                                                 {
                                             "22", "23", "24", "25", "26", "27"
                                                 },
                                                  Visitas = 9,
                                                 Acabado = "SINTETICO TOLTECA",
                                                 Alto = "ENTRE 6 Y 7 CMS",
                                                 Calce = "NORMAL",
                                                 Colores = new []
                                                 {
                                                     "BLANCO"
                                                 },
                                                 Descripcion = "Déjate sorprender por este par de zapatos abiertos de media plataforma marca Uh Lulu by Eh. Su tacón ancho y su detalle de hebilla en el empeine darán el toque trendy que has estado buscando. Encuéntralos en un alegre y veraniego color blanco. ¡Los amarás!",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/158688-1-medium.jpg",
                                                     imagenUrl + "/158688-2-medium.jpg",
                                                     imagenUrl + "/158688-3-medium.jpg",
                                                     imagenUrl + "/158688-4-medium.jpg",
                                                     imagenUrl + "/158688-5-medium.jpg"
                                                 },
                                                 Marca = "UH LULU by EH!",
                                                 Nombre = "UH LULU BY EH P2305 TOLTECA BLANCO 22/27",
                                                 Suela = "MARA",
                                                 Talla = "22/27 E"
                                             },
                                              new ProductController
                                             {
                                                 Id = 158750,
                                                 Codigo = "633293",

                                                 PrecioOferta = 263.00,
                                                 PrecioRegular = 459.00,

                                                  ProductosRelacionadosIds = new long[]
                                                 {
                                                     158688, 158750, 160751
                                                 },
                                                  Tallas = new []
                                                 {
                                             "22", "22.5", "23", "23.5", "24", "24.5", "25", "25.5", "26", "26.5", "27"
                                                 },
                                                  Visitas = 5,
                                                 Acabado = "SINTETICO OPERA",
                                                 Alto = "ENTRE 9 Y 10 CMS",
                                                 Calce = "NORMAL",
                                                 Colores = new []
                                                 {
                                                     "BLANCO"
                                                 },
                                                 Descripcion = "Los tacones de moda mas chic de esta temporada Miracol los tiene para ti. Disponible en un primaveral color blanco para que puedas combinarlo con todo. Su tacón de aguja darán elegancia y porte a cada uno de tus pasos. Vanguardista y a la moda con Miracol by Mama Lola.",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/158750-1-medium.jpg",
                                                     imagenUrl + "/158750-2-medium.jpg",
                                                     imagenUrl + "/158750-3-medium.jpg",
                                                     imagenUrl + "/158750-4-medium.jpg",
                                                     imagenUrl + "/158750-5-medium.jpg"
                                                 },
                                                 Marca = "MIRACOL by MAMA LOLA",
                                                 Nombre = "MIRACOL BY MAMA LOLA 1522 OPER BCO 22/27",
                                                 Suela = "DIANA",
                                                 Talla = "22/27 E"
                                             },
                                              new ProductController
                                             {
                                                 Id = 160751,
                                                 Codigo = "652375",
                                                 Pagina = 83,
                                                 PrecioRegular = 449.00,

                                                  ProductosRelacionadosIds = new long[]
                                                 {
                                                     158688, 158750, 160751
                                                 },
                                                  Tallas = new []
                                                 {
                                             "22", "22.5", "23", "23.5", "24", "24.5", "25", "25.5", "26", "26.5", "27"
                                                 },
                                                  Visitas = 7,
                                                 Acabado = "SINTETICO CREMONA",
                                                 Alto = "ENTRE 8 Y 9 CMS",
                                                 Calce = "NORMAL",
                                                 Catalogo = "DAMA OTOÑO INVIERNO 2020",
                                                 Colores = new []
                                                 {
                                                     "ROJO"
                                                 },
                                                 Descripcion = "Cualquier vestido es buena excusa para usar los zapatos Miracol by Mama Lola para dama. Confeccionados en material sintético, el diseño es fresco y ligero, el cierre es con cinta para un ajuste adecuado, y el tacón mide 8 cm de altura. Combina estos zapatos con un vestido en la siguiente fiesta, o con un pantalón de vestir en un día de oficina. Elige tu talla y pide tus nuevos zapatos Miracol by Mama Lola en color rojo.",
                                                 Imagenes = new []
                                                 {
                                                     imagenUrl + "/160751-1-medium.jpg",
                                                     imagenUrl + "/160751-2-medium.jpg",
                                                     imagenUrl + "/160751-3-medium.jpg",
                                                     imagenUrl + "/160751-4-medium.jpg",
                                                     imagenUrl + "/160751-5-medium.jpg"
                                                 },
                                                 Marca = "MIRACOL by MAMA LOLA",
                                                 Nombre = "MIRACOL by M 160 CREMONA ROJO 22/27",
                                                 Suela = "BAMBU",
                                                 Talla = "22/27 M"
                                             },
                                         }
                                     },
                                }
                            },
                            new CategoryController
                            {
                                Id = 1200,
                                Nombre = "Sandalia",
                                ImageUrl = imagenUrl + "/158595-1-medium.jpg",
                                Categorias = new List<CategoryController>
                                {
                                     new CategoryController
                                     {
                                         // First of the five leaves under 1200 "Sandalia", ids
                                         // 1201 to 1205. Each holds one product, so each of those
                                         // products lists only itself in ProductosRelacionadosIds.
                                         Id = 1201,
                                         Nombre = "Piso",
                                         ImageUrl = imagenUrl + "/158595-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                            new ProductController
                                            {
                                                // The only product of leaf 1201, with Pagina 299 and
                                                // a Catalogo but no offer price. Its Imagenes array
                                                // ends with a trailing comma, which C# accepts, so
                                                // it still holds five URLs.
                                                Id = 158595,
                                                Codigo = "631782",
                                                Pagina = 299,
                                                PrecioRegular = 449.00,

                                                ProductosRelacionadosIds = new long[] { 158595 },
                                                Tallas = new [] { "23", "24", "25", "26" },
                                                 Visitas = 5,
                                                Acabado = "SINTETICO CARNAZA",
                                                Alto = "DE 0 A 4 cms",
                                                Calce = "NORMAL",
                                                Catalogo = "DAMA OTOÑO INVIERNO 2020",
                                                Colores = new [] { "NEGRO" },
                                                Descripcion = "Amamos el verano y con ello las sandalias. Moo Moo presenta este diseño de alpargatas. Elaboradas con textura de gamuza sintética en color negro. Su plataforma dará altura y estilismo a tus pasos. El toque chic lo darán sus agujetas que deberás amarrar a tus piernas.",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/158595-1-medium.jpg",
                                                    imagenUrl + "/158595-2-medium.jpg",
                                                    imagenUrl + "/158595-3-medium.jpg",
                                                    imagenUrl + "/158595-4-medium.jpg",
                                                    imagenUrl + "/158595-5-medium.jpg",
                                                },
                                                Marca = "MOO MOO",
                                                Nombre = "MOO MOO 5003 SINT CARNAZA NEGRO 23/26",
                                                Suela = "EVA",
                                                Talla = "23/26 E"
                                            },
                                         }
                                     },
                                     new CategoryController
                                     {
                                         Id = 1202,
                                         Nombre = "Plataforma",
                                         ImageUrl = imagenUrl + "/158521-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                             {
                                                 // The only product of leaf 1202, with an offer of
                                                 // 230 against a regular 359 and six whole-number
                                                 // sizes from 22 to 27.
                                                 Id = 158521,
                                                 Codigo = "631060",

                                                 PrecioOferta = 230.00,
                                                 PrecioRegular = 359.00,

                                                  ProductosRelacionadosIds = new long[] { 158521 },
                                                  Tallas = new [] { "22" , "23" , "24" , "25" , "26" , "27" },
                                                  Visitas = 5,
                                                 Acabado = "SINTETICO CARNAZA",
                                                 Alto = "ENTRE 5 Y 6 CMS",
                                                 Calce = "NORMAL",
                                                 Colores = new [] { "TAUPE" },
                                                 Descripcion = "Si eres fashionista por naturaleza, tenemos los zapatos ideales para ti. Hot te ofrece este diseño de sandalias que son ¡toda una tendencia! Te van a encantar porque comprenden perfectamente el street style. Llego la hora de caminar a todos lados, Hot en cada paso.",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/158521-1-medium.jpg",
                                                     imagenUrl + "/158521-2-medium.jpg",
                                                     imagenUrl + "/158521-3-medium.jpg",
                                                     imagenUrl + "/158521-4-medium.jpg",
                                                     imagenUrl + "/158521-5-medium.jpg",
                                                  },
                                                 Marca = "HOT",
                                                 Nombre = "HOT 76352 SINT CARNAZA TAUPE 22/27",
                                                 Suela = "RODEO",
                                                 Talla = "22/27 E"
                                             },
                                         }
                                     },
                                      new CategoryController
                                     {
                                         Id = 1203,
                                         Nombre = "Playera",
                                         ImageUrl = imagenUrl + "/159359-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                             {
                                                 // The only product of leaf 1203, and the only demo
                                                 // product with none of Pagina, PrecioOferta or
                                                 // Catalogo. PrecioRegular 289 alone gives its price.
                                                 Id = 159359,
                                                 Codigo = "639206",

                                                 PrecioRegular = 289.00,

                                                  ProductosRelacionadosIds = new long[] { 159359 },
                                                  Tallas = new [] { "23" , "24" , "25" , "26" , "27" },
                                                  Visitas = 5,
                                                 Acabado = "POLIESTER",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Colores = new [] { "ORO ROSADO" },
                                                 Descripcion = "Sandalias muy de tendencia, súper cómodas y muy diferentes las encontrarás en la marca Vosse. Este estilo de tiras con hebilla y aplicación de cristal en color oro rosado serán el must have este verano. Se ven bien con todo, desde unos mom jeans y una camiseta básica, con vestiditos o shorts, con faldas de todos los largos y hasta con tu bikini solo.",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/159359-1-medium.jpg",
                                                     imagenUrl + "/159359-2-medium.jpg",
                                                     imagenUrl + "/159359-3-medium.jpg",
                                                     imagenUrl + "/159359-4-medium.jpg",
                                                     imagenUrl + "/159359-5-medium.jpg",
                                                  },
                                                 Marca = "VOSSE",
                                                 Nombre = "VOSSE PT405 POLIESTER ORO ROSADO 23/27",
                                                 Suela = "JELLY",
                                                 Talla = "23/27 E"
                                             },
                                         }
                                     },
                                     new CategoryController
                                     {
                                         Id = 1204,
                                         Nombre = "Confort piso",
                                         ImageUrl = imagenUrl + "/156413-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                             {
                                                 // The only product of leaf 1204. Its Suela is the
                                                 // literal text "N/A", stored like any other value.
                                                 Id = 156413,
                                                 Codigo = "611181",
                                                 PrecioOferta = 247.00,
                                                 PrecioRegular = 499.00,

                                                  ProductosRelacionadosIds = new long[] { 156413 },
                                                  Tallas = new [] { "23" , "24" , "25" , "26" , "27" },
                                                  Visitas = 5,
                                                 Acabado = "SINTETICO",
                                                 Alto = "ENTRE 5 Y 6 CMS",
                                                 Calce = "NORMAL",
                                                 Colores = new [] { "NEGRO" },
                                                 Descripcion = "Sandalias marca Vosse con ajuste de velcro y plantilla ultra acojinada. Perfectas para días de playa o casuales, este modeloviene en material sintético color negro, con una ligera plataforma blanca para darte más altura sin perder comodidad y movimiento.",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/156413-1-medium.jpg",
                                                     imagenUrl + "/156413-2-medium.jpg",
                                                     imagenUrl + "/156413-3-medium.jpg",
                                                     imagenUrl + "/156413-4-medium.jpg",
                                                     imagenUrl + "/156413-5-medium.jpg"
                                                 },
                                                 Marca = "VOSSE",
                                                 Nombre = "VOSSE 82120 SINTETICO NEGRO 23/27",
                                                 Suela = "N/A",
                                                 Talla = "23/27 E"
                                             },
                                         }
                                     },
                                      new CategoryController
                                     {
                                         Id = 1205,
                                         Nombre = "Confort alto",
                                         ImageUrl = imagenUrl + "/159344-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                             {
                                                 // The only product of leaf 1205. Its Nombre is the
                                                 // same text as product 156413 in leaf 1204, although
                                                 // Id, Codigo, prices and Suela differ. Nombre
                                                 // therefore cannot identify a product; Id is the
                                                 // distinguishing key.
                                                 Id = 159344,
                                                 Codigo = "639051",
                                                 PrecioOferta = 315.00,
                                                 PrecioRegular = 459.00,

                                                  ProductosRelacionadosIds = new long[] { 159344 },
                                                  Tallas = new [] { "23" , "24" , "25" , "26" , "27" },
                                                  Visitas = 5,
                                                 Acabado = "SINTETICO",
                                                 Alto = "ENTRE 4 Y 5 CMS",
                                                 Calce = "NORMAL",
                                                 Colores = new [] { "NEGRO" },
                                                 Descripcion = "Sandalias marca Vosse con ajuste de velcro y plantilla ultra acojinada. Perfectas para lucirlas tanto en la playa como en la ciudad. Modelo elaborado en material sintético color negro. Cuenta con una ligera plataforma que dará más altura a tu figura sin perder comodidad. ¡Adquiérelas ya!",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/159344-1-medium.jpg",
                                                     imagenUrl + "/159344-2-medium.jpg",
                                                     imagenUrl + "/159344-3-medium.jpg",
                                                     imagenUrl + "/159344-4-medium.jpg",
                                                     imagenUrl + "/159344-5-medium.jpg"
                                                 },
                                                 Marca = "VOSSE",
                                                 Nombre = "VOSSE 82120 SINTETICO NEGRO 23/27",
                                                 Suela = "YAQITE",
                                                 Talla = "23/27 E"
                                             },
                                         }
                                     },
                                }
                            },
                             new CategoryController
                            {
                                Id = 1300,
                                Nombre = "Escolar",
                                ImageUrl = imagenUrl + "/151276-1-medium.jpg",
                                Categorias = new List<CategoryController>
                                {
                                     new CategoryController
                                     {
                                         // The only leaf under 1300, sharing the name "Escolar"
                                         // with its parent and with 3102. 2101 and 4100 also share
                                         // "Casual", and 3100 and 3101 share "Deportivo". Category
                                         // names are not unique, so lookups must use Id.
                                         Id = 1301,
                                         Nombre = "Escolar",
                                         ImageUrl = imagenUrl + "/151276-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                              new ProductController
                                             {
                                                 // First of three products in this leaf, with eleven
                                                 // sizes from 22 to 27 in half steps, written with a
                                                 // dot as "22.5".
                                                 Id = 151276,
                                                 Codigo = "561276",
                                                 Pagina = 226,
                                                 PrecioRegular = 679.00,

                                                  ProductosRelacionadosIds = new long[] { 151276, 156180, 160339, },
                                                  Tallas = new [] { "22" , "22.5" , "23" , "23.5" , "24" , "24.5" , "25" , "25.5" , "26" , "26.5" , "27" },
                                                  Visitas = 5,
                                                 Acabado = "FLOR ENTERA",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Catalogo = "DAMA OTOÑO INVIERNO 2020",
                                                 Colores = new [] { "NEGRO" },
                                                 Descripcion = "Los días de escuela se van a convertir en sus favoritos. Con los zapatos escolares Flexi disfrutarás al máximo la hora del recreo. Su corte de piel en color negro los hace lucir increíbles mientras que el forro de piel y la plantilla acolchada le dan la comodidad que necesita para que cada paso sea suave. Luce hermosa y saca buenas calificaciones con los zapatos escolares de la marca Flexi.",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/151276-1-medium.jpg",
                                                     imagenUrl + "/151276-2-medium.jpg",
                                                     imagenUrl + "/151276-3-medium.jpg",
                                                     imagenUrl + "/151276-4-medium.jpg",
                                                     imagenUrl + "/151276-5-medium.jpg"
                                                 },
                                                 Marca = "FLEXI",
                                                 Nombre = "FLEXI 35802 FLOR ENTERA NEGRO 22/27",
                                                 Suela = "DASHA",
                                                 Talla = "22/27 M"
                                             },
                                              new ProductController
                                             {
                                                 Id = 156180,
                                                 Codigo = "608950",

                                                 PrecioOferta = 424.00,
                                                 PrecioRegular = 749.00,

                                                  ProductosRelacionadosIds = new long[] { 151276, 156180, 160339, },
                                                  Tallas = new [] { "22" , "22.5" , "23" , "23.5" , "24" , "24.5" , "25" , "25.5" , "26" , "26.5" , "27" },
                                                  Visitas = 9,
                                                 Acabado = "FLOR ENTERA ESPERANZA",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Colores = new [] { "NEGRO" },
                                                 Descripcion = "Estos zapatos escolares de Flexi tienen un estilo clásico y femenino, además, su diseño en corte de piel natural, da como resultado un zapato duradero y de gran calidad. Consíguelos en tu talla para que los luzcas con tu uniforme en este regreso a clases.",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/156180-1-medium.jpg",
                                                     imagenUrl + "/156180-2-medium.jpg",
                                                     imagenUrl + "/156180-3-medium.jpg",
                                                     imagenUrl + "/156180-4-medium.jpg",
                                                     imagenUrl + "/156180-5-medium.jpg"
                                                 },
                                                 Marca = "FLEXI",
                                                 Nombre = "FLEXI 35307 FLOR ENTERA NEGRO 22/27",
                                                 Suela = "JANE",
                                                 Talla = "22/27 M"
                                             },
                                             new ProductController
                                             {
                                                 Id = 160339,
                                                 Codigo = "648625",
                                                 Pagina = 230,
                                                 PrecioRegular = 289.00,

                                                  ProductosRelacionadosIds = new long[] { 151276, 156180, 160339, },
                                                  Tallas = new [] { "22" , "22.5" , "23" , "23.5" , "24" , "24.5" , "25" , "25.5" , "26" },
                                                  Visitas = 7,
                                                 Acabado = "SINTETICO CABRA",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Catalogo = "DAMA OTOÑO INVIERNO 2020",
                                                 Colores = new [] { "NEGRO" },
                                                 Descripcion = "Ligeros, cómodos y suaves, así son los zapatos de la marca Rocas hechos con material sintético color negro que la llevaran a la escuela haciéndola lucir muy linda. El corte bajo le da comodidad para que pueda ir de un salón a otro con mucha energía, la cinta del empeine le agrega un ajuste suave para que el zapato no resbale mientras se divierte a la hora del recreo, la cuña interna le da estabilidad a sus pasos ¿Lista para combinar su uniforme con las ganas de aprender?",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/160339-1-medium.jpg",
                                                     imagenUrl + "/160339-2-medium.jpg",
                                                     imagenUrl + "/160339-3-medium.jpg",
                                                     imagenUrl + "/160339-4-medium.jpg",
                                                     imagenUrl + "/160339-5-medium.jpg"
                                                 },
                                                 Marca = "ROCAS",
                                                 Nombre = "ROCAS 3096 SINT CABRA NEGRO 22/26",
                                                 Suela = "UVA",
                                                 Talla = "22/26 M"
                                             },
                                         }
                                     },
                                }
                            },
                        },
                    },
                    new CategoryController
                    {
                        Id = 2000,
                        Nombre = "Caballero",
                        ImageUrl = imagenUrl + "/APP_CABALLERO.png",
                        Categorias = new List<CategoryController>
                        {
                            new CategoryController
                            {
                                // The only child of top-level 2000. It holds two leaves: 2101 with
                                // three products and 2102 with two.
                                Id = 2100,
                                Nombre = "Urbano",
                                ImageUrl = imagenUrl + "/156464-1-medium.jpg",
                                Categorias = new List<CategoryController>
                                {
                                      new CategoryController
                                     {
                                         // Leaf with three products whose related-id lists all
                                         // read 156464, 158848, 160629.
                                         Id = 2101,
                                         Nombre = "Casual",
                                         ImageUrl = imagenUrl + "/156464-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                            {
                                                // The offer price 501.08 shows that prices are not
                                                // whole numbers; 247.13 on product 156656 is
                                                // another. Colores lists three entries with a
                                                // trailing comma, which adds no element.
                                                Id = 156464,
                                                Codigo = "611698",
                                                PrecioOferta = 501.08,
                                                PrecioRegular = 769.00,
                                                ProductosRelacionadosIds = new long[] {156464, 158848, 160629 },
                                                Tallas = new [] { "25", "25.5" , "26" , "26.5" , "27" , "27.5" , "28" , "28.5" , "29" },
                                                Visitas = 7,
                                                Acabado = "SINTETICO",
                                                Alto = "DE 0 A 4 cms",
                                                Calce = "NORMAL",
                                                Colores = new [] { "NEGRO" , "BLANCO" , "ROJO", },
                                                Descripcion = "Este zapato de la marca Polo Hpc está disponible en material color negro con detalle en blanco/rojo, pero también en color blanco con detalle marino/rojo ¡Elige tu favorito!",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/156464-1-medium.jpg",
                                                    imagenUrl + "/156464-2-medium.jpg",
                                                    imagenUrl + "/156464-3-medium.jpg",
                                                    imagenUrl + "/156464-4-medium.jpg",
                                                    imagenUrl + "/156464-5-medium.jpg"
                                                },
                                                Marca = "POLO HPC",
                                                Nombre = "POLOHPC 390 SINT NEGRO/BLANCO/ROJO 25/29",
                                                Suela = "CAJA",
                                                Talla = "25/29 M"
                                            },
                                             new ProductController
                                             {
                                                 Id = 158848,
                                                 Codigo = "634264",
                                                 Pagina = 201,
                                                 PrecioRegular = 459.00,
                                                  ProductosRelacionadosIds = new long[] { 156464, 158848, 160629 },
                                                  Tallas = new [] { "26" , "27" , "28" , "29" },
                                                  Visitas = 5,
                                                 Acabado = "LONA",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Catalogo = "CABALLERO OTOÑO INVIERNO 2020",
                                                 Colores = new [] { "NEGRO" , "AZUL" , "BEIGE", },
                                                 Descripcion = "Con un aire veraniego se renuevan estas increíbles alpargatas para caballero de la marca Royal Men. Fusión de comodidad y estilo clásico es lo que encontrarás en estas zapatillas imprescindibles del verano. Da click y llévate a casa esta edición 2 pack.",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/158848-1-medium.jpg",
                                                    imagenUrl + "/158848-2-medium.jpg",
                                                    imagenUrl + "/158848-3-medium.jpg",
                                                    imagenUrl + "/158848-4-medium.jpg",
                                                    imagenUrl + "/158848-5-medium.jpg"
                                                },
                                                 Marca = "ROYAL MEN",
                                                 Nombre = "ROYAL MEN CC10 LONA NGO/AZUL/BEIGE 26/29",
                                                 Suela = "TAPETE EVA",
                                                 Talla = "26/29 E"
                                             },
                                              new ProductController
                                             {
                                                 Id = 160629,
                                                 Codigo = "651154",
                                                 Pagina = 124,
                                                 PrecioRegular = 459.00,
                                                  ProductosRelacionadosIds = new long[] { 156464, 158848, 160629 },
                                                  Tallas = new [] { "26" , "26.5" , "27" , "27.5" , "28" , "28.5" , "29" },
                                                  Visitas = 9,
                                                 Acabado = "MALLA CRONOS",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Catalogo = "CABALLERO OTOÑO INVIERNO 2020",
                                                 Colores = new [] { "AZUL MARINO" },
                                                 Descripcion = "Un día de paseo por la ciudad amerita un calzado cómodo. Lleva contigo los tenis Mr. Shu y experimenta caminatas largas y ligeras. Su confección en malla textil te brinda comodidad y transpirabilidad, mientras que el cierre con resorte te permite un ajuste cómodo y personalizado. Disfruta de este modelo en color azul marino y combínalo con tus outfits favoritos. Ordena ahora tu par y luce los tenis Mr. Shu para caballero.",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/160629-1-medium.jpg",
                                                    imagenUrl + "/160629-2-medium.jpg",
                                                    imagenUrl + "/160629-3-medium.jpg",
                                                    imagenUrl + "/160629-4-medium.jpg",
                                                    imagenUrl + "/160629-5-medium.jpg"
                                                },
                                                 Marca = "MR SHU",
                                                 Nombre = "MR SHU 208 CRONOS MARINO 26/29",
                                                 Suela = "DORA",
                                                 Talla = "26/29 M"
                                             },
                                         }
                                     },
                                      new CategoryController
                                     {
                                         Id = 2102,
                                         Nombre = "Piloto",
                                         ImageUrl = imagenUrl + "/158794-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                             {
                                                 // First of two products in leaf 2102. Both share
                                                 // Pagina 102, PrecioRegular 459, Catalogo and
                                                 // Descripcion text, and differ in Id, Codigo,
                                                 // Visitas and Colores.
                                                 Id = 158794,
                                                 Codigo = "633724",
                                                 Pagina = 102,

                                                 PrecioRegular = 459.00,

                                                  ProductosRelacionadosIds = new long[] { 158794, 158796 },
                                                  Tallas = new [] { "26", "26.5" , "27" , "27.5" , "28" , "28.5" , "29" },
                                                  Visitas = 7,
                                                 Acabado = "SINTETICO COBI LISO",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Catalogo = "CABALLERO PRIMAVERA VERANO 2020",
                                                 Colores = new [] { "NEGRO" , "ROJO" },
                                                 Descripcion = "La mejor manera de complementar tu look es con calzado Marcopolo. Su diseño color rojo con detalles en color blanco, los hacen ideales para combinar con tu estilo moderno y juvenil. Su corte sintético, te ofrece comodidad y durabilidad, por lo que podrás llevarlos con confianza a cualquier lugar.",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/158794-1-medium.jpg",
                                                     imagenUrl + "/158794-2-medium.jpg",
                                                     imagenUrl + "/158794-3-medium.jpg",
                                                     imagenUrl + "/158794-4-medium.jpg",
                                                     imagenUrl + "/158794-5-medium.jpg"
                                                 },
                                                 Marca = "MARCOPOLO",
                                                 Nombre = "MARCOPOLO 6020 COBI LISO NGO/ROJO 26/29",
                                                 Suela = "F1",
                                                 Talla = "26/29 M"
                                             },
                                             new ProductController
                                             {
                                                 Id = 158796,
                                                 Codigo = "633732",
                                                 Pagina = 102,

                                                 PrecioRegular = 459.00,

                                                  ProductosRelacionadosIds = new long[] { 158794, 158796 },
                                                  Tallas = new [] { "26", "26.5" , "27" , "27.5" , "28" , "28.5" , "29" },
                                                  Visitas = 9,
                                                 Acabado = "SINTETICO COBI LISO",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Catalogo = "CABALLERO PRIMAVERA VERANO 2020",
                                                 Colores = new [] { "ROJO" },
                                                 Descripcion = "La mejor manera de complementar tu look es con calzado Marcopolo. Su diseño color rojo con detalles en color blanco, los hacen ideales para combinar con tu estilo moderno y juvenil. Su corte sintético, te ofrece comodidad y durabilidad, por lo que podrás llevarlos con confianza a cualquier lugar.",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/158796-1-medium.jpg",
                                                     imagenUrl + "/158796-2-medium.jpg",
                                                     imagenUrl + "/158796-3-medium.jpg",
                                                     imagenUrl + "/158796-4-medium.jpg",
                                                     imagenUrl + "/158796-5-medium.jpg"
                                                 },
                                                 Marca = "MARCOPOLO",
                                                 Nombre = "MARCOPOLO 6020 COBI LISO ROJO 26/29",
                                                 Suela = "F1",
                                                 Talla = "26/29 M"
                                             },
                                         }
                                     },
                                }
                            },
                        },
                    },
                    new CategoryController
                    {
                        Id = 3000,
                        Nombre = "Niña",
                        ImageUrl = imagenUrl + "/APP_NINA.png",
                        Categorias = new List<CategoryController>
                        {
                            new CategoryController
                            {
                                // The only child of top-level 3000. It holds leaf 3101 with three
                                // products and leaf 3102 with two.
                                Id = 3100,
                                Nombre = "Deportivo",
                                ImageUrl = imagenUrl + "/157255-1-medium.jpg",
                                Categorias = new List<CategoryController>
                                {
                                      new CategoryController
                                     {
                                         // Leaf whose three products cover different size ranges:
                                         // 18 to 21.5, 15 to 17, and 15 to 17.5.
                                         Id = 3101,
                                         Nombre = "Deportivo",
                                         ImageUrl = imagenUrl + "/157255-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                            {
                                                // Offer-priced product with three colors and eight
                                                // half-step sizes from 18 to 21.5.
                                                Id = 157255,
                                                Codigo = "619305",
                                                PrecioOferta = 232.00,
                                                PrecioRegular = 409.00,
                                                ProductosRelacionadosIds = new long[] { 157255, 158780, 160982 },
                                                Tallas = new [] { "18", "18.5", "19", "19.5", "20", "20.5", "21", "21.5" },
                                                Visitas = 9,
                                                Acabado = "MALLA CRONOS",
                                                Alto = "DE 0 A 4 cms",
                                                Calce = "NORMAL",
                                                Colores = new [] { "BLANCO" , "AMARILLO" , "FIUSHA", },
                                                Descripcion = "Para un look diferente y divertido, este zapato deportivo en color blanco con adornos en amarillo y fiusha de la marca Marcopolo es ideal para tu pequeña; lucirá muy moderna y dinámica.",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/157255-1-medium.jpg",
                                                    imagenUrl + "/157255-2-medium.jpg",
                                                    imagenUrl + "/157255-3-medium.jpg",
                                                    imagenUrl + "/157255-4-medium.jpg",
                                                    imagenUrl + "/157255-5-medium.jpg"
                                                },
                                                Marca = "MARCOPOLO",
                                                Nombre = "MARCOPOLO 3892 MALLA C BCO/AM/FI 18/21.5",
                                                Suela = "GOODYEAR",
                                                Talla = "18/21.5 M"
                                            },
                                             new ProductController
                                             {
                                                 Id = 158780,
                                                 Codigo = "633598",
                                                 Pagina = 92,
                                                 PrecioRegular = 459.00,
                                                  ProductosRelacionadosIds = new long[] { 157255, 158780, 160982 },
                                                  Tallas = new [] { "15", "16" , "17" },
                                                  Visitas = 5,
                                                 Acabado = "MALLA NET/ECOTECH",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Catalogo = "NIÑA OTOÑO INVIERNO 2020",
                                                 Colores = new [] { "NEGRO" , "GRIS CLARO", },
                                                 Descripcion = "El número dos se convertirá en tu favorito gracias a este 2 pack de tenis deportivos para niña de la marca Sport Corvet. Jugar o ejercitarse será mucho más divertido gracias al estilo de estos zapatos. Los colores disponibles en este combo son: negro y gris claro, totalmente combinables con mucha de la ropa de su armario.",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/158780-1-medium.jpg",
                                                    imagenUrl + "/158780-2-medium.jpg",
                                                    imagenUrl + "/158780-3-medium.jpg",
                                                    imagenUrl + "/158780-4-medium.jpg",
                                                    imagenUrl + "/158780-5-medium.jpg"
                                                },
                                                 Marca = "SPORT CORVET",
                                                 Nombre = "SPORT CORVET 5031 NET/ECO NGO/GRIS 15/17",
                                                 Suela = "MEMO",
                                                 Talla = "15/17 E"
                                             },
                                              new ProductController
                                             {
                                                 Id = 160982,
                                                 Codigo = "654680",
                                                 Pagina = 75,
                                                 PrecioRegular = 299.00,
                                                  ProductosRelacionadosIds = new long[] { 157255, 158780, 160982 },
                                                  Tallas = new [] { "15" , "15.5" , "16" , "16.5" , "17" , "17.5" },
                                                  Visitas = 7,
                                                 Acabado = "SINTETICO PIQUE",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Catalogo = "NIÑA OTOÑO INVIERNO 2020",
                                                 Colores = new [] { "PINK" },
                                                 Descripcion = "Deportivo PINKER PARA Niña ESTILO: 1051 COLOR: PINK CORRIDA: 15/17.5 M",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/160982-1-medium.jpg",
                                                    imagenUrl + "/160982-2-medium.jpg",
                                                    imagenUrl + "/160982-3-medium.jpg",
                                                    imagenUrl + "/160982-4-medium.jpg",
                                                    imagenUrl + "/160982-5-medium.jpg"
                                                },
                                                 Marca = "PINKER",
                                                 Nombre = "PINKER 1051 PIQUE PINK 15/17.5",
                                                 Suela = "KORS",
                                                 Talla = "15/17.5 M"
                                             },
                                         }
                                     },
                                     new CategoryController
                                     {
                                         Id = 3102,
                                         Nombre = "Escolar",
                                         ImageUrl = imagenUrl + "/142835-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                             {
                                                 // First of two products in leaf 3102, with an offer
                                                 // of 320 against 519. It and 161210 list each other
                                                 // and themselves as related.
                                                 Id = 142835,
                                                 Codigo = "480835",
                                                 PrecioOferta = 320.00,
                                                 PrecioRegular = 519.00,

                                                  ProductosRelacionadosIds = new long[] { 142835, 161210 },
                                                  Tallas = new [] { "18" , "18.5" , "19" , "19.5" , "20" , "20.5" , "21" , "21.5" },
                                                  Visitas = 9,
                                                 Acabado = "SINTETICO",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Colores = new [] { "BLANCO" , "ROSA", },
                                                 Descripcion = "Lo que tu hija necesita para moverse libre y con seguridad en este regreso a clases son estos tenis deportivos en color blanco con detalles en rosa de la marca Pirma. Cuentan con suela antiderrapante y puntera protectora para que puedan realizar cómodamente cada una de sus actividades. Regresa a la escuela con mucho estilo y con Pirma",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/142835-1-medium.jpg",
                                                     imagenUrl + "/142835-2-medium.jpg",
                                                     imagenUrl + "/142835-3-medium.jpg",
                                                     imagenUrl + "/142835-4-medium.jpg",
                                                     imagenUrl + "/142835-5-medium.jpg"
                                                 },
                                                 Marca = "PIRMA",
                                                 Nombre = "PIRMA 804 SINTETICO BLANCO/ROSA 18/21.5",
                                                 Suela = "CHAMPION",
                                                 Talla = "18/21.5 M"
                                             },
                                              new ProductController
                                             {
                                                 Id = 161210,
                                                 Codigo = "656968",
                                                 Pagina = 26,
                                                 PrecioRegular = 319.00,
                                                  ProductosRelacionadosIds = new long[] { 142835, 161210 },
                                                  Tallas = new [] { "18" , "18.5" , "19" , "19.5" , "20" , "20.5" , "21" , "21.5" },
                                                  Visitas = 9,
                                                 Acabado = "SINTETICO D43",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Catalogo = "NIÑA OTOÑO INVIERNO 2020",
                                                 Colores = new [] { "BLANCO" },
                                                 Descripcion = "Lo que tu hija necesita para moverse libre y con seguridad en este regreso a clases son estos tenis deportivos en color blanco con detalles en rosa de la marca Pirma. Cuentan con suela antiderrapante y puntera protectora para que puedan realizar cómodamente cada una de sus actividades. Regresa a la escuela con mucho estilo y con Pirma",
                                                Imagenes = new []
                                                 {
                                                     imagenUrl + "/161210-1-medium.jpg",
                                                     imagenUrl + "/161210-2-medium.jpg",
                                                     imagenUrl + "/161210-3-medium.jpg",
                                                     imagenUrl + "/161210-4-medium.jpg",
                                                     imagenUrl + "/161210-5-medium.jpg"
                                                 },
                                                 Marca = "CLEO",
                                                 Nombre = "CLEO 102 SINT D43 BLANCO 18/21.5",
                                                 Suela = "JJ1840",
                                                 Talla = "18/21.5 M"
                                             },
                                         }
                                     },
                                }
                            },
                        },
                    },
                    new CategoryController
                    {
                        Id = 4000,
                        Nombre = "Niño",
                        ImageUrl = imagenUrl + "/APP_NINO.png",
                        Categorias = new List<CategoryController>
                        {
                             new CategoryController
                             {
                                 // The only child of top-level 4000. Both of its leaves, 4101 and
                                 // 4102, hold three products, giving 4000 six products in all.
                                 Id = 4100,
                                 Nombre = "Casual",
                                 ImageUrl = imagenUrl + "/147201-1-medium.jpg",
                                 Categorias = new List<CategoryController>
                                 {
                                     new CategoryController
                                     {
                                         // Leaf with three products. 160741 among them has four
                                         // Imagenes entries instead of the five most products
                                         // carry, so image lists vary in length.
                                         Id = 4101,
                                         Nombre = "Hiking",
                                         ImageUrl = imagenUrl + "/147201-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                            {
                                                // Product with Pagina 35 and a Catalogo, and seven
                                                // half-step sizes from 22 to 25.
                                                Id = 147201,
                                                Codigo = "522646",
                                                Pagina = 35,
                                                PrecioRegular = 459.00,
                                                ProductosRelacionadosIds = new long[] { 147201, 156656, 160741 },
                                                Tallas = new [] { "22" , "22.5" , "23" , "23.5" , "24" , "24.5" , "25" },
                                                Visitas = 9,
                                                Acabado = "SINTETICO NOBUCK",
                                                Alto = "DE 0 A 4 cms",
                                                Calce = "NORMAL",
                                                Catalogo = "NIÑO OTOÑO INVIERNO 2020",
                                                Colores = new [] { "ORO" },
                                                Descripcion = "B Zaaz tiene este increíble botín color oro en piel natural para niño. Es el modelo perfecto para que los pequeños vivan sus grandes aventuras, salten y corran de manera cómoda y sin limitaciones.",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/147201-1-medium.jpg",
                                                    imagenUrl + "/147201-2-medium.jpg",
                                                    imagenUrl + "/147201-3-medium.jpg",
                                                    imagenUrl + "/147201-4-medium.jpg",
                                                    imagenUrl + "/147201-5-medium.jpg"
                                                },
                                                Marca = "B ZAAZ",
                                                Nombre = "BZAAZ 75 NOBUCK ORO 22/25",
                                                Suela = "OTTO",
                                                Talla = "22/25 M"
                                            },
                                            new ProductController
                                             {
                                                 Id = 156656,
                                                 Codigo = "613593",
                                                 PrecioOferta = 247.13,
                                                 PrecioRegular = 429.00,
                                                  ProductosRelacionadosIds = new long[] { 147201, 156656, 160741 },
                                                  Tallas = new [] { "12" , "12.5" , "13" , "13.5" , "14" , "14.5" },
                                                  Visitas = 5,
                                                 Acabado = "NOBUCK",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Colores = new [] { "TABACO" },
                                                 Descripcion = "Con estas botitas industriales tipo casual-hiking, tu niño lucirá moderno, audaz y cool. Son de la marca Yuyin y vienen en piel natural color tabaco.",
                                                 Imagenes = new []
                                                {
                                                    imagenUrl + "/156656-1-medium.jpg",
                                                    imagenUrl + "/156656-2-medium.jpg",
                                                    imagenUrl + "/156656-3-medium.jpg",
                                                    imagenUrl + "/156656-4-medium.jpg",
                                                    imagenUrl + "/156656-5-medium.jpg"
                                                },
                                                 Marca = "YUYIN",
                                                 Nombre = "YUYIN 29481 NOBUCK TABACO 12/14.5",
                                                 Suela = "MESTIZO",
                                                 Talla = "12/14.5 M"
                                             },
                                            new ProductController
                                            {
                                                Id = 160741,
                                                Codigo = "652278",
                                                Pagina = 86,
                                                PrecioRegular = 359.00,

                                                ProductosRelacionadosIds = new long[] { 147201, 156656, 160741 },
                                                Tallas = new [] { "15" , "15.5" , "16" , "16.5" , "17" , "17.5" },
                                                Visitas = 7,
                                                Acabado = "SINTETICO FRESNO",
                                                Alto = "DE 0 A 4 cms",
                                                Calce = "NORMAL",
                                                Catalogo = "NIÑO OTOÑO INVIERNO 2020",
                                                Colores = new [] { "NEGRO" },
                                                Descripcion = "Los días de paseo y contacto con la naturaleza son sus favoritos porque siempre le dejan aventuras que puede contarle a sus amigos en la escuela, con las botas de Melfi las va a disfrutar mucho más ya que su corte alto le dará pasos estables sobre cualquier terreno. La parte superior está hecha con material sintético que protege sus pies de las inclemencias del tiempo sin que pierda el estilo, las agujetas le permiten personalizar el ajuste para que de pasos cómodos en todo momento.",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/160741-1-medium.jpg",
                                                    imagenUrl + "/160741-2-medium.jpg",
                                                    imagenUrl + "/160741-3-medium.jpg",
                                                    imagenUrl + "/160741-4-medium.jpg",
                                                },
                                                Marca = "MELFI",
                                                Nombre = "MELFI 751 SINT FRESNO NEGRO 15/17.5",
                                                Suela = "MADRID",
                                                Talla = "15/17.5"
                                            },
                                        }
                                     },
                                      new CategoryController
                                     {
                                         Id = 4102,
                                         Nombre = "Guante",
                                         ImageUrl = imagenUrl + "/154656-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                            {
                                                // First product of leaf 4102. It has only whole
                                                // sizes 12, 13 and 14, and a Colores array ending in
                                                // a trailing comma that adds no element.
                                                Id = 154656,
                                                Codigo = "594422",
                                                Pagina = 91,
                                                PrecioRegular = 299.00,
                                                ProductosRelacionadosIds = new long[] { 154656, 158808, 161254 },
                                                Tallas = new [] { "12" , "13" , "14" },
                                                Visitas = 7,
                                                Acabado = "NAPA",
                                                Alto = "DE 0 A 4 cms",
                                                Calce = "NORMAL",
                                                Catalogo = "NIÑO OTOÑO INVIERNO 2020",
                                                Colores = new [] { "TAN" , "AZUL" , },
                                                Descripcion = "Tirreli Kids tiene para tu hijo estos zapatitos en corte Napa que se le verán divinos. Vienen en un elegante color Tan con detalles en azul.",
                                                 Imagenes = new []
                                                {
                                                    imagenUrl + "/154656-1-medium.jpg",
                                                    imagenUrl + "/154656-2-medium.jpg",
                                                    imagenUrl + "/154656-3-medium.jpg",
                                                    imagenUrl + "/154656-4-medium.jpg",
                                                    imagenUrl + "/154656-5-medium.jpg"
                                                },
                                                 Marca = "TIRRELI KIDS",
                                                 Nombre = "TIRRELI KIDS 538 NAPA TAN/AZUL 12/14",
                                                 Suela = "BABY NAUTICO",
                                                 Talla = "12/14 E"
                                             },
                                              new ProductController
                                             {
                                                 Id = 158808,
                                                 Codigo = "633858",
                                                 PrecioOferta = 176.00,
                                                 PrecioRegular = 359.00,
                                                  ProductosRelacionadosIds = new long[] { 154656, 158808, 161254 },
                                                  Tallas = new [] { "15" , "15.5" , "16" , "16.5" , "17" , "17.5" },
                                                  Visitas = 5,
                                                 Acabado = "GAMUZA SINTETICO",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Colores = new [] { "ROJO" },
                                                 Descripcion = "Mocasines de la marca Custom Style. Perfectos para combinar con su ropa más casual. Diseñados en gamuza sintética color rojo. No te arrepentirás de tener en el armario de tus hijos estos mocasines, resultan tremendamente versátiles y los usarán una y otra vez.",
                                                 Imagenes = new []
                                                {
                                                    imagenUrl + "/158808-1-medium.jpg",
                                                    imagenUrl + "/158808-2-medium.jpg",
                                                    imagenUrl + "/158808-3-medium.jpg",
                                                    imagenUrl + "/158808-4-medium.jpg",
                                                    imagenUrl + "/158808-5-medium.jpg"
                                                },
                                                 Marca = "CUSTOM STYLE",
                                                 Nombre = "CUSTOM STYLE 3028 SIN GAMUZ ROJO 15/17.5",
                                                 Suela = "ANDRE",
                                                 Talla = "18/21.5 M"
                                             },
                                              new ProductController
                                             {
                                                 Id = 161254,
                                                 Codigo = "657403",
                                                 Pagina = 69,
                                                 PrecioRegular = 389.00,
                                                  ProductosRelacionadosIds = new long[] { 154656, 158808, 161254 },
                                                  Tallas = new [] { "18" , "18.5" , "19" , "19.5" , "20" , "20.5" , "21" , "21.5" },
                                                  Visitas = 9,
                                                 Acabado = "SINTETICO DUST",
                                                 Alto = "DE 0 A 4 cms",
                                                 Calce = "NORMAL",
                                                 Catalogo = "NIÑO OTOÑO INVIERNO 2020",
                                                 Colores = new [] { "MARINO" , "TOPO" , },
                                                 Descripcion = "Con camisa y pantalón de vestir, este mocasín sintético de Custom Style le da un estilo increíble al outfit de tu príncipe gracias a la combinación de sus colores marino y topo. Las costuras en contraste de color le dan la oportunidad de combinarlas con sus accesorios para realzar los detalles y lucir aún mejor, la suela de goma le da la seguridad que necesita para caminar sobre superficies lisas, con estos mocasines sintéticos su estilo comienza a definirse demostrando que la actitud también se viste.",
                                                 Imagenes = new []
                                                {
                                                    imagenUrl + "/161254-1-medium.jpg",
                                                    imagenUrl + "/161254-2-medium.jpg",
                                                    imagenUrl + "/161254-3-medium.jpg",
                                                    imagenUrl + "/161254-4-medium.jpg",
                                                    imagenUrl + "/161254-5-medium.jpg"
                                                },
                                                 Marca = "CUSTOM STYLE",
                                                 Nombre = "CUSTOM STYLE 3035 DUST MNO/TOPO 18/21.5",
                                                 Suela = "ANDRE",
                                                 Talla = "18/21.5 M"
                                             },
                                         }
                                     },
                                 }
                             },
                        },
                    },
                    new CategoryController
                    {
                        Id = 5000,
                        Nombre = "Accesorios",
                        ImageUrl = imagenUrl + "/APP_ACCESORIOS.png",
                        Categorias = new List<CategoryController>
                        {
                            new CategoryController
                             {
                                 // The only child of top-level 5000. Its leaves 5101 and 5102 hold
                                 // two and three products.
                                 Id = 5100,
                                 Nombre = "Calcetas",
                                 ImageUrl = imagenUrl + "/114378-1-medium.jpg",
                                 Categorias = new List<CategoryController>
                                 {
                                     new CategoryController
                                     {
                                         // Leaf with two products, both at Pagina 199 and
                                         // PrecioRegular 79, with the related list {114378,
                                         // 114380}.
                                         Id = 5101,
                                         Nombre = "Calceta",
                                         ImageUrl = imagenUrl + "/114378-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                            {
                                                // Accessory products differ from the shoes: Tallas
                                                // holds the single size "1", Talla reads
                                                // "1.00/1.00", there is one image, and Alto and
                                                // Calce are not set.
                                                Id = 114378,
                                                Codigo = "214900",
                                                Pagina = 199,
                                                PrecioRegular = 79.00,
                                                ProductosRelacionadosIds = new long[] { 114378, 114380 },
                                                Tallas = new [] { "1" },
                                                Visitas = 1,
                                                Acabado = "ALGODON",
                                                Catalogo = "CABALLERO OTOÑO INVIERNO 2020",
                                                Colores = new [] { "BLANCO" , "GRIS" , },
                                                Descripcion = "Si lo que quieres son unas calcetas cómodas, este modelo de la marca Atléticos de encantará. Son color blanco con gris y vienen en unitalla (26cm- 28cm).",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/114378-1-medium.jpg",
                                                },
                                                Marca = "ATLETICOS",
                                                Nombre = "ATLETI 02143 CALCETA ALGODON 26/28 TRIPA",
                                                Suela = "GRANDE",
                                                Talla = "1.00/1.00"
                                            },
                                             new ProductController
                                            {
                                                Id = 114380,
                                                Codigo = "214929",
                                                Pagina = 199,
                                                PrecioRegular = 79.00,
                                                ProductosRelacionadosIds = new long[] { 114378, 114380 },
                                                Tallas = new [] { "1" },
                                                Visitas = 1,
                                                Acabado = "ALGODON",
                                                Catalogo = "CABALLERO OTOÑO INVIERNO 2020",
                                                Colores = new [] { "BLANCO" , "GRIS" , },
                                                Descripcion = "Calceta marca Atléticos en material textil color blanco con detalles en gris. Son unitalla (20cm- 22 cm).",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/114380-1-medium.jpg",
                                                },
                                                Marca = "ATLETICOS",
                                                Nombre = "ATLETI 02143 CALCETA ALGODON 26/28 TRIPA",
                                                Suela = "9/12",
                                                Talla = "1.00/1.00"
                                            },
                                         }
                                     },
                                     new CategoryController
                                     {
                                         Id = 5102,
                                         Nombre = "Tines",
                                         ImageUrl = imagenUrl + "/114377-1-medium.jpg",
                                         Productos = new List<ProductController>
                                         {
                                             new ProductController
                                            {
                                                // First of three products in leaf 5102, all at
                                                // PrecioRegular 69 and Pagina 199. The other two,
                                                // 117185 and 117186, set no Suela at all.
                                                Id = 114377,
                                                Codigo = "214890",
                                                Pagina = 199,
                                                PrecioRegular = 69.00,
                                                ProductosRelacionadosIds = new long[] { 114377, 117185, 117186 },
                                                Tallas = new [] { "1" },
                                                Visitas = 1,
                                                Acabado = "ALGODON",
                                                Catalogo = "CABALLERO OTOÑO INVIERNO 2020",
                                                Colores = new [] { "BLANCO" , "GRIS" , },
                                                Descripcion = "Si buscas unos calcetines cómodos y frescos, éstos de la marca Atléticos son justo lo que necesitas. Son unitalla (13cm- 17 cm)",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/114377-1-medium.jpg",
                                                },
                                                Marca = "ATLETICOS",
                                                Nombre = "ATLETI 01474 CALCETA ALGODON 13/17 TRIPA",
                                                Suela = "3/5",
                                                Talla = "1.00/1.00"
                                            },
                                             new ProductController
                                            {
                                                Id = 117185,
                                                Codigo = "242388",
                                                Pagina = 199,
                                                PrecioRegular = 69.00,
                                                ProductosRelacionadosIds = new long[] { 114377, 117185, 117186 },
                                                Tallas = new [] { "1" },
                                                Visitas = 1,
                                                Acabado = "ALGODON",
                                                Catalogo = "CABALLERO OTOÑO INVIERNO 2020",
                                                Colores = new [] { "GRIS" , "NEGRO" },
                                                Descripcion = "Estos calcetines de la marca Atléticos vienen en textil color negro y gris. Los puedes encontrar en unitalla (19cm- 22cm).",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/117185-1-medium.jpg",
                                                },
                                                Marca = "ATLETICOS",
                                                Nombre = "ATLETI 02682 CALCETA ALGODON 19/22 BIPAR",
                                                Talla = "1.00/1.00"
                                            },
                                             new ProductController
                                            {
                                                Id = 117186,
                                                Codigo = "242396",
                                                Pagina = 199,
                                                PrecioRegular = 69.00,
                                                ProductosRelacionadosIds = new long[] { 114377, 117185, 117186 },
                                                Tallas = new [] { "1" },
                                                Visitas = 1,
                                                Acabado = "ALGODON",
                                                Catalogo = "CABALLERO OTOÑO INVIERNO 2020",
                                                Colores = new [] { "GRIS" , "NEGRO" },
                                                Descripcion = "Estos calcetines de la marca Atléticos vienen en textil color negro y gris. Los puedes encontrar en unitalla (19cm- 22cm).",
                                                Imagenes = new []
                                                {
                                                    imagenUrl + "/117186-1-medium.jpg",
                                                },
                                                Marca = "ATLETICOS",
                                                Nombre = "ATLETI 07054 CALCETA ALGODON 26/28 BIPAR",
                                                Talla = "1.00/1.00"
                                            },
                                         }
                                     },
                                 }
                             },
                        },
                    },
                };
                var favoritos = ProductController.GetAllLocalDataInWishlist();
                // Only top-level nodes are saved directly. SaveLocal recurses through their lists,
                // setting CategoryId of 1100 to 1000 and of 1101 to 1100, and CategoriaId of
                // product 158642 to "1101". Top-level nodes keep the CategoryId they were created
                // with. Because of InsertOrReplace, a second run writes the same rows again.
                categorias.ForEach(item => item.SaveLocal());
                // Success is reported with a null message only after every save above has
                // returned. It goes through Remote.Instance.DelayedResponse with 1000 as its delay
                // argument.
                Remote.Instance.DelayedResponse(() => callback?.Invoke(RequestStatusEnum.Success, null), 1000);
                return;
            }
            else
            {
                // Outside demo mode nothing is fetched or stored; the callback receives Error with
                // a fixed message.
                callback?.Invoke(RequestStatusEnum.Error, "Método no implementado.");
            }
        }
        /// <summary>
        /// Deletes the subtree depth-first: child categories, then products, then this row. Reading
        /// Categorias and Productos loads children from the tables when no list was assigned, so
        /// rows linked only in storage are removed too. Deleting 1100 after the demo load removes
        /// 1101's products and 1101, then 1102's products and 1102, before 1100 itself.
        /// </summary>
        public void DeleteLocal()
        {
            if (Categorias != null)
            {
                Categorias.ForEach(item =>
                {
                    item.DeleteLocal();
                });
            }
            if (Productos != null)
            {
                Productos.ForEach(item =>
                {
                    item.DeleteLocal();
                });
            }

            // Debug information…
            Console.WriteLine("[CategoryController] Deleting id{0}…", Id);
            // Delete model from local database…
            Local.Instance.Delete(this);
            // Debug information…
            Console.WriteLine("[CategoryController] Deleted id{0}.", Id);
        }

        /// <summary>
        /// Writes this row first, then sets each child category's CategoryId and each product's
        /// CategoriaId from this Id before saving them. Id must be set beforehand, since the
        /// children copy it. If a list was never assigned, the getter first reads the existing
        /// children from the tables, and they are saved again.
        /// </summary>
        public void SaveLocal()
        {
            // Debug information…
            Console.WriteLine("[CategoryController] Saving id{0}…", Id);
            // Save model to local database…
            Local.Instance.InsertOrReplace(this);
            // Debug information…
            Console.WriteLine("[CategoryController] Saved id{0}.", Id);
            if (Categorias != null)
            {
                Categorias.ForEach(item =>
                {
                    // Overwrites any CategoryId the child had, so moving a child object into
                    // another parent's list relinks it on the next save.
                    item.CategoryId = Id;
                    item.SaveLocal();
                });
            }
            if (Productos != null)
            {
                Productos.ForEach(item =>
                {
                    // Products hold the parent id as text, whereas child categories use the
                    // numeric CategoryId.
                    item.CategoriaId = Id.ToString();
                    item.SaveLocal();
                });
            }
        }
    }
}
