// Stands in for the maker's gateway services of the products tab: wishlist, the cart summary and line removal,
// the default store and the pickup stores. Also holds the per-user server cart that the cart services share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace Garrino.Mobile.Server
{
    // One line of a server cart.
    public class LineaCarrito
    {
        public string CommerceItemId { get; set; }
        public long ProductId { get; set; }
        public string Sku { get; set; }
        public string Size { get; set; }
        public long Quantity { get; set; }
    }

    public class Carrito
    {
        public long Id { get; set; }
        public List<LineaCarrito> Lineas { get; } = new List<LineaCarrito>();
        public HashSet<string> Cupones { get; } = new HashSet<string>();
    }

    public static class Productos
    {
        [ModuleInitializer]
        internal static void Registrar()
        {
            ServidorGateway.Rutas["getwishlistitems"] = Favoritos;
            ServidorGateway.Rutas["additemtowishlist"] = AgregarFavorito;
            ServidorGateway.Rutas["removeitemfromwishlist"] = QuitarFavorito;
            ServidorGateway.Rutas["summary"] = llamada => Carritos.Resumen(llamada.Datos, llamada.Usuario);
            ServidorGateway.Rutas["removeitemfromorder"] = QuitarDelCarrito;
            ServidorGateway.Rutas["selectdefaultstore"] = ElegirTienda;
            ServidorGateway.Rutas["getpickupstores"] = TiendasRecoleccion;
        }

        // The user's wishlist SKUs (favoritos.json, changed in place while the server runs).
        static JArray Skus(Llamada llamada)
        {
            var tabla = (JArray)llamada.Datos.Tabla("favoritos");
            var lista = tabla.FirstOrDefault(f => (long)f["ProfileId"] == llamada.Usuario.ProfileId);
            if (lista == null)
                tabla.Add(lista = new JObject { ["ProfileId"] = llamada.Usuario.ProfileId, ["Skus"] = new JArray() });
            return (JArray)lista["Skus"];
        }

        static object Favoritos(Llamada llamada)
        {
            lock (llamada.Datos.Candado)
                return new { Output = new object[] { new { Status = "success" }, new { WishList = Skus(llamada).Select(s => new { Sku = (string)s }).ToList() } } };
        }

        // {"productId", "catalogRefIds": one SKU of it (or 0: its first SKU)}
        static object AgregarFavorito(Llamada llamada)
        {
            JObject producto = Carritos.Producto(llamada.Datos, (long?)llamada.Entrada["productId"] ?? 0) ?? throw new Falla("El producto no existe.");
            string[] skus = ((string)producto["SKU"]).Split('|');
            string sku = (string)llamada.Entrada["catalogRefIds"];
            if (sku == "0" || string.IsNullOrEmpty(sku))
                sku = skus[0];
            if (!skus.Contains(sku))
                throw new Falla("La talla no pertenece al producto.");
            lock (llamada.Datos.Candado)
            {
                JArray lista = Skus(llamada);
                if (!lista.Any(s => skus.Contains((string)s)))
                    lista.Add(sku);
            }
            return new { Status = "success" };
        }

        // {"productId": a SKU of the product (the app sends its first SKU) or its id}: the product leaves the wishlist.
        static object QuitarFavorito(Llamada llamada)
        {
            string valor = (string)llamada.Entrada["productId"];
            var producto = llamada.Datos.Tabla("productos").FirstOrDefault(p => ((string)p["SKU"]).Split('|').Contains(valor) || p["Id"].ToString() == valor)
                ?? throw new Falla("El producto no existe.");
            string[] skus = ((string)producto["SKU"]).Split('|');
            lock (llamada.Datos.Candado)
            {
                JArray lista = Skus(llamada);
                foreach (var s in lista.Where(s => skus.Contains((string)s)).ToList())
                    s.Remove();
            }
            return new { Status = "success" };
        }

        // {"removalCommerceIds": [...]}: every id must be a line of the user's cart.
        static object QuitarDelCarrito(Llamada llamada)
        {
            var ids = (llamada.Entrada["removalCommerceIds"] as JArray)?.Select(i => (string)i).ToList();
            if (ids == null || ids.Count == 0)
                throw new Falla("No se indicó el producto a eliminar.");
            lock (llamada.Datos.Candado)
            {
                Carrito carrito = Carritos.De(llamada.Datos, llamada.Usuario);
                if (ids.Any(id => !carrito.Lineas.Any(l => l.CommerceItemId == id)))
                    throw new Falla("El producto ya no está en tu carrito.");
                carrito.Lineas.RemoveAll(l => ids.Contains(l.CommerceItemId));
            }
            return Carritos.Resumen(llamada.Datos, llamada.Usuario);
        }

        // {"selectedDefaultStore": LocationId}: an active store becomes the user's store.
        static object ElegirTienda(Llamada llamada)
        {
            long id = (long?)llamada.Entrada["selectedDefaultStore"] ?? 0;
            var tienda = llamada.Datos.Tabla("tiendas").FirstOrDefault(t => (long)t["LocationId"] == id);
            if (tienda == null || !(bool)tienda["Active"])
                throw new Falla("La tienda elegida no está disponible.");
            lock (llamada.Datos.Candado)
                llamada.Usuario.DefaultStoreId = id;
            return new { Status = "success", StoreId = id };
        }

        // {"isStorePickup": true}: the active stores (that take pickups when asked so).
        static object TiendasRecoleccion(Llamada llamada)
        {
            bool recoleccion = (bool?)llamada.Entrada["isStorePickup"] ?? false;
            return new
            {
                Stories = llamada.Datos.Tabla("tiendas").Where(t => (bool)t["Active"] && (!recoleccion || (bool)t["PickUp"]))
                    .Select(t => new { Id = (long)t["LocationId"], Name = (string)t["Name"], Address = (string)t["Address1"], City = (string)t["City"] }).ToList(),
            };
        }
    }

    // The per-user server carts (shared with Carrito.cs). Carritos.De(datos, usuario) gives the user's cart, made empty with a
    // new numeric Id on first use; Vaciar gives the user a new empty cart (after an order). Agregar adds units of a SKU (same SKU:
    // one line). Precio is the unit price of a product at the user's store, Resumen the app's CarritoOrder {"Order": ...} of the
    // cart. Hold datos.Candado while changing a cart.
    public static class Carritos
    {
        static readonly ConditionalWeakTable<Datos, Dictionary<long, Carrito>> carritos = new ConditionalWeakTable<Datos, Dictionary<long, Carrito>>();
        static long ultimoCarrito = 300500, ultimaLinea;

        public static Carrito De(Datos datos, Usuario usuario)
        {
            lock (datos.Candado)
            {
                var lista = carritos.GetOrCreateValue(datos);
                if (!lista.TryGetValue(usuario.UserId, out Carrito carrito))
                    lista[usuario.UserId] = carrito = new Carrito { Id = ++ultimoCarrito };
                return carrito;
            }
        }

        public static Carrito Vaciar(Datos datos, Usuario usuario)
        {
            lock (datos.Candado)
                return carritos.GetOrCreateValue(datos)[usuario.UserId] = new Carrito { Id = ++ultimoCarrito };
        }

        public static JObject Producto(Datos datos, long productId) =>
            (JObject)datos.Tabla("productos").FirstOrDefault(p => (long)p["Id"] == productId);

        public static LineaCarrito Agregar(Datos datos, Usuario usuario, long productId, string sku, long cantidad)
        {
            JObject producto = Producto(datos, productId) ?? throw new Falla("El producto no existe.");
            string[] skus = ((string)producto["SKU"]).Split('|'), tallas = ((string)producto["Talla"]).Split('|');
            int i = Array.IndexOf(skus, sku);
            if (i < 0)
                throw new Falla("La talla elegida no existe.");
            if (cantidad <= 0)
                throw new Falla("La cantidad no es válida.");
            lock (datos.Candado)
            {
                Carrito carrito = De(datos, usuario);
                LineaCarrito linea = carrito.Lineas.FirstOrDefault(l => l.Sku == sku);
                if (linea == null)
                    carrito.Lineas.Add(linea = new LineaCarrito { CommerceItemId = "ci" + ++ultimaLinea, ProductId = productId, Sku = sku, Size = i < tallas.Length ? tallas[i] : "" });
                linea.Quantity += cantidad;
                return linea;
            }
        }

        public static double Precio(Datos datos, Usuario usuario, long productId)
        {
            JObject producto = Producto(datos, productId);
            if (producto == null || EsRegalo(datos, usuario, productId))
                return 0;
            var tienda = datos.Tabla("tiendas").FirstOrDefault(t => (long)t["LocationId"] == usuario.DefaultStoreId);
            string sufijo = tienda != null && (bool)tienda["IsMercantilPrice"] && (double)producto["PrecioRegularMercantil"] > 0 ? "Mercantil" : "";
            double oferta = (double)producto["PrecioOferta" + sufijo];
            return oferta > 0 ? oferta : (double)producto["PrecioRegular" + sufijo];
        }

        // The first-purchase gift (parameter SKUPrimeraCompra) costs nothing until the member has bought, as in data/pedidos.json.
        static bool EsRegalo(Datos datos, Usuario usuario, long productId) =>
            JArray.Parse((string)datos.Tabla("parametros").First(p => (string)p["Id"] == "SKUPrimeraCompra")["Valor"]).Any(r => (long)r["ProductoId"] == productId)
            && !datos.HaComprado(usuario);

        // Discount of the applied coupons on a subtotal ("Porcentaje" or "Monto").
        public static double Descuento(Datos datos, Carrito carrito, double subtotal) =>
            Math.Round(carrito.Cupones.Select(c => datos.Tabla("cupones").FirstOrDefault(x => (string)x["Codigo"] == c))
                .Where(c => c != null)
                .Sum(c => (string)c["Tipo"] == "Porcentaje" ? subtotal * (double)c["Valor"] / 100 : (double)c["Valor"]), 2);

        // The goods of the user's cart at their store's prices, and the coupons' discount (never above them).
        public static (double Subtotal, double Descuento) Importes(Datos datos, Usuario usuario)
        {
            lock (datos.Candado)
            {
                var carrito = De(datos, usuario);
                double subtotal = carrito.Lineas.Sum(x => Precio(datos, usuario, x.ProductId) * x.Quantity);
                return (subtotal, Math.Min(subtotal, Descuento(datos, carrito, subtotal)));
            }
        }

        public static object Resumen(Datos datos, Usuario usuario)
        {
            lock (datos.Candado)
            {
                Carrito carrito = De(datos, usuario);
                var lineas = carrito.Lineas.Select(l => new
                {
                    Id = l.CommerceItemId,
                    l.ProductId,
                    ProductDisplayName = (string)Producto(datos, l.ProductId)?["Nombre"],
                    l.Quantity,
                    CatalogRefId = l.Sku,
                    PriceInfo = new { CurrencyCode = "MXN", Amount = Precio(datos, usuario, l.ProductId) * l.Quantity },
                }).ToList();
                var (subtotal, descuento) = Importes(datos, usuario);
                return new
                {
                    Order = new
                    {
                        carrito.Id,
                        CommerceItems = lineas,
                        PriceInfo = new { CurrencyCode = "MXN", RawSubtotal = subtotal, DiscountAmount = descuento, Amount = subtotal - descuento, Total = subtotal - descuento, PositiveBalanceConsumed = 0 },
                        TotalCommerceItemCount = lineas.Sum(l => l.Quantity),
                    },
                };
            }
        }
    }
}
