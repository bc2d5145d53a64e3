// Stand-in for Mono.Android: the members the Android head calls (and what the host, example/,
// needs to play Android), with the device's apps (camera, gallery, mail, browser) played here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Java.Util
{
    public class Locale
    {
        readonly string _name;

        Locale(string name)
        {
            _name = name;
        }

        /// <summary>
        /// The device's locale, taken from the process culture (en_US when it has none).
        /// </summary>
        public static Locale Default
        {
            get
            {
                var name = System.Globalization.CultureInfo.CurrentCulture.Name;
                return new Locale(string.IsNullOrEmpty(name) ? "en_US" : name.Replace("-", "_"));
            }
        }

        public override string ToString()
        {
            return _name;
        }
    }
}

namespace Android.Content.Res
{
    public class DisplayMetrics
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public class Resources
    {
        /// <summary>
        /// The stand-in device's screen: 1080 × 1920 pixels at density 3 (360 × 640 units).
        /// </summary>
        public static Resources System { get; } = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { Density = 3, WidthPixels = 1080, HeightPixels = 1920 };
    }
}

namespace Android.Content
{
    public class Context
    {
        public Android.Content.Res.Resources Resources
        {
            // Always returns the fixed screen of Resources.System. On Android, a context's
            // resources are the app's own, and Resources.System holds only the system's.
            get { return Android.Content.Res.Resources.System; }
        }
    }

    public class Intent
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public string Type { get; private set; }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return _extras.TryGetValue(name, out var value) && value is int number ? number : defaultValue;
        }

        public override string ToString()
        {
            // Lists every extra with its value, joining string arrays with semicolons. Android
            // instead prints the action inside Intent { } and does not show the values of extras.
            var extras = _extras.Select(e => e.Key + "=" + (e.Value is string[] list ? string.Join(";", list) : Convert.ToString(e.Value)));
            return string.Join(" ", new[] { Action, Type == null ? null : "type=" + Type }.Concat(extras).Where(s => s != null));
        }
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public enum ActionBarNavigationMode
    {
        Standard,
        List,
        Tabs
    }

    public class ActionBar
    {
        readonly List<Tab> _tabs = new List<Tab>();

        public ActionBarNavigationMode NavigationMode { get; set; }

        public int TabCount
        {
            get { return _tabs.Count; }
        }

        public Tab GetTabAt(int index)
        {
            return _tabs[index];
        }

        public void AddTab(Tab tab)
        {
            _tabs.Add(tab);
        }

        public Tab NewTab()
        {
            return new Tab();
        }

        public class Tab
        {
            public string Text { get; set; }

            /// <summary>
            /// The drawable resource id shown.
            /// </summary>
            public int Icon { get; private set; }

            public Tab SetIcon(int resId)
            {
                Icon = resId;
                return this;
            }
        }
    }

    /// <summary>
    /// The main thread: a single thread that runs what is posted to it, in order.
    /// </summary>
    public static class Application
    {
        public static SynchronizationContext SynchronizationContext { get; } = new MainThreadContext();

        public static Context Context { get; internal set; }

        internal static bool IsMainThread
        {
            get { return Thread.CurrentThread == MainThreadContext.Thread; }
        }

        class MainThreadContext : SynchronizationContext
        {
            internal static Thread Thread;
            static readonly BlockingCollection<(SendOrPostCallback, object)> Queue = new BlockingCollection<(SendOrPostCallback, object)>();

            public MainThreadContext()
            {
                Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                Thread.Start(this);
            }

            static void Loop(object context)
            {
                SetSynchronizationContext((SynchronizationContext)context);
                foreach (var (callback, state) in Queue.GetConsumingEnumerable())
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception ex)
                    {
                        // A callback that throws is written as a crash line, and the loop goes on
                        // with the next one. On Android, an uncaught exception on the main thread
                        // ends the app.
                        DeviceScreen.Write("crash", ex.ToString());
                    }
                }
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                Queue.Add((d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == Thread)
                {
                    d(state);
                    return;
                }
                var done = new TaskCompletionSource<bool>();
                Post(_ =>
                {
                    try
                    {
                        d(state);
                        done.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        done.SetException(ex);
                    }
                }, null);
                done.Task.GetAwaiter().GetResult();
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    /// <summary>
    /// Calls an activity's lifecycle, as the system does.
    /// </summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle bundle)
        {
            activity.OnCreate(bundle);
        }

        public void CallActivityOnStart(Activity activity)
        {
            activity.OnStart();
        }

        public void CallActivityOnResume(Activity activity)
        {
            activity.OnResume();
        }

        public void CallActivityOnPause(Activity activity)
        {
            activity.OnPause();
        }

        public void CallActivityOnStop(Activity activity)
        {
            activity.OnStop();
        }
    }

    public class Activity : Context
    {
        public Activity()
        {
            // The latest activity constructed becomes Application.Context. On Android,
            // Application.Context is the application's context, not an activity.
            Application.Context = this;
        }

        public Intent Intent { get; set; } = new Intent();

        public ActionBar ActionBar { get; } = new ActionBar();

        /// <summary>
        /// The lifecycle bodies are empty, so an override that skips the base call goes unnoticed
        /// here, while Android throws SuperNotCalledException.
        /// </summary>
        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// Another app (mail, browser) takes the intent: it is shown on the console.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            // No app is started and no ActivityNotFoundException is thrown, whatever the intent
            // names.
            DeviceScreen.Write("intent", intent.ToString());
        }

        /// <summary>
        /// Plays the app that answers the intent (the camera or the gallery, each giving the
        /// JPEG that its setting names, none: cancelled) and delivers its result on the main
        /// thread.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            DeviceScreen.Write("intent", intent.ToString());
            var setting = intent.Action == Intent.ActionPick ? "DORRIDEX_GALLERY" : "DORRIDEX_CAMERA";
            var path = Environment.GetEnvironmentVariable(setting);
            Intent data = null;
            var result = Result.Canceled;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                // The app hands back a copy of the picture, as the camera writes its own file.
                var copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(path));
                File.Copy(path, copy);
                data = new Intent().PutExtra("path", copy);
                result = Result.Ok;
            }
            Application.SynchronizationContext.Post(_ => OnActivityResult(requestCode, result, data), null);
        }
    }

    /// <summary>
    /// A blocking loading message, shown on the console.
    /// </summary>
    public class ProgressDialog
    {
        public static ProgressDialog Show(Context context, string title, string message)
        {
            DeviceScreen.Write("loading", message);
            return new ProgressDialog();
        }

        public void Dismiss()
        {
            DeviceScreen.Write("loading", "dismissed");
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast
    {
        readonly string _text;

        Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // The context and the duration are ignored, and Show only writes the text as a toast
            // line.
            return new Toast(text);
        }

        public void Show()
        {
            DeviceScreen.Write("toast", _text);
        }
    }

    public class ImageView : Android.Views.View
    {
    }

    public class Button : Android.Views.View
    {
    }
}
