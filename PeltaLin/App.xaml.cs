/*
 * Wires the app into Prism with a Unity container, registering Bluetooth, settings, dialogs and
 * app services as single shared instances and each page for navigation. At startup it loads stored
 * data, applies the saved language, and opens the carousel when devices are stored, otherwise the
 * start page. On start and resume it checks Bluetooth and location permission, and background work
 * stops on sleep and restarts on resume.
 */
using PeltaLin.Models;
using PeltaLin.Resources;
using PeltaLin.Services;
using PeltaLin.Services.Connection;
using PeltaLin.ViewModels;
using PeltaLin.Views;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace PeltaLin
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Casts Application.Current to App, so it works only once this app is running and its
        /// container is built.
        /// </summary>
        public static T Resolve<T>() => ((App)Application.Current).Container.Resolve<T>();

        public App(IPlatformInitializer initializer = null) : base(initializer)
        {
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<IAdapter>(CrossBluetoothLE.Current.Adapter);
            containerRegistry.RegisterInstance<ISettings>(CrossSettings.Current);
            containerRegistry.RegisterInstance<IUserDialogs>(UserDialogs.Instance);
            containerRegistry.RegisterSingleton<ILocalStorageService, LocalStorageService>();
            // IsMockyMode is a constant false, so the DataAccessService branch is the one
            // registered.
            if (IsMockyMode)
                containerRegistry.RegisterSingleton<IDataAccessService, MockyDataAccess>();
            else
                containerRegistry.RegisterSingleton<IDataAccessService, DataAccessService>();
            containerRegistry.RegisterSingleton<IReadWriteDataService, ReadWriteDataService>();
            containerRegistry.RegisterSingleton<IConnectionService, ConnectionService>();
            containerRegistry.RegisterSingleton<IBackgroundWorkService, BackgroundWorkService>();

            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<StartPageView>();
            containerRegistry.RegisterForNavigation<AddDeviceView>();
            containerRegistry.RegisterForNavigation<CarouselMainView>();
            containerRegistry.RegisterForNavigation<SettingsView>();
            containerRegistry.RegisterForNavigation<SelectDeviceView>();
        }

        protected override void OnInitialized()
        {
            InitializeComponent();

            var dataAccessService = Resolve<IDataAccessService>();
            var connectionService = Resolve<IConnectionService>();
            // Load must run before StorageConnectedDeviceList is read below, and its result also
            // decides the first page.
            var isLoaded = dataAccessService.Load();
            // Set before any page is built, so pages read Strings in the saved culture.
            SetLocale();

            // Two stored devices with a successful load open the carousel; the same list with a
            // failed load, or an empty list, opens the start page.
            if (dataAccessService.StorageConnectedDeviceList.Count != 0 && isLoaded)
                MainPage = new NavigationPage(new CarouselMainView());
            else
                MainPage = new NavigationPage(new StartPageView());
        }

        private void SetLocale()
        {
            // Falls back to DEFAULT_LANGUAGE when nothing has been saved under LANGUAGE_KEY.
            var saved = CrossSettings.Current.GetValueOrDefault(Constants.LANGUAGE_KEY, Constants.DEFAULT_LANGUAGE);
            Strings.Culture = new CultureInfo(saved);
        }

        protected override void OnStart()
        {
            if (Resolve<IDataAccessService>().StorageConnectedDeviceList.Count != 0)
            {
                // Skipped with no stored devices, unlike OnResume, which always checks.
                CheckDeviceSettings();
            }
        }

        protected override void OnSleep()
        {
            Resolve<IBackgroundWorkService>().OnStopBackGroundWork();
        }

        protected override void OnResume()
        {
            CheckDeviceSettings();
            // Restarts the work that OnSleep stopped.
            Resolve<IBackgroundWorkService>().OnStartBackGroundWork();
        }

        /// <summary>
        /// Async void, so callers do not wait for it and its exceptions are not observed by them.
        /// </summary>
        async void CheckDeviceSettings()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                await Task.Delay(500);
            }
            // Alerts if Bluetooth is off//
            if (Plugin.BLE.CrossBluetoothLE.Current.IsAvailable && !Plugin.BLE.CrossBluetoothLE.Current.IsOn)
            {
                Resolve<IUserDialogs>().Alert(Strings.BluetoothSetting, Strings.BluetoothTitle);
                // Returning here means location permission is not checked while Bluetooth is off.
                return;
            }

            // Requests location access if not granted//
            var locationStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (locationStatus != PermissionStatus.Granted)
            {
                // The request's result is not used.
                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
            }
        }

        public static bool IsMockyMode => false;
    }
}
