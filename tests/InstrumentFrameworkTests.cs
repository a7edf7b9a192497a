/*
 * Tests the instrument data-processing framework through two small doubles. Source owns out ports
 * and sync ports, and Instrument derives from DataProcessingInstrument and turns each framework
 * callback into one line of a locked log. The helpers connect out ports to the instrument's
 * continuous in port and then push data packets, trigger timestamps and progress through those
 * ports. Because results show up in the log only after the send calls return, tests poll it with
 * WaitUntil and compare its final order. Later tests drive trigger handlers, triggered queues,
 * ports and the progress handler directly, without an instrument running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Xunit;

namespace Tests
{
    public class InstrumentFrameworkTests
    {
        /// <summary>
        /// Test double that creates streams on itself and records sync replies in Log.
        /// </summary>
        private class Source : InstrumentBase
        {
            public readonly List<string> Log = new List<string>();

            public Source(string name)
            {
                // The name is used for both name fields, and a fresh Guid keeps each instance
                // distinct.
                ID = new InstrumentIdentifier(name, name, 1, Guid.NewGuid());
            }

            public DataOutPort Stream(EnStreamType type, EnStreamSpecificType specific, string name)
            {
                var settings = new StreamSettings(type, specific, name, false) { InfoStream = new InfoStreamEvent() };
                // The stream ID gets a copy of this instance's ID as its source instrument.
                settings.StreamID.SetSourceInstrument(ID.Copy());
                Ports.AddOutPort(this, EnPortMultiplicity.Multiple, settings);
                // Every test gives each stream of one source its own type and specific-type pair,
                // so this lookup finds the port just added.
                return Ports.FindOutPort(type, specific);
            }

            /// <summary>
            /// A message raised on a connected sync in port lands here, for example "reply done".
            /// </summary>
            public override void HandleSyncInportMessage(SyncMessageEventArgs e) => Log.Add("reply " + e.MessageName);
        }

        /// <summary>
        /// Test double whose overrides log each callback. A 'C' or 'T' prefix marks continuous or
        /// triggered work, 'stop' marks a stop packet, and the stream name and timestamp follow, as
        /// in "C A 1000".
        /// </summary>
        private class Instrument : DataProcessingInstrument
        {
            private readonly List<string> log = new List<string>();
            /// <summary>
            /// Returned by IsRecorderEnabled; the timer and event recorder tests set it to true.
            /// </summary>
            public bool Recorder;

            public Instrument(string name)
            {
                ID = new InstrumentIdentifier(name, name, 1, Guid.NewGuid());
                // This is the single continuous in port with no settings; Connect always takes in
                // port 0, so every stream goes through it.
                AddContinuousDataInPort(new List<StreamSettings>(), EnPortMultiplicity.Multiple);
            }

            /// <summary>
            /// Writes the base class's triggerSetups, which DoStartDataProcessing reads, so tests
            /// assign Setups before starting.
            /// </summary>
            public List<TriggerSetup> Setups { set { triggerSetups = value; } }

            /// <summary>
            /// Returns a snapshot copied under the lock, so the test thread never enumerates the
            /// list while callbacks append to it.
            /// </summary>
            public string[] Log { get { lock (log) return log.ToArray(); } }

            private void Add(string s) { lock (log) log.Add(s); }

            protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
            {
                if (triggerSetups != null)
                {
                    // Builds one handler per setup for each of its two trigger configurations and
                    // one queue per handler; the lists are index-aligned with triggerSetups, so
                    // setup i uses entry i of each. With no setups assigned, nothing is built
                    // here.
                    TriggerIntervalHandlers1 = triggerSetups.Select(s => new TriggerIntervalHandler(s.TriggerConfig1)).ToList();
                    TriggerIntervalHandlers2 = triggerSetups.Select(s => new TriggerIntervalHandler(s.TriggerConfig2)).ToList();
                    triggeredDataQueues1 = triggerSetups.Select(s => new TriggeredDataQueue()).ToList();
                    triggeredDataQueues2 = triggerSetups.Select(s => new TriggeredDataQueue()).ToList();
                }
                return ResultTuple.CreateOkTuple();
            }

            protected override ResultTuple DoStopDataProcessing(bool miniRecordingFinished) => ResultTuple.CreateOkTuple();

            protected override ResultTuple DoSuspendDataProcessing()
            {
                Add("suspend");
                return ResultTuple.CreateOkTuple();
            }

            protected override ResultTuple DoResumeDataProcessing(long t)
            {
                Add("resume " + t);
                return ResultTuple.CreateOkTuple();
            }

            protected override void DoContinuousWork(DataEventArgs d) =>
                Add((d is StopPacketEventsArgs ? "C stop " : "C ") + d.StreamID.Name + " " + d.GetTimestamp());

            protected override void DoTriggeredWork(int id, DataEventArgs d) =>
                Add((d is StopPacketEventsArgs ? "T stop " : "T ") + d.StreamID.Name + " " + d.GetTimestamp());

            /// <summary>
            /// Logs the trigger time and then the window start; a trigger at 2000 with 1 ms before
            /// it gives "open 2000 1000".
            /// </summary>
            protected override void TriggerIntervalIsStarted(int id, long trigger, long start) => Add($"open {trigger} {start}");
            protected override void TriggerIntervalIsStopped(int id, long stop) => Add("close " + stop);
            /// <summary>
            /// Both start and stop log wi.TriggerStart; for a stop this is the stop time, as the
            /// timer test expects "stop 5000".
            /// </summary>
            protected override void HandleStartTrigger(WorkingInterval wi) => Add("start " + wi.TriggerStart);
            protected override void HandleStopTrigger(WorkingInterval wi) => Add("stop " + wi.TriggerStart);
            protected override bool IsRecorderEnabled() => Recorder;
            protected override void HandleExplorerStarted(long t) => Add("explorer " + t);

            public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction action,
                out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
            {
                // Out ports are never asked to be notified.
                notifyOutPort = false;
                // Only a ConnectionAdded that carries settings registers the stream with
                // progressHandler; a connection made while the out port has null settings is not
                // registered.
                if (action == EnStreamSettingsChangedAction.ConnectionAdded && args.StreamSettings != null)
                    progressHandler.AddStream(args.StreamSettings.StreamID, false);
            }

            /// <summary>
            /// A message sent from a connected sync out port lands here, for example "sync Start
            /// video".
            /// </summary>
            public override void HandleSyncOutportMessage(SyncMessageEventArgs e) => Add($"sync {e.SyncMessageAction} {e.MessageName}");
        }

        private static void Connect(Instrument instrument, params DataOutPort[] outPorts)
        {
            var inPort = instrument.Ports.GetDataInPorts()[0];
            foreach (var outPort in outPorts)
            {
                // Asserting before connecting makes a refused connection fail here, not later as
                // missing log lines.
                Assert.True(inPort.CanConnectToOutPort(outPort).IsOK());
                inPort.HandleConnectToOutPort(instrument, outPort, false, null);
            }
        }

        private static void Send(DataOutPort port, params long[] times)
        {
            // Sends one packet per timestamp, in argument order.
            foreach (long t in times)
                port.SendEvtNewData(new DataPacketEventArgs(port.OutPortStreamSettings.StreamID, t));
        }

        /// <summary>
        /// Sends a single trigger event with EventID 0 at time t.
        /// </summary>
        private static void Trigger(DataOutPort port, long t) =>
            port.SendEvtNewTriggerTimestamps(new TriggerTimestampsEventArgs(port.OutPortStreamSettings.StreamID,
                new TriggerTimestampsEventArgs.TriggerEvent { TimeStamp = t, EventID = 0 }));

        /// <summary>
        /// Tests send progress on every stream connected to the instrument before waiting for a
        /// window to close or a timer to fire.
        /// </summary>
        private static void Progress(long t, params DataOutPort[] ports)
        {
            foreach (var port in ports)
                port.SendEvtProgress(new ProgressEventArgs(t, port.OutPortStreamSettings.StreamID));
        }

        /// <summary>
        /// Polls every 10 ms for up to 5 s.
        /// </summary>
        private static void WaitUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(10);
            // The final check makes a timeout fail the test instead of falling through.
            Assert.True(done());
        }

        /// <summary>
        /// Default configuration used to fill the TriggerSetup slots a test does not use.
        /// </summary>
        private static TriggerConfiguration Manual() => new TriggerConfiguration();

        /// <summary>
        /// Two streams are sent interleaved; the log must keep exactly the send order.
        /// </summary>
        [Fact]
        public void ContinuousPacketsReachDoContinuousWorkInOrderAcrossStreams()
        {
            var source = new Source("Source");
            var a = source.Stream(EnStreamType.AnalogSource, EnStreamSpecificType.Electrode, "A");
            var b = source.Stream(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "B");
            var instrument = new Instrument("Analyzer");
            Connect(instrument, a, b);
            Assert.True(instrument.StartDataProcessing(true, new StartDataProcessingEventArgs()).IsOK());
            // B 2000 is sent before A 2000 and is expected first, so equal timestamps on different
            // streams keep their arrival order.
            Send(a, 0); Send(b, 0); Send(a, 1000); Send(b, 1000); Send(b, 2000); Send(a, 2000);
            WaitUntil(() => instrument.Log.Length == 6);
            instrument.StopDataProcessing(false);
            Assert.Equal(new[] { "C A 0", "C B 0", "C A 1000", "C B 1000", "C B 2000", "C A 2000" }, instrument.Log);
        }

        /// <summary>
        /// Checks that A and B are cut into a trigger window and sorted by time, while C stays
        /// continuous.
        /// </summary>
        [Fact]
        public void TriggeredProcessingGetsThePacketsOfEachWindow()
        {
            var source = new Source("Source");
            var a = source.Stream(EnStreamType.AnalogSource, EnStreamSpecificType.Electrode, "A");
            var b = source.Stream(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "B");
            var c = source.Stream(EnStreamType.AnalogSource, EnStreamSpecificType.Gyroscope, "C");
            var triggers = source.Stream(EnStreamType.DigitalSource, EnStreamSpecificType.Digital, "Triggers");
            var instrument = new Instrument("Analyzer");
            Connect(instrument, a, b, c, triggers);
            // With the trigger at 2000, the expected window runs from 1000 to 4000. Of the
            // arguments 2 and 1, the first gives the 2 ms after the trigger and the second the 1
            // ms before it, in µs.
            var window = new TriggerConfiguration("Window", EnTriggerType.EventStart, triggers.OutPortStreamSettings.StreamID, null, 2, 1);
            var setup = new TriggerSetup(Manual(), Manual(), window, Manual());
            setup.TriggeredStreamIDs1.AddRange(new[] { a.OutPortStreamSettings.StreamID, b.OutPortStreamSettings.StreamID });
            setup.ContinuousStreamIDs.Add(c.OutPortStreamSettings.StreamID);
            instrument.Setups = new List<TriggerSetup> { setup };
            instrument.StartDataProcessing(true, new StartDataProcessingEventArgs());

            // All of B is sent before any of A, but the triggered work must still see them merged
            // by timestamp.
            Send(b, 0, 1500, 3500, 5500);
            Send(a, 0, 1000, 2000, 3000, 4000, 5000);
            Send(c, 2000);
            Trigger(triggers, 2000);
            // Progress past the window end on every stream is what the test waits on for "close
            // 4000".
            Progress(10000, a, b, c, triggers);
            WaitUntil(() => instrument.Log.Contains("close 4000"));
            instrument.StopDataProcessing(false);

            // A 1000 is in the window and A 4000 is not, so the start is inclusive and the stop
            // exclusive. Packets before 1000 or from 4000 on produce no line at all.
            Assert.Equal(new[] { "open 2000 1000", "T A 1000", "T B 1500", "T A 2000", "T A 3000", "T B 3500", "close 4000" },
                instrument.Log.Where(l => !l.StartsWith("C ")));
            // Streams listed as triggered never reach continuous work; only C does.
            Assert.Equal(new[] { "C C 2000" }, instrument.Log.Where(l => l.StartsWith("C ")));
        }

        /// <summary>
        /// Timer StartTime and StopTime are in ns against progress in µs: start is due at 2000, and
        /// the stop is due 3000 after the start, at 5000.
        /// </summary>
        [Fact]
        public void RecorderStartsAndStopsOnTimerAndOnEvents()
        {
            var source = new Source("Source");
            var data = source.Stream(EnStreamType.AnalogSource, EnStreamSpecificType.Electrode, "Data");
            var startStream = source.Stream(EnStreamType.DigitalSource, EnStreamSpecificType.Digital, "Start");
            var stopStream = source.Stream(EnStreamType.DigitalSource, EnStreamSpecificType.Sideband, "Stop");

            var timer = new Instrument("TimerRecorder") { Recorder = true };
            Connect(timer, data);
            timer.Setups = new List<TriggerSetup> { new TriggerSetup(
                new TriggerConfiguration { TriggerType = EnTriggerType.TimerStart, StartTime = 2000000 },
                new TriggerConfiguration { TriggerType = EnTriggerType.TimerStop, StopTime = 3000000 }, Manual(), Manual()) };
            timer.StartDataProcessing(false, new StartDataProcessingEventArgs());
            Progress(1000, data);
            // A non-event can only be checked by waiting a fixed time; progress 1000 is still
            // before the start.
            Thread.Sleep(300);
            Assert.Empty(timer.Log);
            Progress(2500, data);
            WaitUntil(() => timer.Log.Contains("start 2000"));
            // At progress 2500 the stop at 5000 must not have fired yet.
            Assert.DoesNotContain("stop 5000", timer.Log);
            Progress(6000, data);
            WaitUntil(() => timer.Log.Contains("stop 5000"));
            timer.StopDataProcessing(false);

            var events = new Instrument("EventRecorder") { Recorder = true };
            Connect(events, data, startStream, stopStream);
            // The third argument names the start stream and the fourth the stop stream.
            events.Setups = new List<TriggerSetup> { new TriggerSetup(
                new TriggerConfiguration("start", EnTriggerType.EventStart, startStream.OutPortStreamSettings.StreamID, null, 0, 0),
                new TriggerConfiguration("stop", EnTriggerType.EventStop, null, stopStream.OutPortStreamSettings.StreamID, 0, 0), Manual(), Manual()) };
            events.StartDataProcessing(false, new StartDataProcessingEventArgs());
            Trigger(stopStream, 1000); // a stop before the start is dropped when the start comes
            Trigger(startStream, 3000);
            Progress(4000, data, startStream, stopStream);
            WaitUntil(() => events.Log.Contains("start 3000"));
            Trigger(stopStream, 6000);
            Progress(7000, data, startStream, stopStream);
            WaitUntil(() => events.Log.Contains("stop 6000"));
            events.StopDataProcessing(false);
            // The stop at 1000 leaves no line, and the data stream sent no packets, so exactly two
            // lines remain.
            Assert.Equal(new[] { "start 3000", "stop 6000" }, events.Log);
        }

        /// <summary>
        /// Checks delivery both ways over a connected sync channel and silence after disconnecting.
        /// </summary>
        [Fact]
        public void SyncMessageReachesTheConnectedInstrument()
        {
            var camera = new Source("Camera");
            var instrument = new Instrument("Analyzer");
            camera.SyncPorts.AddSyncOutPort(camera, new SyncChannelSettings(), SyncPort.EnSyncChannelType.VideoCommand, SyncPort.EnSyncPortType.Output);
            instrument.SyncPorts.AddSyncInPort(instrument, new SyncChannelSettings(), SyncPort.EnSyncChannelType.VideoCommand, SyncPort.EnSyncPortType.Input);
            var outPort = camera.SyncPorts.GetSyncOutPort();
            var inPort = instrument.SyncPorts.GetSyncInPort();
            Assert.True(inPort.CanConnectToSyncOutPort(outPort).IsOK());
            inPort.HandleConnectToOutPort(instrument, outPort, false);
            // Once connected, the in port refuses the same out port again.
            Assert.False(inPort.CanConnectToSyncOutPort(outPort).IsOK());

            // Out-port message goes to the instrument's HandleSyncOutportMessage.
            outPort.OnEvtOutPortMessage(new SyncMessageEventArgs(outPort, EnSyncMessageAction.Start) { MessageName = "video" });
            // In-port message goes back to the source's HandleSyncInportMessage.
            inPort.OnEvtInPortMessage(new SyncMessageEventArgs(inPort, EnSyncMessageAction.Stop) { MessageName = "done" });
            // After the disconnect, neither side hears the other.
            inPort.HandleDisconnectFromOutPort(outPort.SyncPortID);
            outPort.OnEvtOutPortMessage(new SyncMessageEventArgs(outPort, EnSyncMessageAction.Stop) { MessageName = "late" });
            inPort.OnEvtInPortMessage(new SyncMessageEventArgs(inPort, EnSyncMessageAction.Stop) { MessageName = "late" });
            // After the disconnect the same out port may be connected again.
            Assert.True(inPort.CanConnectToSyncOutPort(outPort).IsOK());
            Assert.Equal(new[] { "sync Start video" }, instrument.Log);
            Assert.Equal(new[] { "reply done" }, camera.Log);
        }

        /// <summary>
        /// Pre 2 ms and post 3 ms around a trigger at 10000 µs give the window 8000 to 13000.
        /// </summary>
        [Fact]
        public void TriggerWindowBoundsAndOverlappingTriggers()
        {
            var handler = new TriggerIntervalHandler(new TriggerConfiguration { PreTriggerTimeMilliSec = 2, PostTriggerTimeMilliSec = 3 });
            var guid = Guid.NewGuid();
            // The 11000 trigger is added twice with the same Guid and the 10000 trigger twice with
            // none; each pair yields one window below.
            handler.AddTriggerEvent(11000, guid);
            handler.AddTriggerEvent(10000, null);
            handler.AddTriggerEvent(10000, null);
            handler.AddTriggerEvent(11000, guid);
            // A window is handed out only once its stop is at or below the limit: 13000 is above
            // 12999.
            Assert.Empty(handler.GetIntervalsUpTo(12999));
            var first = Assert.Single(handler.GetIntervalsUpTo(13500));
            Assert.Equal((8000L, 13000L, 10000L, 13000L), (first.CurrentStart, first.CurrentStop, first.TriggerStart, first.TriggerStop));
            // The 11000 trigger gives 9000 to 14000.
            var second = Assert.Single(handler.GetIntervalsUpTo(14000));
            Assert.Equal((9000L, 14000L), (second.CurrentStart, second.CurrentStop));
            // Each window is returned once, so a later call gets nothing.
            Assert.Empty(handler.GetIntervalsUpTo(long.MaxValue));

            var a = new StreamID(EnStreamType.AnalogSource, EnStreamSpecificType.Electrode, "A");
            var b = new StreamID(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "B");
            a.SetSourceInstrument(new InstrumentIdentifier("S", "S", 1, Guid.Empty));
            b.SetSourceInstrument(a.SourceInstrumentID);
            var queue = new TriggeredDataQueue();
            Assert.True(queue.IsEmpty());
            foreach (long t in new long[] { 7000, 8000, 10000, 13000 })
                queue.AddData(a, new DataPacketEventArgs(a, t));
            // The shared queue merges A and B by timestamp: 8000..13000 yields 8000, 9000, 10000,
            // with 7000 before it and 13000 at the exclusive end.
            queue.AddData(b, new DataPacketEventArgs(b, 9000));
            // Both overlapping windows get the packets they share.
            Assert.Equal(new long[] { 8000, 9000, 10000 }, queue.GetDataPacketsFromTo(8000, 13000).Select(d => d.GetTimestamp()));
            // Reading the first window removed nothing, so the overlapping window still gets 9000
            // and 10000.
            Assert.Equal(new long[] { 9000, 10000, 13000 }, queue.GetDataPacketsFromTo(9000, 14000).Select(d => d.GetTimestamp()));
            // Drops every packet before 13000.
            queue.CatchUp(13000);
            Assert.Equal(new long[] { 13000 }, queue.GetDataPacketsFromTo(0, long.MaxValue).Select(d => d.GetTimestamp()));
            queue.ClearAllData();
            Assert.False(queue.HasData());

            // A trigger at 500 is not found at 499; it is found at 500; after that lookup, nothing
            // is found at 1000.
            var start = new StartTriggerIntervalHandler();
            start.AddTriggerEvent(500, null);
            Assert.Null(start.FindTrigger(499));
            Assert.Equal(500, start.FindTrigger(500).TriggerStart);
            Assert.Null(start.FindTrigger(1000));
        }

        /// <summary>
        /// Each refusal is matched by a phrase in the result's Message.
        /// </summary>
        [Fact]
        public void PortsRefuseWhatTheyCannotTake()
        {
            var source = new Source("Source");
            var electrode = source.Stream(EnStreamType.BlackrockNeuralSource, EnStreamSpecificType.Electrode, "Electrode");
            var filtered = source.Stream(EnStreamType.BlackrockNeuralSource, EnStreamSpecificType.FirstProcessFirstChannelDetector, "Filtered");
            var analog = source.Stream(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "Analog");
            var instrument = new Instrument("Analyzer");
            var ports = new DataPorts();
            ports.AddInPort(instrument, EnPortMultiplicity.Single, electrode.OutPortStreamSettings);
            var electrodeIn = ports.FindInPort(EnStreamType.BlackrockNeuralSource, EnStreamSpecificType.Electrode);
            Assert.True(electrodeIn.CanConnectToOutPort(filtered).IsOK());
            Assert.Contains("stream types", electrodeIn.CanConnectToOutPort(analog).Message);
            // Setting the connection count by hand is enough to make a Single port full.
            electrodeIn.NumberOfConnections = 1;
            Assert.Contains("Only one", electrodeIn.CanConnectToOutPort(electrode).Message);

            var filteredPorts = new DataPorts();
            filteredPorts.AddInPort(instrument, EnPortMultiplicity.Single, filtered.OutPortStreamSettings);
            Assert.Contains("specific types", filteredPorts.FindInPort(EnStreamType.BlackrockNeuralSource).CanConnectToOutPort(electrode).Message);
            var unknown = new DataPorts();
            unknown.AddInPort(instrument, EnPortMultiplicity.Unknown, analog.OutPortStreamSettings);
            // A port with Unknown multiplicity refuses every connection.
            Assert.Contains("not initialized", unknown.FindInPort(EnStreamType.AnalogSource).CanConnectToOutPort(analog).Message);

            // The continuous in port takes any stream, but each out port once.
            Connect(instrument, electrode);
            var multi = instrument.Ports.GetDataInPorts()[0];
            // The continuous in port refuses an out port it already holds but takes other streams.
            Assert.Contains("same port twice", multi.CanConnectToOutPort(electrode).Message);
            Assert.True(multi.CanConnectToOutPort(analog).IsOK());
        }

        /// <summary>
        /// Checks connects made while the out port has no settings, and that a disconnected trigger
        /// port hears nothing.
        /// </summary>
        [Fact]
        public void InPortsTakeOutPortsWithoutSettingsAndLetGoOnDisconnect()
        {
            var source = new Source("Source");
            var a = source.Stream(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "A");
            var triggers = source.Stream(EnStreamType.DigitalSource, EnStreamSpecificType.Digital, "Triggers");
            var instrument = new Instrument("Analyzer");
            var triggerPorts = new DataPorts();
            triggerPorts.AddTriggerInPort(instrument, triggers.OutPortStreamSettings, EnPortMultiplicity.Multiple);
            var triggerIn = triggerPorts.GetTriggerInPort();
            var settings = a.OutPortStreamSettings;
            // With settings null, both connects below must still go through.
            a.OutPortStreamSettings = null;
            Connect(instrument, a);
            triggerIn.HandleConnectToOutPort(instrument, a, false, null);
            // Settings that come later replace nothing, as neither in port stored any.
            a.OutPortStreamSettings = settings;
            a.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(settings, a, EnStreamSettingsChangedAction.SettingsChanged));
            // Nothing is stored, and the settings event did not add any.
            Assert.Empty(instrument.Ports.GetDataInPorts()[0].InPortStreamSettings);

            triggerIn.HandleConnectToOutPort(instrument, triggers, false, null);
            triggerIn.HandleDisconnectFromOutPort(triggers.ID);
            // After the disconnect, this event must not reach HandleExplorerStarted, which would
            // log "explorer 7".
            triggers.SendEvtExplorerStarted(7);
            Assert.Empty(instrument.Log);
        }

        /// <summary>
        /// Checks that reading the minimum progress while another thread adds and removes a stream
        /// keeps working.
        /// </summary>
        [Fact]
        public async Task ProgressHandlerTakesStreamsWhileProgressIsRead()
        {
            var a = new StreamID(EnStreamType.AnalogSource, EnStreamSpecificType.Electrode, "A");
            var b = new StreamID(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "B");
            a.SetSourceInstrument(new InstrumentIdentifier("S", "S", 1, Guid.Empty));
            b.SetSourceInstrument(a.SourceInstrumentID);
            var handler = new ProgressHandler();
            handler.AddStream(a, false);
            var adding = Task.Run(() =>
            {
                for (int i = 0; i < 20000; i++)
                {
                    handler.AddStream(b, false);
                    handler.RemoveStream(b);
                }
            });
            // No progress was reported for A, so every read must give 0 whether B is present or
            // not. An exception in this loop fails at once; one in the task surfaces at the await.
            while (!adding.IsCompleted)
                Assert.Equal(0, handler.GetMinimalProgress());
            await adding;
        }

        [Fact]
        public void SuspendAndResume()
        {
            var source = new Source("Source");
            var a = source.Stream(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "A");
            var instrument = new Instrument("Analyzer");
            Connect(instrument, a);
            // Before starting, suspend and resume succeed without calling DoSuspend or DoResume,
            // so the log stays empty.
            Assert.True(instrument.SuspendDataProcessing().IsOK());
            Assert.True(instrument.ResumeDataProcessing(0).IsOK());
            Assert.Empty(instrument.Log);

            instrument.StartDataProcessing(true, new StartDataProcessingEventArgs());
            Send(a, 100);
            WaitUntil(() => instrument.Log.Length == 1);
            instrument.SuspendDataProcessing();
            // The packet at 200 and the stop packet at 300 arrive while suspended and never reach
            // DoContinuousWork, not even after the resume.
            Send(a, 200);
            a.SendEvtStopPacket(new StopPacketEventsArgs(a.OutPortStreamSettings.StreamID, 300));
            instrument.ResumeDataProcessing(5000000);
            Send(a, 5000);
            WaitUntil(() => instrument.Log.Length == 4);
            instrument.StopDataProcessing(false);
            // Four lines exactly, so nothing sent during the suspension was logged.
            Assert.Equal(new[] { "C A 100", "suspend", "resume 5000000", "C A 5000" }, instrument.Log);

            // A timer start after a resume is due at the resume time (ns, taken to µs) plus the timer.
            var timer = new Instrument("TimerRecorder") { Recorder = true };
            Connect(timer, a);
            timer.Setups = new List<TriggerSetup> { new TriggerSetup(
                new TriggerConfiguration { TriggerType = EnTriggerType.TimerStart, StartTime = 1500000 }, Manual(), Manual(), Manual()) };
            timer.StartDataProcessing(false, new StartDataProcessingEventArgs());
            timer.SuspendDataProcessing();
            // 20000000 ns is 20000 µs and the 1500000 ns timer adds 1500, so the start is due at
            // 21500; progress 22000 passes it.
            timer.ResumeDataProcessing(20000000);
            Progress(22000, a);
            WaitUntil(() => timer.Log.Contains("start 21500"));
            timer.StopDataProcessing(false);
        }

        /// <summary>
        /// Started with false, packets are not passed to DoContinuousWork, but stop packets are.
        /// </summary>
        [Fact]
        public void StopPacketIsProcessedEvenWhenDataIsNotTaken()
        {
            var source = new Source("Source");
            var a = source.Stream(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "A");
            var instrument = new Instrument("Analyzer");
            Connect(instrument, a);
            instrument.StartDataProcessing(false, new StartDataProcessingEventArgs());
            Send(a, 100);
            a.SendEvtStopPacket(new StopPacketEventsArgs(a.OutPortStreamSettings.StreamID, 200));
            WaitUntil(() => instrument.Log.Length == 1);
            instrument.StopDataProcessing(false);
            // The packet at 100 left no line.
            Assert.Equal(new[] { "C stop A 200" }, instrument.Log);

            // With a trigger setup, the stop packet of the trigger stream goes to the triggered work.
            source = new Source("Source");
            a = source.Stream(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "A");
            var triggers = source.Stream(EnStreamType.DigitalSource, EnStreamSpecificType.Digital, "Triggers");
            var triggered = new Instrument("Triggered");
            Connect(triggered, a, triggers);
            // Stream A is not listed as triggered, so it stays continuous.
            var window = new TriggerConfiguration("Window", EnTriggerType.EventStart, triggers.OutPortStreamSettings.StreamID, null, 1, 1);
            triggered.Setups = new List<TriggerSetup> { new TriggerSetup(Manual(), Manual(), window, Manual()) };
            triggered.StartDataProcessing(true, new StartDataProcessingEventArgs());
            triggers.SendEvtStopPacket(new StopPacketEventsArgs(triggers.OutPortStreamSettings.StreamID, 300));
            a.SendEvtStopPacket(new StopPacketEventsArgs(a.OutPortStreamSettings.StreamID, 300));
            WaitUntil(() => triggered.Log.Length == 2);
            triggered.StopDataProcessing(false);
            // The trigger stream's stop packet goes to triggered work and A's to continuous work,
            // in send order.
            Assert.Equal(new[] { "T stop Triggers 300", "C stop A 300" }, triggered.Log);
        }
    }
}
