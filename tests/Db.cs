/*
 * Runs raw SQL through Npgsql against the test databases to check what the repositories wrote, and
 * polls for work the repositories finish in the background. Connection strings are read from the
 * application config by name, and Count always targets the ticketing database. Test
 * parallelization is turned off for the whole assembly because the tests share these databases and
 * files.
 */
using System;
using System.Configuration;
using System.Threading;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Direct SQL on the test databases, for checking what a repository call stored.
    /// </summary>
    internal static class Db
    {
        public static object Scalar(string connectionName, string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings[connectionName].ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (var i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public static long Count(string sql, params object[] values)
        {
            // PostgreSQL returns count(*) as bigint, which arrives as a long, hence the cast.
            return (long)Scalar("Ralteto_DatabaseEntities", sql, values);
        }

        /// <summary>
        /// Waits up to ten seconds for work the repositories hand to background tasks.
        /// </summary>
        public static void Eventually(Func<bool> condition)
        {
            // The loop stops as soon as the condition holds; the assert after it checks once more,
            // so running out of time fails the test.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        public static long Mails(string ticketNumber, string toAddress, string subject)
        {
            // The subject is matched with LIKE, so callers pass patterns such as "Survey%".
            return Count("SELECT count(*) FROM \"dbo\".\"EmailHistory\" WHERE \"TicketNumber\" = @p0 AND \"ToAddress\" = @p1 AND \"Subject\" LIKE @p2", ticketNumber, toAddress, subject);
        }
    }
}
