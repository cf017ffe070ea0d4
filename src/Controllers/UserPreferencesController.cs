/*
 * Keeps the user's price adjustment, wish list and preferred server as a local SQLite row, and
 * sends the chosen default store to the remote API. GetLocalData reads the first row, or returns a
 * new unsaved instance when the table is empty, so callers never get null; SaveLocal writes that
 * instance back.
 */
using System;
using Garrino.Mobile.Data;
using SQLite;

namespace Garrino.Mobile.Controllers
{
    public class UserPreferencesController
    {
        public delegate void Callback(RequestStatusEnum requestStatus, string message);

        /// <summary>
        /// A null LocalId on a new instance is assigned by the SQLite layer on insert and written
        /// back, so saving the same instance again updates its row rather than duplicating it.
        /// </summary>
        [PrimaryKey, AutoIncrement, Unique]
        public long? LocalId
        {
            get;
            set;
        }

        public byte PriceAdjustmentIndex
        {
            get;
            set;
        }

        public double PriceAdjustment
        {
            get;
            set;
        }

        public string WishList
        {
            get;
            set;
        }

        public string PreferedServer
        {
            get;
            set;
        }


        /// <summary>
        /// Only a PriceAdjustment above 1 counts: 1.0 and the default 0 give false, while 1.1 gives
        /// true.
        /// </summary>
        public bool IsPriceForClients
        {
            get
            {
                return PriceAdjustment > 1;
            }
        }

        /// <summary>
        /// Passes the transport status and error straight through; the response body is ignored and
        /// nothing is stored locally.
        /// </summary>
        public static void UpdateTiendaPredeterminada(long tiendaId, Callback callback)
        {
            var headerParams = new System.Collections.Generic.Dictionary<string, string> { { "Content-Type", "application/json" } };
            var bodyParams = new System.Collections.Generic.Dictionary<string, object> { { "selectedDefaultStore", tiendaId } };

            Remote.Instance.RequestString("POST", Remote.Instance.ApiUpdatedefaultStore, headerParams, bodyParams, (requestStatus, response, error) =>
            {
                callback?.Invoke(requestStatus, error);
            });
        }
        /// <summary>
        /// Clears every row, so the next GetLocalData returns a fresh default instance.
        /// </summary>
        public static void DeleteAllLocalData()
        {
            Local.Instance.DeleteAll<UserPreferencesController>();
        }

        public static UserPreferencesController GetLocalData()
        {
            return Local.Instance.Table<UserPreferencesController>().FirstOrDefault() ?? new UserPreferencesController();
        }

        public void SaveLocal()
        {
            Local.Instance.InsertOrReplace(this);
        }
    }
}
