using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Dorridex.Droid;
using Dorridex.Views;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorridex.Tests
{
    /// <summary>
    /// Plays the phone for the tests as example/ does: starts MainActivity on the main thread,
    /// drives its lifecycle, and reads the screen; also reaches the local Parse Server directly.
    /// </summary>
    public static class Phone
    {
        const string ServerUrl = "http://127.0.0.1:1337/1/";
        static readonly HttpClient Http = new HttpClient();
        static readonly Instrumentation Instrumentation = new Instrumentation();

        static Phone()
        {
            Environment.SetEnvironmentVariable("DORRIDEX_PARSE_SERVER", ServerUrl);
            Environment.SetEnvironmentVariable("DORRIDEX_GEOCODER_URL", "http://127.0.0.1:8787/maps/api/geocode/json");
            Environment.SetEnvironmentVariable("DORRIDEX_DATA", Path.Combine(Path.GetTempPath(), "dorridex-tests-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("DORRIDEX_NETWORK", null);
            Picture = Path.Combine(Path.GetTempPath(), "dorridex-camera.jpg");
            using (var bitmap = new SKBitmap(1600, 1200))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(new SKColor(240, 200, 160));
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 85))
                using (var file = File.Create(Picture))
                    data.SaveTo(file);
            }
        }

        public const string Paris = "48.8566,2.3522";
        public const string Lyon = "45.764,4.8357";

        /// <summary>
        /// A 1600 × 1200 JPEG for the camera and the gallery.
        /// </summary>
        public static string Picture { get; }

        public static MainActivity Activity { get; private set; }

        public static App App
        {
            get { return (App)Xamarin.Forms.Application.Current; }
        }

        public static MainView MainView
        {
            get { return App.MainPage as MainView; }
        }

        public static Page Screen
        {
            get { return DeviceScreen.CurrentPage; }
        }

        /// <summary>
        /// Starts the app as Android does and waits for the four tabs.
        /// </summary>
        public static async Task StartAsync(int notificationType = -1, string gps = Paris)
        {
            Environment.SetEnvironmentVariable("DORRIDEX_GPS", gps);
            await OnMain(() =>
            {
                Activity = new MainActivity();
                if (notificationType >= 0)
                    Activity.Intent.PutExtra(MainActivity.NotificationTypeExtra, notificationType);
                Instrumentation.CallActivityOnCreate(Activity, null);
                Instrumentation.CallActivityOnStart(Activity);
                Instrumentation.CallActivityOnResume(Activity);
            });
            await WaitFor(() => MainView != null && Screen != null && Screen.Parent is NavigationPage);
        }

        /// <summary>
        /// Waits until the device has written nothing for half a second.
        /// </summary>
        public static async Task SettleAsync()
        {
            var length = -1;
            while (length != LogLength)
            {
                length = LogLength;
                await Task.Delay(500);
            }
        }

        public static Task PauseAsync()
        {
            return OnMain(() =>
            {
                Instrumentation.CallActivityOnPause(Activity);
                Instrumentation.CallActivityOnStop(Activity);
            });
        }

        public static Task ResumeAsync()
        {
            return OnMain(() =>
            {
                Instrumentation.CallActivityOnStart(Activity);
                Instrumentation.CallActivityOnResume(Activity);
            });
        }

        public static Task OnMain(Action action)
        {
            return OnMain(() =>
            {
                action();
                return Task.FromResult(true);
            });
        }

        public static Task<T> OnMain<T>(Func<Task<T>> action)
        {
            var done = new TaskCompletionSource<T>();
            Android.App.Application.SynchronizationContext.Post(async _ =>
            {
                try
                {
                    done.SetResult(await action());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task;
        }

        public static Task OnMain(Func<Task> action)
        {
            return OnMain(async () =>
            {
                await action();
                return true;
            });
        }

        /// <summary>
        /// Waits, checking on the main thread, until the condition holds.
        /// </summary>
        public static async Task WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!await OnMain(() => Task.FromResult(condition())))
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("Still not so after " + seconds + " s; on screen: " + Screen?.GetType().Name + "\n" + string.Join("\n", DeviceScreen.Log.Reverse().Take(15).Reverse()));
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Waits until the server's row holds the condition.
        /// </summary>
        public static async Task WaitForRow(string className, string id, Func<JObject, bool> condition, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition((JObject)(await Rows(className, new JObject { ["objectId"] = id }))[0]))
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("The " + className + " row " + id + " is still not so after " + seconds + " s");
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Waits until a page of that type is on screen.
        /// </summary>
        public static async Task<T> WaitForScreen<T>() where T : Page
        {
            await WaitFor(() => Screen is T);
            return (T)Screen;
        }

        public static int LogLength
        {
            get { return DeviceScreen.Log.Length; }
        }

        /// <summary>
        /// What the device wrote since the mark.
        /// </summary>
        public static string[] LogSince(int mark)
        {
            return DeviceScreen.Log.Skip(mark).ToArray();
        }

        public static Task WaitForLog(int mark, string text, int seconds = 20)
        {
            return WaitFor(() => LogSince(mark).Any(l => l.Contains(text)), seconds);
        }

        /// <summary>
        /// Starts the app signed out, as a new user finds it.
        /// </summary>
        public static async Task StartSignedOutAsync(string gps = Paris)
        {
            await StartAsync(gps: gps);
            await OnMain(() => AppServices.Parse.LogoutAsync());
            await StartAsync(gps: gps);
        }

        /// <summary>
        /// Types into the entry of the page on screen that shows this placeholder.
        /// </summary>
        public static Task Type(string placeholder, string text)
        {
            return OnMain(() => Descendants(Screen).OfType<Entry>().First(e => e.Placeholder == placeholder).Text = text);
        }

        /// <summary>
        /// Taps the button of the page on screen that shows this text.
        /// </summary>
        public static Task Click(string text)
        {
            return OnMain(() =>
            {
                var button = Descendants(Screen).OfType<Button>().First(b => b.Text == text && b.IsEnabled);
                ((IButtonController)button).SendClicked();
            });
        }

        public static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                foreach (var descendant in Descendants(child))
                    yield return descendant;
        }

        /// <summary>
        /// The view model of the page on screen.
        /// </summary>
        public static T Model<T>()
        {
            return (T)Screen.BindingContext;
        }

        /// <summary>
        /// Answers the next dialogs, in turn, with these buttons.
        /// </summary>
        public static void WillAnswer(params string[] answers)
        {
            foreach (var answer in answers)
                DeviceScreen.Answers.Enqueue(answer);
        }

        /// <summary>
        /// Taps a button of the page on screen by its command's name.
        /// </summary>
        public static Task Tap(string commandName)
        {
            return OnMain(() =>
            {
                var property = Screen.BindingContext.GetType().GetProperty(commandName);
                ((System.Windows.Input.ICommand)property.GetValue(Screen.BindingContext)).Execute(null);
            });
        }

        public static string NewEmail()
        {
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@test.example";
        }

        /// <summary>
        /// A call of the server's REST API with the master key.
        /// </summary>
        public static async Task<JObject> Server(HttpMethod method, string path, JObject body = null)
        {
            var request = new HttpRequestMessage(method, ServerUrl + path);
            request.Headers.Add("X-Parse-Application-Id", "YOUR_PARSE_APPLICATION_ID");
            request.Headers.Add("X-Parse-Master-Key", "dorridex-master-key");
            if (body != null)
                request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            var response = await Http.SendAsync(request);
            var json = JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.True(response.IsSuccessStatusCode, json.ToString());
            return json;
        }

        public static async Task<JArray> Rows(string className, JObject where)
        {
            var path = (className == "_User" ? "users" : className == "_Installation" ? "installations" : "classes/" + className) + "?where=" + Uri.EscapeDataString(where.ToString(Newtonsoft.Json.Formatting.None));
            return (JArray)(await Server(HttpMethod.Get, path))["results"];
        }

        public static JObject Pointer(string className, string id)
        {
            return new JObject { ["__type"] = "Pointer", ["className"] = className, ["objectId"] = id };
        }

        /// <summary>
        /// Another user, made on the server: returns their id.
        /// </summary>
        public static async Task<string> CreateUserAsync(string firstName, string city, string locality, string country, string email = null, string password = "secret1")
        {
            var user = await Server(HttpMethod.Post, "users", new JObject
            {
                ["username"] = email ?? NewEmail(),
                ["email"] = email ?? NewEmail(),
                ["password"] = password,
                ["firstName"] = firstName,
                ["age"] = 30,
                ["gender"] = 2,
                ["city"] = city,
                ["locality"] = locality,
                ["country"] = country,
                ["isActive"] = true
            });
            return (string)user["objectId"];
        }

        /// <summary>
        /// A user made on the server, then signed in through the app's service (as the log-in page
        /// does) and the app restarted, as a signed-in user finds it.
        /// </summary>
        public static async Task<string> StartSignedInAsync(string firstName = "Me", string gps = Paris)
        {
            var email = NewEmail();
            await CreateUserAsync(firstName, "Paris", "Paris", "France", email);
            await StartAsync(gps: gps);
            var id = await SignInAsync(email);
            await StartAsync(gps: gps);
            return id;
        }

        /// <summary>
        /// A JPEG stored on the server as a file: its JSON, for a row.
        /// </summary>
        public static async Task<JObject> UploadPictureAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Post, ServerUrl + "files/answer.jpg") { Content = new ByteArrayContent(File.ReadAllBytes(Picture)) };
            request.Headers.Add("X-Parse-Application-Id", "YOUR_PARSE_APPLICATION_ID");
            request.Headers.Add("X-Parse-Master-Key", "dorridex-master-key");
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/jpeg");
            var file = JObject.Parse(await (await Http.SendAsync(request)).Content.ReadAsStringAsync());
            return new JObject { ["__type"] = "File", ["name"] = file["name"], ["url"] = file["url"] };
        }

        public static async Task<string> ChallengeIdAsync(int weight)
        {
            return (string)(await Rows("Challenge", new JObject { ["weight"] = weight }))[0]["objectId"];
        }

        /// <summary>
        /// A challenge from one user to another, made on the server, answered when asked: its id.
        /// </summary>
        public static async Task<string> SendChallengeAsync(string from, string to, int weight = 1, bool answered = false)
        {
            var row = new JObject
            {
                ["fromUser"] = Pointer("_User", from),
                ["toUser"] = Pointer("_User", to),
                ["challenge"] = Pointer("Challenge", await ChallengeIdAsync(weight)),
                ["isReadByRecipient"] = false,
                ["isAnswerReadBySender"] = false
            };
            if (answered)
                row["answerImage"] = await UploadPictureAsync();
            return (string)(await Server(HttpMethod.Post, "classes/UserChallenge", row))["objectId"];
        }

        public static async Task<string> InsertAsync(string className, JObject row)
        {
            return (string)(await Server(HttpMethod.Post, "classes/" + className, row))["objectId"];
        }

        /// <summary>
        /// Signs in through the app's service, as the log-in page does.
        /// </summary>
        public static async Task<string> SignInAsync(string email, string password = "secret1")
        {
            var result = await OnMain(() => AppServices.Parse.LoginAsync(email, password));
            Assert.True(result.IsSuccess, result.Error);
            return result.Result.Id;
        }
    }
}
