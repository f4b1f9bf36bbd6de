/*
 * Android entry activity, fixed to portrait. On creation it starts Xamarin.Forms with this
 * activity and then loads the shared App into it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace PeltaLin.Droid
{
    [Activity(Theme = "@style/MainTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
