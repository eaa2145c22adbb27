using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Configuration;
using System.Threading;
namespace ElleTia.Data
{
    /// <summary>
    /// Instances hold mutable state (the DataSet, the parameter collections, the last result and
    /// the last error) with no locking, so one instance is meant to serve one sequence of calls at
    /// a time.
    /// </summary>
    public class QuickDB
    {
        #region Globals_Or_Accessors
        /// <summary>
        /// Working data shared by every reader and writer. Select replaces it wholesale, the Set*
        /// methods create it lazily, and it stays null for a connection-based instance until the
        /// first Select or Set* call.
        /// </summary>
        private DataSet dbData;
        /// <summary>
        /// At most one of sqlAdapter and odbcAdapter is non-null, and PrepareConnection decides
        /// which; both stay null for instances built from a DataSet, DataTable or DataRow, and
        /// every database method then falls through to its offline branch.
        /// </summary>
        private SqlDataAdapter sqlAdapter;
        /// <summary>
        /// Holds the exact SqlClient connection string passed in, so Import can hand it to
        /// SqlBulkCopy even after the live connection has opened, since
        /// SqlConnection.ConnectionString can drop the password once opened unless Persist Security
        /// Info is set.
        /// </summary>
        private string sqlConnectionString;
        private OdbcDataAdapter odbcAdapter;
        /// <summary>
        /// Last scalar produced by GetValue (only on a hit), GetSum, TableCount, RowCount, Insert,
        /// Update or Delete; the instance pl reads it, so a count such as RowCount() == 1 followed
        /// by pl("row", "rows") yields "row".
        /// </summary>
        private object LastResult;
        /// <summary>
        /// Sticky error slot: methods assign it on failure, but nothing here resets it except
        /// ClearLastException, so an old error keeps HasErrors true and HasResult false across
        /// later successful calls.
        /// </summary>
        private Exception _LastException;
        /// <summary>
        /// Defaults used by the typed getter overloads that take no ValIfNull; they start at 0,
        /// 0.0, "", false and DateTime.MinValue, and the properties near the end of the class can
        /// change them.
        /// </summary>
        private int _DefaultInt;
        private double _DefaultDouble;
        private string _DefaultString = "";
        private bool _DefaultBool;
        private DateTime _DefaultDateTime = DateTime.MinValue;
        #endregion

        #region Construction
        /// <summary>
        /// Resolves the connection string, then builds an adapter for the matching provider along
        /// with the four commands that every later database call reuses.
        /// </summary>
        private void PrepareConnection(string Connection, bool FromWebConfig)
        {
            // When the config lookup is requested but no entry with that name exists, the argument
            // itself is used as the connection string, so
            // QuickDB("Server=x;Database=y;Trusted_Connection=True;") works with the one-argument
            // constructor too.
            if (FromWebConfig && ConfigurationManager.ConnectionStrings[Connection] != null)
                Connection = ConfigurationManager.ConnectionStrings[Connection].ConnectionString;
            // The provider is chosen only by this case-insensitive prefix: "Driver={SQL
            // Server};..." goes to ODBC, and anything else, including a DSN-style ODBC string, is
            // handed to SqlClient.
            if (Connection.ToUpper().StartsWith("DRIVER="))
            {
                odbcAdapter = new OdbcDataAdapter("", Connection);
                // The insert, update and delete commands are given the select command's connection
                // object, so all four share one connection; ExecuteCommand opens and closes it
                // around each call, and Fill manages it for Select.
                odbcAdapter.InsertCommand = new OdbcCommand("", odbcAdapter.SelectCommand.Connection);
                odbcAdapter.UpdateCommand = new OdbcCommand("", odbcAdapter.SelectCommand.Connection);
                odbcAdapter.DeleteCommand = new OdbcCommand("", odbcAdapter.SelectCommand.Connection);
                // Wired once here, so informational messages from the server reach InfoMessage
                // subscribers for the whole life of the instance.
                odbcAdapter.SelectCommand.Connection.InfoMessage += new OdbcInfoMessageEventHandler(odbcInfoMessage);
            }
            else
            {
                sqlAdapter = new SqlDataAdapter("", Connection);
                // Saved separately for Import; see the field comment.
                sqlConnectionString = Connection;
                sqlAdapter.InsertCommand = new SqlCommand("", sqlAdapter.SelectCommand.Connection);
                sqlAdapter.UpdateCommand = new SqlCommand("", sqlAdapter.SelectCommand.Connection);
                sqlAdapter.DeleteCommand = new SqlCommand("", sqlAdapter.SelectCommand.Connection);
                // Same routing as the ODBC branch; on SQL Server this carries messages such as
                // PRINT output.
                sqlAdapter.SelectCommand.Connection.InfoMessage += new SqlInfoMessageEventHandler(sqlInfoMessage);
            }
        }
        /// <summary>
        /// The single string is tried first as a configuration connection-string name and then as a
        /// literal connection string.
        /// </summary>
        public QuickDB(string Connection) { PrepareConnection(Connection, true); }
        public QuickDB(string Connection, bool FromWebConfig) { PrepareConnection(Connection, FromWebConfig); }
        /// <summary>
        /// Builds a SqlClient string using Windows integrated security; the values are concatenated
        /// as given, so a server or database name containing ';' would change the string's meaning.
        /// </summary>
        public QuickDB(string Server, string Database) { PrepareConnection("Server=" + Server + ";Database=" + Database + ";Trusted_Connection=True;", false); }
        /// <summary>
        /// Same as above but with SQL login credentials; these end up in the adapter's connection
        /// string, which ToString returns.
        /// </summary>
        public QuickDB(string Server, string Database, string Username, string Password) { PrepareConnection("Server=" + Server + ";Database=" + Database + ";User Id=" + Username + ";Password=" + Password + ";", false); }
        public QuickDB(DataSet InDataSet)
        {
            dbData = InDataSet;
        }
        public QuickDB(DataTable InDataTable)
        {
            // A null table leaves dbData null, so every getter reports out-of-range until a Set*
            // call creates a DataSet.
            if (InDataTable != null)
            {
                dbData = new DataSet();
                // The table is copied because a DataTable that already belongs to another DataSet
                // cannot be added to a second one; the copy also isolates the caller's table from
                // later edits.
                dbData.Tables.Add(InDataTable.Copy());
            }
        }
        public QuickDB(DataRow InDataRow)
        {
            if (InDataRow != null)
            {
                dbData = new DataSet();
                // Clone copies only the schema, and adding ItemArray puts the row's current values
                // into it, giving a one-row table that the getters read as row 0 of table 0.
                DataTable tbl = InDataRow.Table.Clone();
                tbl.Rows.Add(InDataRow.ItemArray);
                dbData.Tables.Add(tbl);
            }
        }
        ~QuickDB()
        {
            dbData = null;
            sqlAdapter = null;
            odbcAdapter = null;
            LastResult = null;
            _LastException = null;
        }
        /// <summary>
        /// Returns the live connection string, which can include credentials, or a fixed marker
        /// when the instance has no adapter.
        /// </summary>
        public override string ToString()
        {
            if (sqlAdapter == null && odbcAdapter == null)
                return "Off-line DataSet";
            else if (sqlAdapter == null)
                return odbcAdapter.SelectCommand.Connection.ConnectionString;
            else
                return sqlAdapter.SelectCommand.Connection.ConnectionString;
        }
        #endregion

