/*
 * Replaces the picker's tap behaviour with a single-choice AlertDialog. OnElementChanged copies
 * the placeholder into the hint, applies the textbox background, and gives the CPicker a
 * FocusAndroidVersion action that opens the dialog. Picking a row writes SelectedIndex back
 * through the element controller, raises the picker's change notification and dismisses the
 * dialog. The _dialog field is shared by OnClick and the dialog handlers; while it is set, no
 * second dialog is built.
 */
using System;
using System.Linq;
using Android.App;
using Android.Widget;
using PeltaLin.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using PeltaLin.CustomControlls;
using Android.Graphics;

[assembly: ExportRenderer(typeof(PeltaLin.CustomControlls.CPicker), typeof(CPickerRenderer))]
namespace PeltaLin.Droid.Renderers
{
    public class CPickerRenderer : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer
    {
        /// <summary>
        /// The dialog currently showing, or null when none is open.
        /// </summary>
        AlertDialog _dialog;
        
        public CPickerRenderer(Android.Content.Context context) : base(context)
        {
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);
            // NewElement is null when the renderer is being detached; there is nothing to set up.
            if (e.NewElement == null) return;
            var _iface = Element as CPicker;
            var thisTextView = Control;
            thisTextView.Hint = _iface.Placeholder;
            SetBackgroundDrawable(Resource.Drawable.textbox_normal);
            // Cross-platform code opens the dialog by invoking this action, which holds a
            // reference to this renderer.
            _iface.FocusAndroidVersion = new Action(Control_FocusChange);
        }

        private void Control_FocusChange()
        {
            OnClick();
        }

        public void SetBackgroundDrawable(int resource)
        {
            var editText = Control;
            RendererUtils.SetBackgroundAndKeepPadding(editText, this.Resources, resource);
            
        }

        void OnClick()
        {
            var model = Element;
            // While a dialog is open this does nothing, so repeated focus calls never stack
            // dialogs.
            if (_dialog == null)
            {
                using (var builder = new AlertDialog.Builder(Context))
                {
                builder.SetTitle(model.Title ?? "");
                
                 // Finds the row whose text matches SelectedItem.ToString() ignoring case. For
                 // example, with items Red and Blue, a selection of "blue" gives row 1. A value
                 // that matches nothing gives -1, which falls back to row 0.
                 int selected = 0;
            var selectedItem = this.Element.SelectedItem;
            if (selectedItem != null)
                selected = model.Items.ToList().FindIndex(s => string.Equals(s, selectedItem.ToString(), StringComparison.OrdinalIgnoreCase));

            if (selected == -1)
                selected = 0;

            if (model.Items != null)
            {
                var items = model.Items.ToArray();
                // e.Which is the index of the tapped row, stored directly as SelectedIndex.
                builder.SetSingleChoiceItems(items, selected, (s, e) =>
                {
                    var _iface = Element as CPicker;
                    ((IElementController)model).SetValueFromRenderer(Xamarin.Forms.Picker.SelectedIndexProperty, e.Which);
                    _iface.OnSelectedIndexChanged(null, EventArgs.Empty);
                        // Dismissing runs the dismiss handler, which clears IsFocused and the
                        // field, so the field is null once the dialog closes.
                        _dialog.Dismiss();
                });
            }
            // Cancel has no handler of its own; cleanup happens in the dismiss handler. The picker
            // is then marked focused before the dialog is created.
            builder.SetNegativeButton(global::Android.Resource.String.Cancel, (o, args) => { });
                 ((IElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    _dialog = builder.Create();
                }
            // A touch outside the dialog cancels it, which also raises DismissEvent.
            _dialog.SetCanceledOnTouchOutside(true);
            // Runs once per dialog. Nulling the field lets the next OnClick build a fresh dialog
            // that reflects the current items and selection.
            _dialog.DismissEvent += (sender, args) =>
            {
                ((IElementController)Element)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                _dialog.Dispose();
                _dialog = null;
            };
            _dialog.Show();
            }
        }
    }
}
