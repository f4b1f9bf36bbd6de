/*
 * Runs the thermostat tasks through the launched app: pairing, the main screen, writing set point,
 * mode, fan, LED and zone name, deleting, selecting, and losing range. Each test changes
 * Thermostat fields to act as the device and waits for the screen, or reads the fields back to see
 * what the app wrote. Stored devices are checked through LocalStorageService under
 * ConnectedDeviceList, and the current one through CurrentIndex in CrossSettings.
 */
using System.Linq;
using Plugin.BLE;
using Plugin.BLE.Thermostats;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace PeltaLin.Tests
{
    /// <summary>The thermostat jobs, through the app's services as App.RegisterTypes joins them.</summary>
    public class ThermostatTests : Phone
    {
        /// <summary>
        /// Temperatures are in Fahrenheit: room 72 and set point 70 show as 22° and 21° in °C.
        /// UnitId {1, 2, 34} appears in settings as 010234, each part in two digits, and
        /// LedBrightness 5 shows as slider 4 of 9.
        /// </summary>
        static Thermostat Kitchen() => new Thermostat
        {
            ZoneName = "Kitchen", RoomTemperature = 72, SetPoint = 70, UnitId = new[] { 1, 2, 34 },
            Mode = "COOL", Fan = "LOW", LedOnOff = 1, LedBrightness = 5, SwVersion = 8
        };

        [Fact]
        public void PairingFindsTheThermostatInPairingModeAndShowsItsMainScreen()
        {
            var kitchen = Kitchen();
            kitchen.Pairing = true;
            // Hall is already paired and not in pairing mode, so only kitchen, flagged Pairing,
            // can be chosen. Afterwards kitchen is marked Paired and is the one stored device.
            Launch(new Thermostat { ZoneName = "Hall", Paired = true }, kitchen);
            Do($"tap {WaitForScreen("Add Termostat")}");
            Do($"tap {WaitForScreen("I accept")}");
            WaitForScreen("(cool.png)  Mode");
            Assert.True(kitchen.Paired);
            Assert.Equal(kitchen.Id.ToString(), new PeltaLin.Services.LocalStorageService(CrossSettings.Current).Load("ConnectedDeviceList").Single().Id);
        }

        [Fact]
        public void PairingWithNoThermostatInPairingModeOrBluetoothOffAlerts()
        {
            // The only thermostat is not in pairing mode, so the attempt ends in "Device is not
            // connected". With Bluetooth off a second try alerts, and the first line of Screen,
            // the page name between '=' marks, stays AddDeviceView.
            Launch(new Thermostat { ZoneName = "Hall" });
            Do($"tap {WaitForScreen("Add Termostat")}");
            Do($"tap {WaitForScreen("I accept")}");
            WaitForScreen("-- loading: attempting to connect...");
            WaitForScreen("-- dialog: Device is not connected");
            Do("ok");
            Do("bluetooth off");
            Do($"tap {NumberOf("I accept")}");
            WaitForScreen("-- dialog: Bluetooth is disabled");
            Assert.Equal("AddDeviceView", Screen.Split('\n')[0].Trim('=', ' '));
        }

        [Fact]
        public void MainScreenShowsWhatTheThermostatHolds()
        {
            var kitchen = Kitchen();
            // ErrorBits 0x05 raises the warning icon, and tapping the icon names the indoor
            // sensor.
            kitchen.ErrorBits = 0x05;
            LaunchPaired(kitchen);
            WaitForScreen("(warning.png)");
            var screen = Screen;
            Assert.Contains("[2] 22°", screen);
            Assert.Contains("21°", screen);
            Assert.Contains("(cool.png)  Mode", screen);
            Assert.Contains("(low.png)  Fan", screen);
            Assert.Contains("switch: on", screen);
            Assert.Contains("slider: 4 of 9", screen);
            Do($"tap {NumberOf("(warning.png)")}");
            WaitForScreen("-- dialog: Close: Fault with indoor temperature sensor");
            Do("ok");

            // Switching to °F redraws 72° with no tap. Dropping SwVersion from 8 to 7 removes the
            // LED switch, and settings then show v7.
            CrossSettings.Current.AddOrUpdateValue("SelectedTempScale", "°F");
            kitchen.SwVersion = 7;
            WaitForScreen("72°");
            Assert.DoesNotContain("switch", Screen);

            Do($"tap {NumberOf("(SettingsIcon.png)")}");
            WaitForScreen("010234");
            Assert.Contains("v7", Screen);
        }

        [Fact]
        public void PickedSetPointModeAndFanAreWrittenAndReadBack()
        {
            var kitchen = Kitchen();
            LaunchPaired(kitchen);
            // In °C the list begins 10, 11, 12, 13, 14, so pick 5 is 14. It is written as 57 with
            // Celsius 1, since 14 × 9/5 + 32 = 57.2.
            Do($"tap {WaitForScreen("21°")}");
            WaitForScreen("pick 5: 14");
            Do("pick 5");
            WaitFor(() => kitchen.SetPoint == 57 && kitchen.Celsius == 1);

            // In COOL the fan list includes AUTO speeds, and pick 3 is HIGH, after LOW and MEDIUM.
            Do($"tap {NumberOf("Fan")}");
            WaitForScreen("AUTO HIGH");
            Do("pick 3");
            WaitFor(() => kitchen.Fan == "HIGH");

            // Mode positions used across these tests: 3 HEAT, 4 COOL, 5 AUTO, 6 MANUAL, 7 SLEEP.
            Do($"tap {NumberOf("Mode")}");
            WaitForScreen("pick 3: HEAT");
            Do("pick 3");
            WaitFor(() => kitchen.Mode == "HEAT");
            WaitForScreen("(heat.png)  Mode", 20);
            Assert.Contains("14°", Screen);
            // A set point of 59 from the device shows as 15°, from (59 − 32) × 5/9 = 15, and
            // picking 14 again writes 57.
            kitchen.SetPoint = 59;
            Do($"tap {WaitForScreen("15°")}");
            WaitForScreen("pick 5: 14");
            Do("pick 5");
            WaitFor(() => kitchen.SetPoint == 57);

            // In HEAT the fan list holds no AUTO entries.
            Do($"tap {NumberOf("Fan")}");
            WaitForScreen("pick 3: HIGH");
            Assert.DoesNotContain("AUTO", Screen);
            Do("cancel");

            // The picker is fetched before leaving the page, so the same instance is read after
            // the scale becomes °F, where its selected item is 57.
            var setTemperaturePicker = Invoke(() => ((Page)Platform.CurrentPage).FindByName<Picker>("setTemperaturePicker"));
            Do($"tap {NumberOf("(SettingsIcon.png)")}");
            Do($"tap {WaitForScreen("picker: °C")}");
            Do("pick 2");
            Do($"tap {NumberOf("Back")}");
            Assert.Equal("57", Invoke(() => setTemperaturePicker.SelectedItem));
            WaitForScreen("57°");
            Do($"tap {NumberOf("Set temperature to")}");
            // The °F list starts at 50, so entry 26 is 75. It is written as 75 with Celsius 0.
            WaitForScreen("pick 26: 75");
            Do("pick 26");
            WaitFor(() => kitchen.SetPoint == 75 && kitchen.Celsius == 0);
        }

        [Fact]
        public void ModeRulesAndDisabledFanAlertInsteadOfWriting()
        {
            var kitchen = Kitchen();
            kitchen.Mode = "HEAT";
            LaunchPaired(kitchen);
            // From HEAT, choosing MANUAL or SLEEP brings a dialog instead of a write, and Mode
            // stays HEAT.
            Do($"tap {WaitForScreen("(heat.png)  Mode")}");
            WaitForScreen("pick 6: MANUAL");
            Do("pick 6");
            WaitForScreen("-- dialog: Device in manual OFF or manual Fan, only manual mode can be enabled");
            Do("ok");
            Do($"tap {NumberOf("Mode")}");
            WaitForScreen("pick 7: SLEEP");
            Do("pick 7");
            WaitForScreen("-- dialog: Device in sleep mode or sleepn, only sleep mode can be enabled");
            Do("ok");
            Assert.Equal("HEAT", kitchen.Mode);

            // With the device OFF, the fan and the set temperature answer with dialogs. In SLEEP
            // the fan icon is low.png, and tapping it alerts too.
            kitchen.Mode = "OFF";
            Do($"tap {WaitForScreen("(fanoff.png)  Fan")}");
            WaitForScreen("-- dialog: The device is OFF. Please select OFF to use this feature");
            Do("ok");
            Do($"tap {NumberOf("Set temperature to")}");
            WaitForScreen("-- dialog: The device is OFF");
            Do("ok");
            kitchen.Mode = "SLEEP";
            Do($"tap {WaitForScreen("(low.png)  Fan")}");
            WaitForScreen("-- dialog: The device is in sleep mode");
            Do("ok");
            kitchen.Mode = "MANUAL";
            // In MANUAL the tap goes to the item just after the Mode line, which answers with the
            // manual mode dialog.
            Do($"tap {WaitForScreen("(manual.png)  Mode") + 1}");
            WaitForScreen("-- dialog: The device is in manual mode");
        }

        [Fact]
        public void LedSwitchAndBrightnessAreWritten()
        {
            var kitchen = Kitchen();
            LaunchPaired(kitchen);
            WaitForScreen("slider: 4 of 9");
            // Tapping the slider at 4 of 9 writes brightness 6, one step up. The slider then reads
            // 5, one below the stored value.
            Do($"tap {NumberOf("slider: 4 of 9")}");
            WaitFor(() => kitchen.LedBrightness == 6);
            WaitForScreen("slider: 5 of 9", 20);
            // Toggling the switch off writes LedOnOff 0 and shows the light icon disabled.
            Do($"toggle {NumberOf("switch: on")}");
            WaitFor(() => kitchen.LedOnOff == 0);
            WaitForScreen("(light.png) (disabled)", 20);
        }

        [Fact]
        public void ZoneNameFromSettingsIsWrittenPaddedOnBack()
        {
            var kitchen = Kitchen();
            LaunchPaired(kitchen);
            Do($"tap {WaitForScreen("(SettingsIcon.png)")}");
            var entry = WaitForScreen("entry: Kitchen");
            // Bedroom1 has eight characters, one over the limit, so Back alerts.
            Do($"type {entry} Bedroom1");
            Do($"tap {NumberOf("Back")}");
            WaitForScreen("-- dialog: ZoneName can contain 7 characters");
            Do("ok");
            Do($"type {entry} Den");
            Do($"tap {NumberOf("Back")}");
            // Den is padded with spaces to seven characters, both on the thermostat and in the
            // stored list.
            WaitFor(() => kitchen.ZoneName == "Den    ");
            WaitFor(() => new PeltaLin.Services.LocalStorageService(CrossSettings.Current).Load("ConnectedDeviceList").Single().ZoneName == "Den    ", 20);
        }

        [Fact]
        public void DeletingSelectsAnotherStoredThermostatThenShowsTheStartPage()
        {
            var hall = new Thermostat { ZoneName = "Hall", Mode = "HEAT" };
            // With Kitchen and Hall stored, confirming the delete switches to Hall, which then
            // takes writes. Deleting the last one returns to the start page, and the stored list
            // is left empty or missing.
            LaunchPaired(Kitchen(), hall);
            Do($"tap {WaitForScreen("(SettingsIcon.png)")}");
            Do($"tap {WaitForScreen("Delete Termostat")}");
            WaitForScreen("-- dialog: Confirm action: Are you sure that you want to delete termostat from your account?");
            Do("ok");
            WaitForScreen("(heat.png)  Mode", 30);
            Do($"tap {NumberOf("Mode")}");
            WaitForScreen("pick 4: COOL");
            Do("pick 4");
            WaitFor(() => hall.Mode == "COOL");
            Do($"tap {WaitForScreen("(SettingsIcon.png)")}");
            Do($"tap {WaitForScreen("Delete Termostat")}");
            Do($"ok");
            WaitForScreen("Add Termostat");
            Assert.Null(new PeltaLin.Services.LocalStorageService(CrossSettings.Current).Load("ConnectedDeviceList")?.FirstOrDefault());
        }

        [Fact]
        public void SelectListsStoredThermostatsSelectsRemovesAndLimitsToThree()
        {
            var hall = new Thermostat { ZoneName = "Hall", Mode = "HEAT", LedOnOff = 1, Id = System.Guid.Parse("9a7c3d52-1f6e-4b08-8c2d-5e4f3a1b6d90") };
            // Three stored thermostats is the limit, so Add new device alerts. The item after
            // Attic's entry, once confirmed, removes Attic and leaves Hall current at index 1.
            LaunchPaired(Kitchen(), hall, new Thermostat { ZoneName = "Attic" });
            Do($"tap {WaitForScreen("(SettingsIcon.png)")}");
            Do($"tap {WaitForScreen("Please select your thermostat")}");
            WaitForScreen("Attic");
            Do($"tap {NumberOf("Add new device")}");
            WaitForScreen("-- dialog: Add new device: You cannot pair more than three thermostats");
            Do("ok");
            Do($"tap {NumberOf("Attic") + 1}");
            Do("ok");
            WaitForScreen("(heat.png)  Mode", 30);
            WaitForScreen("switch: on");
            Assert.Equal(1, CrossSettings.Current.GetValueOrDefault("CurrentIndex", -1));
            Do($"tap {NumberOf("Mode")}");
            WaitForScreen("pick 5: AUTO");
            Do("pick 5");
            WaitFor(() => hall.Mode == "AUTO");
            Do($"tap {WaitForScreen("(SettingsIcon.png)")}");
            Do($"tap {WaitForScreen("Please select your thermostat")}");
            // An entry shows the zone name and the last group of the Id, upper case, here taken
            // from Hall's fixed Guid.
            WaitForScreen("Hall  5E4F3A1B6D90");
            Assert.DoesNotContain("Attic", Screen);
            Do($"tap {NumberOf("Kitchen")}");
            WaitForScreen("(cool.png)  Mode", 30);
            // Choosing Kitchen moves CurrentIndex to 0.
            Assert.Equal(0, CrossSettings.Current.GetValueOrDefault("CurrentIndex", -1));
            Do($"tap {WaitForScreen("(SettingsIcon.png)")}");
            Do($"tap {WaitForScreen("Please select your thermostat")}");
            // With only two stored, Add new device now leads to the start page.
            Do($"tap {WaitForScreen("Add new device")}");
            WaitForScreen("Add Termostat");
        }

        [Fact]
        public void AThermostatOutOfReachShowsNotInRangeUntilItReturns()
        {
            var kitchen = Kitchen();
            LaunchPaired(kitchen);
            // Setting InReach to false acts as the thermostat leaving range, and the main screen
            // reports it.
            kitchen.InReach = false;
            WaitForScreen("Thermostat not in range", 30);
            Do($"tap {NumberOf("(SettingsIcon.png)")}");
            Do($"tap {WaitForScreen("Back")}");
            WaitForScreen("-- dialog: Could not connect to the thermostat");
            // The pause gives a second alert time to appear, and exactly one "Could not connect"
            // line must be on screen.
            System.Threading.Thread.Sleep(300);
            Assert.Single(Screen.Split('\n'), line => line.Contains("Could not connect"));
            Do("ok");
            // Once back in reach, the thermostat is reconnected and the main screen returns.
            kitchen.InReach = true;
            WaitForScreen("(cool.png)  Mode", 30);
        }
    }
}
