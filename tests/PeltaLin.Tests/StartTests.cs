/*
 * Starts the app end to end and checks what the first screens show and do. Launch starts it with
 * no thermostat stored, and LaunchPaired starts it with the given thermostats stored. Steps go
 * through Do as text commands, with targets taken from WaitForScreen or NumberOf, and Screen holds
 * what is shown as text. App objects such as pages, pickers and services are read through Invoke.
 */
using System.Linq;
using Android.Graphics.Drawables;
using PeltaLin.CustomControlls;
using Plugin.BLE;
using Plugin.BLE.Thermostats;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace PeltaLin.Tests
{
    /// <summary>The app started through SplashActivity and MainActivity on the Android stand-in.</summary>
    public class StartTests : Phone
    {
        [Fact]
        public void LaunchWithNoStoredThermostatShowsTheStartPage()
        {
            Launch();
            Assert.Contains("Add Termostat", Screen);
            // The current page must be StartPageView itself, not a NavigationPage wrapped around
            // it.
            Assert.IsType<PeltaLin.Views.StartPageView>(Invoke(() => Platform.CurrentPage));
        }

        [Fact]
        public void LaunchWithAStoredThermostatShowsTheMainScreenAndReconnectsIt()
        {
            // The stored HEAT thermostat is reconnected with no pairing step, and its mode is
            // drawn with heat.png.
            LaunchPaired(new Thermostat { ZoneName = "Kitchen", Mode = "HEAT" });
            Assert.Contains("(heat.png)  Mode", Screen);
        }

        [Fact]
        public void StartPageSettingsOfferLanguageAndUnitOnlyAndKeepTheUnit()
        {
            Launch();
            Do($"tap {WaitForScreen("(SettingsIcon.png)")}");
            WaitForScreen("Temperature unit");
            // Opened from the start page, settings show the unit picker but neither the zone name
            // nor the delete button. Pick 2 is °F, and the choice lands in CrossSettings under
            // SelectedTempScale.
            Assert.DoesNotContain("Zone name", Screen);
            Assert.DoesNotContain("Delete Termostat", Screen);
            Do($"tap {NumberOf("picker: °C")}");
            Do("pick 2");
            WaitFor(() => CrossSettings.Current.GetValueOrDefault("SelectedTempScale", "") == "°F");
            Do($"tap {NumberOf("Back")}");
            WaitForScreen("Add Termostat");
        }

        [Fact]
        public void TermsOfUseLinkOpensItsAddress()
        {
            Launch();
            Do($"tap {WaitForScreen("Add Termostat")}");
            Do($"tap {WaitForScreen("Terms of use")}");
            // The terms link opens its address outside the app, so the wait is on
            // Screen.LastOpenedUri rather than on a page change.
            WaitFor(() => Xamarin.Forms.Platform.Android.Screen.LastOpenedUri?.ToString() == "http://www.climatevendor.example/terms-of-use");
        }

        [Fact]
        public void ResumeWithBluetoothOffShowsTheBluetoothAlertAndRestartsTheWorkers()
        {
            Launch();
            // Bluetooth is switched off while the app sleeps, so only the resume handling can
            // raise the alert.
            Do("sleep");
            Do("bluetooth off");
            Do("resume");
            WaitForScreen("Bluetooth is disabled: Bluetooth must be enabled, go to \"Settings\"");

            Do("sleep");
            Do("resume");
            // After a plain sleep and resume, the worker is checked ten times 250 ms apart, about
            // 2.5 s in all, so one that starts and then stops still fails.
            var workers = Invoke(() => App.Resolve<PeltaLin.Services.IBackgroundWorkService>());
            for (var i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(250);
                Assert.True(workers.DataWorkerRunning);
            }
        }

        [Fact]
        public void TheAndroidRenderersRunOnTheShownPages()
        {
            Launch();
            Do($"tap {WaitForScreen("Add Termostat")}");
            // Waiting for a positive HeightRequest on the AutoWebView checks that its renderer ran
            // on the shown page.
            var webView = Invoke(() => ((Page)Platform.CurrentPage).FindByName<AutoWebView>("webView"));
            WaitFor(() => webView.HeightRequest > 0);

            Do($"tap {WaitForScreen("(SettingsIcon.png)")}");
            WaitForScreen("picker: °C");
            // ElementAt(1) takes the second CPicker in the logical tree, the one whose list offers
            // °F. Its FocusAndroidVersion must have been set. Calling it opens the list, and after
            // pick 2 the index is 1 and focus is released.
            var picker = Invoke(() => Platform.CurrentPage.LogicalChildren.OfType<View>().SelectMany(Descendants).OfType<CPicker>().ElementAt(1));
            Assert.NotNull(picker.FocusAndroidVersion);
            // The lambda returns 0 only because Invoke expects a result.
            Invoke(() => { picker.FocusAndroidVersion(); return 0; });
            WaitForScreen("pick 2: °F");
            Do("pick 2");
            WaitFor(() => picker.SelectedIndex == 1);
            Assert.False(Invoke(() => picker.IsFocused));

            // The renderers are built directly on Forms.Context and given fresh elements. The
            // entry must get the textbox_normal drawable and the list view a ColorDrawable
            // selector.
            var entryRenderer = new PeltaLin.Droid.Renderers.CEntryRenderer(Forms.Context);
            Invoke(() => { entryRenderer.SetElement(new CEntry()); return 0; });
            Assert.Equal(PeltaLin.Droid.Resource.Drawable.textbox_normal, entryRenderer.Control.Background.ResourceId);

            var listRenderer = new PeltaLin.Droid.Renderers.NoSelectionListViewRenderer(Forms.Context);
            Invoke(() => { listRenderer.SetElement(new NoSelectionListView()); return 0; });
            Assert.IsType<ColorDrawable>(listRenderer.Control.Selector);
        }

        /// <summary>
        /// Yields the element itself first, then every logical descendant depth first. The cast to
        /// IElementController reaches LogicalChildren on any Element.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
    }
}
