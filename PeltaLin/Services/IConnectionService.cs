/*
 * Asynchronous contract for scanning and connecting devices, with each operation reporting success
 * as a bool.
 */
using System.Threading.Tasks;
using PeltaLin.Models;

namespace PeltaLin.Services
{
    public interface IConnectionService
    {
        Task<bool> ScanAndConnectDevicesAsync(bool addNew, string deviceId);

        Task<bool> MakingConnectionAsync(DeviceModel device = null);
    }
}
