/*
 * Reads from and writes to a Plugin.BLE device, and raises an event carrying Device_Value updates.
 * IsCanRead is a settable flag for whether reading is allowed.
 */
using System;
using System.Threading.Tasks;
using PeltaLin.Models;
using Plugin.BLE.Abstractions.Contracts;

namespace PeltaLin.Services
{
    public interface IReadWriteDataService
    {
        bool IsCanRead { get; set; }
        event Action<Device_Value> OnCurrentDevice_PropertyChanged;

        Task ReadDataAsync(IDevice device, int index, string IdDeviceBLE, string temp = "");

        Task SendDataAsync(IDevice device, NewDataModel newDataModel);

        void InvokeCurrentDevice_PropertyChanged(Device_Value value);
    }
}
