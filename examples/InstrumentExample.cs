/*
 * Builds a two-instrument graph by hand and runs it in three phases. First, the source's three out
 * ports are connected to the printer's single continuous in port, and seven packets go to
 * DoContinuousWork. Next, the same packets are sent again with a setup whose first window trigger
 * listens on the trigger stream, so the data comes back through the window callbacks. Last, a
 * Start message crosses a newly linked pair of sync ports. Received counts what the printer has
 * handled, and Run polls it before each stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

namespace Examples
{
    /// <summary>
    /// The host's part for NorneMex instruments: a source instrument's out ports are connected to
    /// the in port of a minimal DataProcessingInstrument, which prints what it receives, first
    /// continuously, then in windows around trigger events; then a sync message goes from the
    /// source's sync port to the printer's.
    /// </summary>
    public static class InstrumentExample
    {
        /// <summary>An instrument that only sends: data out ports and a sync out port.</summary>
        private class Source : InstrumentBase
        {
            /// <summary>
            /// Each source gets a fresh Guid and one VideoCommand sync out port, the partner of the
            /// printer's sync in port.
            /// </summary>
            public Source()
            {
                ID = new InstrumentIdentifier("Source", "Source", 1, Guid.NewGuid());
                SyncPorts.AddSyncOutPort(this, new SyncChannelSettings(), SyncPort.EnSyncChannelType.VideoCommand, SyncPort.EnSyncPortType.Output);
            }

            /// <summary>
            /// Creates a stream whose StreamID names this source through a copy of ID, adds it as a
            /// Multiple out port, and finds that port again by type and specific type. Run's three
            /// calls use three different pairs.
            /// </summary>
            public DataOutPort AddStream(EnStreamType type, EnStreamSpecificType specific, string name)
            {
                var settings = new StreamSettings(type, specific, name, false) { InfoStream = new InfoStreamAnalog { Label = name } };
                settings.StreamID.SetSourceInstrument(ID.Copy());
                Ports.AddOutPort(this, EnPortMultiplicity.Multiple, settings);
                return Ports.FindOutPort(type, specific);
            }
        }

        /// <summary>The minimal instrument: it prints its work.</summary>
        private class Printer : DataProcessingInstrument
        {
            /// <summary>
            /// Run sets this before the second start; while it is null, processing is continuous
            /// only.
            /// </summary>
            public TriggerSetup Setup;
            /// <summary>
            /// Counts continuous packets and closed windows; the processing callbacks write it and
            /// Run's WaitFor polls it.
            /// </summary>
            public int Received;

            public Printer()
            {
                ID = new InstrumentIdentifier("Printer", "Printer", 1, Guid.NewGuid());
                AddContinuousDataInPort(new List<StreamSettings>(), EnPortMultiplicity.Multiple);
                SyncPorts.AddSyncInPort(this, new SyncChannelSettings(), SyncPort.EnSyncChannelType.VideoCommand, SyncPort.EnSyncPortType.Input);
            }

            /// <summary>
            /// Runs at each start: it resets the count and, when a Setup is present, builds one
            /// interval handler and one data queue for each window trigger. Each handler converts
            /// its configuration's ms times to µs, so 1 ms becomes 1000 µs.
            /// </summary>
            protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
            {
                Received = 0;
                triggerSetups = Setup == null ? null : new List<TriggerSetup> { Setup };
                if (Setup != null)
                {
                    TriggerIntervalHandlers1 = new List<TriggerIntervalHandler> { new TriggerIntervalHandler(Setup.TriggerConfig1) };
                    TriggerIntervalHandlers2 = new List<TriggerIntervalHandler> { new TriggerIntervalHandler(Setup.TriggerConfig2) };
                    triggeredDataQueues1 = new List<TriggeredDataQueue> { new TriggeredDataQueue() };
                    triggeredDataQueues2 = new List<TriggeredDataQueue> { new TriggeredDataQueue() };
                }
                return ResultTuple.CreateOkTuple();
            }

            protected override ResultTuple DoStopDataProcessing(bool miniRecordingFinished) => ResultTuple.CreateOkTuple();
            protected override ResultTuple DoSuspendDataProcessing() => ResultTuple.CreateOkTuple();
            protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds) => ResultTuple.CreateOkTuple();

            protected override void DoContinuousWork(DataEventArgs dataArgs)
            {
                Console.WriteLine($"  DoContinuousWork: {dataArgs.StreamID.Name,-9} t = {dataArgs.GetTimestamp(),6} µs");
                Received++;
            }

            protected override void TriggerIntervalIsStarted(int id, long triggerTimeStamp, long intervalCurrentStart) =>
                Console.WriteLine($"  window of the trigger at {triggerTimeStamp} µs, from {intervalCurrentStart} µs:");

            protected override void DoTriggeredWork(int id, DataEventArgs dataArgs) =>
                Console.WriteLine($"    DoTriggeredWork: {dataArgs.StreamID.Name,-9} t = {dataArgs.GetTimestamp(),6} µs");

            /// <summary>
            /// Each closed window counts as one unit of work, so the triggered phase waits for 2,
            /// one per trigger.
            /// </summary>
            protected override void TriggerIntervalIsStopped(int id, long timeStamp)
            {
                Console.WriteLine($"  window closed at {timeStamp} µs");
                Received++;
            }

            /// <summary>
            /// Only ConnectionAdded is acted on: the new stream is registered with progressHandler,
            /// with false as the second argument. notifyOutPort is always false here.
            /// </summary>
            public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction,
                out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
            {
                notifyOutPort = false;
                if (changedAction == EnStreamSettingsChangedAction.ConnectionAdded)
                    progressHandler.AddStream(args.StreamSettings.StreamID, false);
            }

            public override void HandleSyncOutportMessage(SyncMessageEventArgs e) =>
                Console.WriteLine($"  Printer got sync message {e.SyncMessageAction} \"{e.MessageName}\" from {e.SourcePort.SyncPortID.ParentInstrument.ID.DisplayName}");
        }

        /// <summary>
        /// Polls every 25 ms, at most 200 times (about 5 s), and returns early once done is true. A
        /// timeout returns the same way, so Run stops processing either way.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
                Thread.Sleep(25);
        }

        public static void Run()
        {
            var source = new Source();
            var printer = new Printer();
            var electrode = source.AddStream(EnStreamType.AnalogSource, EnStreamSpecificType.Electrode, "Electrode");
            var analog = source.AddStream(EnStreamType.AnalogSource, EnStreamSpecificType.Analog, "Analog");
            var triggers = source.AddStream(EnStreamType.DigitalSource, EnStreamSpecificType.Digital, "Triggers");
            var inPort = printer.Ports.GetDataInPorts()[0];
            foreach (var outPort in new[] { electrode, analog, triggers })
            {
                // A port is connected only when CanConnectToOutPort returns OK. Its message is
                // printed in both cases, so a refused link shows in the output.
                var canConnect = inPort.CanConnectToOutPort(outPort);
                if (canConnect.IsOK())
                    inPort.HandleConnectToOutPort(printer, outPort, false, null);
                Console.WriteLine($"connect {outPort.Description}: {canConnect.Message}");
            }

            // Packets of two streams, each in its own time order, but out of order across them.
            var packets = new[] { (electrode, 0L), (electrode, 1000L), (analog, 500L), (electrode, 2000L), (analog, 1500L), (analog, 2500L), (electrode, 3000L) };
            Console.WriteLine("Continuous processing:");
            // Setup is still null, so this start runs continuously and WaitFor expects one count
            // per packet, seven in all.
            printer.StartDataProcessing(true, new StartDataProcessingEventArgs());
            foreach (var (port, t) in packets)
                port.SendEvtNewData(new DataPacketEventArgs(port.OutPortStreamSettings.StreamID, t));
            WaitFor(() => printer.Received == packets.Length);
            printer.StopDataProcessing(false);

            Console.WriteLine("Triggered processing (event start, pre-trigger 1 ms, post-trigger 1 ms):");
            // Event-start window on the trigger stream, 1 ms before and after as the heading says.
            // The triggers at 1000 and 2000 µs give windows 0..2000 and 1000..3000 µs. The empty
            // configuration fills start, stop and the second window.
            var window = new TriggerConfiguration("Window", EnTriggerType.EventStart, triggers.OutPortStreamSettings.StreamID, null, 1, 1);
            var none = new TriggerConfiguration();
            printer.Setup = new TriggerSetup(none, none, window, none);
            // Only electrode and analog data feed the first window; the trigger stream is not
            // itself a triggered stream.
            printer.Setup.TriggeredStreamIDs1.Add(electrode.OutPortStreamSettings.StreamID);
            printer.Setup.TriggeredStreamIDs1.Add(analog.OutPortStreamSettings.StreamID);
            printer.StartDataProcessing(true, new StartDataProcessingEventArgs());
            foreach (var (port, t) in packets)
                port.SendEvtNewData(new DataPacketEventArgs(port.OutPortStreamSettings.StreamID, t));
            // The triggers are sent after all data, at 1000 and 2000 µs, with event ID 0.
            foreach (long t in new[] { 1000L, 2000L })
                triggers.SendEvtNewTriggerTimestamps(new TriggerTimestampsEventArgs(triggers.OutPortStreamSettings.StreamID,
                    new TriggerTimestampsEventArgs.TriggerEvent { TimeStamp = t, EventID = 0 }));
            // Progress 4000 goes out on every port. Both windows end at or before it (2000 and
            // 3000 µs), which is the condition GetIntervalsUpTo uses to hand a window out.
            foreach (var port in new[] { electrode, analog, triggers })
                port.SendEvtProgress(new ProgressEventArgs(4000, port.OutPortStreamSettings.StreamID));
            WaitFor(() => printer.Received == 2);
            printer.StopDataProcessing(false);

            Console.WriteLine("Sync message:");
            var syncOut = source.SyncPorts.GetSyncOutPort();
            var syncIn = printer.SyncPorts.GetSyncInPort();
            // The sync ports are linked only now, and only when the check returns OK.
            if (syncIn.CanConnectToSyncOutPort(syncOut).IsOK())
                syncIn.HandleConnectToOutPort(printer, syncOut, false);
            // Fires a Start message named "start video" from the source's sync out port. The
            // printer's HandleSyncOutportMessage override prints it with the source instrument's
            // display name.
            syncOut.OnEvtOutPortMessage(new SyncMessageEventArgs(syncOut, EnSyncMessageAction.Start) { MessageName = "start video" });
        }
    }
}
