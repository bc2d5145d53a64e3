/*
 * Holds the user, file, geopoint, installation, analytics and push types, all sent through
 * ParseClient's REST requests. The signed-in user is read lazily from currentUser.json in
 * ParseClient.StorageFolder on the first use of CurrentUser, and is rewritten each time
 * SetCurrentUser runs. The stored copy keeps the session token but leaves out the password, and
 * CurrentSessionToken exposes that token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
    /// <summary>
    /// A user of the app. The signed-in user and their session are kept in the device's storage,
    /// so they last across restarts.
    /// </summary>
    public class ParseUser : ParseObject
    {
        static ParseUser currentUser;
        static bool currentUserLoaded;

        internal string SessionToken { get; private set; }

        [ParseFieldName("username")]
        public string Username
        {
            get { return GetProperty<string>("Username"); }
            set { SetProperty(value, "Username"); }
        }

        [ParseFieldName("email")]
        public string Email
        {
            get { return GetProperty<string>("Email"); }
            set { SetProperty(value, "Email"); }
        }

        [ParseFieldName("password")]
        public string Password
        {
            set { SetProperty(value, "Password"); }
        }

        internal override string Path
        {
            get { return "users"; }
        }

        static string StorePath
        {
            get { return System.IO.Path.Combine(ParseClient.StorageFolder, "currentUser.json"); }
        }

        public static ParseUser CurrentUser
        {
            get
            {
                if (!currentUserLoaded)
                {
                    currentUserLoaded = true;
                    if (File.Exists(StorePath))
                    {
                        var json = JObject.Parse(File.ReadAllText(StorePath));
                        currentUser = FromServer(json);
                    }
                }
                return currentUser;
            }
        }

        internal static string CurrentSessionToken
        {
            get { return CurrentUser?.SessionToken; }
        }

        static ParseUser FromServer(JObject json)
        {
            var user = (ParseUser)Create("_User");
            user.MergeFromServer(json);
            user.SessionToken = (string)json["sessionToken"];
            user.ServerData.Remove("sessionToken");
            return user;
        }

        static void SetCurrentUser(ParseUser user)
        {
            currentUser = user;
            currentUserLoaded = true;
            if (user == null)
            {
                File.Delete(StorePath);
                return;
            }
            var json = new JObject
            {
                ["objectId"] = user.ObjectId,
                ["sessionToken"] = user.SessionToken,
                ["createdAt"] = user.CreatedAt,
                ["updatedAt"] = user.UpdatedAt
            };
            foreach (var field in user.ServerData.Where(f => f.Key != "password"))
                json[field.Key] = ParseEncoder.Encode(field.Value);
            File.WriteAllText(StorePath, json.ToString());
        }

        public override async Task SaveAsync()
        {
            await base.SaveAsync();
            ServerData.Remove("password");
            if (this == currentUser)
                SetCurrentUser(this);
        }

        /// <summary>
        /// Creates the account and signs it in.
        /// </summary>
        public async Task SignUpAsync()
        {
            var body = new JObject();
            foreach (var change in Changes)
                body[change.Key] = ParseEncoder.Encode(change.Value);
            var response = await ParseClient.RequestAsync(HttpMethod.Post, Path, body);
            foreach (var change in Changes.Where(c => c.Key != "password").ToList())
                ServerData[change.Key] = change.Value;
            Changes.Clear();
            MergeFromServer(response);
            SessionToken = (string)response["sessionToken"];
            ServerData.Remove("sessionToken");
            SetCurrentUser(this);
        }

        public static async Task<ParseUser> LogInAsync(string username, string password)
        {
            SetCurrentUser(null);
            var response = await ParseClient.RequestAsync(HttpMethod.Post, "login", new JObject { ["username"] = username, ["password"] = password });
            var user = FromServer(response);
            SetCurrentUser(user);
            return user;
        }

        public static void LogOut()
        {
            var token = CurrentSessionToken;
            if (token != null)
            {
                // The session is ended on the server too, without waiting for it.
                ParseClient.RequestAsync(HttpMethod.Post, "logout").ContinueWith(t => t.Exception);
            }
            SetCurrentUser(null);
        }

        public static async Task RequestPasswordResetAsync(string email)
        {
            await ParseClient.RequestAsync(HttpMethod.Post, "requestPasswordReset", new JObject { ["email"] = email });
        }
    }

    public class ParseFile
    {
        readonly Stream _data;

        public ParseFile(string name, Stream data)
        {
            Name = name;
            _data = data;
        }

        internal ParseFile(string name, Uri url)
        {
            Name = name;
            Url = url;
        }

        public string Name { get; private set; }

        public Uri Url { get; private set; }

        /// <summary>
        /// Every file is uploaded as image/jpeg here, whatever its name or content. The library's
        /// ParseFile instead takes an optional MIME type in its constructor.
        /// </summary>
        public async Task SaveAsync()
        {
            var buffer = new MemoryStream();
            await _data.CopyToAsync(buffer);
            var content = new ByteArrayContent(buffer.ToArray());
            content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
            var response = await ParseClient.SendAsync(HttpMethod.Post, "files/" + Uri.EscapeDataString(Name), content);
            Name = (string)response["name"];
            Url = new Uri((string)response["url"]);
        }
    }

    public struct ParseGeoPoint
    {
        public ParseGeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>
    /// This device's registration for pushes; its id is kept in the device's storage.
    /// </summary>
    public class ParseInstallation : ParseObject
    {
        static ParseInstallation current;

        internal override string Path
        {
            get { return "installations"; }
        }

        public static ParseInstallation CurrentInstallation
        {
            get
            {
                if (current == null)
                {
                    var idPath = System.IO.Path.Combine(ParseClient.StorageFolder, "installationId");
                    if (!File.Exists(idPath))
                        File.WriteAllText(idPath, Guid.NewGuid().ToString());
                    current = new ParseInstallation();
                    current["installationId"] = File.ReadAllText(idPath).Trim();
                    current["deviceType"] = "android";
                }
                return current;
            }
        }

        /// <summary>
        /// Every save names the device by its installation id, as the server finds the row by it.
        /// </summary>
        public override Task SaveAsync()
        {
            this["installationId"] = this["installationId"];
            return base.SaveAsync();
        }

        [ParseFieldName("channels")]
        public IEnumerable<string> Channels
        {
            get { return GetProperty<IList<string>>("Channels"); }
            set { SetProperty(value?.ToList(), "Channels"); }
        }
    }

    public static class ParseAnalytics
    {
        public static Task TrackAppOpenedAsync()
        {
            return ParseClient.RequestAsync(HttpMethod.Post, "events/AppOpened", new JObject());
        }

        public static Task TrackEventAsync(string name, IDictionary<string, string> dimensions)
        {
            return ParseClient.RequestAsync(HttpMethod.Post, "events/" + Uri.EscapeDataString(name), new JObject { ["dimensions"] = JObject.FromObject(dimensions ?? new Dictionary<string, string>()) });
        }
    }

    public class ParsePushNotificationEventArgs : EventArgs
    {
        public ParsePushNotificationEventArgs(IDictionary<string, object> payload)
        {
            Payload = payload;
        }

        public IDictionary<string, object> Payload { get; }
    }

    public static class ParsePush
    {
        public static event EventHandler<ParsePushNotificationEventArgs> ParsePushNotificationReceived;

        /// <summary>
        /// The device's push service hands a received push (its JSON payload) to the app.
        /// </summary>
        public static void DeliverPush(string payload)
        {
            var json = JObject.Parse(payload);
            var data = json.Properties().ToDictionary(p => p.Name, p => ParseEncoder.Decode(p.Value));
            ParsePushNotificationReceived?.Invoke(null, new ParsePushNotificationEventArgs(data));
        }
    }
}
