namespace MC_StreamNetLib
{
    /// <summary>
    /// Destructor bodies: run the native destructor, then free the block the wrapper owns.
    /// </summary>
    public unsafe partial class CMC_TimeStampNet
    {
        private void DestroyTimeStamp()
        {
            CMCSATimeStamp* timestamp = m_timestamp;
            if (timestamp != null)
            {
                NativeMethods.CMCSATimeStamp_dtor(timestamp);
                NativeMethods.delete(timestamp, 48u);
                m_timestamp = null;
            }
        }
    }

    public partial class CMC_LayoutNet
    {
        private unsafe void DestroyLayout()
        {
            CMCLayout* layout = this.m_layout;
            if (layout != null)
            {
                NativeMethods.CMCLayout_dtor(layout);
                NativeMethods.delete(layout, 248u);
                this.m_layout = null;
            }
        }
    }

    public partial class CMC_StreamFileNet
    {
        private unsafe void DestroyStreamFile()
        {
            CMCSAStreamFile* streamfile = this.m_streamfile;
            if (streamfile != null)
            {
                NativeMethods.CMCSAStreamFile_dtor(streamfile);
                NativeMethods.delete(streamfile, 960u);
                this.m_streamfile = null;
            }
        }
    }
}
