using System.Runtime.InteropServices;

namespace BranelorNexLib
{
    // The native NEX classes are opaque to managed code: the wrappers only hold pointers to them.
    // Every variable object takes 24 bytes and the file object 8, as the wrappers allocate them.
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct INexFileVariable { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct Neuron { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct Event { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct Interval { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct Waveform { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct Continuous { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] public struct Marker { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] public struct NexFile { }

    /// <summary>
    /// A NEX variable that a NexFileNet can save.
    /// </summary>
    public interface INexFileVariableNet
    {
        string Name { get; }
        double TimestampFrequency { get; }
        INexFileVariablePointer GetNexVariablePointer();
    }

    /// <summary>
    /// Carries the native variable of an INexFileVariableNet to NexFileNet.SaveFileVariable.
    /// </summary>
    public unsafe class INexFileVariablePointer
    {
        internal INexFileVariable* variable;
        public INexFileVariablePointer(INexFileVariable* variable)
        {
            this.variable = variable;
        }
    }
}
