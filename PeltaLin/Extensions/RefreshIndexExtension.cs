/*
 * Renumbers a dictionary of characteristic models. It builds a new dictionary with the same keys,
 * in the source's enumeration order. Each value is a new CharacteristicModel that carries the old
 * Device and an IdNumber equal to its position; other fields of the old models are not copied.
 */
using PeltaLin.Models;
using System.Collections.Generic;
using System.Linq;
using Plugin.BLE.Abstractions.Contracts;

namespace PeltaLin.Extensions
{
    public static class RefreshIndexExtension
    {
        public static Dictionary<string, CharacteristicModel> RefreshIndex(this Dictionary<string, CharacteristicModel> dict)
        {
            Dictionary<string, CharacteristicModel> dictRefreshed = new Dictionary<string, CharacteristicModel>();
            for (int i = 0; i < dict.Count; i++)
            {
                // Example: three entries come out with IdNumber 0, 1 and 2 in enumeration order;
                // an empty dictionary yields an empty one.
                var firtPair = dict.ElementAt(i);
                dictRefreshed.Add(firtPair.Key, new CharacteristicModel() { IdNumber = i, Device = firtPair.Value.Device });
            }

            return dictRefreshed;
        }
    }
}
