/*
 * An IDataAccessService backed by fixed in-memory data: three DeviceModels wrapping MockyDevice,
 * three Device_Value records, and stored entries built from those records in the constructor.
 * CurrentDeviceValue reads the record at the persisted CURRENT_INDEX and ignores assignments.
 * SetItem, DeleteItem and ClearStorageConnectedDeviceList leave all state unchanged, and Load
 * always reports true. DeleteCompletly only removes a stored entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PeltaLin.Models;
using PeltaLin.Services.Connection;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.Settings;

namespace PeltaLin.Services
{
    public class MockyDataAccess : IDataAccessService
    {
        public ObservableCollection<StorageDeviceModel> StorageConnectedDeviceList { get; set; }
        public IList<string> FanList { get; set; }
        public IList<string> ModesList { get; set; }
        public IList<int> LEDList { get; set; }
        /// <summary>
        /// The setter discards its value. An index stored outside 0–2 makes the getter throw
        /// ArgumentOutOfRangeException from the collection indexer.
        /// </summary>
        public Device_Value CurrentDeviceValue 
                    { get => MockyDeviceList[CurrentIndex]; 
                        set { } }

        /// <summary>
        /// Read-only here. It comes from the same settings key as the connection service's index,
        /// with 0 when unset.
        /// </summary>
        public int CurrentIndex { get => CrossSettings.Current.GetValueOrDefault(Constants.CURRENT_INDEX, 0); }
        public List<DeviceModel> LostConnectionDeviceList { get; set; } = new List<DeviceModel>();
        public ObservableCollection<DeviceModel> ConnectedDeviceList { get; set; } = new ObservableCollection<DeviceModel> {
            new DeviceModel(new MockyDevice(), null), new DeviceModel(new MockyDevice(), null), new DeviceModel(new MockyDevice(), null)
        };
        public Dictionary<string, CharacteristicModel> Characteristics { get; set; } = new Dictionary<string, CharacteristicModel>();
        /// <summary>
        /// Three fixed thermostat records, one per zone. Their TermostatId and ZoneName values feed
        /// the stored list built in the constructor.
        /// </summary>
        public ObservableCollection<Device_Value> MockyDeviceList { get; set; } = new ObservableCollection<Device_Value>
        {
            new Device_Value
            {
                CurrentMode = "COOL",
                CurrentTemperature = "25",
                fanSpeed = "Low",
                ledBrightness = "5",
                TermostatId = "4353464",
                swVersion = "4.6.1",
                ledOnOff = "1",
                SetTemperature = "13",
                ZoneName = "Kitchen"
            },
            new Device_Value
            {
                CurrentMode = "AUTO",
                CurrentTemperature = "15",
                fanSpeed = "High",
                ledBrightness = "3",
                ledOnOff = "1",
                TermostatId = "7654366",
                swVersion = "4.6.1",
                SetTemperature = "10",
                ZoneName = "Bed Room"
            },
            new Device_Value
            {
                CurrentMode = "SLEEP",
                CurrentTemperature = "30",
                fanSpeed = "MEDIUM",
                ledBrightness = "8",
                ledOnOff = "1",
                TermostatId = "365465",
                swVersion = "4.6.1",
                SetTemperature = "10",
                ZoneName = "Hall"
            }
        };

        public MockyDataAccess()
        {
            // Each stored entry takes its record's TermostatId as Id and its ZoneName as Name, and
            // leaves ZoneName unset. For example, the first entry gets Id "4353464" and Name
            // "Kitchen".
            StorageConnectedDeviceList = new ObservableCollection<StorageDeviceModel>
            {
                new StorageDeviceModel{Id = MockyDeviceList[0].TermostatId, Name = MockyDeviceList[0].ZoneName},
                new StorageDeviceModel{Id = MockyDeviceList[1].TermostatId, Name = MockyDeviceList[1].ZoneName},
                new StorageDeviceModel{Id = MockyDeviceList[2].TermostatId, Name = MockyDeviceList[2].ZoneName}
            };

            // Seven fan settings, listed from OFF through the three AUTO speeds.
            FanList = new List<string>
            {
                "OFF",
                "LOW",
                "MEDIUM",
                "HIGH",
                "AUTO LOW",
                "AUTO MEDIUM",
                "AUTO HIGH"
            };

            // Seven operating modes, OFF first.
            ModesList = new List<string>
            {
                "OFF",
                "FAN",
                "HEAT",
                "COOL",
                "AUTO",
                "MANUAL",
                "SLEEP"
            };

            LEDList = Enumerable.Range(0, 11).ToList();

        }

        /// <summary>
        /// Builds a new T of any Device_Value subtype that has a parameterless constructor, copying
        /// the ten listed fields. Any other fields keep their default values.
        /// </summary>
        private T CopyData <T> (Device_Value device_Value) where T : Device_Value, new()
        {
            return new T
            {
                ZoneName = device_Value.ZoneName,
                TermostatId = device_Value.TermostatId,
                CurrentMode = device_Value.CurrentMode,
                CurrentTemperature = device_Value.CurrentTemperature,
                SetTemperature = device_Value.SetTemperature,

                errorCode = device_Value.errorCode,
                ledOnOff = device_Value.ledOnOff,
                ledBrightness = device_Value.ledBrightness,
                fanSpeed = device_Value.fanSpeed,
                swVersion = device_Value.swVersion
            };
        }

        public void ClearStorageConnectedDeviceList()
        {
        }

        public void DeleteCompletly(int index, bool fromList)
        {
            // Only the stored entry at index is removed; fromList is ignored and the records and
            // connected list stay the same. When the list is not empty, index must be inside it.
            if (StorageConnectedDeviceList.Count > 0)
            {
                StorageConnectedDeviceList.RemoveAt(index);
            }
        }

        public void DeleteItem(DeviceModel item, bool isDelFromStorage = false)
        {
        }

        public bool Load()
        {
            return true;
        }

        public void SetItem(DeviceModel item, string zoneName = null)
        {
        }

        public void SaveZoneName()
        {
        }
    }

    public class MockyDevice : IDevice
    {
        /// <summary>
        /// Each read returns a new Guid, so two reads on the same instance never compare equal in
        /// Id-based lookups.
        /// </summary>
        public System.Guid Id => System.Guid.NewGuid();

        public string Name => throw new System.NotImplementedException();

        public int Rssi => throw new System.NotImplementedException();

        public object NativeDevice => throw new System.NotImplementedException();

        public DeviceState State => throw new System.NotImplementedException();

        public IList<AdvertisementRecord> AdvertisementRecords => throw new System.NotImplementedException();

        public void Dispose()
        {
            throw new System.NotImplementedException();
        }

        public Task<IService> GetServiceAsync(System.Guid id, CancellationToken cancellationToken = default)
        {
            throw new System.NotImplementedException();
        }

        public Task<IList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            throw new System.NotImplementedException();
        }

        public Task<int> RequestMtuAsync(int requestValue)
        {
            throw new System.NotImplementedException();
        }

        public bool UpdateConnectionInterval(ConnectionInterval interval)
        {
            throw new System.NotImplementedException();
        }

        public Task<bool> UpdateRssiAsync()
        {
            throw new System.NotImplementedException();
        }
    }
}
