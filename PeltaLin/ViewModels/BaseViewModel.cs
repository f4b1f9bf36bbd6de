/*
 * Base for view models. It holds the Prism navigation service for subclasses, gives empty
 * OnAppearing and OnDisappearing hooks, and exposes Back and right-icon commands wrapped by
 * SingleExecutionCommand. Subclasses change these commands by overriding OnBackButton or
 * OnRightIconTapped.
 */
using PeltaLin.Tools;
using PeltaLin.Views;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PeltaLin.ViewModels
{
    public class BaseViewModel : BindableBase, IViewActionsHandler
    {
        protected readonly INavigationService _navigationService;

        public BaseViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// Returns quietly when the key exists, else throws ArgumentException naming the parameter.
        /// </summary>
        protected void AssertParametrExisting(NavigationParameters parameters, string parameter)
        {
            if (parameters.ContainsKey(parameter))
            {
                return;
            }

            throw new ArgumentException($"{parameter} parsmeter doesn't setted");
        }

        /// <summary>
        /// Each read wraps OnBackButton, so a subclass override is what runs.
        /// </summary>
        public ICommand BackCommand => SingleExecutionCommand.FromFunc(OnBackButton);

        protected virtual async Task OnBackButton()
        {
            await _navigationService.GoBackAsync();
        }

        public ICommand RightIconCommand => SingleExecutionCommand.FromFunc(OnRightIconTapped);

        /// <summary>
        /// The default does nothing, so pages without an override have an inert right icon.
        /// </summary>
        protected virtual Task OnRightIconTapped()
        {
            return Task.CompletedTask;
        }
    }
}
