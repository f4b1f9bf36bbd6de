/*
 * Fan speed settings with display text in Description attributes. Off is 0 and also carries the
 * Ignore attribute, which separates it from Low through AutoHigh (1–6).
 */
using System.ComponentModel;
using PeltaLin.Utils;

namespace PeltaLin.Services
{
    public enum FanType
    {
        [Description("OFF")]
        [Ignore]
        Off = 0,
        [Description("LOW")]
        Low = 1,
        [Description("MEDIUM")]
        Medium = 2,
        [Description("HIGH")]
        High = 3,
        [Description("AUTO LOW")]
        AutoLow = 4,
        [Description("AUTO MEDIUM")]
        AutoMedium = 5,
        [Description("AUTO HIGH")]
        AutoHigh = 6
    }
}
