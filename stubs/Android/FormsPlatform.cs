// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init puts a
// main thread, the platform services and the exported renderers into Xamarin.Forms, the activity
// loads the App, and each shown element with an exported renderer gets it.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (page, arguments) => Screen.ShowAlert(arguments));
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The app's main thread: runs posted work, timers and async continuations in order.
    /// </summary>
    public static class MainLoop
    {
        static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        static Thread _thread;

        public static bool IsMainThread => Thread.CurrentThread == _thread;

        public static bool IsStarted => _thread != null;

        public static void Start()
        {
            lock (_queue)
            {
                if (_thread != null) return;
                _thread = new Thread(Run) { IsBackground = true, Name = "main" };
                _thread.Start();
            }
        }

        public static void Post(Action action) => _queue.Add(action);

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public static T Invoke<T>(Func<T> function)
        {
            if (IsMainThread) return function();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(function()); }
                catch (Exception exception) { done.SetException(exception); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception exception) { Console.Error.WriteLine($"Unhandled on the main thread: {exception}"); }
            }
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !MainLoop.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub; Xamarin.Forms on Android follows the device's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public Ticker CreateTicker() => new MainLoopTicker();

        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Title => 24, _ => 14 };

        /// <summary>
        /// A fixed 100 by 40 for every view in this stub, whereas Xamarin.Forms measures the native
        /// Android view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        /// <summary>
        /// Throws in this stub, whereas Xamarin.Forms fetches the stream from the address.
        /// </summary>
        public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException(uri.ToString());

        /// <summary>
        /// Throws in this stub, whereas Xamarin.Forms returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>The browser opening an address is shown on the screen.</summary>
        public void OpenUriAction(Uri uri)
        {
            // Only records and notes the address in this stub; Xamarin.Forms on Android starts an
            // activity to view it.
            Screen.LastOpenedUri = uri;
            Screen.Note($"The browser opened {uri}");
        }

        public void QuitApplication() => Environment.Exit(0);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }

        class MainLoopTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer() => _timer = new Timer(_ => MainLoop.Post(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer() => _timer?.Dispose();
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary in this stub; Xamarin.Forms on Android fills it with the platform's
        /// text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color(color.IsDefault ? 0 : (int)((uint)(color.A * 255) << 24 | (uint)(color.R * 255) << 16 | (uint)(color.G * 255) << 8 | (uint)(color.B * 255)));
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
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null) oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Only creates the EditText and copies the placeholder in this stub. Xamarin.Forms'
        /// renderer also keeps the text, colors and keyboard in step with the Entry.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control == null) SetNativeControl(new EditText(Context));
            Control.Hint = e.NewElement.Placeholder;
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (Control == null) SetNativeControl(new global::Android.Widget.ListView(Context));
        }
    }

    /// <summary>Loads the element's source into the native web view: its text, without the markup.</summary>
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null) SetNativeControl(new global::Android.Webkit.WebView(Context));
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName) Load();
        }

        void Load()
        {
            switch (Element.Source)
            {
                case HtmlWebViewSource html:
                    // Image tags become their src in parentheses and all other tags are dropped in
                    // this stub, whereas Android's web view renders the HTML.
                    var text = Regex.Replace(html.Html ?? "", "<img src=\"([^\"]*)\"[^>]*>", "($1)");
                    Control.LoadPage(Regex.Replace(text, "<[^>]*>", ""), "about:blank");
                    break;
                case UrlWebViewSource url:
                    Control.LoadPage(url.Url, url.Url);
                    break;
            }
        }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }

    /// <summary>
    /// Shows the window's pages: the page in front appears, the one it replaced disappears, and
    /// each element with an exported renderer gets it.
    /// </summary>
    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        static Application _application;
        static Page _shown;

        public static IVisualElementRenderer GetRenderer(BindableObject element) => (IVisualElementRenderer)element.GetValue(RendererProperty);

        public static void Load(Application application)
        {
            if (_application != null) _application.PropertyChanged -= ApplicationChanged;
            _application = application;
            _shown = null;
            application.PropertyChanged += ApplicationChanged;
            Watch(application.MainPage);
            Refresh();
        }

        static void ApplicationChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage)) return;
            Watch(_application.MainPage);
            Refresh();
        }

        static void Watch(Page page)
        {
            if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed += (s, e) => Refresh();
                navigationPage.Popped += (s, e) => Refresh();
                navigationPage.PoppedToRoot += (s, e) => Refresh();
            }
        }

        /// <summary>The page in front of the app, inside its navigation page.</summary>
        public static Page CurrentPage
        {
            get
            {
                var page = _application?.MainPage;
                return page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
            }
        }

        static void Refresh()
        {
            var page = CurrentPage;
            if (page == _shown) return;
            _shown?.SendDisappearing();
            _shown = page;
            if (page == null) return;
            AttachRenderers(page);
            page.IsPlatformEnabled = true;
            page.SendAppearing();
        }

        public static void AttachRenderers(Element element)
        {
            if (element is VisualElement visual && GetRenderer(visual) == null)
            {
                var type = Registrar.Registered.GetHandlerType(visual.GetType());
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, Forms.Context);
                    renderer.SetElement(visual);
                    visual.SetValue(RendererProperty, renderer);
                }
            }
            foreach (var child in Screen.Children(element)) AttachRenderers(child);
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _started;
        bool _paused;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Platform.Load(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_started) return;
            _started = true;
            _application.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!_paused) return;
            _paused = false;
            _application.SendResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application.SendSleep();
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>A tap on the native text field opens the picker's own choice dialog.</summary>
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (Control == null) SetNativeControl(new EditText(Context) { Click = ShowChoices });
        }

        void ShowChoices()
        {
            var builder = new global::Android.App.AlertDialog.Builder(Context);
            builder.SetTitle(Element.Title ?? "");
            builder.SetSingleChoiceItems(Element.Items.ToArray(), Element.SelectedIndex,
                (s, e) => ((IElementController)Element).SetValueFromRenderer(Picker.SelectedIndexProperty, e.Which));
            builder.SetNegativeButton(global::Android.Resource.String.Cancel, (s, e) => { });
            builder.Create().Show();
        }
    }
}
