// Stand-in for the maker's Branelor.Tools library, which can't be had here: only the members the
// project's files call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Branelor.Tools
{
    /// <summary>The success or failure of an operation with its message.</summary>
    public class ResultTuple
    {
        private readonly bool ok;

        public ResultTuple(bool ok, string message)
        {
            this.ok = ok;
            Message = message;
        }

        public string Message { get; }

        public bool IsOK() => ok;

        public static ResultTuple CreateOkTuple() => new ResultTuple(true, "OK");

        public static ResultTuple CreateFailTuple(string message) => new ResultTuple(false, message);
    }

    /// <summary>An element of a sequence with its position.</summary>
    public class IndexedItem<T>
    {
        public IndexedItem(T value, int index, bool isLast)
        {
            Value = value;
            Index = index;
            IsLast = isLast;
        }

        public T Value { get; }

        public int Index { get; }

        public bool IsLast { get; }
    }

    public static class EnumerableExtensions
    {
        public static IEnumerable<IndexedItem<T>> WithIndex<T>(this IEnumerable<T> source)
        {
            var items = source.ToList();
            return items.Select((item, i) => new IndexedItem<T>(item, i, i == items.Count - 1));
        }

        /// <summary>Runs the action on the object and returns the object.</summary>
        public static T Apply<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }
    }

    public static class StringTools
    {
        public static string ReplaceInvalidFileChars(string fileName, char replacement)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToHashSet();
            return new string(fileName.Select(c => invalid.Contains(c) ? replacement : c).ToArray());
        }
    }
}
