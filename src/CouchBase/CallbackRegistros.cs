/*
 * Declares the callback that reports a request's outcome and message.
 */
using Garrino.Mobile.Data;

namespace Garrino.Mobile.CouchBase
{
    public delegate void CallbackRegistros(RequestStatusEnum requestStatus, string mensaje);
}
