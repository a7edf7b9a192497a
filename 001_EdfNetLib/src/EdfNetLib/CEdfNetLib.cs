/*
 * Forwards each call from managed code to a native function declared in NativeMethods and hands
 * back its int result. Arguments are handled in three ways: strings are copied into unmanaged ANSI
 * memory that is freed once the call returns, sample arrays are pinned with fixed for the length
 * of the call, and numbers pass straight through. EdfOpen_File_WriteOnly returns the int that the
 * other methods receive as handle. The class keeps no state besides two public int fields meant
 * for the filetype argument.
 */
using System;
using System.Runtime.InteropServices;

namespace EdfNetLib
{
    /// <summary>
    /// A thin wrapper over NativeMethods. Every method returns the native status or handle as is, so
    /// errors surface only as return values and never as exceptions.
    /// </summary>
    public class CEdfNetLib
    {
        public unsafe int EdfOpen_File_WriteOnly(string path, int filetype, int number_of_signals)
        {
            // path is copied into a null-terminated ANSI buffer on the unmanaged heap because the
            // native function takes sbyte*. FreeHGlobal runs right after the call, so the pointer
            // is valid only while edfopen_file_writeonly runs.
            IntPtr pathptr = Marshal.StringToHGlobalAnsi(path);
            int result = NativeMethods.edfopen_file_writeonly((sbyte*)pathptr.ToPointer(), filetype, number_of_signals);
            // The result is captured first so the buffer can be released before returning it.
            Marshal.FreeHGlobal(pathptr);
            return result;
        }

        public int EdfClose_File(int handle)
        {
            return NativeMethods.edfclose_file(handle);
        }

        public int Edf_Set_StartDateTime(int handle, int startdate_year, int startdate_month, int startdate_day, int starttime_hour, int starttime_minute, int starttime_second)
        {
            return NativeMethods.edf_set_startdatetime(handle, startdate_year, startdate_month, startdate_day, starttime_hour, starttime_minute, starttime_second);
        }

        public int Edf_Set_SampleFrequency(int handle, int edfsignal, int samplefrequency)
        {
            return NativeMethods.edf_set_samplefrequency(handle, edfsignal, samplefrequency);
        }
        public int Edf_Set_Physical_Maximum(int handle, int edfsignal, double phys_max)
        {
            return NativeMethods.edf_set_physical_maximum(handle, edfsignal, phys_max);
        }
        public int Edf_Set_Physical_Minimum(int handle, int edfsignal, double phys_min)
        {
            return NativeMethods.edf_set_physical_minimum(handle, edfsignal, phys_min);
        }

        public unsafe int Edf_Set_Physical_Dimension(int handle, int edfsignal, string phys_dim)
        {
            // Same copy, call and free sequence as EdfOpen_File_WriteOnly, so phys_dim reaches
            // native code as an ANSI string valid only during the call.
            IntPtr dimptr = Marshal.StringToHGlobalAnsi(phys_dim);
            int result = NativeMethods.edf_set_physical_dimension(handle, edfsignal, (sbyte*)dimptr.ToPointer());
            Marshal.FreeHGlobal(dimptr);
            return result;
        }

        public int Edf_Set_Digital_Maximum(int handle, int edfsignal, int dig_max)
        {
            return NativeMethods.edf_set_digital_maximum(handle, edfsignal, dig_max);
        }
        public int Edf_Set_Digital_Minimum(int handle, int edfsignal, int dig_min)
        {
            return NativeMethods.edf_set_digital_minimum(handle, edfsignal, dig_min);
        }
        public unsafe int Edf_Set_Label(int handle, int edfsignal, string label)
        {
            // label follows the same copy, call and free sequence.
            IntPtr labelptr = Marshal.StringToHGlobalAnsi(label);
            int result = NativeMethods.edf_set_label(handle, edfsignal, (sbyte*)labelptr.ToPointer());
            Marshal.FreeHGlobal(labelptr);
            return result;
        }

        public int Edf_Set_Samples_Per_Record(int handle, int edfsignal, int samples_per_record)
        {
            return NativeMethods.edf_set_samples_per_record(handle, edfsignal, samples_per_record);
        }

        public int Edf_Set_Datarecord_Duration(int handle, int duration)
        {
            return NativeMethods.edf_set_datarecord_duration(handle, duration);
        }

        /// <summary>
        /// Writes one data record's samples of the next signal (EDF, 16 bit).
        /// </summary>
        public unsafe int EdfWrite_Digital_Short_Samples(int handle, short[] buf)
        {
            // fixed pins buf so the garbage collector cannot move it while native code reads
            // through p. For a null or empty array p is a null pointer. The length of buf is not
            // passed, so the native side gets only the start address.
            fixed (short* p = buf)
            {
                return NativeMethods.edfwrite_digital_short_samples(handle, p);
            }
        }

        /// <summary>
        /// Writes one data record's samples of the next signal (BDF, 24 bit in an int each).
        /// </summary>
        public unsafe int EdfWrite_Digital_Samples(int handle, int[] buf)
        {
            // The pin lasts only until the fixed block ends, and the native result is returned
            // from inside it.
            fixed (int* p = buf)
            {
                return NativeMethods.edfwrite_digital_samples(handle, p);
            }
        }
        /// <summary>
        /// These are instance fields, not constants. Each holds a value to pass as filetype to
        /// EdfOpen_File_WriteOnly, and any caller can overwrite it because it is public and
        /// writable.
        /// </summary>
        public int EdfLibFileTypeEdfPlus = 1;
        public int EdfLibFileTypeBdfPlus = 3;
    }
}
