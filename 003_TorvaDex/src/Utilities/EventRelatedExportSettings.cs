/*
 * Declares an empty settings class with only a parameterless constructor.
 */
namespace TorvaDex.Utilities
{
    public class EventRelatedExportSettings
    {
        public EventRelatedExportSettings()
        {
        }
    }
}
