/*
 * Wraps a BLE device; Id is the device's Guid as text, or the constructor's Id argument when no
 * device is given.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace PeltaLin.Models
{
    public class DeviceModel
    {
        public DeviceModel(IDevice device, string Id = null)
        {
            Device = device;
            this.Id = Device?.Id.ToString() ?? Id;
        }

        public string Id { get; private set; }

        public string Name => Device.Name;

        public IDevice Device { get; set; }
    }
}
