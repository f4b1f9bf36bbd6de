/*
 * Registered for the base Xamarin.Forms ListView type, so it renders every list in the app. It
 * makes the native row selector, cache colour hint, drawing-cache background and view background
 * transparent, so tapped rows show no highlight.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PeltaLin.Droid.Renderers;
using Android.Widget;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;

[assembly: ExportRenderer (typeof(Xamarin.Forms.ListView), typeof(NoSelectionListViewRenderer))]

namespace PeltaLin.Droid.Renderers
{
    public class NoSelectionListViewRenderer : ListViewRenderer
    {
        public NoSelectionListViewRenderer (Context context) : base(context)
        {
        }



        protected override void OnElementChanged (ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged (e);

            // Only when an element is attached; on detach, NewElement is null and the native list
            // is left as it is.
            if (e.NewElement != null) {
                MyControl.Selector = new ColorDrawable(Xamarin.Forms.Color.Transparent.ToAndroid());
                MyControl.DrawingCacheBackgroundColor = Android.Graphics.Color.Transparent;
                MyControl.CacheColorHint = Android.Graphics.Color.Transparent;
                MyControl.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }


        /// <summary>
        /// Exposes Control typed as the native Android ListView.
        /// </summary>
        Android.Widget.ListView MyControl
        {
            get {
                return Control;
            }
        }
    }
}
