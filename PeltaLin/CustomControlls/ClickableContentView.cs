/*
 * View that turns a tap anywhere on it into both a Clicked event and a bindable command call. The
 * constructor attaches one tap recognizer. Its handler first raises Clicked, then runs Command
 * with CommandParameter, but only when CanExecute allows it.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace PeltaLin.CustomControlls
{
    /// <summary>
    /// A tap raises Clicked and runs Command with CommandParameter.
    /// </summary>
    public class ClickableContentView : ContentView
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(ClickableContentView));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(ClickableContentView));

        public event EventHandler Clicked;

        public ClickableContentView()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                Clicked?.Invoke(this, EventArgs.Empty);
                // When Command is null this comparison is not true, so no command runs; Clicked
                // has already fired either way.
                if (Command?.CanExecute(CommandParameter) == true)
                    Command.Execute(CommandParameter);
            };
            GestureRecognizers.Add(tap);
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
    }
}
