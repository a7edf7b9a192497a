/*
 * Represents one named timing record: a source category, a raw start time and duration, a count, a
 * decimal result, and scaled copies of the start and duration. All shorter constructors chain into
 * the six-argument one, which seeds the scaled values with the raw ones. ScaleValues later
 * rewrites the scaled values using a session offset and a correction factor. FromMilliseconds
 * turns decimal inputs into the long raw fields, and the string helpers map SourceTypes to and
 * from text. The == and != operators test reference identity, while Equals and GetHashCode compare
 * field values, including the scaled ones.
 */
using System;

namespace LiEvent
{
    public class Marker
    {
        /// <summary>
        /// Unknown is the first member, so it is the enum's default value and also the fallback for
        /// unmatched strings.
        /// </summary>
        public enum SourceTypes
        {
            Unknown,
            Measure,
            Count,
            Evaluation
        }

        public Marker(string markerName, SourceTypes sourceType, long startTime)
            : this (markerName, sourceType, startTime, 0L, 0, 0M)
        { }
        
        public Marker(string markerName, SourceTypes sourceType, long startTime, long duration)
            : this(markerName, sourceType, startTime, duration, 0, 0M)
        { }

        public Marker(string markerName, SourceTypes sourceType, long startTime, long duration, int counts)
            : this(markerName, sourceType, startTime, duration, counts, 0M)
        { }

        public Marker(string markerName, SourceTypes sourceType, long startTime, long duration, int counts, decimal results)
        {
            Name = markerName;
            StartTime = startTime;
            Duration = duration;
            Counts = counts;
            Results = results;
            SourceType = sourceType;

            // Scaled values start equal to the raw ones, so a marker that never passes through
            // ScaleValues still reports usable scaled times.
            StartTimeScaled = StartTime;
            DurationScaled = Duration;
        }

        public string Name { get; private set; }

        public SourceTypes SourceType { get; private set; }

        /// <summary>
        /// No constructor sets SequenceId, so it stays 0 until internal code assigns it. Equals and
        /// GetHashCode both ignore it.
        /// </summary>
        public int SequenceId { get; internal set; }

        public long StartTime { get; private set; }

        public long Duration { get; private set; }

        public int Counts { get; private set; }

        public decimal Results { get; private set; }

        public long StartTimeScaled { get; internal set; }

        public long DurationScaled { get; internal set; }
        
        public override string ToString()
        {
            return string.Format("\"{0}\", \"{1}\" [{2}] {3}, {4} => {5}, {6} = {7}, {8}", Name, SourceTypesToString(SourceType), SequenceId, StartTime, Duration, StartTimeScaled, DurationScaled, Counts, Results);
        }

        /// <summary>
        /// Operators compare reference identity only, so two separate markers with identical fields
        /// are not ==, although Equals reports them equal. Two null operands compare equal.
        /// </summary>
        public static bool operator ==(Marker a, Marker b)
        {
            if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
                return true;
            return  ReferenceEquals(a,b);
        }

        /// <summary>
        /// These mixed overloads apply the same reference rule when a Marker is compared with any
        /// object.
        /// </summary>
        public static bool operator ==(object a, Marker m)
        {
            if (ReferenceEquals(a, null) && ReferenceEquals(m, null))
                return true;
            return ReferenceEquals(a, m);
        }

        public static bool operator ==(Marker m, object b)
        {
            if (ReferenceEquals(m, null) && ReferenceEquals(b, null))
                return true;
            return ReferenceEquals(m, b);
        }

        public static bool operator !=(Marker a, Marker b)
        {
            if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
                return false;
            return !ReferenceEquals(a, b);
        }

        public static bool operator !=(object a, Marker m)
        {
            if (ReferenceEquals(a, null) && ReferenceEquals(m, null))
                return false;
            return !ReferenceEquals(a, m);
        }

        public static bool operator !=(Marker m, object b)
        {
            if (ReferenceEquals(m, null) && ReferenceEquals(b, null))
                return false;
            return !ReferenceEquals(m, b);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The types must match exactly, so an instance of a derived type never equals a base
            // Marker, even with the same fields.
            if (obj.GetType() != GetType()) return false;
            var other = obj as Marker;
            return !ReferenceEquals(other, null) && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines every field that Equals compares, multiplying by 397 and XORing at each
                // step. The unchecked block lets the products wrap on overflow. Because the scaled
                // fields are included, the hash changes after ScaleValues runs.
                int hashCode = Name.GetHashCode();
                hashCode = (hashCode * 397) ^ SourceType.GetHashCode();
                hashCode = (hashCode * 397) ^ StartTime.GetHashCode();
                hashCode = (hashCode * 397) ^ Duration.GetHashCode();
                hashCode = (hashCode * 397) ^ Counts;
                hashCode = (hashCode * 397) ^ Results.GetHashCode();
                hashCode = (hashCode * 397) ^ StartTimeScaled.GetHashCode();
                hashCode = (hashCode * 397) ^ DurationScaled.GetHashCode();
                return hashCode;
            }
        }

        public static Marker FromMilliseconds(string markerName, SourceTypes sourceType, decimal startTime, decimal duration, int counts)
        {
            // The input is multiplied by one million and rounded to the nearest long, with halves
            // going to the even neighbour: 1.5 gives 1500000, and 0.0000025 gives 2. A product
            // outside the long range throws OverflowException.
            long st = Convert.ToInt64(startTime * 1000000);
            long dt = Convert.ToInt64(duration * 1000000);
            return new Marker(markerName, sourceType, st, dt, counts);
        }

        public static Marker FromMilliseconds(string markerName, Marker.SourceTypes sourceType, decimal startTime, decimal duration, int counts, decimal results)
        {
            long st = Convert.ToInt64(startTime * 1000000);
            long dt = Convert.ToInt64(duration * 1000000);
            return new Marker(markerName, sourceType, st, dt, counts, results);
        }

        public static SourceTypes SourceTypesFromString(string value)
        {
            // Matching is exact and case sensitive, so "measure", null or any other text yields
            // Unknown.
            switch (value)
            {
                case "Measure":
                    return SourceTypes.Measure;
                case "Count":
                    return SourceTypes.Count;
                case "Evaluation":
                    return SourceTypes.Evaluation;
                default:
                    return SourceTypes.Unknown;
            }
        }
        public static string SourceTypesToString(SourceTypes value)
        {
            switch (value)
            {
                case SourceTypes.Measure:
                    return "Measure";
                case SourceTypes.Count:
                    return "Count";
                case SourceTypes.Evaluation:
                    return "Evaluation";
                default:
                    return "Unknown";
            }
        }

        internal void ScaleValues(long sessionOffset, decimal corValue)
        {
            // A start before the session offset is clamped to 0. Example: StartTime 1500, offset
            // 1000 and corValue 0.5 give StartTimeScaled 250. Duration 300 gives DurationScaled
            // 150, because the duration is only multiplied and never offset.
            long tStart = StartTime - sessionOffset;
            if (tStart < 0)
                tStart = 0;
            StartTimeScaled = Convert.ToInt64(tStart * corValue);
            DurationScaled = Convert.ToInt64(Duration * corValue);
        }

        protected bool Equals(Marker other)
        {
            // Compares every field except SequenceId, and compares Name with an ordinal string
            // comparison.
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(Name, other.Name) && SourceType == other.SourceType && StartTime == other.StartTime && Duration == other.Duration && Counts == other.Counts && Results == other.Results && StartTimeScaled == other.StartTimeScaled && DurationScaled == other.DurationScaled;
        }
    }
}
