/*
 * Defines HDF5 compound memory types for channel, frame, event, segment and time-stamp metadata
 * records, and writes one record of each kind into a BinaryWriter in the matching byte layout.
 * Each nested class pairs an ordered member list with GetMemoryType, which passes that list to
 * CompoundDataType.CreateMemoryType to pack the members back to back. It also has
 * WriteToMemoryStream, which must emit the same fields in the same order and widths, so that
 * consecutive records in the stream line up with the compound type. String members are
 * variable-length HDF5 strings, so the writers store pointer-width addresses of unmanaged ANSI
 * copies of the text rather than the characters. The static DefaultAdcBits fields are shared state
 * that a caller sets before writing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using HDF5DotNet;

namespace TorvaDex.HDF5
{
    /// <summary>
    /// Holds one nested static class per record kind, plus the GetLabelWithSerial helper used by
    /// each writer that takes a serial.
    /// </summary>
    public static class H5RawDataTypes
    {
        /// <summary>
        /// Prefixes the label with the serial and a space unless the serial is empty: serial "S1"
        /// and label "Ch 3" give "S1 Ch 3". A null serial is not equal to string.Empty, so it takes
        /// the first branch and yields " Ch 3", which the callers' Trim reduces to "Ch 3".
        /// </summary>
        private static string GetLabelWithSerial(string serial, string label)
        {
            return serial != string.Empty ? serial + " " + label : label;
        }

        /// <summary>
        /// Shared builder that turns an ordered name/type list into a packed compound type; every
        /// GetMemoryType in this file goes through it.
        /// </summary>
        private static class CompoundDataType
        {
            /// <summary>
            /// Build a H51DataType using a list with MemberName/H5Type.This function is used by others function to create
            /// the different H5DataTypeId.
            /// </summary>
            /// <param name="h5Type">List with MemberName(Label)/H5Type(DataType used by Member)</param>
            public static H5DataTypeId CreateMemoryType(List<Tuple<string, H5T.H5Type>> h5Type)
            {
                // Maps each member name to its offset, byte size and type. Because the map is
                // keyed by name, member names must be distinct, or a later entry replaces the
                // earlier offset.
                var dataName = new Dictionary<string, Tuple<int, int, H5T.H5Type>>();
                // Size -1 makes a variable-length string type, whose in-memory element is a
                // pointer. stringSize is therefore the pointer width, which is why the writers
                // emit a 4- or 8-byte value for every C_S1 member.
                var typeStr = H5T.create(H5T.CreateClass.STRING, -1);
                var stringSize = H5T.getSize(typeStr);
                var totalsize = 0;
                // First pass: offsets are assigned in list order with no alignment padding, each
                // member starting where the previous one ended. With 4-byte ints and 8-byte
                // pointers, InfoEventType gives EventID 0, GroupID 4, Label 8, RawDataType 16,
                // RawDataBytes 24, SourceChannelIDs 28 and SourceChannelLabels 36, for a total of
                // 44 bytes.
                foreach (var item in h5Type)
                {
                    // C_S1 members are laid out as the variable-length string type, so their size
                    // comes from that type and not from the one-byte C_S1 type.
                    if (item.Item2 == H5T.H5Type.C_S1)
                    {
                        dataName[item.Item1] = new Tuple<int, int, H5T.H5Type>(totalsize, stringSize, item.Item2);
                        totalsize += stringSize;
                    }
                    else
                    {
                        var size = H5T.getSize(item.Item2);
                        dataName[item.Item1] = new Tuple<int, int, H5T.H5Type>(totalsize, size, item.Item2);
                        totalsize += size;
                    }
                }

                // The compound is created with its full size before any member is inserted, which
                // is why the offsets are computed in a separate pass first.
                var type = H5T.create(H5T.CreateClass.COMPOUND, totalsize);

                // Second pass: each member goes in at its recorded offset, with the shared string
                // type for text members and the listed type for the rest.
                foreach (var item in h5Type)
                {
                    if (item.Item2 == H5T.H5Type.C_S1)
                    {
                        H5T.insert(type, item.Item1, dataName[item.Item1].Item1, typeStr);
                    }
                    else
                    {
                        H5T.insert(type, item.Item1, dataName[item.Item1].Item1, item.Item2);
                    }
                }

                // Only the temporary string type is closed here; the compound id returned below
                // stays open for the caller to use and close.
                H5T.close(typeStr);

                return type;
            }
        }

        /// <summary>
        /// Describes per-channel analog metadata records that also carry the channel's row index in
        /// the data matrix.
        /// </summary>
        public static class AnalogInfoChannel
        {
            /// <summary>
            /// Sometime ADBits is -1(EventFile) and need to be set to the same value that DefaultAdcBits (From H5RawDataFile)
            /// </summary>
            public static int DefaultAdcBits;

            /// <summary>
            /// MemberName(Label)/MemeberType
            /// </summary>
            public static readonly List<Tuple<string, H5T.H5Type>> InfoChannelType = new List<Tuple<string, H5T.H5Type>>
            {
                new Tuple<string, H5T.H5Type>("ChannelID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("RowIndex", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("GroupID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("ElectrodeGroup", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("Label", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("RawDataType", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("Unit", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("Exponent", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("ADZero", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("Tick", H5T.H5Type.NATIVE_LONG),
                new Tuple<string, H5T.H5Type>("ConversionFactor", H5T.H5Type.NATIVE_LONG),
                new Tuple<string, H5T.H5Type>("ADCBits", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("HighPassFilterType", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("HighPassFilterCutOffFrequency", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("HighPassFilterOrder", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("LowPassFilterType", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("LowPassFilterCutOffFrequency", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("LowPassFilterOrder", H5T.H5Type.NATIVE_INT)
            };

            /// <summary>
            /// Builds a new compound id from InfoChannelType on each call, so each call yields a
            /// separate id to close.
            /// </summary>
            public static H5DataTypeId GetMemoryType()
            {
                return CompoundDataType.CreateMemoryType(InfoChannelType);
            }

            /// <summary>
            /// Writes one record in InfoChannelType order. rowIndexDataMatrix fills the RowIndex
            /// member, and a non-empty serial is prefixed to the label.
            /// </summary>
            public static void WriteToMemoryStream(BinaryWriter writer, Branelor.DataStream.InfoChannel infoChannel,
                int rowIndexDataMatrix, string serial)
            {
                // Fields are written in exactly the InfoChannelType order with no padding. Adding,
                // removing or reordering a write without the same change to the list shifts the
                // offset of every later member.
                writer.Write(infoChannel.ID);
                writer.Write(rowIndexDataMatrix);
                writer.Write(infoChannel.GroupID);
                writer.Write(infoChannel.ElectrodeGroup);

                // The pointer width selects 8- or 4-byte writes so that string members fill the
                // pointer-sized slots of the memory type. Each StringToHGlobalAnsi call copies the
                // text into unmanaged memory, and only its address goes into the stream.
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(GetLabelWithSerial(serial, infoChannel.Label).Trim())
                        .ToInt64());
                    // RawDataType and Unit.Type are stored as the text their ToString calls
                    // produce.
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoChannel.RawDataType.ToString()).ToInt64());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoChannel.Unit.Type.ToString()).ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(GetLabelWithSerial(serial, infoChannel.Label).Trim())
                        .ToInt32());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.RawDataType.ToString()).ToInt32());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.Unit.Type.ToString()).ToInt32());
                }

                // BinaryWriter writes numbers little-endian, so these values line up with the
                // NATIVE members on a little-endian host.
                writer.Write(infoChannel.Unit.Exponent);
                writer.Write(infoChannel.ADZero);
                writer.Write(infoChannel.Tick);
                // A zero conversion factor is written as 1. The assignment changes the passed
                // InfoChannel itself, so the caller's object holds 1 afterwards.
                if (infoChannel.ConversionFactor == 0)
                {
                    infoChannel.ConversionFactor = 1;
                }

                writer.Write(infoChannel.ConversionFactor);
                // An ADCBits of -1 is replaced, in the written value only, by this class's
                // DefaultAdcBits, which stays 0 unless a caller sets it. The channel object keeps
                // -1.
                var adcBits = infoChannel.ADCBits;
                if (infoChannel.ADCBits == -1)
                {
                    adcBits = DefaultAdcBits;
                }

                writer.Write(adcBits);
                // Filter type names are trimmed. The cutoff frequency is formatted with the
                // invariant culture, so its text uses a period as the decimal separator, for
                // example "0.5" rather than "0,5", whatever the machine's locale.
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.HighPassFilterType.Trim()).ToInt64());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoChannel.HighPassFilterCutOffFrequency.ToString(CultureInfo
                            .InvariantCulture)).ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.HighPassFilterType.Trim()).ToInt32());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoChannel.HighPassFilterCutOffFrequency.ToString(CultureInfo
                            .InvariantCulture)).ToInt32());
                }

                // The high-pass order sits between the high-pass strings and the low-pass strings,
                // as in the member list.
                writer.Write(infoChannel.HighPassFilterOrder);
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.LowPassFilterType.Trim()).ToInt64());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(
                            infoChannel.LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture))
                            .ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.LowPassFilterType.Trim()).ToInt32());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(
                            infoChannel.LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture))
                            .ToInt32());
                }

                writer.Write(infoChannel.LowPassFilterOrder);
            }
        }

        /// <summary>
        /// Describes channel records in the AnalogInfoChannel layout without the RowIndex member.
        /// </summary>
        public static class SourceInfoChannel
        {
            /// <summary>
            /// Sometime ADBits is -1(EventFile) and need to be set to the same value that DefaultAdcBits (From H5RawDataFile)
            /// </summary>
            public static int DefaultAdcBits;

            /// <summary>
            /// MemberName(Label)/MemeberType
            /// </summary>
            public static readonly List<Tuple<string, H5T.H5Type>> SourceInfoChannelType =
                new List<Tuple<string, H5T.H5Type>>
                {
                    new Tuple<string, H5T.H5Type>("ChannelID", H5T.H5Type.NATIVE_INT),
                    new Tuple<string, H5T.H5Type>("GroupID", H5T.H5Type.NATIVE_INT),
                    new Tuple<string, H5T.H5Type>("ElectrodeGroup", H5T.H5Type.NATIVE_INT),
                    new Tuple<string, H5T.H5Type>("Label", H5T.H5Type.C_S1),
                    new Tuple<string, H5T.H5Type>("RawDataType", H5T.H5Type.C_S1),
                    new Tuple<string, H5T.H5Type>("Unit", H5T.H5Type.C_S1),
                    new Tuple<string, H5T.H5Type>("Exponent", H5T.H5Type.NATIVE_INT),
                    new Tuple<string, H5T.H5Type>("ADZero", H5T.H5Type.NATIVE_INT),
                    new Tuple<string, H5T.H5Type>("Tick", H5T.H5Type.NATIVE_LONG),
                    new Tuple<string, H5T.H5Type>("ConversionFactor", H5T.H5Type.NATIVE_LONG),
                    new Tuple<string, H5T.H5Type>("ADCBits", H5T.H5Type.NATIVE_INT),
                    new Tuple<string, H5T.H5Type>("HighPassFilterType", H5T.H5Type.C_S1),
                    new Tuple<string, H5T.H5Type>("HighPassFilterCutOffFrequency", H5T.H5Type.C_S1),
                    new Tuple<string, H5T.H5Type>("HighPassFilterOrder", H5T.H5Type.NATIVE_INT),
                    new Tuple<string, H5T.H5Type>("LowPassFilterType", H5T.H5Type.C_S1),
                    new Tuple<string, H5T.H5Type>("LowPassFilterCutOffFrequency", H5T.H5Type.C_S1),
                    new Tuple<string, H5T.H5Type>("LowPassFilterOrder", H5T.H5Type.NATIVE_INT)
                };

            /// <summary>
            /// Builds a new compound id from SourceInfoChannelType on each call.
            /// </summary>
            public static H5DataTypeId GetMemoryType()
            {
                return CompoundDataType.CreateMemoryType(SourceInfoChannelType);
            }

            /// <summary>
            /// Writes one record in SourceInfoChannelType order. Unlike the analog writer, it has
            /// no row index and writes ConversionFactor as stored, zero included.
            /// </summary>
            public static void WriteToMemoryStream(BinaryWriter writer, Branelor.DataStream.InfoChannel infoChannel,
                string serial)
            {
                writer.Write(infoChannel.ID);
                writer.Write(infoChannel.GroupID);
                writer.Write(infoChannel.ElectrodeGroup);

                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(GetLabelWithSerial(serial, infoChannel.Label).Trim())
                        .ToInt64());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoChannel.RawDataType.ToString()).ToInt64());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoChannel.Unit.Type.ToString()).ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(GetLabelWithSerial(serial, infoChannel.Label).Trim())
                        .ToInt32());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.RawDataType.ToString()).ToInt32());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.Unit.Type.ToString()).ToInt32());
                }

                writer.Write(infoChannel.Unit.Exponent);
                writer.Write(infoChannel.ADZero);
                writer.Write(infoChannel.Tick);
                writer.Write(infoChannel.ConversionFactor);
                // A -1 here is replaced by SourceInfoChannel.DefaultAdcBits, a field separate from
                // the same-named fields of the other classes.
                var adcBits = infoChannel.ADCBits;
                if (infoChannel.ADCBits == -1)
                {
                    adcBits = DefaultAdcBits;
                }

                writer.Write(adcBits);
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.HighPassFilterType.Trim()).ToInt64());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoChannel.HighPassFilterCutOffFrequency.ToString(CultureInfo
                            .InvariantCulture)).ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.HighPassFilterType.Trim()).ToInt32());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoChannel.HighPassFilterCutOffFrequency.ToString(CultureInfo
                            .InvariantCulture)).ToInt32());
                }

                writer.Write(infoChannel.HighPassFilterOrder);
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.LowPassFilterType.Trim()).ToInt64());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(
                            infoChannel.LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture))
                            .ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoChannel.LowPassFilterType.Trim()).ToInt32());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(
                            infoChannel.LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture))
                            .ToInt32());
                }

                writer.Write(infoChannel.LowPassFilterOrder);
            }
        }

        /// <summary>
        /// Describes frame records: channel-like metadata plus sensor spacing and two rectangles,
        /// the frame and the reference frame.
        /// </summary>
        public static class InfoFrame
        {
            /// <summary>
            /// Sometime ADBits is -1(EventFile) and need to be set to the same value that DefaultAdcBits (From H5RawDataFile)
            /// </summary>
            public static int DefaultAdcBits;

            /// <summary>
            /// MemberName(Label)/MemeberType
            /// </summary>
            public static readonly List<Tuple<string, H5T.H5Type>> InfoFrameType = new List<Tuple<string, H5T.H5Type>>
            {
                new Tuple<string, H5T.H5Type>("FrameID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("FrameDataID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("GroupID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("Label", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("RawDataType", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("Unit", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("Exponent", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("ADZero", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("ADCBits", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("Tick", H5T.H5Type.NATIVE_LONG),
                new Tuple<string, H5T.H5Type>("HighPassFilterType", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("HighPassFilterCutOffFrequency", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("HighPassFilterOrder", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("LowPassFilterType", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("LowPassFilterCutOffFrequency", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("LowPassFilterOrder", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("SensorSpacing", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("FrameLeft", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("FrameTop", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("FrameRight", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("FrameBottom", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("ReferenceFrameLeft", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("ReferenceFrameTop", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("ReferenceFrameRight", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("ReferenceFrameBottom", H5T.H5Type.NATIVE_INT)
            };

            public static H5DataTypeId GetMemoryType()
            {
                return CompoundDataType.CreateMemoryType(InfoFrameType);
            }

            /// <summary>
            /// Writes one record in InfoFrameType order. idFrameData fills FrameDataID, and the
            /// label gets no serial prefix.
            /// </summary>
            public static void WriteToMemoryStream(BinaryWriter writer, Branelor.DataStream.InfoFrame infoFrame,
                int idFrameData)
            {
                writer.Write(infoFrame.ID);
                writer.Write(idFrameData);
                writer.Write(infoFrame.GroupID);
                // The label is trimmed only. RawDataType and Unit.Type are stored as their
                // ToString text, through pointer-width writes.
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoFrame.Label.Trim()).ToInt64());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoFrame.RawDataType.ToString()).ToInt64());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoFrame.Unit.Type.ToString()).ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoFrame.Label.Trim()).ToInt32());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoFrame.RawDataType.ToString()).ToInt32());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoFrame.Unit.Type.ToString()).ToInt32());
                }

                writer.Write(infoFrame.Unit.Exponent);
                writer.Write(infoFrame.ADZero);
                // In this layout ADCBits comes before Tick, the reverse of the channel layouts,
                // and the writes follow that order. A -1 is replaced by InfoFrame.DefaultAdcBits.
                var adcBits = infoFrame.ADCBits;
                if (infoFrame.ADCBits == -1)
                {
                    adcBits = DefaultAdcBits;
                }

                writer.Write(adcBits);
                writer.Write(infoFrame.Tick);
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoFrame.HighPassFilterType.Trim()).ToInt64());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoFrame.HighPassFilterCutOffFrequency.ToString(CultureInfo
                            .InvariantCulture)).ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoFrame.HighPassFilterType.Trim()).ToInt32());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoFrame.HighPassFilterCutOffFrequency.ToString(CultureInfo
                            .InvariantCulture)).ToInt32());
                }

                writer.Write(infoFrame.HighPassFilterOrder);
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoFrame.LowPassFilterType.Trim()).ToInt64());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(
                            infoFrame.LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture))
                            .ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(infoFrame.LowPassFilterType.Trim()).ToInt32());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(
                            infoFrame.LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture))
                            .ToInt32());
                }

                writer.Write(infoFrame.LowPassFilterOrder);
                // The rectangles are written as Left, Top, Right, Bottom, first for Frame and then
                // for ReferenceFrame, filling the last eight int members.
                writer.Write(infoFrame.SensorSpacing);
                writer.Write(infoFrame.Frame.Left);
                writer.Write(infoFrame.Frame.Top);
                writer.Write(infoFrame.Frame.Right);
                writer.Write(infoFrame.Frame.Bottom);
                writer.Write(infoFrame.ReferenceFrame.Left);
                writer.Write(infoFrame.ReferenceFrame.Top);
                writer.Write(infoFrame.ReferenceFrame.Right);
                writer.Write(infoFrame.ReferenceFrame.Bottom);
            }
        }

        /// <summary>
        /// Describes event records whose source channels are stored as comma-separated text.
        /// </summary>
        public static class InfoEvent
        {
            /// <summary>
            /// MemberName(Label)/MemeberType
            /// </summary>
            public static readonly List<Tuple<string, H5T.H5Type>> InfoEventType = new List<Tuple<string, H5T.H5Type>>
            {
                new Tuple<string, H5T.H5Type>("EventID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("GroupID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("Label", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("RawDataType", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("RawDataBytes", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("SourceChannelIDs", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("SourceChannelLabels", H5T.H5Type.C_S1)
            };

            public static H5DataTypeId GetMemoryType()
            {
                return CompoundDataType.CreateMemoryType(InfoEventType);
            }

            /// <summary>
            /// Joins the items' ToString forms and puts the separator only between items: [4, 9,
            /// 12] gives "4,9,12", a single item gives no separator, and an empty list gives "".
            /// The first flag, not the builder length, decides, so an item that prints as empty
            /// still gets its separator.
            /// </summary>
            private static string ConvertListToCSVString<T>(List<T> list, char separator = ',')
            {
                if (list.Count == 0)
                {
                    return "";
                }

                var stringBuilder = new StringBuilder();
                var first = true;
                foreach (var t in list)
                {
                    if (!first)
                    {
                        stringBuilder.Append(separator);
                    }

                    first = false;
                    stringBuilder.Append(t);
                }

                return stringBuilder.ToString();
            }

            /// <summary>
            /// Writes one record in InfoEventType order. The serial prefixes the event label but
            /// not the source channel labels.
            /// </summary>
            public static void WriteToMemoryStream(BinaryWriter writer, Branelor.DataStream.InfoEvent infoEvent,
                string serial)
            {
                writer.Write(infoEvent.ID);
                writer.Write(infoEvent.GroupID);
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(GetLabelWithSerial(serial, infoEvent.Label).Trim()).ToInt64());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoEvent.RawDataType.ToString()).ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(GetLabelWithSerial(serial, infoEvent.Label).Trim()).ToInt32());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoEvent.RawDataType.ToString()).ToInt32());
                }

                writer.Write(infoEvent.RawDataBytes);
                // IDs and labels come from two passes over the same SourceChannels.Values, so
                // entry n of one list matches entry n of the other as long as the collection is
                // not changed in between.
                var sourceChannelIDs = infoEvent.SourceChannels.Values.AsEnumerable().Select(t => t.ID).ToList();
                var sourceChannelLabel = infoEvent.SourceChannels.Values.AsEnumerable().Select(t => t.Label).ToList();
                // Both lists are joined with commas and stored as pointers to unmanaged text, like
                // the other string members.
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(ConvertListToCSVString(sourceChannelIDs)).ToInt64());
                    writer.Write(Marshal.StringToHGlobalAnsi(ConvertListToCSVString(sourceChannelLabel)).ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(ConvertListToCSVString(sourceChannelIDs)).ToInt32());
                    writer.Write(Marshal.StringToHGlobalAnsi(ConvertListToCSVString(sourceChannelLabel)).ToInt32());
                }
            }
        }

        /// <summary>
        /// Describes segment records in two layouts, with or without a "Sorter Unit" int right
        /// after SegmentID.
        /// </summary>
        public static class InfoSegment
        {
            /// <summary>
            /// MemberName(Label)/MemeberType
            /// </summary>
            public static readonly List<Tuple<string, H5T.H5Type>> InfoSegmentType = new List<Tuple<string, H5T.H5Type>>
            {
                new Tuple<string, H5T.H5Type>("SegmentID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("GroupID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("Label", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("PreInterval", H5T.H5Type.NATIVE_LONG),
                new Tuple<string, H5T.H5Type>("PostInterval", H5T.H5Type.NATIVE_LONG),
                new Tuple<string, H5T.H5Type>("SegmentType", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("SourceChannelIDs", H5T.H5Type.C_S1)
            };

            /// <summary>
            /// MemberName(Label)/MemeberType
            /// </summary>
            public static readonly List<Tuple<string, H5T.H5Type>> InfoSegmentTypeWithUnit = new List<Tuple<string, H5T.H5Type>>
            {
                new Tuple<string, H5T.H5Type>("SegmentID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("Sorter Unit", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("GroupID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("Label", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("PreInterval", H5T.H5Type.NATIVE_LONG),
                new Tuple<string, H5T.H5Type>("PostInterval", H5T.H5Type.NATIVE_LONG),
                new Tuple<string, H5T.H5Type>("SegmentType", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("SourceChannelIDs", H5T.H5Type.C_S1)
            };

            /// <summary>
            /// Layout for records written without a unit value.
            /// </summary>
            public static H5DataTypeId GetMemoryType()
            {
                return CompoundDataType.CreateMemoryType(InfoSegmentType);
            }

            /// <summary>
            /// Layout for records written with both newSegmentId and unit; the extra int moves
            /// every later member back by its size.
            /// </summary>
            public static H5DataTypeId GetMemoryTypeWithUnit()
            {
                return CompoundDataType.CreateMemoryType(InfoSegmentTypeWithUnit);
            }

            /// <summary>
            /// Joins items with the separator, which is added only once the builder already holds
            /// text: [2, 5] gives "2,5", but ["", "a"] gives "a", because an empty leading item
            /// leaves the builder empty.
            /// </summary>
            private static string ConvertListToCSVString<T>(List<T> list, char separator = ',')
            {
                if (list.Count == 0)
                {
                    return "";
                }

                var stringBuilder = new StringBuilder();
                foreach (var t in list)
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(separator);
                    }

                    stringBuilder.Append(t);
                }

                return stringBuilder.ToString();
            }

            /// <summary>
            /// The caller must pair each record with the matching type. Records with both
            /// newSegmentId and unit match InfoSegmentTypeWithUnit; all others match
            /// InfoSegmentType.
            /// </summary>
            public static void WriteToMemoryStream(BinaryWriter writer, Branelor.DataStream.InfoSegment infoSegment,
                int? newSegmentId, int? unit, string serial)
            {
                // A unit is written only together with newSegmentId. When newSegmentId is null,
                // the stored ID is written and any unit is dropped.
                if (newSegmentId.HasValue)
                {
                    writer.Write(newSegmentId.Value);
                    if (unit.HasValue)
                    {
                        writer.Write(unit.Value);
                    }
                }
                else
                {
                    writer.Write(infoSegment.ID);
                }

                writer.Write(infoSegment.GroupID);
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(GetLabelWithSerial(serial, infoSegment.Label).Trim()).ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(GetLabelWithSerial(serial, infoSegment.Label).Trim()).ToInt32());
                }

                writer.Write(infoSegment.PreInterval);
                writer.Write(infoSegment.PostInterval);
                // Segments store only source channel IDs, without labels.
                var sourceChannelIDs = infoSegment.SourceChannels.Values.AsEnumerable().Select(t => t.ID).ToList();
                if (IntPtr.Size == 8)
                {
                    // SegmentType comes before SourceChannelIDs, matching the last two members of
                    // both segment layouts.
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoSegment.SegmentType.ToString()).ToInt64());
                    writer.Write(Marshal.StringToHGlobalAnsi(ConvertListToCSVString(sourceChannelIDs)).ToInt64());
                }
                else
                {
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(infoSegment.SegmentType.ToString()).ToInt32());
                    writer.Write(Marshal.StringToHGlobalAnsi(ConvertListToCSVString(sourceChannelIDs)).ToInt32());
                }
            }
        }

        /// <summary>
        /// Describes time-stamp entity records with a unit, an exponent and joined source channel
        /// lists.
        /// </summary>
        public static class InfoTimeStamp
        {
            /// <summary>
            /// MemberName(Label)/MemeberType
            /// </summary>
            public static readonly List<Tuple<string, H5T.H5Type>> InfoTimeStampType = new List<Tuple<string, H5T.H5Type>>
            {
                new Tuple<string, H5T.H5Type>("TimeStampEntityID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("GroupID", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("Label", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("Unit", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("Exponent", H5T.H5Type.NATIVE_INT),
                new Tuple<string, H5T.H5Type>("SourceChannelIDs", H5T.H5Type.C_S1),
                new Tuple<string, H5T.H5Type>("SourceChannelLabels", H5T.H5Type.C_S1)
            };

            public static H5DataTypeId GetMemoryType()
            {
                return CompoundDataType.CreateMemoryType(InfoTimeStampType);
            }

            /// <summary>
            /// Joins items as in InfoEvent: separators go only between items, and an empty list
            /// gives "".
            /// </summary>
            private static string ConvertListToCSVString<T>(List<T> list, char separator = ',')
            {
                if (list.Count == 0)
                {
                    return "";
                }

                var stringBuilder = new StringBuilder();
                var first = true;
                foreach (var t in list)
                {
                    if (!first)
                    {
                        stringBuilder.Append(separator);
                    }

                    first = false;
                    stringBuilder.Append(t);
                }

                return stringBuilder.ToString();
            }

            /// <summary>
            /// Writes one record in InfoTimeStampType order for time stamps. Both the entity label and
            /// each source label are prefixed with the serial.
            /// </summary>
            public static void WriteToMemoryStream(BinaryWriter writer, Branelor.DataStream.InfoTimeStamp infoTimeStamp,
                string serial)
            {
                // Writes two ints, then the label and unit pointers, the exponent and the two
                // joined lists, following InfoTimeStampType.
                writer.Write(infoTimeStamp.ID);
                writer.Write(infoTimeStamp.GroupID);
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(GetLabelWithSerial(serial, infoTimeStamp.Label).Trim()).ToInt64());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoTimeStamp.Unit.Type.ToString()).ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(GetLabelWithSerial(serial, infoTimeStamp.Label).Trim()).ToInt32());
                    writer.Write(Marshal.StringToHGlobalAnsi(infoTimeStamp.Unit.Type.ToString()).ToInt32());
                }

                writer.Write(infoTimeStamp.Unit.Exponent);
                var sourceChannelIDs = infoTimeStamp.SourceChannels.Values.AsEnumerable().Select(t => t.ID).ToList();
                // Source labels get the serial prefix but no Trim. With serial "S1", "In 1"
                // becomes "S1 In 1"; with an empty serial, each label stays as it is.
                var sourceChannelLabel = infoTimeStamp.SourceChannels.Values.AsEnumerable().Select(t => GetLabelWithSerial(serial, t.Label)).ToList();
                if (IntPtr.Size == 8)
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(ConvertListToCSVString(sourceChannelIDs)).ToInt64());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(ConvertListToCSVString(sourceChannelLabel)).ToInt64());
                }
                else
                {
                    writer.Write(Marshal.StringToHGlobalAnsi(ConvertListToCSVString(sourceChannelIDs)).ToInt32());
                    writer.Write(
                        Marshal.StringToHGlobalAnsi(ConvertListToCSVString(sourceChannelLabel)).ToInt32());
                }
            }
        }
    }
}
