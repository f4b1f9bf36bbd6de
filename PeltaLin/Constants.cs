/*
 * Shared compile-time constants: scaling coefficients, string keys and markers, and the language
 * and temperature-scale defaults. Because they are const, their values are copied into each caller
 * when it is compiled.
 */
namespace PeltaLin
{
    public static class Constants
    {
        public const double DELTA_SCALE_COEF = 0.001;
        /// <summary>
        /// Equals NORMAL_SCALE_COEF minus 30 steps of DELTA_SCALE_COEF: 1.0 − 30 × 0.001 = 0.97.
        /// </summary>
        public const double MIN_SCALE_COEF = 0.97;
        public const double NORMAL_SCALE_COEF = 1.0;
        public const string LIST_PAGE_MARKER = "list_page";
        public const string DISCONNECTED_MARKER = "Disconnected";

        public const string CONNECTED_DEVICE_PARAMETRS_KEY = "ConnectedDevice";
        public const string DATA_PARAMETRS_KEY = "Data";
        public const string DEVICE_DISCONNECTED_KEY = "DEVICE_DISCONNECTED_KEY";
        public const string CURRENT_INDEX = "CurrentIndex";

        public const string DEFAULT_LANGUAGE = "en-US";
        public const string LANGUAGE_KEY = "SelectedLanguage";
        public const string TEMP_SCALE_KEY = "SelectedTempScale";
        public const string TEMP_SCALE_C = "°C";
        public const string TEMP_SCALE_F = "°F";
        /// <summary>
        /// Holds the same text as TEMP_SCALE_C, so changing one does not change the other.
        /// </summary>
        public const string DEFAULT_TEMP_SCALE = "°C";
    }
}
