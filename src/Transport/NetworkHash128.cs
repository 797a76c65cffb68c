namespace Transport
{
    /// <summary>
    /// An asset id, as SpawnDelegate takes it.
    /// </summary>
    public struct NetworkHash128
    {
    }
}
