/*
 * Sets up the screen for pairing a new thermostat over Bluetooth and saving it as the current
 * device. PairInstructions builds centred HTML from a resource string, with button images put in
 * place of its placeholders. PairTermostatCommand runs the pairing flow. It checks Bluetooth,
 * location permission and geolocation, and stops background work. It then empties the connected
 * list and scans. On success it stores the new device's index, clears the lost-connection list,
 * restarts background work and resets navigation to the main carousel. Every handled exit restarts
 * background work and hides the loader.
 */
using PeltaLin.Models;
using PeltaLin.Resources;
using PeltaLin.Services;
using PeltaLin.Services.Connection;
using PeltaLin.Tools;
using PeltaLin.Views;
using Newtonsoft.Json;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Prism.Navigation;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace PeltaLin.ViewModels
{
    /// <summary>
    /// Pairing view model; navigation comes from BaseViewModel's protected service.
    /// </summary>
    public class AddDeviceViewModel : BaseViewModel
    {
        private readonly IConnectionService connectionService;
        private readonly IDataAccessService dataAccessService;
        private readonly IUserDialogs userDialogs;
        private readonly IBackgroundWorkService _backgroundWorkService;

        public AddDeviceViewModel(
            INavigationService navigationService,
            IConnectionService connectionService,
            IDataAccessService dataAccessService,
            IUserDialogs userDialogs,
            IBackgroundWorkService backgroundWorkService)
            : base(navigationService)
        {
            this.connectionService = connectionService;
            this.dataAccessService = dataAccessService;
            this.userDialogs = userDialogs;
            _backgroundWorkService = backgroundWorkService;
        }

        public HtmlWebViewSource PairInstructions
        {
            get
            {
                var fontSize = Device.RuntimePlatform == Device.iOS ? "font-size:16px; font-family:Helvetica" : string.Empty;
                var imageHeight = Device.RuntimePlatform == Device.iOS ? 25 : 25;
                var imageMargin = Device.RuntimePlatform == Device.iOS ? -5 : -5;
                // Placeholders {0}, {1} and {2} each become an img tag sized 25 by 25 px with a -5
                // px bottom margin, pointing to button1.png, button2.png and button3.png.
                var str = Strings.TermsOfUseDescrioption.Replace("{0}", @"<img src=""button1.png"" style=""Height:" + imageHeight + @"px; Width:" + imageHeight + @"px; Margin-Bottom:" + imageMargin + @"px;""/>")
                    .Replace("{1}", @"<img src=""button2.png"" style=""Height:" + imageHeight + @"px; Width:" + imageHeight + @"px; Margin-Bottom:" + imageMargin + @"px;""/>")
                    .Replace("{2}", @"<img src=""button3.png"" style=""Height:" + imageHeight + @"px; Width:" + imageHeight + @"px; Margin-Bottom:" + imageMargin + @"px;""/>");
                // The font style is added only on iOS; on other platforms the paragraph is only
                // centred.
                var html = @"<html><body><p style=""text-align:center;" + fontSize + @""">" + str + @"</p></body></html>";
                return new HtmlWebViewSource { Html = html };
            }
        }

        public ICommand PairTermostatCommand
        {
            get
            {
                // A new command wrapper is built on every read of the property.
                return SingleExecutionCommand.FromFunc(OnPairTermostatCommandExecute);
            }
        }

        private async Task OnPairTermostatCommandExecute()
        {
            try
            {
                // Only an adapter that exists but is switched off stops the flow here; if
                // Bluetooth is not available at all, the check is skipped.
                if (CrossBluetoothLE.Current.IsAvailable && !CrossBluetoothLE.Current.IsOn)
                {
                    this.userDialogs.Alert(Strings.BluetoothSetting, Strings.BluetoothTitle);
                    return;
                }

                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                // The result of the request is not read; the flow goes on after it either way.
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                }

                // This alert does not return, so scanning still starts with geolocation off.
                if (!CrossGeolocator.Current.IsGeolocationEnabled)
                {
                    UserDialogs.Instance.Alert(Strings.LocationSetting, Strings.LocationTitle);
                }

                // Background work stays stopped while the lists change and the scan runs; every
                // handled path below restarts it.
                _backgroundWorkService.OnStopBackGroundWork();

                // Iterating a ToList snapshot lets items be removed from the live collection
                // without changing the enumerator under it.
                foreach (DeviceModel device in dataAccessService.ConnectedDeviceList.ToList())
                {
                    dataAccessService.ConnectedDeviceList.Remove(device);
                }

                this.userDialogs.ShowLoading(Strings.connecting);
                var result = await this.connectionService.ScanAndConnectDevicesAsync(true, string.Empty);

                // A failed scan hides the loader after alerting, restarts background work and
                // leaves the lost-connection list untouched.
                if (!result)
                {
                    this.userDialogs.Alert(Strings.nodevice);
                    userDialogs.HideLoading();

                    _backgroundWorkService.OnStartBackGroundWork();

                    return;
                }

                this.SetNewDeviceAsCurrentDevice();

                // The lost-connection list is emptied only after a successful connect.
                foreach (DeviceModel device in dataAccessService.LostConnectionDeviceList.ToList())
                {
                    dataAccessService.LostConnectionDeviceList.Remove(device);
                }

                _backgroundWorkService.OnStartBackGroundWork();
                userDialogs.HideLoading();

                // The leading slash makes Prism build a new navigation stack, so Back does not
                // return to this page.
                await _navigationService
                    .NavigateAsync("/NavigationPage/CarouselMainView");
            }
            catch (CharacteristicReadException exception)
            {
                // Every read failure hides the loader and restarts background work; one other than
                // the insufficient encryption is also reported as no device connected.
                if (exception.Message.Contains("Encryption is insufficient"))
                {
                    this.userDialogs.HideLoading();
                }
                else
                {
                    this.userDialogs.Alert(Strings.nodevice);
                    userDialogs.HideLoading();
                }

                _backgroundWorkService.OnStartBackGroundWork();
            }
        }

        private void SetNewDeviceAsCurrentDevice()
        {
            // The last stored entry is taken as the new device, e.g. three stored devices give
            // index 2; an empty list gives -1.
            var index = this.dataAccessService.StorageConnectedDeviceList.Count - 1;
            CrossSettings.Current.AddOrUpdateValue(Constants.CURRENT_INDEX, index);
        }

        /// <summary>
        /// Replaces the base no-op so the right icon opens SettingsView.
        /// </summary>
        protected override async Task OnRightIconTapped()
        {
            await _navigationService.NavigateAsync("SettingsView");
        }

        /// <summary>
        /// Shows a loader until the current device is in range, the status event fires, or about 40
        /// seconds (80 polls of 500 ms) pass.
        /// </summary>
        private async void ShowConnectionLoading()
        {
            int trials = 0;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // It's a hack to "segfault" from ios while loading the custom icon in the loader
                await Task.Delay(500);
            }

            var loadingDialog = userDialogs.Loading(Strings.connecting);

            // The flag is reset before subscribing, ahead of the next status report.
            _backgroundWorkService.InitialDeviceStatusUpdated = false;
            _backgroundWorkService.InitialDeviceStatus += (s, e) =>
            {
                var conneted = e;
                if (loadingDialog.IsShowing)
                {
                    loadingDialog.Hide();
                }

                if (!conneted)
                {
                    userDialogs.Alert(Strings.couldnotConnect);
                }

                // Setting trials past 80 ends the polling loop at its next check.
                trials = 1000;
            };

            do
            {
                // The range check runs only after each 500 ms wait, so at least one delay always
                // passes.
                await Task.Delay(500);
                trials++;
            }
            while (!dataAccessService.CurrentDeviceValue.DeviceInRange && trials < 80);

            // The event handler may already have hidden the dialog, hence the IsShowing check.
            if (loadingDialog.IsShowing)
            {
                loadingDialog.Hide();
            }
        }
    }
}
