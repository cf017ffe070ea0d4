/*
 * Checks password change and recovery input on the device, then sends it to the remote API or, in
 * demo mode, answers with a fixed success message after one second. Input problems come back
 * through Callback as Warning before any request is made. For network calls the status is the
 * transport's own, unless the body cannot be parsed. In that case the status becomes Error, and
 * the message is either the body read as a JSON string or the exception text.
 */
using System;
using System.Collections.Generic;
using Garrino.Mobile.Data;
using Newtonsoft.Json;

namespace Garrino.Mobile.Controllers
{
    public static class PasswordController
    {
        public delegate void Callback(RequestStatusEnum requestStatus, string message);

        /// <summary>
        /// Checks run in order and stop at the first failure: the user id, then the old, new and
        /// confirmation passwords each non-empty, then the new password matching the confirmation.
        /// For example, a valid id with newPassword "a" and confirmPassword "b" gets the mismatch
        /// Warning.
        /// </summary>
        public static void ChangeRemote(int userId, string email, string oldPassword, string newPassword, string confirmPassword, Callback callback)
        {
            if (userId <= 0)
            {
                callback?.Invoke(RequestStatusEnum.Warning, "El identificador de usuario no es válido.");
                return;
            }
            if (string.IsNullOrEmpty(oldPassword))
            {
                callback?.Invoke(RequestStatusEnum.Warning, "La contraseña no debe estar vacía.");
                return;
            }
            if (string.IsNullOrEmpty(newPassword))
            {
                callback?.Invoke(RequestStatusEnum.Warning, "La nueva contraseña no debe estar vacía.");
                return;
            }
            if (string.IsNullOrEmpty(confirmPassword))
            {
                callback?.Invoke(RequestStatusEnum.Warning, "La confirmación de contraseña no debe estar vacía.");
                return;
            }
            // String != is ordinal and case-sensitive, so "Clave1" and "clave1" count as
            // different.
            if (newPassword != confirmPassword)
            {
                callback?.Invoke(RequestStatusEnum.Warning, "La confirmación de contraseña es diferente a la nueva contraseña.");
                return;
            }

            if (Remote.Instance.UseLocalDemo)
            {
                Remote.Instance.DelayedResponse(() =>
                {
                    callback?.Invoke(RequestStatusEnum.Success, "Tu contraseña se ha actualizado correctamente.");
                }, 1000);
                return;
            }

            var url = Remote.Instance.ApiRecuperarPassword;

            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" }
            };

            // The id is sent as text, and only the new password is sent, not its confirmation.
            var parameters = new Dictionary<string, object>
            {
                { "cuenta", email },
                { "usuarioid", userId.ToString() },
                { "claveanterior", oldPassword },
                { "clavenueva", newPassword }
            };

            Remote.Instance.RequestString("POST", url, headers, parameters, (requestStatus, response, error) =>
            {
                var message = error;
                if (response != null)
                {
                    try
                    {
                        // The parsed object is never read: any body that deserializes as
                        // UserSessionController yields the fixed success message, whatever it
                        // contains.
                        var status = JsonConvert.DeserializeObject<UserSessionController>(response);
                        message = "La contraseña ha sido cambiada.";
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("[JsonObject] Unknown type: {0}", response);
                            message = e.Message;
                        }
                    }
                }

                callback?.Invoke(requestStatus, message);
            });
        }

        /// <summary>
        /// Requires a non-empty email that passes Extensions.IsValidEmail before any request or
        /// demo reply.
        /// </summary>
        public static void RecoverRemote(string email, Callback callback)
        {
            if (string.IsNullOrEmpty(email))
            {
                callback?.Invoke(RequestStatusEnum.Warning, "El correo no debe estar vacío.");
                return;
            }

            if (!Extensions.IsValidEmail(email))
            {
                callback?.Invoke(RequestStatusEnum.Warning, "El formato del correo electrónico es incorrecto.");
                return;
            }

            if (Remote.Instance.UseLocalDemo)
            {
                Remote.Instance.DelayedResponse(() =>
                {
                    callback?.Invoke(RequestStatusEnum.Success, "Se ha enviado un mensaje a tu correo electrónico con instrucciones para recuperar tu contraseña.");
                }, 1000);
                return;
            }

            var url = Remote.Instance.ApiRecuperarPassword;

            var headers = new Dictionary<string, string>
            {
                { "Content-Type", "application/json" }
            };

            var parameters = new Dictionary<string, object>
            {
                { "correo", email }
            };

            Remote.Instance.RequestString("POST", url, headers, parameters, (requestStatus, response, error) =>
            {
                var message = error;
                if (response != null)
                {
                    try
                    {
                        var status = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
                        // A body of {"status":"success"} yields the configured
                        // MensajeExitoRecuperarPassword text. Any other JSON object of string
                        // values, such as one without a status key, becomes the message verbatim
                        // while the transport status is kept.
                        if (status.ContainsKey("status") && status["status"] == "success")
                        {
                            message = ParametroController.GetParametroValor("MensajeExitoRecuperarPassword");
                        }
                        else
                        {
                            message = response;
                        }
                    }
                    catch (Exception e)
                    {
                        requestStatus = RequestStatusEnum.Error;

                        try
                        {
                            message = JsonConvert.DeserializeObject<string>(response);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("[JsonObject] Unknown type: {0}", response);
                            message = e.Message;
                        }
                    }
                }

                callback?.Invoke(requestStatus, message);
            });
        }
    }
}
