/*
 * Persists the stored-device list as a Newtonsoft.Json string in the settings store, under a key
 * chosen by the caller, and reads it back.
 */
using System.Collections.ObjectModel;
using PeltaLin.Models;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace PeltaLin.Services
{
    public class LocalStorageService : ILocalStorageService
    {
        private readonly ISettings _settings;
        
        public LocalStorageService(ISettings settings)
        {
            _settings = settings;
        }

        public ObservableCollection<StorageDeviceModel> Load(string key)
        {
            var stringData = _settings.GetValueOrDefault(key, (string)null);
            // A missing, empty or whitespace value yields null rather than an empty collection, so
            // Load can report that nothing was saved.
            if (string.IsNullOrWhiteSpace(stringData))
            {
                return null;
            }
            
            return JsonConvert.DeserializeObject<ObservableCollection<StorageDeviceModel>>(stringData);
        }

        public void Save(string key, ObservableCollection<StorageDeviceModel> val)
        {
            var serializedData = JsonConvert.SerializeObject(val);
            _settings.AddOrUpdateValue(key, serializedData);
        }

        public void InvalidateAll()
        {
            // Clears every setting in the store, not only the keys written by this class.
            _settings.Clear();
        }
    }
}
