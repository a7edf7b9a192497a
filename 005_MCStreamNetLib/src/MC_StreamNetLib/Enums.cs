/*
 * Public enums whose numeric values the wrappers cast to and from native open-result,
 * layout-source and subtype codes.
 */
namespace MC_StreamNetLib
{
    public enum FileOpenResultNet { Opened = 0, WrongFormat = 2 };
    public enum MeaSourceTypeNet { FINALMEA = 0, PLAYINPUT = 1, PRESETS = 2 };
    public enum MeaSubTypeNet { OTHER = 0, DIGITAL = 1, ANALOG = 2, VOTAGE = 3, CURRENT = 4, IONO = 5, MIXEDSIGNALS = 6, NOCONN = 7, DIFF = 8 };
}
