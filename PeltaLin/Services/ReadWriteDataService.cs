/*
 * Reads a thermostat's state from one BLE GATT service and writes user changes back, keeping the
 * shared CurrentDeviceValue on the data access service in step. ReadDataAsync decodes twelve
 * characteristics, stores them as both editable and _Read values, and raises
 * OnCurrentDevice_PropertyChanged. SendDataAsync writes a NewDataModel through WriteDataAsync,
 * retrying every 100 ms until it succeeds or hits the failure limit. Two flags keep the directions
 * apart: IsCanRead is false while a send is pending and for 5 seconds after it, and _isCanWrite is
 * false while a read runs, which makes writes fail and retry. GetServiceAsync supplies the service
 * to both through repeated, time-boxed lookups.
 */
using System;
using System.Threading.Tasks;
using PeltaLin.Resources;
using PeltaLin.Services.Connection;
using Plugin.BLE.Abstractions.Contracts;
using Prism.Navigation;
using PeltaLin.Models;
using Plugin.Settings;
using System.Text;

namespace PeltaLin.Services
{
    public class ReadWriteDataService : IReadWriteDataService
    {
        /// <summary>
        /// Access to connected device.
        /// </summary>
        private readonly IDataAccessService _dataAccessService;

        /// <summary>
        /// Event fired after connected device has been changed.
        /// Need for update data in the CurrentStatePage.
        /// </summary>
        public event Action<Device_Value> OnCurrentDevice_PropertyChanged;

        /// <summary>
        /// Cleared by SendDataAsync when a send starts, and set again once it succeeds (after a 5 s
        /// hold) or gives up; ReadDataAsync skips a read, or discards its results, while it is
        /// false.
        /// </summary>
        public bool IsCanRead { get; set; } = true;

        public ReadWriteDataService(IDataAccessService localStorage)
        {
            _dataAccessService = localStorage;
        }

        //BLE characteristic.
        private readonly string _zoneIdCharacteristic = "BEB89473-05FE-41A0-9896-2C082660F19A";
        private readonly string _roomTemperatureCharacteristic = "382B4008-084A-4158-B378-66674091B1E2";
        private readonly string _setPointCharacteristic = "09996813-FE7D-48CE-9B47-11634C80263C";
        private readonly string _avaliableModesCharacteristic = "0575CDB7-D448-4BFF-BC53-3B900D2A829F";
        private readonly string _modeOfOperationsCharacteristic = "9230A9EF-347C-4645-8FD9-CBB830D714BF";
        private readonly string _celsiusCharacteristic = "3016E3FC-1DBB-455E-B268-80750E36C950";
        private readonly string _unitIdCharacteristic = "E21B2B2C-379E-4166-B835-C71EF7EADFDF";
        private readonly string _errorCodeCharacteristic = "D63570E2-F9B4-4FD7-827B-79B7F3E864E3";
        private readonly string _ledOnOffCharacteristic = "08F8347A-9830-4241-9282-992D1DCC7AD1";
        private readonly string _ledBrightnessCharacteristic = "27BC2E98-34D5-4D25-B134-F9A84A214CEB";
        private readonly string _fanSpeedCharacteristic = "2FC800A0-C77C-4DCC-9F6A-9AA51B82EE00";
        private readonly string _swVersionCharacteristic = "8CA95E2D-DAED-4B81-A91A-6EB46CB4FFAC";
        /// <summary>
        /// Every characteristic above is looked up inside this one service, which GetServiceAsync
        /// fetches by this Guid.
        /// </summary>
        private readonly string _serviceId = "6F746836-0B90-41D0-B456-D2B3D93817AA";

        /// <summary>
        /// Count of attempts of write/read data.
        /// </summary>
        private int FailureCount;

        /// <summary>
        /// Max failure count.
        /// Using for correct detection, when device has disabled.
        /// </summary>
        private const int MAX_FAILURE_COUNT = 50;

