/*
 * Wraps native stream-file objects (channel, chunk, timestamp, events, spike info) in managed
 * classes whose methods forward straight to NativeMethods. Data flows from a chunk to new
 * timestamp copies and to an event wrapper placed at the chunk's first event; the spike and
 * trigger subclasses read that event's fields, and Next steps it on. Every wrapper except
 * CMC_TimeStampNet only borrows its pointer and frees nothing. CMC_TimeStampNet owns a native copy
 * that is released only when Dispose(true) runs.
 */
using System;
using System.Runtime.InteropServices;

namespace MC_StreamNetLib
{
    /// <summary>
    /// Borrowed pointer. This wrapper never frees it.
    /// </summary>
    public unsafe class CMC_ChannelNet
    {
        /// <summary>
        /// Borrowed from the stream that produced it (CMC_StreamNet.GetChannel), so the wrapper
        /// must not outlive that stream's file.
        /// </summary>
        private CMCSAChannel* m_channel;

        public CMC_ChannelNet(CMCSAChannel* channel)
        {
            m_channel = channel;
        }

        public void SetChID(int lChID)
        {
            // Writes into the native channel, so every wrapper holding the same pointer sees the
            // new ID.
            NativeMethods.CMCSAChannel_SetChID(m_channel, lChID);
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
        /// <summary>
        /// Public and borrowed, so outside code can pass it to native calls, but must not free it.
        /// </summary>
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
            return new CMC_TimeStampNet(NativeMethods.CMCSAChunk_GetTimeStampFrom(m_chunk));
        }

        public CMC_TimeStampNet GetTimeStampTo()
        {
            // Like GetTimeStampFrom, each call allocates an owned copy, so repeated calls need
            // separate disposal.
            return new CMC_TimeStampNet(NativeMethods.CMCSAChunk_GetTimeStampTo(m_chunk));
        }

        public int GetSize()
        {
            return NativeMethods.CMCSAChunk_GetSize(m_chunk);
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
            // Both first-event getters read the same native first event and differ only in the
            // unchecked cast, so the caller must pick the one matching the stream's kind.
            CMCSAEvent* evt = NativeMethods.CMCSAChunk_GetFirstEvent(m_chunk);
            return evt == null ? null : new CMC_EvtTriggerNet((CMCSAEvtTrigger*)evt);
        }

        public CMC_EvtSpikeNet GetFirstEvtSpike()
        {
            CMCSAEvent* evt = NativeMethods.CMCSAChunk_GetFirstEvent(m_chunk);
            // Casting a trigger event to a spike here would make the spike getters read the wrong
            // native layout.
            return evt == null ? null : new CMC_EvtSpikeNet((CMCSAEvtSpike*)evt);
        }
    }

    public unsafe partial class CMC_TimeStampNet : IDisposable
    {
        /// <summary>
        /// Owned, unlike the other wrappers' pointers, because the constructor stores a copy.
        /// </summary>
        private CMCSATimeStamp* m_timestamp;

        /// <summary>
        /// Stores the copy CMCSATimeStamp_Copy returns, not the pointer passed in.
        /// </summary>
        public CMC_TimeStampNet(CMCSATimeStamp* timestamp)
        {
            // Copying detaches this wrapper from the source pointer's lifetime, so the timestamp
            // stays readable after the chunk or event it came from is gone.
            m_timestamp = NativeMethods.CMCSATimeStamp_Copy(timestamp);
        }

