/*
 * Chooses which of the two export formats, EDF or BDF, is written.
 */
namespace TorvaDex.EdfBdf
{
    public enum EdfBdfExportType
    {
        Edf,
        Bdf,
    }
}
