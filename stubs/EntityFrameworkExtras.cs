// Stand-in for the EntityFrameworkExtras.EF6 package, which no registry here serves: the two
// attributes the procedure classes carry and Database.ExecuteStoredProcedure, which calls the
// PostgreSQL function named by [StoredProcedure] with named arguments. A list property (a SQL
// Server table type in the original) goes to the function as one jsonb argument.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace EntityFrameworkExtras.EF6
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StoredProcedureAttribute : Attribute
    {
        public StoredProcedureAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class StoredProcedureParameterAttribute : Attribute
    {
        public StoredProcedureParameterAttribute(SqlDbType dataType)
        {
            DataType = dataType;
        }

        /// <summary>
        /// Nothing in this stub reads DataType, while the package uses it as the SqlDbType of each
        /// SqlParameter. The package's attribute also takes a Direction for output parameters,
        /// which this stub lacks.
        /// </summary>
        public SqlDbType DataType { get; }
        public string ParameterName { get; set; }
    }

    public static class DatabaseExtensions
    {
        public static void ExecuteStoredProcedure(this Database database, object storedProcedure)
        {
            database.ExecuteSqlCommand(BuildCall(database, storedProcedure, out var parameters), parameters);
        }

        public static IEnumerable<T> ExecuteStoredProcedure<T>(this Database database, object storedProcedure)
        {
            return database.SqlQuery<T>(BuildCall(database, storedProcedure, out var parameters), parameters).ToList();
        }

        private static string BuildCall(Database database, object storedProcedure, out object[] parameters)
        {
            var type = storedProcedure.GetType();
            var procedure = type.GetCustomAttribute<StoredProcedureAttribute>().Name;
            var arguments = new List<string>();
            var values = new List<object>();
            var command = database.Connection.CreateCommand();
            foreach (var property in type.GetProperties())
            {
                var attribute = property.GetCustomAttribute<StoredProcedureParameterAttribute>();
                if (attribute == null)
                    continue;
                var name = attribute.ParameterName ?? property.Name;
                var value = property.GetValue(storedProcedure);
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "p" + values.Count;
                if (value is IList)
                {
                    parameter.DbType = DbType.String;
                    parameter.Value = JsonConvert.SerializeObject(value);
                    arguments.Add($"\"{name}\" => CAST(@{parameter.ParameterName} AS jsonb)");
                }
                else
                {
                    parameter.Value = value ?? DBNull.Value;
                    if (value == null)
                        parameter.DbType = DbType.String;
                    arguments.Add($"\"{name}\" => @{parameter.ParameterName}");
                }
                values.Add(parameter);
            }

            parameters = values.ToArray();
            var function = string.Join(".", procedure.Split('.').Select(part => "\"" + part + "\""));
            return $"SELECT * FROM {function}({string.Join(", ", arguments)})";
        }
    }
}
