// Stand-in for the maker's altaTec.Data library: SQL Server can't be had here, so it hands on to SQLite
// through Mono.Data.Sqlite; the connection strings are SQLite's ("Data Source=...").
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace altaTec.Data
{
    public class eDbManager
    {
        private string _connectionString;

        public eDbManager(string connectionString)
        {
            _connectionString = connectionString;
        }

        public eDbOperator CreateDbOperator()
        {
            return new eDbOperator(_connectionString);
        }

        public eDataAdapter CreateDataAdapter()
        {
            return new eDataAdapter(CreateDbOperator());
        }
    }

    public class eDbOperator
    {
        private string _connectionString;

        internal eDbOperator(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Runs sql with its ? placeholders bound to values in order
        /// </summary>
        private T Run<T>(string sql, object[] values, Func<SqliteCommand, T> action)
        {
            using (SqliteConnection connection = new SqliteConnection(_connectionString))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                foreach (object value in values)
                {
                    command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
                }
                connection.Open();
                return action(command);
            }
        }

        public int ExecuteNonQuery(string sql, params object[] values)
        {
            return Run(sql, values, command => command.ExecuteNonQuery());
        }

        public object ExecuteScalar(string sql, params object[] values)
        {
            return Run(sql, values, command => command.ExecuteScalar());
        }

        public DataTable ExecuteTable(string sql, params object[] values)
        {
            DataTable table = new DataTable();
            Run(sql, values, command => new SqliteDataAdapter(command).Fill(table));
            return table;
        }

        /// <summary>
        /// The next integer key of the table
        /// </summary>
        public int GetMaxID(string tableName, string keyName)
        {
            return Convert.ToInt32(ExecuteScalar(string.Format("select coalesce(max({1}), 0) + 1 from {0}", tableName, keyName)));
        }

        /// <summary>
        /// Saves each row by its primary key: updates the row with that key where it exists, inserts it otherwise
        /// </summary>
        public void Write(DataTable table)
        {
            string keyName = table.PrimaryKey[0].ColumnName;
            foreach (DataRow row in table.Rows)
            {
                List<string> names = new List<string>();
                List<object> values = new List<object>();
                foreach (DataColumn column in table.Columns)
                {
                    if (!column.AutoIncrement)
                    {
                        names.Add(column.ColumnName);
                        values.Add(row[column]);
                    }
                }
                object key = row[keyName];
                if (Convert.ToInt64(ExecuteScalar(string.Format("select count(*) from {0} where {1} = ?", table.TableName, keyName), key)) > 0)
                {
                    values.Add(key);
                    ExecuteNonQuery(string.Format("update {0} set {1} = ? where {2} = ?", table.TableName, string.Join(" = ?, ", names), keyName), values.ToArray());
                }
                else
                {
                    ExecuteNonQuery(string.Format("insert into {0} ({1}) values ({2})", table.TableName, string.Join(", ", names), string.Join(", ", names.ConvertAll(name => "?"))), values.ToArray());
                }
            }
        }
    }

    public class eDataAdapter
    {
        private eDbOperator _dbOperator;

        internal eDataAdapter(eDbOperator dbOperator)
        {
            _dbOperator = dbOperator;
        }

        /// <summary>
        /// A select statement or a bare table name
        /// </summary>
        public string SelectCommandText { get; set; }

        private string Query
        {
            get { return string.Format("select * from ({0}) t", SelectCommandText); }
        }

        public void Fill(DataTable table)
        {
            table.Merge(_dbOperator.ExecuteTable(Query));
        }

        /// <summary>
        /// Fills one page; pageIndex counts from 1
        /// </summary>
        public void Fill(DataTable table, int pageIndex, int pageSize)
        {
            table.Merge(_dbOperator.ExecuteTable(Query + " limit ? offset ?", pageSize, (pageIndex - 1) * pageSize));
        }

        public int GetRecordCount()
        {
            return Convert.ToInt32(_dbOperator.ExecuteScalar(string.Format("select count(*) from ({0}) t", SelectCommandText)));
        }
    }
}
