/*
 * Identifies applications that can be secured; numbers 1 to 14 match HistoricSecurityApplications.
 */
namespace Seagull.Security
{
    /// <summary>
    /// This enumeration identifies applications that can be secured.
    /// </summary>
    public enum SecurityApplication
     {
        /// <summary>
        /// None is zero, so a default-initialized value refers to no application.
        /// </summary>
        None = 0,
        ActivationWizard = 1,
        BarTender = 2,
        IntegrationBuilder = 3,
        HistoryExplorer = 4,
        LicenseServer = 5,
        PrinterMaestro = 6,
        ReprintConsole = 7,
        SystemDatabaseSetup = 8,
        BatchMaker = 9,
        Librarian = 10,
        Librarian_FileStates = 11,
        PrintStation = 12,
        BarTenderPrintPortal = 13,
        AdminConsole = 14
     }
}
