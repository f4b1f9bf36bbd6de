/*
 * Contract for the shared device state: connected, lost and stored device lists, characteristics
 * keyed by string, an LED index list and the current device values. It also covers adding,
 * removing and loading devices and saving zone names. The observable collections raise change
 * notifications that bound views can follow.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PeltaLin.Models;

namespace PeltaLin.Services.Connection
{
    public interface IDataAccessService
    {
        List<DeviceModel> LostConnectionDeviceList { get; set; }

        ObservableCollection<DeviceModel> ConnectedDeviceList { get; set; }
        ObservableCollection<StorageDeviceModel> StorageConnectedDeviceList { get; set; }
        Dictionary<string, CharacteristicModel> Characteristics { get; set; }
        IList<int> LEDList { get; set; }

        Device_Value CurrentDeviceValue { get; set; }

        void SetItem(DeviceModel item, string zoneName = null);
        /// <summary>
        /// Storage removal is opt-in and off by default.
        /// </summary>
        void DeleteItem(DeviceModel item, bool isDelFromStorage = false);
        void DeleteCompletly(int index, bool fromList);

        void ClearStorageConnectedDeviceList();

        bool Load();

        void SaveZoneName();
    }
}
