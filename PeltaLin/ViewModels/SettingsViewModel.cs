/*
 * Backs the settings page: language and temperature-scale choices stored in app settings, plus the
 * zone name, TermostatId and firmware of the current device when the page is opened for one.
 * OnNavigatingTo reads the navigation parameters to choose which field groups are visible, and
 * loads device values from CurrentDeviceValue. The back button checks the zone name, then returns
 * it with the chosen scale to the previous page. The remove command deletes the device at the
 * persisted index and then goes to the start page or to the root page.
 */
using Prism;
using Prism.Ioc;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Prism.Navigation;
using PeltaLin.Tools;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using PeltaLin.Resources;
using System.Globalization;
using PeltaLin.Models;
using PeltaLin.Services;
using PeltaLin.Services.Connection;
using Acr.UserDialogs;
using Plugin.BLE.Abstractions;
using Xamarin.Forms;

namespace PeltaLin.ViewModels
{
    public class SettingsViewModel : BaseViewModel, INavigationAware
    {
        private readonly IDataAccessService _dataAccessService;
        private readonly INavigationService navigationService;
        private readonly IUserDialogs userDialogs;
        private string _zoneName;
        private string _termostatId;
        private string firmware;

        /// <summary>
        /// Value is the culture name stored under LANGUAGE_KEY and passed to CultureInfo when a
        /// language is chosen.
        /// </summary>
        public List<LanguageItem> Languages { get; set; } = new List<LanguageItem>
        {
            new LanguageItem {Name = "English", Value = "en-US"},
            new LanguageItem {Name = "Français", Value = "fr-FR"},
            new LanguageItem {Name = "Deutsche", Value = "de-de"},
            new LanguageItem {Name = "Español", Value = "es-ES"}
        };

        /// <summary>
        /// Holds only the two scale constants; SelectedTempScale maps any other stored value to
        /// Celsius, so its getter always finds an entry here.
        /// </summary>
        public List<TempScaleItem> CFList { get; set; } = new List<TempScaleItem>
        {
            new TempScaleItem {Name = Constants.TEMP_SCALE_C},
            new TempScaleItem {Name = Constants.TEMP_SCALE_F}
        };

        public SettingsViewModel(INavigationService navigationService, IDataAccessService dataAccessService, IUserDialogs userDialogs) : base(navigationService)
        {
            _dataAccessService = dataAccessService;
            this.navigationService = navigationService;
            this.userDialogs = userDialogs;
        }

        public string ZoneName
        {
            get => _zoneName;
            set => SetProperty(ref _zoneName, value);
        }

        public string TermostatId
        {
            get => _termostatId;
            set => SetProperty(ref _termostatId, value);
        }

        /// <summary>
        /// Shows the stored version with a "v" prefix (for example, 1.2 becomes v1.2); the setter
        /// stores the value without the prefix.
        /// </summary>
        public string Firmware
        {
            get => $"v{firmware}";
            set => SetProperty(ref firmware, value);
        }

        /// <summary>
        /// Uses the same CURRENT_INDEX key as BackgroundWorkService.CurrentDeviceIndex, so changing
        /// it here moves the device that the service polls.
        /// </summary>
        public int CurrentIndex
        {
            get => CrossSettings.Current.GetValueOrDefault(Constants.CURRENT_INDEX, 0);
            set => CrossSettings.Current.AddOrUpdateValue(Constants.CURRENT_INDEX, value);
        }

        public LanguageItem SelectedLanguage
        {
            get
            {
                var culture = CrossSettings.Current.GetValueOrDefault(Constants.LANGUAGE_KEY, Constants.DEFAULT_LANGUAGE);
                // Returns null when the stored culture matches none of the four listed values.
                return Languages.FirstOrDefault(s => s.Value == culture);
            }
            set
            {
                if (value != null)
                {
                    string culture = value.Value;
                    CrossSettings.Current.AddOrUpdateValue(Constants.LANGUAGE_KEY, culture);
                    // Switches the culture used for the resource strings in Strings; a null
                    // selection changes nothing.
                    Strings.Culture = new CultureInfo(culture);
                }
            }
        }
        public TempScaleItem SelectedTempScale
        {
            get
            {
                var TempScale = CrossSettings.Current.GetValueOrDefault(Constants.TEMP_SCALE_KEY, Constants.DEFAULT_TEMP_SCALE);
                if (TempScale != Constants.TEMP_SCALE_F) TempScale = Constants.TEMP_SCALE_C;
                return CFList.FirstOrDefault(s => s.Name == TempScale);
            }
            set
            {
                if (value != null)
                {
                    string ScaleName = value.Name;
                    // Any name other than Fahrenheit is saved as Celsius, which matches the
                    // getter's rule.
                    if (ScaleName != Constants.TEMP_SCALE_F)
                    {
                        ScaleName = Constants.TEMP_SCALE_C;
                    }
                    CrossSettings.Current.AddOrUpdateValue(Constants.TEMP_SCALE_KEY, ScaleName);

                }
            }
        }

