/*
 * Binds the managed wrappers to the C-style exports of the native nexfile library, one static
 * extern per native member, with the object pointer first and no per-call object of their own.
 * Every parameter and return is a pointer, int or double, all blittable, so values cross unchanged
 * and pointers are passed as addresses, never copied. An object's life runs @new with 24 bytes for
 * a variable or 8 for the file, then its _ctor on that memory, then its members, then its _dtor,
 * and last delete with the same size. The release methods of NeuronNet and the other wrappers
 * follow exactly this order. SuppressUnmanagedCodeSecurity skips the per-call unmanaged-code
 * permission check on the .NET Framework.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using BranelorNexLib;

/// <summary>
/// Declarations of the native NEX file and variable members (stubs/nexfile). Each member takes the
/// native object as its first parameter; the constructors build it in memory from @new, and delete
/// frees that memory.
/// </summary>
internal class NativeMethods
{
    /// <summary>
    /// Returns raw memory with no constructor run; it becomes an object only after a _ctor call,
    /// and must later go back to delete with the same size it was asked for here.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void* @new(ulong size);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void delete(void* memory, ulong size);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Neuron* Neuron_ctor(Neuron* memory, sbyte* name, double timestampFrequency);
    /// <summary>
    /// Runs only the destructor; the 24 bytes stay allocated until delete is called on the same
    /// pointer.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Neuron_dtor(Neuron* neuron);
    /// <summary>
    /// Adds one timestamp given as an int; Neuron_AddTimestampInSeconds is the variant that takes
    /// seconds as a double.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Neuron_AddTimestamp(Neuron* neuron, int timestamp);
    /// <summary>
    /// timestamps must point to at least count ints that stay pinned for the whole call; the
    /// pointer is passed as is, without copying.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Neuron_AddTimestampRange(Neuron* neuron, int* timestamps, int count);
    /// <summary>
    /// Same as Neuron_AddTimestamp but with the time in seconds as a double.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Neuron_AddTimestampInSeconds(Neuron* neuron, double seconds);
    /// <summary>
    /// Getter paired with Neuron_SetWireNumber; PreserveSig returns the native int directly.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int Neuron_GetWireNumber(Neuron* neuron);
    /// <summary>
    /// Setter paired with Neuron_GetWireNumber.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Neuron_SetWireNumber(Neuron* neuron, int value);
    /// <summary>
    /// Getter paired with Neuron_SetUnitNumber.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int Neuron_GetUnitNumber(Neuron* neuron);
    /// <summary>
    /// Setter paired with Neuron_GetUnitNumber.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Neuron_SetUnitNumber(Neuron* neuron, int value);
    /// <summary>
    /// Getter paired with Neuron_SetGain; the gain crosses as an int.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int Neuron_GetGain(Neuron* neuron);
    /// <summary>
    /// Setter paired with Neuron_GetGain.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Neuron_SetGain(Neuron* neuron, int value);
    /// <summary>
    /// Getter paired with Neuron_SetFilter; the filter crosses as an int.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int Neuron_GetFilter(Neuron* neuron);
    /// <summary>
    /// Setter paired with Neuron_GetFilter.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Neuron_SetFilter(Neuron* neuron, int value);
    /// <summary>
    /// X position as a double, paired with Neuron_SetXPos.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double Neuron_GetXPos(Neuron* neuron);
    /// <summary>
    /// Setter paired with Neuron_GetXPos.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Neuron_SetXPos(Neuron* neuron, double value);
    /// <summary>
    /// Y position as a double, paired with Neuron_SetYPos.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double Neuron_GetYPos(Neuron* neuron);
    /// <summary>
    /// Setter paired with Neuron_GetYPos.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Neuron_SetYPos(Neuron* neuron, double value);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Event* Event_ctor(Event* memory, sbyte* name, double timestampFrequency);
    /// <summary>
    /// Destructor only; delete with 24 bytes must follow, as ReleaseEvent does.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Event_dtor(Event* @event);
    /// <summary>
    /// Adds one int timestamp to the event.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Event_AddTimestamp(Event* @event, int timestamp);
    /// <summary>
    /// timestamps must point to count ints kept pinned during the call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Event_AddTimestampRange(Event* @event, int* timestamps, int count);
    /// <summary>
    /// Seconds variant of Event_AddTimestamp.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Event_AddTimestampInSeconds(Event* @event, double seconds);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Interval* Interval_ctor(Interval* memory, sbyte* name, double timestampFrequency);
    /// <summary>
    /// Destructor only; delete with 24 bytes must follow, as ReleaseInterval does.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Interval_dtor(Interval* interval);
    /// <summary>
    /// Adds one interval as an int start and an int end.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Interval_AddTimestampInterval(Interval* interval, int start, int end);
    /// <summary>
    /// starts and ends each point to count ints, paired by index, so starts[2] and ends[2] form the
    /// third interval; both must stay pinned during the call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Interval_AddTimestampIntervalRange(Interval* interval, int* starts, int* ends, int count);
    /// <summary>
    /// Seconds variant of Interval_AddTimestampInterval, with doubles for both ends.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Interval_AddTimestampIntervalInSeconds(Interval* interval, double start, double end);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Waveform* Waveform_ctor(Waveform* memory, sbyte* name, double timestampFrequency);
    /// <summary>
    /// Destructor only; delete with 24 bytes must follow, as ReleaseWaveform does.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Waveform_dtor(Waveform* waveform);
    /// <summary>
    /// Adds one waveform at an int timestamp; values must point to count shorts pinned for the
    /// call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Waveform_AddWaveform(Waveform* waveform, int timestamp, short* values, int count);
    /// <summary>
    /// Getter paired with Waveform_SetWireNumber.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int Waveform_GetWireNumber(Waveform* waveform);
    /// <summary>
    /// Setter paired with Waveform_GetWireNumber.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Waveform_SetWireNumber(Waveform* waveform, int value);
    /// <summary>
    /// Getter paired with Waveform_SetUnitNumber.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int Waveform_GetUnitNumber(Waveform* waveform);
    /// <summary>
    /// Setter paired with Waveform_GetUnitNumber.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Waveform_SetUnitNumber(Waveform* waveform, int value);
    /// <summary>
    /// Millivolt offset as a double, paired with Waveform_SetMilliVoltOffset.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double Waveform_GetMilliVoltOffset(Waveform* waveform);
    /// <summary>
    /// Setter paired with Waveform_GetMilliVoltOffset.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Waveform_SetMilliVoltOffset(Waveform* waveform, double value);
    /// <summary>
    /// AD-to-millivolt factor as a double, paired with Waveform_SetADtoMilliVolt.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double Waveform_GetADtoMilliVolt(Waveform* waveform);
    /// <summary>
    /// Setter paired with Waveform_GetADtoMilliVolt.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Waveform_SetADtoMilliVolt(Waveform* waveform, double value);
    /// <summary>
    /// Sample points per waveform as an int, paired with Waveform_SetWaveformSamplePoints.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int Waveform_GetWaveformSamplePoints(Waveform* waveform);
    /// <summary>
    /// Setter paired with Waveform_GetWaveformSamplePoints.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Waveform_SetWaveformSamplePoints(Waveform* waveform, int value);
    /// <summary>
    /// Waveform frequency as a double, paired with Waveform_SetWaveformFrequency.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double Waveform_GetWaveformFrequency(Waveform* waveform);
    /// <summary>
    /// Setter paired with Waveform_GetWaveformFrequency.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Waveform_SetWaveformFrequency(Waveform* waveform, double value);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Continuous* Continuous_ctor(Continuous* memory, sbyte* name, double timestampFrequency);
    /// <summary>
    /// Destructor only; delete with 24 bytes must follow, as ReleaseContinuous does.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Continuous_dtor(Continuous* continuous);
    /// <summary>
    /// Starts a fragment at an int timestamp with count shorts from values, which must stay pinned
    /// for the call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Continuous_AddSignalFragment(Continuous* continuous, int timestamp, short* values, int count);
    /// <summary>
    /// Unlike Continuous_AddSignalFragment it takes no timestamp, only count shorts from values.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Continuous_ContinueCurrentSignalFragment(Continuous* continuous, short* values, int count);
    /// <summary>
    /// Millivolt offset as a double, paired with Continuous_SetMilliVoltOffset.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double Continuous_GetMilliVoltOffset(Continuous* continuous);
    /// <summary>
    /// Setter paired with Continuous_GetMilliVoltOffset.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Continuous_SetMilliVoltOffset(Continuous* continuous, double value);
    /// <summary>
    /// AD-to-millivolt factor as a double, paired with Continuous_SetADtoMilliVolt.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double Continuous_GetADtoMilliVolt(Continuous* continuous);
    /// <summary>
    /// Setter paired with Continuous_GetADtoMilliVolt.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Continuous_SetADtoMilliVolt(Continuous* continuous, double value);
    /// <summary>
    /// Only a getter is declared for the sample points of a Continuous, unlike for a Waveform.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int Continuous_GetSamplePoints(Continuous* continuous);
    /// <summary>
    /// Sample frequency as a double, paired with Continuous_SetSampleFrequency.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double Continuous_GetSampleFrequency(Continuous* continuous);
    /// <summary>
    /// Setter paired with Continuous_GetSampleFrequency.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Continuous_SetSampleFrequency(Continuous* continuous, double value);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Marker* Marker_ctor(Marker* memory, sbyte* name, double timestampFrequency);
    /// <summary>
    /// Destructor only; delete with 24 bytes must follow, as ReleaseMarker does.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void Marker_dtor(Marker* marker);
    /// <summary>
    /// The only Marker member besides construction and destruction is this int getter.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int Marker_GetValuesPerMarker(Marker* marker);
    /// <summary>
    /// Takes the base pointer, so any variable reaches it through the INexFileVariable* that
    /// INexFileVariablePointer carries.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double INexFileVariable_GetTimestampFrequency(INexFileVariable* variable);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe NexFile* NexFile_ctor(NexFile* memory, sbyte* path, double timestampFrequency);
    /// <summary>
    /// Takes the start as an int timestamp.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void NexFile_SetTimestampStart(NexFile* nexFile, int timestamp);
    /// <summary>
    /// Takes the end as an int timestamp.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void NexFile_SetTimestampEnd(NexFile* nexFile, int timestamp);
    /// <summary>
    /// Takes the variable count as an int.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void NexFile_SetVariableNumber(NexFile* nexFile, int variableNumber);
    /// <summary>
    /// PreserveSig hands back the native int as is; no exception is raised for it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int NexFile_Open(NexFile* nexFile);
    /// <summary>
    /// Separate from NexFile_dtor, which runs only the destructor; delete with 8 bytes frees the
    /// memory afterwards.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void NexFile_Close(NexFile* nexFile);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void NexFile_dtor(NexFile* nexFile);
    /// <summary>
    /// Takes the variable through its base pointer, the one INexFileVariablePointer carries from
    /// GetNexVariablePointer.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void NexFile_SaveFileVariable(NexFile* nexFile, INexFileVariable* variable);
}
