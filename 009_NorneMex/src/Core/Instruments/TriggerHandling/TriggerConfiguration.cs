/*
 * Describes one recording trigger: its type, the start and stop event streams with optional entity
 * IDs, pre- and post-trigger times and a name, with YAXLib attributes controlling XML
 * serialization. GetTriggerMode classifies the trigger as Event, Timer or Manual from its type and
 * whether the needed streams and times are set. The Is*Trigger predicates test an incoming event's
 * stream; their entity overloads also accept -1 on either side as a wildcard.
 * SetTriggerStreamIfNotExisting and RemoveStreamID fill in or clear the stream references, and
 * only the former raises EvtConfigurationChanged. GetDisplayString and DebugPrint render the setup
 * as text.
 */
using System;
using Branelor.DataStream;
using YAXLib;
using NorneMex.Core.Streams;
using NorneMex.Utilities;

namespace NorneMex.Core.Instruments.TriggerHandling
{
  public class TriggerConfiguration
  {
    /// <summary>
    /// Raised only from SetTriggerStreamIfNotExisting, each time it assigns a stream.
    /// </summary>
    public event Action<EventArgs> EvtConfigurationChanged;

    public TriggerConfiguration()
    {
      // -1 means "no entity". The entity-aware Is*Trigger overloads treat it as matching any
      // entity.
      EventEntityIDStart = -1;
      EventEntityIDStop = -1;
      InfoEventStart = new InfoStreamEvent();
      InfoEventStop = new InfoStreamEvent();
    }

    /// <summary>
    /// The int pre-trigger value is widened into PreTriggerTimeMilliSec.
    /// </summary>
    public TriggerConfiguration(string name, EnTriggerType t, StreamID startID, StreamID stopID, long postTriggerTimeMilliSec, int preTrigger)
    {
      Name = name;
      TriggerType = t;
      EventStreamIDStart = startID;
      EventStreamIDStop = stopID;
      PostTriggerTimeMilliSec = postTriggerTimeMilliSec;
      PreTriggerTimeMilliSec = preTrigger;
      EventEntityIDStart = -1;
      EventEntityIDStop = -1;
      InitDefaultInfoStreamEventStartStop();
    }

    public void InitDefaultInfoStreamEventStartStop()
    {
      InfoEventStart = new InfoStreamEvent();
      InfoEventStop = new InfoStreamEvent();
    }

    private void OnEvtConfigurationChanged()
    {
      // Copying to a local keeps an unsubscribe between the null check and the call from invoking
      // null.
      Action<EventArgs> handler = EvtConfigurationChanged;
      if (handler != null)
        handler(EventArgs.Empty);
    }

    /// <summary>
    /// Copies only type, stream and entity IDs, times and name. The InfoEvent objects, StartTime
    /// and StopTime stay as they were, and no change event is raised.
    /// </summary>
    public void Copy(TriggerConfiguration tc)
    {
      Name = tc.Name;
      TriggerType = tc.TriggerType;
      EventStreamIDStart = tc.EventStreamIDStart;
      EventEntityIDStart = tc.EventEntityIDStart;
      EventStreamIDStop = tc.EventStreamIDStop;
      EventEntityIDStop = tc.EventEntityIDStop;
      PostTriggerTimeMilliSec = tc.PostTriggerTimeMilliSec;
      PreTriggerTimeMilliSec = tc.PreTriggerTimeMilliSec;
    }

    public EnTriggerType TriggerType { get; set; }

    public StreamID EventStreamIDStart { get; set; }

    [YAXErrorIfMissed(YAXExceptionTypes.Warning), YAXCustomSerializer(typeof(InfoStreamEventSerializer))]
    public InfoStreamEvent InfoEventStart { get; set; }

    /// <summary>
    /// If the value is missing from serialized data it becomes 0, not -1, so it then matches only
    /// entity 0 or events sent with -1.
    /// </summary>
    [YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = 0)]
    public int EventEntityIDStart { get; set; }

    public StreamID EventStreamIDStop { get; set; }

