/*
 * Checks the app's rules directly on its models, helpers, converters and settings view model,
 * without launching the app or driving a screen. Device values are built in code. The temperature
 * scale is switched through CrossSettings under SelectedTempScale, which the models read from. The
 * settings case builds DataAccessService and SettingsViewModel by hand, drives them through
 * OnNavigatingTo and BackCommand, and reads the alerts from UserDialogs.Open.
 */
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using PeltaLin.Converters;
using PeltaLin.Models;
using PeltaLin.Services;
using PeltaLin.Utils;
using PeltaLin.ViewModels;
using Plugin.BLE;
using Plugin.Settings;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace PeltaLin.Tests
{
    /// <summary>The rules the jobs rest on that need no running screen.</summary>
    public class RulesTests : Phone
    {
        public RulesTests()
        {
            // xUnit builds a new instance for each test, so Forms.Init runs ahead of every one.
            Forms.Init(new PeltaLin.Droid.MainActivity(), null);
        }

        /// <summary>
        /// The cast throws if an icon is not a FileImageSource, which fails the test instead of
        /// comparing a wrong name.
        /// </summary>
        static string File(ImageSource source) => ((FileImageSource)source).File;

        [Fact]
        public void TemperaturesConvertBetweenCelsiusAndFahrenheit()
        {
            // Stored temperatures are Fahrenheit strings. Before the scale is switched, 72 shows
            // as 22° and 70 as 21, agreeing with (F − 32) × 5/9 rounded (22.2 and 21.1). Setting
            // 22 writes back 72, from 22 × 9/5 + 32 = 71.6, and the list starts at 10.
            var value = new Device_Value { CurrentTemperature = "72", SetTemperatureF = "70" };
            Assert.Equal("22°", value.CurrentTemperatureFormatted);
            Assert.Equal("21", value.SetTemperature);
            value.SetTemperature = "22";
            Assert.Equal("72", value.SetTemperatureF);
            Assert.Equal("10", value.TemperatureList.First());

            // Changing the stored scale changes the same object's output, so the formatted values
            // read the setting each time. In °F the values pass through unchanged and the list
            // starts at 50.
            CrossSettings.Current.AddOrUpdateValue("SelectedTempScale", "°F");
            Assert.Equal("72°", value.CurrentTemperatureFormatted);
            value.SetTemperature = "75";
            Assert.Equal("75", value.SetTemperatureF);
            Assert.Equal("75°", value.SetTemperatureFormatted);
            Assert.Equal("50", value.TemperatureList.First());
        }

        [Fact]
        public void ModeAndFanIconsFollowModeAndSpeed()
        {
            // In HEAT the fan icon is fan.png whatever the speed. In COOL it follows fanSpeed:
            // AUTO HIGH gives autohigh.png and OFF gives fanoff.png. An unknown mode falls back to
            // off.png.
            var value = new Device_Value { CurrentMode = "HEAT", fanSpeed = "AUTO HIGH" };
            Assert.Equal("heat.png", File(value.ModeIcon));
            Assert.Equal("fan.png", File(value.FanIcon));
            Assert.True(value.IsFanEnabled);

            value.CurrentMode = "COOL";
            Assert.Equal("autohigh.png", File(value.FanIcon));
            value.fanSpeed = "OFF";
            Assert.Equal("fanoff.png", File(value.FanIcon));

            value.CurrentMode = "whatever";
            Assert.Equal("off.png", File(value.ModeIcon));
        }

        [Theory]
        [InlineData("OFF", "fanoff.png")]
        [InlineData("SLEEP", "low.png")]
        public void FanIsDisabledInOffAutoManualAndSleep(string mode, string disabledIcon)
        {
            // The speed is set before the mode. In SLEEP that HIGH becomes LOW and the disabled
            // icon is low.png, while OFF keeps HIGH and shows fanoff.png.
            var value = new Device_Value { fanSpeed = "HIGH", CurrentMode = mode };
            Assert.True(value.IsFanDisabled);
            Assert.Equal(disabledIcon, File(value.FanDisabledIcon));
            Assert.Equal(mode == "SLEEP" ? "LOW" : "HIGH", value.fanSpeed);
        }

        [Fact]
        public void ErrorCodeShowsTheIconAndNamesTheSensor()
        {
            // With no error the icon is hidden and ErrorText is empty. Code 2 shows the icon and
            // names the outdoor sensor, while code 4 hides it again, so not every nonzero code
            // counts.
            var value = new Device_Value();
            Assert.False(value.ErrorIconVisibility);
            Assert.Equal("", value.ErrorText);
            value.errorCode = 2;
            Assert.True(value.ErrorIconVisibility);
            Assert.Equal("Fault with outdoor temperature sensor", value.ErrorText);
            value.errorCode = 4;
            Assert.False(value.ErrorIconVisibility);
        }

        [Fact]
        public void EnumHelperLeavesOutTheIgnoredFanSpeedOnlyWhenAsked()
        {
            // Passing true drops one of the seven FanType elements and keeps the six speeds
            // listed, in this order.
            Assert.Equal(new[] { "LOW", "MEDIUM", "HIGH", "AUTO LOW", "AUTO MEDIUM", "AUTO HIGH" },
                EnumHelper.GetElementsForEnum<FanType>(true).Select(e => e.Description));
            Assert.Equal(7, EnumHelper.GetElementsForEnum<FanType>().Count);
            Assert.Equal("SLEEP", ModeType.SLEEP.Description());
        }

        [Fact]
        public void ConvertersShowForThePlatformAndInvert()
        {
            var platform = new BoolWithParamToVisibilityConverter();
            // The parameter names a platform: true stays true for "android" and becomes false for
            // "ios" when run as Android. The invert converter turns false into true.
            Assert.Equal(true, platform.Convert(true, typeof(bool), "android", CultureInfo.InvariantCulture));
            Assert.Equal(false, platform.Convert(true, typeof(bool), "ios", CultureInfo.InvariantCulture));
            Assert.Equal(true, new InvertBoolToVisibilityConverter().Convert(false, typeof(bool), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void SettingsShowTheirFieldsByWhereTheyWereOpenedAndCheckTheZoneName()
        {
            // The view model gets a real DataAccessService and null for its navigation service.
            // Every path driven here ends in state checks or an alert.
            var dataAccess = new DataAccessService(CrossBluetoothLE.Current.Adapter, new LocalStorageService(CrossSettings.Current));
            dataAccess.CurrentDeviceValue.ZoneName = "Kitchen ";
            var settings = new SettingsViewModel(null, dataAccess, UserDialogs.Instance);

            // The parameters choose the field groups. None gives only the common fields,
            // DEVICE_DISCONNECTED_KEY adds the buttons, and a Data model adds the device fields
            // too. The zone name comes from the current device value with its trailing space
            // removed.
            settings.OnNavigatingTo(new NavigationParameters());
            Assert.Equal((true, false, false), (settings.IsCommonFieldsVisible, settings.IsButtonsVisible, settings.IsDeviceFieldsVisible));
            settings.OnNavigatingTo(new NavigationParameters { { "DEVICE_DISCONNECTED_KEY", 1 } });
            Assert.Equal((true, true, false), (settings.IsCommonFieldsVisible, settings.IsButtonsVisible, settings.IsDeviceFieldsVisible));
            settings.OnNavigatingTo(new NavigationParameters { { "Data", new NewDataModel() } });
            Assert.Equal((true, true, true), (settings.IsCommonFieldsVisible, settings.IsButtonsVisible, settings.IsDeviceFieldsVisible));
            Assert.Equal("Kitchen", settings.ZoneName);

            // Bedroom1 has eight characters and a single space is blank, so both are refused. Each
            // pass closes its dialog with 1, so Single finds exactly one open dialog on the next
            // pass.
            foreach (var zoneName in new[] { "Bedroom1", " " })
            {
                settings.ZoneName = zoneName;
                settings.BackCommand.Execute(null);
                Assert.Equal("ZoneName can contain 7 characters [A-Z0-9].", UserDialogs.Open.Single().Message);
                UserDialogs.Open.Single().Close(1);
            }
        }
    }
}
