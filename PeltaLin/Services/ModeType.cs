/*
 * Operating modes numbered 0–6, with display text in Description attributes. Unlike FanType, no
 * value carries an Ignore attribute.
 */
using System.ComponentModel;

namespace PeltaLin.Services
{
    public enum ModeType
    {
        [Description("OFF")]
        Off = 0,
        [Description("FAN")]
        FAN = 1,
        [Description("HEAT")]
        HEAT = 2,
        [Description("COOL")]
        COOL = 3,
        [Description("AUTO")]
        AUTO = 4,
        [Description("MANUAL")]
        MANUAL = 5,
        [Description("SLEEP")]
        SLEEP = 6
    }
}
