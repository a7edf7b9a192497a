using System;
using System.IO;
using System.Xml.Linq;

namespace Tests
{
    /// <summary>The sample files under stubs/sample, and scratch folders for what the tests write.</summary>
    internal static class TestFiles
    {
        public static readonly string SampleDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/sample"));

        public static string Sample(string name) => Path.Combine(SampleDir, name);

        public static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // The sample recording with its first recording changed by edit, saved into dir.
        public static string Variant(string dir, Action<XElement> edit)
        {
            var doc = XDocument.Load(Sample("Recording.msrd"));
            edit(doc.Root.Element("Recording"));
            string path = Path.Combine(dir, "variant.msrd");
            doc.Save(path);
            return path;
        }
    }
}
