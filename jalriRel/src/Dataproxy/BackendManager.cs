/*
 * Sends HTTP GET and form POST requests for the app and returns the response body as a string, or
 * a status code in string form. A login overload posts credentials and copies the resulting
 * cookies into the shared DataStorage.Storage.Cookies collection. The other methods can attach
 * those cookies when useCookie is set, so the login must run first for those requests to carry the
 * session. Each call builds and disposes its own HttpClientHandler and HttpClient. Each call also
 * blocks on .Result, so async failures arrive as AggregateException.
 */
using jalriRel.datamodel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;


/// <summary>
/// This is the BackendManager class. This class handles requests, and then
/// thinks about what to do with the returned information
/// </summary>

namespace jalriRel.dataproxy
{
    public class BackendManager
    {
        /// <summary>
        /// String result codes that callers compare against. LoginSuccess is returned only by the
        /// login overload. ConnectionFailure is returned for a 404 by every method that checks
        /// status. The login overload also returns ConnectionFailure for any exception it catches.
        /// </summary>
        public const string LoginSuccess = "1";
        public const string LoginFailure = "0";
        public const string ConnectionFailure = "404";


        /// <summary>
        /// Builds a query string from the pairs and sends a GET to url. It returns "404" when the
        /// server answers NotFound. Otherwise it returns the body text when returnResult is true,
        /// or null when it is false. It also returns null if the request fails or is cancelled
        /// through ct, because that surfaces as an AggregateException from .Result.
        /// </summary>
        public static string DoRequest(string url, List<KeyValuePair<string, string>> pairs, bool returnResult, bool useCookie, bool resetCache, CancellationToken ct)
        {
            if (!new Uri(url).IsAbsoluteUri) { return string.Empty; }

            using (var handler = new HttpClientHandler())
            {
                if (useCookie)
                {
                    // Copies the shared cookies, which the login overload saves, into this handler
                    // so they are sent with the request to this url.
                    handler.CookieContainer.Add(new Uri(url), DataStorage.Storage.Cookies);
                }

                using (var httpClient = new HttpClient(handler, true))
                {
                    try
                    {
                        StringBuilder builder = new StringBuilder();

                        // A pair whose key or value is null adds no key=value text. Both parts are
                        // escaped, so pairs [("a","x y"),("b","1")] give "a=x%20y&b=1".
                        foreach (KeyValuePair<string, string> pair in pairs)
                        {
                            // iterate through all post key-value pairs
                            if (builder.Length > 0)
                            {
                                // if builder is not empty, begin with ampersand
                                builder.Append("&");
                            }

                            //if both key and value are null do nothing
                            if (pair.Key != null && pair.Value != null)
                            {
                                // add key as value, escape strings
                                builder.AppendFormat("{0}={1}", Uri.EscapeDataString(pair.Key), Uri.EscapeDataString(pair.Value));
                            }
                        }

                        // Every call gets a fresh GUID, so the cache parameter makes each URL
                        // unique when resetCache is set. It is placed first and ends with "&",
                        // giving url?cache=<guid>&a=x%20y&b=1.
                        string cacheString = "cache=" + Guid.NewGuid() + "&";

                        // quick fix for crashing on empty requests.
                        if (!new Uri(url + "?" + builder).IsAbsoluteUri) { return string.Empty; }

                        // With ResponseHeadersRead, the task completes once headers arrive, and
                        // the body is read separately below only when returnResult asks for it.
                        Task<HttpResponseMessage> responseTask = resetCache
                            ? httpClient.GetAsync(url + "?" + cacheString + builder, HttpCompletionOption.ResponseHeadersRead, ct)
                            : httpClient.GetAsync(url + "?" + builder, HttpCompletionOption.ResponseHeadersRead, ct);

                        // Reading .Result here blocks until the response headers have arrived.
                        if (responseTask.Result.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            return ConnectionFailure;
                        }

                        HttpResponseMessage response = responseTask.Result;
                        return returnResult ? responseTask.Result.Content.ReadAsStringAsync().Result : null;
                    }
                    catch (AggregateException ae)
                    {
                        foreach (var e in ae.InnerExceptions)
                        {
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Same query building, cache parameter and result rules as the overload above. This one
        /// takes no cancellation token and does no absolute-URI check before sending.
        /// </summary>
        public static string DoRequest(string url, List<KeyValuePair<string, string>> pairs, bool returnResult, bool useCookie, bool resetCache)
        {
            using (var handler = new HttpClientHandler())
            {
                if (useCookie)
                {
                    handler.CookieContainer.Add(new Uri(url), DataStorage.Storage.Cookies);
                }

                using (var httpClient = new HttpClient(handler, true))
                {
                    try
                    {
                        StringBuilder builder = new StringBuilder();

                        foreach (KeyValuePair<string, string> pair in pairs)
                        {
                            // iterate through all post key-value pairs
                            if (builder.Length > 0)
                            {
                                // if builder is not empty, begin with ampersand
                                builder.Append("&");
                            }

                            //if both key and value are null do nothing
                            if (pair.Key != null && pair.Value != null)
                            {
                                // add key as value, escape strings
                                builder.AppendFormat("{0}={1}", Uri.EscapeDataString(pair.Key), Uri.EscapeDataString(pair.Value));
                            }
                        }

                        string cacheString = "cache=" + Guid.NewGuid() + "&";

                        // Without a token, the call waits for as long as HttpClient allows before
                        // it gives up.
                        Task<HttpResponseMessage> responseTask = resetCache
                            ? httpClient.GetAsync(url + "?" + cacheString + builder, HttpCompletionOption.ResponseHeadersRead)
                            : httpClient.GetAsync(url + "?" + builder, HttpCompletionOption.ResponseHeadersRead);

                        if (responseTask.Result.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            return ConnectionFailure;
                        }

                        HttpResponseMessage response = responseTask.Result;
                        return returnResult ? responseTask.Result.Content.ReadAsStringAsync().Result : null;
                    }
                    catch (AggregateException ae)
                    {
                        foreach (var e in ae.InnerExceptions)
                        {
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Posts the pairs as a form-encoded body and returns the response body whatever the status
        /// code. It returns null only when an AggregateException is caught.
        /// </summary>
        public static string DoPost(string url, List<KeyValuePair<string, string>> pairs, bool returnResult, bool useCookie, bool resetCache)
        {
            using (var handler = new HttpClientHandler())
            {
                if (useCookie)
                {
                    handler.CookieContainer.Add(new Uri(url), DataStorage.Storage.Cookies);
                }

                using (var httpClient = new HttpClient(handler, true))
                {
                    try
                    {
                        // FormUrlEncodedContent escapes the pairs and sets the
                        // application/x-www-form-urlencoded content type.
                        HttpContent dataString = new FormUrlEncodedContent(pairs);
                        return httpClient.PostAsync(url, dataString).Result.Content.ReadAsStringAsync().Result;
                    }
                    catch (AggregateException ae)
                    {
                        foreach (var e in ae.InnerExceptions)
                        {
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sends a GET to url plus the fixed update_user_params path, carrying the platform and the
        /// id given in param as query values. The "404" and null rules are the same as for
        /// DoRequest.
        /// </summary>
        public static string DoRequestUserParams(string url, string param, bool returnResult, bool useCookie, bool resetCache, string mobilePlatform)
        {
            using (var handler = new HttpClientHandler())
            {
                if (useCookie)
                {
                    // An exception while adding cookies is swallowed here, so the request still
                    // goes out without them.
                    try
                    {
                        handler.CookieContainer.Add(new Uri(url), DataStorage.Storage.Cookies);
                    }
                    catch (Exception x)
                    {
                    }
                }

                using (var httpClient = new HttpClient(handler, true))
                {
                    try
                    {
                        // A null param is turned into an empty string, so the id value is sent
                        // empty.
                        if (param == null)
                        {
                            param = "";
                        }
                        string cacheString = "cache=" + Guid.NewGuid() + "&";
                        // A cache GUID is always added here, whatever resetCache says. Only param
                        // is passed through Uri.EscapeDataString, while mobilePlatform is inserted
                        // as given.
                        string strParams = "/tp/update_user_params?" + cacheString + "user_params%5Bmobile_platform%5D=" + mobilePlatform + "&user_params%5Breg_id%5D=" + Uri.EscapeDataString(param);
                        url = url + strParams;
                        Task<HttpResponseMessage> responseTask = httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);

                        if (responseTask.Result.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            return ConnectionFailure;
                        }

                        HttpResponseMessage response = responseTask.Result;
                        return returnResult ? responseTask.Result.Content.ReadAsStringAsync().Result : null;
                    }
                    catch (AggregateException ae)
                    {
                        foreach (var e in ae.InnerExceptions)
                        {
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Posts the pairs as a form and discards the response. Cookies are always attempted, and a
        /// failure to add them is ignored.
        /// </summary>
        public static void DoPostMessage(string url, List<KeyValuePair<string, string>> pairs)
        {
            using (var handler = new HttpClientHandler())
            {
                try
                {
                    handler.CookieContainer.Add(new Uri(url), DataStorage.Storage.Cookies);
                }
                catch (Exception ex)
                {

                }

                using (var httpClient = new HttpClient(handler, true))
                {
                    HttpContent dataString = new FormUrlEncodedContent(pairs);
                    // No try/catch surrounds this call, so a failed post reaches the caller as an
                    // AggregateException from .Result.
                    var response = httpClient.PostAsync(url, dataString).Result;
                }
            }
        }

        /// <summary>
        /// Logs in by posting the "login" and "password" form fields. On success it saves the
        /// cookies, stores the password and parses the body. It returns LoginSuccess or
        /// ConnectionFailure.
        /// </summary>
        public static string DoRequest(string url, string username, string password)
        {
            using (var handler = new HttpClientHandler())
            {
                using (var httpClient = new HttpClient(handler, true))
                {
                    try
                    {
                        var pairs = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("login", username),
                            new KeyValuePair<string, string>("password", password),
                        };

                        HttpContent dataString = new FormUrlEncodedContent(pairs);

                        HttpResponseMessage responseMessage = httpClient.PostAsync(url, dataString).Result;
                        // The body is read here, before the status checks, and read again below
                        // once the request is known to have succeeded.
                        var rawResult = responseMessage.Content.ReadAsStringAsync().Result;

                        // A 404 is reported as ConnectionFailure before EnsureSuccessStatusCode
                        // runs.
                        if (responseMessage.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            return BackendManager.ConnectionFailure;
                        }

                        // Any other non-success status throws here, and the catch below turns it
                        // into ConnectionFailure.
                        responseMessage.EnsureSuccessStatusCode();

                        // Save the cookies; these will be used in subsequent requests to the Web API.
                        var cookies = handler.CookieContainer.GetCookies(new Uri(url));

                        // set expire to min, otherwise this cookie gets removed whenever we route to other pages
                        foreach (System.Net.Cookie c in cookies)
                        {
                            c.Expires = DateTime.MinValue;
                            // These are the cookies the other methods attach when useCookie is
                            // true.
                            DataStorage.Storage.Cookies.Add(c);
                        }

                        if (responseMessage.IsSuccessStatusCode)
                        {
                            HttpContent returnedData = responseMessage.Content;

                            // Set password in singleton storage after login
                            foreach (var key in pairs.Where(key => key.Key == "password")) {
                                DataStorage.Storage.CurrentUser.Password = key.Value;
                            }

                            rawResult = returnedData.ReadAsStringAsync().Result;

                            GaltaZoDataParser parser = new GaltaZoDataParser();
                            // Login data from the body is handed to
                            // GaltaZoDataParser.ParseLoginData, and then LoginSuccess is returned.
                            parser.ParseLoginData(rawResult);

                            return BackendManager.LoginSuccess;
                        }
                        else
                        {
                            return BackendManager.ConnectionFailure;
                        }
                    }
                    catch (Exception e)
                    {
                        // Every exception, including network errors and the throw from
                        // EnsureSuccessStatusCode, is reported as ConnectionFailure.
                        return BackendManager.ConnectionFailure;
                    }
                }
            }
        }
    }
}
