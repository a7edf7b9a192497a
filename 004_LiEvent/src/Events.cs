/*
 * Keeps named timing markers and free-form session information, and saves them to or loads them
 * from an XML file. Markers are grouped by name in a dictionary guarded by a mutex, and every
 * marker is scaled against the current session offset and a correction factor. Changing the
 * session duration, offset or correction duration recomputes that factor and rescales every stored
 * marker. FromFile rebuilds an instance by feeding parsed markers through AddMarker, so loaded
 * markers get the same scaling and sync handling as live ones.
 */
namespace LiEvent
{
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.Threading;
	using System.Linq;
	using System.Xml.Linq;
	using System.IO;
	using System.Reflection;
	using System.Globalization;

	public class Events : IDisposable
	{
		#region member variables
		/// <summary>
		/// Maps each marker name to its markers in insertion order; all reads and writes of this
		/// dictionary take myEventMutex.
		/// </summary>
		private readonly Dictionary<string, List<Marker>> myEventNames = new Dictionary<string, List<Marker>>();
		private readonly Mutex myEventMutex = new Mutex();

		private readonly List<Information> myInformations = new List<Information>();
		/// <summary>
		/// Multiplier passed to Marker.ScaleValues; 1.0 while no correction duration is set,
		/// otherwise CorrectionDuration divided by SessionDuration.
		/// </summary>
		private decimal myCorrectionValue = 1.0m;
		private long mySessionDuration;
		private long mySessionOffset;
		private long myCorrectionDuration;
		#endregion

		#region marker names
		public const string MarkerAutomaticSyncName = "*SyncTime";

		internal const string MarkerSourceUnknown			= "Unknown";
		internal const string MarkerSourceMeasure			= "Measure";
		internal const string MarkerSourceCount				= "Count";
		internal const string MarkerSourceEvaluation		= "Evaluation";
		#endregion

		#region xml names
		internal const string NameRoot						= "LiEvent";
		internal const string NameExportInfo				= "ExportInformation";
		internal const string NameSessionInfo				= "SessionInformation";
		internal const string NameInformation				= "Information";
		internal const string NameMarkerData				= "MarkerData";
		internal const string NameMarker					= "Marker";
		internal const string NameName						= "Name";
		internal const string NameValue						= "Value";
		internal const string NameTime						= "Time";
		internal const string NameDuration					= "Duration";
		internal const string NameDate						= "Date";
		internal const string NameCount						= "Count";
		internal const string NameResults					= "Results";
		internal const string NameSourceType				= "SourceType";
		internal const string NameDllVersion				= "DllVersion";
		internal const string NameSessionLength				= "SessionLength";
		internal const string NameSessionOffset				= "SessionOffset";
		internal const string NameSessionIdentifier			= "SessionIdentifier";
		#endregion

		#region constructor and destructor
		~Events()
		{
			Dispose(false);
		}
		#endregion

		#region public properties
		public string FilePath { get;
			internal set; }

		public long CorrectionDuration
		{
			get { return myCorrectionDuration; }
			set
			{
				// Negative values are stored as 0, which UpdateScaling treats as no correction.
				myCorrectionDuration = value <= 0 ? 0 : value;
				UpdateScaling();
			}
		}
		public long SessionDuration
		{
			get { return mySessionDuration; }
			set
			{
				this.mySessionDuration = value;
				UpdateScaling();
			}
		}
		public long SessionOffset
		{
			get { return mySessionOffset; }
			set
			{
				mySessionOffset = value;
				UpdateScaling();
			}
		}
		public string SessionIdentifier { get;
			set; }

		[Obsolete ( "EventNames is deprecated, please use MarkerNames instead." )]
		public IEnumerable<string> EventNames
		{
			get
			{
				return MarkerNames;
			}
		}
		public IEnumerable<string> MarkerNames
		{
			get
			{
				myEventMutex.WaitOne( );
				// Dictionary.Keys is a live view, so later additions show up in the returned
				// collection after the lock is released.
				Dictionary<string, List<Marker>>.KeyCollection markerNameCollection = myEventNames.Keys;
				myEventMutex.ReleaseMutex( );
				return markerNameCollection;
			}
		}

