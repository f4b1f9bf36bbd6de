// Stand-in for Plugin.BLE: the adapter, devices, services and characteristics the app calls,
// over the thermostat stand-in (Thermostats.cs) instead of a Bluetooth radio.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Thermostats;

namespace Plugin.BLE.Abstractions
{
    public enum DeviceState { Disconnected, Connecting, Connected }

    public enum AdvertisementRecordType { UuidsComplete128Bit = 0x07, ManufacturerSpecificData = 0xFF }

    /// <summary>
    /// This stub declares the enum with no members, while Plugin.BLE's ConnectionInterval has
    /// Normal, High and Low.
    /// </summary>
    public enum ConnectionInterval { }

    public class AdvertisementRecord
    {
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        public AdvertisementRecordType Type { get; }
        public byte[] Data { get; }
    }

    /// <summary>
    /// This stub leaves the class empty, so no connection options reach ConnectToDeviceAsync, while
    /// Plugin.BLE's ConnectParameters carries settings such as auto-connect.
    /// </summary>
    public class ConnectParameters
    {
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class CharacteristicReadException : Exception
    {
        public CharacteristicReadException(string message) : base(message) { }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface ICharacteristic
    {
        Task<byte[]> ReadAsync();
        Task<bool> WriteAsync(byte[] data);
    }

    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
        Task<IList<ICharacteristic>> GetCharacteristicsAsync();
    }

    public interface IDevice : IDisposable
    {
        Guid Id { get; }
        string Name { get; }
        DeviceState State { get; }
        IList<AdvertisementRecord> AdvertisementRecords { get; }
        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        bool IsScanning { get; }
        Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default);
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = null, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
    }
}

namespace Plugin.BLE
{
    public class BluetoothLE
    {
        /// <summary>
        /// This stub fixes it at true, while Plugin.BLE reports whether the platform has Bluetooth
        /// LE support.
        /// </summary>
        public bool IsAvailable => true;

        /// <summary>Switched by the stand-in screen's "bluetooth on|off".</summary>
        public bool IsOn { get; set; } = true;

        public Adapter Adapter { get; } = new Adapter();
    }

    public static class CrossBluetoothLE
    {
        public static BluetoothLE Current { get; } = new BluetoothLE();
    }

    /// <summary>
    /// A scan reports each thermostat in reach that advertises one of the asked services, once,
    /// until it is cancelled or ScanTimeout passes. Connections are to thermostats in reach only.
    /// </summary>
    public class Adapter : IAdapter
    {
        readonly Dictionary<Guid, ThermostatDevice> _devices = new Dictionary<Guid, ThermostatDevice>();
        CancellationTokenSource _scanCancel;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public bool IsScanning { get; private set; }

        public int ScanTimeout { get; set; } = 10000;

        internal ThermostatDevice DeviceFor(Thermostat thermostat)
        {
            lock (_devices)
            {
                if (!_devices.TryGetValue(thermostat.Id, out var device))
                    _devices[thermostat.Id] = device = new ThermostatDevice(thermostat.Id);
                return device;
            }
        }

        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            _scanCancel = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var token = _scanCancel.Token;
            var seen = new HashSet<Guid>();
            var end = DateTime.UtcNow.AddMilliseconds(ScanTimeout);
            IsScanning = true;
            try
            {
                while (!token.IsCancellationRequested && DateTime.UtcNow < end)
                {
                    if (CrossBluetoothLE.Current.IsOn)
                    {
                        foreach (var thermostat in ThermostatStore.All.Where(t => t.InReach && (serviceUuids == null || serviceUuids.Contains(Thermostat.ServiceId))))
                        {
                            var device = DeviceFor(thermostat);
                            if (token.IsCancellationRequested || !seen.Add(thermostat.Id) || (deviceFilter != null && !deviceFilter(device))) continue;
                            DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                        }
                    }
                    try { await Task.Delay(200, token); } catch (OperationCanceledException) { }
                }
            }
            finally
            {
                IsScanning = false;
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            _scanCancel?.Cancel();
            IsScanning = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The stub connects at once and ignores connectParameters and cancellationToken. A failure
        /// faults the task with a plain Exception, where Plugin.BLE throws
        /// DeviceConnectionException.
        /// </summary>
        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = null, CancellationToken cancellationToken = default)
        {
            var thermostat = ThermostatStore.Find(device.Id);
            if (!CrossBluetoothLE.Current.IsOn || thermostat == null || !thermostat.InReach)
                return Task.FromException(new Exception($"Device {device.Id} is out of reach."));
            ((ThermostatDevice)device).Connected = true;
            ThermostatStore.Update(device.Id, t =>
            {
                if (t.Pairing) t.Paired = true;
                t.Pairing = false;
            });
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (device is ThermostatDevice own) own.Connected = false;
            return Task.CompletedTask;
        }
    }

    public class ThermostatDevice : IDevice
    {
        internal ThermostatDevice(Guid id)
        {
            Id = id;
        }

        internal bool Connected;

        Thermostat Thermostat => ThermostatStore.Find(Id);

        public Guid Id { get; }

        public string Name => Thermostat?.ZoneName;

        /// <summary>A connected thermostat that goes out of reach, or Bluetooth switched off, drops to Disconnected.</summary>
        public DeviceState State
        {
            get
            {
                var thermostat = Thermostat;
                if (Connected && (thermostat == null || !thermostat.InReach || !CrossBluetoothLE.Current.IsOn))
                    Connected = false;
                return Connected ? DeviceState.Connected : DeviceState.Disconnected;
            }
        }

        public IList<AdvertisementRecord> AdvertisementRecords => Thermostat?.Advertisement() ?? new List<AdvertisementRecord>();

        public void Dispose() => Connected = false;

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            if (State != DeviceState.Connected) return Task.FromException<IService>(new Exception($"Device {Id} is not connected."));
            return Task.FromResult<IService>(id == Thermostat.ServiceId ? new Service(this) : null);
        }
    }

    class Service : IService
    {
        readonly ThermostatDevice _device;

        public Service(ThermostatDevice device)
        {
            _device = device;
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id) =>
            Task.FromResult<ICharacteristic>(Thermostat.Characteristics.Contains(id) ? new Characteristic(_device, id) : null);

        public Task<IList<ICharacteristic>> GetCharacteristicsAsync() =>
            Task.FromResult<IList<ICharacteristic>>(Thermostat.Characteristics.Select(id => (ICharacteristic)new Characteristic(_device, id)).ToList());
    }

    class Characteristic : ICharacteristic
    {
        readonly ThermostatDevice _device;

        public Characteristic(ThermostatDevice device, Guid id)
        {
            _device = device;
            Id = id;
        }

        public Guid Id { get; }

        public Task<byte[]> ReadAsync()
        {
            // The stub throws from the call itself, not through the returned task, unlike the
            // library's async ReadAsync, so a caller sees it before any await.
            if (_device.State != DeviceState.Connected) throw new CharacteristicReadException($"Device {_device.Id} is not connected.");
            return Task.FromResult(ThermostatStore.Find(_device.Id).Read(Id));
        }

        public Task<bool> WriteAsync(byte[] data)
        {
            if (_device.State != DeviceState.Connected) return Task.FromResult(false);
            ThermostatStore.Update(_device.Id, t => t.Write(Id, data));
            return Task.FromResult(true);
        }
    }
}
