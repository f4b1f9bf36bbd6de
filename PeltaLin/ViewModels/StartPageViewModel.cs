/*
 * Prism view model for the screen that SettingsViewModel resets to once the last stored thermostat
 * is removed. Both commands push a page by name relative to this one, so that page can go back
 * here. SettingsViewModel reaches this screen through an absolute path, which clears the stack.
 */
using Prism;
using Prism.Ioc;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using PeltaLin.Tools;
using PeltaLin.Services;
using Acr.UserDialogs;

namespace PeltaLin.ViewModels
{
    /// <summary>
    /// Start screen, leading to adding a thermostat or opening settings.
    /// </summary>
    public class StartPageViewModel: BaseViewModel, INavigationAware
    {

        #region---Services---

        private readonly IConnectionService _connectionService;
        private readonly IUserDialogs _userDialogs;
        #endregion
        public StartPageViewModel(INavigationService navigationService, IConnectionService connectionService, IUserDialogs userDialogs) : base(navigationService)
        {
            _connectionService = connectionService;
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// The expression-bodied getter builds a new command object on every read.
        /// </summary>
        public ICommand AddNewTermostatCommand => SingleExecutionCommand.FromFunc(OnAddNewTermostatCommandExecute);

        /// <summary>
        /// The three INavigationAware hooks are empty because this screen reads no navigation
        /// parameters.
        /// </summary>
        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
        }

        private async Task OnAddNewTermostatCommandExecute()
        {
            // nameof turns the view class into its name at compile time, so renaming the view also
            // updates this navigation key.
            await _navigationService.NavigateAsync(nameof(Views.AddDeviceView));
        }

        protected override async Task OnRightIconTapped()
        {
            // Opens settings without parameters. SettingsViewModel treats that as common fields
            // only, with no buttons or device fields.
            await _navigationService.NavigateAsync(nameof(Views.SettingsView));
        }
    }
}
