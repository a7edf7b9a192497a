using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using static NorneMex.Core.Ports.DataOutPort;
using NorneMex.Core.Streams;
using Branelor.DeviceTools;

namespace NorneMex.Core.Instruments.Contracts
{
	/// <summary>
	/// Base class for all NorneMex instruments which receive data.
	/// </summary>
	public abstract class DataProcessingInstrument : InstrumentBase, IDataProcessingInstrument
	{
		protected bool IsDataAcquisitionCanceled { get; private set; }

		protected DataProcessingInstrument()
		{
			TriggerIntervalHandlerStart = new StartTriggerIntervalHandler();
			TriggerIntervalHandlerStop = new StartTriggerIntervalHandler();
			progressHandler = new ProgressHandler();
			syncLockEvents = new object();
			delayQueue = false;
			lockAdvanceMinimalProgress = new object();
			isOfflineInstrument = false;
		}

		#region Workload Queues
		/// <summary>
		/// Holds the working items as DataPackets in a first in, first out principle.
		/// </summary>
		protected BlockingCollection<DataEventArgs> ContinuousWorkItems { get; private set; }

		private const int ConsumerSleepTime = 50;

		/// <summary>
		/// Token which is used to cancel the Task if the queue is empty.
		/// </summary>
		private CancellationToken cancelToken;

		/// <summary>
		/// Used for running the Consumer in a thread.
		/// </summary>
		private volatile bool consumeWorkRunning;

		private Task consumerTask;
		private Task startStopTriggerTask;

		/// <summary>
		/// Lock used for syncing Events.
		/// </summary>
		private readonly object syncLockEvents;

		/// <summary>
		/// True if data Processing has been started successfully by StartDataProcessing().
		/// </summary>
		private bool isDataProcessingRunning;

		/// <summary>
		/// True if data Processing has been suspended by SuspendDataProcessing() and has not been resumed until then.
		/// </summary>
		private bool isDataProcessingSuspended;

		/// <summary>
		/// True if the Start() method of all running queues/tasks have been executed and if queues have been started.
		/// </summary>
		private bool wasTaskQueueStarted;

		protected long minimalProgressGlobal;

		/// <summary>
		/// Used for collecting all incoming data from the TriggerIn port, if Event Setups are available.
		/// This queue collects all data in the range from TriggerIntervalHandlers1,which defines the interval before and after a trigger.
		/// </summary>
		protected List<TriggeredDataQueue> triggeredDataQueues1;

		/// <summary>
		/// Used for collecting all incoming data from the TriggerIn port, if Event Setups are available.
		/// This queue collects all data in the range from TriggerIntervalHandlers2,which defines the interval before and after a trigger.
		/// </summary>
		protected List<TriggeredDataQueue> triggeredDataQueues2;

		/// <summary>
		/// Progress handler, which keeps track of TimeStamps for every input port.
		/// This will include and update all triggerIntervalHandlers
		/// </summary>
		protected ProgressHandler progressHandler;

		/// <summary>
		/// Used for defining the trigger intervals for triggeredDataQueues.
		/// First Pre-Trigger definition of a trigger in ms
		/// </summary>
		protected List<TriggerIntervalHandler> TriggerIntervalHandlers1;

		/// <summary>
		/// Used for defining the trigger intervals for triggeredDataQueues.
		/// Second Pre-Trigger definition of a trigger in ms
		/// </summary>
		protected List<TriggerIntervalHandler> TriggerIntervalHandlers2;

		/// <summary>
		/// Used for defining the start trigger conditions
		/// </summary>
		protected TriggerIntervalHandler TriggerIntervalHandlerStart;


		/// <summary>
		/// Used for defining the stop trigger conditions
		/// </summary>
		protected TriggerIntervalHandler TriggerIntervalHandlerStop;

		/// <summary>
		/// True if Instrument is waiting for a Start Trigger
		/// </summary>
		protected bool waitForStartTrigger;

		/// <summary>
		/// True if Instrument has already been triggered and is waiting for a Stop Trigger
		/// </summary>
		protected bool waitForStopTrigger;

		/// <summary>
		/// TriggerSetup containing the Triggering configuration of this instrument
		/// </summary>
		protected List<TriggerSetup> triggerSetups;


		/// <summary>
		/// Compress or expand data for this instrument, ignoring recording Pause and Mini Recording Start/Stop events.
		/// </summary>
		protected bool isOfflineInstrument;
		#endregion

		#region instrument's abstract protected do methods

