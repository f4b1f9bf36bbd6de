/*
 * Lifecycle callbacks that views forward when they appear and disappear.
 */
namespace PeltaLin.Views
{
    public interface IViewActionsHandler
    {
        void OnAppearing();
        void OnDisappearing();
    }
}
