// Device stand-in: the thermostats behind the Plugin.BLE stand-in. Each holds the values of the
// characteristics the app reads and writes and serves them as bytes. The list comes from the JSON
// file named by PELTALIN_THERMOSTATS (read again when the file changes, the app's writes saved back
// into it), or from a list handed to ThermostatStore.Use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions;

namespace Plugin.BLE.Thermostats
{
    public class Thermostat
    {
        public static readonly Guid ServiceId = Guid.Parse("6F746836-0B90-41D0-B456-D2B3D93817AA");
        static readonly Guid ZoneName_ = Guid.Parse("BEB89473-05FE-41A0-9896-2C082660F19A");
        static readonly Guid RoomTemperature_ = Guid.Parse("382B4008-084A-4158-B378-66674091B1E2");
        static readonly Guid SetPoint_ = Guid.Parse("09996813-FE7D-48CE-9B47-11634C80263C");
        static readonly Guid AvailableModes_ = Guid.Parse("0575CDB7-D448-4BFF-BC53-3B900D2A829F");
        static readonly Guid Mode_ = Guid.Parse("9230A9EF-347C-4645-8FD9-CBB830D714BF");
        static readonly Guid Celsius_ = Guid.Parse("3016E3FC-1DBB-455E-B268-80750E36C950");
        static readonly Guid UnitId_ = Guid.Parse("E21B2B2C-379E-4166-B835-C71EF7EADFDF");
        static readonly Guid ErrorBits_ = Guid.Parse("D63570E2-F9B4-4FD7-827B-79B7F3E864E3");
        static readonly Guid LedOnOff_ = Guid.Parse("08F8347A-9830-4241-9282-992D1DCC7AD1");
        static readonly Guid LedBrightness_ = Guid.Parse("27BC2E98-34D5-4D25-B134-F9A84A214CEB");
        static readonly Guid Fan_ = Guid.Parse("2FC800A0-C77C-4DCC-9F6A-9AA51B82EE00");
        static readonly Guid SwVersion_ = Guid.Parse("8CA95E2D-DAED-4B81-A91A-6EB46CB4FFAC");

        public static readonly Guid[] Characteristics =
        {
            ZoneName_, RoomTemperature_, SetPoint_, AvailableModes_, Mode_, Celsius_, UnitId_, ErrorBits_, LedOnOff_, LedBrightness_, Fan_, SwVersion_
        };

        public Guid Id { get; set; } = Guid.NewGuid();
        public bool InReach { get; set; } = true;
        /// <summary>Advertises FF FF AA while true; a connecting phone ends it.</summary>
        public bool Pairing { get; set; }
        /// <summary>Advertises FF FF 00 once a phone has connected to it.</summary>
        public bool Paired { get; set; }
        public string ZoneName { get; set; } = "";
        /// <summary>°F, one byte.</summary>
        public int RoomTemperature { get; set; } = 72;
        /// <summary>°F, one byte.</summary>
        public int SetPoint { get; set; } = 70;
        public int Celsius { get; set; } = 1;
        public int[] UnitId { get; set; } = { 0, 0, 0 };
        public string Mode { get; set; } = "OFF";
        public int AvailableModes { get; set; } = 0x7F;
        public string Fan { get; set; } = "LOW";
        /// <summary>Bit 0: room sensor, bit 1: outdoor sensor, bit 2: indoor sensor.</summary>
        public int ErrorBits { get; set; }
        public int LedOnOff { get; set; }
        /// <summary>Stored one above the brightness the app shows.</summary>
        public int LedBrightness { get; set; } = 1;
        public int SwVersion { get; set; } = 8;

        public IList<AdvertisementRecord> Advertisement()
        {
            var records = new List<AdvertisementRecord> { new AdvertisementRecord(AdvertisementRecordType.UuidsComplete128Bit, ServiceId.ToByteArray()) };
            if (Pairing || Paired)
                records.Add(new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, new byte[] { 0xFF, 0xFF, (byte)(Pairing ? 0xAA : 0x00) }));
            return records;
        }

