/*
 * Lists the kinds of sensor as numbered values starting at 1. Each value carries a Description
 * attribute that gives its display text.
 */
using System.ComponentModel;

namespace DataModels.Enums;

public enum SensorType
{
    [Description("Temperature")]
    Temperature = 1,
    
    [Description("Humidity")]
    Humidity = 2,
    
    [Description("Motion")]
    Motion = 3,
    
    [Description("Door Contact")]
    DoorContact = 4,
    
    [Description("Water Leak")]
    WaterLeak = 5,
    
    [Description("CO2")]
    CO2 = 6,
    
    [Description("Pressure")]
    Pressure = 7,
    
    [Description("Light")]
    Light = 8,
    
    [Description("Smoke")]
    Smoke = 9,
    
    [Description("Gas")]
    Gas = 10,
    
    [Description("Vibration")]
    Vibration = 11,
    
    [Description("Sound")]
    Sound = 12,
    
    /// <summary>
    /// These values are plain sequential numbers, not flags. Combining Temperature and Humidity
    /// bitwise gives 3, which is Motion, so a combined sensor needs its own value, 13.
    /// </summary>
    [Description("Temperature & Humidity")]
    TemperatureAndHumidity = 13
}