        /// <summary>
        /// Index into StorageConnectedDeviceList of the device being shown, read from app settings
        /// on every access, 0 when nothing has been saved.
        /// </summary>
        private int CurrentIndex => CrossSettings.Current.GetValueOrDefault(Constants.CURRENT_INDEX, 0);

        public async Task SendDataAsync(IDevice device, NewDataModel newDataModel)
        {
            // Devices whose id string is not a key of Characteristics are ignored without touching
            // IsCanRead or FailureCount.
            if (!_dataAccessService.Characteristics.ContainsKey(device.Id.ToString()))
                return;

            IsCanRead = false;
            // Counts consecutive attempts including this one; each recursive retry below adds one,
            // and a successful write resets it to 0.
            FailureCount++;

            // On the 50th consecutive attempt the send is dropped: the counter resets, reads are
            // allowed again, and the caller sees normal completion.
            if (FailureCount >= MAX_FAILURE_COUNT)
            {
                FailureCount = 0;
                IsCanRead = true;
                return;
            }

            try
            {
                // WriteDataAsync throws on any failure, including a read still in progress, which
                // sends control to the retry below.
                await WriteDataAsync(device, newDataModel);
                FailureCount = 0;
                // Reads stay blocked for 5 s after a successful write; a ReadDataAsync call in
                // that window waits 5 s and returns without reading.
                await Task.Delay(5000);
                IsCanRead = true;
            }
            catch (Exception exception)
            {
                exception.ToString();
                await Task.Delay(100);
                // Retries the same data after 100 ms through a recursive call, so one send can run
                // up to 49 write attempts before the limit above ends it.
                await SendDataAsync(device, newDataModel);
            }
        }

