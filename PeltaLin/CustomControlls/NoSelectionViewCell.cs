/*
 * A ViewCell subclass that adds nothing to its base.
 */
using Xamarin.Forms;

namespace PeltaLin.CustomControlls
{
    public class NoSelectionViewCell : ViewCell
    {
    }
}
