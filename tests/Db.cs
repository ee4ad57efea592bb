using System.Configuration;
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
            return (long)Scalar("Ralteto_DatabaseEntities", sql, values);
        }
    }
}
