using System.Reflection;

namespace TorvaDex
{
    /// <summary>
    /// Attributes of the TorvaDex assembly that the writers store in their files.
    /// </summary>
    public static class AssemblyAttributes
    {
        public static string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
    }
}
