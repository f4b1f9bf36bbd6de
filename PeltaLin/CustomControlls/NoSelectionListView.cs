/*
 * A ListView that passes each tapped item to a bindable command and then clears SelectedItem, so
 * rows do not stay selected.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PeltaLin.CustomControlls
{
    public class NoSelectionListView : ListView
    {
        public NoSelectionListView()
        {
            // The selection is cleared even when no command is bound; the command receives the
            // item, not the cell, and CanExecute is never consulted.
            ItemTapped += (sender, e) =>
            {
                if (TappedCommand != null)
                {
                    TappedCommand?.Execute(e.Item);
                };
                SelectedItem = null;
            };
        }
        /// <summary>
        /// One-way with a null default, so the view model supplies the command and the list never
        /// writes it back.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create("TappedCommand", typeof(ICommand), typeof(NoSelectionListView), null, BindingMode.OneWay);
        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }
    }
}
