using System;
using System.IO;
using System.Linq;
using Branelor.DataInterface;
using Branelor.DataStream;
using LiEvent;

namespace Examples
{
    /// <summary>
    /// Merges the markers of an Abet event file (a LiEvent marker file) into the sample recording
    /// through AbetEventDataReader, and prints the event streams and the Abet events.
    /// </summary>
    public static class AbetExample
    {
        public static void Run()
        {
            string recording = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/sample/Recording.msrd"));
            string abetFile = Path.Combine(Path.GetTempPath(), "abet-example.xml");
            var events = new Events { SessionDuration = 10000 };
            events.AddMarker(new Marker("Lever", Marker.SourceTypes.Measure, 1000, 200));
            events.AddMarker(new Marker("Lever", Marker.SourceTypes.Measure, 5000, 400));
            events.AddMarker(new Marker("Light", Marker.SourceTypes.Count, 8000));
            events.SaveFile(abetFile);

            // Empty trigger Guids: the markers keep their times from the file.
            var reader = new AbetEventDataReader(abetFile, Guid.Empty, Guid.Empty);
            reader.FileOpen(recording);
            foreach (var stream in reader.RecordingHdr[0].EventStreams)
            {
                Console.WriteLine($"event stream {stream.Key} \"{stream.Value.Label}\" {stream.Value.DataSubType}");
                if (stream.Value.DataSubType != enEventSubType.Digital)
                    continue;
                DataEvent<int> e;
                do
                {
                    e = reader.ReadNextEvent<int>(stream.Key, 0, 4);
                    Console.WriteLine($"  at {e.TimeStamp} µs for {e.Duration} µs");
                } while (!e.Last);
            }
            reader.FileClose();
            File.Delete(abetFile);
        }
    }
}
