/*
 * Extension methods on EF's Database that call a set-returning database function by name.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Jalredex.TicketingSystem.EntityModel
{
    /// <summary>
    /// Calls a database function with its values as parameters, for the contexts' function imports.
    /// </summary>
    internal static class DatabaseFunctions
    {
        public static List<T> Query<T>(this Database database, string function, params object[] values)
        {
            return database.SqlQuery<T>(Call(function, values), values).ToList();
        }

        public static int Execute(this Database database, string function, params object[] values)
        {
            return database.ExecuteSqlCommand(Call(function, values), values);
        }

        private static string Call(string function, object[] values)
        {
            // Builds one numbered placeholder per value, which SqlQuery and ExecuteSqlCommand turn
            // into parameters. A function f with two values becomes SELECT * FROM f({0}, {1});
            // with no values it becomes SELECT * FROM f().
            var arguments = string.Join(", ", values.Select((value, i) => "{" + i + "}"));
            return $"SELECT * FROM {function}({arguments})";
        }
    }
}
