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
}
