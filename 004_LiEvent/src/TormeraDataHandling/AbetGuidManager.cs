using System;

namespace TormeraDataHandling
{
    /// <summary>
    /// Gives every Abet channel index its own fixed stream Guid.
    /// </summary>
    public static class AbetGuidManager
    {
        private static readonly Guid AbetBaseGuid = new Guid("6a1b3c2e-4d5f-4e70-9a81-000000000000");

        public static Guid GetGuidForAbetChannel(int channelIndex)
        {
            // The channel index goes into the last four bytes of the base Guid.
            byte[] bytes = AbetBaseGuid.ToByteArray();
            BitConverter.GetBytes(channelIndex).CopyTo(bytes, 12);
            return new Guid(bytes);
        }
    }
}
