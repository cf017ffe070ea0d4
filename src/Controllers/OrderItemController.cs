/*
 * Reads, saves and deletes order item rows in the local SQLite store through the shared Local
 * instance, with lookups by order or by primary key.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;

namespace Garrino.Mobile.Controllers
{
    public class OrderItemController : Models.OrderItem
    {
        public static List<OrderItemController> GetAllLocalDataForOrder(long orderId)
        {
            return Local.Instance.Table<OrderItemController>().Where(item => item.OrderId == orderId).ToList();
        }

        public static OrderItemController GetLocalDataForId(long id)
        {
            try
            {
                // Any exception from Get, such as a key with no row, is swallowed, so callers get
                // null instead.
                return Local.Instance.Get<OrderItemController>(id);
            }
            catch (Exception) { }
            return null;
        }

        public void DeleteLocal()
        {
            Console.WriteLine("[OrderItemController] Deleting id{0}…", Id);
            Local.Instance.Delete(this);
            Console.WriteLine("[OrderItemController] Deleted id{0}.", Id);
        }

        public void SaveLocal()
        {
            Console.WriteLine("[OrderItemController] Saving id{0}…", Id);
            // InsertOrReplace overwrites a row with the same primary key, so saving twice updates
            // the row rather than adding a second one.
            Local.Instance.InsertOrReplace(this);
            Console.WriteLine("[OrderItemController] Saved id{0}.", Id);
        }
    }
}
