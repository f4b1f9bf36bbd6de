using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PeltaLin.Views
{
    public partial class SelectDeviceView : BaseContentPage
    {
        public SelectDeviceView()
        {
            // Builds the controls declared in the XAML; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
