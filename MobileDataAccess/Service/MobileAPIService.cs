/*
 * Client for the mobile REST service at URL_DOMAIN. Each async call creates its own HttpClient.
 * Apart from the two login calls, each call builds a relative path that embeds user.Token.
 * Json.NET turns each JSON reply into the JSON shapes. Get calls read record lists, and Set calls
 * POST a decision model and read back per-Id statuses. In most calls a 401 throws
 * ExceptionUnauthorize, while any other non-success status or an unreadable body yields null.
 * CallSetTravelOrder returns null even on 401, Login throws on every failure, and network errors
 * propagate unchanged.
 */
using MobileDataAccess.Exceptions;
using MobileDataAccess.JSON;
using MobileDataAccess.Model;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net.NetworkInformation;

namespace MobileDataAccess.Service
{
    /// <summary>
    /// Keeps only the user whose Token goes into request paths; no HttpClient or other state
    /// survives between calls.
    /// </summary>
    public class MobileAPIService
    {
        /// <summary>
        /// The service's address: the APPROVAL_SERVICE_URL setting, or the address written here.
        /// </summary>
        static string URL_DOMAIN => Environment.GetEnvironmentVariable("APPROVAL_SERVICE_URL") ?? "https://mobile-test.example/";
        /// <summary>
        /// Supplies Token for every call except CallLogin and Login; after the parameterless
        /// constructor it stays null, and the token-based calls then throw NullReferenceException.
        /// </summary>
        MobileDataAccess.Interface.IUser user;


        /// <summary>
        /// Enough for Login and CallLogin, which never touch user.
        /// </summary>
        public MobileAPIService() { }
        public MobileAPIService(MobileDataAccess.Interface.IUser u)
        {
            user = u;
        }

      
        /// <summary>
        /// Sends a bare GET to the Auth endpoint with no credentials and returns the raw reply
        /// text. HttpWebRequest throws WebException for a non-success status, so no error text is
        /// returned here.
        /// </summary>
        public string CallLogin()
        {
            string HttpServiceLoginURL = URL_DOMAIN + "api/service/Auth";

            string responseString = string.Empty;
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(new Uri(HttpServiceLoginURL));
            request.Method = "GET";
            HttpWebResponse httpResponse = request.GetResponse() as HttpWebResponse;            
            using (StreamReader httpWebStreamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                responseString = httpWebStreamReader.ReadToEnd();
            }
            // Releases the connection; the reader's using block has already disposed the stream.
            httpResponse.Close();

            return responseString;
        }


