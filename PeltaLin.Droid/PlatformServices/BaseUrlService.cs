/*
 * Supplies the root URL of the app's bundled asset folder as the Android IBaseUrl, registered for
 * the dependency service.
 */
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;

using PeltaLin.PlatformServices;
using PeltaLin.Droid.PlatformServices;

[assembly: Dependency(typeof(BaseUrlService))]
namespace PeltaLin.Droid.PlatformServices
{
    public class BaseUrlService : IBaseUrl
    {
        public string Get()
        {
            return "file:///android_asset/";
        }
    }
}
