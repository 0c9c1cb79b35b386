namespace SeldaTia
{
    /// <summary>
    /// The sync types by the id that the web service sends (Settings.SyncTypeID).
    /// </summary>
    public enum SyncType
    {
        QuickBooks3x = 1,
        ASCII = 2,
        Custom = 3,
        OutlookCalendar = 4,
        BusinessCentral = 5,
        Sage100 = 6,
    }

    /// <summary>
    /// The same ids as int constants, for switch statements on Settings.SyncTypeID.
    /// </summary>
    public static class SyncTypes
    {
        public const int QuickBooks = (int)SyncType.QuickBooks3x;
        public const int ASCII = (int)SyncType.ASCII;
        public const int Custom = (int)SyncType.Custom;
        public const int BusinessCentral = (int)SyncType.BusinessCentral;
        public const int Sage = (int)SyncType.Sage100;
    }
}
