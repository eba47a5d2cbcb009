namespace SMS500Communication.App.APPBreakerMonitor
{
    /// <summary>
    /// Breaker monitor information at the end of the protection status block. It holds no fields,
    /// so it takes up no bytes of the block.
    /// </summary>
    public class AppBreakerMonitor_Info
    {
        public static ushort size = 0;

        internal AppBreakerMonitor_Info Set(byte[] data, ref ushort startOffset)
        {
            var readStartOffset = startOffset;
            startOffset += size;
            return OSAProtocol.ProcessPacket<AppBreakerMonitor_Info>(data, readStartOffset);
        }
    }
}