        #region Info Messages
        /// <summary>
        /// Forwards only the message text; the sender passed along is the connection that raised
        /// the event, not this QuickDB.
        /// </summary>
        private void odbcInfoMessage(object sender, OdbcInfoMessageEventArgs e)
        {
            if (_InfoMessage != null)
                _InfoMessage(sender, e.Message);
        }
        /// <summary>
        /// Same forwarding for SqlClient; subscribers attached through InfoMessage after
        /// construction still receive later messages because the handler reads _InfoMessage on each
        /// call.
        /// </summary>
        private void sqlInfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            if (_InfoMessage != null)
                _InfoMessage(sender, e.Message);
        }
        #endregion

        #region Results
        public object GetValue(string Name, object ValIfNull) { return GetValue(Name, ValIfNull, 0, 0); }
        public object GetValue(string Name, object ValIfNull, int RowNumber) { return GetValue(Name, ValIfNull, RowNumber, 0); }
        /// <summary>
        /// Core by-name reader that every typed by-name getter goes through. It never throws for
        /// bad coordinates: it returns ValIfNull and records an IndexOutOfRangeException instead.
        /// </summary>
        public object GetValue(string Name, object ValIfNull, int RowNumber, int TableNumber)
        {
            // Each bound is checked in order before indexing, so a negative TableNumber or
            // RowNumber, a missing table, a short table or an unknown column name all land on the
            // fallback path.
            if (dbData != null && dbData.Tables.Count > TableNumber && TableNumber >= 0 && dbData.Tables[TableNumber].Rows.Count > RowNumber && RowNumber >= 0 && dbData.Tables[TableNumber].Columns.Contains(Name))
            {
                object Result = dbData.Tables[TableNumber].Rows[RowNumber][Name];
                // DBNull becomes ValIfNull; only this successful path updates LastResult, so a
                // miss leaves the previous result in place for pl.
                return LastResult = (Result == DBNull.Value) ? ValIfNull : Result;
            }
            _LastException = new IndexOutOfRangeException("Table[" + TableNumber.ToString() + "].Rows[" + RowNumber.ToString() + "][\"" + Name + "\"] does not exist or is out of range.");
            return ValIfNull;
        }
        public object GetValue(int Index, object ValIfNull) { return GetValue(Index, ValIfNull, 0, 0); }
        public object GetValue(int Index, object ValIfNull, int RowNumber) { return GetValue(Index, ValIfNull, RowNumber, 0); }
        /// <summary>
        /// Same as the by-name reader, but the column is addressed by zero-based ordinal, checked
        /// against Columns.Count.
        /// </summary>
        public object GetValue(int Index, object ValIfNull, int RowNumber, int TableNumber)
        {
            if (dbData != null && dbData.Tables.Count > TableNumber && TableNumber >= 0 && dbData.Tables[TableNumber].Rows.Count > RowNumber && RowNumber >= 0 && dbData.Tables[TableNumber].Columns.Count > Index && Index >= 0)
            {
                object Result = dbData.Tables[TableNumber].Rows[RowNumber][Index];
                return LastResult = (Result == DBNull.Value) ? ValIfNull : Result;
            }
            _LastException = new IndexOutOfRangeException("Table[" + TableNumber.ToString() + "].Row[" + RowNumber.ToString() + "][" + Index.ToString() + "] is out of range.");
            return ValIfNull;
        }
        public string GetString(string Name) { return GetString(Name, _DefaultString, 0, 0); }
        public string GetString(string Name, string ValIfNull) { return GetString(Name, ValIfNull, 0, 0); }
        public string GetString(string Name, int RowNumber) { return GetString(Name, _DefaultString, RowNumber, 0); }
        public string GetString(string Name, string ValIfNull, int RowNumber) { return GetString(Name, ValIfNull, RowNumber, 0); }
        public string GetString(string Name, int RowNumber, int TableNumber) { return GetString(Name, _DefaultString, RowNumber, TableNumber); }
        /// <summary>
        /// GetValue returns ValIfNull both for DBNull and for a miss, so passing null as ValIfNull
        /// is the only way this returns null; otherwise the cell value is turned into text with
        /// ToString.
        /// </summary>
        public string GetString(string Name, string ValIfNull, int RowNumber, int TableNumber)
        {
            object value = GetValue(Name, ValIfNull, RowNumber, TableNumber);
            return (value == null) ? null : value.ToString();
        }
        public string GetString(int Index) { return GetString(Index, _DefaultString, 0, 0); }
        public string GetString(int Index, string ValIfNull) { return GetString(Index, ValIfNull, 0, 0); }
        public string GetString(int Index, int RowNumber) { return GetString(Index, _DefaultString, RowNumber, 0); }
        public string GetString(int Index, string ValIfNull, int RowNumber) { return GetString(Index, ValIfNull, RowNumber, 0); }
        public string GetString(int Index, int RowNumber, int TableNumber) { return GetString(Index, _DefaultString, RowNumber, TableNumber); }
        public string GetString(int Index, string ValIfNull, int RowNumber, int TableNumber)
        {
            object value = GetValue(Index, ValIfNull, RowNumber, TableNumber);
            return (value == null) ? null : value.ToString();
        }
        /// <summary>
        /// Unlike the other typed getters, the GetInt overloads put ValIfNull last, so
        /// GetInt("Qty", 2) reads row 2 rather than using 2 as the default.
        /// </summary>
        public int GetInt(string Name) { return GetInt(Name, 0, 0, _DefaultInt); }
        public int GetInt(string Name, int RowNumber) { return GetInt(Name, RowNumber, 0, _DefaultInt); }
        public int GetInt(string Name, int RowNumber, int TableNumber) { return GetInt(Name, RowNumber, TableNumber, _DefaultInt); }
        /// <summary>
        /// Reads the cell as text and parses it as an integer, falling back to ValIfNull both when
        /// the cell is missing or null and when the text does not parse.
        /// </summary>
        public int GetInt(string Name, int RowNumber, int TableNumber, int ValIfNull)
        {
            int Result;
            // Parsing goes through ToString, so a decimal 3.00 becomes "3.00" and a double 3.5
            // becomes "3.5"; both fail int.TryParse and return ValIfNull, while a bigint 7 or the
            // string "7" returns 7.
            if (int.TryParse(GetValue(Name, ValIfNull, RowNumber, TableNumber).ToString(), out Result))
                return Result;
            return ValIfNull;
        }
        public int GetInt(int Index) { return GetInt(Index, 0, 0, _DefaultInt); }
        public int GetInt(int Index, int RowNumber) { return GetInt(Index, RowNumber, 0, _DefaultInt); }
        public int GetInt(int Index, int RowNumber, int TableNumber) { return GetInt(Index, RowNumber, TableNumber, _DefaultInt); }
        public int GetInt(int Index, int RowNumber, int TableNumber, int ValIfNull)
        {
            int Result;
            if (int.TryParse(GetValue(Index, ValIfNull, RowNumber, TableNumber).ToString(), out Result))
                return Result;
            return ValIfNull;
        }
        public double GetDouble(string Name) { return GetDouble(Name, _DefaultDouble, 0, 0); }
        public double GetDouble(string Name, double ValIfNull) { return GetDouble(Name, ValIfNull, 0, 0); }
        public double GetDouble(string Name, int RowNumber) { return GetDouble(Name, _DefaultDouble, RowNumber, 0); }
        public double GetDouble(string Name, double ValIfNull, int RowNumber) { return GetDouble(Name, ValIfNull, RowNumber, 0); }
        public double GetDouble(string Name, int RowNumber, int TableNumber) { return GetDouble(Name, _DefaultDouble, RowNumber, TableNumber); }
        /// <summary>
        /// Reads the cell as text and parses it as a double; ToString and TryParse both use the
        /// current culture, so numeric cells round-trip, and a decimal 12.50 returns 12.5.
        /// </summary>
        public double GetDouble(string Name, double ValIfNull, int RowNumber, int TableNumber)
        {
            double Result;
            if (double.TryParse(GetValue(Name, ValIfNull, RowNumber, TableNumber).ToString(), out Result))
                return Result;
            return ValIfNull;
        }
        public double GetDouble(int Index) { return GetDouble(Index, _DefaultDouble, 0, 0); }
        public double GetDouble(int Index, double ValIfNull) { return GetDouble(Index, ValIfNull, 0, 0); }
        public double GetDouble(int Index, int RowNumber) { return GetDouble(Index, _DefaultDouble, RowNumber, 0); }
        public double GetDouble(int Index, double ValIfNull, int RowNumber) { return GetDouble(Index, ValIfNull, RowNumber, 0); }
        public double GetDouble(int Index, int RowNumber, int TableNumber) { return GetDouble(Index, _DefaultDouble, RowNumber, TableNumber); }
        public double GetDouble(int Index, double ValIfNull, int RowNumber, int TableNumber)
        {
            double Result;
            if (double.TryParse(GetValue(Index, ValIfNull, RowNumber, TableNumber).ToString(), out Result))
                return Result;
            return ValIfNull;
        }
        public bool GetBool(string Name) { return GetBool(Name, _DefaultBool, 0, 0); }
        public bool GetBool(string Name, bool ValIfNull) { return GetBool(Name, ValIfNull, 0, 0); }
        public bool GetBool(string Name, int RowNumber) { return GetBool(Name, _DefaultBool, RowNumber, 0); }
        public bool GetBool(string Name, bool ValIfNull, int RowNumber) { return GetBool(Name, ValIfNull, RowNumber, 0); }
        public bool GetBool(string Name, int RowNumber, int TableNumber) { return GetBool(Name, _DefaultBool, RowNumber, TableNumber); }
        /// <summary>
        /// Parsed with bool.TryParse, which accepts only "True"/"False" in any letter case, so a
        /// bit column works but an int column holding 1 returns ValIfNull.
        /// </summary>
        public bool GetBool(string Name, bool ValIfNull, int RowNumber, int TableNumber)
        {
            bool Result;
            if (bool.TryParse(GetValue(Name, ValIfNull, RowNumber, TableNumber).ToString(), out Result))
                return Result;
            return ValIfNull;
        }
        public bool GetBool(int Index) { return GetBool(Index, _DefaultBool, 0, 0); }
        public bool GetBool(int Index, bool ValIfNull) { return GetBool(Index, ValIfNull, 0, 0); }
        public bool GetBool(int Index, int RowNumber) { return GetBool(Index, _DefaultBool, RowNumber, 0); }
        public bool GetBool(int Index, bool ValIfNull, int RowNumber) { return GetBool(Index, ValIfNull, RowNumber, 0); }
        public bool GetBool(int Index, int RowNumber, int TableNumber) { return GetBool(Index, _DefaultBool, RowNumber, TableNumber); }
        public bool GetBool(int Index, bool ValIfNull, int RowNumber, int TableNumber)
        {
            bool Result;
            if (bool.TryParse(GetValue(Index, ValIfNull, RowNumber, TableNumber).ToString(), out Result))
                return Result;
            return ValIfNull;
        }
        public DateTime GetDateTime(string Name) { return GetDateTime(Name, _DefaultDateTime, 0, 0); }
        public DateTime GetDateTime(string Name, DateTime ValIfNull) { return GetDateTime(Name, ValIfNull, 0, 0); }
        public DateTime GetDateTime(string Name, int RowNumber) { return GetDateTime(Name, _DefaultDateTime, RowNumber, 0); }
        public DateTime GetDateTime(string Name, DateTime ValIfNull, int RowNumber) { return GetDateTime(Name, ValIfNull, RowNumber, 0); }
        public DateTime GetDateTime(string Name, int RowNumber, int TableNumber) { return GetDateTime(Name, _DefaultDateTime, RowNumber, TableNumber); }
        /// <summary>
        /// Parsed back from the value's default text form under the current culture, so a datetime
        /// cell comes back without its sub-second part, and any text DateTime.TryParse rejects
        /// yields ValIfNull.
        /// </summary>
        public DateTime GetDateTime(string Name, DateTime ValIfNull, int RowNumber, int TableNumber)
        {
            DateTime Result;
            if (DateTime.TryParse(GetValue(Name, ValIfNull, RowNumber, TableNumber).ToString(), out Result))
                return Result;
            return ValIfNull;
        }
        public DateTime GetDateTime(int Index) { return GetDateTime(Index, _DefaultDateTime, 0, 0); }
        public DateTime GetDateTime(int Index, DateTime ValIfNull) { return GetDateTime(Index, ValIfNull, 0, 0); }
        public DateTime GetDateTime(int Index, int RowNumber) { return GetDateTime(Index, _DefaultDateTime, RowNumber, 0); }
        public DateTime GetDateTime(int Index, DateTime ValIfNull, int RowNumber) { return GetDateTime(Index, ValIfNull, RowNumber, 0); }
        public DateTime GetDateTime(int Index, int RowNumber, int TableNumber) { return GetDateTime(Index, _DefaultDateTime, RowNumber, TableNumber); }
        public DateTime GetDateTime(int Index, DateTime ValIfNull, int RowNumber, int TableNumber)
        {
            DateTime Result;
            if (DateTime.TryParse(GetValue(Index, ValIfNull, RowNumber, TableNumber).ToString(), out Result))
                return Result;
            return ValIfNull;
        }
        public double GetSum(string Name) { return GetSum(Name, 0); }
        public double GetSum(string Name, int TableNumber)
        {
            if (dbData != null && dbData.Tables.Count > TableNumber && TableNumber >= 0 && dbData.Tables[TableNumber].Columns.Contains(Name))
            {
                double Sum = 0;
                foreach (DataRow Row in dbData.Tables[TableNumber].Rows)
                {
                    try
                    {
                        // A cell that fails conversion, such as DBNull or text like "n/a", throws
                        // here; the catch records it and skips the row, so cells 2, DBNull and 3
                        // sum to 5 with LastException set.
                        Sum += Convert.ToDouble(Row[Name]);
                    }
                    catch (Exception e)
                    {
                        _LastException = e;
                    }
                }
                // The total becomes LastResult, so pl can follow it directly, e.g. a sum of 1
                // gives the singular.
                return (double)(LastResult = Sum);
            }
            else
            {
                _LastException = new IndexOutOfRangeException("Table[" + TableNumber.ToString() + "].Columns[\"" + Name + "\"] does not exist or is out of range.");
                // A missing table or column returns -1 (widened to -1.0) and stores -1 as
                // LastResult, so a real sum of -1 can only be told apart through LastException.
                return (int)(LastResult = -1);
            }
        }
        public DataRow GetRow() { return GetRow(0, 0); }
        public DataRow GetRow(int RowNumber) { return GetRow(RowNumber, 0); }
        /// <summary>
        /// Returns the live row, not a copy, so edits to it change the instance's data; null means
        /// out of range, with the reason in LastException.
        /// </summary>
        public DataRow GetRow(int RowNumber, int TableNumber)
        {
            if (dbData != null && dbData.Tables.Count > TableNumber && TableNumber >= 0 && dbData.Tables[TableNumber].Rows.Count > RowNumber && RowNumber >= 0)
                return dbData.Tables[TableNumber].Rows[RowNumber];
            _LastException = new IndexOutOfRangeException("RowNumber " + RowNumber.ToString() + " in TableNumber " + TableNumber.ToString() + " is out of range.");
            return null;
        }
        public DataTable GetTable() { return GetTable(0); }
        /// <summary>
        /// Returns the live table by position; the caller's edits change the instance's data.
        /// </summary>
        public DataTable GetTable(int TableNumber)
        {
            if (dbData != null && dbData.Tables.Count > TableNumber && TableNumber >= 0)
                return dbData.Tables[TableNumber];
            _LastException = new IndexOutOfRangeException("TableNumber " + TableNumber.ToString() + " is out of range.");
            return null;
        }
        /// <summary>
        /// Same lookup by table name through DataTableCollection.Contains; null and a recorded
        /// exception when no table has that name.
        /// </summary>
        public DataTable GetTable(string TableName)
        {
            if (dbData != null && dbData.Tables.Contains(TableName))
                return dbData.Tables[TableName];
            _LastException = new IndexOutOfRangeException("Table \"" + TableName + "\" does not exist.");
            return null;
        }
        /// <summary>
        /// Returns the internal DataSet itself, which may be null, whereas Select returns a copy.
        /// </summary>
        public DataSet GetDataSet() { return dbData; }
        /// <summary>
        /// Counts tables and stores the count in LastResult; a null DataSet counts as zero without
        /// recording an error.
        /// </summary>
        public int TableCount()
        {
            if (dbData != null)
                return (int)(LastResult = dbData.Tables.Count);
            return (int)(LastResult = 0);
        }
        public int RowCount() { return RowCount(0); }
        /// <summary>
        /// Row count of one table, also stored in LastResult; an invalid TableNumber returns 0 but
        /// also records an exception, which then makes HasResult false until cleared.
        /// </summary>
        public int RowCount(int TableNumber)
        {
            if (dbData != null && dbData.Tables.Count > TableNumber && TableNumber >= 0)
                return (int)(LastResult = dbData.Tables[TableNumber].Rows.Count);
            _LastException = new IndexOutOfRangeException("TableNumber " + TableNumber.ToString() + " is out of range.");
            return (int)(LastResult = 0);
        }
        public int RowCount(string TableName)
        {
            if (dbData != null && dbData.Tables.Contains(TableName))
                return (int)(LastResult = dbData.Tables[TableName].Rows.Count);
            _LastException = new IndexOutOfRangeException("Table \"" + TableName + "\" does not exist.");
            return (int)(LastResult = 0);
        }
        public string GetColumnName(int Index) { return GetColumnName(Index, 0); }
        /// <summary>
        /// Returns the column name at an ordinal, or an empty string with a recorded exception when
        /// the table or ordinal is out of range.
        /// </summary>
        public string GetColumnName(int Index, int TableNumber)
        {
            if (dbData != null && dbData.Tables.Count > TableNumber && TableNumber >= 0 && dbData.Tables[TableNumber].Columns.Count > Index && Index >= 0)
                return dbData.Tables[TableNumber].Columns[Index].ColumnName;
            _LastException = new IndexOutOfRangeException("Column Index " + Index.ToString() + " in Table " + TableNumber.ToString() + " is out of range.");
            return string.Empty;
        }
        public string GetColumnName(int Index, string TableName)
        {
            if (dbData != null && dbData.Tables.Contains(TableName) && dbData.Tables[TableName].Columns.Count > Index && Index >= 0)
                return dbData.Tables[TableName].Columns[Index].ColumnName;
            _LastException = new IndexOutOfRangeException("Column Index " + Index.ToString() + " in Table \"" + TableName + "\" is out of range.");
            return string.Empty;
        }
        /// <summary>
        /// Table name by position; on a miss returns empty text rather than null, so callers that
        /// need to tell failure apart must check LastException.
        /// </summary>
        public string GetTableName(int TableNumber)
        {
            if (dbData != null && dbData.Tables.Count > TableNumber && TableNumber >= 0)
                return dbData.Tables[TableNumber].TableName;
            _LastException = new IndexOutOfRangeException("Table Index " + TableNumber.ToString() + " is out of range.");
            return string.Empty;
        }
        public void SetValue(object Value, string Name) { SetValue(Value, Name, 0, 0); }
        public void SetValue(object Value, string Name, int RowNumber) { SetValue(Value, Name, RowNumber, 0); }
        /// <summary>
        /// Writes one cell by column name, growing the structure as needed: it creates the DataSet,
        /// appends a table, adds a column or appends a row whenever the requested one is missing.
        /// </summary>
        public void SetValue(object Value, string Name, int RowNumber, int TableNumber)
        {
            if (dbData == null)
                dbData = new DataSet();
            DataTable tbl;
            // An out-of-range TableNumber does not create a table at that index; it appends one,
            // so with one table present SetValue(v, "A", 0, 5) writes into the new table at index
            // 1.
            if (dbData.Tables.Count <= TableNumber || TableNumber < 0)
                tbl = dbData.Tables.Add();
            else
                tbl = dbData.Tables[TableNumber];
            // New columns are added with the default string type, so SetValue(5, "Qty") on a fresh
            // table stores "5", and GetInt must parse it back.
            if (!tbl.Columns.Contains(Name))
                tbl.Columns.Add(Name);
            DataRow row;
            // Likewise a missing row is appended at the end: in a table with 2 rows, RowNumber 10
            // writes into a new row 2, and the other columns of that row hold DBNull.
            if (tbl.Rows.Count <= RowNumber || RowNumber < 0)
                tbl.Rows.Add(row = tbl.NewRow());
            else
                row = tbl.Rows[RowNumber];
            row[Name] = Value;
        }
        /// <summary>
        /// Same growth rules, but the table is found or created by name; a new table is appended
        /// and given that name.
        /// </summary>
        public void SetValue(object Value, string Name, int RowNumber, string TableName)
        {
            if (dbData == null)
                dbData = new DataSet();
            DataTable tbl;
            if (!dbData.Tables.Contains(TableName))
            {
                tbl = dbData.Tables.Add();
                tbl.TableName = TableName;
            }
            else
                tbl = dbData.Tables[TableName];
            if (!tbl.Columns.Contains(Name))
                tbl.Columns.Add(Name);
            DataRow row;
            if (tbl.Rows.Count <= RowNumber || RowNumber < 0)
                tbl.Rows.Add(row = tbl.NewRow());
            else
                row = tbl.Rows[RowNumber];
            row[Name] = Value;
        }
        public void SetValue(object Value, int Index) { SetValue(Value, Index, 0, 0); }
        public void SetValue(object Value, int Index, int RowNumber) { SetValue(Value, Index, RowNumber, 0); }
        /// <summary>
        /// Writes a cell by ordinal, adding unnamed default columns until the ordinal exists.
        /// </summary>
        public void SetValue(object Value, int Index, int RowNumber, int TableNumber)
        {
            if (dbData == null)
                dbData = new DataSet();
            DataTable tbl;
            if (dbData.Tables.Count <= TableNumber || TableNumber < 0)
                tbl = dbData.Tables.Add();
            else
                tbl = dbData.Tables[TableNumber];
            if (Index < 0)
                tbl.Columns.Add();
            // Pads the schema up to the ordinal: a table with 1 column and Index 3 gains 3 new
            // string columns so that Count becomes 4 and column 3 exists.
            while (tbl.Columns.Count <= Index)
                tbl.Columns.Add();
            DataRow row;
            if (tbl.Rows.Count <= RowNumber || RowNumber < 0)
                tbl.Rows.Add(row = tbl.NewRow());
            else
                row = tbl.Rows[RowNumber];
            row[Index] = Value;
        }
        /// <summary>
        /// Ordinal write into a table found or created by name; the padding and row-append rules
        /// match the numbered overload.
        /// </summary>
        public void SetValue(object Value, int Index, int RowNumber, string TableName)
        {
            if (dbData == null)
                dbData = new DataSet();
            DataTable tbl;
            if (!dbData.Tables.Contains(TableName))
            {
                tbl = dbData.Tables.Add();
                tbl.TableName = TableName;
            }
            else
                tbl = dbData.Tables[TableName];
            if (Index < 0)
                tbl.Columns.Add();
            while (tbl.Columns.Count <= Index)
                tbl.Columns.Add();
            DataRow row;
            if (tbl.Rows.Count <= RowNumber || RowNumber < 0)
                tbl.Rows.Add(row = tbl.NewRow());
            else
                row = tbl.Rows[RowNumber];
            row[Index] = Value;
        }
        public void SetRow(DataRow NewRow, int RowNumber) { SetRow(NewRow, RowNumber, 0); }
        /// <summary>
        /// Copies a row's values into a table, appending or overwriting by position. A newly
        /// created table takes its column names and types from NewRow's own table.
        /// </summary>
        public void SetRow(DataRow NewRow, int RowNumber, int TableNumber)
        {
            if (dbData == null)
                dbData = new DataSet();
            DataTable tbl;
            // As with SetValue, a missing table is appended rather than placed at TableNumber.
            if (dbData.Tables.Count <= TableNumber || TableNumber < 0)
            {
                tbl = dbData.Tables.Add();
                foreach (DataColumn col in NewRow.Table.Columns)
                    tbl.Columns.Add(col.ColumnName, col.DataType);
            }
            else
                tbl = dbData.Tables[TableNumber];
            try
            {
                // An out-of-range RowNumber appends; otherwise the existing row's values are
                // replaced in column order, so the target table must have a compatible column
                // count and types.
                if (tbl.Rows.Count <= RowNumber || RowNumber < 0)
                    tbl.Rows.Add(NewRow.ItemArray);
                else
                    tbl.Rows[RowNumber].ItemArray = (object[])NewRow.ItemArray.Clone();
            }
            catch (Exception e)
            {
                _LastException = e;
            }
        }
        /// <summary>
        /// Same as the numbered overload but keyed by table name, with a new table created under
        /// that name and with NewRow's schema.
        /// </summary>
        public void SetRow(DataRow NewRow, int RowNumber, string TableName)
        {
            if (dbData == null)
                dbData = new DataSet();
            DataTable tbl;
            if (!dbData.Tables.Contains(TableName))
            {
                tbl = dbData.Tables.Add();
                tbl.TableName = TableName;
                foreach (DataColumn col in NewRow.Table.Columns)
                    tbl.Columns.Add(col.ColumnName, col.DataType);
            }
            else
                tbl = dbData.Tables[TableName];
            try
            {
                if (tbl.Rows.Count <= RowNumber || RowNumber < 0)
                    tbl.Rows.Add(NewRow.ItemArray);
                else
                    tbl.Rows[RowNumber].ItemArray = (object[])NewRow.ItemArray.Clone();
            }
            catch (Exception e)
            {
                _LastException = e;
            }
        }
        public void SetTable(DataTable NewTable) { SetTable(NewTable, 0); }
        /// <summary>
        /// Puts a whole table into the DataSet, replacing the table at TableNumber when it exists
        /// or appending otherwise; NewTable must not already belong to another DataSet, or the Add
        /// call throws.
        /// </summary>
        public void SetTable(DataTable NewTable, int TableNumber)
        {
            if (dbData == null)
                dbData = new DataSet();
            if (dbData.Tables.Count <= TableNumber || TableNumber < 0)
                dbData.Tables.Add(NewTable);
            else
            {
                dbData.Tables.RemoveAt(TableNumber);
                dbData.Tables.Add(NewTable);
                // DataTableCollection has no Insert: the tables after TableNumber move behind NewTable (tables in relations can't move)
                while (dbData.Relations.Count == 0 && dbData.Tables.IndexOf(NewTable) > TableNumber)
                {
                    // Worked case: tables [A, B, C] with SetTable(X, 1) removes B to get [A, C],
                    // adds X to get [A, C, X], then moves C to the end to get [A, X, C] and stops
                    // once X sits at index 1.
                    DataTable Next = dbData.Tables[TableNumber];
                    dbData.Tables.Remove(Next);
                    dbData.Tables.Add(Next);
                }
            }
        }
        /// <summary>
        /// Replaces or adds a table by name. A replacement is appended at the end, so the table's
        /// position can change.
        /// </summary>
        public void SetTable(DataTable NewTable, string TableName)
        {
            if (dbData == null)
                dbData = new DataSet();
            // Renames the incoming table before the lookup, so the caller's DataTable object is
            // modified too.
            NewTable.TableName = TableName;
            if (!dbData.Tables.Contains(TableName))
                dbData.Tables.Add(NewTable);
            else
            {
                dbData.Tables.Remove(TableName);
                dbData.Tables.Add(NewTable);
            }
        }
        public void SetColumnName(string Name, int Index) { SetColumnName(Name, Index, 0); }
        /// <summary>
        /// Renames the column at an ordinal, or appends a new string column with that name when the
        /// ordinal does not exist; a name already used in the table throws DuplicateNameException,
        /// which is not caught here.
        /// </summary>
        public void SetColumnName(string Name, int Index, int TableNumber)
        {
            if (dbData == null)
                dbData = new DataSet();
            DataTable tbl;
            if (dbData.Tables.Count <= TableNumber || TableNumber < 0)
                tbl = dbData.Tables.Add();
            else
                tbl = dbData.Tables[TableNumber];
            if (tbl.Columns.Count <= Index || Index < 0)
                tbl.Columns.Add(Name);
            else
                tbl.Columns[Index].ColumnName = Name;
        }
        /// <summary>
        /// Same as above, but a missing table is created under the given name rather than appended
        /// unnamed.
        /// </summary>
        public void SetColumnName(string Name, int Index, string TableName)
        {
            if (dbData == null)
                dbData = new DataSet();
            DataTable tbl;
            if (!dbData.Tables.Contains(TableName))
                tbl = dbData.Tables.Add(TableName);
            else
                tbl = dbData.Tables[TableName];
            if (tbl.Columns.Count <= Index || Index < 0)
                tbl.Columns.Add(Name);
            else
                tbl.Columns[Index].ColumnName = Name;
        }
        /// <summary>
        /// Renames a table by position; an out-of-range position appends a new empty table with
        /// that name instead.
        /// </summary>
        public void SetTableName(string Name, int TableNumber)
        {
            if (dbData == null)
                dbData = new DataSet();
            if (dbData.Tables.Count <= TableNumber || TableNumber < 0)
                dbData.Tables.Add(Name);
            else
                dbData.Tables[TableNumber].TableName = Name;
        }
        /// <summary>
        /// The RemoveColumn overloads silently do nothing when the table or column is missing and,
        /// unlike the getters, record no exception.
        /// </summary>
        public void RemoveColumn(int Index, int TableNumber)
        {
            if (dbData != null && dbData.Tables.Count > TableNumber && TableNumber >= 0 && dbData.Tables[TableNumber].Columns.Count > Index && Index >= 0)
                dbData.Tables[TableNumber].Columns.RemoveAt(Index);
        }
        public void RemoveColumn(string ColName, int TableNumber)
        {
            if (dbData != null && dbData.Tables.Count > TableNumber && TableNumber >= 0 && dbData.Tables[TableNumber].Columns.Contains(ColName))
                dbData.Tables[TableNumber].Columns.Remove(ColName);
        }
        public void RemoveColumn(int Index, string TableName)
        {
            if (dbData != null && dbData.Tables.Contains(TableName) && dbData.Tables[TableName].Columns.Count > Index && Index >= 0)
                dbData.Tables[TableName].Columns.RemoveAt(Index);
        }
        public void RemoveColumn(string ColName, string TableName)
        {
            if (dbData != null && dbData.Tables.Contains(TableName) && dbData.Tables[TableName].Columns.Contains(ColName))
                dbData.Tables[TableName].Columns.Remove(ColName);
        }
        #endregion

