namespace MC_StreamNetLib
{
    /// <summary>
    /// Destructor bodies: run the native destructor, then free the block the wrapper owns.
    /// </summary>
    public unsafe partial class CMC_TimeStampNet
    {
        private void adj()
        {
            CMCSATimeStamp* timestamp = m_timestamp;
            if (timestamp != null)
            {
                Module1.CMCSATimeStamp_dtor(timestamp);
                Module1.delete((void*)timestamp, 48u);
                m_timestamp = null;
            }
        }
    }

    public partial class CMC_LayoutNet
    {
        private unsafe void agu()
        {
            CMCLayout* layout = this.m_layout;
            if (layout != null)
            {
                Module1.CMCLayout_dtor(layout);
                Module1.delete((void*)layout, 248u);
                this.m_layout = null;
            }
        }
    }

    public partial class CMC_StreamFileNet
    {
        private unsafe void aii()
        {
            CMCSAStreamFile* streamfile = this.m_streamfile;
            if (streamfile != null)
            {
                Module1.CMCSAStreamFile_dtor(streamfile);
                Module1.delete((void*)streamfile, 960u);
                this.m_streamfile = null;
            }
        }
    }
}
