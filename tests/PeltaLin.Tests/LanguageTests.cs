/*
 * Picking Français in settings relabels the settings and start screens at once, and the language
 * then carries into a new launch.
 */
using Xunit;

namespace PeltaLin.Tests
{
    public class LanguageTests : Phone
    {
        [Fact]
        public void PickedLanguageChangesTheLabelsAndAppliesAtTheNextLaunch()
        {
            Launch();
            Do($"tap {WaitForScreen("(SettingsIcon.png)")}");
            Do($"tap {WaitForScreen("picker: English")}");
            WaitForScreen("pick 2: Français");
            Do("pick 2");
            WaitForScreen("Unité de température");
            Do($"tap {NumberOf("Retour")}");
            WaitForScreen("Ajouter un thermostat");

            // After a fresh Launch the start page and the terms page appear in French, so the
            // choice is kept beyond one run.
            Launch();
            Do($"tap {WaitForScreen("Ajouter un thermostat")}");
            WaitForScreen("Conditions d'utilisation");
        }
    }
}
