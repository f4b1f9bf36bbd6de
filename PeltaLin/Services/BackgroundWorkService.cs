/*
 * Runs two background polling loops, one pass per second, for the device chosen by a persisted
 * index into the stored device list. The connection loop scans for that device or reconnects it,
 * moves it to the lost-connection list when it drops, and raises InitialDeviceStatus once with the
 * first outcome. The data loop reads from the device through IReadWriteDataService while it is
 * connected and has a registered characteristic. Both loops share the device lists on
 * IDataAccessService and the two running flags. At the end of each pass, each loop restarts the
 * other if the other's flag is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeltaLin.Models;
using PeltaLin.Services.Connection;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime;
using Plugin.BLE.Abstractions;
using Plugin.Settings;
using Acr.UserDialogs;
using Device = Xamarin.Forms.Device;

namespace PeltaLin.Services
{
    public class BackgroundWorkService : IBackgroundWorkService
    {
        private readonly IReadWriteDataService _readWriteDataService;
        private readonly IDataAccessService _dataAccessService;
        private readonly IConnectionService _connectionService;

        /// <summary>
        /// Replaced on every start of the connection loop, so StopConnectionWorker cancels only the
        /// newest source, and the loop's exit check reads this field rather than its own token.
        /// </summary>
        private CancellationTokenSource _connectionCancelTokenSource;
        /// <summary>
        /// Replaced on every start of the data loop; each data loop keeps its own token and
        /// compares it with this field's token to tell whether a newer loop has taken over.
        /// </summary>
        private CancellationTokenSource _dataCancelTokenSource;

        /// <summary>
        /// Set once the first connection outcome has been reported and never cleared in this class,
        /// so InitialDeviceStatus fires at most once unless a caller resets the flag.
        /// </summary>
        public bool InitialDeviceStatusUpdated { get; set; }
        public event EventHandler<bool> InitialDeviceStatus;

        /// <summary>
        /// Each loop sets its own flag when it starts and clears it when it exits; the other loop
        /// reads the flag to decide whether to restart it.
        /// </summary>
        public bool DataWorkerRunning { get; set; }
        public bool ConnWorkerRunning { get; set; }

        public BackgroundWorkService(IReadWriteDataService readWriteDataService, IDataAccessService dataAccessService, IConnectionService connectionService)
        {
            _readWriteDataService = readWriteDataService;
            _dataAccessService = dataAccessService;
            _connectionService = connectionService;

            // Each new service instance starts with an empty lost-connection list, which replaces
            // any list the data service already held.
            _dataAccessService.LostConnectionDeviceList = new List<DeviceModel>();
        }

        public void OnStartBackGroundWork()
        {
            // Start our long running task and arm the continuation
            StartConnectionWorker();
            StartDataWorker();
        }

        public void OnStopBackGroundWork()
        {
            StopDataWorker();
            // Cleared at once instead of waiting for the loop to exit, so an immediate
            // OnStartBackGroundWork gets past StartDataWorker's guard; ConnWorkerRunning is left
            // for the connection loop to clear when it sees the cancellation.
            DataWorkerRunning = false;
            StopConnectionWorker();
        }

        /// <summary>
        /// Position of the active device in StorageConnectedDeviceList, persisted under
        /// CURRENT_INDEX with a default of 0 and shared with SettingsViewModel.CurrentIndex through
        /// the same key.
        /// </summary>
        public int CurrentDeviceIndex
        {
            get => CrossSettings.Current.GetValueOrDefault(Constants.CURRENT_INDEX, 0);
            set => CrossSettings.Current.AddOrUpdateValue(Constants.CURRENT_INDEX, value);
        }

        #region---DataWorker---
        /// <summary>
        /// Method to update data
        /// </summary>
        private async void StartDataWorker()
        {
            // A call made while a loop is live and has a token source is ignored.
            if (DataWorkerRunning && _dataCancelTokenSource != null) return;
            DataWorkerRunning = true;
            _dataCancelTokenSource = new CancellationTokenSource();
            var cancelToken = _dataCancelTokenSource.Token;

            // StartNew with an async lambda returns a task that finishes when the lambda reaches
            // its first await, so this await does not hold the caller for the life of the loop.
            await Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    try
                    {
                        // The delay comes before the cancellation check, so a stop takes effect up
                        // to one second later.
                        await Task.Delay(1000);
                        cancelToken.ThrowIfCancellationRequested();

                        if (_dataAccessService.ConnectedDeviceList.Count > 0
                        && _dataAccessService.StorageConnectedDeviceList.Count > 0)
                        {
                            // An index at or past the end of the list throws here; the general
                            // catch below ignores that error and the next pass tries again.
                            var currentDeviceFromStorage = _dataAccessService.StorageConnectedDeviceList[CurrentDeviceIndex];

                            var currentDevice = _dataAccessService.ConnectedDeviceList.FirstOrDefault(s => s.Id == currentDeviceFromStorage.Id);

                            if (currentDevice != null)
                            {
                                CharacteristicModel mChar = null;
                                // The device is read only when a characteristic is registered
                                // under its Id and the device reports Connected.
                                _dataAccessService.Characteristics.TryGetValue(currentDevice.Id, out mChar);

                                if (mChar != null && currentDevice.Device.State == Plugin.BLE.Abstractions.DeviceState.Connected)
                                {
                                    await _readWriteDataService.ReadDataAsync(currentDevice.Device, mChar.IdNumber, currentDevice.Id, "");
                                }
                            }
                        }

                    }
                    catch (OperationCanceledException)
                    {
                        // A loop replaced by a restart leaves the flag to the new loop.
                        if (cancelToken == _dataCancelTokenSource.Token) DataWorkerRunning = false;
                    }
                    catch (Exception ex)
                    {
                        // Only this error is handled: the current device is deleted and the index
                        // steps back by one (for example, 2 becomes 1) so it stays inside the
                        // shorter list; index 0 stays 0. All other errors are ignored.
                        if (ex.Message.Contains("Encryption is insufficient"))
                        {
                            UserDialogs.Instance.Alert("Pairing failed. Please try again.");
                            _dataAccessService.DeleteCompletly(CurrentDeviceIndex, false);
                            if (CurrentDeviceIndex != 0)
                            {
                                CurrentDeviceIndex -= 1;
                            }
                        }
                    }

                    // This loop's own token, so a loop stopped and replaced by a quick restart ends.
                    if (cancelToken.IsCancellationRequested)
                    {
                        if (cancelToken == _dataCancelTokenSource.Token) DataWorkerRunning = false;
                        return;
                    }

                    // Restarts the connection loop when it has exited.
                    if (!ConnWorkerRunning) StartConnectionWorker();
                }
            }, cancelToken);
        }

        private void StopDataWorker()
        {
            _dataCancelTokenSource?.Cancel();
        }
        #endregion

        #region---ConnectionWorker---

        /// <summary>
        /// Method for updating connection data
        /// </summary>
        private async void StartConnectionWorker()
        {
            // This guard checks only the flag, so a restart right after a stop is skipped until
            // the old loop clears the flag; the data loop then starts a new connection loop.
            if (ConnWorkerRunning) return;

            ConnWorkerRunning = true;

            _connectionCancelTokenSource = new CancellationTokenSource();
            var cancelToken = _connectionCancelTokenSource.Token;

            await Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    try
                    {
                        await Task.Delay(1000);
                        cancelToken.ThrowIfCancellationRequested();

                        StorageDeviceModel currentDeviceFromStorage = null;
                        if (_dataAccessService.StorageConnectedDeviceList.Count > 0)
                        {
                            // Indexes a copy of the stored list taken at this moment, not the
                            // shared collection.
                            var tempList = new List<StorageDeviceModel>(_dataAccessService.StorageConnectedDeviceList);
                            currentDeviceFromStorage = tempList[CurrentDeviceIndex];

                            // Searches both lists by the Bluetooth device Id as a string; a device
                            // found in neither list is scanned for below.
                            DeviceModel connectedDevice = _dataAccessService.ConnectedDeviceList.FirstOrDefault(x => x.Device.Id.ToString() == currentDeviceFromStorage.Id);
                            DeviceModel lostDevice = _dataAccessService.LostConnectionDeviceList.FirstOrDefault(x => x.Device.Id.ToString() == currentDeviceFromStorage.Id);

                            //Start reconnection for the current device from the known/stored devices list, in case it is neither connected nor in the lost connection list
                            if (connectedDevice == null && lostDevice == null)
                            {
                                var connResult = await _connectionService.ScanAndConnectDevicesAsync(false, currentDeviceFromStorage.Id);

                                // On iOS, failure means no device ended up connected; on other
                                // platforms it means the scan call returned false. Each failure
                                // adds one to Retries, which this branch stops raising at 5.
                                if ((Device.RuntimePlatform != Device.iOS && !connResult) || (Device.RuntimePlatform == Device.iOS && _dataAccessService.ConnectedDeviceList.Count == 0))
                                {
                                    if (_dataAccessService.CurrentDeviceValue.Retries < 5)
                                    {
                                        _dataAccessService.CurrentDeviceValue.Retries += 1;
                                    }
                                }
                            }
                        }

                        if (_dataAccessService.ConnectedDeviceList.Count > 0 && currentDeviceFromStorage != null)
                        {
                            var activeDevice = _dataAccessService.ConnectedDeviceList.FirstOrDefault(s => s.Id == currentDeviceFromStorage.Id);
                            // A device that has dropped is added to the lost list once (duplicates
                            // are checked by device Id), and the connected list is emptied, so the
                            // lost-connection block below retries it in the same pass.
                            if (activeDevice != null && activeDevice.Device.State == DeviceState.Disconnected)
                            {
                                if (!_dataAccessService.LostConnectionDeviceList.Any(x => x.Device.Id == activeDevice.Device.Id))
                                {
                                    _dataAccessService.LostConnectionDeviceList.Add(activeDevice);
                                }

                                // Iterates a copy, because removing items from the list being
                                // enumerated would throw.
                                foreach (var device in _dataAccessService.ConnectedDeviceList.ToList())
                                {
                                    _dataAccessService.ConnectedDeviceList.Remove(device);
                                }
                            }
                            else
                            {
                                // The first pass that finds the device still connected reports
                                // true to InitialDeviceStatus, with a null sender.
                                if (!InitialDeviceStatusUpdated)
                                {
                                    InitialDeviceStatusUpdated = true;
                                    InitialDeviceStatus?.Invoke(null, true);
                                }
                            }
                        }


                        if (_dataAccessService.LostConnectionDeviceList.Count > 0 && currentDeviceFromStorage != null)
                        {
                            if (_dataAccessService.LostConnectionDeviceList.Any(s => s.Id == currentDeviceFromStorage.Id))
                            {

                                // Counts reconnect attempts up to 10; the scan branch above adds
                                // to the same counter only while it is below 5.
                                if (_dataAccessService.CurrentDeviceValue.Retries < 10)
                                {
                                    _dataAccessService.CurrentDeviceValue.Retries += 1;
                                }

                                var deviceLostConn = _dataAccessService.LostConnectionDeviceList.FirstOrDefault(s => s.Id == currentDeviceFromStorage.Id);
                                bool conResult = await _connectionService.MakingConnectionAsync(deviceLostConn);

                                bool isReconnected = false;
                                // The device counts as back if the call succeeded or if it already
                                // reports Connected; in that case it leaves the lost list.
                                // Otherwise DeleteItem is called on it.
                                if (conResult)
                                {
                                    isReconnected = true;
                                    _dataAccessService.LostConnectionDeviceList.Remove(deviceLostConn);
                                }
                                else if (deviceLostConn.Device.State == DeviceState.Connected)
                                {
                                    isReconnected = true;
                                    _dataAccessService.LostConnectionDeviceList.Remove(deviceLostConn);
                                }
                                else
                                {
                                    isReconnected = false;
                                    _dataAccessService.DeleteItem(deviceLostConn, false);
                                }

                                //for NoItemFragment screen(when there are no thermostats added)
                                if (!InitialDeviceStatusUpdated)
                                {
                                    InitialDeviceStatusUpdated = true;
                                    // Reports the first reconnect outcome, true or false, only
                                    // once.
                                    InitialDeviceStatus?.Invoke(null, isReconnected);
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception)
                    {
                    }

                    // Reads the field's current source rather than this loop's token, so the loop
                    // ends when the most recently created connection source is cancelled.
                    if (_connectionCancelTokenSource.IsCancellationRequested)
                    {
                        ConnWorkerRunning = false;
                        return;
                    }
                    // Restarts the data loop when its flag is false.
                    if (!DataWorkerRunning) StartDataWorker();
                }
            }, cancelToken);
        }

        private void StopConnectionWorker()
        {
            _connectionCancelTokenSource?.Cancel();
        }
        #endregion

    }

  
}
