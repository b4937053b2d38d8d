/*
 * Calls one stored procedure and maps its result rows by reflection. WithCommand and AddParam
 * collect the procedure name and parameters on the instance. Execute then opens its own
 * connection, runs the procedure and closes the connection when done.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace BRILEVIO.Controllers.HelpClasses
{
    /// <summary>
    /// Runs a stored procedure and maps each row to a T, a column to the property of the same
    /// name (columns without a property and NULLs are skipped).
    /// </summary>
    public class DatabaseReader<T> where T : new()
    {
        private readonly string _connectionString;
        private readonly List<SqlParameter> _parameters = new List<SqlParameter>();
        private string _procedure;

        public DatabaseReader(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DatabaseReader<T> WithCommand(string procedure)
        {
            _procedure = procedure;
            return this;
        }

        public DatabaseReader<T> AddParam(string name, object value)
        {
            // A null value becomes DBNull.Value, because ADO.NET does not send a parameter whose
            // Value is null.
            _parameters.Add(new SqlParameter(name, value ?? DBNull.Value));
            return this;
        }

        public List<T> Execute()
        {
            var result = new List<T>();
            using (var connection = new SqlConnection(_connectionString))
            using (var command = new SqlCommand(_procedure, connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddRange(_parameters.ToArray());
                connection.Open();

                using (var reader = command.ExecuteReader())
                {
                    // The property list is read once per call, not once per row.
                    var properties = typeof(T).GetProperties();
                    while (reader.Read())
                    {
                        var row = new T();
                        for (int c = 0; c < reader.FieldCount; c++)
                        {
                            // Matching ignores case, so a column StoreID fills a property StoreId.
                            var property = properties.FirstOrDefault(p => string.Equals(p.Name, reader.GetName(c), StringComparison.OrdinalIgnoreCase));
                            // A NULL column leaves the property at the default set by new T().
                            if (property != null && !reader.IsDBNull(c))
                            {
                                // Convert.ChangeType cannot target Nullable types, so an int?
                                // property is converted to int. The invariant culture keeps text
                                // such as "1.5" parsing the same on every server. A value that
                                // cannot be converted throws and ends the whole Execute.
                                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                                property.SetValue(row, Convert.ChangeType(reader.GetValue(c), type, CultureInfo.InvariantCulture));
                            }
                        }
                        result.Add(row);
                    }
                }
            }
            return result;
        }
    }
}
