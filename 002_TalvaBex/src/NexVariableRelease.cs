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
      if (neuron != null)
      {
        NativeMethods.Neuron_dtor(neuron);
        NativeMethods.delete(neuron, 24u);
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
      if (@event != null)
      {
        NativeMethods.Event_dtor(@event);
        NativeMethods.delete(@event, 24u);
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
      if (interval != null)
      {
        NativeMethods.Interval_dtor(interval);
        NativeMethods.delete(interval, 24u);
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
      if (waveform != null)
      {
        NativeMethods.Waveform_dtor(waveform);
        NativeMethods.delete(waveform, 24u);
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
      if (continuous != null)
      {
        NativeMethods.Continuous_dtor(continuous);
        NativeMethods.delete(continuous, 24u);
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
      if (marker != null)
      {
        NativeMethods.Marker_dtor(marker);
        NativeMethods.delete(marker, 24u);
        marker = null;
      }
    }
  }
}
