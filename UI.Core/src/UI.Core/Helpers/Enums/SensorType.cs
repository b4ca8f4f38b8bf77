namespace UI.Core.Helpers.Enums
{
    // Values are the advanced command ids that request the sensor ids (ConnectionManager.GetSensorIds casts them).
    public enum SensorType
    {
        /// <summary>
        /// Cast from the ushort command id. Casting back to CommandId gives that command.
        /// </summary>
        Lls = (int)AdvancedCommand.CommandId.RequestLlsFuelIds,
        Dallas = (int)AdvancedCommand.CommandId.RequestDallasTemperatureIds
    }
}
