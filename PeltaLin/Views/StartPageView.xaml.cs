/*
 * Start page that shows a right icon button and fills its add-thermostat and phone labels from
 * localized resource strings each time it appears.
 */
namespace PeltaLin.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPageView : BaseContentPage
    {
        public StartPageView()
        {
            this.InitializeComponent();
        }

        public override bool HasRightIconButton => true;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set on every appearance, so the labels use the current resource strings.
            lblAdd.Text = PeltaLin.Resources.Strings.AddNewTermostatButton;
            lblPhone.Text = PeltaLin.Resources.Strings.PhoneNumber;
        }
    }
}