        /// <summary>
        /// These are plain auto-properties with no change notification, so OnNavigatingTo raises
        /// PropertyChanged for all three itself.
        /// </summary>
        public bool IsButtonsVisible { get; set; }
        public bool IsCommonFieldsVisible { get; set; }
        public bool IsDeviceFieldsVisible { get; set; }

        /// <summary>
        /// Returns the live storage collection rather than a copy, so its Count reflects deletions
        /// made through the data service.
        /// </summary>
        public ObservableCollection<StorageDeviceModel> DeviceList
        {
            get
            {
                return _dataAccessService.StorageConnectedDeviceList;
            }
        }

        public ICommand RemoveTermostatCommand => SingleExecutionCommand.FromFunc(RemoveTermostatCommandExecute);
        public ICommand AddSelectThermostatCommand => SingleExecutionCommand.FromFunc(SelectDeviceCommandExecute);


        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // No parameters shows only the common settings; DATA_PARAMETRS_KEY loads the current
            // device and shows every group; any other parameters show the common fields and
            // buttons but no device fields.
            if (parameters.Count == 0)
            {
                IsCommonFieldsVisible = true;
                IsButtonsVisible = false;
                IsDeviceFieldsVisible = false;
            }
            else if (parameters.ContainsKey(Constants.DATA_PARAMETRS_KEY))
            {
                // The name is trimmed here, so leading and trailing spaces in the stored name do
                // not count toward the 7-character limit checked on back.
                ZoneName = _dataAccessService.CurrentDeviceValue.ZoneName.Trim();
                TermostatId = _dataAccessService.CurrentDeviceValue.TermostatId;
                //Settings, set on setting labes
                Firmware = _dataAccessService.CurrentDeviceValue.swVersion;
                IsCommonFieldsVisible = true;
                IsButtonsVisible = true;
                IsDeviceFieldsVisible = true;
            }

            else
            {
                IsButtonsVisible = true;
                IsCommonFieldsVisible = true;
                IsDeviceFieldsVisible = false;
            }
            RaisePropertyChanged("IsCommonFieldsVisible");
            RaisePropertyChanged("IsButtonsVisible");
            RaisePropertyChanged("IsDeviceFieldsVisible");
        }

        protected override async Task OnBackButton()
        {
            // The zone name is checked only when device fields are shown. A blank name or one
            // longer than 7 characters (such as "Upstairs", at 8) shows the alert and keeps the
            // user on the page.
            if ((string.IsNullOrWhiteSpace(ZoneName)|| ZoneName.Length > 7) && IsDeviceFieldsVisible)
            {
                userDialogs.Alert(Strings.ZoneNameAlert);
            }
            else
            { 
                // This is passed to the previous page: ZoneName is sent as it is, untouched when
                // device fields were hidden, and IsCelsius is the string "1" for Celsius or "0"
                // for Fahrenheit.
                var bundle = new NewDataModel()
                {
                    ZoneName = this.ZoneName,
                    IsCelsius = (this.SelectedTempScale.Name == Constants.TEMP_SCALE_C ? "1" : "0")
                };
                var navigationParams = new NavigationParameters();
                navigationParams.Add(Constants.DATA_PARAMETRS_KEY, bundle);
                await _navigationService.GoBackAsync(navigationParams);
            }
        }

        private async Task SelectDeviceCommandExecute()
        {
            await _navigationService.NavigateAsync("SelectDeviceView");
        }

        private async Task RemoveTermostatCommandExecute()
        {
            // Any error in the delete flow is caught and ignored, which leaves the user on this
            // page.
            try
            {
                var rezult = await userDialogs.ConfirmAsync(Strings.areYouSureDelete, Strings.confirmAction, Strings.yes, Strings.no);

                if (rezult)
                {
                    // Deletes the entry at the persisted index, passing true as the second
                    // argument; the pairing-failure path in BackgroundWorkService passes false.
                    _dataAccessService.DeleteCompletly(CurrentIndex, true);

                    // Steps back one place so the index stays inside the shorter list; for
                    // example, deleting index 1 of 2 leaves index 0, and index 0 stays 0.
                    if (CurrentIndex != 0)
                    {
                        CurrentIndex -= 1;
                    }

                    // When no devices remain, the absolute URI rebuilds the navigation stack with
                    // the start page; otherwise navigation returns to the root page.
                    if (DeviceList.Count == 0)
                    {
                        NavigateToStartPage();
                    }
                    else
                    {
                        await navigationService.GoBackToRootAsync();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void NavigateToStartPage()
        {
            _navigationService.NavigateAsync("/NavigationPage/StartPageView");
        }

        private void NavigateDeviceListPage()
        {
            _navigationService.GoBackAsync();
        }
    }

    public class LanguageItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
    public class TempScaleItem
    {
        public string Name { get; set; }
    }
}
