namespace NetObjects
{
    /// <summary>
    /// Data type id NewBarrelFlameZoneData: the explosive junk pile's data reports this id, so
    /// this is read with the junk pile's layout (terminal data, then BurningTimeout).
    /// </summary>
    public class NewBarrelFlameZoneData : ExplosiveJunkpileData
    {
    }
}
