/*
 * Holds the shared device state. This covers live connected devices, a device list persisted
 * through ILocalStorageService under one key, devices that lost connection, characteristics keyed
 * by device id, and the current thermostat values. SetItem adds to the connected list and persists
 * any new stored entry. DeleteCompletly picks a device from these lists and passes it to
 * DeleteItem, which removes it from storage and from the connected list and disconnects it through
 * the adapter. Load replaces the in-memory stored list with the persisted one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PeltaLin.Extensions;
using PeltaLin.Models;
using PeltaLin.Services.Connection;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.Settings;
using Xamarin.Forms;

namespace PeltaLin.Services
{
    public class DataAccessService : IDataAccessService
    {
        private readonly ILocalStorageService _localStorageService;
        private readonly IAdapter _adapter;

        /// <summary>
        /// The single settings key under which the whole stored list is saved as JSON.
        /// </summary>
        private readonly string _connectedDeviceListKey = "ConnectedDeviceList";

        public ObservableCollection<DeviceModel> ConnectedDeviceList { get; set; } = new ObservableCollection<DeviceModel>();
        public ObservableCollection<StorageDeviceModel> StorageConnectedDeviceList { get; set; } = new ObservableCollection<StorageDeviceModel>();
        public List<DeviceModel> LostConnectionDeviceList { get; set; } = new List<DeviceModel>();
        /// <summary>
        /// Keyed by the device Id string. Entries are added by the connection service and removed
        /// in DeleteCompletly.
        /// </summary>
        public Dictionary<string, CharacteristicModel> Characteristics { get; set; } = new Dictionary<string, CharacteristicModel>();
        public Device_Value CurrentDeviceValue { get; set; } = new Device_Value();
        public IList<int> LEDList { get; set; }

        public DataAccessService(IAdapter adapter, ILocalStorageService localStorageService)
        {
            _localStorageService = localStorageService;
            _adapter = adapter;
            // Eleven brightness levels, 0 to 10.
            LEDList = Enumerable.Range(0, 11).ToList();
        }

        /// <summary>
        /// When nothing is persisted the storage service returns null, so the in-memory list stays
        /// as it is and false is returned.
        /// </summary>
        public bool Load()
        {
            var deviceList = _localStorageService.Load(_connectedDeviceListKey);
            if (deviceList != null)
            {
                StorageConnectedDeviceList = deviceList;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Duplicates are skipped by reference or by Device.Id. The stored list is matched by model
        /// Id and saved only when a new entry is added; an existing entry keeps its old zone name.
        /// </summary>
        public void SetItem(DeviceModel item, string zoneName = null)
        {
            if (!ConnectedDeviceList.Contains(item) && !ConnectedDeviceList.Any(x => x.Device.Id == item.Device.Id))
            {
                ConnectedDeviceList.Add(item);
            }

            var isStored = StorageConnectedDeviceList.Where(p => p.Id == item.Id).Any();

            if (!isStored)
            {
                var storageConnectedItem = new StorageDeviceModel { Id = item.Id, Name = item.Name, ZoneName = zoneName };
                StorageConnectedDeviceList.Add(storageConnectedItem);
                _localStorageService.Save(_connectedDeviceListKey, StorageConnectedDeviceList);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it, and the disconnect may still be running
        /// after it returns. The stored entry is removed, and the device disconnected, only when
        /// isDelFromStorage is true and a stored entry with the same Id exists.
        /// </summary>
        public async void DeleteItem(DeviceModel item, bool isDelFromStorage = false)
        {
            var storageDevice = StorageConnectedDeviceList.FirstOrDefault(p => p.Id == item.Id);

            if (StorageConnectedDeviceList.Contains(storageDevice) && isDelFromStorage)
            {
                StorageConnectedDeviceList.Remove(storageDevice);
                _localStorageService.Save(_connectedDeviceListKey, StorageConnectedDeviceList);
                if (item.Device != null)
                {
                    await _adapter.DisconnectDeviceAsync(item.Device);
                }
            }

            // When the device is in the list, its entry is removed from ConnectedDeviceList.
            if (item.Device != null && ConnectedDeviceList.Any(x => x.Device.Id == item.Device.Id))
            {
                // ToList takes a snapshot, so items can be removed from the collection while it is
                // iterated.
                foreach (var i in ConnectedDeviceList.Where(x => x.Device.Id == item.Device.Id).ToList())
                {
                    ConnectedDeviceList.Remove(i);
                }
            }
        }

        /// <summary>
        /// Without fromList, the index is ignored for the connected list and its first device is
        /// taken; otherwise the lost-connection device at index is taken. With fromList, index
        /// points into the stored list, and the live or lost device with the same Id is chosen.
        /// When neither list yields a device, the stored entry at index is removed through a
        /// DeviceModel with a null device.
        /// </summary>
        public void DeleteCompletly(int index, bool fromList)
        {
            DeviceModel device = null;

            if (!fromList && ConnectedDeviceList.Count > 0)
            {
                device = ConnectedDeviceList[0];
            }
            else if (fromList && ConnectedDeviceList.Count > 0
                && ConnectedDeviceList.Any(s => s.Id == StorageConnectedDeviceList[index].Id))
            {
                device = ConnectedDeviceList.First(s => s.Id == StorageConnectedDeviceList[index].Id);
            }
            else if (!fromList && LostConnectionDeviceList.Count > 0)
            {
                device = LostConnectionDeviceList[index];
                LostConnectionDeviceList.RemoveAt(index);
            }
            else if (fromList && LostConnectionDeviceList.Count > 0
                && LostConnectionDeviceList.Count > index 
                && LostConnectionDeviceList[index].Id == StorageConnectedDeviceList[index].Id)
            {
                device = LostConnectionDeviceList[index];
                LostConnectionDeviceList.RemoveAt(index);
            }

            if (device != null)
            {
                // The characteristic entry is dropped first, and the rebuilt dictionary from
                // RefreshIndex replaces the old one before the device itself is deleted.
                Characteristics.Remove(device.Id);
                Characteristics = Characteristics.RefreshIndex();
                DeleteItem(device, true);
            }
            else if (StorageConnectedDeviceList.Count > 0)
            {
                var dev = StorageConnectedDeviceList[index];
                DeleteItem(new DeviceModel(null, dev.Id), true);
            }

            // Current values are reset in every case, even when nothing was deleted.
            CurrentDeviceValue = new Device_Value();
            CurrentDeviceValue.ZoneName = string.Empty;
        }

        public void ClearStorageConnectedDeviceList()
        {
            // Empties the stored list in memory and under its settings key, and resets
            // "CurrentIndex"; the other settings are kept.
            StorageConnectedDeviceList.Clear();
            _localStorageService.Save(_connectedDeviceListKey, StorageConnectedDeviceList);
            CrossSettings.Current.AddOrUpdateValue(Constants.CURRENT_INDEX, 0);
        }

        /// <summary>
        /// Re-saves the whole stored list, so zone names changed on its items elsewhere are
        /// persisted.
        /// </summary>
        public void SaveZoneName()
        {
            _localStorageService.Save(_connectedDeviceListKey, StorageConnectedDeviceList);
        }
    }
}
