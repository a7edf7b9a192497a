/*
 * Base for stream handlers: it keeps the recording id and the selected streams, and ProcessItems
 * calls the abstract ProcessItem once per Guid and stream pair, in dictionary enumeration order.
 * OpenStream and CloseStream do nothing unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;

using Branelor.DataStream;

namespace TorvaDex.BranelorRawData
{
    public abstract class BranelorStreamHandlerBase<T> : IBranelorStreamHandler<T> where T : InfoStreamBase
    {
        protected int recordingHdrId;
        protected Dictionary<Guid, T> stream;

        public BranelorStreamHandlerBase(int recordingHdrId, Dictionary<Guid, T> stream)
        {
            this.recordingHdrId = recordingHdrId;
            this.stream = stream;
        }

        public void ProcessItems()
        {
            foreach (KeyValuePair<Guid, T> s in this.stream)
            {
                this.ProcessItem(s);
            }
        }

        protected abstract void ProcessItem(KeyValuePair<Guid, T> item);

        public virtual void OpenStream()
        {
        }

        public virtual void CloseStream()
        {
        }
    }
}
