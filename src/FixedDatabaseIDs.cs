namespace Libs
{
    /// <summary>
    /// Fixed ids from default database schema
    /// </summary>
    public enum FixedDatabaseIDs
    {
        /// <summary>
        /// DatabaseAdminId and NotClassifiedEvaluationId are both 0, so converting 0 to this enum
        /// cannot tell them apart.
        /// </summary>
        DatabaseAdminId = 0,
        PendingEvaluationId = -1,
        NotClassifiedEvaluationId = 0
    }
}