        /// <summary>
        /// Retrieves data from the device.
        /// </summary>
        public async Task ReadDataAsync(IDevice device, int index, string idDeviceBLE, string temp)
        {
            // With no device, or while a send holds IsCanRead false, the call returns after a 5 s
            // wait without reading.
            if (device == null || !IsCanRead)
            {
                await Task.Delay(5000);
                return;
            }

            // Blocks WriteDataAsync for the whole read; every exit path below sets it back to
            // true.
            _isCanWrite = false;

            try
            {
                IService service = await GetServiceAsync(device);

                if (service == null)
                {
                    _isCanWrite = true;
                    return;
                }

                // Characteristics are read one at a time in this order; any failed lookup or read
                // jumps to the catch below before any value is stored.
                byte[] dataZoneName = await (await service.GetCharacteristicAsync(Guid.Parse(_zoneIdCharacteristic))).ReadAsync();
                byte[] dataRoomTemp = await (await service.GetCharacteristicAsync(Guid.Parse(_roomTemperatureCharacteristic))).ReadAsync();
                byte[] dataModeOfOperations = await (await service.GetCharacteristicAsync(Guid.Parse(_modeOfOperationsCharacteristic))).ReadAsync();
                byte[] dataAvaliableModes = await (await service.GetCharacteristicAsync(Guid.Parse(_avaliableModesCharacteristic))).ReadAsync();
                byte[] dataUnitId = await (await service.GetCharacteristicAsync(Guid.Parse(_unitIdCharacteristic))).ReadAsync();
                byte[] dataIsCelsius = await (await service.GetCharacteristicAsync(Guid.Parse(_celsiusCharacteristic))).ReadAsync();
                byte[] dataSetTemp = await (await service.GetCharacteristicAsync(Guid.Parse(_setPointCharacteristic))).ReadAsync();
                byte[] dataError = await (await service.GetCharacteristicAsync(Guid.Parse(_errorCodeCharacteristic))).ReadAsync();
                byte[] dataLedOnOff = await (await service.GetCharacteristicAsync(Guid.Parse(_ledOnOffCharacteristic))).ReadAsync();
                byte[] dataLedBrightness = await (await service.GetCharacteristicAsync(Guid.Parse(_ledBrightnessCharacteristic))).ReadAsync();
                byte[] dataFan = await (await service.GetCharacteristicAsync(Guid.Parse(_fanSpeedCharacteristic))).ReadAsync();
                byte[] dataSwVersion = await (await service.GetCharacteristicAsync(Guid.Parse(_swVersionCharacteristic))).ReadAsync();

                // Only the mode and fan strings are trimmed of trailing NUL and space characters;
                // the zone name is decoded as-is, including any padding.
                string zoneName = Encoding.UTF8.GetString(dataZoneName);
                // Room and set-point temperatures are the first byte as an unsigned decimal, 0 to
                // 255; further bytes are ignored.
                string roomTemperature = Convert.ToString(dataRoomTemp[0]);
                string setPointTemp = Convert.ToString(dataSetTemp[0]); 
                // Each of the first three bytes becomes at least two decimal digits, e.g. {1, 23,
                // 5} gives "012305"; a byte above 99 gives three digits, so the result is 6 to 9
                // characters.
                string unitId = Convert.ToString(dataUnitId[0]).PadLeft(2, '0') + Convert.ToString(dataUnitId[1]).PadLeft(2, '0') + Convert.ToString(dataUnitId[2]).PadLeft(2, '0');
                string modeOfOperations = Encoding.UTF8.GetString(dataModeOfOperations).TrimEnd('\0', ' ');
                short error = 0;

                // The highest of the low three bits wins: 0x06 gives 3, 0x03 gives 2, 0x01 gives
                // 1, and a byte with none of them set leaves 0.
                if ((dataError[0] & 0x04) > 0)
                    error = 3;
                else if ((dataError[0] & 0x02) > 0)
                    error = 2;
                else if ((dataError[0] & 0x01) > 0)
                    error = 1;

                string ledOnOff = Convert.ToString(dataLedOnOff[0]);
                // The device value is one above the displayed level: 5 is shown as "4", and 0
                // stays "0"; WriteDataAsync adds the 1 back before sending.
                string ledBrightness = Convert.ToString(dataLedBrightness[0] > 0 ? dataLedBrightness[0] - 1 : 0);
                string fan = Encoding.UTF8.GetString(dataFan).TrimEnd('\0', ' ');
                string swVersion = Convert.ToString(dataSwVersion[0]);

                //Data was displayed after new connection.
                if (!IsCanRead)
                {
                    // IsCanRead was cleared while the reads ran (SendDataAsync does this when it
                    // starts), so the values just read are dropped instead of overwriting the
                    // pending change.
                    _isCanWrite = true;
                    return;
                }

                // Each writable value is stored twice: the _Read copy holds the last value
                // confirmed by the device, and WriteDataAsync updates only that copy after a
                // successful write.
                _dataAccessService.CurrentDeviceValue.Retries = 0;
                _dataAccessService.CurrentDeviceValue.ZoneName_Read = _dataAccessService.CurrentDeviceValue.ZoneName = zoneName;

                //Update list of connected devices, when Zone name has changed.
                if (_dataAccessService.StorageConnectedDeviceList[CurrentIndex].ZoneName != zoneName)
                {
                    // SaveZoneName runs only when the read name differs from the stored entry, so
                    // an unchanged name causes no save.
                    _dataAccessService.StorageConnectedDeviceList[CurrentIndex].ZoneName = zoneName;
                    _dataAccessService.SaveZoneName();
                }

                _dataAccessService.CurrentDeviceValue.CurrentTemperature = roomTemperature;
                // The raw set-point byte goes into SetTemperatureF without any unit conversion.
                _dataAccessService.CurrentDeviceValue.SetTemperature_Read = _dataAccessService.CurrentDeviceValue.SetTemperatureF = setPointTemp;
                _dataAccessService.CurrentDeviceValue.TermostatId = unitId;
                _dataAccessService.CurrentDeviceValue.CurrentMode_Read = _dataAccessService.CurrentDeviceValue.CurrentMode = modeOfOperations;
                _dataAccessService.CurrentDeviceValue.errorCode = error;
                _dataAccessService.CurrentDeviceValue.ledOnOff_Read = _dataAccessService.CurrentDeviceValue.ledOnOff = ledOnOff;
                _dataAccessService.CurrentDeviceValue.ledBrightness_Read = _dataAccessService.CurrentDeviceValue.ledBrightness = ledBrightness;
                _dataAccessService.CurrentDeviceValue.fanSpeed_Read = _dataAccessService.CurrentDeviceValue.fanSpeed = fan;
                _dataAccessService.CurrentDeviceValue.swVersion = swVersion;
                _dataAccessService.CurrentDeviceValue.IdDeviceBLE = idDeviceBLE;

                // Raised only after every field above has been updated, so subscribers see one
                // consistent read.
                OnCurrentDevice_PropertyChanged?.Invoke(_dataAccessService.CurrentDeviceValue);
            }
            catch (Exception exception)
            {
                // A failed service lookup or read restores write access too.
                _isCanWrite = true;
                throw exception;
            }
            _isCanWrite = true;
        }

