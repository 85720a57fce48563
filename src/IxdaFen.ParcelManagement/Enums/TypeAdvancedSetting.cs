/*
 * Lists the kinds of advanced device setting, such as sensors, lights and climate parts, each with
 * an explicit number from 0 to 17 so values stay fixed if members are reordered.
 */
namespace IxdaFen.ParcelManagement.Enums
{
    public enum TypeAdvancedSetting
    {
        TemperatureHumidity = 0,
        Fan = 1,
        HeatingElement = 2,
        Speaker = 3,
        Siren = 4,
        StackLight = 5,
        ClimateControl = 6,
        AirQualitiesSensor = 7,
        ExternalDevicesCommunicator = 8,
        PowerMeterSensor = 9,
        PresenceSensor = 10,
        DoorSensor = 11,
        BarcodeScanner = 12,
        Intrusion = 13,
        LocksStatusControl = 14,
        MasterStackLight = 15,
        MainLight = 16,
        ScreenAdvertisement = 17,
    }
}
