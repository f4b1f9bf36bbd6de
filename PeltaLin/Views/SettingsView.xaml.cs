/*
 * Code-behind for a settings page that refreshes its on-screen text when a picker selection
 * changes. The handler rewrites each label from the Strings resources, then asks the nested terms
 * view and the page itself to update their text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PeltaLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : BaseContentPage
    {
        /// <summary>
        /// Each label is read again from the Strings resources on every selection change, so the
        /// labels show whatever text those resources now return.
        /// </summary>
        private void CPicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            lblDelete.Text = PeltaLin.Resources.Strings.DeleteTermostatButtonTitle;
            lblDelete2.Text = PeltaLin.Resources.Strings.DeleteTermostatButtonTitle;
            lblDeviceId.Text = PeltaLin.Resources.Strings.TermostatIdLabel;
            lblFirmware.Text = PeltaLin.Resources.Strings.firmware;
            lblLanguages.Text = PeltaLin.Resources.Strings.languages;
            lblSelect.Text = PeltaLin.Resources.Strings.selectThermostat;
            lblSelect2.Text = PeltaLin.Resources.Strings.selectThermostat;
            lblTempUnit.Text = PeltaLin.Resources.Strings.temperatureUnit;
            lblZoneName.Text = PeltaLin.Resources.Strings.ZoneNameLabel;
            lblPhoneNumber.Text = PeltaLin.Resources.Strings.PhoneNumber;
            // The nested terms view is refreshed before the page's own UpdateText call.
            termsView.UpdateText();
            UpdateText();
        }
        public SettingsView()
        {
			// Builds the XAML tree; the named labels used by the handler exist only after this
			// runs.
			InitializeComponent ();
        }
    }
}
