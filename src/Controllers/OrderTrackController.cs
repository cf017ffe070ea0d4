/*
 * Stores order tracking events in the local SQLite table, keyed and logged by EventId. It reads
 * all rows or one row and deletes rows singly or in bulk.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;

namespace Garrino.Mobile.Controllers
{
    public class OrderTrackController : Models.OrderTrack
    {
        /// <summary>
        /// Returns every tracking row in the table.
        /// </summary>
        public static List<OrderTrackController> GetAllLocalData()
        {
            return Local.Instance.Table<OrderTrackController>().ToList();
        }

        public static OrderTrackController GetLocalDataForId(long id)
        {
            try
            {
                // Returns null when Get throws, which covers a key with no matching row.
                return Local.Instance.Get<OrderTrackController>(id);
            }
            catch (Exception) { }
            return null;
        }

        public static void DeleteAllLocalData()
        {
            // All rows are loaded into a list first, and each one is then removed by its own
            // Delete call.
            var list = Local.Instance.Table<OrderTrackController>().ToList();
            list.ForEach(item => item.DeleteLocal());
        }

        public void DeleteLocal()
        {
            Console.WriteLine("[OrderTrackController] Deleting id{0}…", EventId);
            Local.Instance.Delete(this);
            Console.WriteLine("[OrderTrackController] Deleted id{0}.", EventId);
        }

        public void SaveLocal()
        {
            Console.WriteLine("[OrderTrackController] Saving id{0}…", EventId);
            // InsertOrReplace overwrites a row whose key matches, so saving an event again updates
            // it.
            Local.Instance.InsertOrReplace(this);
            Console.WriteLine("[OrderTrackController] Saved id{0}.", EventId);
        }
    }
}
