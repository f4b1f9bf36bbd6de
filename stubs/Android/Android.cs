// Stand-in for the parts of Android (Mono.Android) that the app's Android head uses: activities,
// views and widgets, dialogs, drawables and resources. Views hold their state; nothing is drawn.
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android
{
    public partial class Resource
    {
        public static class Attribute
        {
            public const int StateChecked = 16842912;
            public const int StateEnabled = 16842910;
            public const int StateFocused = 16842908;
            public const int StatePressed = 16842919;
            public const int StateWindowFocused = 16842909;
        }

        public static class String
        {
            public const int Cancel = 17039360;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always P (28) in this stub, whereas Android reports the running device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }
}

namespace Android.Content
{
    public class Context
    {
        public virtual Resources Resources { get; } = new Resources();
        public virtual Resources.Theme Theme { get; } = new Resources.Theme();
        /// <summary>
        /// A fixed name in this stub; on Android it is the installed app's package name.
        /// </summary>
        public virtual string PackageName => "com.peltalin";
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public class Theme
        {
        }

        /// <summary>
        /// Any id gives a new Drawable in this stub, whereas Android throws
        /// Resources.NotFoundException for an id it does not know.
        /// </summary>
        public Drawable GetDrawable(int id) => new Drawable { ResourceId = id };

        /// <summary>
        /// The theme is ignored in this stub; Android resolves themed attributes with it.
        /// </summary>
        public Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);

        /// <summary>
        /// Always 0 in this stub, a value Android returns only when no resource has that name.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => 0;
    }

    public class ColorStateList
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        public int[][] States { get; }
        public int[] Colors { get; }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
    }
}

namespace Android.Graphics
{
    [Flags]
    public enum PaintFlags
    {
        UnderlineText = 8
    }

    public struct Color
    {
        readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Transparent => new Color(0);

        public static explicit operator int(Color color) => color._argb;
    }

    public class Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        /// <summary>The resource it was loaded from, 0 when made in code.</summary>
        public int ResourceId { get; set; }

        public virtual bool GetPadding(Rect padding) => false;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class StateListDrawable : Drawable
    {
        public List<(int[] State, Drawable Drawable)> States { get; } = new List<(int[], Drawable)>();

        public void AddState(int[] stateSet, Drawable drawable) => States.Add((stateSet, drawable));
    }

    public enum ShapeType
    {
        Rectangle
    }

    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }
        public float[] CornerRadii { get; private set; }
        public Color Color { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }

        public void SetShape(ShapeType shape) => Shape = shape;
        public void SetCornerRadii(float[] radii) => CornerRadii = radii;
        public void SetColor(Color color) => Color = color;

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }
    }
}

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public Drawable Background { get; set; }
        public Color BackgroundColor { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        /// <summary>Run by a tap on the stand-in screen.</summary>
        public Action Click { get; set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetBackgroundDrawable(Drawable drawable) => Background = drawable;

        /// <summary>
        /// Only records the color in this stub; Android replaces the view's background with a color
        /// drawable, whereas Background is left unchanged here.
        /// </summary>
        public void SetBackgroundColor(Color color) => BackgroundColor = color;
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public string Hint { get; set; }
        public PaintFlags PaintFlags { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class ListView : Android.Views.View
    {
        public ListView(Context context) : base(context)
        {
        }

        public Drawable Selector { get; set; }
        public Color DrawingCacheBackgroundColor { get; set; }
        public Color CacheColorHint { get; set; }
    }
}

namespace Android.Webkit
{
    public class WebViewClient
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : Android.Views.View
    {
        WebViewClient _client = new WebViewClient();

        public WebView(Context context) : base(context)
        {
        }

        /// <summary>The page's text, as the stand-in screen shows it.</summary>
        public string Text { get; private set; } = "";

        /// <summary>Twenty pixels a line of forty characters.</summary>
        public int ContentHeight { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client;

        /// <summary>Loads the page's text; the client hears that the page finished on the main thread.</summary>
        public void LoadPage(string text, string url)
        {
            Text = text;
            ContentHeight = 0;
            Xamarin.Forms.Platform.Android.MainLoop.Post(() =>
            {
                ContentHeight = (Text.Length / 40 + 1) * 20;
                _client.OnPageFinished(this, url);
            });
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : System.Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    /// <summary>
    /// Started by StartActivity on the main thread: OnCreate, OnStart, OnResume. The stand-in
    /// screen's sleep and resume pause and restart the activity in front.
    /// </summary>
    public class Activity : Context
    {
        public static Activity Foreground { get; private set; }

        public void StartActivity(Type type) => Xamarin.Forms.Platform.Android.MainLoop.Post(() => Launch(type));

        public static Activity Launch(Type type)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            Foreground = activity;
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            return activity;
        }

        public void Pause()
        {
            OnPause();
            OnStop();
        }

        /// <summary>
        /// Android calls OnRestart before OnStart when a stopped activity comes back; this stub has
        /// no OnRestart.
        /// </summary>
        public void Restart()
        {
            OnStart();
            OnResume();
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    /// <summary>
    /// Shown on the stand-in screen as an open dialog: "pick N" chooses an item, "cancel" the
    /// negative button. Dismiss closes it and raises DismissEvent; Hide closes it without a dismiss,
    /// as on Android.
    /// </summary>
    public class AlertDialog : IDisposable
    {
        string _title;
        string[] _items;
        EventHandler<DialogClickEventArgs> _itemClicked;
        EventHandler<DialogClickEventArgs> _negativeClicked;
        OpenDialog _shown;

        public event EventHandler DismissEvent;

        /// <summary>
        /// Ignored in this stub; Android makes a touch outside the dialog cancel it or not.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public async void Show()
        {
            var shown = _shown = UserDialogs.Show(new OpenDialog { Title = _title, Choices = _items, CancelText = "Cancel" });
            var answer = await shown.Answer;
            if (shown != _shown) return;
            _shown = null;
            // A pick closes the dialog in this stub without raising DismissEvent, unlike Android,
            // where clicking a single-choice item leaves the dialog open.
            if (answer >= 100)
            {
                _itemClicked?.Invoke(this, new DialogClickEventArgs(answer - 100));
                return;
            }
            _negativeClicked?.Invoke(this, new DialogClickEventArgs(-2));
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Dismiss()
        {
            Hide();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Hide()
        {
            var shown = _shown;
            _shown = null;
            shown?.Close(0);
        }

        public void Dispose()
        {
        }

        public class Builder : IDisposable
        {
            readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _dialog._title = title;
                return this;
            }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog._items = items;
                _dialog._itemClicked = handler;
                return this;
            }

            /// <summary>
            /// textId is ignored: in this stub the button always reads Cancel, whereas Android
            /// shows the string with that id. Likewise the checkedItem passed to
            /// SetSingleChoiceItems is not shown as checked here.
            /// </summary>
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog._negativeClicked = handler;
                return this;
            }

            public AlertDialog Create() => _dialog;

            public void Dispose()
            {
            }
        }
    }
}
