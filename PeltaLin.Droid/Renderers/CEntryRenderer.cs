/*
 * Gives each CEntry the textbox_normal drawable as its native background and keeps its horizontal
 * padding, through RendererUtils.SetBackgroundAndKeepPadding.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using PeltaLin.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using PeltaLin.CustomControlls;

[assembly: ExportRenderer(typeof(PeltaLin.CustomControlls.CEntry), typeof(CEntryRenderer))]

namespace PeltaLin.Droid.Renderers
{
    public class CEntryRenderer : EntryRenderer
    {
        public CEntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Called after base.OnElementChanged, which sets up the native EditText that the
            // background is applied to.
            SetBackgroundDrawable(Resource.Drawable.textbox_normal);

        }

        /// <summary>
        /// Replaces the native background with the given drawable resource. Left and right padding
        /// grow by the drawable's own padding; top and bottom stay as they were.
        /// </summary>
        public void SetBackgroundDrawable(int resource)
        {
            var editText = Control;
            RendererUtils.SetBackgroundAndKeepPadding(editText, this.Resources, resource);


        }
    }

}
