/*
 * Declares the native entry points of libedf.so.1 as static extern methods that the EdfNetLib
 * wrapper calls. Every declaration uses the C calling convention and returns int. Every
 * declaration except edfopen_file_writeonly takes the wrapper's handle as p0. Strings travel as
 * sbyte* and sample buffers as short* or int*, so those declarations can only be called from an
 * unsafe context.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Internal, so only this assembly can reach the raw pointer signatures. Callers go through
/// CEdfNetLib, which does the string and array marshaling.
/// </summary>
internal class NativeMethods
{
    /// <summary>
    /// PreserveSig means the native int return comes back unchanged and is not
    /// turned into an exception. Callers must check it themselves.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int edf_set_datarecord_duration(int p0, int p1);

    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the per-call stack walk for unmanaged code permission
    /// where Code Access Security applies.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl, EntryPoint = "edf_set_samplefrequency")]
    internal static extern int edf_set_samples_per_record(int p0, int p1, int p2);
    /// <summary>
    /// sbyte* p2 maps to a C char pointer. The wrapper passes a null-terminated ANSI copy of the
    /// managed string.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int edf_set_label(int p0, int p1, sbyte* p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int edf_set_digital_minimum(int p0, int p1, int p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int edf_set_digital_maximum(int p0, int p1, int p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int edf_set_physical_dimension(int p0, int p1, sbyte* p2);
    /// <summary>
    /// The double parameter is passed as a 64-bit floating point value, matching the double the
    /// wrapper receives for the physical limit.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int edf_set_physical_minimum(int p0, int p1, double p2);
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int edf_set_physical_maximum(int p0, int p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int edf_set_samplefrequency(int p0, int p1, int p2);
    /// <summary>
    /// p1 to p6 receive year, month, day, hour, minute and second in that order, as
    /// Edf_Set_StartDateTime forwards them.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int edf_set_startdatetime(int p0, int p1, int p2, int p3, int p4, int p5, int p6);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int edfclose_file(int p0);
    /// <summary>
    /// short* points at the first element of a pinned short array, and no length travels with it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int edfwrite_digital_short_samples(int p0, short* p1);
    /// <summary>
    /// int* likewise points at a pinned array, with one 32-bit int per sample.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int edfwrite_digital_samples(int p0, int* p1);
    /// <summary>
    /// p1 and p2 receive filetype and number_of_signals from EdfOpen_File_WriteOnly. The int
    /// returned is what the wrapper hands back unchanged.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("libedf.so.1", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int edfopen_file_writeonly(sbyte* p0, int p1, int p2);
}
