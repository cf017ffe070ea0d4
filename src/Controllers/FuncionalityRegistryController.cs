/*
 * Requests a functionality registry entry by id and reports only the outcome. The URL is the
 * ApiGetFuncionalityRegistry base plus "/" plus the id. The response body is discarded, so callers
 * receive just the status and any error text.
 */
using Garrino.Mobile.Data;
using Garrino.Mobile.Models;
using Newtonsoft.Json;

namespace Garrino.Mobile.Controllers
{
    public class FuncionalityRegistryController : FuncionalityRegistry
    {
        public delegate void Callback(RequestStatusEnum requestStatus, string message);

        public static void GetFuncionalityRegistry(int funcionalityId, FuncionalityRegistryController.Callback callback)
        {
            string url = string.Format("{0}/{1}", Remote.Instance.ApiGetFuncionalityRegistry, funcionalityId.ToString());
            Remote.Instance.BasicRequest("GET", url,
                (RequestStatusEnum requestStatus, string response, string error) =>
                {
                    callback?.Invoke(requestStatus, error); // External Callback
                });
        }
    }
}