        /// <summary>
        /// The DateTime constructor throws ArgumentOutOfRangeException for any component out of
        /// range. Precision below a millisecond is dropped here.
        /// </summary>
        public DateTime GetGmtDateTime()
        {
            // Each component is read by a separate native call. A millisecond value of 1000, for
            // example, makes the constructor throw.
            return new DateTime
                (NativeMethods.CMCSATimeStamp_GetYear(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetMonth(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetDay(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetHour(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetMinute(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetSecond(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetMillisecond(m_timestamp),
                DateTimeKind.Utc);
        }

        /// <summary>
        /// DateTimeKind.Local only labels the value; no time zone conversion happens. A tick is 100
        /// ns.
        /// </summary>
        public long GetLocalDateTimeTicks()
        {
            // Ticks count from midnight of 1 January in year 1; the sub-millisecond parts are
            // added below, so the result keeps precision that GetGmtDateTime drops.
            long ldotnetticks = new DateTime
                (NativeMethods.CMCSATimeStamp_GetYear(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetMonth(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetDay(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetHour(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetMinute(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetSecond(m_timestamp),
                NativeMethods.CMCSATimeStamp_GetMillisecond(m_timestamp),
                DateTimeKind.Local).Ticks;
            // Microseconds are scaled by 10 and nanoseconds by 1/100, truncating. For example, 250 µs and 370 ns
            // add 2500 + 3 = 2503 ticks.
            ldotnetticks = NativeMethods.CMCSATimeStamp_GetMicrosecond(m_timestamp) * 10 + ldotnetticks;
            return NativeMethods.CMCSATimeStamp_GetNanosecond(m_timestamp) / 100 + ldotnetticks;
        }

        /// <summary>
        /// With disposing false nothing is released, so the native copy is freed only through the
        /// public Dispose.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyTimeStamp();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization tells the runtime the cleanup has already run through this
            // call.
            GC.SuppressFinalize(this);
        }
    }

    public unsafe class CMC_EventNet
    {
        /// <summary>
        /// Protected so the spike and trigger subclasses can cast it to their own native type.
        /// </summary>
        protected CMCSAEvent* m_event;

        public CMC_EventNet(CMCSAEvent* evt)
        {
            // Stored as given, with no copy and no null check; a null here reaches every getter.
            m_event = evt;
        }

        public short GetYear()
        {
            return NativeMethods.CMCSAEvent_GetYear(m_event);
        }

        public short GetMonth()
        {
            return NativeMethods.CMCSAEvent_GetMonth(m_event);
        }

        public short GetDay()
        {
            return NativeMethods.CMCSAEvent_GetDay(m_event);
        }

        public short GetHour()
        {
            return NativeMethods.CMCSAEvent_GetHour(m_event);
        }

        public short GetMinute()
        {
            return NativeMethods.CMCSAEvent_GetMinute(m_event);
        }

        public short GetSecond()
        {
            return NativeMethods.CMCSAEvent_GetSecond(m_event);
        }

        public short GetMillisecond()
        {
            return NativeMethods.CMCSAEvent_GetMillisecond(m_event);
        }

        public short GetMicrosecond()
        {
            return NativeMethods.CMCSAEvent_GetMicrosecond(m_event);
        }

        public short GetNanosecond()
        {
            return NativeMethods.CMCSAEvent_GetNanosecond(m_event);
        }

        /// <summary>
        /// The offset from recording start is split over four getters: whole seconds as int, then
        /// millisecond, microsecond and nanosecond parts as short.
        /// </summary>
        public int GetSecondFromStart()
        {
            return NativeMethods.CMCSAEvent_GetSecondFromStart(m_event);
        }

        public short GetMillisecondFromStart()
        {
            return NativeMethods.CMCSAEvent_GetMillisecondFromStart(m_event);
        }

        public short GetMicrosecondFromStart()
        {
            return NativeMethods.CMCSAEvent_GetMicrosecondFromStart(m_event);
        }

        public short GetNanosecondFromStart()
        {
            return NativeMethods.CMCSAEvent_GetNanosecondFromStart(m_event);
        }

        /// <summary>
        /// U1 marshals the result as a one-byte bool.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Next()
        {
            // Takes no argument and returns only a bool, so any move to another event happens
            // inside the native object that this same wrapper keeps pointing at.
            return NativeMethods.CMCSAEvent_Next(m_event);
        }
    }

    /// <summary>
    /// The getters cast m_event back to CMCSAEvtSpike. They assume the instance was built from a
    /// spike pointer.
    /// </summary>
    public unsafe class CMC_EvtSpikeNet : CMC_EventNet
    {
        /// <summary>
        /// The cast only reinterprets the pointer; nothing is checked or copied.
        /// </summary>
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

        /// <summary>
        /// Every spike getter below casts m_event back to CMCSAEvtSpike before the native call.
        /// </summary>
        public int GetCount()
        {
            return NativeMethods.CMCSAEvtSpike_GetCount((CMCSAEvtSpike*)m_event);
        }

        public int GetPreEvent()
        {
            return NativeMethods.CMCSAEvtSpike_GetPreEvent((CMCSAEvtSpike*)m_event);
        }

        public short GetChannel()
        {
            return NativeMethods.CMCSAEvtSpike_GetChannel((CMCSAEvtSpike*)m_event);
        }

        public short GetUnitID()
        {
            return NativeMethods.CMCSAEvtSpike_GetUnitID((CMCSAEvtSpike*)m_event);
        }

        public short GetHWID()
        {
            return NativeMethods.CMCSAEvtSpike_GetHWID((CMCSAEvtSpike*)m_event);
        }

        /// <summary>
        /// iIndex is not range-checked here.
        /// </summary>
        public short GetADData(int iIndex)
        {
            return NativeMethods.CMCSAEvtSpike_GetADData((CMCSAEvtSpike*)m_event, iIndex);
        }

        public CMC_TimeStampNet GetTimeStamp()
        {
            // Uses the base event's timestamp call on the uncast pointer and returns an owned copy
            // that the caller disposes.
            return new CMC_TimeStampNet(NativeMethods.CMCSAEvent_GetTimeStamp(m_event));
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

        /// <summary>
        /// Like the spike default constructor, this leaves m_event null for every later getter.
        /// </summary>
        public CMC_EvtTriggerNet()
            : base(null)
        {
        }

        public CMC_TimeStampNet GetTimeStamp()
        {
            // Same base-event timestamp call as the spike class; the result is a new owned copy
            // per call.
            return new CMC_TimeStampNet(NativeMethods.CMCSAEvent_GetTimeStamp(m_event));
        }

        public int GetTrialNumber()
        {
            return NativeMethods.CMCSAEvtTrigger_GetTrialNumber((CMCSAEvtTrigger*)m_event);
        }

        public int GetStimulusNumber()
        {
            return NativeMethods.CMCSAEvtTrigger_GetStimulusNumber((CMCSAEvtTrigger*)m_event);
        }

        public int GetManualTriggerCount()
        {
            return NativeMethods.CMCSAEvtTrigger_GetManualTriggerCount((CMCSAEvtTrigger*)m_event);
        }

        public short GetADData()
        {
            // Unlike the spike's GetADData, this takes no index and returns a single value.
            return NativeMethods.CMCSAEvtTrigger_GetADData((CMCSAEvtTrigger*)m_event);
        }
    }

    public unsafe class CMC_InfoSpikeNet
    {
        /// <summary>
        /// Borrowed from the stream through CMC_StreamNet.GetInfoSpike, which returns this wrapper
        /// only for a non-null pointer.
        /// </summary>
        private CMCSAInfoSpike* m_InfoSpike;

        public CMC_InfoSpikeNet(CMCSAInfoSpike* infoSpike)
        {
            m_InfoSpike = infoSpike;
        }

        /// <summary>
        /// The _us suffix marks microseconds; paired with GetPostTrigger_us it bounds the spike
        /// window around the trigger.
        /// </summary>
        public int GetPreTrigger_us()
        {
            return NativeMethods.CMCSAInfoSpike_GetPreTrigger_us(m_InfoSpike);
        }

        public int GetPostTrigger_us()
        {
            return NativeMethods.CMCSAInfoSpike_GetPostTrigger_us(m_InfoSpike);
        }
    }
}
