// Stand-in for ServiceStack.OrmLite: the connection factory and the connection calls that
// BeldeNor.DataHelper makes. SQL Server can't be had here, so the work goes to SQLite through
// Mono.Data.Sqlite: the connection string names the SQLite database, given SQL runs as written,
// and the SQL built here takes every value as a parameter.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace ServiceStack.OrmLite
{
    /// <summary>
    /// The SQL dialect a factory is made for.
    /// </summary>
    public interface IOrmLiteDialectProvider
    {
    }

    /// <summary>
    /// The SQL Server dialect; its SQL (identifiers in square brackets) runs on SQLite as written.
    /// </summary>
    public class SqlServerDialect : IOrmLiteDialectProvider
    {
        public static IOrmLiteDialectProvider Provider { get; } = new SqlServerDialect();
    }

    /// <summary>
    /// Opens connections to the database a connection string names.
    /// </summary>
    public class OrmLiteConnectionFactory
    {
        public string ConnectionString { get; private set; }
        public IOrmLiteDialectProvider DialectProvider { get; private set; }

        public OrmLiteConnectionFactory(string connectionString, IOrmLiteDialectProvider dialectProvider)
        {
            ConnectionString = connectionString;
            DialectProvider = dialectProvider;
        }

        public IDbConnection OpenDbConnection()
        {
            var connection = new SqliteConnection(ConnectionString);
            connection.Open();
            return connection;
        }
    }

    /// <summary>
    /// The reads and writes on an open connection.
    /// </summary>
    public static class OrmLiteApi
    {
        private static readonly Regex Placeholder = new Regex(@"\{(\d+)\}");

        public static T Exec<T>(this IDbConnection db, Func<IDbCommand, T> filter)
        {
            using (var dbCmd = db.CreateCommand())
            {
                return filter(dbCmd);
            }
        }

        /// <summary>
        /// Reads the table's rows and keeps those that the predicate accepts.
        /// </summary>
        public static List<T> Select<T>(this IDbCommand dbCmd, Expression<Func<T, bool>> predicate)
        {
            dbCmd.CommandText = "SELECT * FROM [" + ModelDefinition<T>.Definition.TableName + "]";
            return ReadRows<T>(dbCmd).Where(predicate.Compile()).ToList();
        }

        /// <summary>
        /// Selects the rows that the filter accepts; its {0}, {1} … become parameters.
        /// </summary>
        public static List<T> Select<T>(this IDbConnection db, string sqlFilter, params object[] filterParams)
        {
            using (var dbCmd = db.CreateCommand())
            {
                dbCmd.CommandText = "SELECT * FROM [" + ModelDefinition<T>.Definition.TableName + "]";
                if (!string.IsNullOrEmpty(sqlFilter))
                {
                    dbCmd.CommandText += " WHERE " + Placeholder.Replace(sqlFilter, "@p$1");
                    for (int i = 0; i < filterParams.Length; i++)
                    {
                        AddParameter(dbCmd, "@p" + i, filterParams[i]);
                    }
                }
                return ReadRows<T>(dbCmd);
            }
        }

        public static List<T> SqlList<T>(this IDbConnection db, string sql)
        {
            using (var dbCmd = db.CreateCommand())
            {
                dbCmd.CommandText = sql;
                return ReadRows<T>(dbCmd);
            }
        }

        public static T GetById<T>(this IDbConnection db, object idValue)
        {
            var definition = ModelDefinition<T>.Definition;
            using (var dbCmd = db.CreateCommand())
            {
                dbCmd.CommandText = "SELECT * FROM [" + definition.TableName + "] WHERE [" + definition.PrimaryKey.FieldName + "] = @id";
                AddParameter(dbCmd, "@id", idValue);
                return ReadRows<T>(dbCmd).FirstOrDefault();
            }
        }

        /// <summary>
        /// Inserts the object's values; an auto-incremented key is left to the database.
        /// </summary>
        public static void Insert<T>(this IDbConnection db, T obj)
        {
            var definition = ModelDefinition<T>.Definition;
            var fields = definition.FieldDefinitions.Where(f => !f.AutoIncrement).ToList();
            using (var dbCmd = db.CreateCommand())
            {
                dbCmd.CommandText = "INSERT INTO [" + definition.TableName + "] (" +
                    string.Join(", ", fields.Select(f => "[" + f.FieldName + "]")) + ") VALUES (" +
                    string.Join(", ", fields.Select((f, i) => "@p" + i)) + ")";
                for (int i = 0; i < fields.Count; i++)
                {
                    AddParameter(dbCmd, "@p" + i, fields[i].GetValue(obj));
                }
                dbCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the object's values to the row of its primary key.
        /// </summary>
        public static int Update<T>(this IDbConnection db, T obj)
        {
            var definition = ModelDefinition<T>.Definition;
            var fields = definition.FieldDefinitions.Where(f => f != definition.PrimaryKey).ToList();
            using (var dbCmd = db.CreateCommand())
            {
                dbCmd.CommandText = "UPDATE [" + definition.TableName + "] SET " +
                    string.Join(", ", fields.Select((f, i) => "[" + f.FieldName + "] = @p" + i)) +
                    " WHERE [" + definition.PrimaryKey.FieldName + "] = @id";
                for (int i = 0; i < fields.Count; i++)
                {
                    AddParameter(dbCmd, "@p" + i, fields[i].GetValue(obj));
                }
                AddParameter(dbCmd, "@id", definition.PrimaryKey.GetValue(obj));
                return dbCmd.ExecuteNonQuery();
            }
        }

        public static long GetLastInsertId(this IDbConnection db)
        {
            using (var dbCmd = db.CreateCommand())
            {
                dbCmd.CommandText = "SELECT last_insert_rowid()";
                return Convert.ToInt64(dbCmd.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
        }

        public static int DeleteById<T>(this IDbConnection db, object id)
        {
            var definition = ModelDefinition<T>.Definition;
            using (var dbCmd = db.CreateCommand())
            {
                dbCmd.CommandText = "DELETE FROM [" + definition.TableName + "] WHERE [" + definition.PrimaryKey.FieldName + "] = @id";
                AddParameter(dbCmd, "@id", id);
                return dbCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes each value into the text as a quoted SQL literal in place of {0}, {1} ….
        /// </summary>
        public static string SqlFormat(this string sqlText, params object[] sqlParams)
        {
            return Placeholder.Replace(sqlText, m => Literal(sqlParams[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)]));
        }

        private static string Literal(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "NULL";
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            if (value is DateTime)
            {
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            }
            if (value is Enum)
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            if (value is string || value is Guid || value is char)
            {
                return "'" + value.ToString().Replace("'", "''") + "'";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static void AddParameter(IDbCommand dbCmd, string name, object value)
        {
            var parameter = dbCmd.CreateParameter();
            parameter.ParameterName = name;
            if (value is Guid)
            {
                value = value.ToString();
            }
            else if (value is Enum)
            {
                value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            parameter.Value = value ?? DBNull.Value;
            dbCmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Makes an object of each row, setting the properties whose column names the row has.
        /// </summary>
        private static List<T> ReadRows<T>(IDbCommand dbCmd)
        {
            var fields = ModelDefinition<T>.Definition.FieldDefinitions;
            var rows = new List<T>();
            using (var reader = dbCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = Activator.CreateInstance<T>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var field = fields.FirstOrDefault(f => string.Equals(f.FieldName, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                        if (field != null)
                        {
                            field.SetValue(row, reader.GetValue(i));
                        }
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}
