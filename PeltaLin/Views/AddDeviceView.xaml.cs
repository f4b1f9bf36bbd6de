/*
 * Code-behind for the add-device page: loads its XAML, fixes the web view to 300 by 185 on iOS
 * only, and shows the right icon button.
 */
using Acr.UserDialogs;
using PeltaLin.ViewModels;
using PeltaLin.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PeltaLin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDeviceView : BaseContentPage
    {
        public AddDeviceView()
        {
            InitializeComponent();
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                webView.WidthRequest = 300;
                webView.HeightRequest = 185;
            }
        }
        public override bool HasRightIconButton => true;
    }
}
