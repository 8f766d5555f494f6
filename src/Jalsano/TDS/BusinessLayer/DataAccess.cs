/*
 * Runs parameterised MySQL queries. GetTable opens a new connection for each call, binds the
 * arguments by position and fills a DataTable. GetList builds on GetTable and maps each row onto a
 * new object through reflection. Nothing is cached or kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Reflection;
using Jalsano.Framework;
using MySqlConnector;

namespace Jalsano.TDS.BusinessLayer
{
    /// <summary>
    /// Reads the TDS database named by the connection string "TDS"; the values are the parameters @p0, @p1, ...
    /// </summary>
    public static class DataAccess
    {
        public static DataTable GetTable(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["TDS"].ConnectionString))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // The i-th argument becomes @pi, so the SQL must name its placeholders in
                    // argument order; for example, the second value binds to @p1.
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                DataTable table = new DataTable();
                // Fill opens the closed connection itself and closes it afterwards, which is why
                // Open is never called.
                new MySqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        /// <summary>
        /// One object a row, each property filled from the column of its name; a missing column leaves "" or the default.
        /// </summary>
        public static List<T> GetList<T>(string sql, params object[] values) where T : new()
        {
            List<T> list = new List<T>();
            DataTable table = GetTable(sql, values);
            PropertyInfo[] properties = typeof(T).GetProperties();
            foreach (DataRow row in table.Rows)
            {
                T item = new T();
                foreach (PropertyInfo property in properties)
                {
                    object value = table.Columns.Contains(property.Name) ? row[property.Name] : DBNull.Value;
                    if (property.PropertyType == typeof(string))
                    {
                        property.SetValue(item, Common.ConvertToString(value), null);
                    }
                    else if (property.PropertyType == typeof(DateTime))
                    {
                        property.SetValue(item, Common.ConvertToDateTime(value), null);
                    }
                    else if (value != DBNull.Value)
                    {
                        // Any other property type takes the value through Convert.ChangeType; for
                        // example, a MySQL BIGINT 5 goes into an int property. A DBNull skips the
                        // set and leaves the type's default, and a value that cannot convert makes
                        // ChangeType throw.
                        property.SetValue(item, Convert.ChangeType(value, property.PropertyType), null);
                    }
                }
                list.Add(item);
            }
            return list;
        }
    }
}