		public long MarkerCount { get;
			private set; }
		#endregion

		#region dispose pattern implementation
		public void Dispose()
		{
			Dispose(true);
		}
		#endregion

		#region public methods
		/// <summary>
		/// Copies all markers into a new list, grouped by name in dictionary enumeration order.
		/// </summary>
		public IEnumerable<Marker> GetMarkers()
		{
			List<Marker> markers = new List<Marker>();
			myEventMutex.WaitOne();
			foreach (string key in myEventNames.Keys)
			{
				markers.AddRange(myEventNames[key]);
			}
			myEventMutex.ReleaseMutex();
			return markers;
		}

		public IEnumerable<Marker> GetMarkers(string markerName)
		{
			// A null or empty name means all markers.
			if (String.IsNullOrEmpty(markerName))
			{
				return GetMarkers();
			}
			myEventMutex.WaitOne();
			if (myEventNames.ContainsKey(markerName))
			{
				// Returns the stored list itself; an unknown name yields a new empty list instead.
				List<Marker> markers = myEventNames[markerName];
				myEventMutex.ReleaseMutex();
				return markers;
			}
			myEventMutex.ReleaseMutex();
			return new List<Marker>();
		}

		public IEnumerable<Information> GetInformation()
		{
			// The information list is not guarded by the mutex.
			return myInformations;
		}

		public void AddMarker(Marker marker)
		{
			// Scaling happens before the marker is stored, so it uses the offset and factor in
			// effect at this moment.
			marker.ScaleValues(SessionOffset, myCorrectionValue);

			myEventMutex.WaitOne();
			if (myEventNames.ContainsKey(marker.Name))
			{
				myEventNames[marker.Name].Add(marker);
			}
			else
			{
				myEventNames.Add(marker.Name, new List<Marker> { marker });
			}
			MarkerCount++;
			myEventMutex.ReleaseMutex();
			// The lock is released first because each property setter below runs UpdateScaling,
			// which takes the mutex again and rescales every stored marker, this sync marker
			// included. The offset is set before the duration.
			if (String.Equals(marker.Name, MarkerAutomaticSyncName)) 
			{
				SessionOffset = marker.StartTime;
				SessionDuration = marker.Duration;
			}
		}

		public void AddInformation(string name, string value)
		{
			AddInformation(new Information(name, value));
		}

		public void AddInformation(Information information)
		{
			myInformations.Add(information);
		}