        /// <summary>
        /// Repeats the service lookup until it yields a non-null service, giving each attempt 3 s;
        /// an attempt that faults, times out or returns null just starts another. Because count is
        /// checked before it is incremented, 201 attempts run before the exception, about 10
        /// minutes if each one times out.
        /// </summary>
        private async Task<IService> GetServiceAsync(IDevice device)
        {
            IService service = null;
            int count = 0;

            do
            {
                if (count > 200)
                    throw new Exception("Exception: Number of attempts to create service is failed!");

                count++;

                Task<IService> taskService = device.GetServiceAsync(Guid.Parse(_serviceId));
                Task delay = Task.Delay(3000);

                // A lookup still running after 3 s is not cancelled; its later result is ignored
                // and a new lookup starts alongside it.
                await Task.WhenAny(taskService, delay);

                if (taskService.Status == TaskStatus.RanToCompletion)
                {
                    service = taskService.Result;
                }
            } while (service == null);

            return service;
        }

        /// <summary>
        /// Lets other code raise the change event with a value of its own, outside a read.
        /// </summary>
        public void InvokeCurrentDevice_PropertyChanged(Device_Value value)
        {
            OnCurrentDevice_PropertyChanged?.Invoke(value);
        }

        /// <summary>
        /// Cleared only by ReadDataAsync for the length of a read; WriteDataAsync refuses to start
        /// while it is false.
        /// </summary>
        private bool _isCanWrite = true;

