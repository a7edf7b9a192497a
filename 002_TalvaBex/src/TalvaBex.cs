/*
 * Managed wrappers own native objects for several kinds of file variable and one native file
 * object, and they pass every property and method straight to NativeMethods calls on a raw
 * pointer. Each variable wrapper allocates a block with @new, runs the matching _ctor on it, and
 * frees that block itself only when the _ctor throws; after that, Dispose or the finalizer calls
 * the class's Release method. Callers fill a variable through its Add methods and then pass it to
 * NexFileNet.SaveFileVariable, which gives the variable's address, cast to INexFileVariable*, to
 * the native file. NexFileNet opens the file in its constructor and turns nonzero open results
 * into exceptions; on disposal it closes, destroys and deletes the native file. DEBUG is defined
 * so that the Debug.Assert in that constructor is compiled in.
 */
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
    /// Both branches call ReleaseNeuron: the disposing path reaches it through Destroy, and the finalizer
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
      ReleaseNeuron();
    }
    public void Dispose()
    {
      Dispose(true);
      // Suppressing finalization after Dispose(true) keeps ~NeuronNet from calling ReleaseNeuron again. If
      // Dispose(true) throws, the finalizer stays registered.
      GC.SuppressFinalize(this);
    }
    unsafe Neuron* neuron;
    /// <summary>
    /// Managed copy of the constructor's name. Name returns this copy and never reads the name back
    /// from the native object.
    /// </summary>
    string name;
    /// <summary>
    /// Turns the name into a null-terminated ANSI copy for Neuron_ctor. Characters that the system
    /// ANSI code page cannot represent are replaced during conversion, and a null name yields a
    /// zero pointer.
    /// </summary>
    public unsafe NeuronNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      // The ANSI buffer is freed at the end of this constructor, so Neuron_ctor receives a pointer
      // that is valid only during the call.
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)nameAnsi;
      // The 24-byte size passed to @new is the same size that the finally block passes to delete,
      // so the raw block is released with the size it was allocated with.
      Neuron* memory = (Neuron*)NativeMethods.@new(24u);
      // The flag becomes true once Neuron_ctor returns, so the raw block is freed only when it throws. If
      // @new returns null, no constructor runs and the field stays null.
      bool constructed = false;
      try
      {
        Neuron* created;
        if (memory != null)
        {
          created = NativeMethods.Neuron_ctor(memory, nameChars, timestampFrequency);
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
        // constructed is still false here only when Neuron_ctor threw. In that case the raw block
        // is deleted and the exception keeps propagating.
        if (!constructed)
          NativeMethods.delete(memory, 24u);
      }
      Marshal.FreeHGlobal(nameAnsi);
    }
    void Destroy()
    {
      ReleaseNeuron();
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
        // Every variable type reads its frequency through INexFileVariable_GetTimestampFrequency
        // by casting its pointer to INexFileVariable*.
        return NativeMethods.INexFileVariable_GetTimestampFrequency((INexFileVariable*)neuron);
      }
    }
    /// <summary>
    /// A C# pointer cast keeps the address unchanged, so the wrapper returned here and the Neuron_
    /// calls reach the same native object. Each call builds a new INexFileVariablePointer.
    /// </summary>
    public virtual unsafe INexFileVariablePointer GetNexVariablePointer()
    {
      return new INexFileVariablePointer((INexFileVariable*)neuron);
    }
    /// <summary>
    /// The properties below read or write the native object on every access. Nothing is cached on
    /// the managed side, and no value range is checked here.
    /// </summary>
    public unsafe int WireNumber
    {
      get
      {
        return NativeMethods.Neuron_GetWireNumber(neuron);
      }
      set
      {
        NativeMethods.Neuron_SetWireNumber(neuron, value);
      }
    }
    public unsafe int UnitNumber
    {
      get
      {
        return NativeMethods.Neuron_GetUnitNumber(neuron);
      }
      set
      {
        NativeMethods.Neuron_SetUnitNumber(neuron, value);
      }
    }
    public unsafe int Gain
    {
      get
      {
        return NativeMethods.Neuron_GetGain(neuron);
      }
      set
      {
        NativeMethods.Neuron_SetGain(neuron, value);
      }
    }
    public unsafe int Filter
    {
      get
      {
        return NativeMethods.Neuron_GetFilter(neuron);
      }
      set
      {
        NativeMethods.Neuron_SetFilter(neuron, value);
      }
    }
    public unsafe double XPos
    {
      get
      {
        return NativeMethods.Neuron_GetXPos(neuron);
      }
      set
      {
        NativeMethods.Neuron_SetXPos(neuron, value);
      }
    }
    public unsafe double YPos
    {
      get
      {
        return NativeMethods.Neuron_GetYPos(neuron);
      }
      set
      {
        NativeMethods.Neuron_SetYPos(neuron, value);
      }
    }
    /// <summary>
    /// ts is an integer timestamp. AddTimestampInSeconds is the seconds form, and any conversion
    /// between the two happens in native code.
    /// </summary>
    public unsafe void AddTimestamp(int ts)
    {
      NativeMethods.Neuron_AddTimestamp(neuron, ts);
    }
    public unsafe void AddTimestampInSeconds(double ts)
    {
      NativeMethods.Neuron_AddTimestampInSeconds(neuron, ts);
    }
    /// <summary>
    /// fixed pins the array so the garbage collector cannot move it while native code reads it. An
    /// empty array gives a null pointer with a count of 0. A null array throws
    /// NullReferenceException at timestamps.Length before the native call.
    /// </summary>
    public unsafe void AddTimestampRange(int[] timestamps)
    {
      fixed (int* values = timestamps)
        NativeMethods.Neuron_AddTimestampRange(neuron, values, timestamps.Length);
    }
    /// <summary>
    /// Runs only when Dispose was not called, because Dispose suppresses finalization;
    /// Dispose(false) then calls ReleaseEvent-style cleanup for this class, ReleaseNeuron,
    /// directly.
    /// </summary>
    unsafe ~NeuronNet()
    {
      Dispose(false);
    }
  }
  public partial class EventNet : INexFileVariableNet, IDisposable
  {
    /// <summary>
    /// Both branches call ReleaseEvent.
    /// </summary>
    [HandleProcessCorruptedStateExceptions] 
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      ReleaseEvent();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    unsafe Event* @event;
    string name;
    /// <summary>
    /// Same steps as the NeuronNet constructor, with Event_ctor building the object in the 24-byte
    /// block.
    /// </summary>
    public unsafe EventNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)nameAnsi;
      Event* memory = (Event*)NativeMethods.@new(24u);
      bool constructed = false;
      try
      {
        Event* created;
        if (memory != null)
        {
          created = NativeMethods.Event_ctor(memory, nameChars, timestampFrequency);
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
      ReleaseEvent();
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
        return NativeMethods.INexFileVariable_GetTimestampFrequency((INexFileVariable*)@event);
      }
    }
    public virtual unsafe INexFileVariablePointer GetNexVariablePointer()
    {
      return new INexFileVariablePointer((INexFileVariable*)@event);
    }
    public unsafe void AddTimestamp(int ts)
    {
      NativeMethods.Event_AddTimestamp(@event, ts);
    }
    public unsafe void AddTimestampInSeconds(double ts)
    {
      NativeMethods.Event_AddTimestampInSeconds(@event, ts);
    }
    /// <summary>
    /// The array is pinned only for this native call. An empty array passes a null pointer with a
    /// count of 0.
    /// </summary>
    public unsafe void AddTimestampRange(int[] timestamps)
    {
      fixed (int* values = timestamps)
        NativeMethods.Event_AddTimestampRange(@event, values, timestamps.Length);
    }
    unsafe ~EventNet()
    {
      Dispose(false);
    }
  }
  public partial class IntervalNet : INexFileVariableNet, IDisposable
  {
    /// <summary>
    /// Both branches call ReleaseInterval.
    /// </summary>
    [HandleProcessCorruptedStateExceptions] 
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      ReleaseInterval();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Native interval object, allocated and released like the other variable pointers in this
    /// file.
    /// </summary>
    unsafe Interval* interval;
    string name;
    /// <summary>
    /// Same allocation steps as NeuronNet, with Interval_ctor as the native constructor.
    /// </summary>
    public unsafe IntervalNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)nameAnsi;
      Interval* memory = (Interval*)NativeMethods.@new(24u);
      bool constructed = false;
      try
      {
        Interval* created;
        if (memory != null)
        {
          created = NativeMethods.Interval_ctor(memory, nameChars, timestampFrequency);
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
      ReleaseInterval();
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
        return NativeMethods.INexFileVariable_GetTimestampFrequency((INexFileVariable*)interval);
      }
    }
    public virtual unsafe INexFileVariablePointer GetNexVariablePointer()
    {
      return new INexFileVariablePointer((INexFileVariable*)interval);
    }
    /// <summary>
    /// Adds one interval from tsStart to tsEnd. The order of the two values is not checked here.
    /// </summary>
    public unsafe void AddTimestampInterval(int tsStart, int tsEnd)
    {
      NativeMethods.Interval_AddTimestampInterval(interval, tsStart, tsEnd);
    }
    public unsafe void AddTimestampIntervalInSeconds(double tsStart, double tsEnd)
    {
      NativeMethods.Interval_AddTimestampIntervalInSeconds(interval, tsStart, tsEnd);
    }
    /// <summary>
    /// Adds the pairs (tsStarts[i], tsEnds[i]); both arrays must have the same length.
    /// </summary>
    public unsafe void AddTimestampIntervalRange(int[] tsStarts, int[] tsEnds)
    {
      // Both arrays stay pinned for the single native call. The count comes only from
      // tsStarts.Length, and tsEnds.Length is not compared with it here. For example, starts {0,
      // 100} and ends {50, 150} give the intervals 0 to 50 and 100 to 150.
      fixed (int* starts = tsStarts)
      fixed (int* ends = tsEnds)
        NativeMethods.Interval_AddTimestampIntervalRange(interval, starts, ends, tsStarts.Length);
    }
    unsafe ~IntervalNet()
    {
      Dispose(false);
    }
  }
  public partial class WaveformNet : INexFileVariableNet, IDisposable
  {
    /// <summary>
    /// Both branches call ReleaseWaveform.
    /// </summary>
    [HandleProcessCorruptedStateExceptions] 
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      ReleaseWaveform();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Native waveform object, allocated and released like the other variable pointers in this
    /// file.
    /// </summary>
    unsafe Waveform* waveform;
    string name;
    /// <summary>
    /// Same allocation steps as NeuronNet, with Waveform_ctor as the native constructor.
    /// </summary>
    public unsafe WaveformNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)nameAnsi;
      Waveform* memory = (Waveform*)NativeMethods.@new(24u);
      bool constructed = false;
      try
      {
        Waveform* created;
        if (memory != null)
        {
          created = NativeMethods.Waveform_ctor(memory, nameChars, timestampFrequency);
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
      ReleaseWaveform();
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
        return NativeMethods.INexFileVariable_GetTimestampFrequency((INexFileVariable*)waveform);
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
        return NativeMethods.Waveform_GetWireNumber(waveform);
      }
      set
      {
        NativeMethods.Waveform_SetWireNumber(waveform, value);
      }
    }
    public unsafe int UnitNumber
    {
      get
      {
        return NativeMethods.Waveform_GetUnitNumber(waveform);
      }
      set
      {
        NativeMethods.Waveform_SetUnitNumber(waveform, value);
      }
    }
    /// <summary>
    /// The native object stores MilliVoltOffset and ADtoMilliVolt and returns them on read. This
    /// wrapper applies neither value to the samples passed to AddWaveform.
    /// </summary>
    public unsafe double MilliVoltOffset
    {
      get
      {
        return NativeMethods.Waveform_GetMilliVoltOffset(waveform);
      }
      set
      {
        NativeMethods.Waveform_SetMilliVoltOffset(waveform, value);
      }
    }
    public unsafe double ADtoMilliVolt
    {
      get
      {
        return NativeMethods.Waveform_GetADtoMilliVolt(waveform);
      }
      set
      {
        NativeMethods.Waveform_SetADtoMilliVolt(waveform, value);
      }
    }
    public unsafe int WaveformSamplePoints
    {
      get
      {
        return NativeMethods.Waveform_GetWaveformSamplePoints(waveform);
      }
      set
      {
        NativeMethods.Waveform_SetWaveformSamplePoints(waveform, value);
      }
    }
    public unsafe double WaveformFrequency
    {
      get
      {
        return NativeMethods.Waveform_GetWaveformFrequency(waveform);
      }
      set
      {
        NativeMethods.Waveform_SetWaveformFrequency(waveform, value);
      }
    }
    /// <summary>
    /// Adds one waveform at timestamp ts; it is stored with WaveformSamplePoints values.
    /// </summary>
    public unsafe void AddWaveform(int ts, short[] values)
    {
      // values.Length is passed as the sample count, and the array is pinned only for this call.
      fixed (short* samples = values)
        NativeMethods.Waveform_AddWaveform(waveform, ts, samples, values.Length);
    }
    unsafe ~WaveformNet()
    {
      Dispose(false);
    }
  }
  public partial class ContinuousNet : INexFileVariableNet, IDisposable
  {
    /// <summary>
    /// Both branches call ReleaseContinuous.
    /// </summary>
    [HandleProcessCorruptedStateExceptions] 
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      ReleaseContinuous();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Native continuous object, allocated and released like the other variable pointers in this
    /// file.
    /// </summary>
    unsafe Continuous* continuous;
    string name;
    /// <summary>
    /// Same allocation steps as NeuronNet, with Continuous_ctor as the native constructor.
    /// </summary>
    public unsafe ContinuousNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)nameAnsi;
      Continuous* memory = (Continuous*)NativeMethods.@new(24u);
      bool constructed = false;
      try
      {
        Continuous* created;
        if (memory != null)
        {
          created = NativeMethods.Continuous_ctor(memory, nameChars, timestampFrequency);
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
      ReleaseContinuous();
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
        return NativeMethods.INexFileVariable_GetTimestampFrequency((INexFileVariable*)continuous);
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
        return NativeMethods.Continuous_GetMilliVoltOffset(continuous);
      }
      set
      {
        NativeMethods.Continuous_SetMilliVoltOffset(continuous, value);
      }
    }
    public unsafe double ADtoMilliVolt
    {
      get
      {
        return NativeMethods.Continuous_GetADtoMilliVolt(continuous);
      }
      set
      {
        NativeMethods.Continuous_SetADtoMilliVolt(continuous, value);
      }
    }
    /// <summary>
    /// Read-only. The count comes from the native object on each read, so it reflects the fragments
    /// added so far on that side.
    /// </summary>
    public unsafe int SamplePoints
    {
      get
      {
        return NativeMethods.Continuous_GetSamplePoints(continuous);
      }
    }
    public unsafe double SampleFrequency
    {
      get
      {
        return NativeMethods.Continuous_GetSampleFrequency(continuous);
      }
      set
      {
        NativeMethods.Continuous_SetSampleFrequency(continuous, value);
      }
    }
    /// <summary>
    /// Starts a new fragment at timestamp ts with these values.
    /// </summary>
    public unsafe void AddSignalFragment(int ts, short[] values)
    {
      // values.Length is the number of samples given to the new fragment. The array is pinned only
      // for the call.
      fixed (short* samples = values)
        NativeMethods.Continuous_AddSignalFragment(continuous, ts, samples, values.Length);
    }
    /// <summary>
    /// Appends the values to the last fragment.
    /// </summary>
    public unsafe void ContinueCurrentSignalFragment(short[] values)
    {
      // This wrapper keeps no fragment state. The native object decides which fragment is current.
      fixed (short* samples = values)
        NativeMethods.Continuous_ContinueCurrentSignalFragment(continuous, samples, values.Length);
    }
    unsafe ~ContinuousNet()
    {
      Dispose(false);
    }
  }
  public partial class MarkerNet : INexFileVariableNet, IDisposable
  {
    /// <summary>
    /// Both branches call ReleaseMarker.
    /// </summary>
    [HandleProcessCorruptedStateExceptions] 
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        Destroy();
        return;
      }
      ReleaseMarker();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Native marker object, allocated and released like the other variable pointers in this file.
    /// </summary>
    unsafe Marker* marker;
    string name;
    /// <summary>
    /// Same allocation steps as NeuronNet, with Marker_ctor as the native constructor.
    /// </summary>
    public unsafe MarkerNet(string name, double timestampFrequency)
      : base()
    {
      this.name = name;
      IntPtr nameAnsi = Marshal.StringToHGlobalAnsi(name);
      sbyte* nameChars = (sbyte*)nameAnsi;
      Marker* memory = (Marker*)NativeMethods.@new(24u);
      bool constructed = false;
      try
      {
        Marker* created;
        if (memory != null)
        {
          created = NativeMethods.Marker_ctor(memory, nameChars, timestampFrequency);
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
      ReleaseMarker();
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
        return NativeMethods.INexFileVariable_GetTimestampFrequency((INexFileVariable*)marker);
      }
    }
    public virtual unsafe INexFileVariablePointer GetNexVariablePointer()
    {
      return new INexFileVariablePointer((INexFileVariable*)marker);
    }
    /// <summary>
    /// Read from the native object on every access. This wrapper has no setter for it.
    /// </summary>
    public unsafe int ValuesPerMarker
    {
      get
      {
        return NativeMethods.Marker_GetValuesPerMarker(marker);
      }
    }
    unsafe ~MarkerNet()
    {
      Dispose(false);
    }
  }
  /// <summary>
  /// Owns one native file object, created and opened in the constructor and closed and freed by
  /// ReleaseNexFile.
  /// </summary>
  public class NexFileNet : IDisposable
  {
    public string FilePath
    {
      get
      {
        return filePath;
      }
    }
    /// <summary>
    /// These properties return the managed copies stored by the constructor. They show the values
    /// that were requested, not anything read back from the native file.
    /// </summary>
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
    /// <summary>
    /// Native file object. ReleaseNexFile sets it to null, so later releases skip it.
    /// </summary>
    unsafe NexFile* nexFile;
    string filePath;
    int variableNumber;
    double tsFrequency;
    int tsStart;
    int tsEnd;
    /// <summary>
    /// Stores the parameters and builds the native file in an 8-byte block. It then pushes the
    /// start, end and variable count into that object and opens it. The path goes through the same
    /// ANSI conversion as the variable names.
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
      sbyte* pathChars = (sbyte*)pathAnsi;
      NexFile* memory = (NexFile*)NativeMethods.@new(8u);
      bool constructed = false;
      try
      {
        NexFile* created;
        if (memory != null)
        {
          created = NativeMethods.NexFile_ctor(memory, pathChars, tsFrequency);
          // The flag is set as soon as NexFile_ctor returns, so the finally block frees the raw 8 bytes
          // only when NexFile_ctor itself throws. After that point the memory belongs to nexFile.
          constructed = true;
        }
        else
        {
          created = null;
          constructed = true;
        }
        // nexFile is assigned before the setters and Open run, so when Open fails the field
        // already holds the constructed object.
        nexFile = created;
        // tsStart, tsEnd and variableNumber go to the native object before NexFile_Open runs. Only its
        // result is checked.
        NativeMethods.NexFile_SetTimestampStart(nexFile, tsStart);
        NativeMethods.NexFile_SetTimestampEnd(nexFile, tsEnd);
        NativeMethods.NexFile_SetVariableNumber(nexFile, variableNumber);
        int result = NativeMethods.NexFile_Open(nexFile);
        // Worked cases: result 0 returns normally, 1 throws UnauthorizedAccessException, and 2
        // throws IOException. Any other value, such as 3, reaches the Debug.Assert below, and the
        // constructor then returns normally.
        if (result != 0)
        {
          if (result == 1)
            throw new UnauthorizedAccessException("Could not open nex file");

          // Because DEBUG is defined in this file, this assert is compiled in and fails for every
          // code other than 0, 1 or 2. No exception is thrown for those codes.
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
        // When NexFile_ctor succeeded but Open reported an error, constructed is true, so the
        // native object is not deleted here. It stays in nexFile, where ReleaseNexFile can reach
        // it from the finalizer.
        if (!constructed)
          NativeMethods.delete(memory, 8u);
      }
    }
    /// <summary>
    /// NexFile_Close runs before NexFile_dtor and delete, and both calls use the same pointer.
    /// </summary>
    unsafe void ReleaseNexFile()
    {
      // Copying the field to a local first means Close receives the pointer exactly as it was on
      // entry.
      NexFile* current = nexFile;
      if (current != null)
      {
        NativeMethods.NexFile_Close(current);
        NexFile* file = nexFile;
        if (file != null)
        {
          NativeMethods.NexFile_dtor(file);
          NativeMethods.delete(file, 8u);
        }
        // Clearing the field makes a repeated call, such as a second Dispose, skip all three
        // native calls.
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
      // A null variable throws NullReferenceException before any native call. The variable must
      // still hold its native object when this runs, because only its address is passed.
      NativeMethods.NexFile_SaveFileVariable(nexFile, variable.GetNexVariablePointer().variable);
    }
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
    /// <summary>
    /// Runs only when Dispose was not called. Dispose(false) goes straight to ReleaseNexFile, so
    /// the file is still closed before its native object is destroyed.
    /// </summary>
    unsafe ~NexFileNet()
    {
      Dispose(false);
    }
  }
}