		public void SaveFile(string filePath)
		{
			// An empty path returns without writing, so SaveFile() on an instance with no FilePath
			// does nothing.
			if (String.IsNullOrEmpty(filePath))
			{
				return;
			}
			
			XElement exportInfo = new XElement(NameExportInfo);
			// The export date is written as a Windows file time in UTC.
			exportInfo.Add(new XElement(NameDate, DateTime.Now.ToFileTimeUtc()));
			exportInfo.Add(new XElement(NameDllVersion, Assembly.GetExecutingAssembly().GetName().Version));
			exportInfo.Add(new XElement(NameSessionLength, SessionDuration));
			// The offset and identifier are omitted when zero or empty; FromFile reads a missing
			// offset as 0 and a missing identifier as empty.
			if (SessionOffset > 0)
			{
				exportInfo.Add(new XElement(NameSessionOffset, SessionOffset));
			}
			if (!String.IsNullOrEmpty(SessionIdentifier))
			{
				exportInfo.Add (new XElement (NameSessionIdentifier, SessionIdentifier));
			}
			
			XElement sessionInfo = new XElement(NameSessionInfo);
			foreach (Information info in myInformations)
			{
				XElement information = new XElement(NameInformation);
				information.Add(new XElement(NameName, info.Name));
				information.Add(new XElement(NameValue, info.Value));
				sessionInfo.Add(information);
			}

			XElement markerData;
			myEventMutex.WaitOne();
			{
				markerData = new XElement(NameMarkerData);
				foreach (string key in myEventNames.Keys)
				{
					foreach (Marker marker in myEventNames[key])
					{
						XElement markerElement = new XElement(NameMarker, new XElement(NameName, marker.Name));
						markerElement.Add(new XElement(NameSourceType, Marker.SourceTypesToString(marker.SourceType)));
						// Zero-valued fields are left out; FromFile substitutes 0 for each missing
						// element, so the zeros come back on load.
						if (marker.StartTime != 0)
						{
							markerElement.Add(new XElement(NameTime, marker.StartTime));
						}
						if (marker.Duration != 0)
						{
							markerElement.Add(new XElement(NameDuration, marker.Duration));
						}
						if (marker.Counts != 0)
						{
							// Invariant culture keeps the decimal separator stable so Convert in
							// FromFile can parse the value on any locale.
							markerElement.Add(new XElement(NameCount, marker.Counts.ToString(CultureInfo.InvariantCulture)));
						}
						if (marker.Results != 0)
						{
							markerElement.Add(new XElement(NameResults, marker.Results.ToString(CultureInfo.InvariantCulture)));
						}
						markerData.Add(markerElement);
					}
				}
				myEventMutex.ReleaseMutex();
			}

			XDocument document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), 
                                               new XElement(NameRoot, exportInfo, sessionInfo, markerData));
			document.Save(filePath);
			// FilePath is updated only after Save returns without throwing.
			FilePath = filePath;
		}

		public void SaveFile()
		{
			SaveFile(FilePath);
		}
		#endregion

		#region static methods
		public static Events FromFile(string filePath)
		{
			// A missing file returns null rather than throwing; malformed XML still throws from
			// XDocument.Load.
			if (!File.Exists(filePath))
			{
				return null;
			}

			Events events = new Events();
			events.FilePath = filePath;

			XDocument document = XDocument.Load(filePath);
			if (document == null || document.Root == null || document.Root.Name != NameRoot)
			{
				throw new FileLoadException("File does not contain expected format.");
			}
			// Only ExportInformation elements with a SessionLength child are used; if several
			// exist, the loop below applies each one and the last one wins.
			var exportInformation = from item in document.Descendants(NameExportInfo)
									let length = item.Element(NameSessionLength)
                                    let offset = item.Element(NameSessionOffset)
                                    let identifier = item.Element (NameSessionIdentifier)
			                        where length != null
			                        select new
			                               	{
			                               		sessionLength = length.Value,
                                                sessionOffset = offset == null ? "0" : offset.Value,
                                                sessionIdentifier = identifier == null ? string.Empty : identifier.Value
			                               	};

			foreach (var ei in exportInformation)
			{
				// SessionDuration is set before SessionOffset, and each assignment rescales the
				// still-empty marker set.
				events.SessionDuration = Convert.ToInt64(ei.sessionLength);
				events.SessionOffset = Convert.ToInt64(ei.sessionOffset);
				events.SessionIdentifier = ei.sessionIdentifier;
			}
			// Information entries without a Name are skipped; a missing Value becomes an empty
			// string.
			var sessionInformation = from item in document.Descendants(NameInformation)
									 let name = item.Element(NameName)
									 let value = item.Element(NameValue)
			                         where name != null
			                         select new Information(name.Value, value == null ? string.Empty : value.Value);

			foreach (Information information in sessionInformation)
			{
				events.AddInformation(information);
			}

			// Markers without a Name are skipped, and a missing SourceType becomes Unknown.
			var eventMarkerData = from item in document.Descendants(NameMarker)
								  let name = item.Element(NameName)
								  let time = item.Element(NameTime)
								  let duration = item.Element(NameDuration)
								  let counts = item.Element(NameCount)
								  let results = item.Element(NameResults)
								  let sourceType = item.Element(NameSourceType)
			                      where name != null
								  select new Marker(name.Value, 
													sourceType == null ? Marker.SourceTypes.Unknown : Marker.SourceTypesFromString(sourceType.Value),
													time == null ? 0 : Convert.ToInt64(time.Value),
			                                        duration == null ? 0 : Convert.ToInt64(duration.Value),
													counts == null ? 0 : Convert.ToInt32(counts.Value, CultureInfo.InvariantCulture),
													results == null ? 0 : Convert.ToDecimal(results.Value, CultureInfo.InvariantCulture));

			// Sequence ids restart at 0 whenever the name changes from the previous marker. Files
			// written by SaveFile list markers grouped by name, so three "A" markers followed by
			// two "B" markers get ids 0, 1, 2 and then 0, 1.
			var lastMarkerName = string.Empty;
			var sequenceCounter = 0;
			foreach (Marker marker in eventMarkerData)
			{
				if (marker.Name != lastMarkerName)
				{
					lastMarkerName = marker.Name;
					sequenceCounter = 0;
				}
				marker.SequenceId = sequenceCounter++;
				// A loaded *SyncTime marker goes through AddMarker and overwrites the offset and
				// duration read from ExportInformation.
				events.AddMarker(marker);
			}

			return events;
		}

		public static Events FromSimulatedData()
		{
			// The duration is set first because the loops below use it as their inclusive upper
			// bound.
			Events events = new Events {SessionDuration = 3600000000L};
			events.AddInformation("Schedule Name", "Simulated Data");
			events.AddInformation("Version", "N/A");
			events.AddInformation("Date/Time", DateTime.Now.ToString(CultureInfo.InvariantCulture));

			// The bound is inclusive: 3,600,000,000 / 1,000,000 = 3600 steps plus the one at 0
			// gives 3601 "Second" markers.
			for(long i = 0; i <= events.SessionDuration; i += 1000000L)
			{
				events.AddMarker(new Marker("Second", Marker.SourceTypes.Measure, i));
			}
			
			// 3,600,000,000 / 25,000,000 = 144, so there are 145 "Correct" markers, the last at
			// exactly the session duration.
			for(long i = 0; i <= events.SessionDuration; i += 25000000L)
			{
				events.AddMarker(new Marker("Correct", Marker.SourceTypes.Measure, i, 3250000L));
			}

			// 3,600,000,000 / 32,000,000 = 112.5, so the last step is at 112 × 32,000,000 =
			// 3,584,000,000, giving 113 "Incorrect" markers.
			for (long i = 0; i <= events.SessionDuration; i += 32000000L)
			{
				events.AddMarker(new Marker("Incorrect", Marker.SourceTypes.Measure, i, 5750000L));
			}
			return events;
		}
		#endregion

		#region protected methods
		protected virtual void Dispose(bool disposing)
		{
			// Both Dispose() and the finalizer reach this line, and it closes the mutex in either
			// case.
			myEventMutex.Close();
		}
		#endregion

		#region private methods
		/// <summary>
		/// Recomputes the correction factor and reapplies it, with the current SessionOffset, to
		/// every stored marker.
		/// </summary>
		private void UpdateScaling()
		{
			if (CorrectionDuration <= 0)
			{
				myCorrectionValue = 1.0m;
			}
			else
			{
				// When CorrectionDuration is positive, SessionDuration must be nonzero, since
				// decimal division by zero throws. For example, CorrectionDuration 1800 over
				// SessionDuration 3600 gives a factor of 0.5.
				myCorrectionValue = Convert.ToDecimal(CorrectionDuration) / Convert.ToDecimal(SessionDuration);
			}
			myEventMutex.WaitOne();
			// The query is lazy, so it is enumerated inside the lock below.
			var markers = myEventNames.Keys.SelectMany(key => myEventNames[key]);
			foreach (Marker marker in markers)
			{
				marker.ScaleValues(SessionOffset, myCorrectionValue);
			}
			myEventMutex.ReleaseMutex();
		}
		#endregion
	}
}
