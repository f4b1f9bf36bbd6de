/*
 * Two plain data holders with no logic or change notification. NewDataModel carries the same
 * device readings as Device_Value as simple properties, plus an IsCelsius string.
 * StorageDeviceModel carries an id, a name and a zone name.
 */
using System;
using Xamarin.Forms;

namespace PeltaLin.Models
{
    public class NewDataModel
    {
        public bool DeviceInRange { get; set; }
        public bool DeviceNotInRange { get; set; }
        public short Retries { get; set; }
        public string ZoneName { get; set; }
        public string ZoneName_Read { get; set; }
        public string TermostatId { get; set; }
        public string CurrentTemperature { get; set; }

        public string SetTemperature { get; set; }
        public string SetTemperatureF { get; set; }
        public string SetTemperature_Read { get; set; }

        public string CurrentMode { get; set; }
        public string CurrentMode_Read { get; set; }

        public string IsCelsius { get; set; }
        
        public int errorCode { get; set; }
        public string ledOnOff { get; set; }
        public string ledOnOff_Read { get; set; }
        public string ledBrightness { get; set; }
        public string ledBrightness_Read { get; set; }
        public string fanSpeed { get; set; }

        public string fanSpeed_Read { get; set; }
        public string swVersion { get; set; }
    }
    public class StorageDeviceModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ZoneName { get; set; }
        /// <summary>
        /// Ids shorter than 24 characters throw; otherwise the text from index 24 on is uppercased.
        /// A 36-character id shows its last 12 characters, and a null id shows empty.
        /// </summary>
        public string ShowShortId => Id != null ? Id.Substring(24).ToUpper() : "";
    }
}
