/*
 * Keeps the products of an order in the local SQLite store and exposes the matching product record
 * and its size through lookups on ProductController. Rows are read per order, by id or all at
 * once, and they are removed one by one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;

namespace Garrino.Mobile.Controllers
{
    public class OrderProductController : Models.OrderProduct
    {
        private ProductController product;
        /// <summary>
        /// Ignored by SQLite, so the cached product is not stored as a column. The first read loads
        /// it by ProductId, and a null result leaves the cache empty, so the next read tries again.
        /// </summary>
        [SQLite.Ignore]
        public ProductController Product {
            get
            {
                if (product == null)
                {
                    product = ProductController.GetLocalDataForId(ProductId);
                }
                return product;
            }
            set => product = value;
        }

        public string Talla
        {
            get
            {
                // Not cached: every read asks ProductController for the size that matches this
                // row's ProductId and Sku.
                return ProductController.GetTallaProducto(ProductId, Sku);
            }
        }

        public static List<OrderProductController> GetAllLocalData()
        {
            return Local.Instance.Table<OrderProductController>().ToList();
        }

        public static List<OrderProductController> GetAllLocalDataForOrder(long orderId)
        {
            return Local.Instance.Table<OrderProductController>().Where(item => item.OrderId == orderId).ToList();
        }

        public static OrderProductController GetLocalDataForId(long id)
        {
            try
            {
                return Local.Instance.Get<OrderProductController>(id);
            }
            catch (Exception) { }
            return null;
        }

        public static void DeleteAllLocal()
        {
            List<OrderProductController> list = GetAllLocalData();
            // Each row is removed with its own Delete call and logs a line before and after.
            list.ForEach(producto => producto.DeleteLocal());
        }

        public void DeleteLocal()
        {
            Console.WriteLine("[OrderProductController] Deleting id{0}…", Id);
            Local.Instance.Delete(this);
            Console.WriteLine("[OrderProductController] Deleted id{0}.", Id);
        }

        public void SaveLocal()
        {
            Console.WriteLine("[OrderProductController] Saving id{0}…", Id);
            Local.Instance.InsertOrReplace(this);
            Console.WriteLine("[OrderProductController] Saved id{0}.", Id);
        }
    }
}
