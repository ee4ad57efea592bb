/*
 * Calls a database function that returns several result sets and reads each set into a typed list.
 * A caller starts with MultipleResults on a DbContext, chains With<T> once per expected set in the
 * order the function returns them, then calls Execute. Execute owns the context's connection for
 * the whole run. It opens the connection, runs the call and the cursor fetches in one transaction,
 * and closes the connection even when a step throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Jalredex.TicketingSystem.EntityModel
{
    /// <summary>
    /// Reads several result sets of one database function. The function returns one refcursor per
    /// result set; they are fetched in order inside one transaction, each into a List of its type.
    /// </summary>
    public class MultipleResultSets
    {
        private readonly DbContext _context;
        private readonly string _function;
        private readonly object[] _values;
        /// <summary>
        /// Holds one materialiser per With&lt;T&gt; call, in call order; the one at index i reads
        /// the i-th cursor.
        /// </summary>
        private readonly List<Func<DbDataReader, IList>> _readers = new List<Func<DbDataReader, IList>>();

        public MultipleResultSets(DbContext context, string function, object[] values)
        {
            _context = context;
            // Normalises the name to quoted parts: "[dbo].[uspX]" becomes "dbo"."uspX", and a bare
            // name just gets quotes.
            _function = string.Join(".", function.Split('.').Select(part => "\"" + part.Trim('[', ']') + "\""));
            _values = values;
        }

        public MultipleResultSets With<T>()
        {
            _readers.Add(reader => ((IObjectContextAdapter)_context).ObjectContext.Translate<T>(reader).ToList());
            return this;
        }

        public List<IList> Execute()
        {
            var results = new List<IList>();
            var connection = _context.Database.Connection;
            connection.Open();
            try
            {
                using (var transaction = connection.BeginTransaction())
                {
                    var cursors = new List<string>();
                    using (var command = connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        // The placeholders @p0, @p1 and so on match the names p0, p1 set below,
                        // and a null value is sent as DBNull.
                        command.CommandText = $"SELECT * FROM {_function}({string.Join(", ", _values.Select((value, i) => "@p" + i))})";
                        for (var i = 0; i < _values.Length; i++)
                        {
                            var parameter = command.CreateParameter();
                            parameter.ParameterName = "p" + i;
                            parameter.Value = _values[i] ?? DBNull.Value;
                            command.Parameters.Add(parameter);
                        }
                        using (var reader = command.ExecuteReader())
                        {
                            // Each row's first column is the name of one open cursor.
                            while (reader.Read())
                                cursors.Add(reader.GetString(0));
                        }
                    }

                    // Fetching stops at the shorter count: two With calls and three cursors give
                    // two lists, while one cursor gives one list.
                    for (var i = 0; i < _readers.Count && i < cursors.Count; i++)
                    {
                        using (var command = connection.CreateCommand())
                        {
                            command.Transaction = transaction;
                            command.CommandText = $"FETCH ALL IN \"{cursors[i]}\"";
                            using (var reader = command.ExecuteReader())
                                results.Add(_readers[i](reader));
                        }
                    }
                    // Commit comes only after every fetch, because the cursors end with the
                    // transaction.
                    transaction.Commit();
                }
            }
            finally
            {
                connection.Close();
            }
            return results;
        }
    }

    public static class MultipleResultSetsExtensions
    {
        public static MultipleResultSets MultipleResults(this DbContext context, string function, params object[] values)
        {
            return new MultipleResultSets(context, function, values);
        }
    }
}
