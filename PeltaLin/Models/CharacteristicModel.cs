/*
 * Pairs an integer number with a BLE device from Plugin.BLE.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace PeltaLin.Models
{
    public class CharacteristicModel
    {
        public int IdNumber { get; set; }

        public IDevice Device { get; set; }
    }
}
