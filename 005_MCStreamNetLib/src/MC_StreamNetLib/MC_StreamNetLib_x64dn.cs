using System;
using System.Runtime.InteropServices;

namespace MC_StreamNetLib
{
    /// <summary>
    /// Borrowed pointer. This wrapper never frees it.
    /// </summary>
    public unsafe class CMC_ChannelNet
    {
        private CMCSAChannel* m_channel;

        public CMC_ChannelNet(CMCSAChannel* channel)
        {
            m_channel = channel;
        }

        public void SetChID(int lChID)
        {
            NativeMethods.yi(m_channel, lChID);
        }

        public short GetHWID()
        {
            return NativeMethods.CMCSAChannel_GetHWID(m_channel);
        }

        public string GetName()
        {
            return new string(NativeMethods.CMCSAChannel_GetName(m_channel));
        }
    }

    public unsafe class CMC_ChunkNet
    {
        public CMCSAChunk* m_chunk;

        public CMC_ChunkNet(CMCSAChunk* chunck)
        {
            m_chunk = chunck;
        }

        /// <summary>
        /// Each call returns a new timestamp wrapper, which should be disposed.
        /// </summary>
        public CMC_TimeStampNet GetTimeStampFrom()
        {
            return new CMC_TimeStampNet(NativeMethods.yk(m_chunk));
        }

        public CMC_TimeStampNet GetTimeStampTo()
        {
            return new CMC_TimeStampNet(NativeMethods.yj(m_chunk));
        }

        public int GetSize()
        {
            return NativeMethods.yo(m_chunk);
        }

        /// <summary>
        /// i-th AD value of a raw data chunk; the values of the stream's channels are interleaved.
        /// </summary>
        public short GetADData(int iIndex)
        {
            return NativeMethods.CMCSAChunk_GetADData(m_chunk, iIndex);
        }

        /// <summary>
        /// The chunk's event cursor at its first trigger, or null when the chunk holds no events.
        /// </summary>
        public CMC_EvtTriggerNet GetFirstEvtTrigger()
        {
            CMCSAEvent* evt = NativeMethods.CMCSAChunk_GetFirstEvent(m_chunk);
            return evt == null ? null : new CMC_EvtTriggerNet((CMCSAEvtTrigger*)evt);
        }

        public CMC_EvtSpikeNet GetFirstEvtSpike()
        {
            CMCSAEvent* evt = NativeMethods.CMCSAChunk_GetFirstEvent(m_chunk);
            return evt == null ? null : new CMC_EvtSpikeNet((CMCSAEvtSpike*)evt);
        }
    }

    public unsafe partial class CMC_TimeStampNet : IDisposable
    {
        private CMCSATimeStamp* m_timestamp;

        /// <summary>
        /// Stores what acf returns, not the pointer passed in.
        /// </summary>
        public CMC_TimeStampNet(CMCSATimeStamp* timestamp)
        {
            m_timestamp = NativeMethods.acf(timestamp);
        }

        /// <summary>
        /// The DateTime constructor throws ArgumentOutOfRangeException for any component out of
        /// range. Precision below a millisecond is dropped here.
        /// </summary>
        public DateTime GetGmtDateTime()
        {
            DateTime ldatetime = new DateTime
                ((int)NativeMethods.aby(m_timestamp),
                (int)NativeMethods.abz(m_timestamp),
                (int)NativeMethods.aca(m_timestamp),
                (int)NativeMethods.acb(m_timestamp),
                (int)NativeMethods.acc(m_timestamp),
                (int)NativeMethods.acd(m_timestamp),
                (int)NativeMethods.ace(m_timestamp),
                DateTimeKind.Utc);
            return ldatetime;
        }

