// Stand-in for the Xamarin.Forms Android platform (Forms.Init, FormsApplicationActivity, the
// renderer bases): it puts stand-in platform services in place, lays the page on screen out at the
// device's size, creates the registered renderers for what is shown, and writes the page on
// screen, dialogs, toasts and loading messages to the console, taking dialog answers from it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;

            Device.PlatformServices = new StandInPlatformServices();
            Device.Info = new StandInDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            // Only renderer exports are registered; Forms.Init on Android also registers cell and
            // image source handlers.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            // What Forms logs (binding errors among it) goes to the console.
            Log.Listeners.Add(new DelegateLogListener((category, message) => DeviceScreen.Write("log", category + ": " + message)));
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Returns an empty dictionary, so styles looked up by the Device.Styles keys resolve
            // to nothing, while the Android provider fills them in.
            return new ResourceDictionary();
        }
    }

    class StandInDeviceInfo : DeviceInfo
    {
        static readonly Android.Content.Res.DisplayMetrics Metrics = Android.Content.Res.Resources.System.DisplayMetrics;

        public override Size PixelScreenSize
        {
            get { return new Size(Metrics.WidthPixels, Metrics.HeightPixels); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(Metrics.WidthPixels / Metrics.Density, Metrics.HeightPixels / Metrics.Density); }
        }

        public override double ScalingFactor
        {
            get { return Metrics.Density; }
        }
    }

    class StandInTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => Android.App.Application.SynchronizationContext.Post(__ => SendSignals(), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// The app's own storage: a folder of the machine's temporary files.
    /// </summary>
    class IsolatedStorage : IIsolatedStorageFile
    {
        /// <summary>
        /// One folder under the temp path, shared by every run on the machine and kept between
        /// runs, unlike Android's store, which belongs to the installed app.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "dorridex-isolated-storage");

        static string Full(string path)
        {
            return Path.Combine(Root, path);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Full(path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Full(path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return OpenFileAsync(path, mode, access, FileShare.Read);
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // Missing parent folders are created before the file is opened, where isolated storage
            // throws DirectoryNotFoundException.
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    class StandInPlatformServices : Xamarin.Forms.Internals.IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired
        {
            get { return !Android.App.Application.IsMainThread; }
        }

        public OSAppTheme RequestedTheme
        {
            // Always light, whatever the machine's setting.
            get { return OSAppTheme.Light; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            Android.App.Application.SynchronizationContext.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new StandInTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // Only Large (22) and Small (12) differ; Micro, Medium, Default and every other size
            // give 14. The element type and useOldSizes are ignored, while Android picks a size
            // per case.
            return size == NamedSize.Large ? 22 : size == NamedSize.Small ? 12 : 14;
        }

        public Color GetNamedColor(string name)
        {
            // Every name gives Color.Default; Android looks the name up among its system colors.
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // The cancellation token is not passed on, so cancelling does not stop the download.
            return await Http.GetStreamAsync(uri);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorage();
        }

        public void OpenUriAction(Uri uri)
        {
            // Writes the address as a browser line instead of starting a browser.
            DeviceScreen.Write("browser", uri.ToString());
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Run(async () =>
            {
                var again = true;
                while (again)
                {
                    await Task.Delay(interval);
                    var done = new TaskCompletionSource<bool>();
                    BeginInvokeOnMainThread(() => done.SetResult(callback()));
                    again = await done.Task;
                }
            });
        }

        public void QuitApplication()
        {
        }

        /// <summary>
        /// A plain measure of the native views: text at 7 units a character and 20 a line.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // A label reading "Hello" is 5 × 7 = 35 units wide. With a width constraint of 20, it
            // is 20 wide and Math.Ceiling(35 / 20) = 2 lines, so 40 high. With empty text, it is 0
            // wide and 20 high. The height constraint is used by no branch.
            Size size;
            switch (view)
            {
                case Label label:
                    var textWidth = (label.Text ?? "").Length * 7.0;
                    var width = Math.Min(textWidth, double.IsInfinity(widthConstraint) ? textWidth : widthConstraint);
                    var lines = width > 0 ? Math.Ceiling(textWidth / width) : 1;
                    size = new Size(width, 20 * lines);
                    break;
                case Button button:
                    size = new Size((button.Text ?? "").Length * 7.0 + 32, 48);
                    break;
                case Entry _:
                    size = new Size(200, 48);
                    break;
                case Image _:
                    size = new Size(100, 100);
                    break;
                default:
                    size = new Size(40, 40);
                    break;
            }
            return new SizeRequest(size);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        Application _application;
        bool _started;
        bool _paused;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.SetCurrentApplication(application);
            // The page goes to DeviceScreen, which lays it out and writes it to the console; no
            // native view is set as the content.
            DeviceScreen.Show(application);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _application?.SendStart();
            }
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            if (_paused)
            {
                _paused = false;
                _application?.SendResume();
            }
        }

        protected internal override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application?.SendSleep();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer where TElement : VisualElement
    {
        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element
        {
            get { return Element; }
        }

        global::Android.Views.View IVisualElementRenderer.View
        {
            get { return this; }
        }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View, new()
    {
        public TNativeView Control { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            // The native control is made here, through its parameterless constructor, on the first
            // non-null element. In Xamarin.Forms, Control stays null until the renderer calls
            // SetNativeControl.
            if (Control == null && e.NewElement != null)
                Control = new TNativeView();
            base.OnElementChanged(e);
        }
    }

    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
    }

    /// <summary>
    /// Shows the pages as action bar tabs, selected with the current page.
    /// </summary>
    public class TabbedRenderer : VisualElementRenderer<TabbedPage>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            var activity = Context as Activity;
            // Tabs are added only once, one per child, each with icon 0 and no text. Children
            // added later get no tab, and since TabCount is then above zero, a later element adds
            // none.
            if (e.NewElement == null || activity == null || activity.ActionBar.TabCount > 0)
                return;
            foreach (var page in e.NewElement.Children)
                activity.ActionBar.AddTab(activity.ActionBar.NewTab().SetIcon(0));
            activity.ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;
        }
    }

    /// <summary>
    /// The stand-in device's screen and console.
    /// </summary>
    public static class DeviceScreen
    {
        static readonly List<string> log = new List<string>();
        static readonly ConditionalWeakTable<Element, IVisualElementRenderer> renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
        static readonly ConditionalWeakTable<Element, object> watched = new ConditionalWeakTable<Element, object>();
        static readonly ConcurrentQueue<Action<string>> pending = new ConcurrentQueue<Action<string>>();
        static Application application;
        static List<Page> shownPath = new List<Page>();
        static bool subscribed;

        /// <summary>
        /// Answers given ahead, taken by the dialogs in turn (a button's text; empty: cancel).
        /// </summary>
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// When set, a dialog with no answer given ahead waits for Answer; else it is cancelled.
        /// </summary>
        public static bool Interactive { get; set; }

        public static event Action<string> LineWritten;

        public static Page CurrentPage { get; private set; }

        public static string[] Log
        {
            get
            {
                lock (log)
                    return log.ToArray();
            }
        }

        public static void Write(string kind, string text)
        {
            var line = "[" + kind + "] " + text;
            lock (log)
                log.Add(line);
            Console.WriteLine(line);
            LineWritten?.Invoke(line);
        }

        /// <summary>
        /// Gives the oldest waiting dialog its answer; false when none waits.
        /// </summary>
        public static bool Answer(string answer)
        {
            if (!pending.TryDequeue(out var dialog))
                return false;
            dialog(answer);
            return true;
        }

        /// <summary>
        /// The renderer created for an element on screen, if any.
        /// </summary>
        public static IVisualElementRenderer RendererOf(Element element)
        {
            return renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        internal static void Show(Application app)
        {
            application = app;
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "MainPage")
                    Refresh();
            };
            if (!subscribed)
            {
                subscribed = true;
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(DeviceScreen), Page.AlertSignalName, (page, args) =>
                {
                    Write("alert", args.Title + " | " + args.Message + " | " + string.Join(" / ", new[] { args.Accept, args.Cancel }.Where(b => b != null)));
                    // An alert gives true only when the answer equals its accept button's text. No
                    // answer, an empty one, or the cancel text gives false, as does any answer
                    // when there is no accept button.
                    Ask(answer => args.SetResult(args.Accept != null && answer == args.Accept));
                });
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(DeviceScreen), Page.ActionSheetSignalName, (page, args) =>
                {
                    Write("actionsheet", args.Title + " | " + string.Join(" / ", args.Buttons.Concat(new[] { args.Cancel }).Where(b => b != null)));
                    // An empty or missing answer picks the cancel button. Any other text is
                    // returned as typed, even when no button carries it.
                    Ask(answer => args.SetResult(string.IsNullOrEmpty(answer) ? args.Cancel : answer));
                });
            }
            Refresh();
        }

        static void Ask(Action<string> answer)
        {
            if (Answers.TryDequeue(out var given))
            {
                Write("answer", given);
                answer(given);
            }
            else if (Interactive)
                pending.Enqueue(answer);
            else
                answer(null);
        }

        static void RefreshLater()
        {
            global::Android.App.Application.SynchronizationContext.Post(_ => Refresh(), null);
        }

        /// <summary>
        /// Lays the main page out at the screen's size, sends appearing and disappearing as the
        /// page on screen changes, and creates the renderers of what is shown.
        /// </summary>
        public static void Refresh()
        {
            var root = application?.MainPage;
            if (root == null)
                return;

            var metrics = global::Android.Content.Res.Resources.System.DisplayMetrics;
            root.Layout(new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density));

            var path = new List<Page> { root };
            while (path.Last() is IPageContainer<Page> container && container.CurrentPage != null)
                path.Add(container.CurrentPage);
            var leaf = path.Last();

            foreach (var page in shownPath.Where(p => !path.Contains(p)).Reverse())
                page.SendDisappearing();
            var appeared = path.Where(p => !shownPath.Contains(p)).ToList();
            shownPath = path;
            if (leaf != CurrentPage)
            {
                CurrentPage = leaf;
                Write("screen", leaf.GetType().Name);
            }
            foreach (var page in appeared)
                page.SendAppearing();

            foreach (var page in path)
                Watch(page);
            var shown = Shown(root).ToList();
            foreach (var element in shown)
            {
                if (element is VisualElement visual && !visual.IsPlatformEnabled)
                    visual.IsPlatformEnabled = true;
                CreateRenderer(element);
            }
            foreach (var element in shown)
                if (renderers.TryGetValue(element, out var renderer))
                    renderer.View.ViewTreeObserver.DispatchOnGlobalLayout();
        }

        static void Watch(Element element)
        {
            if (watched.TryGetValue(element, out _))
                return;
            watched.Add(element, null);
            switch (element)
            {
                case NavigationPage navigation:
                    var requests = (INavigationPageController)navigation;
                    requests.PushRequested += (s, e) => e.Task = CompleteLater();
                    requests.PopRequested += (s, e) => e.Task = CompleteLater();
                    requests.PopToRootRequested += (s, e) => e.Task = CompleteLater();
                    navigation.Pushed += (s, e) => RefreshLater();
                    navigation.Popped += (s, e) => RefreshLater();
                    navigation.PoppedToRoot += (s, e) => RefreshLater();
                    navigation.ChildRemoved += (s, e) => RefreshLater();
                    navigation.ChildAdded += (s, e) => RefreshLater();
                    break;
                case TabbedPage tabs:
                    tabs.CurrentPageChanged += (s, e) => RefreshLater();
                    break;
                case ListView list:
                    list.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                            RefreshLater();
                    };
                    break;
            }
            element.DescendantAdded += (s, e) => RefreshLater();
        }

        /// <summary>
        /// Completes a navigation request on a later turn of the main thread, as the renderer does
        /// after its transition, so a second request waits for the first.
        /// </summary>
        static Task<bool> CompleteLater()
        {
            var done = new TaskCompletionSource<bool>();
            global::Android.App.Application.SynchronizationContext.Post(_ => done.SetResult(true), null);
            return done.Task;
        }

        /// <summary>
        /// The elements of a page that are on screen: the visible ones, with the rows of lists.
        /// </summary>
        static IEnumerable<Element> Shown(Element element)
        {
            yield return element;
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            if (element is IPageContainer<Page> container)
            {
                if (container.CurrentPage != null)
                    foreach (var child in Shown(container.CurrentPage))
                        yield return child;
                yield break;
            }
            if (element is ListView list)
            {
                Watch(list);
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToList();
                foreach (var cell in cells.OfType<ViewCell>())
                    foreach (var child in Shown(cell.View))
                        yield return child;
                yield break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                foreach (var shown in Shown(child))
                    yield return shown;
        }

        static void CreateRenderer(Element element)
        {
            if (!(element is VisualElement visual) || renderers.TryGetValue(element, out _))
                return;
            var handler = Registrar.Registered.GetHandlerType(element.GetType());
            if (handler == null)
                return;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(handler);
            renderers.Add(element, renderer);
            renderer.SetElement(visual);
        }
    }
}
