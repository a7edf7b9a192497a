namespace TorvaDex.Utilities
{
    #region enumerations
    /// <summary>
    /// enum to specifiy the event related export method
    /// </summary>
    public enum EnEventRelatedExportMethod
    {
        /// <summary>
        /// Exports data in windows placed around each event.
        /// </summary>
        AroundEvents,
        BetweenEvents,
        EventTimestamps
    }
    #endregion 
}
