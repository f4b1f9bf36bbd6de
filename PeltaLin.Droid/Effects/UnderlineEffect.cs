/*
 * Underlines the native Android text view behind a label by switching the underline bit of its
 * paint flags. The bit is set on attach and cleared on detach. It is set again after the label's
 * text or formatted text changes. The assembly attributes register this class under the shared
 * effect group and name, so the cross-platform effect resolves to it.
 */
using System;
using System.ComponentModel;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ResolutionGroupName(PeltaLin.Effects.UnderlineEffect.EffectNamespace)]
[assembly: Xamarin.Forms.ExportEffect(typeof(PeltaLin.Droid.Effects.UnderlineEffect), nameof(PeltaLin.Effects.UnderlineEffect))]
namespace PeltaLin.Droid.Effects
{
    public class UnderlineEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            SetUnderline(true);
        }

        protected override void OnDetached()
        {
            SetUnderline(false);
        }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            // Only Text and FormattedText changes reapply the underline; every other property
            // change leaves the paint flags as they are.
            if (args.PropertyName == Xamarin.Forms.Label.TextProperty.PropertyName || args.PropertyName == Xamarin.Forms.Label.FormattedTextProperty.PropertyName)
            {
                SetUnderline(true);
            }
        }

        private void SetUnderline(bool underlined)
        {
            try
            {
                // A Control that is not a TextView throws InvalidCastException here, and a null
                // Control throws on first use; both are caught below and only logged, so the label
                // is then left unchanged.
                var textView = (TextView)Control;
                if (underlined)
                {
                    // OR turns on just the underline bit and keeps any other paint flags already
                    // set.
                    textView.PaintFlags |= Android.Graphics.PaintFlags.UnderlineText;
                }
                else
                {
                    // AND with the complement clears just the underline bit and leaves the other
                    // flags intact.
                    textView.PaintFlags &= ~Android.Graphics.PaintFlags.UnderlineText;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot underline Label. Error: {0}", ex.Message);
            }
        }
    }
}
