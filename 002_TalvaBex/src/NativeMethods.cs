using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using BranelorNexLib;

/// <summary>
/// Declarations of the native NEX file and variable members (stubs/nexfile). Each member takes the
/// native object as p0; the constructors build it in memory from @new, and delete frees that memory.
/// </summary>
internal class NativeMethods
{
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void* @new(ulong p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void delete(void* p0, ulong p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Neuron* afh(Neuron* p0, sbyte* p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void afg(Neuron* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aff(Neuron* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void afe(Neuron* p0, int* p1, int p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void afd(Neuron* p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int adw(Neuron* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void adv(Neuron* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int adu(Neuron* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void adt(Neuron* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int ads(Neuron* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void adr(Neuron* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int adq(Neuron* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void adp(Neuron* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double ado(Neuron* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void adn(Neuron* p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double adm(Neuron* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void adl(Neuron* p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Event* afc(Event* p0, sbyte* p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void afb(Event* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void afa(Event* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aez(Event* p0, int* p1, int p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aey(Event* p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Interval* aex(Interval* p0, sbyte* p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aew(Interval* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aev(Interval* p0, int p1, int p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aeu(Interval* p0, int* p1, int* p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aet(Interval* p0, double p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Waveform* aes(Waveform* p0, sbyte* p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aer(Waveform* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aeq(Waveform* p0, int p1, short* p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int adk(Waveform* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void adj(Waveform* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int adi(Waveform* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void adh(Waveform* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double adg(Waveform* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void adf(Waveform* p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double ade(Waveform* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void adc(Waveform* p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int adb(Waveform* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void ada(Waveform* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double acz(Waveform* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void acy(Waveform* p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Continuous* aep(Continuous* p0, sbyte* p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aeo(Continuous* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aen(Continuous* p0, int p1, short* p2, int p3);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aem(Continuous* p0, short* p1, int p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double acx(Continuous* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void acw(Continuous* p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double acv(Continuous* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void acu(Continuous* p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int act(Continuous* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double acs(Continuous* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void acr(Continuous* p0, double p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe Marker* ael(Marker* p0, sbyte* p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aek(Marker* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int acq(Marker* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe double adx(INexFileVariable* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe NexFile* aeg(NexFile* p0, sbyte* p1, double p2);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aef(NexFile* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aee(NexFile* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aed(NexFile* p0, int p1);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int aec(NexFile* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aeb(NexFile* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void aea(NexFile* p0);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig)]
    [DllImport("nexfile", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void adz(NexFile* p0, INexFileVariable* p1);
}
