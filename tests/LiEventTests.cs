/*
 * Round-trips an Events collection through an XML file and checks that markers and information
 * come back by name. It also checks how a sync marker and a correction duration rescale marker
 * times, and what FromFile does with a missing file or a wrong root element.
 */
using System;
using System.IO;
using System.Linq;
using LiEvent;
using Xunit;

namespace Tests
{
    public class LiEventTests
    {
        [Fact]
        public void SavedMarkersAndInformationReadBackByName()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var events = new Events { SessionDuration = 10000 };
            events.AddInformation("Schedule Name", "Test");
            // The arguments give start 100, duration 20, counts 3 and result 1.5, as the
            // assertions below read back.
            events.AddMarker(new Marker("Lever", Marker.SourceTypes.Measure, 100, 20, 3, 1.5m));
            events.AddMarker(new Marker("Lever", Marker.SourceTypes.Measure, 400, 30));
            events.AddMarker(new Marker("Light", Marker.SourceTypes.Count, 250));
            events.SaveFile(path);
            try
            {
                Events read = Events.FromFile(path);
                Assert.Equal(10000, read.SessionDuration);
                Assert.Equal(new[] { "Lever", "Light" }, read.MarkerNames.OrderBy(n => n));
                var lever = read.GetMarkers("Lever").ToList();
                Assert.Equal(new long[] { 100, 400 }, lever.Select(m => m.StartTime));
                Assert.Equal(new long[] { 20, 30 }, lever.Select(m => m.Duration));
                // SequenceId numbers the markers of one name from 0, in the order they were added.
                Assert.Equal(new[] { 0, 1 }, lever.Select(m => m.SequenceId));
                Assert.Equal(3, lever[0].Counts);
                Assert.Equal(1.5m, lever[0].Results);
                Assert.Equal(Marker.SourceTypes.Count, read.GetMarkers("Light").Single().SourceType);
                var info = read.GetInformation().Single();
                Assert.Equal(("Schedule Name", "Test"), (info.Name, info.Value));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void SyncMarkerAndCorrectionDurationScaleMarkers()
        {
            var events = new Events { SessionDuration = 1000 };
            var m = new Marker("A", Marker.SourceTypes.Measure, 5000, 400);
            events.AddMarker(m);
            // With no sync marker and no correction, the scaled values equal the raw ones.
            Assert.Equal((5000L, 400L), (m.StartTimeScaled, m.DurationScaled));

            // The sync marker sets the session offset and duration.
            events.AddMarker(new Marker(Events.MarkerAutomaticSyncName, Marker.SourceTypes.Unknown, 2000, 4000));
            Assert.Equal(2000, events.SessionOffset);
            Assert.Equal(4000, events.SessionDuration);
            // 5000 minus the 2000 offset gives 3000.
            Assert.Equal(3000, m.StartTimeScaled);

            // A correction of 2000 over 4000 halves the times.
            events.CorrectionDuration = 2000;
            // Factor 2000/4000 = 0.5: (5000 - 2000) × 0.5 = 1500 and 400 × 0.5 = 200.
            Assert.Equal((1500L, 200L), (m.StartTimeScaled, m.DurationScaled));
            var early = new Marker("A", Marker.SourceTypes.Measure, 1000, 0);
            events.AddMarker(early);
            // A start before the offset scales to 0, not to (1000 - 2000) × 0.5 = -500.
            Assert.Equal(0, early.StartTimeScaled);

            events.CorrectionDuration = -5;
            // A negative correction is stored as 0, which turns scaling off again, leaving only
            // the offset: 5000 - 2000 = 3000.
            Assert.Equal(0, events.CorrectionDuration);
            Assert.Equal(3000, m.StartTimeScaled);
        }

        [Fact]
        public void FromFileOnMissingFileOrWrongRoot()
        {
            // A missing file gives null rather than an exception.
            Assert.Null(Events.FromFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml")));
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<Other/>");
            // A file whose root is not the expected element throws FileLoadException.
            try { Assert.Throws<FileLoadException>(() => Events.FromFile(path)); }
            finally { File.Delete(path); }
        }
    }
}
