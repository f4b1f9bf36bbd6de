/*
 * Static helpers that build Android drawables and colour lists from resource ids or colours, and
 * set them as view backgrounds across API levels. Resource lookups go through the global
 * Forms.Context. The state-list builders add entries in priority order, because a
 * StateListDrawable uses the first entry whose states all match. For that reason the empty-state
 * entry is added last as the fallback. SetBackgroundAndKeepPadding calls SetBackground with a
 * resource id, which resolves the drawable and calls the Drawable overload.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Xamarin.Forms;

namespace PeltaLin.Droid.Renderers
{
    using Resources = Android.Content.Res.Resources;

    public static class RendererUtils
    {
        public static Drawable GetDrawable(Resources res, int resID)
        {
            Drawable drawable = null;
            // From API 21 the theme-aware overload is used, so theme attributes inside the
            // drawable resolve; older levels use the overload without a theme.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                drawable = res.GetDrawable(resID, (Xamarin.Forms.Forms.Context.Theme));
            }
            else
            {
                drawable = res.GetDrawable(resID);
            }
            return drawable;
        }

        public static int GetResourceID(string name)
        {
            // Strips an image extension before the lookup. "logo.png" becomes "logo", but
            // "my.icon.png" becomes "my" because only the first dot-separated part is kept. Other
            // names pass through unchanged. GetIdentifier returns 0 when no drawable has that
            // name.
            var drawableName = name.Contains(".png") || name.Contains(".jpg") || name.Contains(".jpeg")
                ? name.Split('.')[0]
                : name;
            return Forms.Context.Resources.GetIdentifier(drawableName, "drawable", Forms.Context.PackageName);
        }

        public static StateListDrawable GetButtonStateDrawable(int normalImageId, int pressedImageId, int disableImageId)
        {
            // Pressed is tested first, so a pressed view shows pressedImageId even when disabled.
            // A negated id matches when that state is absent, so the second entry catches any view
            // that is not enabled.
            var res = new StateListDrawable();
            res.AddState(new[] { Android.Resource.Attribute.StatePressed }, ContextCompat.GetDrawable(Forms.Context, pressedImageId)); //pressed
            res.AddState(new[] { -Android.Resource.Attribute.StateEnabled }, ContextCompat.GetDrawable(Forms.Context, disableImageId)); //disabled
            res.AddState(new[] { Android.Resource.Attribute.StateFocused }, ContextCompat.GetDrawable(Forms.Context, normalImageId)); //focused
            res.AddState(new int[] { }, ContextCompat.GetDrawable(Forms.Context, normalImageId)); //default
            return res;
        }

        public static StateListDrawable GetButtonStateDrawable(Drawable normalImage, Drawable pressedImage, Drawable disableImage)
        {
            var res = new StateListDrawable();
            res.AddState(new[] { Android.Resource.Attribute.StatePressed }, pressedImage); //pressed
            res.AddState(new[] { -Android.Resource.Attribute.StateEnabled }, disableImage); //disabled
            res.AddState(new[] { Android.Resource.Attribute.StateFocused }, normalImage); //focused
            res.AddState(new int[] { }, normalImage); //default
            return res;
        }

        /// <summary>
        /// The states and colors arrays pair up by index and the first matching row wins. For
        /// example, a disabled view that is not pressed gets disableImage, and an enabled,
        /// unfocused view falls through to the last row, normalImage.
        /// </summary>
        public static Android.Content.Res.ColorStateList GetColoredStateDrawable(Android.Graphics.Color normalImage, Android.Graphics.Color pressedImage, Android.Graphics.Color disableImage)
        {
            int[][] states = {
                 new[] { Android.Resource.Attribute.StatePressed }, //pressed
                new[] { -Android.Resource.Attribute.StateEnabled }, //disabled
                new[] { Android.Resource.Attribute.StateFocused }, //focused
                new int[] { } //default
             };

            int[] colors = {
                 (int)pressedImage, //pressed
                (int)disableImage, //disabled
                (int)normalImage, //focused
                (int)normalImage, //default
                };

            return new Android.Content.Res.ColorStateList(states, colors);
        }

        public static GradientDrawable CreateGradientDrawable(Android.Graphics.Color bkgColor, Android.Graphics.Color borderColor, int cornerRadius = 0, int borderWidth = 0)
        {
            var gradientDrawable = new GradientDrawable();
            gradientDrawable.SetShape(ShapeType.Rectangle);
            // A GradientDrawable takes eight radii, an x and a y value for each of the four
            // corners, so every corner gets the same rounding; the default of 0 gives square
            // corners.
            gradientDrawable.SetCornerRadii(new[] { (float)cornerRadius, (float)cornerRadius, (float)cornerRadius, (float)cornerRadius, (float)cornerRadius, (float)cornerRadius, (float)cornerRadius, (float)cornerRadius });
            gradientDrawable.SetColor(bkgColor);
            gradientDrawable.SetStroke(borderWidth, borderColor);
            return gradientDrawable;
        }

        public static StateListDrawable GetRadioButtonStateDrawable(int normalImageId, int checkedImageId)
        {
            var res = new StateListDrawable();
            // Each view is either checked or not, so one of the first two entries matches before
            // the empty one is reached.
            res.AddState(new[] { Android.Resource.Attribute.StateChecked }, ContextCompat.GetDrawable(Forms.Context, checkedImageId)); //checked
            res.AddState(new[] { -Android.Resource.Attribute.StateChecked }, ContextCompat.GetDrawable(Forms.Context, normalImageId)); //unchecked
            res.AddState(new int[] { }, ContextCompat.GetDrawable(Forms.Context, normalImageId)); //default
            return res;
        }

        public static StateListDrawable GetTextBoxStateDrawable(int normalImageId)
        {
            // Uses one image for every state.
            return GetTextBoxStateDrawable(normalImageId, normalImageId, normalImageId, normalImageId);
        }

        public static StateListDrawable GetTextBoxStateDrawable(int normalImageId, int disabledImageId, int pressedImageId, int selectedImageId)
        {
            // The entries that require window focus to be absent come first, so an unfocused
            // window shows the normal or disabled image whatever else applies. In a focused
            // window, an enabled field with focus reaches ENABLED & FOCUSED and shows
            // selectedImageId. An enabled field without focus shows normalImageId. A disabled
            // field that is not pressed ends at FOCUSED or DEFAULT and shows disabledImageId.
            var res = new StateListDrawable();
            //ENABLED & NOT WINDOW_FOCUSED
            res.AddState(new[] { -Android.Resource.Attribute.StateWindowFocused, Android.Resource.Attribute.StateEnabled }, ContextCompat.GetDrawable(Forms.Context, normalImageId));
            //DISABLED & NOT WINDOW_FOCUSED
            res.AddState(new[] { -Android.Resource.Attribute.StateWindowFocused, -Android.Resource.Attribute.StateEnabled }, ContextCompat.GetDrawable(Forms.Context, disabledImageId));
            //PRESSED
            res.AddState(new[] { Android.Resource.Attribute.StatePressed }, ContextCompat.GetDrawable(Forms.Context, pressedImageId));
            //ENABLED & FOCUSED
            res.AddState(new[] { Android.Resource.Attribute.StateEnabled, Android.Resource.Attribute.StateFocused }, ContextCompat.GetDrawable(Forms.Context, selectedImageId));
            //ENABLED
            res.AddState(new[] { Android.Resource.Attribute.StateEnabled }, ContextCompat.GetDrawable(Forms.Context, normalImageId));
            //FOCUSED
            res.AddState(new[] { Android.Resource.Attribute.StateFocused }, ContextCompat.GetDrawable(Forms.Context, disabledImageId));
            //DEFAULT
            res.AddState(new int[] { }, ContextCompat.GetDrawable(Forms.Context, disabledImageId));
            return res;
        }

        /// <summary>
        /// Setting a background replaces the view's padding with the drawable's padding, so the old
        /// values are read first and restored afterwards. The drawable's left and right insets are
        /// added; top and bottom keep only the view's own values. For example, a left padding of 10
        /// with a drawable inset of 8 gives 18.
        /// </summary>
        public static void SetBackgroundAndKeepPadding(Android.Views.View view, Resources res, int resID)
        {
            var drawable = GetDrawable(res, resID);
            var rect = new Android.Graphics.Rect();
            // GetPadding fills rect with the drawable's insets; this drawable is only measured,
            // and SetBackground loads the resource again.
            drawable.GetPadding(rect);
            var padding = view.PaddingTop;
            var paddingL = view.PaddingLeft + rect.Left;
            var paddingR = view.PaddingRight + rect.Right;
            var paddingB = view.PaddingBottom;
            SetBackground(view, res, resID);
            view.SetPadding(paddingL, padding, paddingR, paddingB);
        }

        public static void SetBackground(Android.Views.View view, Resources res, int resID)
        {
            Drawable drawable;
            // This switches to the theme-aware overload at API 22, while GetDrawable above
            // switches at 21.
            if ((int)Build.VERSION.SdkInt >= 22)
            {
                drawable = res.GetDrawable(resID, (Xamarin.Forms.Forms.Context.Theme));
            }
            else
            {
                drawable = res.GetDrawable(resID);
            }
            SetBackground(view, drawable);
        }

        public static void SetBackground(Android.Views.View view, Drawable drawable)
        {
            // The Background property setter needs API 16, so older levels use the
            // SetBackgroundDrawable method instead.
            if ((int)Build.VERSION.SdkInt < 16)
            {
                view.SetBackgroundDrawable(drawable);
            }
            else
            {
                view.Background = drawable;
            }
        }
    }
}
