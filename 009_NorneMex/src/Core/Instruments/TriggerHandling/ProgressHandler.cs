/*
 * Tracks, per stream, the latest reported progress timestamp, whether the stream has finished and
 * whether it sends progress at all. Three dictionaries share one key set, because AddStream and
 * RemoveStream add and remove each stream in all three together under syncLock. SetProgress and
 * SetStreamFinished update entries; GetMinimalProgress, IsStreamFinished and StreamsFinished read
 * them back. Unknown stream IDs are ignored on update and read as false or 0. The reset methods
 * put every tracked stream back to a common timestamp or to unfinished.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
  /// <summary>
  /// The ProgressHandler manages the progress information as a dictionary.
  /// </summary>
  public class ProgressHandler
  {
    /// <summary>
    /// Holds the last TimestampTo per stream. Its keys are also the set of tracked streams that
    /// ContainsStreamID checks.
    /// </summary>
    private readonly Dictionary<StreamID, long> progressDictionary;
    private readonly Dictionary<StreamID, bool> streamFinished;
    private readonly Dictionary<StreamID, bool> doesNotSendProgress;
    private readonly object syncLock;

    public ProgressHandler()
    {
      progressDictionary = new Dictionary<StreamID, long>();
      streamFinished = new Dictionary<StreamID, bool>();
      doesNotSendProgress = new Dictionary<StreamID, bool>();
      syncLock = new object();
    }

    /// <summary>
    /// A duplicate ID is ignored, so calling this again does not change the existing doesNotSend
    /// flag or reset the progress.
    /// </summary>
    public void AddStream(StreamID streamID, bool doesNotSend)
    {
      lock (syncLock)
      {
        if (!ContainsStreamID(streamID))
        {
          progressDictionary.Add(streamID, 0);
          streamFinished.Add(streamID, false);
          doesNotSendProgress.Add(streamID, doesNotSend);
        }
      }
    }

    public void RemoveStream(StreamID streamID)
    {
      lock (syncLock)
      {
        if (ContainsStreamID(streamID))
        {
          progressDictionary.Remove(streamID);
          streamFinished.Remove(streamID);
          doesNotSendProgress.Remove(streamID);
        }
      }
    }

    public void UpdateDoesNotSendProgress(StreamID streamID, bool doesNotSend)
    {
      if (ContainsStreamID(streamID))
      {
        doesNotSendProgress[streamID] = doesNotSend;
      }
    }

    private bool ContainsStreamID(StreamID streamID)
    {
      // Matches by Equals over every key in turn rather than by a hash lookup.
      return progressDictionary.Keys.Any(i => i.Equals(streamID));
    }

    public void SetProgress(ProgressEventArgs progressEventArgs)
    {
      lock (syncLock)
      {
        if (ContainsStreamID(progressEventArgs.StreamID))
        {
          // Overwrites with the newest TimestampTo, even if it is lower than the stored value;
          // untracked streams are skipped.
          progressDictionary[progressEventArgs.StreamID] = progressEventArgs.TimestampTo;
        }
      }
    }

    public void SetStreamFinished(StreamID streamID)
    {
      lock (syncLock)
      {
        // Finds keys by Equals and updates only when exactly one key matches.
        List<StreamID> results = streamFinished.Keys.Where(i => i.Equals(streamID)).ToList();
        if (results.Count == 1)
        {
          streamFinished[results.First()] = true;
        }
      }
    }

    public bool IsStreamFinished(StreamID streamID)
    {
      lock (syncLock)
      {
        List<StreamID> results = streamFinished.Keys.Where(i => i.Equals(streamID)).ToList();
        if (results.Count == 1)
        {
          return streamFinished[results.First()];
        }
      }
      // Reached for an untracked stream, which therefore reads as not finished.
      return false;
    }

    public bool DoesAnyStreamSendProgress()
    {
      // False when no stream is tracked; true only if at least one tracked stream is
      // flagged as sending progress.
      lock (syncLock)
      {
        return doesNotSendProgress.Any(i => i.Value == false);
      }
    }

    public long GetMinimalProgress()
    {
      long minVal = long.MaxValue;
      lock (syncLock)
      {
        if (progressDictionary.Count > 0)
        {
          // Indexing doesNotSendProgress directly relies on it having the same keys as
          // progressDictionary.
          Dictionary<StreamID, long> progressingStreams = progressDictionary.Where(kvp => !doesNotSendProgress[kvp.Key])
            .ToDictionary(p => p.Key, p => p.Value);
          if (progressingStreams.Count > 0)
          {
            long val =  progressingStreams.Values.Min();
            if (val < minVal)
            {
              minVal = val;
            }
          }
          else
          {
            Trace.TraceWarning("GetMinimalProgress called with no valid stream, progress keeps being 0");
          }
        }
      }
      // long.MaxValue serves as a "nothing found" marker, so no streams, or no progressing
      // streams, yield 0. Example: A=500, B=300 (does not send), C=800 gives 500.
      if (minVal == long.MaxValue)
      {
        minVal = 0;
      }
      return minVal;
    }

    public void ResetProgressTimestamps()
    {
      ResetProgressTimestamps(0);
    }

    public void ResetProgressTimestamps(long currentTimeStampInMicroSeconds)
    {
      lock (syncLock)
      {
        // Loops over a copy of the keys so the dictionary can be written inside the loop.
        foreach (StreamID s in progressDictionary.Keys.ToList())
        {
          progressDictionary[s] = currentTimeStampInMicroSeconds;
        }
      }
    }

    public void ResetStreamsFinished()
    {
      lock (syncLock)
      {
        foreach (StreamID s in streamFinished.Keys.ToArray())
        {
          streamFinished[s] = false;
        }
      }
    }

    public bool StreamsFinished()
    {
      lock (syncLock)
      {
        // All returns true on an empty set, so this is true when no stream is tracked.
        return streamFinished.Values.All(finished => finished);
      }
    }
  }
}