        /// <summary>
        /// DateTimeKind.Local only labels the value; no time zone conversion happens. A tick is 100
        /// ns.
        /// </summary>
        public long GetLocalDateTimeTicks()
        {
            long ldotnetticks;
            DateTime ldatetime = new DateTime
                ((int)NativeMethods.aby(m_timestamp),
                (int)NativeMethods.abz(m_timestamp),
                (int)NativeMethods.aca(m_timestamp),
                (int)NativeMethods.acb(m_timestamp),
                (int)NativeMethods.acc(m_timestamp),
                (int)NativeMethods.acd(m_timestamp),
                (int)NativeMethods.ace(m_timestamp),
                DateTimeKind.Local);
            ldotnetticks = ldatetime.Ticks;
            // abw is scaled by 10 and abv by 1/100, truncating. For example, abw 250 and abv 370
            // add 2500 + 3 = 2503 ticks.
            ldotnetticks = NativeMethods.abw(m_timestamp) * 10 + ldotnetticks;
            return NativeMethods.abv(m_timestamp) / 100 + ldotnetticks;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                adj();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public unsafe class CMC_EventNet
    {
        protected CMCSAEvent* m_event;

        public CMC_EventNet(CMCSAEvent* evt)
        {
            m_event = evt;
        }

        public short GetYear()
        {
            return NativeMethods.zc(m_event);
        }

        public short GetMonth()
        {
            return NativeMethods.zb(m_event);
        }

        public short GetDay()
        {
            return NativeMethods.za(m_event);
        }

        public short GetHour()
        {
            return NativeMethods.yz(m_event);
        }

        public short GetMinute()
        {
            return NativeMethods.yy(m_event);
        }

        public short GetSecond()
        {
            return NativeMethods.yx(m_event);
        }

        public short GetMillisecond()
        {
            return NativeMethods.yw(m_event);
        }

        public short GetMicrosecond()
        {
            return NativeMethods.yv(m_event);
        }

        public short GetNanosecond()
        {
            return NativeMethods.yu(m_event);
        }

        public int GetSecondFromStart()
        {
            return NativeMethods.yt(m_event);
        }

        public short GetMillisecondFromStart()
        {
            return NativeMethods.ys(m_event);
        }

        public short GetMicrosecondFromStart()
        {
            return NativeMethods.yr(m_event);
        }

        public short GetNanosecondFromStart()
        {
            return NativeMethods.yq(m_event);
        }

        /// <summary>
        /// U1 marshals the result as a one-byte bool.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Next()
        {
            return NativeMethods.yp(m_event);
        }
    }

    /// <summary>
    /// The getters cast m_event back to CMCSAEvtSpike. They assume the instance was built from a
    /// spike pointer.
    /// </summary>
    public unsafe class CMC_EvtSpikeNet : CMC_EventNet
    {
        public CMC_EvtSpikeNet(CMCSAEvtSpike* evt)
            : base((CMCSAEvent*)evt)
        {
        }

        /// <summary>
        /// Leaves m_event null, so every getter then passes null to native code.
        /// </summary>
        public CMC_EvtSpikeNet()
            : base(null)
        {
        }

        public int GetCount()
        {
            return NativeMethods.zk((CMCSAEvtSpike*)m_event);
        }

        public int GetPreEvent()
        {
            return NativeMethods.zj((CMCSAEvtSpike*)m_event);
        }

        public short GetChannel()
        {
            return NativeMethods.zi((CMCSAEvtSpike*)m_event);
        }

        public short GetUnitID()
        {
            return NativeMethods.zh((CMCSAEvtSpike*)m_event);
        }

        public short GetHWID()
        {
            return NativeMethods.zg((CMCSAEvtSpike*)m_event);
        }

        /// <summary>
        /// iIndex is not range-checked here.
        /// </summary>
        public short GetADData(int iIndex)
        {
            return NativeMethods.ze((CMCSAEvtSpike*)m_event, iIndex);
        }

        public CMC_TimeStampNet GetTimeStamp()
        {
            return new CMC_TimeStampNet(NativeMethods.zd(m_event));
        }
    }

    public unsafe class CMC_EvtTriggerNet : CMC_EventNet
    {
        /// <summary>
        /// The getters cast m_event back to CMCSAEvtTrigger. They assume a trigger pointer was
        /// given.
        /// </summary>
        public CMC_EvtTriggerNet(CMCSAEvtTrigger* evt)
            : base((CMCSAEvent*)evt)
        {
        }

        public CMC_EvtTriggerNet()
            : base(null)
        {
        }

        public CMC_TimeStampNet GetTimeStamp()
        {
            return new CMC_TimeStampNet(NativeMethods.zd(m_event));
        }

        public int GetTrialNumber()
        {
            return NativeMethods.zo((CMCSAEvtTrigger*)m_event);
        }

        public int GetStimulusNumber()
        {
            return NativeMethods.zn((CMCSAEvtTrigger*)m_event);
        }

        public int GetManualTriggerCount()
        {
            return NativeMethods.zm((CMCSAEvtTrigger*)m_event);
        }

        public short GetADData()
        {
            return NativeMethods.zl((CMCSAEvtTrigger*)m_event);
        }
    }

    public unsafe class CMC_InfoSpikeNet
    {
        private CMCSAInfoSpike* m_InfoSpike;

        public CMC_InfoSpikeNet(CMCSAInfoSpike* infoSpike)
        {
            m_InfoSpike = infoSpike;
        }

        public int GetPreTrigger_us()
        {
            return NativeMethods.zq(m_InfoSpike);
        }

        public int GetPostTrigger_us()
        {
            return NativeMethods.zp(m_InfoSpike);
        }
    }
}
