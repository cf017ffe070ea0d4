/*
 * Keeps one shopping-cart line as a SQLite row through Local.Instance, tied to a cart by CartId
 * and to a product by ProductId. The price and size properties are worked out on each read from
 * the product, which is loaded lazily and then cached in the instance. Static methods query or
 * clear the table, and instances save or delete themselves by primary key.
 */
using Garrino.Mobile.Data;

using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrino.Mobile.Controllers
{
    public class CartProductController
    {
        /// <summary>
        /// Backing cache for Product; it stays null until the first read finds a product.
        /// </summary>
        private ProductController product = null;

        [AutoIncrement, PrimaryKey]
        public long? Id { get; set; }
        public long CartId { get; set; }
        public long ProductId { get; set; }
        public long Quantity { get; set; }
        public string Size { get; set; }
        public string Sku { get; set; }
        public string CommerceItemId { get; set; }
        public double? TotalPrice { get; set; }
        /// <summary>
        /// Null when no product is found; otherwise, for example, PrecioRegular 250 with Quantity 2
        /// gives 500.
        /// </summary>
        public double? SubtotalPrice { get => Product?.PrecioRegular * Quantity; }
        public double? TotalDiscount { get => Product?.TotalDiscount * Quantity; }
        /// <summary>
        /// Looked up again on every read, not cached like Product.
        /// </summary>
        public string Talla { get => Controllers.ProductController.GetTallaProducto(ProductId, Sku); }

        /// <summary>
        /// [Ignore] keeps the navigation property out of the table; the getter loads the product by
        /// ProductId on first use.
        /// </summary>
        [Ignore]
        public ProductController Product
        {
            get
            {
                // A failed lookup leaves the cache null, so the lookup repeats on the next access.
                if (this.product == null)
                {
                    this.product = ProductController.GetLocalDataForId(this.ProductId);
                }
                return this.product;
            }
            set
            {
                this.product = value;
            }
        }

        public static List<CartProductController> GetAllLocalDataForCart(long cartId)
        {
            // Returns an empty list when the cart has no rows.
            return Local.Instance.Table<CartProductController>().Where(item => item.CartId == cartId).ToList();
        }

        public static void DeleteAllLocal()
        {
            // The rows are read into a list first, so the deletes run after the query has been
            // read in full; each row is deleted and logged one by one.
            List<CartProductController> todo = Local.Instance.Table<CartProductController>().ToList();
            todo.ForEach(producto => { producto.DeleteLocal(); });
        }

        public static CartProductController GetLocalDataForId(long id)
        {
            try
            {
                // Get throws when no row has this key, and the catch turns that into null.
                return Local.Instance.Get<CartProductController>(id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static CartProductController GetLocalDataForProductId(long id, string size)
        {
            // Matches on both product and size, so one product in two sizes is two rows; null when
            // none match.
            return Local.Instance.Table<CartProductController>().Where(item => item.ProductId == id && item.Size == size).FirstOrDefault();
        }

        public void DeleteLocal()
        {
            Console.WriteLine("[CartProductController] Deleting id{0}…", this.Id);
            Local.Instance.Delete(this);
            Console.WriteLine("[CartProductController] Deleted id{0}.", this.Id);
        }

        public void SaveLocal()
        {
            Console.WriteLine("[CartProductController] Saving id{0}…", this.Id);
            Local.Instance.InsertOrReplace(this);
            Console.WriteLine("[CartProductController] Saved id{0}.", this.Id);
        }
    }
}