        /// <summary>
        /// Asks the server for the app version. Returns null on a non-success status other than
        /// 401, or on a body that is not VersionApp JSON.
        /// </summary>
        public async Task<VersionApp> CallGetVersion()
        {
            VersionApp ret = null;
            // The token goes into the path unescaped, so it must be URL-safe. For example, Token
            // abc gives api/service/abc/GetAppVersion?platform=1, which is resolved against
            // URL_DOMAIN.
            string callFormat = "api/service/" + user.Token + "/GetAppVersion?platform=1";
            using (HttpClient client = new HttpClient())
            {
                // Relative paths keep the whole base only if it ends in a slash; a setting without
                // the trailing slash loses its last path segment.
                client.BaseAddress = new Uri(URL_DOMAIN);
                // A connection failure or timeout throws from here and reaches the caller; it is
                // not turned into null.
                HttpResponseMessage response = await client.GetAsync(callFormat);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        // An empty body deserializes to null, and malformed JSON is caught below,
                        // so both cases return null.
                        ret = JsonConvert.DeserializeObject<VersionApp>(await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception ex)
                    {
                      
                    }
                }
                else
                {
                    // The error body is read only to become the 401 message; for any other failure
                    // it is dropped and null is returned.
                    string responseError = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new ExceptionUnauthorize(responseError);
                    }
                }
            }
            // Waits about a millisecond before completing; the result does not depend on it.
            await Task.Delay(1);
            return ret;
        }

        /// <summary>
        /// Fetches all four request lists in one reply; any list the server omits stays null inside
        /// the result.
        /// </summary>
        public async Task<AllCollections> CallGetAll()
        {
            AllCollections ret = null;

            string callFormat = "api/service/" + user.Token + "/GetAll";
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(URL_DOMAIN);
                HttpResponseMessage response = await client.GetAsync(callFormat);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<MobileDataAccess.JSON.AllCollections>(await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    string responseError = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new Exceptions.ExceptionUnauthorize(responseError);
                    }
                }
            }
            await Task.Delay(1);
            return ret;
        }

        /// <summary>
        /// Same pattern as CallGetVersion: null on a bad body or a non-401 failure,
        /// ExceptionUnauthorize on 401.
        /// </summary>
        public async Task<FurloughCollections> CallGetFurlough()
        {
            FurloughCollections ret = null;

            string callFormat = "api/service/" + user.Token + "/GetFurlough";
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(URL_DOMAIN);
                HttpResponseMessage response = await client.GetAsync(callFormat);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<MobileDataAccess.JSON.FurloughCollections>(await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    string responseError = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new Exceptions.ExceptionUnauthorize(responseError);
                    }
                }
            }
            await Task.Delay(1);
            return ret;
        }

        /// <summary>
        /// Same flow as CallGetVersion, for P04Requirement records.
        /// </summary>
        public async Task<P04RequirementCollections> CallGetP04Requirement()
        {
            P04RequirementCollections ret = null;

            string callFormat = "api/service/" + user.Token + "/GetP04Requirement";
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(URL_DOMAIN);
                HttpResponseMessage response = await client.GetAsync(callFormat);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<P04RequirementCollections>(await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    string responseError = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new Exceptions.ExceptionUnauthorize(responseError);
                    }
                }
            }
            await Task.Delay(1);
            return ret;
        }

        /// <summary>
        /// Same flow as CallGetVersion, for P04Internal records.
        /// </summary>
        public async Task<P04InternalCollections> CallGetP04Internal()
        {
            P04InternalCollections ret = null;

            string callFormat = "api/service/" + user.Token + "/GetP04Internal";
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(URL_DOMAIN);
                HttpResponseMessage response = await client.GetAsync(callFormat);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<P04InternalCollections>(await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    string responseError = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new Exceptions.ExceptionUnauthorize(responseError);
                    }
                }
            }
            await Task.Delay(1);
            return ret;
        }

       
        /// <summary>
        /// POSTs a furlough decision as JSON and returns the per-Id statuses; failures are handled
        /// as in the Get calls.
        /// </summary>
        public async Task<JSONReturnSetCollections> CallSetFurlough(FurloughModel fmodel)
        {
            JSONReturnSetCollections ret = null;

            string callFormat = "api/service/" + user.Token + "/SetFurlough";
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(URL_DOMAIN);

                // Json.NET writes the model's property names as they stand. For example, Ids
                // ["7"], Reason "x" and Decision true become
                // {"Ids":["7"],"Reason":"x","Decision":true}.
                var content = new StringContent(
                JsonConvert.SerializeObject(fmodel), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync(callFormat, content);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<JSONReturnSetCollections>(await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    string responseError = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new Exceptions.ExceptionUnauthorize(responseError);
                    }
                }
            }
            await Task.Delay(1);
            return ret;
        }

        /// <summary>
        /// Same as CallSetFurlough, with a P04ReqModel body and the SetP04Requirement path.
        /// </summary>
        public async Task<JSONReturnSetCollections> CallSetP04Requirement(P04ReqModel fmodel)
        {
            JSONReturnSetCollections ret = null;

            string callFormat = "api/service/" + user.Token + "/SetP04Requirement";
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(URL_DOMAIN);

                var content = new StringContent(
                JsonConvert.SerializeObject(fmodel), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync(callFormat, content);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<JSONReturnSetCollections>(await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    string responseError = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new Exceptions.ExceptionUnauthorize(responseError);
                    }
                }
            }
            await Task.Delay(1);
            return ret;
        }

        /// <summary>
        /// Same as CallSetFurlough, with a P04IntModel body and the SetP04Internal path.
        /// </summary>
        public async Task<JSONReturnSetCollections> CallSetP04Internal(P04IntModel fmodel)
        {
            JSONReturnSetCollections ret = null;

            string callFormat = "api/service/" + user.Token + "/SetP04Internal";
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(URL_DOMAIN);

                var content = new StringContent(
                JsonConvert.SerializeObject(fmodel), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync(callFormat, content);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<JSONReturnSetCollections>(await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    string responseError = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new Exceptions.ExceptionUnauthorize(responseError);
                    }
                }
            }
            await Task.Delay(1);
            return ret;
        }

        /// <summary>
        /// Same flow as CallGetVersion, for travel orders.
        /// </summary>
        public async Task<TravelOrderCollections> CallGetTravelOrder()
        {
            TravelOrderCollections ret =null;

                string callFormat = "api/service/" + user.Token + "/GetTravelOrder";
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(URL_DOMAIN);
                    HttpResponseMessage response = await client.GetAsync(callFormat);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<TravelOrderCollections>(await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception ex)
                    {
                    }
                }
                    else
                    {
                        string responseError = await response.Content.ReadAsStringAsync();
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new Exceptions.ExceptionUnauthorize(responseError);
                        }
                    }
                }
                await Task.Delay(1);
            return ret;
        }


        /// <summary>
        /// Unlike the other Set calls, a 401 here does not throw. Every non-success status returns
        /// null, so callers cannot tell an expired token from other failures.
        /// </summary>
        public async Task<JSONReturnSetCollections> CallSetTravelOrder(TravelOrderModel fmodel)
        {
            JSONReturnSetCollections ret = null;

            string callFormat = "api/service/" + user.Token + "/SetTravelOrder";
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(URL_DOMAIN);

                var content = new StringContent(
                JsonConvert.SerializeObject(fmodel), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync(callFormat, content);
                // The try covers reading and deserializing the body; any failure there leaves ret
                // null.
                try
                {
                    if (response.IsSuccessStatusCode)
                    {
                        ret = JsonConvert.DeserializeObject<JSONReturnSetCollections>(await response.Content.ReadAsStringAsync());
                    }
                }
                catch (Exception ex)
                {
                }
            }
            await Task.Delay(1);
            return ret;
        }
    

        /// <summary>
        /// Signs in with login, password and app version, and returns the server's
        /// AuthorizationJSON. Unlike the other calls, every non-success status throws
        /// ExceptionUnauthorize.
        /// </summary>
        public async Task<AuthorizationJSON> Login(string login, string password, System.Version appVersion)
        {
            AuthorizationJSON ret = null;

            string callFormat = "api/service/Auth";
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(URL_DOMAIN);

                // appVersion must not be null. System.Version reports unset parts as -1, so new
                // Version(1, 2) sends Build and Revision as -1.
                var content = new StringContent(
                JsonConvert.SerializeObject(new AuthorizationModel()
                {
                    Login = login,
                    Password = password,
                    Version = new VersionApp() {Build = appVersion.Build, Major = appVersion.Major, Minor = appVersion.Minor, Revision= appVersion.Revision}
                }), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.PostAsync(callFormat, content);
                // A success status with an unreadable body returns null rather than throwing.
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        ret = JsonConvert.DeserializeObject<AuthorizationJSON>(await response.Content.ReadAsStringAsync());
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    string responseError = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new Exceptions.ExceptionUnauthorize(responseError);
                    }
                    else
                    {
                      // Any non-401 failure gets this fixed message in place of the server's body.
                      throw new Exceptions.ExceptionUnauthorize("Služba není dostupná");
                    }
                }
            }
            await Task.Delay(1);
            return ret;
        }
    }
}
