using System;

namespace SqlServerStandIn
{
    /// <summary>An error to send back as an ERROR token, with SQL Server's number for it.</summary>
    public class SqlError : Exception
    {
        public readonly int Number;

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }
}