        public byte[] Read(Guid characteristic)
        {
            if (characteristic == ZoneName_) return Encoding.UTF8.GetBytes(ZoneName);
            if (characteristic == Mode_) return Encoding.UTF8.GetBytes(Mode);
            if (characteristic == Fan_) return Encoding.UTF8.GetBytes(Fan);
            if (characteristic == UnitId_) return UnitId.Select(b => (byte)b).ToArray();
            return new[] { (byte)Numbers(characteristic).Get() };
        }

        public void Write(Guid characteristic, byte[] data)
        {
            if (characteristic == ZoneName_) ZoneName = Encoding.UTF8.GetString(data);
            else if (characteristic == Mode_) Mode = Encoding.UTF8.GetString(data);
            else if (characteristic == Fan_) Fan = Encoding.UTF8.GetString(data);
            else if (characteristic == UnitId_) UnitId = data.Select(b => (int)b).ToArray();
            else Numbers(characteristic).Set(data[0]);
        }

        (Func<int> Get, Action<int> Set) Numbers(Guid characteristic)
        {
            if (characteristic == RoomTemperature_) return (() => RoomTemperature, v => RoomTemperature = v);
            if (characteristic == SetPoint_) return (() => SetPoint, v => SetPoint = v);
            if (characteristic == AvailableModes_) return (() => AvailableModes, v => AvailableModes = v);
            if (characteristic == Celsius_) return (() => Celsius, v => Celsius = v);
            if (characteristic == ErrorBits_) return (() => ErrorBits, v => ErrorBits = v);
            if (characteristic == LedOnOff_) return (() => LedOnOff, v => LedOnOff = v);
            if (characteristic == LedBrightness_) return (() => LedBrightness, v => LedBrightness = v);
            if (characteristic == SwVersion_) return (() => SwVersion, v => SwVersion = v);
            throw new ArgumentException($"No characteristic {characteristic}");
        }
    }

    public static class ThermostatStore
    {
        static readonly object _lock = new object();
        static List<Thermostat> _list = new List<Thermostat>();
        static string _loadedPath;
        static DateTime _stamp;

        static string FilePath => Environment.GetEnvironmentVariable("PELTALIN_THERMOSTATS");

        public static IList<Thermostat> All
        {
            get
            {
                lock (_lock)
                {
                    Reload();
                    return _list.ToList();
                }
            }
        }

        public static Thermostat Find(Guid id) => All.FirstOrDefault(t => t.Id == id);

        /// <summary>Puts these thermostats around the phone, with no file behind them.</summary>
        public static void Use(IEnumerable<Thermostat> thermostats)
        {
            lock (_lock)
            {
                _list = thermostats.ToList();
                _loadedPath = null;
            }
        }

        public static void Update(Guid id, Action<Thermostat> change)
        {
            lock (_lock)
            {
                Reload();
                var thermostat = _list.FirstOrDefault(t => t.Id == id);
                if (thermostat == null) return;
                change(thermostat);
                var path = FilePath;
                if (path == null || path != _loadedPath) return;
                File.WriteAllText(path, JsonConvert.SerializeObject(_list, Formatting.Indented));
                _stamp = File.GetLastWriteTimeUtc(path);
            }
        }

        static void Reload()
        {
            var path = FilePath;
            if (path == null || !File.Exists(path)) return;
            var stamp = File.GetLastWriteTimeUtc(path);
            if (path == _loadedPath && stamp == _stamp) return;
            try
            {
                _list = JsonConvert.DeserializeObject<List<Thermostat>>(File.ReadAllText(path)) ?? new List<Thermostat>();
                _loadedPath = path;
                _stamp = stamp;
            }
            catch (Exception exception) when (exception is IOException || exception is JsonException)
            {
                // A file being edited is read again on the next look.
            }
        }
    }
}
