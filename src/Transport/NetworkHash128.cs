namespace Transport
{
    /// <summary>
    /// A 16-byte asset id, as two 64-bit halves.
    /// </summary>
    public struct NetworkHash128
    {
        public ulong Low;
        public ulong High;
    }
}
