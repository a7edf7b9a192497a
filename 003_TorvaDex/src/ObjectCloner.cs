using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Class to clone an deep copy an object
/// </summary>
public static class ObjectCloner
{
    /// <summary>
    /// Deep clone an object
    /// </summary>
    /// <typeparam name="T">Of Type T</typeparam>
    /// <param name="source">The object to clone</param>
    /// <returns>Clone of type T</returns>
    /// <example>var clone = ObjectCloner.Clone(originalObject);</example>
    public static T Clone<T>(T source)
    {
        // The check is on the static type T, not on the runtime type of source, so a serializable
        // base type holding a non-serializable subclass passes here and fails inside Serialize.
        if (!typeof(T).IsSerializable)
        {
            throw new ArgumentException("The type must be serializable.", nameof(source));
        }

        // Don't serialize a null object, simply return the default for that object
        if (ReferenceEquals(source, null))
        {
            // A null source returns null or the default of T without touching the formatter.
            return default;
        }

        IFormatter formatter = new BinaryFormatter();
        Stream stream = new MemoryStream();
        using (stream)
        {
            formatter.Serialize(stream, source);
            // The stream must be rewound after writing, or Deserialize would start reading at the
            // end.
            stream.Seek(0, SeekOrigin.Begin);
            return (T)formatter.Deserialize(stream);
        }
    }
}
