/*
 * Content view that shows terms-of-use text and opens the terms web page when its button is
 * clicked.
 */
using System;
using Xamarin.Forms;

namespace PeltaLin.CustomControlls
{
    public partial class TermsView : ContentView
    {
        public TermsView()
        {
            InitializeComponent();
        }
        public void btn_clicked(object sender, EventArgs e)
        {
            // Marshals the request to the UI thread before opening the link in the external
            // handler.
            Device.BeginInvokeOnMainThread(() =>
            {
                Xamarin.Forms.Device.OpenUri(new System.Uri("http://www.climatevendor.example/terms-of-use"));
            });
        }

        /// <summary>
        /// Reassigns both labels from the Strings resources. Nothing in this class calls it after
        /// construction.
        /// </summary>
        public void UpdateText()
        {
            this.lblDescription.Text = PeltaLin.Resources.Strings.TermsOfUseLinkDescription;
            this.lblLink.Text = PeltaLin.Resources.Strings.TermsOfUseLink;
        }
    }
}
