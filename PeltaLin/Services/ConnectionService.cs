/*
 * Finds a Bluetooth LE device that advertises a fixed service UUID, connects to it, and registers
 * it with the data-access service. The constructor attaches one DeviceDiscovered handler.
 * ScanAndConnectDevicesAsync sets the shared fields (_addNew, _deviceId, _currentDevice and the
 * cancellation source) that this handler reads, and the handler cancels the scan once it picks a
 * matching device. When the scan ends or 15 seconds pass, a chosen device goes through
 * OnConnectCommandExecute to MakingConnectionAsync. That method runs ConnectDeviceAsync, then
 * PrepareChannelAsync, and calls SetItem only when both succeed. Errors on the connect path are
 * caught and returned as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using PeltaLin.Models;
using PeltaLin.Services.Connection;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.Settings;
using Xamarin.Forms;

namespace PeltaLin.Services
{
    public class ConnectionService : IConnectionService
    {
        /// <summary>
        /// Empty means the first device that advertises the expected pattern is accepted; otherwise
        /// only a device whose Id string equals this value is accepted.
        /// </summary>
        private string _deviceId;

        private readonly IAdapter _adapter;
        private readonly IDataAccessService _dataAccessService;
        private readonly IReadWriteDataService _readWriteDataService;

        private readonly IUserDialogs userDialogs;

        /// <summary>
        /// The same UUID is used as a string for GetServiceAsync and as the scan filter in
        /// _serviceIdGuid, so the two values must stay equal.
        /// </summary>
        private readonly string _serviceId = "6F746836-0B90-41D0-B456-D2B3D93817AA";
        private readonly Guid[] _serviceIdGuid = new Guid[] { Guid.Parse("6F746836-0B90-41D0-B456-D2B3D93817AA") };

        /// <summary>
        /// Written by the discovery handler during a scan and read by ScanAndConnectDevicesAsync
        /// after the scan; null means nothing was picked.
        /// </summary>
        private DeviceModel _currentDevice;
        /// <summary>
        /// Replaced for each scan. The handler cancels it to end scanning early, as soon as a
        /// device is chosen.
        /// </summary>
        private CancellationTokenSource _findDeviceCancellationTokenSource;
        /// <summary>
        /// Chooses which byte pattern the handler looks for in advertising data, and is set back to
        /// false after every scan.
        /// </summary>
        private bool _addNew;

        public ConnectionService(IAdapter adapter, IDataAccessService dataAccessService, IReadWriteDataService readWriteDataService)
        {
            _adapter = adapter;
            _dataAccessService = dataAccessService;
            _readWriteDataService = readWriteDataService;

            // The handler is attached only here, so each instance subscribes exactly once.
            StartAdapterScanning();
        }

        /// <summary>
        /// With addNew, the method waits in 100 ms steps for any running scan to finish. Without
        /// it, a running scan makes it return false at once.
        /// </summary>
        public async Task<bool> ScanAndConnectDevicesAsync(bool addNew, string deviceId = "")
        {
            if (addNew)
            {
                do
                {
                    await Task.Delay(100);
                } while (_adapter.IsScanning);
            }
            else
            {
                if (_adapter.IsScanning)
                {
                    return false;
                }
            }

            // These fields must be reset before scanning starts, because the handler reads them
            // while the scan runs.
            _currentDevice = null;
            _addNew = addNew;
            _deviceId = deviceId;

            _findDeviceCancellationTokenSource = new CancellationTokenSource();
            var scanTask = _adapter.StartScanningForDevicesAsync(_serviceIdGuid, null, false, _findDeviceCancellationTokenSource.Token);
            // Caps the search at 15 seconds. WhenAny does not stop the scan itself; the Cancel
            // calls below do.
            var countTask = Task.Delay(15000);

            await Task.WhenAny(scanTask, countTask);

            // The first two branches both mean no device was picked. Whatever status the scan ends
            // with, a non-null _currentDevice leads to the connect branch. For example, if the
            // handler picks a device at 3 s and cancels, the scan task ends early and the device
            // is connected.
            if (scanTask.Status != TaskStatus.RanToCompletion && _currentDevice == null)
            {
                _findDeviceCancellationTokenSource?.Cancel();
                _addNew = false;
                return false;
            }
            else if (scanTask.Status == TaskStatus.RanToCompletion && _currentDevice == null)
            {
                _findDeviceCancellationTokenSource?.Cancel();
                _addNew = false;
                return false;
            }
            else
            {
                _addNew = false;

                return await OnConnectCommandExecute(_currentDevice);
            }
        }

        /// <summary>
        /// A null device returns false without changing any state. The device is stored only when
        /// both the link and the service channel are ready.
        /// </summary>
        public async Task<bool> MakingConnectionAsync(DeviceModel device = null)
        {
            try
            {
                bool isConnected = false;
                bool isChannelConnected = false;

                if (device != null)
                {
                    _currentDevice = device;
                }

                if (device != null)
                {
                    isConnected = await ConnectDeviceAsync(device.Device);
                }

                if (isConnected && device != null)
                {
                    isChannelConnected = await PrepareChannelAsync(device.Device);
                }

                if (isConnected && isChannelConnected && device != null)
                {
                    // The device is stored as a new DeviceModel wrapping the same IDevice, under
                    // the zone name of the current device values.
                    _dataAccessService.SetItem(new DeviceModel(device.Device, null), _dataAccessService.CurrentDeviceValue.ZoneName);
                }

                return isConnected && isChannelConnected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private int CurrentDeviceIndex
        {
            // Persisted in the settings store under Constants.CURRENT_INDEX, with 0 when nothing
            // is stored.
            get => CrossSettings.Current.GetValueOrDefault(Constants.CURRENT_INDEX, 0);
            set => CrossSettings.Current.AddOrUpdateValue(Constants.CURRENT_INDEX, value);
        }

        private void StartAdapterScanning()
        {
            _adapter.DeviceDiscovered += (s, a) =>
            {
                // Only advertisement records of type 0xFF (manufacturer-specific data in BLE
                // advertising) are examined.
                if (a.Device.AdvertisementRecords.Any(x => (int)x.Type == 0xFF))
                {
                    var records = a.Device.AdvertisementRecords;
                    var have = false;
                    foreach (var item in records)
                    {
                        // BitConverter.ToString turns bytes into upper-case hex joined by hyphens,
                        // so the match always falls on byte boundaries. For example, the bytes 01
                        // FF FF 00 become "01-FF-FF-00", which contains "FF-FF-00".
                        have |= ((int)item.Type == 0xFF) && BitConverter.ToString(item.Data).Contains(_addNew ? "FF-FF-AA" : "FF-FF-00");
                    }

                    if (have)
                    {
                        if (string.IsNullOrEmpty(_deviceId))
                        {
                            // With no target id, an already picked device is replaced only if it
                            // is Connected. The scan is cancelled in either case.
                            if (_currentDevice == null || _currentDevice.Device.State == DeviceState.Connected)
                            {
                                _currentDevice = new DeviceModel(a.Device, null);
                                ReadAdvertisingRecord(a.Device);
                            }
                            _findDeviceCancellationTokenSource?.Cancel();
                        }
                        else
                        {
                            // With a target id, other matching devices are ignored and the scan
                            // keeps running until this id is seen or the 15 s limit ends it.
                            if (_deviceId == a.Device.Id.ToString())
                            {
                                _currentDevice = new DeviceModel(a.Device, null);
                                ReadAdvertisingRecord(a.Device);
                                _findDeviceCancellationTokenSource?.Cancel();
                            }
                        }
                    }
                }
            };
        }

        private bool ReadAdvertisingRecord(IDevice device)
        {
            return false;
        }

        /// <summary>
        /// Scanning is stopped before connecting, so the adapter is not scanning and connecting at
        /// once.
        /// </summary>
        private async Task<bool> OnConnectCommandExecute(DeviceModel device)
        {
            try
            {
                if (_adapter.IsScanning)
                {
                    await _adapter.StopScanningForDevicesAsync();
                }

                // A device still connecting is reported as success without a second connect. One
                // still connected from before (such as a thermostat selected again) goes through
                // MakingConnectionAsync, so that it is put back in the connected list.
                if (_currentDevice == null || _currentDevice.Device.State == DeviceState.Connecting)
                {
                    return true;
                }

                return await MakingConnectionAsync(_currentDevice);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The service is requested at most six times. Count goes 1 to 6 over the attempts, and on
        /// the seventh pass count &gt; 5 disconnects the device and throws. Each attempt waits 5 s.
        /// On iOS the first attempt waits 45 s and later attempts wait 2 s.
        /// </summary>
        private async Task<bool> PrepareChannelAsync(IDevice device)
        {
            var isCreateChannel = false;

            try
            {
                IService service = null;
                var count = 0;
                do
                {
                    if (count > 5)
                    {
                        if (device != null && device.State == DeviceState.Connected)
                        {
                            await _adapter.DisconnectDeviceAsync(device);
                        }
                        throw new Exception($"Exception: Number of attempts to create service is failed!");
                    }
                    count++;

                    var cancelTokenSource = new CancellationTokenSource();
                    var serviceTask = device.GetServiceAsync(Guid.Parse(_serviceId), cancelTokenSource.Token);
                    var countTask = Task.Delay(5000);
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        countTask = Task.Delay(count == 1 ? 45000 : 2000);
                    }

                    await Task.WhenAny(serviceTask, countTask);

                    // A timed-out request is cancelled and the loop tries again, because service
                    // is still null.
                    if (serviceTask.Status != TaskStatus.RanToCompletion)
                    {
                        cancelTokenSource?.Cancel();
                    }
                    else
                    {
                        service = serviceTask.Result;
                    }
                } while (service == null);

                // The characteristics are fetched only to check that the service exposes at least
                // one.
                IList<ICharacteristic> characteristics = await service.GetCharacteristicsAsync();
                if (characteristics == null || characteristics.Count == 0)
                {
                    throw new Exception("Characteristics not found(");
                }

                // An existing entry for this device id is left as it is. IdNumber is the
                // connected-list count before SetItem runs, which matches the position the device
                // takes if SetItem then appends it.
                if (!_dataAccessService.Characteristics.ContainsKey(device.Id.ToString()))
                {
                    _dataAccessService.Characteristics.Add(device.Id.ToString(),
                            new CharacteristicModel
                            {
                                IdNumber = _dataAccessService.ConnectedDeviceList.Count,
                                Device = device
                            });
                }
                isCreateChannel = true;
            }
            catch(Exception e)
            {
                // Any failure disconnects the device and rethrows. MakingConnectionAsync catches
                // the rethrown exception and returns false.
                await _adapter.DisconnectDeviceAsync(device);
                throw e;
            }
            return isCreateChannel;
        }

        private async Task<bool> ConnectDeviceAsync(IDevice device)
        {
            try
            {
                IDevice newDevice = null;
                var isConnected = false;

                // A device is refused if it is already in the connected list, still Connecting, or
                // if four or more devices are connected. A count of 3 passes and gives a fourth
                // device; a count of 4 fails.
                if (device != null
                    && _dataAccessService.ConnectedDeviceList.Count() <= 3
                    && !_dataAccessService.ConnectedDeviceList.Any(x => x.Device.Id == device.Id)
                    && device.State != DeviceState.Connecting)
                {
                    var cancelTokenSource = new CancellationTokenSource();
                    var connectTask = _adapter.ConnectToDeviceAsync(device, new ConnectParameters(),
                        cancelTokenSource.Token);
                    // The connect attempt is given 6 seconds. If it has not completed by then, it
                    // is cancelled and the device is disconnected.
                    var countTask = Task.Delay(6000);

                    await Task.WhenAny(connectTask, countTask);

                    if (connectTask.Status != TaskStatus.RanToCompletion)
                    {
                        cancelTokenSource?.Cancel();
                        await _adapter.DisconnectDeviceAsync(device);
                    }
                    else
                    {
                        newDevice = device;
                    }

                    // newDevice is set only when the connect task ran to completion, so
                    // isConnected reflects that case alone.
                    if (newDevice != null)
                    {
                        isConnected = true;
                    }
                    else
                    {
                        await _adapter.DisconnectDeviceAsync(device);
                    }
                }
                else
                {
                    isConnected = false;
                }

                return isConnected;
            }
            catch (Plugin.BLE.Abstractions.Exceptions.CharacteristicReadException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
