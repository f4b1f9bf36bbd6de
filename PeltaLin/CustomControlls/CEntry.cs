/*
 * An Entry whose only difference from its base is a default HeightRequest of 40.
 */
using Xamarin.Forms;

namespace PeltaLin.CustomControlls
{
	public class CEntry : Entry
	{
       
		public CEntry ()
		{
			
			HeightRequest = 40;
		}
	}
}
