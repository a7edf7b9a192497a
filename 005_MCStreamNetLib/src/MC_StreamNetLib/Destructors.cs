/*
 * Tears down the native objects held by three wrappers. Each Destroy method calls the native
 * destructor on its pointer, frees the block with delete and a size of its own, then sets the
 * pointer to null, so a repeated call finds null and does nothing. The destructor must run before
 * delete, since delete frees the memory the destructor works on.
 */
namespace MC_StreamNetLib
{
    /// <summary>
    /// Destructor bodies: run the native destructor, then free the block the wrapper owns.
    /// </summary>
    public unsafe partial class CMC_TimeStampNet
    {
        private void DestroyTimeStamp()
        {
            if (m_timestamp != null)
            {
                NativeMethods.CMCSATimeStamp_dtor(m_timestamp);
                NativeMethods.delete(m_timestamp, 48u);
                m_timestamp = null;
            }
        }
    }

    public partial class CMC_LayoutNet
    {
        private unsafe void DestroyLayout()
        {
            if (this.m_layout != null)
            {
                NativeMethods.CMCLayout_dtor(this.m_layout);
                NativeMethods.delete(this.m_layout, 248u);
                this.m_layout = null;
            }
        }
    }

    public partial class CMC_StreamFileNet
    {
        private unsafe void DestroyStreamFile()
        {
            if (this.m_streamfile != null)
            {
                NativeMethods.CMCSAStreamFile_dtor(this.m_streamfile);
                NativeMethods.delete(this.m_streamfile, 960u);
                this.m_streamfile = null;
            }
        }
    }
}