        #region SQL_DML_Or_Stored_Procedures
        /// <summary>
        /// Chooses the command type by a single test: any space means SQL text, so "SELECT * FROM
        /// Users" runs as text and "GetUsers" runs as a stored procedure name; a procedure name
        /// containing a space would be sent as text.
        /// </summary>
        public DataSet Select(string SqlStatement)
        {
            if (SqlStatement.ToUpper().Contains(" "))
                return Select(SqlStatement, CmdType.Text); //SQL Statement
            else
                return Select(SqlStatement, CmdType.StoredProcedure); //Stored Procedure
        }
        /// <summary>
        /// Runs a query into a fresh DataSet and returns a copy of it; the internal DataSet is kept
        /// for the Get* readers. With no adapter it returns the current dbData itself, which may be
        /// null.
        /// </summary>
        public DataSet Select(string SqlStatement, CmdType SqlCommandType)
        {
            if (sqlAdapter != null)
            {
                dbData = new DataSet();
                sqlAdapter.SelectCommand.CommandText = SqlStatement;
                // CmdType is cast straight to CommandType, so the conversion relies on the two
                // enums sharing numeric values.
                sqlAdapter.SelectCommand.CommandType = (CommandType)SqlCommandType;
                try
                {
                    // Fill opens and closes the connection itself; each result set becomes a
                    // table, in order, so a procedure returning two sets is read with TableNumber
                    // 0 and 1.
                    sqlAdapter.Fill(dbData);
                }
                catch (Exception e)
                {
                    // On failure dbData stays as the new, empty DataSet, so the readers return
                    // their defaults rather than data from the previous Select.
                    _LastException = e;
                }
                // Parameters live only for one statement; call SetSelectParameter again before
                // each Select that needs them.
                sqlAdapter.SelectCommand.Parameters.Clear();
            }
            else if (odbcAdapter != null)
            {
                dbData = new DataSet();
                odbcAdapter.SelectCommand.CommandText = SqlStatement;
                odbcAdapter.SelectCommand.CommandType = (CommandType)SqlCommandType;
                try
                {
                    odbcAdapter.Fill(dbData);
                }
                catch (Exception e)
                {
                    _LastException = e;
                }
                odbcAdapter.SelectCommand.Parameters.Clear();
            }
            else
                return dbData;
            // The copy lets the caller change the returned data without touching what GetValue and
            // friends read.
            return dbData.Copy();
        }
        /// <summary>
        /// Adds or updates one parameter on the select command for the next Select only; it is
        /// ignored when the instance has no adapter.
        /// </summary>
        public void SetSelectParameter(string Name, object Value)
        {
            if (sqlAdapter != null)
                SetParameter(sqlAdapter.SelectCommand, Name, Value);
            else if (odbcAdapter != null)
                SetParameter(odbcAdapter.SelectCommand, Name, Value);
        }
        /// <summary>
        /// Same space-based choice between SQL text and stored procedure as Select.
        /// </summary>
        public int Insert(string SqlStatement)
        {
            if (SqlStatement.ToUpper().Contains(" "))
                return Insert(SqlStatement, CmdType.Text); //SQL Statement
            else
                return Insert(SqlStatement, CmdType.StoredProcedure); //Stored Procedure
        }
        /// <summary>
        /// Runs the insert command and returns the affected-row count; -1 comes back either when
        /// there is no adapter or when ExecuteCommand caught an exception.
        /// </summary>
        public int Insert(string SqlStatement, CmdType SqlCommandType)
        {
            if (sqlAdapter != null)
            {
                sqlAdapter.InsertCommand.CommandText = SqlStatement;
                sqlAdapter.InsertCommand.CommandType = (CommandType)SqlCommandType;
                // The count is also stored in LastResult, so pl("row", "rows") can follow an
                // insert.
                LastResult = ExecuteCommand(sqlAdapter.InsertCommand);
                sqlAdapter.InsertCommand.Parameters.Clear();
            }
            else if (odbcAdapter != null)
            {
                odbcAdapter.InsertCommand.CommandText = SqlStatement;
                odbcAdapter.InsertCommand.CommandType = (CommandType)SqlCommandType;
                LastResult = ExecuteCommand(odbcAdapter.InsertCommand);
                odbcAdapter.InsertCommand.Parameters.Clear();
            }
            else
                return -1;
            return (int)LastResult;
        }
        /// <summary>
        /// Queues a parameter on the insert command for the next Insert call only.
        /// </summary>
        public void SetInsertParameter(string Name, object Value)
        {
            if (sqlAdapter != null)
                SetParameter(sqlAdapter.InsertCommand, Name, Value);
            else if (odbcAdapter != null)
                SetParameter(odbcAdapter.InsertCommand, Name, Value);
        }
        /// <summary>
        /// Same space-based choice as Select.
        /// </summary>
        public int Update(string SqlStatement)
        {
            if (SqlStatement.ToUpper().Contains(" "))
                return Update(SqlStatement, CmdType.Text); //SQL Statement
            else
                return Update(SqlStatement, CmdType.StoredProcedure); //Stored Procedure
        }
        /// <summary>
        /// Same flow as Insert, but on the update command; the return is the affected-row count or
        /// -1.
        /// </summary>
        public int Update(string SqlStatement, CmdType SqlCommandType)
        {
            if (sqlAdapter != null)
            {
                sqlAdapter.UpdateCommand.CommandText = SqlStatement;
                sqlAdapter.UpdateCommand.CommandType = (CommandType)SqlCommandType;
                LastResult = ExecuteCommand(sqlAdapter.UpdateCommand);
                sqlAdapter.UpdateCommand.Parameters.Clear();
            }
            else if (odbcAdapter != null)
            {
                odbcAdapter.UpdateCommand.CommandText = SqlStatement;
                odbcAdapter.UpdateCommand.CommandType = (CommandType)SqlCommandType;
                LastResult = ExecuteCommand(odbcAdapter.UpdateCommand);
                odbcAdapter.UpdateCommand.Parameters.Clear();
            }
            else
                return -1;
            return (int)LastResult;
        }
        /// <summary>
        /// Writes into the update command's parameter list, which Execute also uses.
        /// </summary>
        public void SetUpdateParameter(string Name, object Value)
        {
            if (sqlAdapter != null)
                SetParameter(sqlAdapter.UpdateCommand, Name, Value);
            else if (odbcAdapter != null)
                SetParameter(odbcAdapter.UpdateCommand, Name, Value);
        }
        /// <summary>
        /// Same space-based choice as Select.
        /// </summary>
        public int Delete(string SqlStatement)
        {
            if (SqlStatement.ToUpper().Contains(" "))
                return Delete(SqlStatement, CmdType.Text);//SQL Statement
            else
                return Delete(SqlStatement, CmdType.StoredProcedure); //Stored Procedure
        }
        /// <summary>
        /// Same flow as Insert, but on the delete command.
        /// </summary>
        public int Delete(string SqlStatement, CmdType SqlCommandType)
        {
            if (sqlAdapter != null)
            {
                sqlAdapter.DeleteCommand.CommandText = SqlStatement;
                sqlAdapter.DeleteCommand.CommandType = (CommandType)SqlCommandType;
                LastResult = ExecuteCommand(sqlAdapter.DeleteCommand);
                sqlAdapter.DeleteCommand.Parameters.Clear();
            }
            else if (odbcAdapter != null)
            {
                odbcAdapter.DeleteCommand.CommandText = SqlStatement;
                odbcAdapter.DeleteCommand.CommandType = (CommandType)SqlCommandType;
                LastResult = ExecuteCommand(odbcAdapter.DeleteCommand);
                odbcAdapter.DeleteCommand.Parameters.Clear();
            }
            else
                return -1;
            return (int)LastResult;
        }
        /// <summary>
        /// Queues a parameter on the delete command for the next Delete call only.
        /// </summary>
        public void SetDeleteParameter(string Name, object Value)
        {
            if (sqlAdapter != null)
                SetParameter(sqlAdapter.DeleteCommand, Name, Value);
            else if (odbcAdapter != null)
                SetParameter(odbcAdapter.DeleteCommand, Name, Value);
        }
        /// <summary>
        /// Same space-based choice as Select.
        /// </summary>
        public void Execute(string SqlStatement)
        {
            if (SqlStatement.ToUpper().Contains(" "))
                Execute(SqlStatement, CmdType.Text); //SQL Statement
            else
                Execute(SqlStatement, CmdType.StoredProcedure); //Stored Procedure
        }
        /// <summary>
        /// Runs a statement for its effect only: it reuses the update command, discards the row
        /// count and leaves LastResult unchanged, so failure shows only through LastException.
        /// </summary>
        public void Execute(string SqlStatement, CmdType SqlCommandType)
        {
            if (sqlAdapter != null)
            {
                sqlAdapter.UpdateCommand.CommandText = SqlStatement;
                sqlAdapter.UpdateCommand.CommandType = (CommandType)SqlCommandType;
                ExecuteCommand(sqlAdapter.UpdateCommand);
                sqlAdapter.UpdateCommand.Parameters.Clear();
            }
            else if (odbcAdapter != null)
            {
                odbcAdapter.UpdateCommand.CommandText = SqlStatement;
                odbcAdapter.UpdateCommand.CommandType = (CommandType)SqlCommandType;
                ExecuteCommand(odbcAdapter.UpdateCommand);
                odbcAdapter.UpdateCommand.Parameters.Clear();
            }
        }
        /// <summary>
        /// Targets the same update command as SetUpdateParameter, so the two methods fill one
        /// shared parameter list.
        /// </summary>
        public void SetExecuteParameter(string Name, object Value)
        {
            if (sqlAdapter != null)
                SetParameter(sqlAdapter.UpdateCommand, Name, Value);
            else if (odbcAdapter != null)
                SetParameter(odbcAdapter.UpdateCommand, Name, Value);
        }
        #endregion