        private async Task WriteDataAsync(IDevice device, NewDataModel newDataModel)
        {
            // A null model counts as a successful write, so SendDataAsync still resets its counter
            // and holds reads for 5 s.
            if (newDataModel == null)
                return;

            // Thrown rather than waited on, so SendDataAsync retries in 100 ms steps until the
            // read finishes or the attempt limit is reached.
            if (!_isCanWrite)
                throw new Exception("Data not sent. Try again.");

            IService service = await GetServiceAsync(device);

            if (service == null)
                throw new Exception("Data not sent. Try again.");

            // Fields are written in a fixed order and isWrite gates each block, so the first write
            // the device rejects skips every later field; fields written before it keep their
            // updated _Read values and are sent again on retry.
            bool isWrite = true;

            // Every exception from the writes below, including parse errors and the rejected-write
            // exception, is replaced by one generic message, which SendDataAsync treats as a
            // reason to retry.
            try
            {
                if (newDataModel.ZoneName != null & isWrite)
                {
                    ICharacteristic characteristic = await service.GetCharacteristicAsync(Guid.Parse(_zoneIdCharacteristic));
                    // Padded with spaces to at least 7 characters, e.g. "Den" becomes "Den    ";
                    // longer names are sent whole.
                    byte[] bytesToWrite = Encoding.UTF8.GetBytes(newDataModel.ZoneName.PadRight(7));
                    isWrite = await characteristic.WriteAsync(bytesToWrite);
                    if (isWrite)
                        _dataAccessService.CurrentDeviceValue.ZoneName_Read = newDataModel.ZoneName;
                }

                if (newDataModel.SetTemperatureF != null & isWrite)
                {
                    ICharacteristic characteristic = await service.GetCharacteristicAsync(Guid.Parse(_setPointCharacteristic));
                    // byte.Parse throws on text that is not a whole number from 0 to 255, and like
                    // any failure here it surfaces as the generic exception.
                    byte valueToSend = byte.Parse(newDataModel.SetTemperature);
                    var buffer = new byte[] { valueToSend };
                    isWrite = await characteristic.WriteAsync(buffer);
                    if (isWrite)
                        _dataAccessService.CurrentDeviceValue.SetTemperature_Read = valueToSend.ToString();

                    // Sends the unit flag together with the set point, but its write result does
                    // not update any _Read field, and a failed set point write stays failed.
                    characteristic = await service.GetCharacteristicAsync(Guid.Parse(_celsiusCharacteristic));
                    byte valueToSend1 = byte.Parse(newDataModel.IsCelsius);
                    var buffer1 = new byte[] { valueToSend1 };
                    isWrite = isWrite && await characteristic.WriteAsync(buffer1);
                }

                if (newDataModel.CurrentMode != null & isWrite)
                {
                    ICharacteristic characteristic = await service.GetCharacteristicAsync(Guid.Parse(_modeOfOperationsCharacteristic));
                    // Mode and fan text are sent as raw UTF-8 bytes with no padding or terminator.
                    byte[] bytesToWrite = Encoding.UTF8.GetBytes(newDataModel.CurrentMode);
                    isWrite = await characteristic.WriteAsync(bytesToWrite);
                    if (isWrite)
                        _dataAccessService.CurrentDeviceValue.CurrentMode_Read = newDataModel.CurrentMode;
                }

                if (newDataModel.fanSpeed != null & isWrite)
                {
                    ICharacteristic characteristic = await service.GetCharacteristicAsync(Guid.Parse(_fanSpeedCharacteristic));
                    byte[] bytesToWrite = Encoding.UTF8.GetBytes(newDataModel.fanSpeed);
                    isWrite = await characteristic.WriteAsync(bytesToWrite);
                    if (isWrite)
                        _dataAccessService.CurrentDeviceValue.fanSpeed_Read = newDataModel.fanSpeed;
                }

                if (newDataModel.ledBrightness != null & isWrite)
                {
                    ICharacteristic characteristic = await service.GetCharacteristicAsync(Guid.Parse(_ledBrightnessCharacteristic));
                    byte valueToSend = byte.Parse(newDataModel.ledBrightness);
                    // Adds the 1 that ReadDataAsync subtracts, so level "4" is sent as 5; a parsed
                    // 255 wraps to 0 under default unchecked arithmetic.
                    var buffer = new byte[] { ++valueToSend };
                    isWrite = await characteristic.WriteAsync(buffer);
                    if (isWrite)
                        _dataAccessService.CurrentDeviceValue.ledBrightness_Read = newDataModel.ledBrightness;
                }

                if (newDataModel.ledOnOff != null & isWrite)
                {
                    ICharacteristic characteristic = await service.GetCharacteristicAsync(Guid.Parse(_ledOnOffCharacteristic));
                    byte valueToSend = byte.Parse(newDataModel.ledOnOff);
                    var buffer = new byte[] { valueToSend };
                    isWrite = await characteristic.WriteAsync(buffer);
                    if (isWrite)
                        _dataAccessService.CurrentDeviceValue.ledOnOff_Read = newDataModel.ledOnOff;
                }

                // Reached when a write returned false without throwing.
                if (!isWrite)
                    throw new Exception("Data not sent. Try again.");
            }
            catch (Exception)
            {
                //Try write again.
                throw new Exception("Data not sent. Try again.");
            }
        }
    }
}
