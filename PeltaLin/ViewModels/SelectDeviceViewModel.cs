/*
 * Backs the list of stored thermostats. A tap makes an entry the selection, a delete removes an
 * entry and selects a neighbour, and adding is capped by the stored count. The selection is the
 * CurrentIndex setting that CarouselMainViewModel also reads. Emptying the connected list lets
 * that screen reconnect to the stored device at the new index when it appears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using PeltaLin.Models;
using PeltaLin.Services;
using PeltaLin.Services.Connection;
using PeltaLin.Tools;
using Plugin.Settings;
using Prism.Navigation;
using Xamarin.Forms;

namespace PeltaLin.ViewModels
{
    public class SelectDeviceViewModel : BaseViewModel
    {
        private readonly INavigationService navigationService;
        private readonly IConnectionService connectionService;
        private readonly IDataAccessService dataAccessService;
        private readonly IUserDialogs userDialogs;

        public SelectDeviceViewModel(INavigationService navigationService, IConnectionService connectionService, IDataAccessService dataAccessService, IUserDialogs userDialogs) : base(navigationService)
        {
            this.navigationService = navigationService;
            this.connectionService = connectionService;
            this.dataAccessService = dataAccessService;
            this.userDialogs = userDialogs;
        }

        /// <summary>
        /// Returns the service's live collection, so removals made through the service show up in
        /// the list.
        /// </summary>
        public ObservableCollection<StorageDeviceModel> DeviceList
        {

            get { return dataAccessService.StorageConnectedDeviceList; }
        }
        public int CurrentIndex
        {
            get { return CrossSettings.Current.GetValueOrDefault(Constants.CURRENT_INDEX, 0); }
            set { CrossSettings.Current.AddOrUpdateValue(Constants.CURRENT_INDEX, value); }
        }
        public ICommand DeviceListItemTappedCommand
        {
            get
            {
                return SingleExecutionCommand.FromFunc<StorageDeviceModel>
                                                    (DeviceListItemTappedCommandExecuted);
            }
        }

        /// <summary>
        /// Matching by Id rather than by reference finds the entry even for an item from a rebuilt
        /// list; an unknown Id does nothing. The lists are iterated as ToList copies because
        /// removing from a collection during enumeration throws.
        /// </summary>
        private async Task DeviceListItemTappedCommandExecuted(StorageDeviceModel selectedDevice)
        {
            int index = DeviceList.ToList().FindIndex(s => s.Id == selectedDevice.Id);
            if (index != -1)
            {
                CurrentIndex = index;

                foreach (DeviceModel lostDevice in dataAccessService.LostConnectionDeviceList.ToList())
                {
                    dataAccessService.LostConnectionDeviceList.Remove(lostDevice);
                };
                foreach (var connectedDevice in dataAccessService.ConnectedDeviceList.ToList())
                {
                    dataAccessService.ConnectedDeviceList.Remove(connectedDevice);
                };

                if (dataAccessService.CurrentDeviceValue.DeviceInRange)
                    dataAccessService.CurrentDeviceValue.Retries = 5;
                await navigationService.GoBackToRootAsync();
            }

        }

        public ICommand RemoveTermostatCommand
        {
            get
            {
                return SingleExecutionCommand.FromFunc<StorageDeviceModel>
                                                    (RemoveTermostatCommandExecute);
            }
        }

        private async Task RemoveTermostatCommandExecute(StorageDeviceModel selectedDevice)
        {
            try
            {
                var answer = await userDialogs.ConfirmAsync(Resources.Strings.areYouSureDelete, Resources.Strings.confirmAction, Resources.Strings.yes, Resources.Strings.no);
                if (answer == true)
                {

                    // A stale item whose device is no longer in the list deletes nothing.
                    var index = DeviceList.ToList().FindIndex(s => s.Id == selectedDevice.Id);
                    if (index == -1)
                        return;

                    dataAccessService.DeleteCompletly(index, true);
                    // Example: deleting index 2 selects 1; deleting index 0 keeps 0, which is now
                    // the entry that moved up, or nothing if the list is empty.
                    if (index != 0)
                        CurrentIndex = index - 1;
                    else
                        CurrentIndex = index;
                    // The selection may now be another thermostat. Any other one leaves the
                    // connected list, as on a tap, so writes go to the one the main screen shows.
                    var selectedId = DeviceList.ElementAtOrDefault(CurrentIndex)?.Id;
                    // With an empty list selectedId is null, so every connected device with a
                    // non-null Id is removed.
                    foreach (var connectedDevice in dataAccessService.ConnectedDeviceList.Where(s => s.Id != selectedId).ToList())
                    {
                        dataAccessService.ConnectedDeviceList.Remove(connectedDevice);
                    };
                    RaisePropertyChanged(nameof(DeviceList));
                    if (DeviceList.Count == 0)
                        NavigateToStartPage();
                    else
                        await navigationService.GoBackToRootAsync();


                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Errors, including dialog failures, only reach debug output.
                Debug.WriteLine(ex.Message);
            }
        }

        private void NavigateToStartPage()
        {
            _navigationService.NavigateAsync("/NavigationPage/StartPageView");
        }

        public ICommand AddThermostatCommand
        {
            get { return SingleExecutionCommand.FromFunc(AddThermostatCommandExecute); }
        }


        private async Task AddThermostatCommandExecute()
        {
            try
            {
                // A count above two means three are stored already, so the alert stops a fourth
                // from being added before any navigation.
                if (DeviceList.Count > 2)
                {
                    await userDialogs.AlertAsync(Resources.Strings.youCanotPair, Resources.Strings.addNewDevice);
                    return;
                }

                await navigationService.NavigateAsync("StartPageView");

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }
    }
}
