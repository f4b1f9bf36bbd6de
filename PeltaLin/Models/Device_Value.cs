/*
 * A bindable model of one thermostat zone that views bind to. Raw values from the device are
 * stored as strings or numbers: zone name, temperatures in Fahrenheit, mode, LED, fan speed, error
 * code and software version. Read-only properties are derived from them: range flags, temperatures
 * in the chosen scale, icons, error text and visibility. Since derived properties have no setters,
 * each raw setter raises notifications for the derived properties that read it. The temperature
 * scale is read from app settings on every access, so callers must call RefreshTemperatures after
 * the scale changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeltaLin.Resources;
using PeltaLin.Services;
using PeltaLin.Utils;
using Newtonsoft.Json;
using Prism.Mvvm;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

namespace PeltaLin.Models
{



    public class Device_Value : BindableBase
    {
        // This is a global objects variables Values that need to be read and set between viewmodels
        private bool _deviceInRange;
        private bool _deviceNotInRange;

        /// <summary>
        /// The getter ignores the backing field and derives its answer from ZoneName and Retries.
        /// Assigning only stores the value and raises a notification when it differs from the last
        /// assigned one.
        /// </summary>
        public bool DeviceInRange {
            get {
                if (String.IsNullOrEmpty(ZoneName)) {
                    return false;
                }
                // Example: with a zone name set, Retries 4 gives true and Retries 5 gives false.
                if (Retries >= 5) {
                    return false;
                }
                return true;
            }
            set {
                if (_deviceInRange != value) {
                    SetProperty(ref _deviceInRange, value);
                }
            }
        }

        /// <summary>
        /// Always the opposite of DeviceInRange. Retries and ZoneName raise the notification for
        /// both.
        /// </summary>
        public bool DeviceNotInRange {
            get {
                return !DeviceInRange;
            }
            set {
                if (_deviceNotInRange != value) {
                    SetProperty(ref _deviceNotInRange, value);
                }
            }
        }
        /// <summary>
        /// Plain auto-property: changing it raises no PropertyChanged, so bindings will not see
        /// updates.
        /// </summary>
        public bool IsManualSelected { get; set; } = false;
        private string _zoneName;
        private string _termostatId;
        private string _currentTemperature;
        private string _setTemperatureF;
        private string _ledOnOff;
        private string _ledBrightness;
        private string _fanSpeed;
        private int _errorCode;
        /// <summary>
        /// Public field: writing it directly bypasses the Retries setter and raises no notification
        /// for Retries or the range flags.
        /// </summary>
        public short _retries ;
        private string _currentMode = string.Empty;
        private string _swVersion;
        /// <summary>
        /// Plain fields that start empty; assigning them raises no notification.
        /// </summary>
        public string ZoneName_Read = "";
        public string SetTemperature_Read = "";
        public string CurrentMode_Read = "";
        public string ledOnOff_Read = "";
        public string ledBrightness_Read = "";
        public string fanSpeed_Read = "";
        /// <summary>
        /// Appended to both formatted temperatures.
        /// </summary>
        public const String ENDING_TEMPERATURE = "°";

        public string ZoneName
        {
            get { return _zoneName; }
            set
            {
                // Null is ignored, so ZoneName cannot be reset to null; an empty string is what
                // makes DeviceInRange false.
                if (value !=null)
                {
                    if (_zoneName != value)
                    {
                        SetProperty(ref _zoneName, value);
                        // The range flags read ZoneName but have no notifications of their own, so
                        // they are raised here.
                        RaisePropertyChanged(nameof(DeviceInRange));
                        RaisePropertyChanged(nameof(DeviceNotInRange));
                    }
                }
            }
        }

        public string TermostatId
        {
            get { return _termostatId; }
            set
            {
                if (value != null)
                {
                    if (_termostatId != value)
                    {
                        SetProperty(ref _termostatId, value);
                    }
                }
            }
        }

        public string CurrentTemperature
        {
            get { return _currentTemperature; }
            set
            {
                // Null is ignored; the formatted text is raised on every non-null assignment,
                // while SetProperty raises CurrentTemperature only on a real change.
                if (value != null)
                {
                    SetProperty(ref _currentTemperature, value);
                    RaisePropertyChanged("CurrentTemperatureFormatted");
                }
            }
        }

        public string CurrentTemperatureFormatted
        {
            // The reading is kept in Fahrenheit. In Celsius, integer math computes doubled Celsius
            // and halves it with the +1 rounding half up: 72 gives (40*10/9 = 44, +1 = 45) / 2 =
            // 22, shown as "22°". In Fahrenheit, the raw string is shown as is.
            get { return (SelectedTempScale == Constants.TEMP_SCALE_C ? Convert.ToString(((Convert.ToInt32(CurrentTemperature) - 32) * 10 / 9 + 1 ) / 2) : CurrentTemperature) + ENDING_TEMPERATURE; }
        }
        public string SetTemperature
        {
            // Same Fahrenheit-to-Celsius rounding as CurrentTemperatureFormatted, applied to the
            // stored Fahrenheit set point; for example, 70 reads as "21" in Celsius.
            get { return SelectedTempScale == Constants.TEMP_SCALE_C ? Convert.ToString(((Convert.ToInt32(_setTemperatureF)-32)* 10 / 9 + 1)/2) : _setTemperatureF; }
            set
            {
                if (value!=null)
                {
                    // Celsius input is turned back into Fahrenheit before storing, so the backing
                    // field is always Fahrenheit. Example: 22 gives (396/5 = 79, +1 = 80) / 2 =
                    // 40, + 32 = "72", and 72 converts back to 22.
                    if (SelectedTempScale == Constants.TEMP_SCALE_C)
                    {
                        value = Convert.ToString((Convert.ToInt32(value) * 18/5 + 1) / 2 + 32);
                    }
                    SetProperty(ref _setTemperatureF, value);
                    RaisePropertyChanged("SetTemperatureFormatted");
                    RaisePropertyChanged("SetTemperature");
                }
            }
        }
        /// <summary>
        /// Raw Fahrenheit access that writes the same field as SetTemperature without any
        /// conversion, whatever the selected scale.
        /// </summary>
        public string SetTemperatureF
        {
            get { return _setTemperatureF; }
            set
            {
                if (value != null)
                {
                    SetProperty(ref _setTemperatureF, value);
                    RaisePropertyChanged("SetTemperatureFormatted");
                    RaisePropertyChanged("SetTemperature");
                }
            }
        }
        public string SetTemperatureFormatted
        {
            // Example: a stored 72 reads as "72°" in Fahrenheit or "22°" in Celsius.
            get { return SetTemperature + ENDING_TEMPERATURE; }


        }
        public string CurrentMode
        {
            get
            {
                return _currentMode;
            }
            set
            {
                // A null mode keeps the current one and raises nothing, so a picker that clears
                // its selection does not write back into the mode.
                if (value != null)
                {
                    // Written straight to the field, so the mode notifications in OnModeUpdated
                    // are raised even when the mode is unchanged.
                    _currentMode = value;
                    // Entering sleep forces the fan speed to the Low description; because this
                    // goes through the fanSpeed setter, the fan icons are raised too.
                    if (IsSleepMode)
                    {
                        fanSpeed = EnumExtensions.Description(FanType.Low);
                    }
                    OnModeUpdated();
                }
            }
        }
        /// <summary>
        /// Raises every property derived from the mode; a new mode-dependent property must be added
        /// here, or its bindings will not refresh.
        /// </summary>
        void OnModeUpdated()
        {
            RaisePropertyChanged("CurrentMode");
            RaisePropertyChanged("ModeIcon");
            RaisePropertyChanged("IsOffMode");
            RaisePropertyChanged("IsFanDisabled");
            RaisePropertyChanged("IsFanEnabled");
            RaisePropertyChanged("IsSleepMode");
            RaisePropertyChanged("IsManualMode");
        }
        /// <summary>
        /// Unlike the CurrentMode setter, this accepts null and never changes the fan speed, even
        /// for sleep mode.
        /// </summary>
        public void SetMode(string value)
        {

            _currentMode = value;
            OnModeUpdated();
        }
        public string ledOnOff
        {
            get { return _ledOnOff; }
            set
            {

                // Unlike most setters here, null is accepted and stored.
                if (_ledOnOff != value)
                {
                    SetProperty(ref _ledOnOff, value);
                    RaisePropertyChanged("LedOnOffFormatted");
                }

            }
        }

        public bool LedOnOffFormatted
        {
            get
            {
                // int.Parse throws on non-numeric text. Any positive number reads as on; zero, a
                // negative number or an empty value reads as off. Setting writes "1" or "0".
                if (!string.IsNullOrEmpty(ledOnOff))
                {
                    if (int.Parse(ledOnOff) > 0)
                        return true;
                    else
                        return false;
                } else
                    return false;


            }
            set { ledOnOff = (value ? "1" : "0"); }
        }
        public string ledBrightness
        {
            get { return _ledBrightness; }
            set
            {
                if (_ledBrightness != value)
                {
                    SetProperty(ref _ledBrightness, value);
                    RaisePropertyChanged(nameof(LedBrightnessFormatted));
                }


            }
        }
        public double LedBrightnessFormatted
        {
            get
            {
                // An empty or null brightness reads as 0; non-numeric text makes double.Parse
                // throw.
                if (!String.IsNullOrEmpty(ledBrightness))
                {
                    return double.Parse(ledBrightness);
                }
                return 0;
                    
            }
            // Math.Round rounds halves to even, so 2.5 is stored as "2" and 3.5 as "4".
            set { ledBrightness = Math.Round(value).ToString(); }
        }
        public String fanSpeed
        {
            get
            {
                return _fanSpeed;
            }
            set
            {
                

                // Null is ignored and raises nothing; any other assignment raises the fan
                // notifications, even when nothing changed.
                if (value != null)
                {
                    if (_fanSpeed != value)
                    {
                        _fanSpeed = value;
                    }
                    
                    RaisePropertyChanged("fanSpeed");
                    RaisePropertyChanged("FanIcon");
                    RaisePropertyChanged("FanDisabledIcon");
                }
               
            }
        }
        public bool IsOffMode
        {
            // Exact, case-sensitive comparison against the enum description, unlike ModeIcon,
            // which lowercases the mode.
            get => EnumExtensions.Description(ModeType.Off) == CurrentMode;
        }
        public bool IsSleepMode => EnumExtensions.Description(ModeType.SLEEP) == CurrentMode;
        public bool IsManualMode => EnumExtensions.Description(ModeType.MANUAL) == CurrentMode;
        public bool IsFanDisabled
        {
            get
            {
                // True in the off, auto, manual and sleep modes; any other mode value leaves the
                // fan enabled.
                return new ModeType[] { ModeType.Off, ModeType.AUTO, ModeType.MANUAL, ModeType.SLEEP }.Any(s => EnumExtensions.Description(s) == CurrentMode) || IsOffMode || IsSleepMode || IsManualMode;
            }
        }
        public bool IsFanEnabled => !IsFanDisabled;
        public ImageSource ModeIcon

        {
            get
            {
                // Matching is case-insensitive, so "Cool" and "cool" both give cool.png; an empty
                // or unrecognised mode shows off.png.
                if (!String.IsNullOrEmpty(CurrentMode))
                {
                    if (CurrentMode.ToLower() == "heat")
                    {
                        return ImageSource.FromFile("heat.png");
                    }
                    if (CurrentMode.ToLower() == "cool")
                    {
                        return ImageSource.FromFile("cool.png");
                    }
                    if (CurrentMode.ToLower() == "auto")
                    {  
                        return ImageSource.FromFile("auto.png");
                    }
                    if (CurrentMode.ToLower() == "fan")
                    {
                        return ImageSource.FromFile("fan.png");
                    }
                    if (CurrentMode.ToLower() == "sleep")
                    {
                        return ImageSource.FromFile("sleep.png");
                    }
                    if (CurrentMode.ToLower() == "manual")
                    {
                        return ImageSource.FromFile("manual.png");
                    }             
                    return ImageSource.FromFile("off.png");
                }
                return ImageSource.FromFile("off.png");
            }
        }

        /// <summary>
        /// Plain lists with no change notification; replacing them does not refresh bindings.
        /// </summary>
        public List<string> ModesList { get; set; }
        public List<string> FanList { get; set; }
        /// <summary>
        /// Built fresh on each read: 10–32 in Celsius, 50–90 in Fahrenheit. Through the
        /// SetTemperature conversion, the ends map onto each other: 10 gives 50 and 32 gives 90.
        /// </summary>
        public IList<string> TemperatureList => SelectedTempScale == Constants.TEMP_SCALE_C ? new List<String>() {  "10", "11", "12", "13", "14", "15", "16", "17", "18", "19", "20", "21", "22", "23", "24", "25", "26", "27", "28", "29", "30", "31", "32" } : new List<String>() {  "50", "51", "52", "53", "54", "55", "56", "57", "58", "59", "60", "61", "62", "63", "64", "65", "66", "67", "68", "69", "70", "71", "72", "73", "74", "75", "76", "77", "78", "79", "80", "81","82", "83","84","85","86","87","88","89","90"};
        public string SelectedTempScale
        {
            get
            {
                // Read from settings on every access, and no notification is raised when the
                // setting changes. Any stored value other than the Fahrenheit constant falls back
                // to Celsius.
                string scale = CrossSettings.Current.GetValueOrDefault(Constants.TEMP_SCALE_KEY, Constants.DEFAULT_TEMP_SCALE);
                if (scale != Constants.TEMP_SCALE_F)
                {
                    scale = Constants.TEMP_SCALE_C;
                }
                return scale;
            }
        }
        public int errorCode
        {
            get { return _errorCode; }
            set
            {
                if (_errorCode != value)
                {
                    SetProperty(ref _errorCode, value);
                    // The icon visibility is the only derived property raised here.
                    RaisePropertyChanged("ErrorIconVisibility");
                    
                }
            }
        }
        public Int16 Retries {
            get { return _retries; }
            set {
                if (_retries != value) {
                    SetProperty(ref _retries, value);
                    RaisePropertyChanged(nameof(Retries));
                    // The range flags read Retries, so they are raised with it.
                    RaisePropertyChanged(nameof(DeviceInRange));
                    RaisePropertyChanged(nameof(DeviceNotInRange));
                }
            }
        }
        public bool ErrorIconVisibility
        {
            get
            {
                // True only for the three faulty-sensor codes, the same ones ErrorText gives a
                // message for.
                if (errorCode == (int)ErrorType.FAULTY_ROOM_TEMPERATURE_SENSOR)
                {
                    return true;
                    
                }
               
                else
                if (errorCode == (int)ErrorType.FAULTY_OUTDOOR_TEMPERATURE_SENSOR)
                {
                    return true;
                    
                }
                else
                if (errorCode == (int)ErrorType.FAULTY_INDOOR_TEMPERATURE_SENSOR)
                {
                    return true;
                    
                }
  
                return false;
            }
        }
        public string ErrorText
        {
            get
            {
                if (errorCode == (int)ErrorType.FAULTY_ROOM_TEMPERATURE_SENSOR)
                {
                    return Strings.FAULTY_ROOM_TEMPERATURE_SENSOR;

                }

                else
                if (errorCode == (int)ErrorType.FAULTY_OUTDOOR_TEMPERATURE_SENSOR)
                {
                    return Strings.FAULTY_OUTDOOR_TEMPERATURE_SENSOR;
                }
                else
                if (errorCode == (int)ErrorType.FAULTY_INDOOR_TEMPERATURE_SENSOR)
                {
                    return Strings.FAULTY_INDOOR_TEMPERATURE_SENSOR;

                }

                // Any other error code, including 0, gives an empty text.
                return string.Empty;
            }
        }
        public ImageSource FanIcon

        {
            get
            {
                // The order of checks decides the result: "high" is tested before "medium", "low"
                // and "off", so a speed containing several of these takes the first match. Auto
                // variants are used only in cool mode; for example, "Auto High" gives autohigh.png
                // in cool and fan.png otherwise. Text matching none of them gives no image.
                if (!String.IsNullOrEmpty(fanSpeed))
                {
                    if (fanSpeed.ToLower().Contains("high"))
                    {
                        if (fanSpeed.ToLower().Contains("auto") && EnumExtensions.Description(ModeType.COOL) == CurrentMode)
                        {
                            return ImageSource.FromFile("autohigh.png");
                        }
                        return ImageSource.FromFile("fan.png");
                    }
                    if (fanSpeed.ToLower().Contains("medium"))
                    {
                        if (fanSpeed.ToLower().Contains("auto") && EnumExtensions.Description(ModeType.COOL) == CurrentMode)
                        {
                            return ImageSource.FromFile("automedium.png");
                        }
                        return ImageSource.FromFile("medium.png");
                    }
                    if (fanSpeed.ToLower().Contains("low"))
                    {
                        if (fanSpeed.ToLower().Contains("auto") && EnumExtensions.Description(ModeType.COOL) == CurrentMode)
                        {
                            return ImageSource.FromFile("autolow.png");
                        }
                        return ImageSource.FromFile("low.png");
                    }
                    if (fanSpeed.ToLower().Contains("off"))
                    {
                        return ImageSource.FromFile("fanoff.png");
                    }
               
                   
                }
                return null;
            }
        }
        /// <summary>
        /// In sleep mode this matches the Low fan speed that the CurrentMode setter forces.
        /// </summary>
        public ImageSource FanDisabledIcon => CurrentMode == EnumExtensions.Description(ModeType.SLEEP) ? ImageSource.FromFile("low.png") : ImageSource.FromFile("fanoff.png") ;
        public string swVersion
        {
            get { return _swVersion; }
            set
            {
                // SetProperty raises swVersion only on a change, but LightVisibility is raised on
                // every assignment.
                SetProperty(ref _swVersion, value);
                RaisePropertyChanged("LightVisibility");

            }
        }

        public bool LightVisibility
        {
            get
            {
                // int.Parse throws on non-numeric text. Example: "7" hides the light and "8" shows
                // it; null hides it.
                if (swVersion != null && int.Parse(swVersion) >7)
                {
                    return true;
                }
                return false;
            }
        }

        public string IdDeviceBLE { get; set; }

        /// <summary>
        /// Call this after the temperature scale setting changes, since these values read the
        /// setting on every access and nothing else raises them.
        /// </summary>
        public void RefreshTemperatures()
        {
            RaisePropertyChanged("TemperatureList");
            RaisePropertyChanged("CurrentTemperatureFormatted");
            RaisePropertyChanged("SetTemperatureFormatted");
            RaisePropertyChanged("SetTemperature");
        }
       
    }
}
