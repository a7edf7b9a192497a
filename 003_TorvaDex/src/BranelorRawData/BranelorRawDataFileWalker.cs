/*
 * Walks the recordings of a raw data reader and hands each kind of stream to a handler supplied by
 * the caller. The caller sets up to five factory properties, one per stream kind. For each
 * recording header, Process checks the kinds in a fixed order, builds a handler from the factory
 * with the recording id and the streams selected for export, and drives it through OpenStream,
 * ProcessItems and CloseStream. A kind whose factory is null is skipped. Selection takes all
 * streams when the Guid list is null and otherwise filters them to the listed Guids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.RawDataFileIO;
using Branelor.DataStream;

namespace TorvaDex.BranelorRawData
{
    public class BranelorRawDataFileWalker
    {
        /// <summary>
        /// Called with the recording id and the selected analog streams of that recording. Leaving
        /// it null skips analog streams.
        /// </summary>
        public Func<int, Dictionary<Guid, InfoStreamAnalog>, IBranelorStreamHandler<InfoStreamAnalog> > GetAnalogStreamHandler
        {
            get; set;
        }

        public Func<int, Dictionary<Guid, InfoStreamFrame>, IBranelorStreamHandler<InfoStreamFrame>> GetFrameStreamHandler
        {
            get; set;
        }

        public Func<int, Dictionary<Guid, InfoStreamEvent>, IBranelorStreamHandler<InfoStreamEvent>> GetEventStreamHandler
        {
            get; set;
        }

        public Func<int, Dictionary<Guid, InfoStreamSegment>, IBranelorStreamHandler<InfoStreamSegment>> GetSegmentStreamHandler
        {
            get; set;
        }

        public Func<int, Dictionary<Guid, InfoStreamTimeStamp>, IBranelorStreamHandler<InfoStreamTimeStamp>> GetTsStreamHandler
        {
            get; set;
        }

        /// <summary>
        /// Recordings are visited in the key order of RecordingHdr, and within each recording the
        /// order is analog, frame, event, segment, timestamp. With a null list every non-empty
        /// group is processed; with an empty list nothing is, since no Guid can match.
        /// </summary>
        public void Process(IRawDataReader dataReader, List<Guid> guidsForExport) 
        {
            foreach (int recordingHdrId in dataReader.RecordingHdr.Keys)
            {
                RecordingHeader rHdr = dataReader.RecordingHdr[recordingHdrId];


                //AnalogStreams
                if (this.GetAnalogStreamHandler != null)
                {
                    // A handler is created only when there is something to process. With no list
                    // the group must be non-empty; with a list, at least one listed Guid must be a
                    // key of the group. Example: analog keys {A, B} and list [B, C] match through
                    // B, and the handler receives only {B}.
                    if ((guidsForExport == null && rHdr.AnalogStreams.Count > 0) ||
                        (guidsForExport != null && this.ContainsStreamForExport(rHdr.AnalogStreams.Keys.ToList(), guidsForExport)))
                    {
                        IBranelorStreamHandler<InfoStreamAnalog> streamHandler =
                            this.GetAnalogStreamHandler(recordingHdrId, this.GetAnalogStreamsForExport(rHdr.AnalogStreams, guidsForExport));

                        // The handler is opened, fed and closed in this order within one recording
                        // before the next stream kind is looked at. If ProcessItems throws,
                        // CloseStream is not reached.
                        streamHandler.OpenStream();
                        streamHandler.ProcessItems();
                        streamHandler.CloseStream();
                    }
                }

                //Frame Streams
                if (this.GetFrameStreamHandler != null)
                {
                    // Frame streams follow the same rule. The statistics code sets this factory to
                    // null for Nex and CED, which skips this block.
                    if ((guidsForExport == null && rHdr.FrameStreams.Count > 0) ||
                        (guidsForExport != null && this.ContainsStreamForExport(rHdr.FrameStreams.Keys.ToList(), guidsForExport)))
                    {
                        IBranelorStreamHandler<InfoStreamFrame> streamHandler =
                            this.GetFrameStreamHandler(recordingHdrId, this.GetFrameStreamsForExport(rHdr.FrameStreams, guidsForExport));

                        streamHandler.OpenStream();
                        streamHandler.ProcessItems();
                        streamHandler.CloseStream();
                    }
                }

                //Event streams
                if (this.GetEventStreamHandler != null)
                {
                    if ((guidsForExport == null && rHdr.EventStreams.Count > 0) ||
                        (guidsForExport != null && this.ContainsStreamForExport(rHdr.EventStreams.Keys.ToList(), guidsForExport)))
                    {
                        IBranelorStreamHandler<InfoStreamEvent> streamHandler =
                            this.GetEventStreamHandler(recordingHdrId, this.GetEventStreamsForExport(rHdr.EventStreams, guidsForExport));

                        streamHandler.OpenStream();
                        streamHandler.ProcessItems();
                        streamHandler.CloseStream();
                    }
                }

                //Segment streams
                if (this.GetSegmentStreamHandler != null)
                {
                    if ((guidsForExport == null && rHdr.SegmentStreams.Count > 0) ||
                        (guidsForExport != null && this.ContainsStreamForExport(rHdr.SegmentStreams.Keys.ToList(), guidsForExport)))
                    {
                        IBranelorStreamHandler<InfoStreamSegment> streamHandler =
                            this.GetSegmentStreamHandler(recordingHdrId, this.GetSegmentStreamsForExport(rHdr.SegmentStreams, guidsForExport));

                        streamHandler.OpenStream();
                        streamHandler.ProcessItems();
                        streamHandler.CloseStream();
                    }
                }

                //TimeStamp Streams
                if (this.GetTsStreamHandler != null)
                {
                    if ((guidsForExport == null && rHdr.TimeStampStreams.Count > 0) ||
                        (guidsForExport != null && this.ContainsStreamForExport(rHdr.TimeStampStreams.Keys.ToList(), guidsForExport)))
                    {
                        IBranelorStreamHandler<InfoStreamTimeStamp> streamHandler =
                            this.GetTsStreamHandler(recordingHdrId, this.GetTimestampStreamsForExport(rHdr.TimeStampStreams, guidsForExport));

                        streamHandler.OpenStream();
                        streamHandler.ProcessItems();
                        streamHandler.CloseStream();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true on the first listed Guid found in the group. The cost is the list length
        /// times the group size, since List.Contains scans linearly.
        /// </summary>
        private bool ContainsStreamForExport(List<Guid> guidsOfStreamGroup, List<Guid> guidsForExport)
        {
            foreach (Guid guid in guidsForExport)
            {
                if (guidsOfStreamGroup.Contains(guid))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null list returns the reader's own dictionary instance, so the handler sees the same
        /// object the recording header holds. Otherwise the result holds the listed Guids present
        /// in the group, added in list order, and unknown Guids are dropped.
        /// </summary>
        private Dictionary<Guid, InfoStreamAnalog> GetAnalogStreamsForExport(Dictionary<Guid, InfoStreamAnalog> analogStreams, List<Guid> guidsForExport)
        {
            if (guidsForExport == null)
            {
                return analogStreams;
            }

            Dictionary<Guid, InfoStreamAnalog> ret = new Dictionary<Guid, InfoStreamAnalog>();

            foreach (Guid currGuid in guidsForExport)
            {
                if (analogStreams.ContainsKey(currGuid))
                {
                    // There is no duplicate check here, so a Guid listed twice in guidsForExport
                    // makes Dictionary.Add throw ArgumentException. The same holds for the frame,
                    // segment and timestamp variants.
                    ret.Add(currGuid, analogStreams[currGuid]);
                }
            }

            return ret;
        }

        /// <summary>
        /// Applies the same selection as for analog streams, to frame streams.
        /// </summary>
        private Dictionary<Guid, InfoStreamFrame> GetFrameStreamsForExport(Dictionary<Guid, InfoStreamFrame> frameStreams, List<Guid> guidsForExport)
        {
            if (guidsForExport == null)
            {
                return frameStreams;
            }

            Dictionary<Guid, InfoStreamFrame> ret = new Dictionary<Guid, InfoStreamFrame>();

            foreach (Guid currGuid in guidsForExport)
            {
                if (frameStreams.ContainsKey(currGuid))
                {
                    ret.Add(currGuid, frameStreams[currGuid]);
                }
            }

            return ret;
        }

        private Dictionary<Guid, InfoStreamEvent> GetEventStreamsForExport(Dictionary<Guid, InfoStreamEvent> eventStreams, List<Guid> guidsForExport)
        {
            if (guidsForExport == null)
            {
                return eventStreams;
            }

            Dictionary<Guid, InfoStreamEvent> ret = new Dictionary<Guid, InfoStreamEvent>();

            foreach (Guid currGuid in guidsForExport)
            {
                // The extra ContainsKey check on ret lets a Guid appear more than once in the list
                // without Add throwing.
                if (eventStreams.ContainsKey(currGuid) && !ret.ContainsKey(currGuid))
                {
                    ret.Add(currGuid, eventStreams[currGuid]);
                }
            }

            return ret;
        }

        private Dictionary<Guid, InfoStreamSegment> GetSegmentStreamsForExport(Dictionary<Guid, InfoStreamSegment> segmentStreams, List<Guid> guidsForExport)
        {
            if (guidsForExport == null)
            {
                return segmentStreams;
            }

            Dictionary<Guid, InfoStreamSegment> ret = new Dictionary<Guid, InfoStreamSegment>();

            foreach (Guid currGuid in guidsForExport)
            {
                if (segmentStreams.ContainsKey(currGuid))
                {
                    ret.Add(currGuid, segmentStreams[currGuid]);
                }
            }

            return ret;
        }

        /// <summary>
        /// Applies the same selection rule to timestamp streams, whose result feeds
        /// GetTsStreamHandler.
        /// </summary>
        private Dictionary<Guid, InfoStreamTimeStamp> GetTimestampStreamsForExport(Dictionary<Guid, InfoStreamTimeStamp> timestampStreams, List<Guid> guidsForExport)
        {
            if (guidsForExport == null)
            {
                return timestampStreams;
            }

            Dictionary<Guid, InfoStreamTimeStamp> ret = new Dictionary<Guid, InfoStreamTimeStamp>();

            foreach (Guid currGuid in guidsForExport)
            {
                if (timestampStreams.ContainsKey(currGuid))
                {
                    ret.Add(currGuid, timestampStreams[currGuid]);
                }
            }

            return ret;
        }
    }
}
