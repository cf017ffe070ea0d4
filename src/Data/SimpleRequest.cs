/*
 * Sends HTTP requests through HttpWebRequest and hands each result to a StringCallback as status
 * code, response text and exception. Errors raised while sending and reading are caught and passed
 * on rather than thrown. BasicRequest sends a request with no headers or body. The public
 * RequestString turns an object body into bytes: byte arrays go as given, arrays and lists become
 * JSON, dictionaries become JSON or multipart form data, and anything else becomes form-urlencoded
 * text. It then passes the bytes and headers to the private byte[] overload, which writes the body
 * and reads the reply. The class holds no fields, so the shared Instance carries no state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Plugin.Connectivity;

namespace Garrino.Mobile.Data
{
    public class SimpleRequest
    {
        public static SimpleRequest Instance { get; } = new SimpleRequest();

        /// <summary>
        /// When offline, the callback gets (0, null, exception) and no request is made.
        /// </summary>
        public async Task BasicRequest(string method, string path, StringCallback callback)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                callback?.Invoke(0, null, new Exception("No connection"));
                return;
            }

            Console.WriteLine($"[Request] {method} {path}");

            Exception ex = null;
            // HttpWebRequest throws a WebException for error statuses such as 404. In that case
            // the catch runs before this is set, so the callback gets 0 and null text, not the
            // server's status.
            short resultCode = 0;
            var result = default(string);

            try
            {
                var request = WebRequest.CreateHttp(path);
                request.Method = method;

                using var response = await request.GetResponseAsync();
                var http = response as HttpWebResponse;

                // The status enum is cast to its numeric code, so OK arrives as 200.
                resultCode = (short)http.StatusCode;

                result = await new System.IO.StreamReader(http.GetResponseStream()).ReadToEndAsync();
                Console.WriteLine($"[Request] Response: {result}\n");
            }
            catch (Exception e)
            {
                ex = e;
            }

            // The callback is called exactly once here, on success or failure. A null callback is
            // allowed and is simply skipped.
            callback?.Invoke(resultCode, result, ex);
            return;
        }


        public async Task RequestString(string method, string path, Dictionary<string, string> headers, object data, StringCallback callback)
        {
            // The cast to byte[] makes this call bind to the private overload instead of recursing
            // into this one.
            if (data == null)
            {
                await RequestString(method, path, headers, (byte[])null, callback);
                return;
            }

            if (data is byte[])
            {
                await RequestString(method, path, headers, data as byte[], callback);
            }
            else
            {
                // Arrays and List<T> go as JSON, so new[] { 1, 2 } is sent as [1,2]. No
                // Content-Type is added here, so the caller's headers decide it. Other
                // collections, such as a HashSet, fall through to the ToString branch.
                if (data.GetType().IsArray || (data.GetType().IsGenericType && data.GetType().GetGenericTypeDefinition() == typeof(List<>)))
                {
                    var dataJson = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                    Console.WriteLine($"[Request] JSON data: {dataJson}");
                    var dataByte = Encoding.UTF8.GetBytes(dataJson);
                    await RequestString(method, path, headers, dataByte, callback);
                }
                else if (data.GetType().IsGenericType && data.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    // The key and value must match exactly. A value of "application/json;
                    // charset=utf-8" therefore falls through to the multipart branch.
                    if (headers?.ContainsKey("Content-Type") == true && headers["Content-Type"] == "application/json")
                    {
                        var dataJson = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                        Console.WriteLine($"[Request] JSON data: {dataJson}");
                        var dataByte = Encoding.UTF8.GetBytes(dataJson);
                        await RequestString(method, path, headers, dataByte, callback);
                    }
                    else
                    {
                        // The boundary is the current tick count in hex, inside brackets, after
                        // two dashes. Each part line adds two more dashes, as multipart delimiters
                        // require.
                        var boundary = $"--[{DateTime.Now.Ticks:X}]";
                        if (headers == null)
                        {
                            headers = new Dictionary<string, string>()
                            {
                                ["Content-Type"] = $"multipart/form-data; boundary={boundary}"
                            };
                        }
                        else
                        {
                            // This overwrites any Content-Type already there and changes the
                            // caller's own dictionary.
                            headers["Content-Type"] = $"multipart/form-data; boundary={boundary}";
                        }
                        var list = new List<byte>();

                        // Any Dictionary<,> is read through IDictionary, so each value is
                        // sent whatever the dictionary's value type.
                        foreach (System.Collections.DictionaryEntry kv in (System.Collections.IDictionary)data)
                        {
                            // A file part carries the file's Name as filename, its MimeType as the
                            // part type, and its raw Data bytes.
                            var file = kv.Value as FileData;
                            if (file != null)
                            {
                                list.AddRange(Encoding.UTF8.GetBytes($"--{boundary}\r\n"));
                                list.AddRange(Encoding.UTF8.GetBytes($"Content-Disposition: form-data; name=\"{kv.Key}\"; filename=\"{file.Name}\"\r\n"));
                                list.AddRange(Encoding.UTF8.GetBytes($"Content-Type: {file.MimeType}\r\n"));
                                list.AddRange(Encoding.UTF8.GetBytes($"\r\n"));
                                list.AddRange(file.Data);
                                list.AddRange(Encoding.UTF8.GetBytes($"\r\n"));
                            }
                            else
                            {
                                // Only an exact Dictionary<string, object> value is sent as JSON
                                // text. Other dictionary types reach the ToString branch.
                                var dictionary = kv.Value as Dictionary<string, object>;
                                if (dictionary != null)
                                {
                                    list.AddRange(Encoding.UTF8.GetBytes($"--{boundary}\r\n"));
                                    list.AddRange(Encoding.UTF8.GetBytes($"Content-Disposition: form-data; name=\"{kv.Key}\"\r\n"));
                                    list.AddRange(Encoding.UTF8.GetBytes($"\r\n"));
                                    list.AddRange(Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(dictionary) + "\r\n"));
                                }
                                else
                                {
                                    list.AddRange(Encoding.UTF8.GetBytes($"--{boundary}\r\n"));
                                    list.AddRange(Encoding.UTF8.GetBytes($"Content-Disposition: form-data; name=\"{kv.Key}\"\r\n"));
                                    list.AddRange(Encoding.UTF8.GetBytes($"\r\n"));
                                    // A null value gives an empty field, because null plus "\r\n"
                                    // is just "\r\n".
                                    list.AddRange(Encoding.UTF8.GetBytes(kv.Value?.ToString() + "\r\n"));
                                }
                            }
                        }

                        // The trailing "--" marks the closing delimiter and ends the body.
                        list.AddRange(Encoding.UTF8.GetBytes($"--{boundary}--\r\n"));

                        await RequestString(method, path, headers, list.ToArray(), callback);
                    }
                }
                else
                {
                    // The urlencoded type is added only when the dictionary has no Content-Type
                    // key, so a caller's own type is kept.
                    if (headers?.ContainsKey("Content-Type") != true)
                    {
                        if (headers == null)
                        {
                            headers = new Dictionary<string, string>()
                            {
                                ["Content-Type"] = "application/x-www-form-urlencoded"
                            };
                        }
                        else
                        {
                            headers["Content-Type"] = "application/x-www-form-urlencoded";
                        }
                    }
                    Console.WriteLine($"[Request] String data: {data}");
                    // A string such as "a=1&b=2" is sent as is. Any other object sends the UTF-8
                    // bytes of its ToString result.
                    var dataByte = Encoding.UTF8.GetBytes(data?.ToString());
                    await RequestString(method, path, headers, dataByte, callback);
                }
            }

            return;

        }

        /// <summary>
        /// This overload does the sending and is the target of every RequestString branch.
        /// </summary>
        async Task RequestString(string method, string path, Dictionary<string, string> headers, byte[] data, StringCallback callback)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                callback?.Invoke(0, null, new Exception("No connection"));
                return;
            }

            Console.WriteLine($"[Request] {method} {path}");

            Exception ex = null;
            short resultCode = 0;
            var result = default(string);

            try
            {
                var request = WebRequest.CreateHttp(path);
                request.Method = method;
                if (headers != null)
                {
                    foreach (var kv in headers)
                    {
                        // Authorization values are masked in the log. Every other header is
                        // printed in full.
                        Console.WriteLine($"[Request] {kv.Key}: {(string.Equals(kv.Key, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : kv.Value)}");
                        // Content-Type, in any case, has to go through the ContentType property.
                        // Adding it to Headers would throw.
                        if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            request.ContentType = kv.Value;
                        else
                            request.Headers.Add(kv.Key, kv.Value);
                    }
                }

                // A null body skips the request stream, so the request goes out with no body.
                if (data != null)
                {
                    // The whole body is logged as UTF-8 text, file bytes included.
                    Console.WriteLine($"[Request] Body: {Encoding.UTF8.GetString(data)}");
                    var bodyStream = await request.GetRequestStreamAsync();
                    bodyStream.Write(data, 0, data.Length);
                    // The body stream is closed before the response is requested, so the full body
                    // is written before the exchange begins.
                    bodyStream.Close();
                }

                using var response = await request.GetResponseAsync();
                var http = response as HttpWebResponse;

                // As in BasicRequest, error statuses throw before this line, leaving the code at
                // 0.
                resultCode = (short)http.StatusCode;

                result = await new System.IO.StreamReader(http.GetResponseStream()).ReadToEndAsync();
                Console.WriteLine($"[Request] Response: {result}\n");
            }
            catch (Exception e)
            {
                ex = e;
            }

            callback?.Invoke(resultCode, result, ex);
            return;
        }

        /// <summary>
        /// A statusCode of 0 means no response status was read. In that case the exception says
        /// why.
        /// </summary>
        public delegate void StringCallback(short statusCode, string response, Exception exception);
    }
}
