/*
 * Drives the main thermostat screen. It exposes the selected device's values, option lists and
 * commands, sends user changes to the device, and merges back the values the device reports. Every
 * read goes to one shared Device_Value held by the data access service, while CurrentIndex in app
 * settings picks which stored thermostat to reconnect. Changes from bound properties or
 * Device_Value events reach SendData, which builds a NewDataModel holding only the changed field
 * and writes it to the first connected device. Reported values arrive through the read/write
 * service event and are copied into CurrentDevice unless a write is running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using PeltaLin.Models;
using PeltaLin.Services;
using PeltaLin.Services.Connection;
using PeltaLin.Tools;
using PeltaLin.Utils;
using Prism.Navigation;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;
using PeltaLin.Resources;
using Plugin.Settings;

namespace PeltaLin.ViewModels
{
    public class CarouselMainViewModel : BaseViewModel, INavigationAware
    {
        private readonly IConnectionService _connectionService;
        private readonly IDataAccessService _dataAccessService;
        private readonly IUserDialogs _userDialogs;
        private readonly IAdapter _adapter;
        private readonly IBackgroundWorkService _backgroundWorkService;
        private readonly IReadWriteDataService _readWriteDataService;
        /// <summary>
        /// Set to true only around the awaited write in SendData; the read/write service handler
        /// returns early while it is true.
        /// </summary>
        private bool IsWriting;

        public CarouselMainViewModel(
            INavigationService navigationService,
            IAdapter adapter,
            IUserDialogs userDialogs,
            IConnectionService connectionService,
            IDataAccessService dataAccessService,
            IReadWriteDataService readWriteDataService,
            IBackgroundWorkService backgroundWorkService) : base(navigationService)
        {
            _connectionService = connectionService;
            _dataAccessService = dataAccessService;
            _readWriteDataService = readWriteDataService;
            _adapter = adapter;
            _userDialogs = userDialogs;
            _backgroundWorkService = backgroundWorkService;

            // Background work starts as soon as the view model is built, and the shared
            // Device_Value is then hooked so that mode and LED changes reach this view model.
            _backgroundWorkService.OnStartBackGroundWork();

            SubscribeToDeviceChanges();
        }


        /// <summary>
        /// Shows a loading dialog and polls every 500 ms until CurrentDevice reports DeviceInRange
        /// or 80 polls pass. The background service's first status event ends the wait early and
        /// shows an alert when it reports the device out of range. Being async void, it runs
        /// alongside TryToConnectSavedDevicesAsync, and OnAppearing does not wait for it.
        /// </summary>
        private async void ShowConnectionLoading()
        {
            int trials = 0;
            if (Device.RuntimePlatform == Device.iOS)
                await Task.Delay(500);
            var loadingDialog = _userDialogs.Loading(Strings.connecting);
            _backgroundWorkService.InitialDeviceStatusUpdated = false;
            EventHandler<bool> onInitialDeviceStatus = (s, e) =>
            {
                bool inRange = e;
                if (loadingDialog.IsShowing)
                    loadingDialog.Hide();
                if (!inRange)
                    _userDialogs.Alert(Strings.couldnotConnect);

                // Any value of 80 or more stops the loop below. This handler is added on every
                // call and removed once the loop ends.
                trials = 1000;

            };
            _backgroundWorkService.InitialDeviceStatus += onInitialDeviceStatus;

            // Example: if the device never comes into range and no event fires, trials reaches 80
            // after 80 × 500 ms = 40 s, and the dialog is then hidden below.
            do
            {
                await Task.Delay(500);
                trials++;
            } while (!CurrentDevice.DeviceInRange && trials < 80);
            _backgroundWorkService.InitialDeviceStatus -= onInitialDeviceStatus;
            // Hidden here in case the loop ended on DeviceInRange without the status event closing
            // the dialog.
            if (loadingDialog.IsShowing)
                loadingDialog.Hide();
        }


        /// <summary>
        /// Stored in app settings under CURRENT_INDEX with a default of 0, so it persists and is
        /// the same value SelectDeviceViewModel writes on a tap or removal.
        /// </summary>
        public int CurrentIndex
        {
            get { return CrossSettings.Current.GetValueOrDefault(Constants.CURRENT_INDEX, 0); }
            set { CrossSettings.Current.AddOrUpdateValue(Constants.CURRENT_INDEX, value); }
        }

        /// <summary>
        /// No backing field. If the service swaps CurrentDeviceValue, the view follows, but the
        /// PropertyChanged handler stays on the object that was current when
        /// SubscribeToDeviceChanges last ran.
        /// </summary>
        public Device_Value CurrentDevice
        {
            get { return _dataAccessService.CurrentDeviceValue; }
        }

        /// <summary>
        /// Rebuilt on every read. Unless the current mode's text equals COOL's description, the
        /// three Auto speeds are removed, so in any other mode only the non-Auto speeds remain.
        /// With no current device, all speeds are kept.
        /// </summary>
        public List<string> FanList
        {
            get
            {
                var fanList = new List<EnumModel<FanType>>(EnumHelper.GetElementsForEnum<FanType>(true));
                if (CurrentDevice != null)
                {
                    var item = EnumHelper.GetEnumItem(ModeType.COOL, false);
                    if (CurrentDevice.CurrentMode != item.Description)
                    {
                        FanType[] tobeRemovedItems = { FanType.AutoLow, FanType.AutoMedium, FanType.AutoHigh };

                        fanList.RemoveAll(s => tobeRemovedItems.Any(i => s.Value == i));
                    }
                }

                return fanList.Select(s => s.Description).ToList();
            }
        }

        public List<string> ModesList
        {
            get
            {
                var modesList = new List<EnumModel<ModeType>>(EnumHelper.GetElementsForEnum<ModeType>(true));
                

                return modesList.Select(s => s.Description).ToList();
            }
        }

        public ICommand AddThermostatCommand => SingleExecutionCommand.FromFunc(OnAddThermostatCommandExecuteAsync);
        public ICommand ShowErrorCommand => SingleExecutionCommand.FromFunc(OnShowError);

        public ICommand IncreaseLightCommand => SingleExecutionCommand.FromFunc(IncreaseLight);

        public ICommand DecreaseLightCommand => SingleExecutionCommand.FromFunc(DecreaseLight);

        /// <summary>
        /// Any saved value other than TEMP_SCALE_F is reported as TEMP_SCALE_C, so callers only
        /// ever see those two scales.
        /// </summary>
        public string SelectedTempScale
        {
            get { 
                var temp = CrossSettings.Current.GetValueOrDefault(Constants.TEMP_SCALE_KEY, Constants.DEFAULT_TEMP_SCALE);
                if(temp != Constants.TEMP_SCALE_F)
                {
                    temp = Constants.TEMP_SCALE_C;
                }
                return temp;
            }
            
        }

        /// <summary>
        /// Reads false when there is no device. The setter writes "1" or "0" and starts SendData
        /// without awaiting it; a send happens only if ledOnOff_Read is non-empty and differs from
        /// the new value.
        /// </summary>
        public bool LedOnOff
        {
            get
            {
                return CurrentDevice != null && CurrentDevice.LedOnOffFormatted;
            }

            set
            {
                if (CurrentDevice != null && CurrentDevice.LedOnOffFormatted != value)
                {
                    CurrentDevice.ledOnOff = value ? "1" : "0";
                    Task.Run(() => SendData("ledOnOff", CurrentDevice));
                }
            }
        }

        /// <summary>
        /// Reconnects only when stored thermostats exist and none is connected; the dialog and the
        /// connection attempt both start without being awaited. The subscription added on every
        /// appearance is removed in OnDisappearing, so the two must stay paired.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            if (_dataAccessService.StorageConnectedDeviceList.Count != 0 && _dataAccessService.StorageConnectedDeviceList != null)
            {
                
                if (_dataAccessService.ConnectedDeviceList != null && _dataAccessService.ConnectedDeviceList.Count == 0)
                {
                    ShowConnectionLoading();
                    TryToConnectSavedDevicesAsync();
                }
            }
            _readWriteDataService.OnCurrentDevice_PropertyChanged += _readWriteDataService_OnCurrentDevice_PropertyChanged;
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _readWriteDataService.OnCurrentDevice_PropertyChanged -= _readWriteDataService_OnCurrentDevice_PropertyChanged;
        }

        /// <summary>
        /// Opens settings with a snapshot of the values when the device is in range, with only
        /// DEVICE_DISCONNECTED_KEY = 1 when it is out of range, and with empty parameters when
        /// there is no device.
        /// </summary>
        protected override async Task OnRightIconTapped()
        {
            if (CurrentDevice != null)
            {
                if (CurrentDevice.DeviceInRange)
                {
                    await _navigationService.NavigateAsync("SettingsView", NavigateToSetValueWithParametrs(CurrentDevice));
                }
                else
                {
                    var param = new NavigationParameters();
                    param.Add(Constants.DEVICE_DISCONNECTED_KEY, 1);
                    await _navigationService.NavigateAsync("SettingsView", param);
                }
            }
            else
                await _navigationService.NavigateAsync("SettingsView", new NavigationParameters());
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        /// <summary>
        /// Calling SubscribeToDeviceChanges again is harmless because it removes the handler first.
        /// When data comes back while the device is in range, a changed zone name is stored and
        /// sent to the first connected device. Only the current name is trimmed, so a current "Den
        /// " against a returned "Den" sends nothing.
        /// </summary>
        public async void OnNavigatingTo(NavigationParameters parameters)
        {
            SubscribeToDeviceChanges();
            if (CurrentDevice.DeviceInRange && parameters.ContainsKey(Constants.DATA_PARAMETRS_KEY))
            {
                var deviceValue = parameters.GetValue<NewDataModel>(Constants.DATA_PARAMETRS_KEY);
                CurrentDevice.RefreshTemperatures();
                if (CurrentIndex >= 0 && _dataAccessService.ConnectedDeviceList.Count != 0 && deviceValue.ZoneName != null && deviceValue.ZoneName != CurrentDevice.ZoneName.Trim())
                {
                    CurrentDevice.ZoneName = deviceValue.ZoneName;
                    IDevice device = _dataAccessService.ConnectedDeviceList[0].Device;
                    await _readWriteDataService.SendDataAsync(device, deviceValue);
                }
            }

            RefreshProperties();
        }

        /// <summary>
        /// Raises brightness by one, up to 9, then calls SendData, which sends only if
        /// ledBrightness differs from a non-empty ledBrightness_Read.
        /// </summary>
        private Task IncreaseLight() => Task.Run(async () =>
        {
            if (CurrentDevice.LedBrightnessFormatted < 9)
                 CurrentDevice.LedBrightnessFormatted = CurrentDevice.LedBrightnessFormatted + 1;
            SendData("ledBrightness", CurrentDevice);
        });

        private Task DecreaseLight() => Task.Run(async () =>
        {
            if (CurrentDevice.LedBrightnessFormatted > 0)
                CurrentDevice.LedBrightnessFormatted = CurrentDevice.LedBrightnessFormatted - 1;
            SendData("ledBrightness", CurrentDevice);
        });
        /// <summary>
        /// Removing before adding leaves at most one handler on the current Device_Value, however
        /// often this runs.
        /// </summary>
        private void SubscribeToDeviceChanges()
        {
            _dataAccessService.CurrentDeviceValue.PropertyChanged -= ActiveDevice_PropertyChanged;
            _dataAccessService.CurrentDeviceValue.PropertyChanged += ActiveDevice_PropertyChanged;
            
        }

        /// <summary>
        /// A mode change re-evaluates FanList because the Auto speeds depend on cool mode. A
        /// LedOnOffFormatted change re-announces LedOnOff, and a LedOnOff change sends the LED
        /// state only while LightVisibility is true.
        /// </summary>
        private void ActiveDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var deviceValue = (Device_Value)sender;
            if (e.PropertyName == "CurrentMode")
            {
                RaisePropertyChanged("FanList");
            }

            if (e.PropertyName == "LedOnOffFormatted")
            {
                RaisePropertyChanged("LedOnOff");
            }
            if (deviceValue.LightVisibility && e.PropertyName == "LedOnOff")
            {
                Task.Run(() => SendData("ledOnOff", deviceValue));
            }
        }

        
        
        /// <summary>
        /// Sends just the named property, and only when its read value is non-empty and differs
        /// from the current one. Mode changes are refused in manual mode, and sleep is refused from
        /// any mode but cool; in both cases the mode reverts to the read value and an alert is
        /// shown. An unknown name builds no NewDataModel, so nothing is sent.
        /// </summary>
        public async Task SendData(string propertyName, Device_Value deviceValue)
        {
            // While IsWriting is true, incoming device updates are ignored so that they do not
            // overwrite the value being sent. It is cleared again once the write finishes.
            IsWriting = false;
            NewDataModel deviceData = null;
            if (propertyName == "CurrentMode")
            {
                if (deviceValue.CurrentMode_Read != "" && deviceValue.CurrentMode != deviceValue.CurrentMode_Read)
                {
                    if (deviceValue.IsManualMode)
                    {
                        deviceValue.CurrentMode = deviceValue.CurrentMode_Read;
                        _userDialogs.Alert(Strings.manualCanBeOnly, null, Strings.Close);
                    }
                    else if (deviceValue.CurrentMode == ModeType.SLEEP.Description() && deviceValue.CurrentMode_Read != ModeType.COOL.Description())
                    {
                        deviceValue.CurrentMode = deviceValue.CurrentMode_Read;
                        _userDialogs.Alert(Strings.sleepCanBeOnly, null, Strings.Close);
                    }
                    else
                        deviceData = new NewDataModel() { CurrentMode = deviceValue.CurrentMode };
                }
            }
                
            else if (propertyName == "SetTemperature")
            {
                // The comparison is against SetTemperatureF's text, and that Fahrenheit value
                // fills both temperature fields, with IsCelsius "1" for the Celsius scale and "0"
                // otherwise.
                if (deviceValue.SetTemperature_Read != "" && deviceValue.SetTemperature_Read != deviceValue.SetTemperatureF.ToString())
                    deviceData = new NewDataModel() { SetTemperature = deviceValue.SetTemperatureF ,SetTemperatureF= deviceValue.SetTemperatureF, IsCelsius = SelectedTempScale == Constants.TEMP_SCALE_C ? "1" : "0" };
            }
            else if (propertyName == "fanSpeed")
            {
                if (deviceValue.fanSpeed_Read != "" && deviceValue.fanSpeed != deviceValue.fanSpeed_Read)
                    deviceData = new NewDataModel() { fanSpeed = deviceValue.fanSpeed };
            }
            else if (propertyName == "ledBrightness")
            {
                if (deviceValue.ledBrightness_Read != "" && deviceValue.ledBrightness != deviceValue.ledBrightness_Read)
                    deviceData = new NewDataModel() { ledBrightness = deviceValue.ledBrightness };
            }
            else if (propertyName == "ledOnOff")
            {
                if (deviceValue.ledOnOff_Read != "" && deviceValue.ledOnOff != deviceValue.ledOnOff_Read)
                    deviceData = new NewDataModel() { ledOnOff = deviceValue.ledOnOff };
            }

            // CurrentIndex is only checked for being non-negative; the write still targets the
            // first connected device.
            if (_dataAccessService.ConnectedDeviceList.Count > 0 && CurrentIndex >= 0 && deviceData !=null)
            {
                IsWriting = true;
                IDevice device = _dataAccessService.ConnectedDeviceList[0].Device;
                await _readWriteDataService.SendDataAsync(device, deviceData);
                IsWriting = false;
            }
        }
        /// <summary>
        /// The scan uses an empty id to look for a new thermostat. Loading is hidden on both
        /// outcomes, and the alert appears only when nothing was found.
        /// </summary>
        private async Task OnAddThermostatCommandExecuteAsync()
        {
            _userDialogs.ShowLoading();
            var isfound = await _connectionService.ScanAndConnectDevicesAsync(addNew: true, string.Empty);
            if (!isfound)
            {
                _userDialogs.Alert(Strings.nodevice);
                _userDialogs.HideLoading();
            }
            else
                _userDialogs.HideLoading();
        }

        private async Task OnShowError()
        {
            await _userDialogs.AlertAsync(CurrentDevice.ErrorText, Strings.Error, Strings.Close);
        }

        /// <summary>
        /// Copies the reported snapshot into the existing CurrentDevice field by field instead of
        /// replacing it, so the shared object and its handlers stay the same, then refreshes the
        /// view.
        /// </summary>
        private void _readWriteDataService_OnCurrentDevice_PropertyChanged(Device_Value obj)
        {
            
            if (IsWriting)
                return;
            CurrentDevice.DeviceNotInRange = obj.DeviceNotInRange;
            CurrentDevice.DeviceInRange = obj.DeviceInRange;
            CurrentDevice.Retries = obj.Retries;
            CurrentDevice.ZoneName = obj.ZoneName;
            CurrentDevice.ZoneName_Read = obj.ZoneName;
            
            CurrentDevice.SetTemperature = obj.SetTemperature;

            // Both temperature texts go through Convert.ToInt32 and back; "72" stays "72", a null
            // string becomes "0", and "72.5" throws FormatException.
            CurrentDevice.SetTemperatureF = Convert.ToString(Convert.ToInt32(obj.SetTemperatureF));

            CurrentDevice.SetTemperature_Read = Convert.ToString(Convert.ToInt32(obj.SetTemperature_Read));

            CurrentDevice.SetMode(obj.CurrentMode);

            CurrentDevice.CurrentMode_Read = obj.CurrentMode_Read;
            
            CurrentDevice.errorCode = obj.errorCode;

            CurrentDevice.ledOnOff = obj.ledOnOff;
            CurrentDevice.ledOnOff_Read = obj.ledOnOff_Read;

            CurrentDevice.ledBrightness = obj.ledBrightness;
            CurrentDevice.ledBrightness_Read = obj.ledBrightness_Read;

            CurrentDevice.fanSpeed = obj.fanSpeed;
            CurrentDevice.fanSpeed_Read = obj.fanSpeed_Read;

            CurrentDevice.CurrentTemperature = obj.CurrentTemperature;

            CurrentDevice.FanList = obj.FanList;
            CurrentDevice.ModesList = obj.ModesList;

            RefreshProperties();
        }

        /// <summary>
        /// Reconnects the stored thermostat at CurrentIndex by its id without adding a new one.
        /// CurrentIndex must be a valid index into the stored list, or the indexer throws.
        /// </summary>
        private async void TryToConnectSavedDevicesAsync()
        {
            var storedDevice = _dataAccessService.StorageConnectedDeviceList[CurrentIndex];
            if (storedDevice != null)
            {
                await _connectionService.ScanAndConnectDevicesAsync(addNew: false, storedDevice.Id);
            }
        }

        private void NavigateToStartPage()
        {
            _navigationService.NavigateAsync("/NavigationPage/StartPageView");
        }

        /// <summary>
        /// FanList and ModesList are rebuilt when the bindings re-read them after these
        /// notifications.
        /// </summary>
        public void RefreshProperties()
        {
            RaisePropertyChanged(nameof(CurrentDevice));
            RaisePropertyChanged(nameof(FanList));
            RaisePropertyChanged(nameof(ModesList));
        }

        /// <summary>
        /// Packs a copy of the shared CurrentDeviceValue under DATA_PARAMETRS_KEY without reading
        /// the argument, so settings edits a detached NewDataModel. OnNavigatingTo reads the same
        /// key.
        /// </summary>
        NavigationParameters NavigateToSetValueWithParametrs(Device_Value arg)
        {
           
            NewDataModel deviceValue;
            CopyData(_dataAccessService.CurrentDeviceValue, out deviceValue);
            var param = new NavigationParameters();
            param.Add(Constants.DATA_PARAMETRS_KEY, deviceValue);
            return param;
        }

        /// <summary>
        /// Copies connection state, zone, id, mode, temperatures, error code, LED, fan and software
        /// version, along with read copies where they exist; FanList and ModesList are not copied.
        /// </summary>
        void CopyData(Device_Value device_Value, out NewDataModel deviceValue)
        {
            deviceValue = new NewDataModel();
            deviceValue.DeviceInRange = device_Value.DeviceInRange;
            deviceValue.DeviceNotInRange = device_Value.DeviceNotInRange;
            deviceValue.Retries = device_Value.Retries;
            deviceValue.ZoneName = device_Value.ZoneName;
            deviceValue.TermostatId = device_Value.TermostatId;
            deviceValue.CurrentMode = device_Value.CurrentMode;
            deviceValue.CurrentMode_Read = device_Value.CurrentMode_Read;
            deviceValue.CurrentTemperature = device_Value.CurrentTemperature;
            deviceValue.SetTemperature = device_Value.SetTemperature;
            deviceValue.SetTemperatureF = device_Value.SetTemperatureF;
            deviceValue.SetTemperature_Read = device_Value.SetTemperature_Read;
            deviceValue.errorCode = device_Value.errorCode;
            deviceValue.ledOnOff = device_Value.ledOnOff;
            deviceValue.ledOnOff_Read = device_Value.ledOnOff_Read;
            deviceValue.ledBrightness = device_Value.ledBrightness;
            deviceValue.ledBrightness_Read = device_Value.ledBrightness_Read;
            deviceValue.fanSpeed = device_Value.fanSpeed;
            deviceValue.fanSpeed_Read = device_Value.fanSpeed_Read;
            deviceValue.swVersion = device_Value.swVersion;


        }

        /// <summary>
        /// Pauses device reads on the shared read/write service; StartReading resumes them.
        /// </summary>
        public void StopReading()
        {
            _readWriteDataService.IsCanRead = false;
        }

        public void StartReading()
        {
            _readWriteDataService.IsCanRead = true;
        }
    }


    /// <summary>
    /// Static properties, so one set of values is shared across the whole process rather than kept
    /// per device.
    /// </summary>
    public class LastSentValues
    {
        public static string CurrentMode { get; set; }
        public static string SetTemperature { get; set; }
        public static bool IsCelcius { get; set; }
        public static string fanSpeed { get; set; }
        public static string ledBrightness { get; set; }
        public static string ledOnOff { get; set; }

    }
}
