/*
 * Persists and restores stored-device collections by string key, and can invalidate everything.
 */
using PeltaLin.Models;
using System.Collections.ObjectModel;

namespace PeltaLin.Services
{
    public interface ILocalStorageService
    {
        ObservableCollection<StorageDeviceModel> Load(string key);
        void Save(string key, ObservableCollection<StorageDeviceModel> val);
        void InvalidateAll();
    }
}
