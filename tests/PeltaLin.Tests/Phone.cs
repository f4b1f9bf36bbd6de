/*
 * Runs the app as a phone would for each xUnit test. The constructor points the app at a fresh
 * temporary settings file, fixes the culture to en-US, turns Bluetooth on and clears the
 * thermostat list. Launch then starts the splash activity and waits for a new page. Screen reads
 * and commands go through MainLoop.Invoke, and the wait helpers poll every 100 ms until a
 * condition holds, or throw a timeout that includes the current screen. Dispose pauses the
 * foreground activity, closes open dialogs, waits, then deletes the settings file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Acr.UserDialogs;
using Plugin.BLE;
using Plugin.BLE.Thermostats;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeltaLin.Tests
{
    /// <summary>
    /// Runs the app as Android's launcher starts it, on a fresh settings file, with the given
    /// thermostats around the phone; the workers are stopped when the test ends.
    /// </summary>
    public abstract class Phone : IDisposable
    {
        protected readonly string SettingsFile = Path.Combine(Path.GetTempPath(), $"peltalin-{Guid.NewGuid()}.json");

        protected Phone()
        {
            // The settings path is passed in this variable, so each test instance uses its own
            // GUID-named file.
            Environment.SetEnvironmentVariable("PELTALIN_SETTINGS", SettingsFile);
            PeltaLin.Resources.Strings.Culture = new System.Globalization.CultureInfo("en-US");
            Environment.SetEnvironmentVariable("PELTALIN_THERMOSTATS", null);
            CrossBluetoothLE.Current.IsOn = true;
            CrossBluetoothLE.Current.Adapter.ScanTimeout = 2000;
            // Starts with no thermostats around until Launch supplies some.
            ThermostatStore.Use(new Thermostat[0]);
        }

        protected void Launch(params Thermostat[] thermostats)
        {
            ThermostatStore.Use(thermostats);
            // Remembers the current page on a started loop, so a relaunch waits for a different
            // page rather than the old one; before the loop starts there is nothing to compare.
            var before = MainLoop.IsStarted ? Invoke(() => Platform.CurrentPage) : null;
            Launcher.Start(typeof(PeltaLin.Droid.SplashActivity));
            WaitFor(() => Platform.CurrentPage != null && Platform.CurrentPage != before);
        }

        /// <summary>Launches with these thermostats paired before and stored in the settings, the first selected.</summary>
        protected void LaunchPaired(params Thermostat[] thermostats)
        {
            foreach (var thermostat in thermostats) thermostat.Paired = true;
            // Stores the thermostats under "ConnectedDeviceList" before launch, so the app starts
            // with them already known.
            new PeltaLin.Services.LocalStorageService(Plugin.Settings.CrossSettings.Current).Save("ConnectedDeviceList",
                new System.Collections.ObjectModel.ObservableCollection<PeltaLin.Models.StorageDeviceModel>(thermostats.Select(t =>
                    new PeltaLin.Models.StorageDeviceModel { Id = t.Id.ToString(), Name = t.ZoneName, ZoneName = t.ZoneName })));
            Launch(thermostats);
            WaitForScreen("Set temperature to");
        }

        protected static T Invoke<T>(Func<T> function) => MainLoop.Invoke(function);

        protected static string Screen => Invoke(Xamarin.Forms.Platform.Android.Screen.Render);

        protected static void Do(string command)
        {
            var error = Invoke(() => Xamarin.Forms.Platform.Android.Screen.Execute(command));
            // The message carries the rendered screen, so a failed command shows what was visible.
            if (error != null) throw new Xunit.Sdk.XunitException($"{command}: {error}. The screen:\n{Screen}");
        }

        protected static void WaitFor(Func<bool> condition, int seconds = 15)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            // The condition is evaluated on the main loop, not on the test thread.
            while (!Invoke(condition))
            {
                if (DateTime.UtcNow > end) throw new TimeoutException($"Not seen in {seconds} s. The screen:\n{Screen}");
                Thread.Sleep(100);
            }
        }

        /// <summary>Waits until the screen shows the text, and returns the number in front of its line.</summary>
        protected static int WaitForScreen(string text, int seconds = 15)
        {
            WaitFor(() => Xamarin.Forms.Platform.Android.Screen.Render().Contains(text), seconds);
            return NumberOf(text);
        }

        /// <summary>The number of the first line, from the one with the text on, that has one.</summary>
        protected static int NumberOf(string text)
        {
            // Example: for lines "Zone", "[3] Bedroom", searching "Zone" skips nothing, then the
            // first line starting with "[" is "[3] Bedroom", so 3; with no such line the result is
            // 0.
            var line = Screen.Split('\n').SkipWhile(l => !l.Contains(text)).FirstOrDefault(l => l.StartsWith("["));
            return line == null ? 0 : int.Parse(line.Substring(1, line.IndexOf(']') - 1));
        }

        public void Dispose()
        {
            if (MainLoop.IsStarted)
                Invoke(() =>
                {
                    Android.App.Activity.Foreground?.Pause();
                    // The lambda returns 0 only because Invoke takes a Func.
                    foreach (var dialog in UserDialogs.Open) dialog.Close(0);
                    return 0;
                });
            Thread.Sleep(1200);
            File.Delete(SettingsFile);
        }
    }
}
