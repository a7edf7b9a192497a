/*
 * Two enumerations list the input and export file formats; each starts with Undefined, so an unset
 * value defaults to it.
 */
namespace McsDataCommandLineConverter
{
    enum EnInputFileType
    {
        Undefined,
        Mcd,
        MultiChannelSuite,
        CmosMea,
        Multiwell,
        Cardio2D
    }
    enum EnExportFileType
    {
        Undefined,
        HDF5New,
        HDF5,
        CED,
        CED64,
        NEX,
        EDF,
        BDF,
        ASCII,
    }
}
