/*
 * Holds the local database file name and the table names used by data-access code, so each name is
 * written once.
 */
namespace CyreRo.Helpers
{
    public static class DBConstants
    {
        /// <summary>
        /// Renaming any value leaves data stored under the old name unread.
        /// </summary>
        public const string DatabaseFilename = "EnMProMobileDB.db3";
        public const string TableQuickLink = "QuickLink";
        public const string TableMatrixInfo = "MatrixInfo";
        public const string TableDatapointInfo = "DatapointInfo";
        public const string TableQuickLinkDatapointInfo = "QuickLinkDatapointInfo";
        public const string TableDatapointValue = "DatapointValue";
        public const string TableDatapointPlausibility = "DatapointPlausibility";
        public const string TableCounterInfo = "CounterInfo";
        public const string TableUser = "UserDetail";
    }
}