    [YAXErrorIfMissed(YAXExceptionTypes.Warning), YAXCustomSerializer(typeof(InfoStreamEventSerializer))]
    public InfoStreamEvent InfoEventStop { get; set; }

    [YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = 0)]
    public int EventEntityIDStop { get; set; }

    public long PostTriggerTimeMilliSec { get; set; }

    public int PreTriggerTimeMilliSec { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Missing values are silently set to 0.
    /// </summary>
    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
    public long StartTime { get; set; }

    [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
    public long StopTime { get; set; }

    public EnTriggerMode GetTriggerMode()
    {
      // Manual is the fallback whenever an event type lacks its stream or time. For example,
      // EventDuration with PostTriggerTimeMilliSec of 0 stays Manual.
      EnTriggerMode mode = EnTriggerMode.Manual;
      switch (TriggerType)
      {
        case EnTriggerType.EventStart:
          if (EventStreamIDStart != null)
            mode = EnTriggerMode.Event;
          break;
        case EnTriggerType.EventStartStop:
          if (EventStreamIDStart != null && EventStreamIDStop != null)
            mode = EnTriggerMode.Event;
          break;
        case EnTriggerType.EventDuration:
          if (EventStreamIDStart != null && PostTriggerTimeMilliSec > 0)
            mode = EnTriggerMode.Event;
          break;
        case EnTriggerType.EventSweep:
          if (EventStreamIDStart != null && PostTriggerTimeMilliSec > 0)
            mode = EnTriggerMode.Event;
          break;
        case EnTriggerType.EventStop:
          if (EventStreamIDStop != null)
            mode = EnTriggerMode.Event;
          break;
        // Timer types need no stream and are always Timer.
        case EnTriggerType.TimerStart:
          mode = EnTriggerMode.Timer;
          break;
        case EnTriggerType.TimerStop:
          mode = EnTriggerMode.Timer;
          break;
      }
      return mode;
    }

    public bool IsToggleTrigger(StreamID streamID, int entityID)
    {      
      // Example: with EventEntityIDStart 3, events with entity 3 or -1 match and entity 4 does
      // not; with EventEntityIDStart -1, every entity matches. The stop entity is not consulted.
      return IsToggleTrigger(streamID) &&
             (EventEntityIDStart == entityID || // the entity ID matches the one expected
             EventEntityIDStart == -1 || // trigger was configured without entity ID
             entityID == -1 // event was received without entity ID
             );
    }

    /// <summary>
    /// This method is used in Manager.FireTriggerForStream to determine if a
    /// recording needs to be stopped that was started by a trigger EventStartStop.
    /// 
    /// This is important for trigger Event Start Stop. 
    /// For trigger EventStop, the "Manager.CheckEventStopTrigger" instead of "Manager.FireTriggerForStream" is checked.
    /// It is used to determine if a recording needs to be stopped that was started by a trigger EventStop.
    /// </summary>
    public bool IsToggleTrigger(StreamID streamID)
    {
      bool res = false;
      // A toggle needs the same stream as both start and stop, so each event on it alternates
      // between starting and stopping.
      if (TriggerType == EnTriggerType.EventStartStop && //trigger type is correct and 
          EventStreamIDStart != null && EventStreamIDStart.Equals(streamID) && EventStreamIDStart.Equals(EventStreamIDStop))
        res = true;
      return res;
    }

    public bool IsStartTrigger(StreamID streamID, int entityID)
    {
      return IsStartTrigger(streamID) &&
             (EventEntityIDStart == entityID || // the entity ID matches the one expected
             EventEntityIDStart == -1 || // trigger was configured without entity ID
             entityID == -1 // event was received without entity ID
             );
    }

    public bool IsStartTrigger(StreamID streamID)
    {
      bool res = false;
      // EventStartStop also counts as a start trigger, so a toggle stream satisfies both this and
      // IsStopTrigger.
      if ((TriggerType == EnTriggerType.EventStartStop || TriggerType == EnTriggerType.EventStart)
        && EventStreamIDStart != null && EventStreamIDStart.Equals(streamID))
        res = true;
      return res;
    }

    public bool IsStopTrigger(StreamID streamID, int entityID)
    {
      return IsStopTrigger(streamID) &&
             (EventEntityIDStop == entityID || // the entity ID matches the one expected
             EventEntityIDStop == -1 || // trigger was configured without entity ID
             entityID == -1 // event was received without entity ID
             );
    }

    public bool IsStopTrigger(StreamID streamID)
    {
      bool res = false;
      // Stop matching uses EventEntityIDStop in the entity overload, unlike the other predicates.
      if ((TriggerType == EnTriggerType.EventStartStop || TriggerType == EnTriggerType.EventStop)
        &&
        EventStreamIDStop != null && EventStreamIDStop.Equals(streamID))
        res = true;
      return res;
    }

    public bool IsSweepTrigger(StreamID streamID, int entityID)
    {
      return IsSweepTrigger(streamID) &&
             (EventEntityIDStart == entityID || // the entity ID matches the one expected
             EventEntityIDStart == -1 || // trigger was configured without entity ID
             entityID == -1 // event was received without entity ID
             );
        
    }

    public bool IsSweepTrigger(StreamID streamID)
    {
      bool res = false;

      // Sweep and duration triggers both key on the start stream only.
      if (TriggerType == EnTriggerType.EventSweep && EventStreamIDStart != null && EventStreamIDStart.Equals(streamID))
        res = true;
      return res;
    }

    public bool IsDurationTrigger(StreamID streamID, int entityID)
    {
       return IsDurationTrigger(streamID) &&
             (EventEntityIDStart == entityID || // the entity ID matches the one expected
             EventEntityIDStart == -1 || // trigger was configured without entity ID
             entityID == -1 // event was received without entity ID
             );
    }

    public bool IsDurationTrigger(StreamID streamID)
    {
      bool res = false;
      if (TriggerType == EnTriggerType.EventDuration && EventStreamIDStart != null &&
          EventStreamIDStart.Equals(streamID))
        res = true;
      return res;
    }

    public string DebugPrint()
    {
      // Null streams print as "null"; the line ends with a newline.
      return string.Format("TriggerConfig {0} {1} {2} {3}\n", TriggerType, EventStreamIDStart == null ? "null" : EventStreamIDStart.ToDebugString(),
                           EventStreamIDStop == null ? "null" : EventStreamIDStop.ToDebugString(), PostTriggerTimeMilliSec);
    }

    public override string ToString()
    {
      return Name;
    }

    /// <summary>
    /// Called when any ID is regenerated
    /// </summary>
    public void RemoveStreamID(StreamID streamID)
    {
      // Clearing a stream also resets its entity to -1. An EventStart trigger that loses its start
      // stream then reports Manual from GetTriggerMode.
      if (EventStreamIDStart != null && EventStreamIDStart.Equals(streamID))
      {
        EventStreamIDStart = null;
        EventEntityIDStart = -1;
      }

      if (EventStreamIDStop != null && EventStreamIDStop.Equals(streamID))
      {
        EventStreamIDStop = null;
        EventEntityIDStop = -1;
      }
    }

    public bool IsEventStreamUsed(StreamID streamID)
    {
      // True only when both start and stop are set. A trigger with just a start stream returns
      // false here, though IsStreamUsedAsTriggerStream would return true.
      if (EventStreamIDStart != null && EventStreamIDStop != null)
      {
        if (EventStreamIDStart.Equals(streamID) || EventStreamIDStop.Equals(streamID))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// This method is used in MainWindow to set a trigger stream after the user presses the red "record" button
    /// </summary>
    public void SetTriggerStreamIfNotExisting(StreamID streamID, int entityID)
    {
      // Fills only empty slots for EventStart and EventStartStop. It always overwrites for
      // EventSweep and never touches EventStop or EventDuration.
      if ((TriggerType == EnTriggerType.EventStart && (EventStreamIDStart == null)))
      {
        EventStreamIDStart = streamID;
        EventEntityIDStart = entityID;
        OnEvtConfigurationChanged();
      }
      if ((TriggerType == EnTriggerType.EventStartStop))
      {
        if ((EventStreamIDStart == null))
        {
          EventStreamIDStart = streamID;
          EventEntityIDStart = entityID;
          OnEvtConfigurationChanged();
        }
        // When both slots were empty, the same stream fills start and stop, which makes it a
        // toggle, and the change event fires twice.
        if ((EventStreamIDStop == null))
        {
          EventStreamIDStop = streamID;
          EventEntityIDStop = entityID;
          OnEvtConfigurationChanged();
        }
      }

      if (TriggerType == EnTriggerType.EventSweep)
      {
        if ((EventStreamIDStart == null))
        {
          EventStreamIDStart = streamID;
          EventEntityIDStart = entityID;
          OnEvtConfigurationChanged();
        }
        else
        {
          // A sweep trigger always follows the latest stream.
          EventStreamIDStart = streamID;
          EventEntityIDStart = entityID;
          OnEvtConfigurationChanged();
        }
      }

    }

    public string GetDisplayString()
    {
      string s = string.Format("{0} ", TriggerType);
      switch (TriggerType)
      {
        case EnTriggerType.EventStart:
       
          if (EventStreamIDStart != null)
            s += string.Format("{0} ({1})", EventStreamIDStart.Name, EventStreamIDStart.SourceInstrumentID.Instance);
          break;
        case EnTriggerType.EventStartStop:
          if (EventStreamIDStart != null)
            s += string.Format("{0} ({1})", EventStreamIDStart.Name, EventStreamIDStart.SourceInstrumentID.Instance);
          s += " ";
          if (EventStreamIDStop != null)
            s += string.Format("{0} ({1})", EventStreamIDStop.Name, EventStreamIDStop.SourceInstrumentID.Instance);
          break;
        case EnTriggerType.EventDuration:
          if (EventStreamIDStart != null)
            s += string.Format("{0} ({1})", EventStreamIDStart.Name, EventStreamIDStart.SourceInstrumentID.Instance);
          // Integer division truncates, so 2500 ms shows as "2 s"; sweeps show raw milliseconds.
          s += string.Format(" {0} s", PostTriggerTimeMilliSec / 1000);
          break;
        case EnTriggerType.EventSweep:
          if (EventStreamIDStart != null)
            s += string.Format("{0} ({1})", EventStreamIDStart.Name, EventStreamIDStart.SourceInstrumentID.Instance);
          s += string.Format(" {0} ms", PostTriggerTimeMilliSec);
          break;
      }
      return s;
    }

    /// <summary>
    /// Checks for ANY entity
    /// </summary>
    public bool IsStreamUsedAsTriggerStream(StreamID streamID)
    {
      // Falls back to whichever single side is set, so a start-only or stop-only trigger still
      // matches.
      if (EventStreamIDStart != null && EventStreamIDStop != null)
      {
        return EventStreamIDStart.Equals(streamID) || EventStreamIDStop.Equals(streamID);
      }
      if (EventStreamIDStart != null)
      {
        return EventStreamIDStart.Equals(streamID);
      }
      if (EventStreamIDStop != null)
      {
        return EventStreamIDStop.Equals(streamID);
      }
      return false;
    }

    public bool IsStreamUsedAsTriggerStream(StreamID streamID, int entityID)
    {
      if (EventStreamIDStart != null && EventStreamIDStop != null)
      {
        // Entity IDs must match exactly here, with no -1 wildcard: a configured -1 matches only a
        // query with -1.
        return (EventStreamIDStart.Equals(streamID) && EventEntityIDStart == entityID) || (EventStreamIDStop.Equals(streamID) && EventEntityIDStop == entityID);
      }
      if (EventStreamIDStart != null)
      {
        return EventStreamIDStart.Equals(streamID) && EventEntityIDStart == entityID;
      }
      if (EventStreamIDStop != null)
      {
        return EventStreamIDStop.Equals(streamID) && EventEntityIDStop == entityID;
      }
      return false;
    }
  }
}
