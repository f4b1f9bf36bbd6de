/*
 * Makes an AutoWebView size itself to its page. The renderer installs a custom WebViewClient. When
 * a page finishes loading, the client waits for the Android WebView to report a content height and
 * copies it into the element's HeightRequest.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using PeltaLin.Droid.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRendererAttribute (typeof(PeltaLin.CustomControlls.AutoWebView), typeof(AutoWebViewRenderer))]

namespace PeltaLin.Droid.Renderers
{
    public class AutoWebViewRenderer : Xamarin.Forms.Platform.Android.WebViewRenderer
    {
        public AutoWebViewRenderer (Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged (sender, e);

            // This runs on every element property change, so each change replaces the client; if
            // Element is not an AutoWebView, the client gets null and never resizes.
            Control.SetWebViewClient (new ExtendedWebViewClient (Element as PeltaLin.CustomControlls.AutoWebView));
        }

        class ExtendedWebViewClient : WebViewClient
        {
            PeltaLin.CustomControlls.AutoWebView xwebView;

            public ExtendedWebViewClient (PeltaLin.CustomControlls.AutoWebView webView)
            {
                this.xwebView = webView;
            }

            public override async void OnPageFinished (Android.Webkit.WebView view, string url)
            {
                if (xwebView != null) {

                    // With i starting at 10, the post-decrement test passes ten times, so polling
                    // lasts at most about one second in 100 ms steps. If the height is still 0
                    // after that, HeightRequest is set to 0.
                    int i= 10;
                    while (view.ContentHeight == 0 && i-- > 0)
                    {
                        await Task.Delay(100);
                    }

                    xwebView.HeightRequest = view.ContentHeight;
                }

                base.OnPageFinished (view, url);
            }
        }
    }
}
