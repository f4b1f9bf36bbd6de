/*
 * A WebView subclass that adds no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace PeltaLin.CustomControlls
{
	public class AutoWebView : WebView
	{
		public AutoWebView ()
		{
		}
	}
}