        #region SQL_Command_Parameters
        /// <summary>
        /// Adds a named parameter or overwrites the value of an existing one. The SqlParameter type
        /// is inferred from the value at execution.
        /// </summary>
        private void SetParameter(SqlCommand Command, string Name, object Value)
        {
            // A null value is sent as SQL NULL; ADO.NET would otherwise treat a parameter with a
            // null value as not supplied.
            if (Value == null)
                Value = DBNull.Value;
            // Setting the same name twice before one execution keeps a single parameter with the
            // last value.
            if (Command.Parameters.IndexOf(Name) == -1)
                Command.Parameters.Add(new SqlParameter(Name, Value));
            else
                Command.Parameters[Name].Value = Value;
        }
        /// <summary>
        /// ODBC counterpart; ODBC binds parameters by position, so for text commands the order of
        /// Set*Parameter calls must match the '?' markers.
        /// </summary>
        private void SetParameter(OdbcCommand Command, string Name, object Value)
        {
            if (Value == null)
                Value = DBNull.Value;
            if (Command.Parameters.IndexOf(Name) == -1)
                Command.Parameters.Add(new OdbcParameter(Name, Value));
            else
                Command.Parameters[Name].Value = Value;
        }
        #endregion

        #region SQL_Command_Execution
        /// <summary>
        /// Opens the shared connection, runs the command and always closes it in finally; any
        /// exception is recorded and the result stays -1.
        /// </summary>
        private int ExecuteCommand(SqlCommand Command)
        {
            int Value = -1;
            try
            {
                Command.Connection.Open();
                Value = Command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                _LastException = e;
            }
            finally
            {
                Command.Connection.Close();
            }
            return Value;
        }
        /// <summary>
        /// ODBC counterpart with the same open, run, record and close sequence.
        /// </summary>
        private int ExecuteCommand(OdbcCommand Command)
        {
            int Value = -1;
            try
            {
                Command.Connection.Open();
                Value = Command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                _LastException = e;
            }
            finally
            {
                Command.Connection.Close();
            }
            return Value;
        }
        #endregion

