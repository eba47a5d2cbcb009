/*
 * Generic SQL Server data access over ServiceStack OrmLite, driven by each type's OrmLite model
 * definition: its primary key, foreign keys, field names and alias. InitDataHelper must run first
 * to create the shared connection factory, and every method then opens and disposes its own
 * connection. The query-by-example methods build a WHERE clause from a request object's non-null
 * fields through buildSelectClause. Change inserts or updates depending on whether the key looks
 * unset, then writes the resulting key back into the item.
 */
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace BeldeNor.DataAccess
{
    public static class DataHelper
    {
        /// <summary>
        /// Set only by InitDataHelper.
        /// </summary>
        public static string m_connectionString { get; private set; }
        /// <summary>
        /// Null until InitDataHelper runs; every data method dereferences it.
        /// </summary>
        public static OrmLiteConnectionFactory DbProvider { get; set; }
        public static void InitDataHelper(string connectionString)
        {
            m_connectionString = connectionString;
            DbProvider = new OrmLiteConnectionFactory(m_connectionString, SqlServerDialect.Provider);
        }
        public static List<T> Select<T>(Expression<Func<T, bool>> predicate)
        {
            using (IDbConnection db = DbProvider.OpenDbConnection())
            {
                return db.Exec(dbCmd => dbCmd.Select(predicate));
            }
        }

        public static T GetByPK<T>(object PrimaryKeyValue)
        {
            using (IDbConnection Db = DbProvider.OpenDbConnection())
            {
                return Db.GetById<T>(PrimaryKeyValue);
            }
        }

        /// <summary>
        /// Uses the first foreign key on C whose reference type is P, and looks up P by that
        /// field's value on child. Returns default(P) when C has no such key.
        /// </summary>
        public static P GetParent<P, C>(C child) where P : new()
        {
            foreach (var FieldDefinition in ModelDefinition<C>.Definition.FieldDefinitions)
            {
                if (FieldDefinition.ForeignKey != null)
                {
                    if (FieldDefinition.ForeignKey.ReferenceType == typeof(P))
                    {
                        return GetByPK<P>(FieldDefinition.GetValue(child));
                    }
                }
            }
            return default(P);
        }
        /// <summary>
        /// Returns the rows of C whose foreign key to P equals the parent's primary key. Returns
        /// null, not an empty list, when C has no foreign key to P.
        /// </summary>
        public static List<C> GetChild<C, P>(P parent) where C : new()
        {
            var PK = ModelDefinition<P>.Definition.PrimaryKey.GetValue(parent);
            foreach (var FieldDefinition in ModelDefinition<C>.Definition.FieldDefinitions)
            {
                if (FieldDefinition.ForeignKey != null)
                {
                    if (FieldDefinition.ForeignKey.ReferenceType == typeof(P))
                    {
                        // Only the foreign key filters, whatever values a new child would hold.
                        using (IDbConnection db = DbProvider.OpenDbConnection())
                        {
                            return db.Select<C>("[" + FieldDefinition.FieldName + "] = {0}", PK);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Queries a view named "v" plus the alias, or plus the type name when there is no alias;
        /// for a type Order with no alias the view is [vOrder]. The request's non-null fields
        /// filter the rows, and all rows come back when none are set.
        /// </summary>
        public static List<T> SelectByView<T>(T request) where T : new()
        {
            List<T> items = new List<T>();
            var searchClause = "";
            var criteria = new List<object>();
            var Definition = ModelDefinition<T>.Definition;
            var ViewName = Definition.Name;
            if (Definition.Alias != null && Definition.Alias != "") ViewName = Definition.Alias;
            // Passing false means Guid values are not wrapped in quotes by the builder and are
            // left to SqlFormat.
            if (buildSelectClause(request, out searchClause, out criteria, false))
            {
                
                using (IDbConnection db = DbProvider.OpenDbConnection())
                {
                    string sql;
                         // SqlFormat puts the criteria values into the {n} placeholders built by
                         // buildSelectClause.
                         if (searchClause.Length > 0)
                    {    sql = ("select v.* from [v" + ViewName + "] v  where " + searchClause).SqlFormat(criteria.ToArray());
                    }    else
                    {     sql = "select v.* from [v" + ViewName + "] v ";
                         }
                    items = db.SqlList<T>(sql);
                }
            }
            return items;
        }

        /// <summary>
        /// Calls the table-valued function udf_dashboard_ plus the alias or type name, with
        /// parameters inserted as written between the parentheses. request only fixes T and is not
        /// read.
        /// </summary>
        public static List<T> SelectByFunction<T>(T request, string parameters) where T : new()
        {
            List<T> items = new List<T>();
            var Definition = ModelDefinition<T>.Definition;
            var ViewName = Definition.Name;
            if (Definition.Alias != null && Definition.Alias != "") ViewName = Definition.Alias;
            using (IDbConnection db = DbProvider.OpenDbConnection())
            {
                string sql = string.Format("SELECT * FROM [udf_dashboard_" + ViewName + "] ("+ parameters + ")");
                items = db.SqlList<T>(sql);
            }
            return items;
        }

        /// <summary>
        /// Query-by-example against T's table; null comes back only when buildSelectClause returns
        /// false.
        /// </summary>
        public static List<T> Select<T>(T request) where T : new()
        {
            using (IDbConnection db = DbProvider.OpenDbConnection())
            {
                try
                {
                    var criteria = new List<object>();
                    var searchClause = "";
                    if (buildSelectClause(request, out searchClause, out criteria, false))
                    {
                        return db.Select<T>(searchClause, criteria.ToArray());
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// The key counts as unset when it is null, DBNull, or its text is empty or "0"; for
        /// example, int key 0 inserts and int key 7 updates row 7. An unset string key gets a new
        /// Guid string and an unset Guid key gets a new Guid before the insert, while
        /// auto-increment keys are read back after it.
        /// </summary>
        public static void Change<T>(ref T item) where T : new()
        {
            using (IDbConnection db = DbProvider.OpenDbConnection())
            {
                var PKType = ModelDefinition<T>.Definition.PrimaryKey.FieldType;
                var key = ModelDefinition<T>.Definition.PrimaryKey.GetValue(item);
                var key_AutoIncrement = ModelDefinition<T>.Definition.PrimaryKey.AutoIncrement;
                var newItem = false;
                var StringGuid = false;   
                var StringGuidValue = new object();
                if (key == null || key == DBNull.Value || key.ToString()=="" || key.ToString() == "0")
                {
                    newItem = true;
                    if (PKType == typeof(string))
                    {
                        StringGuidValue = Guid.NewGuid().ToString();
                        StringGuid = true;
                        ModelDefinition<T>.Definition.PrimaryKey.SetValue(item, StringGuidValue);

                    }
                    if (PKType == typeof(Guid))
                    {
                        StringGuidValue = Guid.NewGuid();
                        StringGuid = true;
                        ModelDefinition<T>.Definition.PrimaryKey.SetValue(item, StringGuidValue);
                    }

                }
                var InsertedKey = key;
                if (newItem)
                {
                    db.Insert(item);
                    if (key_AutoIncrement)
                    {
                        // Reads the identity the database generated for the insert that just ran
                        // on this same connection.
                        InsertedKey = db.GetLastInsertId();
                        ModelDefinition<T>.Definition.PrimaryKey.SetValue(item, InsertedKey);
                    }
                    if (StringGuid)
                    {
                        InsertedKey = StringGuidValue;
                    }

                }
                else
                {
                    db.Update(item);
                    InsertedKey = key;
                }
                // Runs on every path: it sets the generated or read-back key for new items and
                // writes the same key back for existing ones.
                ModelDefinition<T>.Definition.PrimaryKey.SetValue(item, InsertedKey);
            }
        }

        /// <summary>
        /// Deletes by the item's primary key alone; returns true whenever DeleteById does not
        /// throw.
        /// </summary>
        public static bool Delete<T>(T item) where T : new()
        {
            bool result = false;
            using (IDbConnection db = DbProvider.OpenDbConnection())
            {
                var key = ModelDefinition<T>.Definition.PrimaryKey.GetValue(item);
                db.DeleteById<T>(key);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// For each field with a non-null value, adds "[FieldName] = {n}" joined by AND, where n is
        /// that value's index in criteria. Example: Name "A" and Id 5 give "[Name] = {0} AND [Id] =
        /// {1}" with criteria ["A", 5]. Non-nullable value-type fields are never null, so they
        /// always filter, even when they hold 0. bCheckType true wraps Guid placeholders in quotes.
        /// </summary>
        private static bool buildSelectClause<T>(T request, out string searchClause, out List<object> criteria, bool bCheckType = true)
        {
            var recordsFound = true;
            criteria = new List<object>();
            searchClause = "";

            foreach (var FieldDefinition in ModelDefinition<T>.Definition.FieldDefinitions)
            {
                var propValue = FieldDefinition.GetValue(request);
                if (propValue != null)
                {
                    criteria.Add(propValue);
                    if (searchClause.Length > 0) searchClause = searchClause + " AND ";
                    if (criteria[criteria.Count - 1].GetType() == typeof(Guid) && bCheckType != false) searchClause = searchClause + "[" + FieldDefinition.FieldName + "] = '{" + (criteria.Count() - 1).ToString() + "}'";
                    else searchClause = searchClause + "[" + FieldDefinition.FieldName + "] = {" + (criteria.Count() - 1).ToString() + "}";
                }

            }

            // recordsFound is never changed, so the result is always true.
            return recordsFound;
        }



        static DataHelper()
        {
        }
    }


    /// <summary>
    /// Numbered from 1, so the default value 0 is not a named member.
    /// </summary>
    public enum AlterOperation
    {
        Insert=1,
        Update=2,
        Delete=3
    }
}
