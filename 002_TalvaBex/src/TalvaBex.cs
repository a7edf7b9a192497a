#define DEBUG

using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.IO;
using BranelorNexLib;

namespace TalvaBex
{
  public partial class NeuronNet : INexFileVariableNet, IDisposable
  {
    /// <summary>
    /// Both branches call afi: the disposing path reaches it through Destroy, and the finalizer
    /// path calls it directly.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      afi();
    }
    public void Dispose()
    {
      Dispose(true);
      // Suppressing finalization after Dispose(true) keeps ~NeuronNet from calling afi again. If
      // Dispose(true) throws, the finalizer stays registered.
      GC.SuppressFinalize(this);
    }
    unsafe Neuron* neuron;
    string name;
    public unsafe NeuronNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      // StringToHGlobalAnsi converts the name with the system ANSI code page, so characters
      // outside that code page are not kept as typed. The Name property returns the managed string
      // stored above, not the converted text.
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)(void*)nameAnsi;
      // The native object takes 24 bytes, and the delete in the finally block must use the same
      // size.
      Neuron* memory = (Neuron*)(void*)NativeMethods.@new(24u);
      // The flag becomes true once afh returns, so the raw block is freed only when afh throws. If
      // @new returns null, no constructor runs and the field stays null.
      bool constructed = false;
      try
      {
        Neuron* created;
        if (memory != null)
        {
          created = NativeMethods.afh(memory, nameChars, timestampFrequency);
          constructed = true;
        }
        else
        {
          created = null;
          constructed = true;
        }
        neuron = created;
      }
      finally
      {
        if (!constructed)
          NativeMethods.delete(memory, 24u);
      }
      // The ANSI buffer is released only after construction has finished with it.
      Marshal.FreeHGlobal(nameAnsi);
    }
    void Destroy()
    {
      afi();
    }
    public virtual string Name
    {
      get
      {
        return name;
      }
    }
    public virtual unsafe double TimestampFrequency
    {
      get
      {
        // Every variable type reads its frequency through adx by casting its pointer to
        // INexFileVariable*.
        return NativeMethods.adx((INexFileVariable*)neuron);
      }
    }
    public virtual unsafe INexFileVariablePointer GetNexVariablePointer()
    {
      return new INexFileVariablePointer((INexFileVariable*)neuron);
    }
    public unsafe int WireNumber
    {
      get
      {
        return NativeMethods.adw(neuron);
      }
      set
      {
        NativeMethods.adv(neuron, value);
      }
    }
    public unsafe int UnitNumber
    {
      get
      {
        return NativeMethods.adu(neuron);
      }
      set
      {
        NativeMethods.adt(neuron, value);
      }
    }
    public unsafe int Gain
    {
      get
      {
        return NativeMethods.ads(neuron);
      }
      set
      {
        NativeMethods.adr(neuron, value);
      }
    }
    public unsafe int Filter
    {
      get
      {
        return NativeMethods.adq(neuron);
      }
      set
      {
        NativeMethods.adp(neuron, value);
      }
    }
    public unsafe double XPos
    {
      get
      {
        return NativeMethods.ado(neuron);
      }
      set
      {
        NativeMethods.adn(neuron, value);
      }
    }
    public unsafe double YPos
    {
      get
      {
        return NativeMethods.adm(neuron);
      }
      set
      {
        NativeMethods.adl(neuron, value);
      }
    }
    /// <summary>
    /// The timestamp is passed as an int; the overload below takes seconds as a double.
    /// </summary>
    public unsafe void AddTimestamp(int ts)
    {
      NativeMethods.aff(neuron, ts);
    }
    public unsafe void AddTimestampInSeconds(double ts)
    {
      NativeMethods.afd(neuron, ts);
    }
    public unsafe void AddTimestampRange(int[] timestamps)
    {
      fixed (int* values = timestamps)
        NativeMethods.afe(neuron, values, timestamps.Length);
    }
    unsafe ~NeuronNet()
    {
      Dispose(false);
    }
  }
  public partial class EventNet : INexFileVariableNet, IDisposable
  {
    /// <summary>
    /// Both branches call afk.
    /// </summary>
    [HandleProcessCorruptedStateExceptions] 
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      afk();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    unsafe Event* @event;
    string name;
    public unsafe EventNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)(void*)nameAnsi;
      // The object uses the same 24-byte allocation and the same ownership handoff as NeuronNet.
      Event* memory = (Event*)(void*)NativeMethods.@new(24u);
      bool constructed = false;
      try
      {
        Event* created;
        if (memory != null)
        {
          created = NativeMethods.afc(memory, nameChars, timestampFrequency);
          constructed = true;
        }
        else
        {
          created = null;
          constructed = true;
        }
        @event = created;
      }
      finally
      {
        if (!constructed)
          NativeMethods.delete(memory, 24u);
      }
      Marshal.FreeHGlobal(nameAnsi);
    }
    void Destroy()
    {
      afk();
    }
    public virtual string Name
    {
      get
      {
        return name;
      }
    }
    public virtual unsafe double TimestampFrequency
    {
      get
      {
        return NativeMethods.adx((INexFileVariable*)@event);
      }
    }
    public virtual unsafe INexFileVariablePointer GetNexVariablePointer()
    {
      return new INexFileVariablePointer((INexFileVariable*)@event);
    }
    public unsafe void AddTimestamp(int ts)
    {
      NativeMethods.afa(@event, ts);
    }
    public unsafe void AddTimestampInSeconds(double ts)
    {
      NativeMethods.aey(@event, ts);
    }
    public unsafe void AddTimestampRange(int[] timestamps)
    {
      fixed (int* values = timestamps)
        NativeMethods.aez(@event, values, timestamps.Length);
    }
    unsafe ~EventNet()
    {
      Dispose(false);
    }
  }
  public partial class IntervalNet : INexFileVariableNet, IDisposable
  {
    /// <summary>
    /// Both branches call afm.
    /// </summary>
    [HandleProcessCorruptedStateExceptions] 
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      afm();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    unsafe Interval* interval;
    string name;
    public unsafe IntervalNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)(void*)nameAnsi;
      Interval* memory = (Interval*)(void*)NativeMethods.@new(24u);
      bool constructed = false;
      try
      {
        Interval* created;
        if (memory != null)
        {
          created = NativeMethods.aex(memory, nameChars, timestampFrequency);
          constructed = true;
        }
        else
        {
          created = null;
          constructed = true;
        }
        interval = created;
      }
      finally
      {
        if (!constructed)
          NativeMethods.delete(memory, 24u);
      }
      Marshal.FreeHGlobal(nameAnsi);
    }
    void Destroy()
    {
      afm();
    }
    public virtual string Name
    {
      get
      {
        return name;
      }
    }
    public virtual unsafe double TimestampFrequency
    {
      get
      {
        return NativeMethods.adx((INexFileVariable*)interval);
      }
    }
    public virtual unsafe INexFileVariablePointer GetNexVariablePointer()
    {
      return new INexFileVariablePointer((INexFileVariable*)interval);
    }
    /// <summary>
    /// The start and end timestamps are passed as a pair in this order.
    /// </summary>
    public unsafe void AddTimestampInterval(int tsStart, int tsEnd)
    {
      NativeMethods.aev(interval, tsStart, tsEnd);
    }
    public unsafe void AddTimestampIntervalInSeconds(double tsStart, double tsEnd)
    {
      NativeMethods.aet(interval, tsStart, tsEnd);
    }
    /// <summary>
    /// Adds the pairs (tsStarts[i], tsEnds[i]); both arrays must have the same length.
    /// </summary>
    public unsafe void AddTimestampIntervalRange(int[] tsStarts, int[] tsEnds)
    {
      fixed (int* starts = tsStarts)
      fixed (int* ends = tsEnds)
        NativeMethods.aeu(interval, starts, ends, tsStarts.Length);
    }
    unsafe ~IntervalNet()
    {
      Dispose(false);
    }
  }
  public partial class WaveformNet : INexFileVariableNet, IDisposable
  {
    /// <summary>
    /// Both branches call afo.
    /// </summary>
    [HandleProcessCorruptedStateExceptions] 
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      afo();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    unsafe Waveform* waveform;
    string name;
    public unsafe WaveformNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)(void*)nameAnsi;
      Waveform* memory = (Waveform*)(void*)NativeMethods.@new(24u);
      bool constructed = false;
      try
      {
        Waveform* created;
        if (memory != null)
        {
          created = NativeMethods.aes(memory, nameChars, timestampFrequency);
          constructed = true;
        }
        else
        {
          created = null;
          constructed = true;
        }
        waveform = created;
      }
      finally
      {
        if (!constructed)
          NativeMethods.delete(memory, 24u);
      }
      Marshal.FreeHGlobal(nameAnsi);
    }
    void Destroy()
    {
      afo();
    }
    public virtual string Name
    {
      get
      {
        return name;
      }
    }
    public virtual unsafe double TimestampFrequency
    {
      get
      {
        return NativeMethods.adx((INexFileVariable*)waveform);
      }
    }
    public virtual unsafe INexFileVariablePointer GetNexVariablePointer()
    {
      return new INexFileVariablePointer((INexFileVariable*)waveform);
    }
    public unsafe int WireNumber
    {
      get
      {
        return NativeMethods.adk(waveform);
      }
      set
      {
        NativeMethods.adj(waveform, value);
      }
    }
    public unsafe int UnitNumber
    {
      get
      {
        return NativeMethods.adi(waveform);
      }
      set
      {
        NativeMethods.adh(waveform, value);
      }
    }
    public unsafe double MilliVoltOffset
    {
      get
      {
        return NativeMethods.adg(waveform);
      }
      set
      {
        NativeMethods.adf(waveform, value);
      }
    }
    public unsafe double ADtoMilliVolt
    {
      get
      {
        return NativeMethods.ade(waveform);
      }
      set
      {
        NativeMethods.adc(waveform, value);
      }
    }
    public unsafe int WaveformSamplePoints
    {
      get
      {
        return NativeMethods.adb(waveform);
      }
      set
      {
        NativeMethods.ada(waveform, value);
      }
    }
    public unsafe double WaveformFrequency
    {
      get
      {
        return NativeMethods.acz(waveform);
      }
      set
      {
        NativeMethods.acy(waveform, value);
      }
    }
    /// <summary>
    /// Adds one waveform at timestamp ts; it is stored with WaveformSamplePoints values.
    /// </summary>
    public unsafe void AddWaveform(int ts, short[] values)
    {
      fixed (short* samples = values)
        NativeMethods.aeq(waveform, ts, samples, values.Length);
    }
    unsafe ~WaveformNet()
    {
      Dispose(false);
    }
  }
  public partial class ContinuousNet : INexFileVariableNet, IDisposable
  {
    /// <summary>
    /// Both branches call afq.
    /// </summary>
    [HandleProcessCorruptedStateExceptions] 
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      afq();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    unsafe Continuous* continuous;
    string name;
    public unsafe ContinuousNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)(void*)nameAnsi;
      Continuous* memory = (Continuous*)(void*)NativeMethods.@new(24u);
      bool constructed = false;
      try
      {
        Continuous* created;
        if (memory != null)
        {
          created = NativeMethods.aep(memory, nameChars, timestampFrequency);
          constructed = true;
        }
        else
        {
          created = null;
          constructed = true;
        }
        continuous = created;
      }
      finally
      {
        if (!constructed)
          NativeMethods.delete(memory, 24u);
      }
      Marshal.FreeHGlobal(nameAnsi);
    }
    void Destroy()
    {
      afq();
    }
    public virtual string Name
    {
      get
      {
        return name;
      }
    }
    public virtual unsafe double TimestampFrequency
    {
      get
      {
        return NativeMethods.adx((INexFileVariable*)continuous);
      }
    }
    public virtual unsafe INexFileVariablePointer GetNexVariablePointer()
    {
      return new INexFileVariablePointer((INexFileVariable*)continuous);
    }
    public unsafe double MilliVoltOffset
    {
      get
      {
        return NativeMethods.acx(continuous);
      }
      set
      {
        NativeMethods.acw(continuous, value);
      }
    }
    public unsafe double ADtoMilliVolt
    {
      get
      {
        return NativeMethods.acv(continuous);
      }
      set
      {
        NativeMethods.acu(continuous, value);
      }
    }
    /// <summary>
    /// SamplePoints has no setter; its value is read only from the native object.
    /// </summary>
    public unsafe int SamplePoints
    {
      get
      {
        return NativeMethods.act(continuous);
      }
    }
    public unsafe double SampleFrequency
    {
      get
      {
        return NativeMethods.acs(continuous);
      }
      set
      {
        NativeMethods.acr(continuous, value);
      }
    }
    /// <summary>
    /// Starts a new fragment at timestamp ts with these values.
    /// </summary>
    public unsafe void AddSignalFragment(int ts, short[] values)
    {
      fixed (short* samples = values)
        NativeMethods.aen(continuous, ts, samples, values.Length);
    }
    /// <summary>
    /// Appends the values to the last fragment.
    /// </summary>
    public unsafe void ContinueCurrentSignalFragment(short[] values)
    {
      fixed (short* samples = values)
        NativeMethods.aem(continuous, samples, values.Length);
    }
    unsafe ~ContinuousNet()
    {
      Dispose(false);
    }
  }
  public partial class MarkerNet : INexFileVariableNet, IDisposable
  {
    /// <summary>
    /// Both branches call afs.
    /// </summary>
    [HandleProcessCorruptedStateExceptions] 
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      afs();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    unsafe Marker* marker;
    string name;
    public unsafe MarkerNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)(void*)nameAnsi;
      Marker* memory = (Marker*)(void*)NativeMethods.@new(24u);
      bool constructed = false;
      try
      {
        Marker* created;
        if (memory != null)
        {
          created = NativeMethods.ael(memory, nameChars, timestampFrequency);
          constructed = true;
        }
        else
        {
          created = null;
          constructed = true;
        }
        marker = created;
      }
      finally
      {
        if (!constructed)
          NativeMethods.delete(memory, 24u);
      }
      Marshal.FreeHGlobal(nameAnsi);
    }
    void Destroy()
    {
      afs();
    }
    public virtual string Name
    {
      get
      {
        return name;
      }
    }
    public virtual unsafe double TimestampFrequency
    {
      get
      {
        return NativeMethods.adx((INexFileVariable*)marker);
      }
    }
    public virtual unsafe INexFileVariablePointer GetNexVariablePointer()
    {
      return new INexFileVariablePointer((INexFileVariable*)marker);
    }
    /// <summary>
    /// ValuesPerMarker has no setter, so this wrapper cannot change it.
    /// </summary>
    public unsafe int ValuesPerMarker
    {
      get
      {
        return NativeMethods.acq(marker);
      }
    }
    unsafe ~MarkerNet()
    {
      Dispose(false);
    }
  }
  public class NexFileNet : IDisposable
  {
    public string FilePath
    {
      get
      {
        return filePath;
      }
    }
    public int VariableNumber
    {
      get
      {
        return variableNumber;
      }
    }
    public double TimestampFrequency
    {
      get
      {
        return tsFrequency;
      }
    }
    public int TimestampStart
    {
      get
      {
        return tsStart;
      }
    }
    public int TimestampEnd
    {
      get
      {
        return tsEnd;
      }
    }
    unsafe NexFile* nexFile;
    string filePath;
    int variableNumber;
    double tsFrequency;
    int tsStart;
    int tsEnd;
    /// <summary>
    /// Managed copies of the arguments are stored first, so FilePath, VariableNumber,
    /// TimestampFrequency, TimestampStart and TimestampEnd return these values and never read them
    /// back from the native object.
    /// </summary>
    public unsafe NexFileNet(string filePath, double timestampFrequency, int tsStartAll, int tsEndAll, int variableNumber)
      : base()
    {
      this.filePath = filePath;
      this.variableNumber = variableNumber;
      tsFrequency = timestampFrequency;
      tsStart = tsStartAll;
      tsEnd = tsEndAll;
      IntPtr pathAnsi = Marshal.StringToHGlobalAnsi(filePath);
      sbyte* pathChars = (sbyte*)(void*)pathAnsi;
      NexFile* memory = (NexFile*)(void*)NativeMethods.@new(8u);
      bool constructed = false;
      try
      {
        NexFile* created;
        if (memory != null)
        {
          created = NativeMethods.aeg(memory, pathChars, tsFrequency);
          // The flag is set as soon as aeg returns, so the finally block frees the raw 8 bytes
          // only when aeg itself throws. After that point the memory belongs to nexFile.
          constructed = true;
        }
        else
        {
          created = null;
          constructed = true;
        }
        NexFile* file = created;
        // The field is set before any native call that can fail or throw. The finalizer runs even
        // when the constructor throws, so ReleaseNexFile can still release this object.
        nexFile = file;
        // tsStart, tsEnd and variableNumber go to the native object before aec runs. Only aec's
        // result is checked.
        NativeMethods.aef(file, tsStart);
        NativeMethods.aee(nexFile, tsEnd);
        NativeMethods.aed(nexFile, variableNumber);
        // Result codes: 0 continues normally, 1 throws UnauthorizedAccessException, and 2 throws
        // IOException.
        int result = NativeMethods.aec(nexFile);
        if (result != 0)
        {
          if (result == 1)
            throw new UnauthorizedAccessException("Could not open nex file");

          // Any other nonzero code only triggers Debug.Assert. The DEBUG define at the top of this
          // file keeps that assert compiled in every build configuration, and construction then
          // returns without an exception.
          if (result != 2)
            Debug.Assert(false);
          else
            throw new IOException("Could not write to nex file");
        }
      }
      finally
      {
        // The path buffer is freed here, so neither a throw above nor the error paths hold it.
        Marshal.FreeHGlobal(pathAnsi);
        // The size given to delete must match the 8 bytes allocated above.
        if (!constructed)
          NativeMethods.delete(memory, 8u);
      }
    }
    /// <summary>
    /// aeb runs before aea and delete, and both calls use the same pointer.
    /// </summary>
    unsafe void ReleaseNexFile()
    {
      NexFile* current = nexFile;
      if (current != null)
      {
        NativeMethods.aeb(current);
        NexFile* file = nexFile;
        if (file != null)
        {
          NativeMethods.aea(file);
          NativeMethods.delete(file, 8u);
        }
        // Clearing the field makes later calls do nothing, so Dispose followed by the finalizer,
        // or a repeated Dispose, never releases the object twice.
        nexFile = null;
      }
    }
    void Destroy()
    {
      ReleaseNexFile();
    }
    /// <summary>
    /// Stores the variable's header and data in the file; the variable may be disposed afterwards.
    /// </summary>
    public unsafe void SaveFileVariable(INexFileVariableNet variable)
    {
      NativeMethods.adz(nexFile, variable.GetNexVariablePointer().variable);
    }
    /// <summary>
    /// Both branches end in ReleaseNexFile, so the disposing flag does not change what is released.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      ReleaseNexFile();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    unsafe ~NexFileNet()
    {
      Dispose(false);
    }
  }
}
