namespace Seagull.Security
{
    /// <summary>
    /// This class is used for historic applications. Do not add new applications to this enumeration.
    /// </summary>
    internal enum HistoricSecurityApplications
    {
        #region Historic enums

        // these enums are used for historic applications - do not add new applications

        // renamed from MasterPrintServiceSetup
        ActivationWizard = 1,

        // renamed from BarTenderSystem
        BarTender = 2,

        //renamed from Commander - not to be confused with PrintOn Commander
        IntegrationBuilder = 3,
        /// <summary>
        /// This shares value 3 with IntegrationBuilder, so parsing either name gives 3, and
        /// ToString of 3 may return either name.
        /// </summary>
        Commander = 3,                // for backwards compatibility

        // renamed from HistoryTrackingSetup
        HistoryExplorer = 4,

        // added name for completeness
        LicenseServer = 5,

        // renamed from LabelInventory, after HistoryExplorer was accidentally named as PrinterMaestro
        PrinterMaestro = 6,

        ReprintConsole = 7,

        // renamed from BarTenderDatabaseSetup
        SystemDatabaseSetup = 8,

        // added name for completeness
        BatchMaker = 9,

        // added name for completeness
        Librarian = 10,

        // added name for completeness
        Librarian_FileStates = 11,

        // added name for completeness
        PrintStation = 12,

        // added name for completeness
        BarTenderPrintPortal = 13,

        /// <summary>
        /// Values 1 to 14 equal the SecurityApplication members of the same name, so casting
        /// between the two enums keeps the meaning.
        /// </summary>
        AdminConsole = 14
        #endregion

    }
}