        #region SqlBulkCopy
        /// <summary>
        /// Bulk-copies a local table to the named server table, preferring a local table with the
        /// same name and otherwise using table 0; with local tables [Orders, Lines],
        /// Import("Lines") sends Lines and Import("Items") sends Orders.
        /// </summary>
        public void Import(string SQLTableName)
        {
            if (dbData != null && dbData.Tables.Count > 0)
            {
                if (dbData.Tables.Contains(SQLTableName))
                    Import(SQLTableName, dbData.Tables[SQLTableName]);
                else
                    Import(SQLTableName, dbData.Tables[0]);
            }
        }
        /// <summary>
        /// Chooses the local table by position; an invalid position does nothing and records
        /// nothing.
        /// </summary>
        public void Import(string SQLTableName, int TableNumber)
        {
            if (dbData != null && dbData.Tables.Count > TableNumber && TableNumber >= 0)
                Import(SQLTableName, dbData.Tables[TableNumber]);
        }
        /// <summary>
        /// Chooses the local table by name; a missing name does nothing and records nothing.
        /// </summary>
        public void Import(string SQLTableName, string TableName)
        {
            if (dbData != null && dbData.Tables.Contains(TableName))
                Import(SQLTableName, dbData.Tables[TableName]);
        }
        /// <summary>
        /// Streams a DataTable into a server table through SqlBulkCopy, using the connection string
        /// of whichever adapter exists; an offline instance does nothing.
        /// </summary>
        public void Import(string SQLTableName, DataTable dbTable)
        {
            string Connection = string.Empty;
            if (sqlAdapter != null)
                Connection = sqlConnectionString;
            else if (odbcAdapter != null)
                Connection = odbcAdapter.SelectCommand.Connection.ConnectionString;
            if (!string.IsNullOrEmpty(Connection))
                try
                {
                    // KeepIdentity writes the source's identity values instead of letting the
                    // server generate new ones.
                    SqlBulkCopy bulkcopy = new SqlBulkCopy(Connection, SqlBulkCopyOptions.KeepIdentity);
                    foreach (DataColumn col in dbTable.Columns)
                        bulkcopy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                    // Allows up to 600 seconds for the copy, independently of the Timeout
                    // property.
                    bulkcopy.BulkCopyTimeout = 600;
                    bulkcopy.DestinationTableName = SQLTableName;
                    bulkcopy.WriteToServer(dbTable);
                }
                catch (Exception e)
                {
                    _LastException = e;
                }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Read-only view of the sticky error slot; GetLastException returns the same value.
        /// </summary>
        public Exception LastException { get { return _LastException; } }
        /// <summary>
        /// Changing a default affects only later calls to the getter overloads that take no
        /// ValIfNull.
        /// </summary>
        public string DefaultString { get { return _DefaultString; } set { _DefaultString = value; } }
        public int DefaultInt { get { return _DefaultInt; } set { _DefaultInt = value; } }
        public double DefaultDouble { get { return _DefaultDouble; } set { _DefaultDouble = value; } }
        public bool DefaultBool { get { return _DefaultBool; } set { _DefaultBool = value; } }
        public DateTime DefaultDateTime { get { return _DefaultDateTime; } set { _DefaultDateTime = value; } }
        /// <summary>
        /// Reads the select command's timeout in seconds, or 0 with no adapter; setting it applies
        /// to all four commands so every statement kind gets the same limit.
        /// </summary>
        public int Timeout
        {
            get
            {
                if (sqlAdapter != null) return sqlAdapter.SelectCommand.CommandTimeout;
                else if (odbcAdapter != null) return odbcAdapter.SelectCommand.CommandTimeout;
                return 0;
            }
            set
            {
                if (sqlAdapter != null)
                { sqlAdapter.InsertCommand.CommandTimeout = sqlAdapter.DeleteCommand.CommandTimeout = sqlAdapter.UpdateCommand.CommandTimeout = sqlAdapter.SelectCommand.CommandTimeout = value; }
                else if (odbcAdapter != null)
                { odbcAdapter.InsertCommand.CommandTimeout = odbcAdapter.DeleteCommand.CommandTimeout = odbcAdapter.UpdateCommand.CommandTimeout = odbcAdapter.SelectCommand.CommandTimeout = value; }
            }
        }
        #endregion

        #region Info Events
        /// <summary>
        /// Backing event that the ODBC and SqlClient message handlers raise; the public event only
        /// adds and removes handlers here.
        /// </summary>
        private event EventHandler<string> _InfoMessage;
        public event EventHandler<string> InfoMessage { add { _InfoMessage += value; } remove { _InfoMessage -= value; } }
        #endregion

        #region Functions
        /// <summary>
        /// Chooses a word from the last recorded result, e.g. after Delete returns 3, pl("row",
        /// "rows") gives "rows".
        /// </summary>
        public string pl(string Singular, string Plural)
        {
            try
            {
                return pl(Convert.ToDouble(LastResult), Singular, Plural);
            }
            catch (Exception e)
            {
                _LastException = e;
                return Plural;
            }
        }
        #endregion

        #region Exposed_Validation
        public Exception GetLastException() { return _LastException; }
        public bool HasErrors() { return _LastException != null; }
        /// <summary>
        /// Requires no recorded error and at least one row in table 0; the RowCount call can itself
        /// record an error when table 0 does not exist.
        /// </summary>
        public bool HasResult() { return (_LastException == null && RowCount(0) > 0); }
        public bool HasResult(int TableNumber) { return (_LastException == null && RowCount(TableNumber) > 0); }
        /// <summary>
        /// The only way to reset the error slot; call it before a sequence whose outcome HasErrors
        /// or HasResult should reflect.
        /// </summary>
        public void ClearLastException() { _LastException = null; }
        #endregion

        #region Static_Functions
        /// <summary>
        /// Exact comparison with 1: 1.0 gives the singular, while 0, 2 and 0.5 give the plural.
        /// </summary>
        public static string pl(double Value, string Singular, string Plural)
        {
            if (Value == 1)
                return Singular;
            else
                return Plural;
        }
        /// <summary>
        /// Uses a fixed salt string built into the class, so the same input always yields the same
        /// hash.
        /// </summary>
        public static string GetHash(string str) { return GetHash(str, "SALT_PLACEHOLDER"); }
        /// <summary>
        /// Returns the SHA-1 digest of str followed by salt as 40 uppercase hex characters.
        /// </summary>
        public static string GetHash(string str, string salt)
        {
            System.Security.Cryptography.SHA1CryptoServiceProvider sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            // Encoding.ASCII replaces each character outside ASCII with '?' before hashing.
            sha1.ComputeHash(System.Text.Encoding.ASCII.GetBytes(str + salt));
            System.Text.StringBuilder hashString = new System.Text.StringBuilder();
            // Each byte becomes two lowercase hex digits, which the final ToUpper turns into
            // uppercase.
            foreach (byte x in sha1.Hash)
                hashString.Append(string.Format("{0:x2}", x));
            return hashString.ToString().ToUpper();
        }
        /// <summary>
        /// Splits a camel- or Pascal-case word into space-separated words by comparing each
        /// character with its uppercase form, so digits and symbols count as capitals.
        /// </summary>
        public static string FromCamel(string str)
        {
            string upper = str.ToUpper();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            bool joinCapital = true;
            for (int i = 0; i < str.Length; i++)
            {
                // A space goes before a capital only when the previous character did not set
                // joinCapital, so runs of capitals stay together: "HTMLPage" stays "HTMLPage" and
                // "Page2" becomes "Page 2".
                if (str[i] == upper[i] && !joinCapital)
                    sb.Append(' ');
                sb.Append(str[i]);
                // 'A' and 'I' do not join a following capital, so single-letter words split off:
                // "IAmHere" becomes "I Am Here", while "UserID" becomes "User I D".
                joinCapital = (str[i] == upper[i] && str[i] != 'A' && str[i] != 'I');
            }
            return sb.ToString().Trim();
        }
        /// <summary>
        /// Joins words into Pascal case: title-casing under the current culture then removing
        /// spaces turns "hello world" into "HelloWorld".
        /// </summary>
        public static string ToCamel(string str)
        {
            // ToTitleCase lowercases letters after the first of each word but leaves all-uppercase
            // words as they are, so "user ID" becomes "UserID" and "mIxEd case" becomes
            // "MixedCase".
            str = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(str);
            return str.Replace(" ", "");
        }
        #endregion
    }
}
