using System.Runtime.InteropServices;

namespace SelsaVel
{
    /// <summary>
    /// Holds one marker item: a 64-bit tick time followed by four byte codes.
    /// </summary>
    public class S64MarkerNet
    {
        public long m_Time;
        public byte m_Code1;
        public byte m_Code2;
        public byte m_Code3;
        public byte m_Code4;
    }

    /// <summary>
    /// The native marker item in its fixed layout (a 64-bit tick time, four byte codes, padded to 16 bytes),
    /// which an S64MarkerNet is copied to before it is passed to native code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct S64Marker
    {
        public long m_Time;
        public byte m_Code1;
        public byte m_Code2;
        public byte m_Code3;
        public byte m_Code4;
    }
}
