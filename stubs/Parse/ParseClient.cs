// Replacement for the Parse .NET SDK: ParseClient speaks the Parse REST API. The setting
// DORRIDEX_PARSE_SERVER, when set, points it at the server on this machine in place of the host
// the app names; DORRIDEX_DATA is the device's storage, where the signed-in user's session and the
// installation id are kept across restarts.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
    public static class ParseClient
    {
        static readonly HttpClient Http = new HttpClient();

        public class Configuration
        {
            public string Server { get; set; }
            public string ApplicationId { get; set; }
            public string WindowsKey { get; set; }
        }

        internal static Configuration Current { get; private set; }

        public static void Initialize(Configuration configuration)
        {
            var server = Environment.GetEnvironmentVariable("DORRIDEX_PARSE_SERVER");
            Current = new Configuration
            {
                Server = (string.IsNullOrEmpty(server) ? configuration.Server : server).TrimEnd('/') + "/",
                ApplicationId = configuration.ApplicationId,
                WindowsKey = configuration.WindowsKey
            };
        }

        internal static string StorageFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("DORRIDEX_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dorridex");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        internal static Task<JObject> RequestAsync(HttpMethod method, string path, JToken body = null)
        {
            return SendAsync(method, path, body == null ? null : new StringContent(body.ToString(), Encoding.UTF8, "application/json"));
        }

        internal static async Task<JObject> SendAsync(HttpMethod method, string path, HttpContent content)
        {
            if (Current == null)
                throw new InvalidOperationException("ParseClient.Initialize was not called.");

            var request = new HttpRequestMessage(method, Current.Server + path) { Content = content };
            request.Headers.Add("X-Parse-Application-Id", Current.ApplicationId);
            request.Headers.Add("X-Parse-Windows-Key", Current.WindowsKey);
            var sessionToken = ParseUser.CurrentSessionToken;
            if (sessionToken != null)
                request.Headers.Add("X-Parse-Session-Token", sessionToken);

            HttpResponseMessage response;
            try
            {
                response = await Http.SendAsync(request);
            }
            catch (HttpRequestException ex)
            {
                throw new ParseException(ParseException.ErrorCode.ConnectionFailed, ex.Message, ex);
            }

            var text = await response.Content.ReadAsStringAsync();
            JObject json;
            try
            {
                json = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                json = new JObject { ["error"] = text };
            }

            if (!response.IsSuccessStatusCode)
            {
                // The enum lists fewer codes than the Parse SDK's. An unlisted code from the
                // server still casts to ErrorCode and keeps its number, but it has no named
                // member.
                var code = json.Value<int?>("code") ?? (int)ParseException.ErrorCode.OtherCause;
                throw new ParseException((ParseException.ErrorCode)code, json.Value<string>("error") ?? response.ReasonPhrase);
            }
            return json;
        }
    }

    public class ParseException : Exception
    {
        /// <summary>
        /// The Parse API's error codes.
        /// </summary>
        public enum ErrorCode
        {
            OtherCause = -1,
            InternalServerError = 1,
            ConnectionFailed = 100,
            ObjectNotFound = 101,
            InvalidQuery = 102,
            InvalidClassName = 103,
            MissingObjectId = 104,
            InvalidKeyName = 105,
            InvalidPointer = 106,
            InvalidJSON = 107,
            InvalidEmailAddress = 125,
            UsernameMissing = 200,
            PasswordMissing = 201,
            UsernameTaken = 202,
            EmailTaken = 203,
            EmailMissing = 204,
            EmailNotFound = 205,
            SessionMissing = 206,
            InvalidSessionToken = 209
        }

        public ParseException(ErrorCode code, string message, Exception innerException = null) : base(message, innerException)
        {
            Code = code;
        }

        public ErrorCode Code { get; }
    }
}
