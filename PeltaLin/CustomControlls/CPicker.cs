/*
 * A Picker that, on iOS, reports the chosen item through its own SelectedItemIndexChanged event.
 * It does so when the picker loses focus, or when a default is set with SetDefaultIndex or
 * SetDefaultSelected. Off iOS, none of these paths raise that event and the height keeps its
 * default. Callers on any platform can still raise it by calling OnSelectedIndexChanged.
 */
using System;
using Xamarin.Forms;

namespace PeltaLin.CustomControlls
{
    public class CPicker : Picker
    {
        public CPicker()
        {
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Fires each time the picker closes, even when the selection did not change, so
                // handlers must tolerate repeats.
                Unfocused += OnUnfocused;
                
                HeightRequest = 40;
               
                
            }
        }

        public event EventHandler SelectedItemIndexChanged;

        public Action FocusAndroidVersion { get; set; }
        public string Placeholder { get; set; }
        

        private void CPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnSelectedIndexChanged(sender, e);
        }

        private void OnUnfocused(object sender, FocusEventArgs e)
        {
            OnSelectedIndexChanged(sender, EventArgs.Empty);
        }

        public void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedItemIndexChanged?.Invoke(sender,e);
        }

        /// <summary>
        /// Assigning SelectedIndex does not by itself raise SelectedItemIndexChanged, so on iOS the
        /// event is raised here with this picker as sender.
        /// </summary>
        public void SetDefaultIndex(int index) {
            SelectedIndex = (index);
            if (Device.RuntimePlatform == Device.iOS) {
                OnSelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        public void SetDefaultSelected(string selectedItem) {
            // A null item is ignored and raises nothing on any platform.
            if(selectedItem != null) {
                SelectedItem = selectedItem;
                if(Device.RuntimePlatform == Device.iOS) {
                    OnSelectedIndexChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
