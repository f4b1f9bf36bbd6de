// Stand-in for NControl.Controls' RoundCornerView: a ContentView with the CornerRadius and
// BorderWidth that the app's XAML sets. The rounded drawing itself is left to the platform.
using Xamarin.Forms;

namespace NControl.Controls
{
    public class RoundCornerView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(RoundCornerView), 0.0);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(RoundCornerView), 0.0);

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }
    }
}