		// The do methods are called by the public methods, and must be implemented by the derived classes.
		protected abstract ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args);
		protected abstract ResultTuple DoStopDataProcessing(bool miniRecordingFinished);
		protected abstract ResultTuple DoSuspendDataProcessing();
		protected abstract ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds);

		protected abstract void DoContinuousWork(DataEventArgs dataArgs);
		public abstract void HandleInPortStreamSettingsChanged
		(
			StreamSettingsChangedEventArgs streamSettingsChangedEventArgs,
			EnStreamSettingsChangedAction changedAction,
			out bool notifyOutPort,
			bool isFromDeserialize,
			DeviceID deviceID
		);

		protected long recorderStartTime;
		protected long recorderStopTime;

		protected bool delayQueue;

		// Do not handle Triggered Data. Only handle Continuous Data. Override this method to handle Triggered Data
		protected virtual void DoTriggeredWork(int id, DataEventArgs dataArgs) { }

		/// <summary>
		/// Lock for synchronising access to the Consumer-Work methods
		/// </summary>
		protected object lockAdvanceMinimalProgress;
		/// <summary>
		/// True if one or more TriggerIntervals have been started and aren't closed yet.
		/// </summary>
		protected virtual void TriggerIntervalIsStarted(int id, long triggerTimeStamp, long intervalCurrentStart) { }

		/// <summary>
		/// True if one or more TriggerIntervals have been stopped and aren't open anymore.
		/// </summary>
		protected virtual void TriggerIntervalIsStopped(int id, long timeStamp) { }

		protected volatile bool IsAddToDataQueueAllowed;

        protected virtual void HandleStartTrigger(WorkingInterval wi) { }

        protected virtual void HandleStopTrigger(WorkingInterval wi) { }

		protected void AddDataOutPort(StreamSettings streamSettings)
		{
			Ports.AddOutPort(this, EnPortMultiplicity.Multiple, streamSettings);
			streamSettings.SetOwnPort(Ports.FindOutPort(streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType));
			streamSettings.SetOriginPort(Ports.FindOutPort(streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType));
		}

		protected void RemoveDataOutPort(Port outPort)
		{
			Ports.RemoveOutPort(outPort);
		}

		protected void AddDataInPort(StreamSettings streamSettings)
		{
			AddDataInPort(streamSettings, EnPortMultiplicity.Single);
		}

		protected void AddDataInPort(StreamSettings streamSettings, EnPortMultiplicity multiplicity)
		{
			Ports.AddInPort(this, multiplicity, streamSettings);
			streamSettings.SetOwnPort(Ports.FindInPort(streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType));
		}

		protected void AddContinuousDataInPort(List<StreamSettings> streamSettings, EnPortMultiplicity multiplicity)
		{
			Ports.AddContinuousDataInPort(this, multiplicity, streamSettings);
			foreach (var streamSetting in streamSettings)
			{
				streamSetting.SetOwnPort(Ports.FindInPort(streamSetting.StreamID.StreamType, streamSetting.StreamID.SpecificType));
			}
		}

		protected void AddTriggeredDataInPort(List<StreamSettings> streamSettings, EnPortMultiplicity multiplicity)
		{
			Ports.AddTriggeredDataInPort(this, multiplicity, streamSettings);
			foreach (var streamSetting in streamSettings)
			{
				streamSetting.SetOwnPort(Ports.FindTriggeredDataInPort());
			}
		}

		protected void AddTriggerInPort(StreamSettings streamSettings, EnPortMultiplicity multiplicity)
		{
			Ports.AddTriggerInPort(this, streamSettings, multiplicity);
			streamSettings.SetOwnPort(Ports.GetTriggerInPort());
		}

		/// <summary>
		/// This method activates each TriggeredDataQueue, which were defined in DoStart and add every streamdata event, which has a TriggeredDataInPort, to a TriggeredDataQueue.
		/// It also resets all TriggeredDataQueues, TriggerIntervalHandlers and the progressHandler. See ProcessWork task for further details.
		/// </summary>
		/// <param name="startQueue">True if triggering queues should started directly</param>
		/// <param name="currentTimeStampInNanoSeconds">The time stamp of the start packages in nano seconds when called from ResumeDataProcessing().</param>
		private void StartTaskQueue(bool startQueue, long currentTimeStampInNanoSeconds)
		{

			// The queue, handlers and progress are rebuilt under the same lock that
			// StartStopTriggerWork takes, so trigger processing never sees a half-reset state.
			lock (lockAdvanceMinimalProgress)
			{
				// A fresh token source is made on every start and is not cancelled here. Take is
				// ended by CompleteAdding in StopTasks, which surfaces as the caught
				// InvalidOperationException.
				CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
				cancelToken = cancelTokenSource.Token;
				if (isOfflineInstrument)
				{
					// With a bound of 10, Add blocks the producing thread while ten items are
					// waiting.
					ContinuousWorkItems = new BlockingCollection<DataEventArgs>(10); // bounded capacity, so continuous pipe data won't fill memory
				}
				else
				{
					ContinuousWorkItems = new BlockingCollection<DataEventArgs>(); // unbounded capacity
				}
				consumeWorkRunning = true;
				IsAddToDataQueueAllowed = startQueue;
				// reset queues/handlers if needed
				if (triggeredDataQueues1 != null)
				{
					foreach (var queue in triggeredDataQueues1)
					{
						queue.ClearAllData();
					}
				}

				if (triggeredDataQueues2 != null)
				{
					foreach (var queue in triggeredDataQueues2)
					{
						queue.ClearAllData();
					}
				}

				TriggerIntervalHandlers1?.ForEach(triggerIntervalHandler => triggerIntervalHandler.Init());

				TriggerIntervalHandlers2?.ForEach(triggerIntervalHandler => triggerIntervalHandler.Init());

				TriggerIntervalHandlerStart?.Init();
				TriggerIntervalHandlerStop?.Init();

				// Progress is reset to the resume time divided by 1000. For example, 7,000,000
				// gives 7,000; StartDataProcessing passes 0.
				progressHandler.ResetProgressTimestamps(currentTimeStampInNanoSeconds / 1000L);

				// adjust start and stop mode, if Trigger OFF is set
				if (triggerSetups != null)
				{
					// Only the first trigger setup decides the start and stop modes. Trigger Off
					// means recording is considered started at once, so only a stop is awaited.
					if (triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Off)
					{
						waitForStartTrigger = false;
						waitForStopTrigger = true;
					}
					else
					{
						waitForStartTrigger = true;
						waitForStopTrigger = false;
					}

					if (IsRecorderEnabled())
					{
						//calculate recorder Start and stop times in mikroseconds
						if (triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Off)
						{
							recorderStartTime = currentTimeStampInNanoSeconds / 1000L;
							// The stop time is the start time plus StopTime / 1000. For example, a
							// StopTime of 5,000,000 adds 5,000.
							recorderStopTime = recorderStartTime + triggerSetups.First().StopTriggerConfiguration.StopTime / 1000;
						}
						else
						{
							recorderStartTime = currentTimeStampInNanoSeconds / 1000L + triggerSetups.First().StartTriggerConfiguration.StartTime / 1000;
							recorderStopTime = recorderStartTime + triggerSetups.First().StopTriggerConfiguration.StopTime / 1000;
						}
					}
					else
					{
						// -1 marks the recorder times as unused; the timer checks in
						// StartStopTriggerWork skip them.
						recorderStartTime = -1;
						recorderStopTime = -1;
					}


					// delayQueue is only changed for instruments whose name ends in "Recorder",
					// and only turned on when start or stop triggering is not Off. Otherwise it
					// keeps its previous value.
					if (ID.UniqueName.EndsWith("Recorder"))
					{
                        delayQueue = triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() != EnTriggerMode.Off || triggerSetups.First().StopTriggerConfiguration.GetTriggerMode() != EnTriggerMode.Off;
					}
				}
				//initializing Progress with Start Time:
				Interlocked.Exchange(ref minimalProgressGlobal, currentTimeStampInNanoSeconds / 1000L);
				// An offline instrument whose streams send no progress gets a queue but no worker
				// tasks. InstrumentFinishedInAnalyzerMode then reports finished at once.
				if (isOfflineInstrument && !progressHandler.DoesAnyStreamSendProgress())
				{
					return;
				}
				consumerTask = Task.Factory.StartNew(() => ConsumerWork(cancelToken));

				startStopTriggerTask = Task.Factory.StartNew(() => StartStopTriggerWork());
			}
		}

		/// <summary>
		/// Task queue which manages the trigger procedure for the RecorderInstrument, which includes starting the Recording by invoking StartRecording and the stop Trigger procedure.
		/// </summary>
		private void StartStopTriggerWork()
		{
			// Runs until StopTasks clears consumeWorkRunning, or until adding is completed and the
			// queue has been drained.
			while (consumeWorkRunning && !ContinuousWorkItems.IsCompleted)
			{
				if (triggerSetups != null)
				{
					lock (lockAdvanceMinimalProgress)
					{
						long minimalProgress = progressHandler.GetMinimalProgress();
						if ( triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Timer)
						{

							// Timer start fires once, when the slowest stream passes
							// recorderStartTime. waitForStopTrigger is set first, so the stop
							// check below can fire in the same pass if the stop time has already
							// been reached.
							if (recorderStartTime != -1 && minimalProgress >= recorderStartTime && waitForStartTrigger)
							{
								WorkingInterval wi = new WorkingInterval
								{
									CurrentStart = recorderStartTime,
									TriggerStart = recorderStartTime
								};
								waitForStopTrigger = true;
								HandleStartTrigger(wi);
								waitForStartTrigger = false;
							}

						}
						if ( triggerSetups.First().StopTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Timer  )
						{

							if (recorderStopTime != -1 && minimalProgress >= recorderStopTime && waitForStopTrigger)
							{
								WorkingInterval wi = new WorkingInterval
								{
									CurrentStart = recorderStopTime,
									TriggerStart = recorderStopTime
								};
								waitForStopTrigger = false;
								HandleStopTrigger(wi);
							}

						}

						if (triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Event)
						{
							DoWorkOnStartTriggerQueue(TriggerIntervalHandlerStart, minimalProgress);
                        }
						if (triggerSetups.First().StopTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Event )
						{
							DoWorkOnStopTriggerQueue(TriggerIntervalHandlerStop, minimalProgress);
						}
						// Publishes the progress under the lock. ConsumerWork reads it lock-free
						// via Interlocked.
						Interlocked.Exchange(ref minimalProgressGlobal, minimalProgress);
					}
				}
				// The loop sleeps 50 ms when the queue is empty and 100 ms otherwise.
				if (ContinuousWorkItems.Count == 0)
				{
					Thread.Sleep(ConsumerSleepTime);
				}
				else
				{
					Thread.Sleep(100);
				}
			}
		}
		/// <summary>
		/// Task queue which manages the whole workflow of data dependent data acquisition.
		/// In order to maintain the right order of data, packets will be send to the continuous queue after filling up the targeted trigger interval. 
		/// When an event is detected, two lists will be filled with streamdata events, one filled by the preTrigger parameter, the other filled by the postTrigger parameter.
		/// When both lists are filled, they will be dispatched in the correct TriggeredDataQueue to another list.
		/// </summary>
		private void ConsumerWork(CancellationToken cancellationToken)
		{
			while (consumeWorkRunning && !ContinuousWorkItems.IsCompleted)
			{


				// With delayQueue set, the consumer works 200000 progress units behind the
				// published progress, so continuous packets wait until trigger handling has passed
				// them. For example, a progress of 5,000,000 gives a horizon of 4,800,000.
				long minimalProgress = delayQueue ? Interlocked.Read(ref minimalProgressGlobal) - 200000L : Interlocked.Read(ref minimalProgressGlobal);
				//fill as many streamQueues as possible
				if (triggeredDataQueues1 != null)
				{
					// triggeredDataQueues2 is indexed with positions from triggeredDataQueues1, so
					// both lists must have the same length.
					for (int pos = 0; pos < triggeredDataQueues1.Count; pos++)
					{
						DoWorkOnTriggerQueue(pos, triggeredDataQueues1[pos], TriggerIntervalHandlers1 != null && pos < TriggerIntervalHandlers1.Count ? TriggerIntervalHandlers1[pos] : null, minimalProgress);
						DoWorkOnTriggerQueue(pos, triggeredDataQueues2[pos], TriggerIntervalHandlers2 != null && pos < TriggerIntervalHandlers2.Count ? TriggerIntervalHandlers2[pos] : null, minimalProgress);
					}
				}
				if (ContinuousWorkItems.Count == 0)
				{
					Thread.Sleep(ConsumerSleepTime);
				}
				else
				{
					DataEventArgs dataArgs = null;
					try
					{
						if (delayQueue)
						{
							// First() only peeks at the head without removing it. A head packet at
							// or beyond the delayed horizon holds back the whole queue, dataArgs
							// stays null, and the loop sleeps until progress moves on.
							if (ContinuousWorkItems.First().GetTimestamp() < minimalProgress)
							{
								dataArgs = ContinuousWorkItems.Take(cancellationToken);
							}
						}
						else
						{
							dataArgs = ContinuousWorkItems.Take(cancellationToken);
						}
					}
					catch (InvalidOperationException e)
					{
						Trace.TraceError("TaskQueue error: " + e.Message);
					}
					catch (OperationCanceledException)
					{
						// this really does nothing, this is wanted
					}
					catch (Exception)
					{
					}

					// Stop packets from the start-trigger event stream of the first setup go to
					// DoTriggeredWork with id 0; all other packets go to DoContinuousWork.
					if (dataArgs is StopPacketEventsArgs)
					{
						if (triggerSetups != null)
						{
							//DoWork for every Trigger. For the moment only the first start Trigger is honored
							if (dataArgs.StreamID.Equals(triggerSetups.First().TriggerConfig1.EventStreamIDStart))
							{
								DoTriggeredWork(0, dataArgs);
							}
							else
							{
								DoContinuousWork(dataArgs);
							}
						}
						else
						{
							DoContinuousWork(dataArgs);
						}
					}
					else if (dataArgs != null)
					{
						DoContinuousWork(dataArgs);
					}
					else
					{
						Thread.Sleep(ConsumerSleepTime);
					}
				}
			}
		}

		private void DoWorkOnTriggerQueue(int id, TriggeredDataQueue triggeredDataQueue, TriggerIntervalHandler triggerIntervalHandler, long minimalProgress)
		{
			//move all data from stream queue till minimal progress into etl queue
			if (!triggeredDataQueue.IsEmpty() && triggeredDataQueue.HasData())
			{
				// The largest pre-trigger across both handler lists decides how much unprocessed
				// data must be kept when no interval is ready.
				long biggestPreTrigger = long.MinValue;
				if (TriggerIntervalHandlers1 != null)
				{
					biggestPreTrigger = TriggerIntervalHandlers1.Max(t => t.PreTrigger);
				}
				if (TriggerIntervalHandlers2 != null)
				{
					biggestPreTrigger = Math.Max(biggestPreTrigger, TriggerIntervalHandlers2.Max(t => t.PreTrigger));
				}
				// Only intervals that end at or before the minimal progress are returned, so every
				// packet they need has already arrived on all streams.
				List<WorkingInterval> intervals = triggerIntervalHandler.GetIntervalsUpTo(minimalProgress);
				if (intervals != null && intervals.Count > 0)
				{
					// move every data packet in the correct triggerInterval and call DoWork
					foreach (WorkingInterval interval in intervals)
					{
						List<DataEventArgs> dataPackets = triggeredDataQueue.GetDataPacketsFromTo(interval.CurrentStart, interval.CurrentStop);
						if (interval.TriggerStart != -1)
						{
							TriggerIntervalIsStarted(id, interval.TriggerStart, interval.CurrentStart);
						}
						foreach (var item in dataPackets.WithIndex())
						{
							DoTriggeredWork(id, item.Value);
						}
						if (interval.TriggerStop != -1)
						{
							TriggerIntervalIsStopped(id, interval.TriggerStop);
						}
					}
					// Data is kept from the start of the last interval onward, so a later,
					// overlapping interval can still reach it.
					WorkingInterval finalInterval = intervals.Last();
					triggeredDataQueue.CatchUp(finalInterval.CurrentStart);
				}
				else
				{
					//calculate difference between min Progress and Hold time
					//define a new processing start point: min Progress  - biggest hold time (biggest queue length can be left back as the other)
					// define at least one empty queue
					// cath up the rest of the data
					triggeredDataQueue.CatchUp(minimalProgress - biggestPreTrigger);
					HandleProgressForTriggeredInstrument(minimalProgress - biggestPreTrigger);
				}
			}
		}
		/// <summary>
		/// Is called after when the minimalProgress of all queues has progressed.
		/// Subclasses can override this method, if they have to do certain tasks having different queues finished up to a common progress value.
		/// </summary>
		/// <param name="progress">Minimal Progress of all queues</param>
		protected virtual void HandleProgressForTriggeredInstrument(long progress) { }

        /// <summary>
        /// Start Trigger Queue takes the earliest start trigger up to the minimal progress, if there is one,
        /// and invokes the Start Trigger with it
        /// </summary>
        /// <param name="triggerIntervalHandler"></param>
        /// <param name="minimalProgress"></param>
        private void DoWorkOnStartTriggerQueue(TriggerIntervalHandler triggerIntervalHandler, long minimalProgress)
		{
			// FindTrigger is only asked up to the minimal progress; null means no start trigger is
			// due yet.
			WorkingInterval wi = triggerIntervalHandler.FindTrigger(minimalProgress);
            if (wi != null)
			{
				//for Timer configuration in Stop trigger we need to calculate Stop Recording timestamp
				if (triggerSetups.First().StopTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Timer)
				{
					recorderStartTime = wi.TriggerStart;
					recorderStopTime = wi.TriggerStart + triggerSetups.First().StopTriggerConfiguration.StopTime / 1000;
				}
				else
				{
					TriggerIntervalHandlerStop?.Reset();
				}

				waitForStopTrigger = true;
				HandleStartTrigger(wi);
                waitForStartTrigger = false;
			}
		}

		private void DoWorkOnStopTriggerQueue(TriggerIntervalHandler triggerIntervalHandler, long minimalProgress)
		{
			WorkingInterval wi = triggerIntervalHandler.FindTrigger(minimalProgress);
			if (wi != null)
			{
				waitForStopTrigger = false;
				HandleStopTrigger(wi);

                // After a stop, the start trigger is re-armed unless the start mode is Timer,
                // which fires only once per run.
                if (triggerSetups.First().StartTriggerConfiguration.GetTriggerMode() != EnTriggerMode.Timer)
				{
					waitForStartTrigger = true;
				}
			}
		}
        #endregion

        #region IInstrument implementation

        public ResultTuple StartDataProcessing(bool startQueue, StartDataProcessingEventArgs args)
		{
			triggerSetups?.ForEach(setup => { setup?.DebugPrint(); });
			IsDataAcquisitionCanceled = false;
			ResultTuple instrumentStartTuple = DoStartDataProcessing( args );
			if (instrumentStartTuple.IsOK())
			{
				// Recorder instruments always start their queue, whatever the caller passed.
				if (ID.UniqueName.EndsWith("Recorder"))
				{ //RecorderInstrument
					startQueue = true;
				}
				StartTaskQueue(startQueue, 0);
				// This is remembered so ResumeDataProcessing restarts the queue with the same
				// setting.
				wasTaskQueueStarted = startQueue;
			}
			// The instrument counts as running only when DoStartDataProcessing succeeded; suspend
			// does nothing otherwise.
			isDataProcessingRunning = instrumentStartTuple.IsOK();
			isDataProcessingSuspended = false;
			return instrumentStartTuple;
		}

		public ResultTuple StopDataProcessing(bool miniRecordingFinished)
		{
			// The derived stop runs first. The worker tasks are then joined before progress is
			// reset, so they cannot publish a stale progress afterwards.
			ResultTuple instrumentStopTuple = DoStopDataProcessing(miniRecordingFinished);

			StopTasks();

			lock (lockAdvanceMinimalProgress)
			{
				progressHandler.ResetProgressTimestamps();
				Interlocked.Exchange(ref minimalProgressGlobal, 0L);
			}
			progressHandler.ResetStreamsFinished();
			return instrumentStopTuple;
		}

		public bool InstrumentFinishedInAnalyzerMode()
		{
			// The instrument is finished when no stream reports progress, or when all streams have
			// finished and the queue is empty.
			return !progressHandler.DoesAnyStreamSendProgress() || (progressHandler.StreamsFinished() && ContinuousWorkItems.Count == 0);
		}

		public ResultTuple SuspendDataProcessing()
		{
			ResultTuple tuple = ResultTuple.CreateOkTuple();

			if (isDataProcessingRunning)
			{
				tuple = DoSuspendDataProcessing();
				StopTasks();
				isDataProcessingSuspended = true;
			}

			return tuple;
		}

		private void StopTasks()
		{
			// Clearing the flag and completing the queue ends both worker loops. Wait blocks until
			// they return and rethrows any exception from them as an AggregateException. Data that
			// arrives while stopped or suspended is dropped, as Add on the completed queue would throw.
			IsAddToDataQueueAllowed = false;
			consumeWorkRunning = false;
			ContinuousWorkItems?.CompleteAdding();

			try
			{
				if (consumerTask != null && !consumerTask.IsCompleted)
					consumerTask.Wait();

                startStopTriggerTask?.Wait();
			}
			catch (AggregateException e)
			{
				Trace.TraceError("Task was probably ended because an exception was thrown, possibly in an instrument's DoContinuousWork(): " + e.Message);
			}
		}
		public ResultTuple ResumeDataProcessing(long currentTimeStampInNanoSeconds)
		{
			ResultTuple tuple = ResultTuple.CreateOkTuple();

			if (isDataProcessingSuspended)
			{
				// The queue and tasks are rebuilt before the derived resume, with progress
				// restarted at the given time stamp.
				StartTaskQueue(wasTaskQueueStarted, currentTimeStampInNanoSeconds);

				tuple = DoResumeDataProcessing(currentTimeStampInNanoSeconds);

				if (tuple.IsOK())
				{
					isDataProcessingSuspended = false;
				}
			}

			return tuple;
		}

		public void OnEvtData(DataEventArgs dataEventArgs)
		{
			// Packets arriving while adding is not allowed are dropped, not buffered.
			if (IsAddToDataQueueAllowed)
			{
				if (triggerSetups == null)
				{
					ContinuousWorkItems.Add(dataEventArgs);
				}
				else
				{
					// A packet can go into a trigger queue and the continuous queue, once for each
					// setup that lists its stream.
					for (int i = 0; i < triggerSetups.Count; i++)
					{
						bool firstInterval, secondInterval;
						if (triggerSetups[i].TriggerConfig1.GetTriggerMode() == EnTriggerMode.Event && triggerSetups[i].IsTriggeredStreamID(dataEventArgs.StreamID, out firstInterval, out secondInterval))
						{
							if (firstInterval)
							{
								triggeredDataQueues1?[i].AddData(dataEventArgs.StreamID, dataEventArgs);
							}
						}
						if (triggerSetups[i].TriggerConfig2.GetTriggerMode() == EnTriggerMode.Event && triggerSetups[i].IsTriggeredStreamID(dataEventArgs.StreamID, out firstInterval, out secondInterval))
						{
							if (secondInterval)
							{
								triggeredDataQueues2?[i].AddData(dataEventArgs.StreamID, dataEventArgs);
							}
						}
						// The IsAddingCompleted check avoids adding to a queue already completed
						// by StopTasks, where Add would throw.
						if (triggerSetups[i].IsContinuousStream(dataEventArgs.StreamID) && !ContinuousWorkItems.IsAddingCompleted)
						{
							ContinuousWorkItems.Add(dataEventArgs);
						}
					}
				}
			}
		}

		/// <summary>
		/// Stop packets are queued even when adding is not allowed, but dropped once a stop or
		/// suspend has completed the queue.
		/// </summary>
		public void OnEvtStopPacket(StopPacketEventsArgs stopPacketEventsArgs)
		{
			if (!ContinuousWorkItems.IsAddingCompleted)
			{
				ContinuousWorkItems.Add(stopPacketEventsArgs);
			}
		}
		public void OnEvtSpikeTimestamps(SpikeTimestampsEventArgs spikeTimestampsEventArgs)
		{
			if (IsAddToDataQueueAllowed)
			{
				if (triggerSetups == null)
				{
					ContinuousWorkItems.Add(spikeTimestampsEventArgs);
				}
				else
				{
					for (int i = 0; i < triggerSetups.Count; i++)
					{
						bool firstInterval, secondInterval;
						if (triggerSetups[i].TriggerConfig1.GetTriggerMode() == EnTriggerMode.Event && triggerSetups[i].IsTriggeredStreamID(spikeTimestampsEventArgs.StreamID, out firstInterval, out secondInterval))
						{
							if (firstInterval)
							{
								triggeredDataQueues1?[i].AddData(spikeTimestampsEventArgs.StreamID, spikeTimestampsEventArgs);
							}
						}
						if (triggerSetups[i].TriggerConfig2.GetTriggerMode() == EnTriggerMode.Event && triggerSetups[i].IsTriggeredStreamID(spikeTimestampsEventArgs.StreamID, out firstInterval, out secondInterval))
						{
							if (secondInterval)
							{
								triggeredDataQueues2?[i].AddData(spikeTimestampsEventArgs.StreamID, spikeTimestampsEventArgs);
							}
						}
						if (triggerSetups[i].IsContinuousStream(spikeTimestampsEventArgs.StreamID) && !ContinuousWorkItems.IsAddingCompleted)
						{
							ContinuousWorkItems.Add(spikeTimestampsEventArgs);
						}
					}
				}
			}
		}
		public void OnEvtHeartbeatTimestamps(HeartbeatTimestampsEventArgs heartbeatTimestampsEventArgs)
		{
			if (IsAddToDataQueueAllowed)
			{
				if (triggerSetups == null)
				{
					ContinuousWorkItems.Add(heartbeatTimestampsEventArgs);
				}
				else
				{
					for (int i = 0; i < triggerSetups.Count; i++)
					{
						bool firstInterval, secondInterval;
						if (triggerSetups[i].TriggerConfig1.GetTriggerMode() == EnTriggerMode.Event && triggerSetups[i].IsTriggeredStreamID(heartbeatTimestampsEventArgs.StreamID, out firstInterval, out secondInterval))
						{
							if (firstInterval)
							{
								triggeredDataQueues1?[i].AddData(heartbeatTimestampsEventArgs.StreamID, heartbeatTimestampsEventArgs);
							}
						}
						if (triggerSetups[i].TriggerConfig2.GetTriggerMode() == EnTriggerMode.Event && triggerSetups[i].IsTriggeredStreamID(heartbeatTimestampsEventArgs.StreamID, out firstInterval, out secondInterval))
						{
							if (secondInterval)
							{
								triggeredDataQueues2?[i].AddData(heartbeatTimestampsEventArgs.StreamID, heartbeatTimestampsEventArgs);
							}
						}
						if (triggerSetups[i].IsContinuousStream(heartbeatTimestampsEventArgs.StreamID) && !ContinuousWorkItems.IsAddingCompleted)
						{
							ContinuousWorkItems.Add(heartbeatTimestampsEventArgs);
						}
					}
				}
			}
		}
		public void OnEvtTimestamps(EventTimestampsEventArgs eventTimestampsEventArgs)
		{
			if (IsAddToDataQueueAllowed)
			{
				ContinuousWorkItems.Add(eventTimestampsEventArgs);
			}
		}

		public void OnEvtDataSegment(DataSegmentEventArgs dataSegmentEventArgs)
		{
			if (IsAddToDataQueueAllowed)
			{
				ContinuousWorkItems.Add(dataSegmentEventArgs);
			}
		}

		public void OnEvtDataSweeps(DataSweepsEventArgs dataSweepsEventArgs)
		{
			if (IsAddToDataQueueAllowed)
			{
				ContinuousWorkItems.Add(dataSweepsEventArgs);
			}
		}

		public void OnEvtDataAverage(DataAverageEventArgs dataAverageEventArgs)
		{
			if (IsAddToDataQueueAllowed)
				ContinuousWorkItems.Add(dataAverageEventArgs);
		}

		public void OnEvtTriggerEvent(TriggerEventArgs args)
		{
			if (triggerSetups != null)
			{
				// syncLockEvents only orders trigger events against each other; the workers use
				// lockAdvanceMinimalProgress instead.
				lock (syncLockEvents)
				{
					for (int i = 0; i < triggerSetups.Count; i++)
					{
						bool firstInterval, secondInterval;
						if (triggerSetups[i].TriggerConfig1.GetTriggerMode() == EnTriggerMode.Event && triggerSetups[i].IsTrigger(args.StreamID, args.EventID, out firstInterval, out secondInterval))
						{
							if (firstInterval)
							{
								TriggerIntervalHandlers1[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
							}
							if (secondInterval)
							{
								TriggerIntervalHandlers2[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
							}
						}
						if (triggerSetups[i].TriggerConfig2.GetTriggerMode() == EnTriggerMode.Event && triggerSetups[i].IsTrigger(args.StreamID, args.EventID, out firstInterval, out secondInterval))
						{
							if (firstInterval)
							{
								TriggerIntervalHandlers1[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
							}
							if (secondInterval)
							{
								TriggerIntervalHandlers2[i].AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
							}
						}
						if ( triggerSetups[i].StartTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Event )
						{
							if (triggerSetups[i].IsStartTriggerStreamID(args.StreamID, args.EventID))
								TriggerIntervalHandlerStart.AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
						}
						if ( triggerSetups[i].StopTriggerConfiguration.GetTriggerMode() == EnTriggerMode.Event )
						{

							if (triggerSetups[i].IsStopTriggerStreamID(args.StreamID, args.EventID))
								TriggerIntervalHandlerStop.AddTriggerEvent(args.Timestamp, args.GuidFromEventInfo);
						}
					}
				}
			}
		}

		public void OnEvtFirstData(ProgressEventArgs progressEventArgs)
		{
			HandleEvtFirstData(progressEventArgs);
		}

		protected virtual void HandleEvtFirstData(ProgressEventArgs progressEventArgs) { }

		public void OnEvtProgress(ProgressEventArgs progressEventArgs)
		{
			progressHandler.SetProgress(progressEventArgs);
			HandleEvtProgress(progressEventArgs);
		}

		/// <summary>
		/// In OnEvtProgress the progress handler takes the argument.Progress value and sets it as the new timestamp.
		/// The new timestamp is stored in the streams queue. It is the time up to which data has been read.
		/// </summary>
		protected virtual void HandleEvtProgress(ProgressEventArgs progressEventArgs) { }

		public void OnEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
		{
			HandleEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
		}

		protected virtual void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition) { }

		#region IDataInPortHandler

		public virtual void HandleTriggerInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPorts, bool isFromDeserialize, DeviceID deviceID)
		{
			notifyOutPorts = false;
		}

		public virtual void HandleDataAcquisitionCanceled(EnCancelReason cancelReason)
		{
			IsDataAcquisitionCanceled = true;
			IsAddToDataQueueAllowed = false;
			// Pending items are discarded one by one; TryTake does not block if another thread
			// empties the queue first.
			while (ContinuousWorkItems.Count > 0)
			{
				ContinuousWorkItems.TryTake(out DataEventArgs args);
			}
		}

		/// <summary>
		/// Indicates whether ContinuousWorkItems is empty.
		/// </summary>
		/// <returns>True if ContinuousWorkItems is empty.</returns>
		public bool IsDataQueueEmpty()
		{
			return ContinuousWorkItems.Count == 0;
		}

		public void HandleAddedDataInPortConnection(StreamSettings inPortStreamSettings)
		{
		}

		public void HandleRemovedDataInPortConnection(StreamSettings streamSettings)
		{
		}

		public void OnEvtExplorerData(DataEventArgs dataEventArgs)
		{
			HandleExplorerDataPacket(dataEventArgs);
		}

		public void OnEvtExplorerStarted(long startTime)
		{
			HandleExplorerStarted(startTime);
		}

		public void OnEvtExplorerFinished()
		{
			HandleExplorerFinished();
		}

		protected virtual void HandleExplorerStarted(long startTime) { }
		protected virtual void HandleExplorerFinished() { }
		protected virtual void HandleExplorerDataPacket(DataEventArgs dataEventArgs) { }
		protected virtual bool IsRecorderEnabled()
		{
			return false;
		}

		#endregion IDataInPortHandler
		#endregion IInstrument implementation

	}
}
