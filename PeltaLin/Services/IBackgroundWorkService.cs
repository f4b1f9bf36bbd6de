/*
 * Contract for starting and stopping background work, with running flags and an
 * initial-device-status event.
 */
using System;

namespace PeltaLin.Services
{
    public interface IBackgroundWorkService
    {
        event EventHandler<bool> InitialDeviceStatus;
        bool InitialDeviceStatusUpdated { get; set; }
        bool DataWorkerRunning { get; set; }

        bool ConnWorkerRunning { get; set; }

        void OnStopBackGroundWork();
        void OnStartBackGroundWork();
    }
}
