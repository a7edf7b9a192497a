using BranelorNexLib;

namespace TalvaBex
{
  public partial class NeuronNet
  {
    /// <summary>
    /// Destroys the native Neuron and frees its 24 bytes; clearing the field makes a second call do nothing.
    /// </summary>
    unsafe void ReleaseNeuron()
    {
      Neuron* current = neuron;
      if (current != null)
      {
        NativeMethods.Neuron_dtor(current);
        NativeMethods.delete(current, 24u);
        neuron = null;
      }
    }
  }
  public partial class EventNet
  {
    /// <summary>
    /// Destroys the native Event and frees its 24 bytes; clearing the field makes a second call do nothing.
    /// </summary>
    unsafe void ReleaseEvent()
    {
      Event* current = @event;
      if (current != null)
      {
        NativeMethods.Event_dtor(current);
        NativeMethods.delete(current, 24u);
        @event = null;
      }
    }
  }
  public partial class IntervalNet
  {
    /// <summary>
    /// Destroys the native Interval and frees its 24 bytes; clearing the field makes a second call do nothing.
    /// </summary>
    unsafe void ReleaseInterval()
    {
      Interval* current = interval;
      if (current != null)
      {
        NativeMethods.Interval_dtor(current);
        NativeMethods.delete(current, 24u);
        interval = null;
      }
    }
  }
  public partial class WaveformNet
  {
    /// <summary>
    /// Destroys the native Waveform and frees its 24 bytes; clearing the field makes a second call do nothing.
    /// </summary>
    unsafe void ReleaseWaveform()
    {
      Waveform* current = waveform;
      if (current != null)
      {
        NativeMethods.Waveform_dtor(current);
        NativeMethods.delete(current, 24u);
        waveform = null;
      }
    }
  }
  public partial class ContinuousNet
  {
    /// <summary>
    /// Destroys the native Continuous and frees its 24 bytes; clearing the field makes a second call do nothing.
    /// </summary>
    unsafe void ReleaseContinuous()
    {
      Continuous* current = continuous;
      if (current != null)
      {
        NativeMethods.Continuous_dtor(current);
        NativeMethods.delete(current, 24u);
        continuous = null;
      }
    }
  }
  public partial class MarkerNet
  {
    /// <summary>
    /// Destroys the native Marker and frees its 24 bytes; clearing the field makes a second call do nothing.
    /// </summary>
    unsafe void ReleaseMarker()
    {
      Marker* current = marker;
      if (current != null)
      {
        NativeMethods.Marker_dtor(current);
        NativeMethods.delete(current, 24u);
        marker = null;
      }
    }
  }
}
