/*
 * Sensor fault codes, numbered from 1 so 0 carries no fault.
 */
namespace PeltaLin.Models
{
    public enum ErrorType
    {
        FAULTY_ROOM_TEMPERATURE_SENSOR = 1,
        FAULTY_OUTDOOR_TEMPERATURE_SENSOR = 2,
        FAULTY_INDOOR_TEMPERATURE_SENSOR = 3,
    }
}
