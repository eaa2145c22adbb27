namespace ElleTia.Javascript
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Xml;

    /// <summary>
    /// Easily manipulate and output data in JavaScript Object Notation format.
    /// </summary>
    /// <example>
    /// JSON j;
    /// j = JSON.Load("filename.json");
    /// Console.WriteLine(j["employees"][2]["lastName"]); // "Jones"
    ///</example>
    public class JSON : IEnumerable<JSON>
    {
        #region Variables
        /// <summary>
        /// The data when a single string entity.
        /// </summary>
        protected String _stringData       = null;

        /// <summary>
        /// The data when an array of JSON entities.
        /// </summary>
        protected JSON[] _arrayData        = null;

        /// <summary>
        /// The data when a dictionary of JSON entities.
        /// </summary>
        protected Dictionary<String, JSON> _dictData = null;

        /// <summary>
        /// List of the keys in the order they were added. This only applies to JSON dictionary objects.
        /// </summary>
        protected List<String> _keys         = null;

        /// <summary>
        /// The internal index. This is for use with looping through JSON arrays dictionaries.
        /// </summary>
        protected int _internalIndex    = 0;

        /// <summary>
        /// The index if this is an object within a parent JSON array or dictionary.
        /// </summary>
        protected int _index            = -1;

        /// <summary>
        /// The key, if this is an object within a parent JSON Dictionary, or the value was inserted using the ['Key'] semantic.
        /// </summary>
        protected String _key                = null;

        /// <summary>
        /// The key used if assigning to a non-existing key for a null object.
        /// By default this will be "null."
        /// </summary>
        protected String _keyIfNull     = "null";

        /// <summary>
        /// Boolean indicating whether the creation of new objects done when trying to access an invalid index is dynamic or not.
        /// </summary>
        protected bool _dynamicAllocation = false;

        /// <summary>
        /// Contains the cookies used under the scope of this instance. These are set once a web request is made.
        /// </summary>
        public static CookieContainer cookies;

        // Maintains the parent of an object.
        private JSON _Parent = null;
        #endregion
        
        #region Constructors
        /// <summary>
        /// Create an empty JSON object
        /// </summary>
        public JSON()
        {
        }

        /// <summary>
        /// Create a representation of a JSON string. The string gets converted into a JSON object.
        /// </summary>
        /// <param name="s">The JSON string</param>
        public JSON(String s)
        {
            // Text always goes through the parser here: "a=b" becomes {"a":"b"}, "null" becomes a
            // null node, and JSON-looking text is decomposed. JSON(s, false) keeps the text as it
            // is.
            JSONDeserialize(s, true, out _arrayData, out _dictData, out _stringData);

            if(_dictData != null) {
                // _keys follows the dictionary's own enumeration order after parsing.
                _keys = new List<String>(_dictData.Keys);
            }
        }

        /// <summary>
        /// Create a representation of a JSON string. The string gets converted into a JSON object. Optionally don't convert the string.
        /// </summary>
        /// <param name="s">The JSON string</param>
        /// <param name="Deserialize">Defines whether to attempt to decompose the string into child objects</param>
        public JSON(String s, bool Deserialize)
        {
            JSONDeserialize(s, Deserialize, out _arrayData, out _dictData, out _stringData);

            if(_dictData != null) {
                _keys = new List<String>(_dictData.Keys);
            }
        }

        /// <summary>
        /// Create a dictionary containing 1 JSON.
        /// </summary>
        /// <param name="key">The key for the dictionary</param>
        /// <param name="value">The value for the dictionary</param>
        public JSON(String key, JSON value)
        {
            // This is a fresh instance, so _keyIfNull still holds its default, and a null key is
            // always stored as "null". SetKey changes the passed value's Key, and the value is
            // stored by reference.
            key       = key ?? _keyIfNull;
            _dictData = new Dictionary<String,JSON>();
            _dictData.Add(key, value.SetKey(key));
            _keys     = new List<String>();
            _keys.Add(key);
        }

        /// <summary>
        /// Create a dictionary containing 1 String.
        /// </summary>
        /// <param name="key">The key for the dictionary</param>
        /// <param name="value">The value for the dictionary</param>
        public JSON(String key, String value)
        {
            key       = key ?? _keyIfNull;
            _dictData = new Dictionary<String,JSON>();
            // Unlike Add(String, String), the value here is parsed, so "[1,2]" becomes an array.
            _dictData.Add(key, new JSON(value).SetKey(key));
            _keys     = new List<String>();
            _keys.Add(key);
        }

        /// <summary>
        /// Create a JSON integer.
        /// </summary>
        /// <param name="i">The integer for the JSON object.</param>
        public JSON(int i)
        {
            _stringData = i.ToString();
        }

        /// <summary>
        /// Create a JSON long.
        /// </summary>
        /// <param name="l">The long for the JSON object.</param>
        public JSON(long l)
        {
            _stringData = l.ToString();
        }

        /// <summary>
        /// Create a JSON Boolean.
        /// </summary>
        /// <param name="b">The Boolean for the JSON object.</param>
        public JSON(bool b)
        {
            // bool.ToString gives "True" or "False", and lowercasing turns that into the JSON
            // literal.
            _stringData = b.ToString().ToLower();
        }

        /// <summary>
        /// Create an array containing JSON.
        /// </summary>
        /// <param name="a">The array to copy.</param>
        public JSON(JSON[] a)
        {
            if(a != null) {
                _arrayData = new JSON[a.Length];
                // Only the array is copied; the elements are the same objects as in a.
                a.CopyTo(_arrayData, 0);
            }
        }

        /// <summary>
        /// Create an array containing a list of strings as JSON.
        /// </summary>
        /// <param name="a">The array to copy.</param>
        public JSON(String[] a)
        {
            if(a != null) {
                _arrayData = new JSON[a.Length];

                for(int i = 0; i < a.Length; i++) {
                    // Strings are kept as text, not parsed; the overload with Deserialize can
                    // parse them.
                    _arrayData[i] = new JSON(a[i], false);
                }
            }
        }

        /// <summary>
        /// Create an array containing a list of strings as JSON.
        /// Also defines whether each item in the array is evaluated and parsed into JSON.
        /// </summary>
        /// <param name="a">The array to convert</param>
        /// <param name="Deserialize">Defines whether to parse each value into a JSON</param>
        public JSON(String[] a, bool Deserialize)
        {
            if(a != null) {
                _arrayData = new JSON[a.Length];

                for(int i = 0; i < a.Length; i++) {
                    _arrayData[i] = new JSON(a[i], Deserialize);
                }
            }
        }

        /// <summary>
        /// Create an array containing a list of objects as JSON.
        /// </summary>
        /// <param name="a">The array to convert</param>
        public JSON(object[] a)
        {
            if(a != null) {
                _arrayData = new JSON[a.Length];

                for(int i = 0; i < a.Length; i++) {
                    // Each element is typed as object, so the JSON(Object) overload is chosen even
                    // for a JSON element. Such an element is stored as its serialized text, not as
                    // a child node.
                    _arrayData[i] = new JSON(a[i]);
                }
            }
        }

        /// <summary>
        /// Create a JSON dictionary given a dictionary of JSON objects.
        /// </summary>
        /// <param name="d">The dictionary to copy</param>
        public JSON(Dictionary<String, JSON> d)
        {
            if(d != null) {
                _dictData = new Dictionary<String, JSON>();
                _keys = new List<String>();

                foreach(KeyValuePair<String, JSON> kvp in d) {
                    // The values are shared with d, and each one's Key is overwritten with its
                    // dictionary key.
                    _dictData.Add(kvp.Key, kvp.Value.SetKey(kvp.Key));
                    _keys.Add(kvp.Key);
                }
            }
        }

        /// <summary>
        /// Create a JSON object from a JSON. This places the JSON in the array.
        /// </summary>
        /// <param name="j">The JSON object to place into the array</param>
        public JSON(JSON j)
        {
            _arrayData = new JSON[1];
            // The argument is wrapped, not copied. The result is a one-element array holding j
            // itself, or a null node when j is null.
            _arrayData[0] = j ?? new JSON();
        }

        /// <summary>
        /// Create a JSON object from a DateTime. This converts based on the best representation of the DateTime.
        /// </summary>
        /// <param name="oDate">The date/time to represent.</param>
        public JSON(DateTime oDate)
        {
            // Is the time portion set to all zeros?
            if(oDate.Equals(oDate - oDate.TimeOfDay)) {
                // A zero time of day, including midnight and a default DateTime, gives a date
                // only. A default value therefore prints as a date, never as a time.
                _stringData = oDate.ToString("yyyy-MM-dd");
            }
            // Is the date protion set to all zeros, and not just default?
            else if(new DateTime().Equals(oDate - oDate.TimeOfDay)) {
                // Only a non-zero time on DateTime.MinValue's date reaches this branch.
                _stringData = oDate.ToString("HH:mm:ss");
            }
            // Date time uses both
            else {
                // In these custom formats, ':' is the culture's time separator, so times follow
                // the current culture. '-' is literal.
                _stringData = oDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        /// <summary>
        /// Create a JSON object from a TimeSpan. This converts based on the best representation of the time span.
        /// </summary>
        /// <param name="oTimeSpan">The time span to represent.</param>
        public JSON(TimeSpan oTimeSpan)
        {
            // hh is the hours component only (0 to 23), so days are dropped and a negative span
            // loses its sign. One day and two hours prints "02:00:00". The escaped colons are
            // literal.
            _stringData = oTimeSpan.ToString(@"hh\:mm\:ss");
        }

        /// <summary>
        /// Create a JSON object from a DataRow. The result is a JSON dictionary.
        /// </summary>
        /// <param name="dataRow">The row to create from</param>
        public JSON(DataRow dataRow)
        {
            // A null row, or a table with no columns, leaves this a null node, not an empty
            // dictionary.
            if(dataRow != null && dataRow.Table.Columns.Count > 0) {
                _dictData = new Dictionary<String, JSON>();

                foreach(DataColumn dataColumn in dataRow.Table.Columns) {
                    object oColumnValue = dataRow[dataColumn.ColumnName];
                    // DBNull becomes a null node. Other values go through JSON(Object), which
                    // stores their ToString() text unparsed. Numbers therefore follow the current
                    // culture, a bool gives "True", and a byte[] column becomes its type name.
                    _dictData.Add(dataColumn.ColumnName, new JSON(oColumnValue == DBNull.Value ? null : oColumnValue).SetKey(dataColumn.ColumnName));
                }

                _keys = new List<String>(_dictData.Keys);
            }
        }

        /// <summary>
        /// Create a JSON object from a DataRow. The result is a JSON dictionary.
        /// From here, arrays can be created with a specific delimeter instead of arrays. For example: "Word1,Word2,Word3" becomes "Word1" and a "Word2" nested under a "key" instead of Word1 Word2 Word3 explicitly in an array.
        /// </summary>
        /// <param name="dataRow">The row to create from</param>
        /// <param name="Delimiter">The delimeter used to identify arrays</param>
        public JSON(DataRow dataRow, char Delimeter)
        {
            if(dataRow != null && dataRow.Table.Columns.Count > 0) {
                _dictData = new Dictionary<String, JSON>();
                // _keys must exist before the loop, because the delimited Add goes through the
                // string indexer, which appends to _keys once _dictData is set.
                _keys = new List<String>();

                foreach(DataColumn dataColumn in dataRow.Table.Columns) {
                    object oColumnValue = dataRow[dataColumn.ColumnName];
                    // Column names are split on Delimeter into nested dictionaries, so with '.'
                    // the column "a.b" becomes {"a":{"b":...}}. A column "a" followed by "a.b"
                    // throws, because the nested Add then meets a string child.
                    Add(dataColumn.ColumnName, new JSON(oColumnValue == DBNull.Value ? null : oColumnValue), Delimeter);
                }
            }
        }

        /// <summary>
        /// Create a JSON object from a DataRow. The result is a JSON dictionary.
        /// </summary>
        /// <param name="dataRow">The row to create from</param>
        /// <param name="ValIfNull">When value is null, it will replace it with this string instead of leaving it blank.</param>
        public JSON(DataRow dataRow, String ValIfNull)
        {
            if(dataRow != null && dataRow.Table.Columns.Count > 0) {
                _dictData = new Dictionary<String, JSON>();

                foreach(DataColumn dataColumn in dataRow.Table.Columns) {
                    object oColumnValue = dataRow[dataColumn.ColumnName];
                    // The ternary mixes string and object, so the JSON(Object) overload is used
                    // and ValIfNull is stored as text, unparsed.
                    _dictData.Add(dataColumn.ColumnName, new JSON(oColumnValue == DBNull.Value ? ValIfNull : oColumnValue).SetKey(dataColumn.ColumnName));
                }

                _keys = new List<String>(_dictData.Keys);
            }
        }

        /// <summary>
        /// Create a JSON object from a DataRow. The result is a JSON dictionary.
        /// From here, arrays can be created with a specific delimeter instead of arrays. For example: "Word1,Word2,Word3" becomes "Word1" and a "Word2" nested under a "key" instead of Word1 Word2 Word3 explicitly in an array.
        /// </summary>
        /// <param name="dataRow">The row to create from</param>
        /// <param name="ValIfNull">When value is null, it will replace it with this string instead of leaving it blank.</param>
        /// <param name="Delimiter">The delimeter used to identify arrays</param>
        public JSON(DataRow dataRow, String ValIfNull, char Delimeter)
        {
            if(dataRow != null && dataRow.Table.Columns.Count > 0) {
                _dictData = new Dictionary<String, JSON>();
                _keys = new List<String>();

                foreach(DataColumn dataColumn in dataRow.Table.Columns) {
                    object oColumnValue = dataRow[dataColumn.ColumnName];
                    Add(dataColumn.ColumnName, new JSON(oColumnValue == DBNull.Value ? ValIfNull : oColumnValue), Delimeter);
                }
            }
        }

        /// <summary>
        /// Create a JSON object from a DataTable. The result is an array indexed on the number or rows in the DataTable. Each index holds a dictionary that defines the row contents.
        /// </summary>
        /// <param name="dataTable">The table to create from</param>
        public JSON(DataTable dataTable)
        {
            // An empty or null table gives a null node, which serializes as null rather than [].
            if(dataTable != null && dataTable.Rows.Count > 0) {
                _arrayData = new JSON[dataTable.Rows.Count];

                for(int i = 0; i < dataTable.Rows.Count; i++) {
                    _arrayData[i] = new JSON(dataTable.Rows[i]);
                }
            }
        }

        /// <summary>
        /// Create a JSON object from a DataTable. The result is an array indexed on the number or rows in the DataTable. Each index holds a dictionary that defines the row contents.
        /// From here, arrays can be created with a specific delimeter instead of arrays. For example: "Word1,Word2,Word3" becomes "Word1" and a "Word2" nested under a "key" instead of Word1 Word2 Word3 explicitly in an array.
        /// </summary>
        /// <param name="dataTable">The table to create from</param>
        /// <param name="Delimiter">The delimeter used to identify arrays</param>
        public JSON(DataTable dataTable, char Delimeter)
        {
            // A table with no rows leaves this a null node.
            if(dataTable.Rows.Count > 0) {
                _arrayData = new JSON[dataTable.Rows.Count];

                for(int i = 0; i < dataTable.Rows.Count; i++) {
                    _arrayData[i] = new JSON(dataTable.Rows[i], Delimeter);
                }
            }
        }

        /// <summary>
        /// Create a JSON object from a DataTable. The result is an array indexed on the number or rows in the DataTable. Each index holds a dictionary that defines the row contents.
        /// </summary>
        /// <param name="dataTable">The table to create from</param>
        /// <param name="ValIfNull">When value is null, it will replace it with this string instead of leaving it blank.</param>
        public JSON(DataTable dataTable, String ValIfNull)
        {
            if(dataTable != null && dataTable.Rows.Count > 0) {
                _arrayData = new JSON[dataTable.Rows.Count];

                for(int i = 0; i < dataTable.Rows.Count; i++) {
                    _arrayData[i] = new JSON(dataTable.Rows[i], ValIfNull);
                }
            }
        }

        /// <summary>
        /// Create a JSON object from a DataTable. The result is an array indexed on the number or rows in the DataTable. Each index holds a dictionary that defines the row contents.
        /// From here, arrays can be created with a specific delimeter instead of arrays. For example: "Word1,Word2,Word3" becomes "Word1" and a "Word2" nested under a "key" instead of Word1 Word2 Word3 explicitly in an array.
        /// </summary>
        /// <param name="dataTable">The table to create from</param>
        /// <param name="ValIfNull">When value is null, it will replace it with this string instead of leaving it blank.</param>
        /// <param name="Delimiter">The delimeter used to identify arrays</param>
        public JSON(DataTable dataTable, String ValIfNull, char Delimeter)
        {
            if(dataTable.Rows.Count > 0) {
                _arrayData = new JSON[dataTable.Rows.Count];

                for(int i = 0; i < dataTable.Rows.Count; i++) {
                    _arrayData[i] = new JSON(dataTable.Rows[i], ValIfNull, Delimeter);
                }
            }
        }

        /// <summary>
        /// Create a JSON object from a DataSet. The result is an array of DataTables.
        /// </summary>
        /// <param name="dataSet">The data set to create from</param>
        public JSON(DataSet dataSet)
        {
            // There is one element per table, each an array of row dictionaries, or a null node
            // for a table without rows.
            if(dataSet != null && dataSet.Tables.Count > 0) {
                _arrayData = new JSON[dataSet.Tables.Count];

                for(int i = 0; i < dataSet.Tables.Count; i++) {
                    _arrayData[i] = new JSON(dataSet.Tables[i]);
                }
            }
        }

        /// <summary>
        /// Create a JSON object from a DataSet. The result is an array of DataTables.
        /// From here, arrays can be created with a specific delimeter instead of arrays. For example: "Word1,Word2,Word3" becomes "Word1" and a "Word2" nested under a "key" instead of Word1 Word2 Word3 explicitly in an array.
        /// </summary>
        /// <param name="dataSet">The data set to create from</param>
        /// <param name="Delimiter">The delimeter used to identify arrays</param>
        public JSON(DataSet dataSet, char Delimeter)
        {
            if(dataSet != null && dataSet.Tables.Count > 0) {
                _arrayData = new JSON[dataSet.Tables.Count];

                for(int i = 0; i < dataSet.Tables.Count; i++) {
                    _arrayData[i] = new JSON(dataSet.Tables[i], Delimeter);
                }
            }
        }

        /// <summary>
        /// Create a JSON object from a DataSet. The result is an array of DataTables.
        /// </summary>
        /// <param name="dataSet">The data set to create from</param>
        /// <param name="ValIfNull">When value is null, it will replace it with this string instead of leaving it blank.</param>
        public JSON(DataSet dataSet, String ValIfNull)
        {
            if(dataSet != null && dataSet.Tables.Count > 0) {
                _arrayData = new JSON[dataSet.Tables.Count];

                for(int i = 0; i < dataSet.Tables.Count; i++) {
                    _arrayData[i] = new JSON(dataSet.Tables[i], ValIfNull);
                }
            }
        }

        /// <summary>
        /// Create a JSON object from a DataSet. The result is an array of DataTables.
        /// From here, arrays can be created with a specific delimeter instead of arrays. For example: "Word1,Word2,Word3" becomes "Word1" and a "Word2" nested under a "key" instead of Word1 Word2 Word3 explicitly in an array.
        /// </summary>
        /// <param name="dataSet">The data set to create from</param>
        /// <param name="ValIfNull">When value is null, it will replace it with this string instead of leaving it blank.</param>
        /// <param name="Delimiter">The delimeter used to identify arrays</param>
        public JSON(DataSet dataSet, String ValIfNull, char Delimeter)
        {
            if(dataSet != null && dataSet.Tables.Count > 0) {
                _arrayData = new JSON[dataSet.Tables.Count];

                for(int i = 0; i < dataSet.Tables.Count; i++) {
                    _arrayData[i] = new JSON(dataSet.Tables[i], ValIfNull, Delimeter);
                }
            }
        }

        /// <summary>
        /// Create a JSON object from an object. This will attempt to serialize the value.
        /// </summary>
        /// <param name="o">The value to convert</param>
        public JSON(Object o)
        {
            // Is the object null? Do nothing then.
            if(o != null) {

                // Is this a Data Time?
                if(o.GetType().Equals(typeof(DateTime))) {
                    // A constructor cannot hand over to another one conditionally, so a temporary
                    // is built and its fields are taken with Clone.
                    this.Clone(new JSON((DateTime)o));
                }
                else {
                    // Anything else is stored as its ToString() text without parsing. A boxed bool
                    // gives "True", which is lowercased only when serialized.
                    JSONDeserialize(o.ToString(), false, out _arrayData, out _dictData, out _stringData);

                    if(_dictData != null) {
                        _keys = new List<String>(_dictData.Keys);
                    }
                }
            }
        }

        /// <summary>
        /// Create a JSON object from an Exception.
        /// </summary>
        /// <param name="e">The value to convert</param>
        public JSON(Exception e)
        {
            // Is the object null? Do nothing then.
            if(e != null) {
                // The shape is {"error":{"message":...,"type":...,"cause":...}}. "cause" recurses
                // through this constructor for InnerException and is a null node at the end of the
                // chain. HasErrors and the Exception property look for this "error" key.
                this.Add(
                    "error", 
                    new JSON(
                        "message",
                        new JSON(e.Message, false)
                    ).Add(
                        "type",
                        e.GetType().ToString()
                    ).Add(
                        "cause",
                        new JSON(
                            e.InnerException                        
                        )
                    )
                );
            }
        }

        /// <summary>
        /// Deconstruct and clean up run-time memory once no longer needed. 
        /// </summary>
        ~JSON()
        {
            _stringData = null;
            _arrayData  = null;
            _dictData   = null;
            _keys       = null;
            _key        = null;
        }
        #endregion

        #region MANUAL_DESERIALIZATION
        /// <summary>
        /// Convert a JSON string into JSON data using custom string parser instead of native .NET deserialization.
        /// This allows raw data to be preserved in the resulting JSON object.
        /// </summary>
        /// <param name="s">The JSON string</param>
        /// <param name="Deserialize">Defines whether the string should be deserialized(parsed)</param>
        /// <param name="oArrayData">The conversion result will be placed in this array if the string is an array.</param>
        /// <param name="oDictData">The conversion result will be placed in this dictionary object if the string is an dictionary object.</param>
        /// <param name="oStringData">The conversion result will be placed in this string object if the string is a string.</param>
        protected static void JSONDeserialize(String s, bool Deserialize, out JSON[] oArrayData, out Dictionary<String, JSON> oDictData, out String oStringData)
        {
            // Set the values up
            oArrayData  = null;
            oDictData   = null;
            oStringData = null;

            // If it's null, return a null reference
            if(s != null && !s.Trim().ToLower().Equals("null")) {

                // Should we parse?
                if(Deserialize) {

                    // Does the string appear to be complex JSON text, as described by http://json.org
                    if(s.Trim().StartsWith("{") || s.Trim().StartsWith("[") || s.Trim().StartsWith("\"")) {
                        // Keep track of the index
                        int iIndex = 0;
                        String unknown = "";

                        // The whole input is scanned, not just the first value. A later container
                        // of the same kind replaces the earlier one, while one of another kind is
                        // kept alongside it, and readers then check IsArray first.
                        while(iIndex < s.Length) {
                            switch(s[iIndex]) {
                                case '[' : oArrayData  = JSONGetArray(     ref s, ref iIndex); unknown = ""; break;
                                case '{' : oDictData   = JSONGetDictionary(ref s, ref iIndex); unknown = ""; break;
                                case '"' : oStringData = JSONGetString(    ref s, ref iIndex); unknown = ""; break;
                                default  : unknown += s[iIndex++]; break;
                            }
                        }

                        // Bare text outside any container or string is used only when nothing else
                        // was found and it is not the word null. Leading whitespace and text
                        // between values are discarded.
                        if(oArrayData == null && oDictData == null && oStringData == null && !unknown.Trim().ToLower().Equals("null")) {
                            oStringData = unknown.Trim();
                        }
                    }
                    // QueryString?
                    else if(Deserialize && Regex.IsMatch(s.Trim(), @"(?:(?:[^=\s]+=[^=\s]+)+|(?:[?](?:[^\s]*)?)+)$")) {
                        oDictData = new Dictionary<String, JSON>();

                        if(s.Contains("?")) {
                            // Only the text between the first '?' and the next '?' is kept, so a
                            // leading part such as "page?" in "page?x=1" is dropped.
                            s = s.Split('?')[1];
                        }

                        String[] pairs = s.Split('&');

                        foreach(String oKVP in pairs) {

                            if(oKVP.Contains("=")) {
                                // Split('=') keeps only the part between the first and second '=',
                                // so "a=b=c" stores "b". A repeated name is joined with commas
                                // through the String setter, so "a=1&a=2" gives {"a":"1,2"}.
                                // Values are stored as written, with no percent-decoding.
                                if(oDictData.ContainsKey(oKVP.Split('=')[0])) {
                                    oDictData[oKVP.Split('=')[0]].String += ("," + oKVP.Split('=')[1]);
                                }
                                else {
                                    oDictData.Add(oKVP.Split('=')[0], new JSON(oKVP.Split('=')[1], false).SetKey(oKVP.Split('=')[0]));
                                }
                            }
                            else {
                                // A part with no '=' is a flag stored as true. A repeated flag, or
                                // two empty parts as in "a&&&b", reaches Dictionary.Add with an
                                // existing key, which throws ArgumentException.
                                oDictData.Add(oKVP, new JSON(true).SetKey(oKVP));
                            }
                        }
                    }
                    // Maybe it's a primitive? Null should be seen prior to this.
                    else {
                        // Bare numbers, true/false and plain words end up here as text. Type tests
                        // such as IsNumber are made later, on demand.
                        oStringData = s;
                    }
                }
                else {
                    // With parsing off, the text is kept exactly, even if it looks like JSON.
                    oStringData = s;
                }
            }
        }

        /// <summary>
        /// Convert characters in string parsing to the real value. This handles convert unicode characters properly.
        /// </summary>
        /// <param name="s">The string being parsed</param>
        /// <param name="index">The current index</param>
        /// <returns>A string containing the converted character</returns>
        private static String JSONGetString(ref String s, ref int index)
        {
            StringBuilder output = new StringBuilder();

            // Skip over the starting double-quotes
            index++; 

            try {
                while(index < s.Length && s[index] != '"') {

                    if(s[index] == '\\') {
                        // Escape letters match case-insensitively, so "\N" gives a newline just
                        // like "\n". Any other escaped character, including '"', '\\' and '/', is
                        // kept as itself.
                        switch(char.ToLower(s[++index])) {
                            case 'b': output.Append('\b'); index++; break;
                            case 'f': output.Append('\f'); index++; break;
                            case 'n': output.Append('\n'); index++; break;
                            case 'r': output.Append('\r'); index++; break;
                            case 't': output.Append('\t'); index++; break;
                            case 'u': output.Append((Char)Int32.Parse(s.Substring(++index, 4), System.Globalization.NumberStyles.HexNumber)); index += 4; break;
                            default : output.Append(s[index++]); break;
                        }
                    }
                    else {
                        output.Append(s[index++]);
                    }
                }
            }
            catch {
                output = new StringBuilder("Error parsing JSON string at character " + index + " ('" + (index < s.Length ? s[index].ToString() : "") + "')");
            }

            // Skip over the ending double-quotes
            index++;
            return output.ToString();
        }

        /// <summary>
        /// Converts an array in a string to an array of JSON
        /// </summary>
        /// <param name="s">The entire string containing JSON text</param>
        /// <param name="index">The index of the array being parsed</param>
        /// <returns>Array of JSON</returns>
        private static JSON[] JSONGetArray(ref String s, ref int index)
        {
            // Nested containers and quoted strings become elements as soon as they are read. Bare
            // tokens such as numbers gather in unknown until the next ',' or the closing ']'.
            // Empty slots are skipped, so "[1,,2]" has two elements and "[]" has none.
            List<JSON> oList = new List<JSON>();
            String     unknown = "";

            // Skip over the starting '['
            index++;

            while(index < s.Length && s[index] != ']') {
                switch(s[index]) {
                    case '[' : oList.Add(new JSON(JSONGetArray(ref s, ref index))); unknown = ""; break;
                    case '{' : oList.Add(new JSON(JSONGetDictionary(ref s, ref index))); unknown = ""; break;
                    case '"' : oList.Add(new JSON(JSONGetString(ref s, ref index), false)); unknown = ""; break; // Don't want this to be deserialized.
                    case ',' : {
                        index++;
                        if(!String.IsNullOrEmpty(unknown.Trim())) {
                            // A bare token goes through the parsing constructor again, so a token
                            // like x=1 becomes a dictionary, while null in any case becomes a null
                            // node.
                            oList.Add(unknown.Trim().ToLower().Equals("null") ? new JSON() : new JSON(unknown.Trim()));
                        }
                        unknown = "";
                    }
                    break;
                    default  : unknown += s[index++]; break;
                }
            }

            if(!String.IsNullOrEmpty(unknown.Trim())) {
                oList.Add(unknown.Trim().ToLower().Equals("null") ? new JSON() : new JSON(unknown.Trim()));
            }

            // Skip over the ending ']'
            index++;
            return oList.ToArray();
        }

        /// <summary>
        /// Converts a dictionary in a string to a dictionary of JSON
        /// </summary>
        /// <param name="s">The entire string containing JSON text</param>
        /// <param name="index">The index of the dictionary being parsed</param>
        /// <returns>Dictionary of JSON</returns>
        private static Dictionary<String, JSON> JSONGetDictionary(ref String s, ref int index)
        {
            // nextKey == null means a key is being read, either a quoted string or bare text ended
            // by ':'. Once a key is held, the next container, string, or bare token up to ',' or
            // '}' becomes its value.
            Dictionary<String, JSON> oKeyValuePairList = new Dictionary<String, JSON>();
            String nextKey = null;
            String unknown = "";

            // Skip over the starting '{'
            index++;

            while(index < s.Length && s[index] != '}') {
                if(nextKey == null) {
                    switch(s[index]) {
                        case '"' : nextKey = JSONGetString(ref s, ref index); unknown = ""; break;
                        case ':' : index++; nextKey = unknown.Trim(); unknown = ""; break; // Skip over the ':'
                        case ',' : index++; unknown = ""; break; // Skip over the ','
                        default  : unknown += s[index++]; break;
                    }
                }
                else {
                    switch(s[index]) {
                        case '[' : {
                            // Dictionary.Add throws ArgumentException on a key seen twice, here
                            // and for bare values below. Nothing catches it, so {"a":1,"a":2}
                            // fails the whole parse.
                            oKeyValuePairList.Add(nextKey, new JSON(JSONGetArray(ref s, ref index)).SetKey(nextKey));
                            nextKey = null;
                            unknown = "";
                        }
                        break;
                        case '{' : {
                            oKeyValuePairList.Add(nextKey, new JSON(JSONGetDictionary(ref s, ref index)).SetKey(nextKey));
                            nextKey = null;
                            unknown = "";
                        }
                        break;
                        case '"' : {
                            oKeyValuePairList.Add(nextKey, new JSON(JSONGetString(ref s, ref index), false).SetKey(nextKey));
                            nextKey = null;
                            unknown = "";
                        }
                        break;
                        // A ':' while a value is pending discards the bare text read so far, so a
                        // bare value cannot contain ':'. For example, {"t":12:30} stores "30".
                        case ':' : index++; unknown = ""; break;
                        case ',' : {
                            index++;
                            // A key followed directly by ',' with no value is dropped, and so is a
                            // key still waiting for a value when '}' is reached.
                            if(!String.IsNullOrEmpty(unknown.Trim())) {
                                oKeyValuePairList.Add(nextKey, unknown.Trim().ToLower().Equals("null") ? new JSON().SetKey(nextKey) : new JSON(unknown.Trim()).SetKey(nextKey));
                            }
                            nextKey = null;
                            unknown = "";
                        }
                        break;
                        default  : unknown += s[index++]; break;
                    }
                }
            }

            // The last bare value has no ',' after it, so it is added here once '}' ends the loop.
            if(nextKey != null && !String.IsNullOrEmpty(unknown.Trim())) {
                oKeyValuePairList.Add(nextKey, unknown.Trim().ToLower().Equals("null") ? new JSON().SetKey(nextKey) : new JSON(unknown.Trim()).SetKey(nextKey));
            }

            // Skip over the ending '}'
            index++;
            return oKeyValuePairList;
        }
        #endregion

        #region Public methods/properties
        /// <summary>
        /// Boolean indicating whether the JSON object is a dictionary object.
        /// </summary>
        public bool IsDictionary
        {
            get { return _dictData != null; }
        }

        /// <summary>
        /// Boolean indicating whether the JSON object is an array.
        /// </summary>
        public bool IsArray
        {
            get { return _arrayData != null; }
        }

        /// <summary>
        /// Boolean indicating whether the JSON object is a string.
        /// </summary>
        public bool IsString
        {
            get { return _stringData != null; }
        }

        /// <summary>
        /// Indicates whether the JSON object is an integer
        /// </summary>
        public bool IsInteger
        {
            get {
                long trash;
                // long.TryParse(null) is false, so containers and null nodes are never integers,
                // and neither are "1.5" or "1e3".
                return long.TryParse(_stringData, out trash);
            }
        }

        /// <summary>
        /// Boolean indicating if the JSON object is a valid number.
        /// </summary>
        public bool IsNumber
        {
            get {
                double dVal;
                // The pattern accepts an optional '-', digit groups separated by ',', an optional
                // '.' fraction and an exponent. "-1,234.5e3" and ".5" pass; "+1", "1,23", "NaN"
                // and "Infinity" do not. "-" alone matches the pattern but fails TryParse. Whether
                // a ',' group parses depends on the current culture.
                return 
                    !String.IsNullOrEmpty(_stringData) &&
                    new Regex(@"^-?\d*(\,\d{3})*(\.\d+)?((e|E)(\+|-)?\d+)?$")
                        .IsMatch(_stringData)
                    &&
                    double.TryParse(_stringData, out dVal);
            }
        }

        /// <summary>
        /// Boolean indicating whether the JSON object is a boolean.
        /// </summary>
        public bool IsBoolean
        {
            get {
                bool bVal;
                // bool.TryParse is case-insensitive and ignores surrounding spaces; "1" and "yes"
                // are not booleans.
                return bool.TryParse(_stringData, out bVal);
            }
        }

        /// <summary>
        /// Indicates whether this JSON is a valid date.
        /// </summary>
        public bool IsDateTime
        {
            get {
                DateTime tOut;
                // Parsing uses the current culture, so the same text may count as a date on one
                // machine and not on another.
                return DateTime.TryParse(_stringData, out tOut);
            }
        }

        /// <summary>
        /// Boolean indicating whether the JSON object is set and is of no length.
        /// </summary>
        public bool IsNull
        {
            get {
                return _arrayData == null && _dictData == null && _stringData == null;
            }
        }

        /// <summary>
        /// Boolean indicating whether the JSON object only contains empty or null values.
        /// </summary>
        public bool IsEmpty
        {
            get {
                // A string node has Length 1 even when its text is "", so IsEmpty is true only for
                // null nodes and empty containers.
                return this.Length == 0;
            }
        }

        /// <summary>
        /// Boolean indicating whether the JSON object is out of range on its array or dictionary object.
        /// This is usually used with an internal index, especially for when looping through standard arrays.
        /// </summary>
        public bool IsOutOfRange
        {
            get {
                // This is used by this[bool] and Pivot. A string node counts as one element, so
                // index 0 is in range.
                return _internalIndex >= this.Length || _internalIndex < 0;
            }
        }

        /// <summary>
        /// Boolean indicating if this is the end of the array.
        /// </summary>
        protected bool IsEndOfRange
        {
            get {
                return _internalIndex == this.Length - 1;
            }
        }

        /// <summary>
        /// Boolean indicating if the current index is the end of the range
        /// </summary>
        public bool IsCOOR
        {
            get {
                // This is true when the child at InternalIndex sits on its own last element. Pivot
                // passes it as the inc flag, so the outer index advances only after a child's
                // final element. An out-of-range position reads an empty node, which reports
                // false.
                return this[_internalIndex].IsEndOfRange;
            }
        }

        /// <summary>
        /// Search the JSON object for a value.
        /// </summary>
        /// <param name="value">The value to search for.</param>
        /// <returns>True if found, false if not.</returns>
        public bool Contains(String value)
        {
            return Contains(value, false, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Search the JSON object for a value.
        /// </summary>
        /// <param name="value">The value to search for.</param>
        /// <param name="recursive">Whether to search deep within the object.</param>
        /// <returns>True if found, false if not.</returns>
        public bool Contains(String value, bool recursive)
        {
            return Contains(value, recursive, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Search the JSON object for a value.
        /// </summary>
        /// <param name="value">The value to search for.</param>
        /// <param name="comparisonType">Which type of comparison to perform.</param>
        /// <returns>True if found, false if not.</returns>
        public bool Contains(String value, StringComparison comparisonType)
        {
            return Contains(value, false, comparisonType);
        }

        /// <summary>
        /// Search the JSON object for a value.
        /// </summary>
        /// <param name="value">The value to search for.</param>
        /// <param name="recursive">Whether to search deep within the object.</param>
        /// <param name="comparisonType">Which type of comparison to perform.</param>
        /// <returns>True if found, false if not.</returns>
        public bool Contains(String value, bool recursive, StringComparison comparisonType)
        {
            if(this.IsArray) {
                foreach(JSON j in _arrayData) {
                    if(j.Contains(value, recursive, comparisonType)) {
                        return true;
                    }
                }

                return false;
            }
            else if(this.IsDictionary) {
                foreach(KeyValuePair<String, JSON> kvp in _dictData) {
                    // A dictionary matches on its keys, and its values are searched only when
                    // recursive is set. Arrays always search their elements with the same flag, so
                    // [{"error":1}].Contains("error") is true even without recursive. A string
                    // node matches only its whole text.
                    if(kvp.Key.Equals(value, comparisonType) || (recursive && kvp.Value.Contains(value, recursive, comparisonType))) {
                        return true;
                    }
                }

                return false;
            }
            else if(this.IsString) {
                return _stringData.Equals(value, comparisonType);
            }

            return false;
        }

        /// <summary>
        /// Convenience... function to easily check for an errors object.
        /// </summary>
        /// <returns>True if errors object found, false if not.</returns>
        public bool HasErrors()
        {
            // This finds an "error" key on this dictionary, or on any element if this is an array.
            return this.Contains("error");
        }

        /// <summary>
        /// Convenience... function to easily check for an errors object.
        /// </summary>
        /// <param name="deepSearch">Do a recursive search for an errors attribute.</param>
        /// <returns>True if errors object found, false if not.</returns>
        public bool HasErrors(bool deepSearch)
        {
            return this.Contains("error", deepSearch);
        }

        /// <summary>
        /// Convenience function to check if the JSON object
        /// based on the errors object and it has a positive length.
        /// </summary>
        /// <returns>True if no errors object found and has a positive length.</returns>
        public bool HasData()
        {
            // Length counts a string node as 1, so any non-null string counts as data.
            return !this.Contains("error") && this.Length > 0;
        }

        /// <summary>
        /// Sets the parent. This is not set publicly, so it can't be set by JSON consumers.
        /// </summary>
        /// <param name="parent">The JSON object that owns this object</param>
        protected JSON SetParent(JSON parent)
        {
            _Parent = parent;
            return this;
        }

        /// <summary>
        /// Sets the key for this object. This is not set publicly, so it can't be set by JSON consumers.
        /// </summary>
        /// <param name="key">The key for this object if it's in a dictionary of JSON</param>
        protected JSON SetKey(String key)
        {
            // The key is stored on the child itself, so one JSON placed under two keys keeps only
            // the last key.
            _key = key;
            return this;
        }

        /// <summary>
        /// Sets the index for this object. This is not set publicly, so it can't be set by JSON consumers.
        /// </summary>
        /// <param name="index">The index for this object if it's in an array of JSON</param>
        protected JSON SetIndex(int index)
        {
            _index = index;
            return this;
        }

        /// <summary>
        /// The key for this JSON object if it's in another JSON dictionary.
        /// </summary>
        public String Key
        {
            get { return _key; }
        }

        /// <summary>
        /// The index for this JSON object if it's in another JSON array, or a value was added using the ['INDEX'] semantic.
        /// </summary>
        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// The internal index for the JSON object used for iterative looping.
        /// This is not used by default in loop-control. Rather you may specify it anywhere.
        /// </summary>
        public int InternalIndex
        {
            get { return _internalIndex; }
            // Only this[bool], IsOutOfRange, IsCOOR, Pivot, and IndexOf with updateInternalIndex
            // use this value; foreach does not.
            set { _internalIndex = value; }
        }

        /// <summary>
        /// Determines whether lookups, reads, and writes based on invalid keys or indexes
        /// will cause the JSON to grow in length when this option is on.
        /// By default this is off.
        /// </summary>
        public bool DynamicAllocation
        {
            get { return _dynamicAllocation; }
            // Only lookups through this[String] and this[int] use the flag. Children created that
            // way inherit it, while existing children keep their own.
            set { _dynamicAllocation = value; }
        }

        /// <summary>
        /// Retrieves an errors object if one is found. Otherwise it returns null.
        /// </summary>
        public JSONException Exception
        {
            get {
                return this.HasErrors() ? new JSONException(this["error"]) : null;
            }
        }

        /// <summary>
        /// Get or set an entry in a JSON dictionary
        /// </summary>
        /// <param name="key">The key for the entry</param>
        /// <param name="DynamicAllocation">Whether the write operation allows the structuere to grow</param>
        /// <returns>The JSON object in the dictionary of the key specified</returns>
        public JSON this[String key, bool DynamicAllocation]
        {
            get {
                // A null key is replaced by KeyIfNull in both the getter and the setter.
                key = key??_keyIfNull;
                if(this.IsDictionary && _dictData.ContainsKey(key)) {
                    return _dictData[key];
                }
                if(DynamicAllocation) {
                    // The assignment's value is the new child, which is already stored. On a node
                    // that is neither a dictionary nor null, the setter below throws
                    // JSONException.
                    return this[key] = (new JSON()).SetKey(key).SetDynamic(DynamicAllocation);
                }

                // Without dynamic allocation, a miss returns a detached empty node, and writes to
                // it do not reach this object.
                return new JSON();
            }
            set {
                key = key??_keyIfNull;
                if(this.IsDictionary) {
                    if(_dictData.ContainsKey(key)) {
                        // Replacing a value keeps the key's place in _keys.
                        _dictData[key] = value.SetKey(key);
                    }
                    else {
                        _dictData.Add(key, value.SetKey(key));
                        _keys.Add(key); // This will form order over time
                    }
                }
                else if(this.IsNull) {
                    // A null node turns into a one-key dictionary on its first keyed write.
                    _dictData = new Dictionary<String, JSON>();
                    _dictData.Add(key, value.SetKey(key));
                    _keys     = new List<String>();
                    _keys.Add(key);
                }
                else {
                    throw new JSONException("Cannot assign a key value pair to a non-dictionary JSON object.");
                }
            }
        }

        /// <summary>
        /// Indexer for the implementation on String
        /// </summary>
        /// <param name="key">The key to lookup the JSON object within the JSON dictionary.</param>
        /// <returns>The JSON object in the dictionary of the key specified</returns>
        public JSON this[String key]
        {
            get { return this[key, _dynamicAllocation]; }
            set { this[key, _dynamicAllocation] = value; }
        }

        /// <summary>
        /// Get or set an entry in a JSON array or dictionary
        /// If this object isn't an array or dictionary, then calls to index 0 will return this object.
        /// Calls to any other index will return an empty JSON object.
        /// </summary>
        /// <param name="index">The index for the entry</param>
        /// <param name="DynamicAllocation">Whether the write operation allows the structure to grow</param>
        /// <returns>The JSON object in the array or dictionary of the index specified</returns>
        public JSON this[int index, bool DynamicAllocation]
        {
            get {
                // Adjust negative indexes to allow for element lookups from the end of the array/dictionary
                if(index < this.Length && Math.Abs(index) <= this.Length && this.Length != 0 && index < 0) {
                    index = (index + this.Length) % this.Length;
                }

                if(this.IsArray && index < _arrayData.Length && index >= 0) {
                    return _arrayData[index];
                }

                // Don't create a new object unless the index is within range or above the length
                if(this.IsDictionary && index < _dictData.Keys.Count && index >= 0) {
                    // Position follows the dictionary's enumeration order, not _keys, and a new
                    // key list is built on every call.
                    return _dictData[new List<String>(_dictData.Keys)[index]];
                }

                // A string node answers index 0 with itself, so this[0] behaves the same on a
                // value as on a one-element array.
                if(this.IsString && index == 0) {
                    return this;
                }

                // By default allow creation
                if(DynamicAllocation) {
                    // The write goes through the int setter below. On a string or null node it
                    // turns this into an array; on a dictionary it throws. With Length 3 and index
                    // -4, the setter's wrap gives -1, which is also rejected.
                    return this[index] = (new JSON()).SetDynamic(DynamicAllocation);
                }

                return new JSON();
            }
            set {
                if(this.IsArray) {
                    // Wrap around
                    if(index < 0) {
                        // Only one lap is wrapped: with length 3, -5 becomes -2 and is rejected
                        // below. On an empty array the % 0 throws DivideByZeroException.
                        index = (index + _arrayData.Length) % _arrayData.Length;
                    }

                    // Grow the array if the index is high
                    if(index >= _arrayData.Length) {
                        // Growing pads the gap with empty nodes. For example, length 2 and index 4
                        // gives five slots, with slots 2 and 3 empty and slot 4 holding value.
                        JSON[] oClone = new JSON[index + 1];
                        _arrayData.CopyTo(oClone, 0);

                        for(int i = _arrayData.Length; i < index; i++) {
                            oClone[i] = new JSON();
                        }

                        oClone[index] = value;
                        _arrayData = oClone;
                    }
                    // Out of range?
                    else if(index < 0) {
                        throw new JSONException("Cannot assign value to Array. Index out of range.");
                    }
                    // It's in range so just assign it at the index
                    else {
                        // The value is stored as given, and its Index is not set.
                        _arrayData[index] = value;
                    }
                }
                else if(this.IsDictionary) {
                    // Out of range?
                    if(index >= this.Length || Math.Abs(index) > this.Length || this.Length == 0) {
                        // Honestly, what do you expect me to do with a dictionary if you're going to put a key at index 7?
                        throw new JSONException("Cannot assign value to Dictionary. Index out of range.");
                    }

                    // Wrap around
                    if(index < 0) {
                        index = (index + this.Length) % this.Length;
                    }

                    // Keys are taken in the dictionary's enumeration order, as in the getter, not
                    // from _keys.
                    String key = new List<String>(_dictData.Keys)[index];
                    _dictData[key] = value.SetKey(key);
                }
                // This is a string or null, so we have to do some work to convert it
                else {
                    // Only make it explode into an array if we have some praticality to do so
                    if(index >= -1) {
                        // An index of -1 is treated as 1. For example, "a" written at index 2
                        // becomes ["a", null node, value]. Written at index 0, the old text is
                        // replaced by the value.
                        index = Math.Abs(index);
                        // Slot 0 receives the old text through the parsing constructor, so text
                        // that looks like JSON or name=value is parsed into a container there. A
                        // null node gives a null slot 0.
                        _arrayData    = new JSON[index + 1];

                        // If null, this won't be an array or a string, but we want to preserve it having been a string if it was
                        _arrayData[0] = new JSON(_stringData);
                        for(int i = 1; i < index; i++) {
                            _arrayData[i] = new JSON();
                        }
                        _arrayData[index]  = value;
                        _stringData        = null;
                    }
                    else {
                        throw new JSONException("Cannot assign value to Array. Index out of range.");
                    }
                }
            }
        }

        /// <summary>
        /// Indexer for the implementation on int
        /// If this object isn't an array or dictionary, then calls to index 0 will return this object.
        /// Calls to any other index will return an empty JSON object.
        /// </summary>
        /// <param name="index">Used to lookup the JSON object within the JSON array or dictionary.</param>
        /// <returns>The JSON object in the array or dictionary of the index specified</returns>
        public JSON this[int index]
        {
            get { return this[index, _dynamicAllocation]; }
            set { this[index, _dynamicAllocation] = value; }
        }

        /// <summary>
        /// Gets the current value in this JSON. If this object isn't an array or dictionary, then calls to index 0 will return this object.
        /// Calls to any other index will return an empty JSON object.
        /// </summary>
        /// <param name="inc">Used to lookup the JSON object within the JSON array or dictionary.</param>
        /// <returns>The JSON object in the array or dictionary of the index specified</returns>
        public JSON this[bool inc]
        {
            get { 
                // An out-of-range position returns a detached empty node and does not advance. inc
                // post-increments, so the current element is returned before the index moves.
                return this.IsOutOfRange ? (new JSON()) : (inc ? this[_internalIndex++] : this[_internalIndex]); 
            }
            set { 
                if(inc) {
                    // With inc, the index advances after the write.
                    this[_internalIndex++] = value; 
                }
                else {
                    this[_internalIndex] = value;
                }
            }
        }

        /// <summary>
        /// Core dictionary this JSON contains.
        /// </summary>
        public Dictionary<String, JSON> Dictionary
        {
            get { return _dictData; }
        }

        /// <summary>
        /// Core array this JSON contains.
        /// </summary>
        public JSON[] Array
        {
            get { return _arrayData; }
        }

        /// <summary>
        /// Core string which this JSON contains.
        /// </summary>
        public String String
        {
            get { return _stringData; }
            // Setting any scalar clears array and dictionary data, so the node changes type;
            // setting null makes it a null node.
            set {
                _arrayData  = null;
                _dictData   = null;
                _keys       = null;
                _stringData = value;
            }
        }

        /// <summary>
        /// Core string which this JSON contains, but empty. This won't be null if not set.
        /// </summary>
        public String SafeString
        {
            get { return _stringData == null ? "" : _stringData; }
            set {
                _arrayData  = null;
                _dictData   = null;
                _keys       = null;
                _stringData = value;
            }
        }

        /// <summary>
        /// Get or set (as an int) the JSON. If the value is invalid the default value is returned.
        /// </summary>
        public long Integer
        {
            get {
                long i;
                // Text that is not a whole long, such as "1.5", reads as 0.
                long.TryParse(_stringData, out i);
                return i;
            }
            set {
                _arrayData  = null;
                _dictData   = null;
                _keys       = null;
                _stringData = value.ToString();
            }
        }

        /// <summary>
        /// Get or set (as a number) the JSON. If the value is invalid the default value is returned.
        /// </summary>
        public double Number
        {
            get {
                double dRes = 0;
                // This returns 0 for text the pattern rejects, even where double.TryParse alone
                // would succeed, as with "NaN".
                if(!String.IsNullOrEmpty(_stringData) && new Regex(@"^-?\d*(\,\d{3})*(\.\d+)?((e|E)(\+|-)?\d+)?$").IsMatch(_stringData)) {
                    double.TryParse(_stringData, out dRes);
                }
                return dRes;
            }
            set {
                _arrayData  = null;
                _dictData   = null;
                _keys       = null;
                // ToString uses the current culture, so the decimal separator may be ','. The
                // IsNumber pattern does not accept ',' as a decimal point.
                _stringData = value.ToString();
            }
        }

        /// <summary>
        /// Get or set (as a bool) the JSON. If the value is invalid the default value is returned.
        /// </summary>
        public bool Boolean
        {
            get {
                // Numbers count as true when non-zero, so "0" is false and "2" is true. Other text
                // must parse as a bool, or it gives false.
                if(IsNumber) {
                    return !Number.Equals(0);
                }

                bool bRes;
                bool.TryParse(_stringData, out bRes);
                return bRes;
            }
            set {
                _arrayData  = null;
                _dictData   = null;
                _keys       = null;
                // This stores "True" or "False", which ToString lowercases on output.
                _stringData = value.ToString();
            }
        }

        /// <summary>
        /// Get or set (as a DateTime) the JSON. If the value is invalid the default value is returned.
        /// </summary>
        public DateTime DateTime
        {
            get {
                DateTime tRes;
                return DateTime.TryParse(_stringData, out tRes) ? tRes : new DateTime();
            }
            set {
                _arrayData  = null;
                _dictData   = null;
                _keys       = null;
                // This stores the culture-dependent general format, unlike the fixed formats of
                // the DateTime constructor.
                _stringData = value.ToString();
            }
        }

        /// <summary>
        /// Get or set (as a Date) the JSON. If the value is invalid the default value is returned.
        /// </summary>
        public DateTime Date
        {
            get {
                DateTime tRes;
                // The time is dropped by formatting as a short date and parsing it back, both in
                // the current culture.
                return DateTime.TryParse(_stringData, out tRes) ? DateTime.Parse(tRes.ToShortDateString()) : new DateTime();
            }
            set {
                _arrayData  = null;
                _dictData   = null;
                _keys       = null;
                _stringData = value.ToString();
            }
        }

        /// <summary>
        /// Get or set (as a Time) the JSON. If the value is invalid the default value is returned.
        /// </summary>
        public DateTime Time
        {
            get {
                DateTime tRes;
                // The short time pattern of common cultures omits seconds. Parsing a time-only
                // string fills in the current day, so the date part is today.
                return DateTime.TryParse(_stringData, out tRes) ? DateTime.Parse(tRes.ToShortTimeString()) : new DateTime();
            }
            set {
                _arrayData  = null;
                _dictData   = null;
                _keys       = null;
                _stringData = value.ToString();
            }
        }

        /// <summary>
        /// Determine the number of child objects. If no child objects are available, this returns 0.
        /// </summary>
        public int Length
        {
            get {
                if(this.IsArray) {
                    return _arrayData.Length;
                }
                else if(this.IsDictionary) {
                    return _dictData.Count;
                }
                else if(this.IsString) {
                    // A string node counts as one element.
                    return 1;
                }

                return 0;
            }
            set {
                if(this.IsArray) {
                    // Truncates or pads with empty nodes; a negative value makes the array
                    // creation throw OverflowException. Remove, Filter and Pop rely on this to
                    // drop the tail.
                    JSON[] clone = new JSON[value];

                    for(int i = 0; i < clone.Length && i < _arrayData.Length; i++) {
                        clone[i] = _arrayData[i];
                    }

                    for(int i = _arrayData.Length; i < clone.Length; i++) {
                        clone[i] = new JSON();
                    }

                    _arrayData = clone;
                }
                else {
                    throw new JSONException("Cannot extend or truncate a non-array JSON");
                }
            }
        }

        /// <summary>
        /// Get or set the key to use if using the ['INDEX'] notation and it's null.
        /// </summary>
        public String KeyIfNull
        {
            // Only the string indexer consults this; constructors always use the default "null".
            get { return _keyIfNull; }
            set { _keyIfNull = value; }
        }

        /// <summary>
        /// String representation of JSON object. This is what is written to a buffer, saved to a file, etc
        /// </summary>
        /// <returns>JSON string</returns>
        public String ToJSON()
        {
            return ToJSON("");
        }

        /// <summary>
        /// String representation of JSON object using a callback method. This is what is written to a buffer, saved to a file, etc
        /// </summary>
        /// <returns>JSON string</returns>
        public String ToJSON(String callback)
        {
            return ToJSON(callback, false);
        }

        /// <summary>
        /// String representation of JSON object using an option to minify the output. This is what is written to a buffer, saved to a file, etc
        /// </summary>
        /// <returns>JSON string</returns>
        public String ToJSON(bool minified)
        {
            return ToJSON("", minified);
        }

        /// <summary>
        /// String representation of JSON object using a callback method, and an option to minify the output. This is what is written to a buffer, saved to a file, etc
        /// </summary>
        /// <returns>JSON string</returns>
        public String ToJSON(String callback, bool minified)
        {
            // Non-minified output indents by three spaces per level.
            String response = minified ? ToString(false, true, 0, 0) : ToString(false, true, 3, 0);
            // With a callback the output is JSON-P: "cb" gives "cb({...});". The name is not
            // checked here; DoResponse checks it.
            return String.IsNullOrEmpty(callback) ? response : (callback + "(" + response + ");");
        }

        /// <summary>
        /// String representation of JSON object, The output isn't indented or nice to read. Values withing double-quotes.
        /// </summary>
        /// <returns>JSON string</returns>
        override public String ToString()
        {
            return ToString(false, true, 0, 0);
        }

        /// <summary>
        /// Overloading ToString to pass the right flags from outside the class
        /// </summary>
        /// <param name="QuoteValues">Whether to add a double-quote around each string value</param>
        String ToString(bool QuoteValues)
        {
            return ToString(QuoteValues, true, 0, 0);
        }

        /// <summary>
        /// Overloading ToString to pass the right flags from outside the class
        /// </summary>
        /// <param name="Indent">How many spaces to use per-indent</param>
        String ToString(int Indent)
        {
            return ToString(false, true, Indent, 0);
        }

        /// <summary>
        /// Overloading ToString to pass the right flags from outside the class
        /// </summary>
        /// <param name="QuoteValues">Whether to add a double-quote around each string value</param>
        /// <param name="QuoteKeys">Whether to add a double-quote around each named key</param>
        String ToString(bool QuoteValues, bool QuoteKeys)
        {
            return ToString(QuoteValues, QuoteKeys, 0, 0);
        }

        /// <summary>
        /// Overloading ToString to pass the right flags from outside the class
        /// </summary>
        /// <param name="QuoteValues">Whether to add a double-quote around each string value</param>
        /// <param name="QuoteKeys">Whether to add a double-quote around each named key</param>
        /// <param name="Indent">How many spaces to use per-indent</param>
        String ToString(bool QuoteValues, bool QuoteKeys, int indent)
        {
            return ToString(QuoteValues, QuoteKeys, indent, 0);
        }

        /// <summary>
        /// The actual ToString method, only called within
        /// </summary>
        /// <param name="QuoteValues">Whether to add a double-quote around each string value</param>
        /// <param name="QuoteKeys">Whether to add a double-quote around each named key</param>
        /// <param name="Indent">How many spaces to use per-indent</param>
        /// <param name="level">The scope for how many levels deep the start is</param>
        String ToString(bool QuoteValues, bool QuoteKeys, int indent, int level)
        {
            StringBuilder sb = new StringBuilder();

            // Output arrays within brackets
            if(this.IsArray) {
                sb.Append("[");

                foreach(JSON value in _arrayData) {
                    if(indent > 0) {
                        // At the first element the buffer holds only "[", so no comma is written
                        // before it.
                        sb.AppendLine(sb.Length > 1 ? "," : "");
                    }
                    else {
                        sb.Append(sb.Length > 1 ? "," : "");
                    }

                    // Children sit at (level + 1) * indent spaces and the closing bracket at level
                    // * indent. With indent 3, top-level children get 3 spaces and their children
                    // get 6.
                    sb.Append(' ', (level + 1) * indent);
                    sb.Append(value.ToString(QuoteValues, QuoteKeys, indent, level + 1));
                }

                if(indent > 0) {
                    // With indent on, an empty array prints as "[", a line break, and "]".
                    sb.AppendLine();
                }

                sb.Append(' ', (level) * indent);
                sb.Append("]");
            }
            // Output dictionaries within curlies
            else if(this.IsDictionary) {
                sb.Append("{");

                // Entries come out in the dictionary's enumeration order, not in _keys order.
                foreach(KeyValuePair<String, JSON> kvp in _dictData) {
                    if(indent > 0) {
                        // At the first entry the buffer holds only "{", so no comma is written.
                        sb.AppendLine(sb.Length > 2 ? "," : "");
                    }
                    else {
                        sb.Append(sb.Length > 2 ? "," : "");
                    }

                    sb.Append(' ', (level + 1) * indent);
                    sb.Append(QuoteKeys ? "\"" : "");
                    sb.Append(ExpandEscapeCharacters(kvp.Key));
                    sb.Append(QuoteKeys ? "\"" : "");
                    sb.Append(":");
                    sb.Append(kvp.Value.ToString(QuoteValues, QuoteKeys, indent, level + 1));
                }

                if(indent > 0) {
                    sb.AppendLine();
                }

                sb.Append(' ', (level) * indent);
                sb.Append("}");
            }
            else {
                if(this.IsNull) {
                    sb.Append("null");
                }
                else {
                    // IsBoolean also accepts "True" and "FALSE", the way bool.TryParse does, so
                    // the stored text is lowercased in place before it is written. The Boolean
                    // setter stores "True" or "False", and this is where that becomes the JSON
                    // literal. Calling ToString therefore changes _stringData.
                    if(IsBoolean) {
                        _stringData = _stringData.ToLower();
                    }

                    // Because && binds tighter than ||, this reads as QuoteValues || !(IsBoolean
                    // || IsNumber) || (the leading-zero test). So a value is quoted when
                    // QuoteValues is set, when it is neither a boolean nor a number, or when it
                    // starts with "0" and is neither "0" nor a "0." decimal. For example, "abc" is
                    // quoted, while "42", "0" and "0.5" are not. "007" passes IsNumber but is
                    // still quoted, so its leading zeros survive a round trip.
                    bool bShouldQuote = (
                        QuoteValues || 
                        (
                            !(IsBoolean || IsNumber) ||                      // It's not a vlaid Boolean or a valid number
                            _stringData.StartsWith("0") && !_stringData.StartsWith("0.") &&                                      // This is a string, 0, or 0int, but not a boolean or number
                            !_stringData.StartsWith("0.") &&                                                                     // Don't parse decimals, they might be string versions of numbers meant for keys which Javascript sees as strings anyway
                            _stringData != "0"                               // It's not just 0, which could be a string boolean equivalent or a valid number, because of the way .NET does coersion
                        )
                    );

                    if(bShouldQuote) {
                        sb.Append("\"");
                    }
                    sb.Append(ExpandEscapeCharacters(_stringData));
                    if(bShouldQuote) {
                        sb.Append("\"");
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Expands escape characters.
        /// </summary>
        /// <param name="s">String to process</param>
        /// <returns>The processed string</returns>
        String ExpandEscapeCharacters(String s)
        {
            // Backslashes must be doubled first; otherwise the backslashes added by the later
            // replacements would be doubled again. Only these characters are escaped, so other
            // control characters, '/' and non-ASCII text are written as they are.
            return
                s
                    .Replace(  @"\" ,   @"\\")
                    .Replace("\""   ,  "\\\"")
                    .Replace(  "\b" ,   "\\b")
                    .Replace(  "\f" ,   "\\f")
                    .Replace(  "\n" ,   "\\n")
                    .Replace(  "\r" ,   "\\r")
                    .Replace(  "\t" ,   "\\t")
            ;
        }

        /// <summary>
        /// Provides a query string conversion of the JSON object
        /// </summary>
        /// <returns>A query string containing the content of the JSON object</returns>
        public String ToQueryString()
        {
            return ToQueryString("?");
        }

        /// <summary>
        /// Provides a query string conversion of the JSON object
        /// </summary>
        /// <param name="prepend">Lead in string for first entry (usually '?' or '&')</param>
        /// <returns>A query string containing the content of the JSON object</returns>
        public String ToQueryString(String prepend)
        {
            // Keys and values are written as stored, with no URL encoding. A nested dictionary
            // continues after "=", so {"a":{"b":"1"}} gives "?a=b=1".
            StringBuilder qs = new StringBuilder(prepend);

            // Start with arrays
            if(this.IsArray) {
                foreach(JSON newValue in _arrayData) {
                    qs.Append(newValue.ToQueryString(""));
                    qs.Append("&");
                }
            }
            // Then dictionaries
            else if(this.IsDictionary) {
                foreach(KeyValuePair<String, JSON> kvp in _dictData) {
                    qs.Append(kvp.Key);
                    qs.Append(kvp.Value.ToQueryString("="));
                    qs.Append("&");
                }
            }
            // Else write the string as is
            else {
                qs.Append(_stringData);
                qs.Append("&");
            }

            // Remove the last '&' inserted, or the original prepend if nothing is in the object
            qs.Remove(qs.Length - 1, 1);
            // We removed the prepend!!!
            if(qs.Length == prepend.Length) {
                // A null or empty value leaves only the prepend, which is then dropped as well, so
                // {"a":null,"b":"1"} gives "?a&b=1".
                return "";
            }

            // Return the result
            return qs.ToString();
        }

        /// <summary>
        /// Return an XML representation of the underlying JSON.
        /// The top level element will contain all keys as direct children, assuming no root object is named.
        /// </summary>
        /// <returns>The XML of the underlying JSON structure</returns>
        public String ToXML()
        {
            // A single-key dictionary becomes that element. Any other shape drops the <root>
            // wrapper, so the result can hold several top-level elements or bare text.
            return this.IsDictionary && this.Length == 1 ? this.ToXmlNode().OuterXml : this.ToXmlNode().InnerXml;
        }

        /// <summary>
        /// Returns the XmlNode which is the XmlRepresentation of the underlying JSON.
        /// The top level element will contain all keys as direct children, assuming no root object is named.
        /// </summary>
        /// <returns>The toot node of the underlying JSON structure.</returns>
        public XmlNode ToXmlNode()
        {
            XmlDocument oXML = new XmlDocument();
            XmlNode root = oXML.CreateElement("root");
            this.ToXmlNode(root);

            // This means the root will be a name instead of an enclosing root object "<root>"
            if(this.IsDictionary && this.Length == 1) {
                // RemoveChild detaches the single element, which still belongs to oXML.
                return root.RemoveChild(root.FirstChild);
            }

            return root;
        }

        /// <summary>
        /// Converts the JSON into a series of XmlNodes in recursive fashion.
        /// </summary>
        /// <param name="root">The current root node being considered</param>
        void ToXmlNode(XmlNode root)
        {
            XmlDocument oDoc = root.OwnerDocument;

            if(this.IsString || this.IsNull) {
                root.AppendChild(oDoc.CreateTextNode(this.String));
            }
            else {
                if(this.IsArray) {
                    // Array elements are appended straight into the parent, so
                    // {"x":[{"a":"1"},{"a":"2"}]} gives <x><a>1</a><a>2</a></x>, and string
                    // elements run together as one text, so ["a","b"] reads "ab".
                    foreach(JSON j in _arrayData) {
                        j.ToXmlNode(root);
                    }
                }
                else {
                    foreach(KeyValuePair<String, JSON> kvp in _dictData) {
                        // Keys become element names as they are. A key that is not a valid XML
                        // name, such as "a b" or "1x", makes CreateElement throw XmlException.
                        XmlNode oNode = oDoc.CreateElement(kvp.Key);
                        // A child with an "_attributes" dictionary has those entries written as
                        // attributes, and its content is taken from its "_value" entry instead of
                        // from the child itself.
                        if(kvp.Value.Contains("_attributes")) {
                            foreach(KeyValuePair<String, JSON> kvpAttr in kvp.Value["_attributes"].Dictionary) {
                                XmlAttribute xmlAttr = oDoc.CreateAttribute(kvpAttr.Key);
                                xmlAttr.Value = kvpAttr.Value.SafeString;
                                oNode.Attributes.Append(xmlAttr);
                            }

                            kvp.Value["_value"].ToXmlNode(oNode);
                        }
                        else {
                            kvp.Value.ToXmlNode(oNode);
                        }
                        root.AppendChild(oNode);
                    }
                }
            }
        }

        /// <summary>
        /// Create an HTTP response from the JSON data.
        /// </summary>
        public void DoResponse()
        {
            // Usually used with ASP.NET pages, handlers, services, etc
            if(HttpContext.Current != null) {
                // The JSON-P name comes from the "callback" query-string value and is checked
                // further on.
                this.DoResponse(HttpContext.Current.Request.QueryString["callback"], "application/json");
            }
            // Otherwise this is probably debug or a console application
            else {
                this.DoResponse("", "application/json");
            }
        }

        /// <summary>
        /// Create an HTTP response from the JSON data.
        /// </summary>
        /// <param name="minified">Indicates whether to reduce the space in the result</param>
        public void DoResponse(bool minified)
        {
            // Usually used with ASP.NET pages, handlers, services, etc
            if(HttpContext.Current != null) {
                this.DoResponse(HttpContext.Current.Request.QueryString["callback"], "application/json", minified);
            }
            // Otherwise this is probably debug or a console application
            else {
                this.DoResponse("", "application/json", minified);
            }
        }

        /// <summary>
        /// Create an HTTP response from the JSON data.
        /// </summary>
        /// <param name="callback">Indicates the callback method to use with JSON-P</param>
        public void DoResponse(String callback)
        {
            this.DoResponse(callback, "application/json");
        }

        /// <summary>
        /// Create an HTTP response from the JSON data.
        /// </summary>
        /// <param name="callback">Indicates the callback method to use with JSON-P</param>
        /// <param name="minified">Indicates whether to reduce the space in the result</param>
        public void DoResponse(String callback, bool minified)
        {
            this.DoResponse(callback, "application/json", minified);
        }

        /// <summary>
        /// Create an HTTP response from the JSON data.
        /// </summary>
        /// <param name="callback">Indicates the callback method to use with JSON-P</param>
        /// <param name="ContentType">Indicates how the 'Content-Type' flag should be set to</param>
        public void DoResponse(String callback, String ContentType)
        {
            this.DoResponse(callback, ContentType, false);
        }

        /// <summary>
        /// Create an HTTP response from the JSON data.
        /// </summary>
        /// <param name="callback">Indicates the callback method to use with JSON-P</param>
        /// <param name="ContentType">Indicates how the 'Content-Type' flag should be set to</param>
        /// <param name="minified">Indicates whether to reduce the space in the result</param>
        public void DoResponse(String callback, String ContentType, bool minified)
        {
            this.DoResponse(callback, ContentType, minified, true);
        }

        /// <summary>
        /// Create an HTTP response from the JSON data.
        /// </summary>
        /// <param name="callback">Indicates the callback method to use with JSON-P</param>
        /// <param name="ContentType">Indicates how the 'Content-Type' flag should be set to</param>
        /// <param name="minified">Indicates whether to reduce the space in the result</param>
        /// <param name="completeResponse">Whether to clear out existing output being written to the stream, and end the response once written</param>
        public void DoResponse(String callback, String ContentType, bool minified, bool completeResponse)
        {
            // JSON-P callbacks must be a plain (optionally dotted) JavaScript function name
            if(!IsValidCallbackName(callback)) {
                // A name that fails the check is dropped, and plain JSON is written instead.
                callback = "";
            }

            // For use with ASP.NET pages, handlers, services, etc
            if(HttpContext.Current != null) {
                if(completeResponse) {
                    // Clear discards anything already buffered for the response.
                    HttpContext.Current.Response.Clear();
                }
                HttpContext.Current.Response.ContentType = ContentType;
                HttpContext.Current.Response.Write(this.ToJSON(callback, minified));
                if(completeResponse) {
                    // In ASP.NET, Response.End stops the request by raising ThreadAbortException,
                    // so with completeResponse set, code after DoResponse does not run.
                    HttpContext.Current.Response.End();
                }
            }
        // Otherwise this is probably debug or a console application
            else {
                Console.Write(this.ToJSON(callback, minified));
            }
        }

        /// <summary>
        /// Checks that a JSON-P callback is empty or a JavaScript identifier path such as "name" or "ns.name".
        /// </summary>
        /// <param name="callback">The callback name to check</param>
        /// <returns>True if the callback is empty or a valid identifier path</returns>
        private static bool IsValidCallbackName(String callback)
        {
            // Empty names and dotted identifiers such as "cb" and "ns.cb" are accepted; "1cb",
            // "a..b" and "cb(1)" are rejected.
            return String.IsNullOrEmpty(callback) ||
                Regex.IsMatch(callback, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");
        }

        /// <summary>
        /// Locate the index of an item in the JSON given an exact string search.
        /// </summary>
        /// <param name="value">The value to search for</param>
        /// <returns>The index where the item resides in the JSON, or -1 if not found</returns>
        public int IndexOf(String value)
        {
            return IndexOf(value, 0, false);
        }

        /// <summary>
        /// Locate the index of an item in the JSON given an exact string search.
        /// </summary>
        /// <param name="value">The value to search for</param>
        /// <param name="startIndex">The index to start the search at</param>
        /// <returns>The index where the item resides in the JSON, or -1 if not found</returns>
        public int IndexOf(String value, int startIndex)
        {
            return IndexOf(value, startIndex, false);
        }

        /// <summary>
        /// Locate the index of an item in the JSON given an exact string search. If successful, the internal index will be updated.
        /// </summary>
        /// <param name="value">The value to search for</param>
        /// <param name="updateInternalIndex">Whether to update the internal index with the index of where the result is located</param>
        /// <returns>The index where the item resides in the JSON, or -1 if not found</returns>
        public int IndexOf(String value, bool updateInternalIndex)
        {
            return IndexOf(value, 0, updateInternalIndex);
        }

        /// <summary>
        /// Locate the index of an item in the JSON given an exact string search. If successful, the internal index will be updated.
        /// </summary>
        /// <param name="value">The value to search for</param>
        /// <param name="startIndex">The index to start the search at</param>
        /// <param name="updateInternalIndex">Whether to update the internal index with the index of where the result is located</param>
        /// <returns>The index where the item resides in the JSON, or -1 if not found</returns>
        public int IndexOf(String value, int startIndex, bool updateInternalIndex)
        {
            if(this.IsArray) {
                for(int i = startIndex; i < _arrayData.Length; i++) {
                    // Only string elements are compared, using ordinal equality.
                    if(_arrayData[i].IsString && _arrayData[i].String.Equals(value)) {
                        if(updateInternalIndex) {
                            _internalIndex = i;
                        }
                        return i;
                    }
                }

                return -1;
            }

            if(this.IsDictionary) {
                // For a dictionary this is the key's position. A startIndex past the key count
                // throws ArgumentOutOfRangeException.
                int i = (new List<String>(_dictData.Keys)).IndexOf(value, startIndex);
                if(updateInternalIndex && i >= 0) {
                    _internalIndex = i;
                }
                return i;
            }

            // For a string node this is a character position found with the current culture's
            // comparison. If stored in InternalIndex, it is read back as a child position.
            int iString = _stringData.IndexOf(value, startIndex);
            if(updateInternalIndex && iString >= 0) {
                _internalIndex = iString;
            }
            return iString;
        }

        /// <summary>
        /// Save the JSON to a file.
        /// </summary>
        /// <param name="filename">The filename to write to</param>
        /// <returns>The JSON object for chaining purposes</returns>
        /// <throws>JSONException if there was an error in writing the file</throws>
        public JSON Save(String filename)
        {
            try {
                if(HttpContext.Current != null) {
                    // In a web context the filename is mapped relative to the application. The
                    // output is the indented form from ToJSON().
                    File.WriteAllText(HttpContext.Current.Server.MapPath(filename), this.ToJSON());
                }
                else {
                    File.WriteAllText(filename, this.ToJSON());
                }
            }
            catch(Exception e) {
                // Any IO or mapping failure comes back as a JSONException, with the original as
                // its inner exception.
                throw new JSONException("Couldn't save JSON '" + filename + "'", e);
            }

            return this;
        }

        /// <summary>
        /// Adds a JSON object to this object given a value.
        /// This collapses into a enclosed in the array brackets from what it originally was.
        /// This can also be used with strings and a Delimeter to form an array
        /// Almost like a 'push'.
        /// </summary>
        /// <param name="value">The value to add as a JSON</param>
        /// <returns>The JSON object for chaining purposes</returns>
        /// <throws>JSONException if this object is a dictionary or contains a 'key' entry and no values</throws>
        public JSON Add(String value)
        {
            if(this.IsArray || this.IsString || this.Length == 0) {
                // On a string node, the write at index 1 turns it into an array, so "a".Add("b")
                // gives ["a","b"]; a null node becomes ["b"].
                this[this.Length] = new JSON(value, false);
            }
            else {
                throw new JSONException("Cannot mix array and dictionary 'Add Chains'.");
            }

            return this;
        }

        /// <summary>
        /// Adds a JSON object to this object given a JSON of any type.
        /// This collapses into a enclosed in the array brackets from what it originally was.
        /// Original elements are preserved and the JSON is appended to the array.
        /// </summary>
        /// <param name="value">The value to add as a JSON</param>
        /// <returns>The JSON object for chaining purposes</returns>
        /// <throws>JSONException if this object is a dictionary or contains a 'key' entry and no values</throws>
        public JSON Add(JSON value)
        {
            if(this.IsArray || this.IsString || this.Length == 0) {
                this[this.Length] = value;
            }
            else if(this.IsDictionary && value.IsDictionary) {
                // Merging two dictionaries shares the children with value and sets each child's
                // Key. Existing keys are replaced and keep their place.
                foreach(JSON kvp in value) {
                    this[kvp.Key, true] = kvp;
                }
            }
            else {
                throw new JSONException("Cannot mix array and dictionary 'Add Chains'.");
            }

            return this;
        }

        /// <summary>
        /// Adds a JSON string to this object given a key and value.
        /// This collapses into a enclosed in the curlies from what it originally was.
        /// </summary>
        /// <param name="key">The key to the JSON Dictionary to add</param>
        /// <param name="value">The value to set the key to</param>
        /// <returns>The JSON object for chaining purposes</returns>
        /// <throws>JSONException if this object is an array or contains no key and no values</throws>
        public JSON Add(String key, String value)
        {
            if(this.IsDictionary || this.Length == 0) {
                // The value is kept as text, unparsed.
                this[key] = new JSON(value, false).SetKey(key);
            }
            else {
                throw new JSONException("Cannot mix array and dictionary 'Add Chains'.");
            }

            return this;
        }

        /// <summary>
        /// Adds a JSON object to this object given a key and a value of type JSON.
        /// This collapses into a enclosed in the curlies from what it originally was.
        /// </summary>
        /// <param name="key">The key to the JSON Dictionary to add</param>
        /// <param name="value">The value to set the key to</param>
        /// <returns>The JSON object for chaining purposes</returns>
        /// <throws>JSONException if this object is an array or contains no key and no values</throws>
        public JSON Add(String key, JSON value)
        {
            if(this.IsDictionary || this.Length == 0) {
                this[key] = value.SetKey(key);
            }
            else {
                throw new JSONException("Cannot mix array and dictionary 'Add Chains'.");
            }

            return this;
        }
        
        /// <summary>
        /// Adds a JSON object to this object given a string path, a value, and a delimeter.
        /// This collapses into a enclosed in the curlies from what it originally was.
        /// </summary>
        /// <param name="path">The path to the JSON Dictionary to add to modeled as such: [PARENT][Delimiter][CHILD]</param>
        /// <param name="value">The value to set the key to.</param>
        /// <param name="Delimiter">The delimeter used to detect depth modeled as such: [PARENT][Delimiter][CHILD]</param>
        /// <returns>The JSON object for chaining purposes</returns>
        /// <throws>JSONException if this object is an array or contains no key and no values</throws>
        public JSON Add(String path, String value, char Delimiter)
        {
            if(this.IsDictionary || this.Length == 0) {
                // Without the delimiter this is a plain keyed add. With '.', adding "a.b" with "x"
                // gives {"a":{"b":"x"}}, and a later "a.c" adds to the same child.
                if(!path.Contains(Delimiter.ToString())) {
                    return this.Add(path, value);
                }

                // Is the path contained already?
                if(this.Contains(path.Split(Delimiter)[0])) {
                    // In this branch the existing child's Key ends up as the whole path (for
                    // example "a.b.c"), since no indexer write follows. In the branch below, the
                    // indexer resets it to the first segment.
                    this[path.Split(Delimiter)[0]].Add(path.Substring(path.IndexOf(Delimiter) + 1), value, Delimiter).SetKey(path);
                }
                else {
                    this[path.Split(Delimiter)[0]] = new JSON().Add(path.Substring(path.IndexOf(Delimiter) + 1), value, Delimiter).SetKey(path);
                }
            }
            else {
                throw new JSONException("Cannot mix array and dictionary 'Add Chains'.");
            }

            return this;
        }

        /// <summary>
        /// Adds a JSON object to this object given a string path, a JSON value, and a delimeter.
        /// This collapses into a enclosed in the curlies from what it originally was.
        /// </summary>
        /// <param name="key">The key to the JSON Dictionary to add</param>
        /// <param name="value">The value to set the key to.</param>
        /// <param name="Delimiter">The delimeter used to detect depth modeled as such: PARENT[Delimiter]CHILD</param>
        /// <returns>The JSON object for chaining purposes</returns>
        /// <throws>JSONException if this object is an array or contains no key and no values</throws>
        public JSON Add(String path, JSON value, char Delimiter)
        {
            if(this.IsDictionary || this.Length == 0) {
                if(!path.Contains(Delimiter.ToString())) {
                    return this.Add(path, value);
                }

                // Is the path contained already?
                if(this.Contains(path.Split(Delimiter)[0])) {
                    this[path.Split(Delimiter)[0]].Add(path.Substring(path.IndexOf(Delimiter) + 1), value, Delimiter).SetKey(path);
                }
                else {
                    this[path.Split(Delimiter)[0]] = new JSON().Add(path.Substring(path.IndexOf(Delimiter) + 1), value, Delimiter).SetKey(path);
                }
            }
            else {
                throw new JSONException("Cannot mix array and dictionary 'Add Chains'.");
            }

            return this;
        }

        /// <summary>
        /// Concatenates the arguments onto the end of the JSON.
        /// </summary>
        /// <param name="args">The JSONs to concatenate</param>
        /// <returns>The JSON object for chaining purposes</returns>
        /// <throws>JSONException if this object is a dictionary or contains a 'key' entry and no values</throws>
        public JSON Concat(params JSON[] args)
        {
            // Push all to the end
            if(this.IsArray) {
                foreach(JSON j in args) {
                    if(j != null && !j.IsNull) {
                        if(j.IsArray) {
                            // The elements of an array argument are spliced in and shared with it.
                            // Other arguments, dictionaries included, are added as single
                            // elements.
                            JSON[] oClone = new JSON[_arrayData.Length + j.Array.Length];
                            _arrayData.CopyTo(oClone, 0);
                            j.Array.CopyTo(oClone, _arrayData.Length);
                            _arrayData = oClone;
                        }
                        else {
                            this.Add(j);
                        }
                    }
                }
            }
            // Append all new
            else if(this.IsDictionary) {
                foreach(JSON j in args) {
                    if(j != null && !j.IsNull) {
                        if(j.IsDictionary) {
                            foreach(JSON kvp in j) {
                                // On repeated keys, later arguments win.
                                this[kvp.Key, true] = kvp;
                            }
                        }
                        else {
                            throw new JSONException("Cannot mix array and dictionary concatinations.");
                        }
                    }
                }
            }
            else if(this.IsNull) {
                // A null node takes its type from the first argument that has one, then runs again
                // with all the arguments.
                foreach(JSON j in args) {
                    if(j.IsArray) {
                        _arrayData = new JSON[0];
                        this.Concat(args);
                        break;
                    }
                    else if(j.IsDictionary) {
                        _dictData = new Dictionary<String, JSON>();
                        _keys = new List<String>();
                        this.Concat(args);
                        break;
                    }
                    else if(j.IsString) {
                        _stringData = "";
                        this.Concat(args);
                        break;
                    }
                }
            }
            else {
                foreach(JSON j in args) {
                    this.Add(j);
                }
            }

            return this;
        }

        /// <summary>
        /// Removes an item from a JSON Array given a value. This is equivalent to removing a key, but instead removes
        /// all instances of a certain value in an array.
        /// This can be useful to remove all elements from a list that have a particular value.
        /// </summary>
        /// <param name="value">The value to search for and remove</param>
        /// <returns>The JSON object for chaining purposes</returns>
        public JSON Remove(String value)
        {
            if(this.IsArray) {
                int iDelta = 0;

                for(int i = 0; i < this.Length; i++) {
                    // value.Equals compares against each element's text; non-string elements have
                    // null text and never match. Worked example: removing "a" from
                    // ["a","b","a","c"] counts two removals, shifts "b" and "c" left by the count
                    // so far, and truncates to ["b","c"].
                    if(value.Equals(_arrayData[i].String)) {
                        iDelta++;
                    }
                    else if(iDelta > 0 && i - iDelta >= 0) {
                        _arrayData[i - iDelta] = _arrayData[i];
                    }
                }

                this.Length -= iDelta;
            }
            else if(this.IsDictionary) {
                if(_dictData.ContainsKey(value)) {
                    _dictData.Remove(value);
                    _keys.Remove(value);
                }
            }
            else {
                // On a string node, every occurrence of value is cut out of the text.
                _stringData = _stringData.Replace(value, "");
            }

            return this;
        }

        /// <summary>
        /// Removes an item from a JSON Array given a value. This is equivalent to removing a key, but instead removes
        /// all instances of a certain value in an array.
        /// This can be useful to remove all elements from a list that have a particular value.
        /// </summary>
        /// <param name="value">The value to search for and remove</param>
        /// <returns>The JSON object for chaining purposes</returns>
        public JSON Remove(JSON value)
        {
            if(this.IsArray) {
                int iDelta = 0;

                for(int i = 0; i < this.Length; i++) {
                    // Equality here is this class's structural ==.
                    if(_arrayData[i].Equals(value)) {
                        iDelta++;
                    }
                    else if(iDelta > 0 && i - iDelta >= 0) {
                        _arrayData[i - iDelta] = _arrayData[i];
                    }
                }

                this.Length -= iDelta;
            }
            else if(this.IsDictionary) {
                // For a dictionary, the value's Key decides what is removed, not its content.
                if(_dictData.ContainsKey(value.Key)) {
                    _dictData.Remove(value.Key);
                    _keys.Remove(value.Key);
                }
            }
            else {
                _stringData = _stringData.Replace(value.SafeString, "");
            }

            return this;
        }

        /// <summary>
        /// Removes all elements in a JSON given an array or dictionary of values to remove from the current object. 
        /// This can be useful to remove all elements from a list that have a particular value, or to remove all values found in a particular list.
        /// </summary>
        /// <param name="values">The value to search for and remove</param>
        /// <returns>The JSON object for chaining purposes</returns>
        public JSON RemoveEach(JSON values)
        {
            if(values.IsArray) {
                foreach(JSON j in values) {
                    this.Remove(j);
                }
            }
            else if(values.IsDictionary) {
                foreach(JSON j in values) {
                    if(this.IsDictionary && _dictData.ContainsKey(j.Key)) {
                        // Each entry is removed from the child under the same key; for a string
                        // child, the entry's text is cut out of it.
                        this[j.Key].Remove(j);
                    }
                }
            }
            else if(values.IsString) {
                this.Remove(values.String);
            }

            return this;
        }

        /// <summary>
        /// Removes all items from a JSON except a List of items, which is a comma separated list of items to keep.
        /// This can be useful to remove all elements from a list that don't match any element in another list.
        /// </summary>
        /// <param name="value">The list of items to keep. The rest are removed.</param>
        /// <returns>The JSON object for chaining purposes</returns>
        public JSON Filter(String value)
        {
            // The list is lowercased, split on commas not preceded by a backslash, and each "\,"
            // becomes a literal comma, so "a,b\,c" keeps "a" and "b,c". '¦' serves as the split
            // mark, so an item that itself contains '¦' is split there.
            value = Regex.Replace(value.ToLower(), @"(?<!\\),", "¦").Replace(@"\,", ",");
            String[] values = value.Split('¦');

            if(this.IsArray) {
                int iDelta = 0;

                for(int i = 0; i < this.Length; i++) {
                    bool lInFilters = false;

                    foreach(String s in values) {
                        // Matching is case-insensitive, through ToLower on both sides.
                        if(_arrayData[i].SafeString.ToLower().Equals(s)) {
                            lInFilters = true;
                            break;
                        }
                    }

                    if(!lInFilters) {
                        iDelta++;
                    }
                    else if(iDelta > 0 && i - iDelta >= 0) {
                        _arrayData[i - iDelta] = _arrayData[i];
                    }
                }

                this.Length -= iDelta;
            }
            else if(this.IsDictionary) {
                List<String> oRemove = new List<String>();

                foreach(KeyValuePair<String, JSON> kvp in _dictData) {
                    bool lInFilters = false;

                    foreach(String s in values) {
                        if(kvp.Key.ToLower().Equals(s)) {
                            lInFilters = true;
                            break;
                        }
                    }

                    if(!lInFilters) {
                        oRemove.Add(kvp.Key);
                    }
                }

                foreach(String key in oRemove) {
                    _dictData.Remove(key);
                    _keys.Remove(key);
                }
            }
            else {
                // On a string node, the processed list is used as a case-insensitive regex, and
                // only the matched text is kept, joined in order.
                MatchCollection mc = Regex.Matches(_stringData, value, RegexOptions.IgnoreCase);
                _stringData = "";

                foreach(Match m in mc) {
                    _stringData += m.ToString();
                }
            }

            return this;
        }

        /// <summary>
        /// Removes all items from a JSON except those which are found in the given JSON, filters can't wrap inside of containers.
        /// This can be useful to remove all elements from a list that don't match any element in another list.
        /// </summary>
        /// <param name="filters">The list of items to keep. The rest are removed.</param>
        /// <returns>The JSON object for chaining purposes</returns>
        public JSON Filter(JSON filters)
        {
            if(this.IsArray) {
                int iDelta = 0;

                for(int i = 0; i < this.Length; i++) {
                    bool lInFilters = false;

                    if(filters.IsArray) {
                        foreach(JSON j in filters) {
                            // Unlike Filter(String), these comparisons are ordinal and
                            // case-sensitive.
                            if(_arrayData[i].SafeString.Equals(j.String)) {
                                lInFilters = true;
                                break;
                            }
                        }
                    }
                    else if(!filters.IsDictionary && _arrayData[i].Equals(filters)) {
                        lInFilters = true;
                    }

                    // Elements that already matched are left as they are; the others are filtered
                    // in place, so a kept element can come back reduced. A container element
                    // always survives this test, because filtering leaves it a container, possibly
                    // empty, never null.
                    if(!lInFilters && !_arrayData[i].Filter(filters).IsNull) {
                        lInFilters = true;
                    }

                    if(!lInFilters) {
                        iDelta++;
                    }
                    else if(iDelta > 0 && i - iDelta >= 0) {
                        _arrayData[i - iDelta] = _arrayData[i];
                    }
                }

                this.Length -= iDelta;
            }
            else if(this.IsDictionary) {
                List<String> oRemove = new List<String>();

                foreach(KeyValuePair<String, JSON> kvp in _dictData) {
                    bool lInFilters = false;

                    if(filters.IsArray) {
                        foreach(JSON j in filters) {
                            if(kvp.Key.Equals(j.String)) {
                                lInFilters = true;
                                break;
                            }
                        }
                    }
                    else if(filters.IsDictionary) {
                        foreach(JSON j in filters) {
                            if(kvp.Key.Equals(j.Key)) {
                                lInFilters = true;
                                // A dictionary filter recurses: the kept value is filtered with
                                // the filter's child of the same key.
                                kvp.Value.Filter(j);
                                break;
                            }
                        }
                    }
                    else if(kvp.Key.Equals(filters.String)) {
                        lInFilters = true;
                    }

                    if(!lInFilters) {
                        oRemove.Add(kvp.Key);
                    }
                }

                foreach(String key in oRemove) {
                    _dictData.Remove(key);
                    _keys.Remove(key);
                }
            }
            else {
                String input = this.SafeString;
                // Starting from null means the node ends up null when nothing matches. Each filter
                // string is a regex, and the matches are joined per filter, in order.
                _stringData = null;

                if(filters.IsArray) {
                    foreach(JSON j in filters) {
                        MatchCollection mc = Regex.Matches(input, j.String);
                        foreach(Match m in mc) {
                            _stringData += m.ToString();
                        }
                    }
                }
                else if(filters.IsDictionary) {
                    foreach(JSON j in filters) {
                        MatchCollection mc = Regex.Matches(input, j.Key);
                        foreach(Match m in mc) {
                            _stringData += m.ToString();
                        }
                    }
                }
                else {
                    MatchCollection mc = Regex.Matches(input, filters.String);
                    foreach(Match m in mc) {
                        _stringData += m.ToString();
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// This will search the JSON recursively to find a particular key in the structure.
        /// </summary>
        /// <param name="key">The key to search for</param>
        /// <returns>The JSON found using the key search, or null if it can't be found</returns>
        public JSON Find(String key)
        {
            if(this.IsArray) {
                foreach(JSON j in _arrayData) {
                    // The search is depth-first: a dictionary checks its own keys before
                    // descending, and array elements are searched in order. A hit returns the live
                    // child, not a copy.
                    JSON res = j.Find(key);
                    // A match whose value is a null node looks the same as a miss here, so the
                    // search continues past it.
                    if(!res.IsNull) {
                        return res;
                    }
                }
            }
            else if(this.IsDictionary) {
                if(_dictData.ContainsKey(key)) {
                    return _dictData[key];
                }

                foreach(KeyValuePair<String, JSON> kvp in _dictData) {
                    JSON res = kvp.Value.Find(key);
                    if(!res.IsNull) {
                        return res;
                    }
                }
            }

            // A miss returns a new empty node.
            return new JSON();
        }

        /// <summary>
        /// This will search the JSON recursively to find a particular path:key in the structure using defaults of '.' to delimit the levels of containers.
        /// </summary>
        /// <param name="path">The path of the key to search for - modeled like: PARENT.CHILD</param>
        /// <returns>The JSON found using the path search, or null if it can't be found</returns>
        public JSON FindAt(String path)
        {
            return FindAt(path, '.');
        }

        /// <summary>
        /// This will search the JSON recursively to find a particular path:key in the structure using a delimiter to identify the levels of containers.
        /// </summary>
        /// <param name="path">The path of the key to search for - modeled like: PARENT[Delimiter]CHILD</param>
        /// <param name="Delimiter">The delimiter to use to split the levels of the container search</param>
        /// <returns>The JSON found using the path search, or null if it can't be found</returns>
        public JSON FindAt(String path, char Delimiter)
        {
            int iIndex = 0;

            if(!path.Contains(Delimiter.ToString())) {
                if(this.IsDictionary && this.Contains(path)) {
                    // A key is tried before a position, so a key "0" wins over position 0.
                    return this[path];
                }
                else if(int.TryParse(path, out iIndex)) {
                    // Lookups go through the indexers, so with DynamicAllocation on, a missing
                    // index is added.
                    return this[iIndex];
                }
            }
            else {
                String[] parts = path.Split(Delimiter);

                if(this.IsDictionary && this.Contains(parts[0])) {
                    // For example, "employees.2.lastName" takes key "employees", then position 2,
                    // then key "lastName", and a "-1" segment picks the last element. A key that
                    // contains the delimiter cannot be reached.
                    return this[parts[0]].FindAt(path.Substring(parts[0].Length + 1), Delimiter);
                }
                else if(int.TryParse(parts[0], out iIndex)) {
                    return this[iIndex].FindAt(path.Substring(parts[0].Length + 1), Delimiter);
                }
            }

            return new JSON();
        }

        /// <summary>
        /// Clears the JSON object. This will remove all object references as if the JSON object was just created/set to null.
        /// It will be an empty JSON and all dynamic flags will be cleared.
        /// </summary>
        /// <returns>The JSON object for chaining</returns>
        public JSON Clear()
        {
            _stringData      = null;
            _arrayData       = null;
            _dictData        = null;
            _keys            = null;
            _internalIndex   = 0;
            // _index becomes 0 here, not the -1 a new node starts with. The parent link and
            // KeyIfNull are kept.
            _index           = 0;
            _key             = null;
            _dynamicAllocation = false;
            return this;
        }

        /// <summary>
        /// Copies the given JSON to this current one. This is a mutable, deep copy.
        /// Adding items to this JSON WILL NOT add them in the original.
        /// </summary>
        /// <param name="j">The JSON to copy</param>
        /// <returns>The JSON object for chaining</returns>
        public JSON Copy(JSON j)
        {
            // j must be another object, because this node's fields are replaced before j's content
            // is read. Children are copied recursively. This node does not take Key or Index from
            // j, while dictionary children get their key back through SetKey.
            if(j.IsArray) {
                _stringData = null;
                _dictData   = null;
                _keys       = null;
                _arrayData  = new JSON[j.Length];

                for(int i = 0; i < j.Length; i++) {
                    _arrayData[i] = (new JSON()).Copy(j[i]);
                }
            }
            else if(j.IsDictionary) {
                _stringData = null;
                _arrayData  = null;
                _dictData   = new Dictionary<String,JSON>();

                foreach(KeyValuePair<String, JSON> kvp in j.Dictionary) {
                    _dictData.Add(kvp.Key, (new JSON()).Copy(kvp.Value).SetKey(kvp.Key));
                }

                _keys = new List<String>();
                // j._keys is copied as it is, so a dictionary j must have its _keys list.
                foreach(String key in j._keys) {
                    _keys.Add(key);
                }
            }
            else {
                _arrayData  = null;
                _dictData   = null;
                _keys       = null;
                _stringData = j.String;
            }

            _internalIndex = j._internalIndex;
            _dynamicAllocation = j._dynamicAllocation;
            return this;
        }

        /// <summary>
        /// Does a shallow copy of a JSON to this current one. This is a mutable, shallow copy.
        /// Adding items to this JSON WILL add them in the original.
        /// </summary>
        /// <param name="j">The JSON to copy</param>
        /// <returns>The JSON object for chaining</returns>
        public JSON Clone(JSON j)
        {
            // Containers are shared, so adding to either node shows in both. Unlike Copy, Key and
            // Index are taken from j.
            _stringData       = j._stringData;
            _arrayData        = j._arrayData;
            _dictData         = j._dictData;
            _keys             = j._keys;
            _key              = j._key;
            _index            = j._index;
            _internalIndex    = j._internalIndex;
            _dynamicAllocation = j._dynamicAllocation;
            return this;
        }

        /// <summary>
        /// Does a deep copy of the JSON to a new object.
        /// </summary>
        /// <returns>The a cloned JSON of the current object.</returns>
        public JSON Copy()
        {
            return new JSON().Copy(this);
        }

        /// <summary>
        /// Adds a JSON object to this object given a value.
        /// This collapses into a enclosed in the array brackets from what it originally was.
        /// This can also be used with strings and a Delimeter to form an array
        /// Almost like a basic 'push'.
        /// </summary>
        /// <param name="value">The value to add as a JSON</param>
        /// <returns>The JSON object for chaining purposes</returns>
        /// <throws>JSONException if the object is a dictionary</throws>
        public JSON Push(String value)
        {
            if(this.IsArray || this.IsString || this.Length == 0) {
                // This behaves like Add(String), except that a dictionary is rejected with a
                // different message.
                this[this.Length] = new JSON(value, false);
            }
            else {
                throw new JSONException("Cannot push a value into a non-array based JSON.");
            }

            return this;
        }

        /// <summary>
        /// Adds a JSON object to this object given a JSON value.
        /// This collapses into a enclosed in the array brackets from what it originally was.
        /// Almost like a 'push'.
        /// </summary>
        /// <param name="value">The value to add as a JSON</param>
        /// <returns>The JSON object for chaining purposes</returns>
        /// <throws>JSONException if the object is a dictionary</throws>
        public JSON Push(JSON value)
        {
            if(this.IsArray || this.IsString || this.Length == 0) {
                this[this.Length] = value;
            }
            else {
                throw new JSONException("Cannot push a value into a non-array based JSON.");
            }

            return this;
        }

        /// <summary>
        /// Peeks at the top of a array based JSON and returns a copy of the top-most element (the last added element).
        /// </summary>
        /// <returns>If this is a non-empty array, it returns the last element added. If this object is a dictionary or empty, this returns empty.</returns>
        public JSON Peek()
        {
            // This returns the last element itself, not a copy; on a string node, that is the node
            // itself.
            return this.Length > 0 && !this.IsDictionary ? this[this.Length - 1] : new JSON();
        }

        /// <summary>
        /// Pops the top element (last elemnt added) off an array based JSON.
        /// This is destructive and mutable. It condenses the JSON padding after the pop.
        /// </summary>
        /// <returns>If the JSON is a non-empty array, it returns the element popped off the top. Otherwise empty.</returns>
        public JSON Pop()
        {
            JSON res = new JSON();

            if(this.Length > 0 && !this.IsDictionary) {
                // The result is a deep copy, taken before the array is shortened by one.
                res.Copy(this[this.Length - 1]);
                this.Length--;
            }

            return res;
        }

        /// <summary>
        /// Sorts the JSON in ascending order. This applies to arrays and dictionaries.
        /// </summary>
        /// <returns>The JSON objects for chaining purpoises.</returns>
        public JSON Sort()
        {
            return Sort(null, '.', false);
        }

        /// <summary>
        /// Sorts the JSON given a path to sort on in ascending order. This applies to arrays and dictionaries.
        /// The delimiter defaults to '.'.
        /// </summary>
        /// <param name="Path">The path to sort on, modelled like: PARENT.CHILD</param>
        /// <returns>The JSON object for chaining purposes</returns>
        public JSON Sort(String Path)
        {
            return Sort(Path, '.', false);
        }

        /// <summary>
        /// Sorts the JSON given a path to sort on, and a delimiter to use in ascending order. This applies to arrays and dictionaries.
        /// </summary>
        /// <param name="Path">The path to sort on, modelled like: PARENT[Delimiter]CHILD</param>
        /// <param name="Delimiter">The delimiter used to separate containers in the path</param>
        /// <returns>The JSON object for chaining purposes</returns>
        public JSON Sort(String Path, char Delimiter)
        {
            return Sort(Path, Delimiter, false);
        }

        /// <summary>
        /// Sorts the JSON in descending order. This applies to arrays and dictionaries.
        /// </summary>
        /// <returns>The JSON objects for chaining purpoises.</returns>
        public JSON SortDesc()
        {
            return Sort(null, '.', true);
        }

        /// <summary>
        /// Sorts the JSON given a path to sort on in descending order. This applies to arrays and dictionaries.
        /// The delimiter defaults to '.'.
        /// </summary>
        /// <param name="Path">The path to sort on, modelled like: PARENT.CHILD</param>
        /// <returns>The JSON object for chaining purposes</returns>
        public JSON SortDesc(String Path)
        {
            return Sort(Path, '.', true);
        }

        /// <summary>
        /// Sorts the JSON given a path to sort on, and a delimiter to use in descending order. This applies to arrays and dictionaries.
        /// </summary>
        /// <param name="Path">The path to sort on, modelled like: PARENT[Delimiter]CHILD</param>
        /// <param name="Delimiter">The delimiter used to separate containers in the path</param>
        /// <returns>The JSON object for chaining purposes</returns>
        public JSON SortDesc(String Path, char Delimiter)
        {
            return Sort(Path, Delimiter, true);
        }

        /// <summary>
        /// Sorts the JSON given a path to sort on, and a delimiter to use in descending order. This applies to arrays and dictionaries.
        /// </summary>
        /// <param name="Path">The path to sort on, modelled like: PARENT[Delimiter]CHILD</param>
        /// <param name="Delimiter">The delimiter used to separate containers in the path</param>
        /// <param name="Desc">Whether to sort in descending order</param>
        /// <returns>The JSON object for chaining purposes</returns>
        public JSON Sort(String Path, char Delimiter, bool Desc)
        {
            // This is a bubble sort that stops after a pass with no swap: swap starts each pass as
            // true and any exchange clears it. Worked example: [3,1,2] ascending takes one pass
            // with two swaps to reach [1,2,3], then one pass with none.
            int n = this.Length - 1;

            for(bool swap = false; n > 0 && !swap; n--) {
                swap = true;

                for(int i = 0; i < n; i++) {
                    if(String.IsNullOrEmpty(Path)) {
                        JSON compLeft  = this[i];
                        JSON compRight = this[i+1];

                        if(this.IsDictionary) {
                            // Dictionaries are ordered by key, each key going through the parsing
                            // constructor, so keys "10" and "9" compare as numbers.
                            compLeft  = new JSON(compLeft .Key);
                            compRight = new JSON(compRight.Key);
                        }

                        // Null nodes move right in both directions, so they end up last.
                        if((compLeft.IsNull || (compLeft > compRight && !Desc) || (compLeft < compRight && Desc)) && !compRight.IsNull) {
                            this.Swap(i, i + 1);
                            swap = false;
                        }
                    }
                    else {
                        // Find based on the specific path
                        JSON compLeft  = this[i].FindAt(Path, Delimiter);
                        // Elements where the path is missing read as null nodes and sink to the
                        // end.
                        JSON compRight = this[i + 1].FindAt(Path, Delimiter);

                        // Swap if the left is bigger than the right
                        if(compLeft.IsNull || (compLeft > compRight && !Desc) || (compLeft < compRight && Desc)) {
                            if(!compRight.IsNull) {
                                this.Swap(i, i + 1);
                                swap = false;
                            }
                        }
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Swaps elements in an array based JSON given two indices. This doesn't apply to dictionaries or empty objects.
        /// </summary>
        /// <param name="indexA">The first index to swap on.</param>
        /// <param name="indexB">The second index to swap on.</param>
        /// <returns>The JSON object for chaining purposes</returns>
        public JSON Swap(int indexA, int indexB)
        {
            // Reads go through the indexer, so with DynamicAllocation on, an index past the end is
            // added first.
            if(!this[indexA].IsNull || !this[indexB].IsNull) {
                // Structurally equal elements are not exchanged, which leaves the order unchanged
                // anyway.
                if(this[indexA] != this[indexB]) {
                    if(this.IsArray) {
                        JSON jTemp = this[indexA];
                        this[indexA] = this[indexB];
                        this[indexB] = jTemp;
                    }

                    if(this.IsDictionary) {
                        // The dictionary is rebuilt by re-adding entries in the new order, and
                        // _keys is swapped to match.
                        Dictionary<String, JSON> clone = new Dictionary<String, JSON>(_dictData);
                        _dictData.Clear();

                        for(int i = 0; i < clone.Count; i++) {
                            if(i == indexA) {
                                _dictData.Add(new List<String>(clone.Keys)[indexB], clone[new List<String>(clone.Keys)[indexB]]);
                            }
                            else if(i == indexB) {
                                _dictData.Add(new List<String>(clone.Keys)[indexA], clone[new List<String>(clone.Keys)[indexA]]);
                            }
                            else {
                                _dictData.Add(new List<String>(clone.Keys)[i], clone[new List<String>(clone.Keys)[i]]);
                            }
                        }

                        String temp = _keys[indexA];
                        _keys[indexA] = _keys[indexB];
                        _keys[indexB] = temp;
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Gets the maximum JSON value in an array JSON. Doesn't apply to dictionaries or empty objects.
        /// Maximum value is defined as a mathematical comparison between all elements of an array. 
        /// This uses the actual value of each element in the JSON to compare them.
        /// </summary>
        /// <returns>The in-memory copy of the array element that has the maximum value of the set based on ASCII comparison</returns>
        public JSON GetMax()
        {
            return GetMax("");
        }

        /// <summary>
        /// Gets the maximum JSON value in an array JSON. Doesn't apply to dictionaries or empty objects.
        /// Maximum value is defined as a mathematical comparison between all elements of an array. 
        /// This uses the value of each child defined, assumes an array of dictionaries, to reduce the comparison
        /// to that value.
        /// </summary>
        /// <param name="key">The key inside each object to compare against. For example: Age</param>
        /// <returns>The in-memory copy of the object that has the maximum value of the set based on ASCII comparison</returns>
        public JSON GetMax(String key)
        {
            // This starts from element 0 and keeps the first of equal maxima. The element itself
            // is returned, so changes to it show in the array. Elements without key read as null
            // nodes, so they never win, and a start element without the key is replaced by the
            // first element that has it.
            JSON jMax = this[0];

            if(this.IsArray) {
                foreach(JSON j in this) {
                    if(String.IsNullOrEmpty(key)) { 
                        if(j > jMax) {
                            jMax = j;
                        }
                    }
                    else if(j[key] > jMax[key]) {
                        jMax = j;
                    }
                }

                return jMax;
            }

            return this;
        }

        /// <summary>
        /// Gets the minimum JSON value in an array JSON. Doesn't apply to dictionaries or empty objects.
        /// Minimum value is defined as a mathematical comparison between all elements of an array. 
        /// This uses the actual value of each element in the JSON to compare them.
        /// </summary>
        /// <returns>The in-memory copy of the array element that has the minimum value of the set based on ASCII comparison</returns>
        public JSON GetMin()
        {
            return GetMin("");
        }

        /// <summary>
        /// Gets the minimum JSON value in an array JSON. Doesn't apply to dictionaries or empty objects.
        /// Minimum value is defined as a mathematical comparison between all elements of an array. 
        /// This uses the value of each child defined, assumes an array of dictionaries, to reduce the comparison
        /// to that value.
        /// </summary>
        /// <param name="key">The key inside each object to compare against. For example: Age</param>
        /// <returns>The in-memory copy of the object that has the minimum value of the set based on ASCII comparison</returns>
        public JSON GetMin(String key)
        {
            // The same rules as GetMax apply with <; a start element without the key is replaced
            // by the first element that has it.
            JSON jMin = this[0];

            if(this.IsArray) {
                foreach(JSON j in this) {
                    if(String.IsNullOrEmpty(key)) { 
                        if(j < jMin) {
                            jMin = j;
                        }
                    }
                    else if(j[key] < jMin[key]) {
                        jMin = j;
                    }
                }

                return jMin;
            }

            return this;
        }

        /// <summary>
        /// Sets the dynamic allocation flag to true for all child operations on this JSON object.
        /// This means that any lookup with a key or index that is invalid, now causes the JSON to expand in length,
        /// rather than return an empty object.
        /// </summary>
        /// <returns>The JSON object for chaining.</returns>
        public JSON SetDynamic()
        {
            _dynamicAllocation = true;
            return this;
        }

        /// <summary>
        /// Sets, or disables the dynamic allocation flag to or from true, for all child operations on this JSON object.
        /// This means that any lookup with a key or index that is invalid, now causes the JSON to expand in length,
        /// rather than return an empty object.
        /// </summary>
        /// <param name="dynamicAllocation">The state to set the flag to</param>
        /// <returns>The JSON object for chaining.</returns>
        public JSON SetDynamic(bool dynamicAllocation)
        {
            _dynamicAllocation = dynamicAllocation;
            return this;
        }

        /// <summary>
        /// Pivots a JSON object where specific valueKey values in the dictionary is attributed to their
        /// value in another key called 'primaryKey'. For example: "['primaryKey']['valueKey'] <-- becomes --> ['valueKey']['primaryKey']"
        /// </summary>
        /// <param name="primaryKey">The key in the dictionary that identifes the KEY to pivot on.</param>
        /// <returns>The JSON object for chaining.</returns>
        public JSON Pivot(String primaryKey)
        {
            return Pivot(primaryKey, "");
        }

        /// <summary>
        /// Pivots a JSON object where specific valueKey values in the dictionary is attributed to their
        /// value in another key called 'primaryKey'. For example: "['primaryKey']['valueKey'] <-- becomes --> ['valueKey']['primaryKey']"
        /// </summary>
        /// <param name="primaryKey">The key in the dictionary that identifes the KEY to pivot on.</param>
        /// <returns>The JSON object for chaining.</returns>
        public JSON Pivot(String primaryKey, bool append)
        {
            return Pivot(primaryKey, "", append);
        }

        /// <summary>
        /// Pivots a JSON object where specific valueKey values in the dictionary is attributed to their
        /// value in another key called 'primaryKey'. For example: "['primaryKey']['valueKey'] <-- becomes --> ['valueKey']['primaryKey']"
        /// </summary>
        /// <param name="primaryKey">The key in the dictionary that identifes the KEY to pivot on.</param>
        /// <param name="valueKey">The key in the dictionary that identifes the VALUE to have assigned.</param>
        /// <returns>The JSON object for chaining.</returns>
        public JSON Pivot(String primaryKey, String valueKey)
        {
            return Pivot(primaryKey, valueKey, false);
        }

        /// <summary>
        /// Pivots a JSON object where specific valueKey values in the dictionary is attributed to their
        /// value in another key called 'primaryKey'. For example: "['primaryKey']['valueKey'] <-- becomes --> ['valueKey']['primaryKey']"
        /// </summary>
        /// <param name="primaryKey">The key in the dictionary that identifes the KEY to pivot on.</param>
        /// <param name="valueKey">The key in the dictionary that identifes the VALUE to have assigned.</param>
        /// <param name="append">Whether to append the result to existing pivot values.</param>
        /// <returns>The JSON object for chaining.</returns>
        public JSON Pivot(String primaryKey, String valueKey, bool append)
        {
            // The flag is switched on for the run and switched off on a normal return, whatever it
            // was before. If an exception escapes, it stays on.
            _dynamicAllocation = true;
            if(this.Length > 0) {
                JSON result = new JSON().SetDynamic();

                // This is an array of dictionaries.
                if(this[0].IsDictionary) {
                    int iCount = 0;
                    while(!this.IsOutOfRange) {
                        // this[false] reads the current row without advancing. The row moves on
                        // exactly once per pass, through the this[true] below.
                        if(!this[false].IsDictionary) {
                            throw new JSONException("Unable to pivot a JSON of varying types.");
                        }

                        // Rows whose primaryKey is missing or empty get generated keys "_other0",
                        // "_other1" and so on, numbered in the order they are met.
                        String pivotKey = this[false][primaryKey].SafeString;
                        if(String.IsNullOrEmpty(pivotKey)) {
                            pivotKey = "_other" + (iCount++);
                        }
                        // Without append, a repeated pivot value overwrites the earlier row. With
                        // append, the first Add turns the empty dynamic slot into an array and
                        // later rows are pushed onto it, giving {"k":[row1,row2]}.
                        if(append) {
                            if(String.IsNullOrEmpty(valueKey)) {
                                // Remove changes the source row itself: its primaryKey entry is
                                // dropped before the row is stored under pivotKey.
                                result[pivotKey].Add(this[true].Remove(primaryKey));
                            }
                            else {
                                result[pivotKey].Add(this[true][valueKey]);
                            }
                        }
                        else {
                            if(String.IsNullOrEmpty(valueKey)) {
                                result[pivotKey] = this[true].Remove(primaryKey);
                            }
                            else {
                                result[pivotKey] = this[true][valueKey];
                            }
                        }
                    }

                    // The result is deep-copied in, so rows shared with the source during the loop
                    // are replaced by copies, and InternalIndex becomes the result's 0.
                    this.Copy(result);
                }
                else {
                    throw new JSONException("Unable to pivot on primaryKey. This only works on an Array of Dictionaries.");
                }
            }

            _dynamicAllocation = false;
            return this;
        }

        /// <summary>
        /// Pivots an associative array over and inverts it's data if it's an array.
        /// For example:
        /// {
        ///   'osx': {
        ///     'processor' : 'intel',
        ///     'os' : 'Mac OSX',
        ///   },
        ///   'mobile' : {
        ///      'android' : {
        ///         'mobileLink' : 'http:/m.android.com',
        ///         'desktopLink' : 'http:/android.com',
        ///      },
        ///      'ios' : {
        ///         'mobileLink' : 'http:/m.apple.com',
        ///         'desktopLink' : 'http:/apple.com',
        ///      }
        ///   }
        ///  }
        /// }
        /// 
        /// This method becomes the following in memory:
        /// 
        /// {
        ///     'processor' : {
        ///         'osx' : 'intel'
        ///     },
        ///     'os' : {
        ///         'osx' : 'Mac OSX'
        ///     },
        ///     'mobileLink' : {
        ///         'android' : 'http:/m.android.com',
        ///         'ios' : 'http:/m.apple.com'
        ///     },
        ///     'desktopLink' : {
        ///         'android' : 'http:/android.com',
        ///         'ios' : 'http:/apple.com'
        ///     }
        /// }
        /// 
        /// </summary>
        /// <returns>The JSON object for chaining.</returns>
        public JSON Pivot()
        {
            _dynamicAllocation = true;
            if(this.Length > 0) {
                JSON result = new JSON().SetDynamic();

                // It's an array
                if(this.IsArray) {
                    // It's an array of arrays
                    if(this[0].IsArray) {
                        // Iteration starts at the current InternalIndex, not at 0, so entries
                        // before it are left out of the result. The children's internal indexes
                        // are consumed as well and end at their own Length.
                        while(!this.IsOutOfRange) {
                            if(!this[false].IsArray) {
                                throw new JSONException("Unable to pivot a JSON of varying types.");
                            }
                            // The left side's index expressions are evaluated before the right
                            // side, so the child's and the outer internal indexes are read before
                            // this[IsCOOR][true] moves them. IsCOOR is true only when the current
                            // child sits on its last element, so the outer index advances once per
                            // child, after that child's final element. Meanwhile [true] advances
                            // the child by one element each pass. Worked example: [[1,2],[3,4]]
                            // writes result[0][0]=1, result[1][0]=2, result[0][1]=3 and
                            // result[1][1]=4, ending as [[1,3],[2,4]]. Every child needs at least
                            // one element for the outer index to move on.
                            result[this[false]._internalIndex][_internalIndex] = this[IsCOOR][true];
                        }

                        this.Copy(result);
                    }
                    // It's an array of dictionaries
                    else if(this[0].IsDictionary) {
                        while(!this.IsOutOfRange) {
                            if(!this[false].IsDictionary) {
                                throw new JSONException("Unable to pivot a JSON of varying types.");
                            }
                            // For an array of dictionaries, the inner key becomes the outer key
                            // and the row position becomes the inner index. For example,
                            // [{"a":1},{"a":2}] turns into {"a":[1,2]}.
                            result[this[false][false]._key][_internalIndex] = this[IsCOOR][true];
                        }

                        this.Copy(result);
                    }
                }
                // Its a dictionary
                else if(this.IsDictionary) {
                    // It's a dictionary of arrays
                    if(this[0].IsArray) {
                        while(!this.IsOutOfRange) {
                            if(!this[false].IsArray) {
                                throw new JSONException("Unable to pivot a JSON of varying types.");
                            }
                            // For a dictionary of arrays, each array position becomes an outer
                            // index and the outer key becomes the inner key. For example,
                            // {"x":[1,2]} turns into [{"x":1},{"x":2}].
                            result[this[false]._internalIndex][this[false]._key] = this[IsCOOR][true];
                        }

                        this.Copy(result);
                    }
                    // It's a dictionary of dictionaries
                    else if(this[0].IsDictionary) {
                        while(!this.IsOutOfRange) {
                            if(!this[false].IsDictionary) {
                                throw new JSONException("Unable to pivot a JSON of varying types.");
                            }
                            // For a dictionary of dictionaries, the two keys trade places, giving
                            // result[innerKey][outerKey], as in the summary example.
                            result[this[false][false]._key][this[false]._key] = this[IsCOOR][true];
                        }

                        this.Copy(result);
                    }
                }
            }

            _dynamicAllocation = false;
            return this;
        }

        #region Operators
        /// <summary>
        /// Evaluates two nodes based on their string representation, their MAXIMUM length - the maximum number of elements in an array.
        /// </summary>
        /// <param name="j">The instance</param>
        /// <param name="k">The parameter to compare to the instance</param>
        /// <returns>True if the instance has a greater string representation or higher MAXIMUM length, false if not</returns>
        public static bool operator >(JSON j, JSON k)
        {
            // For this operator, a null side is smaller than anything.
            if(ReferenceEquals(j, null) || j.IsNull) {
                return false;
            }
            if(ReferenceEquals(k, null) || k.IsNull) {
                return true;
            }

            // Neither is a string, so use length instead of direct comparison
            if(!j.IsString && !k.IsString) {
                // Two containers compare by element count alone, so [1,2,3] > {"a":1,"b":2}
                // whatever the content.
                return j.Length > k.Length;
            }
            else {
                // If either side is numeric, both compare as numbers and non-numeric text counts
                // as 0. So "10" > "9" is true, and "abc" > "5" is false.
                if(j.IsNumber || k.IsNumber) {
                    return j.Number > k.Number;
                }
                if(j.IsDateTime && k.IsDateTime) {
                    return j.DateTime > k.DateTime;
                }
                if(j.IsBoolean && k.IsBoolean) {
                    return j.Boolean && !k.Boolean;
                }

                // Otherwise text compares by char code, and a prefix is smaller than the longer
                // string: "a" > "B" and "abc" > "ab".
                if(j.IsString && k.IsString) {
                    int i = 0;
                    while(i < j.String.Length && i < k.String.Length && j.String[i] == k.String[i]) { i++; }
                    if(i < j.String.Length && i < k.String.Length) {
                        return j.String[i] > k.String[i];
                    }

                    return j.String.Length > k.String.Length;
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluates two nodes based on their string representation, their MAXIMUM length - the maximum number of elements in an array.
        /// </summary>
        /// <param name="j">The instance</param>
        /// <param name="k">The parameter to compare to the instance</param>
        /// <returns>True if the instance has a lesser string representation or lower MAXIMUM length, false if not</returns>
        public static bool operator <(JSON j, JSON k)
        {
            if(ReferenceEquals(j, null) || j.IsNull) {
                return false;
            }
            if(ReferenceEquals(k, null) || k.IsNull) {
                return true;
            }

            // Neither is a string, so use length instead of direct comparison
            if(!j.IsString && !k.IsString) {
                return j.Length < k.Length;
            }
            else {
                if(j.IsNumber || k.IsNumber) {
                    return j.Number < k.Number;
                }
                if(j.IsDateTime && k.IsDateTime) {
                    return j.DateTime < k.DateTime;
                }
                if(j.IsBoolean && k.IsBoolean) {
                    return !j.Boolean && k.Boolean;
                }

                if(j.IsString && k.IsString) {
                    int i = 0;
                    while(i < j.String.Length && i < k.String.Length && j.String[i] == k.String[i]) { i++; }
                    if(i < j.String.Length && i < k.String.Length) {
                        return j.String[i] < k.String[i];
                    }

                    return j.String.Length < k.String.Length;
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluates two nodes based on their string representation, their MAXIMUM length - the maximum number of elements in an array.
        /// </summary>
        /// <param name="j">The instance</param>
        /// <param name="k">The parameter to compare to the instance</param>
        /// <returns>True if the instance has a greater or equal string representation or higher or equal MAXIMUM length, false if not</returns>
        public static bool operator >=(JSON j, JSON k)
        {
            if(ReferenceEquals(j, null) || j.IsNull) {
                return ReferenceEquals(k, null) || k.IsNull;
            }

            if(ReferenceEquals(k, null) || k.IsNull) {
                return true;
            }

            // Neither is a string, so use length instead of direct comparison
            if(!j.IsString && !k.IsString) {
                return j.Length >= k.Length;
            }
            else {
                if(j.IsNumber || k.IsNumber) {
                    return j.Number >= k.Number;
                }
                if(j.IsDateTime && k.IsDateTime) {
                    return j.DateTime >= k.DateTime;
                }
                if(j.IsBoolean && k.IsBoolean) {
                    return j.Boolean || !k.Boolean;
                }

                if(j.IsString && k.IsString) {
                    int i = 0;
                    while(i < j.String.Length && i < k.String.Length && j.String[i] == k.String[i]) { i++; }
                    if(i < j.String.Length && i < k.String.Length) {
                        return j.String[i] >= k.String[i];
                    }

                    return j.String.Length >= k.String.Length;
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluates two nodes based on their string representation, their MAXIMUM length - the maximum number of elements in an array.
        /// </summary>
        /// <param name="j">The instance</param>
        /// <param name="k">The parameter to compare to the instance</param>
        /// <returns>True if the instance has a lesser or equal string representation or lower or equal MAXIMUM length, false if not</returns>
        public static bool operator <=(JSON j, JSON k)
        {
            if(ReferenceEquals(j, null) || j.IsNull) {
                return ReferenceEquals(k, null) || k.IsNull;
            }
            if(ReferenceEquals(k, null) || k.IsNull) {
                return true;
            }

            // Neither is a string, so use length instead of direct comparison
            if(!j.IsString && !k.IsString) {
                return j.Length <= k.Length;
            }
            else {
                if(j.IsNumber || k.IsNumber) {
                    return j.Number <= k.Number;
                }
                if(j.IsDateTime && k.IsDateTime) {
                    return j.DateTime <= k.DateTime;
                }
                if(j.IsBoolean && k.IsBoolean) {
                    return !j.Boolean || k.Boolean;
                }

                if(j.IsString && k.IsString) {
                    int i = 0;
                    while(i < j.String.Length && i < k.String.Length && j.String[i] == k.String[i]) { i++; }
                    if(i < j.String.Length && i < k.String.Length) {
                        return j.String[i] <= k.String[i];
                    }

                    return j.String.Length <= k.String.Length;
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluates two nodes based on their string representation, their MAXIMUM length - the maximum number of elements in an array.
        /// </summary>
        /// <param name="j">The instance</param>
        /// <param name="k">The parameter to compare to the instance</param>
        /// <returns>True if the instance has the same MAXIMUM length, or the same string representation, false if not</returns>
        public static bool operator ==(JSON j, JSON k)
        {
            // A null node equals a null reference here, so "json == null" elsewhere in this class
            // is also true for an IsNull node.
            if(ReferenceEquals(j, null) || j.IsNull) {
                return ReferenceEquals(k, null) || k.IsNull;
            }
            if(ReferenceEquals(k, null) || k.IsNull) {
                return ReferenceEquals(j, null) || j.IsNull;
            }

            // Two containers are equal when they have the same count and equal elements position
            // by position. Keys and container type are ignored, so [1,2] == {"a":1,"b":2}.
            if(!j.IsString && !k.IsString) {
                if(j.Length != k.Length) {
                    return false;
                }
                for(int i = 0; i < j.Length; i++) {
                    if(j[i] != k[i]) {
                        return false;
                    }
                }

                return true;
            }
            else if(j.IsString && k.IsString) {
                // Strings compare ordinally, so "1" and "1.0" differ.
                return j.String == k.String;
            }

            return false;
        }

        /// <summary>
        /// Evaluates two nodes based on their string representation, their MAXIMUM length - the maximum number of elements in an array.
        /// </summary>
        /// <param name="j">The instance</param>
        /// <param name="k">The parameter to compare to the instance</param>
        /// <returns>True if the instance DOESN'T have the same MAXIMUM length, or DOESN'T the same string representation, false if not</returns>
        public static bool operator !=(JSON j, JSON k)
        {
            return !(j == k);
        }

        /// <summary>
        /// Evaluates the typical equality, as well as the object equality operator which resolves to the JSON operator.
        /// </summary>
        /// <param name="obj">The other object or reference to compare against</param>
        /// <returns>True if the instance has the same MAXIMUM length, or the same string representation, false if not</returns>
        public override bool Equals(object obj)
        {
            if(obj == null) {
                return this.IsNull;
            }
            // Only an object whose type name is exactly JSON is compared directly. Anything else,
            // subclasses included, is first converted through JSON(Object), so a JSON holding "5"
            // Equals the int 5.
            if(obj.GetType().Name.Equals("JSON")) {
                return this == (JSON)obj;
            }
            else {
                return this == (new JSON(obj));
            }
        }

        /// <summary>
        /// Indicates whether this instance is actually the other instance.
        /// </summary>
        /// <param name="j">The JSON instance to compare with this one</param>
        /// <returns>True if their references are equal, false if not.</returns>
        public bool Is(JSON j)
        {
            return ReferenceEquals(this, j);
        }

        /// <summary>
        /// Typical GetHashCode override
        /// </summary>
        /// <returns>The hash code of the JSON, resolved from the underlying structures.</returns>
        public override int GetHashCode()
        {
            // Equal arrays and dictionaries hold equal values in the same order, whatever their keys (see ==)
            if(_arrayData != null || _dictData != null) {
                // The guard matters because a string node enumerates itself, so looping over it
                // would recurse without end. The hash changes with the content, so a node used as
                // a key in a dictionary or set must not be changed.
                int hash = this.Length;
                foreach(JSON j in this) {
                    hash = hash * 31 + j.GetHashCode();
                }
                return hash;
            }

            if(_stringData != null) {
                return _stringData.GetHashCode();
            }

            return 0;
        }
        #endregion

        #region IEnumerable<JSON>
        IEnumerator<JSON> IEnumerable<JSON>.GetEnumerator()
        {
            // A string node yields itself once, and a null node yields nothing. Dictionaries yield
            // their values, with the key on each value's Key. The array is captured when the loop
            // starts, so growing it during enumeration is not seen, while changing a dictionary
            // during enumeration throws InvalidOperationException.
            if(this.IsArray) {
                foreach(JSON j in _arrayData) {
                    yield return j;
                }
            }
            else if(this.IsDictionary) {
                foreach(KeyValuePair<String, JSON> kvp in _dictData) {
                    yield return kvp.Value;
                }
            }
            else if(this.IsString) {
                yield return this;
            }
        }
        #endregion

        #region IEnumerable
        /// <summary>
        /// Allows for iterating over a JSON with promietary foreach syntax.
        /// </summary>
        /// <returns>The enumerator to use for iterating over the list and dictionary members</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The order is the same as the generic enumerator's.
            if(this.IsArray) {
                foreach(JSON j in _arrayData) {
                    yield return j;
                }
            }
            else if(this.IsDictionary) {
                foreach(KeyValuePair<String, JSON> kvp in _dictData) {
                    yield return kvp.Value;
                }
            }
            else if(this.IsString) {
                yield return this;
            }
        }

        #endregion

        #region Statics
        /// <summary>
        /// Download the HTML at a given URL using YQL, parse it, and put it into a JSON.
        /// </summary>
        /// <param name="url">The webpage to parse</param>
        /// <returns>The JSON object created from the HTML</returns>
        public static JSON CreateFromURL(String url)
        {
            return CreateFromURL(url, "", false);
        }

        /// <summary>
        /// Download the HTML at a given URL using YQL, parse it, and put it into a JSON.
        /// </summary>
        /// <param name="url">The webpage to parse</param>
        /// <param name="incDiag">Whether to include the diagnostics of the request</param>
        /// <returns>The JSON object created from the HTML</returns>
        public static JSON CreateFromURL(String url, bool incDiag)
        {
            return CreateFromURL(url, "", incDiag);
        }

        /// <summary>
        /// Download the HTML at a given URL using YQL, parse it, and put it into a JSON.
        /// </summary>
        /// <param name="url">The webpage to parse</param>
        /// <param name="xpath">An xpath to indicate filtering on the parsed HTML</param>
        /// <returns>The JSON object created from the filtered HTML</returns>
        public static JSON CreateFromURL(String url, String xpath)
        {
            return CreateFromURL(url, xpath, false);
        }

        /// <summary>
        /// Download the HTML at a given URL using YQL, parse it, and put it into a JSON.
        /// </summary>
        /// <param name="url">The webpage to parse</param>
        /// <param name="xpath">An xpath to indicate filtering on the parsed HTML</param>
        /// <param name="incDiag">Whether to include the diagnostics of the request</param>
        /// <returns>The JSON object created from the filtered HTML</returns>
        public static JSON CreateFromURL(String url, String xpath, bool incDiag)
        {
            // url and xpath are placed inside the query's double-quoted literals as given.
            return JSON.CreateFromYQL("select * from html where url=\"" + url + (String.IsNullOrEmpty(xpath) ? "" : ("\" and xpath=\"" + xpath)) + "\"", incDiag);
        }

        /// <summary>
        /// Take a YQL query and turn it into a JSON.
        /// </summary>
        /// <param name="query">The YQL query to run</param>
        /// <returns>The JSON object created from the result set</returns>
        public static JSON CreateFromYQL(String query)
        {
            return CreateFromYQL(query, false);
        }

        /// <summary>
        /// Take a YQL query and turn it into a JSON.
        /// </summary>
        /// <param name="query">The YQL query to run</param>
        /// <param name="incDiag">Whether to include the diagnostics of the request</param>
        /// <returns>The JSON object created from the result set</returns>
        public static JSON CreateFromYQL(String query, bool incDiag)
        {
            // UrlEncode turns spaces into '+' and escapes the rest for the q parameter.
            query = HttpUtility.UrlEncode(query);
            WebRequest request = WebRequest.Create("http://query.yahooapis.com/v1/public/yql?q=" + query + "&format=json" + (incDiag ? "&diagnostics=true" : ""));

            JSON oRes = new JSON();
            // Any request or read failure is rethrown as a JSONException with the original inside.
            try                    { using(StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream())) { oRes = new JSON(reader.ReadToEnd()); } }
            catch(Exception e)     { throw new JSONException("YQL request failed: " + e.Message, e); }
            // This indexer is non-dynamic, so a missing "error" key reads as an empty node of
            // Length 0.
            if(oRes["error"].Length > 0) { throw new JSONException("YQL parse failed: " + oRes["error"]["description"].String); }

            // [0] takes the first top-level entry by position, whatever its key; with diagnostics,
            // the whole response is returned.
            return incDiag ? oRes : oRes[0]["results"];
        }

        /// <summary>
        /// Load and parse a JSON off a file or URL.
        /// This is blocking with a 30 second timeout.
        /// </summary>
        /// <param name="url">The URL or filename (depending on context) of the JSON file to load.</param>
        /// <returns>The JSON loaded, or empty JSON if an error happened.</returns>
        public static JSON Load(String url)
        {
            return Load(url, 30000, new JSON(), null);
        }

        /// <summary>
        /// Load and parse a JSON off a file or URL.
        /// This is blocking with a given timeout when the request is done via URL.
        /// </summary>
        /// <param name="url">The URL or filename (depending on context) of the JSON file to load.</param>
        /// <param name="timeout">The timeout in milliseconds to use for web requests (this is disregarded in local files because they aren't blocking)</param>
        /// <returns>The JSON loaded, or empty JSON if an error happened.</returns>
        public static JSON Load(String url, int timeout)
        {
            return Load(url, timeout, new JSON(), null);
        }

        /// <summary>
        /// Load and parse a JSON off a file or URL.
        /// This is blocking with a 30 second timeout.
        /// </summary>
        /// <param name="url">The URL or filename (depending on context) of the JSON file to load.</param>
        /// <param name="headers">Any extra headers to send in the request.</param>
        /// <returns>The JSON loaded, or empty JSON if an error happened.</returns>
        public static JSON Load(String url, JSON headers)
        {
            return Load(url, 30000, headers, null);
        }

        /// <summary>
        /// Load and parse a JSON off a file or URL.
        /// This is blocking with a 30 second timeout.
        /// </summary>
        /// <param name="url">The URL or filename (depending on context) of the JSON file to load.</param>
        /// <param name="callback">A callback used for async calls over the internet or local file system.</param>
        /// <returns>The JSON loaded, or empty JSON if an error happened.</returns>
        public static JSON Load(String url, Action<JSON> callback)
        {
            return Load(url, 30000, new JSON(), callback);
        }

        /// <summary>
        /// Load and parse a JSON off a file or URL.
        /// This is blocking with a given timeout when the request is done via URL.
        /// </summary>
        /// <param name="url">The URL or filename (depending on context) of the JSON file to load.</param>
        /// <param name="timeout">The timeout in milliseconds to use for web requests (this is disregarded in local files because they aren't blocking)</param>
        /// <param name="headers">Any extra headers to send in the request.</param>
        /// <returns>The JSON loaded, or empty JSON if an error happened.</returns>
        public static JSON Load(String url, int timeout, JSON headers)
        {
            return Load(url, timeout, headers, null);
        }

        /// <summary>
        /// Load and parse a JSON off a file or URL.
        /// This is blocking with a given timeout when the request is done via URL.
        /// </summary>
        /// <param name="url">The URL or filename (depending on context) of the JSON file to load.</param>
        /// <param name="headers">Any extra headers to send in the request.</param>
        /// <param name="callback">A callback used for async calls over the internet or local file system.</param>
        /// <returns>The JSON loaded, or empty JSON if an error happened.</returns>
        public static JSON Load(String url, JSON headers, Action<JSON> callback)
        {
            return Load(url, 30000, headers, callback);
        }

        /// <summary>
        /// Load and parse a JSON off a file or URL.
        /// This is blocking with a given timeout when the request is done via URL.
        /// </summary>
        /// <param name="url">The URL or filename (depending on context) of the JSON file to load.</param>
        /// <param name="timeout">The timeout in milliseconds to use for web requests (this is disregarded in local files because they aren't blocking)</param>
        /// <param name="callback">A callback used for async calls over the internet or local file system.</param>
        /// <returns>The JSON loaded, or empty JSON if an error happened.</returns>
        public static JSON Load(String url, int timeout, Action<JSON> callback)
        {
            return Load(url, timeout, new JSON(), callback);
        }

        /// <summary>
        /// Load and parse a JSON off a file or URL.
        /// This is blocking with a given timeout when the request is done via URL.
        /// </summary>
        /// <param name="url">The URL or filename (depending on context) of the JSON file to load.</param>
        /// <param name="timeout">The timeout in milliseconds to use for web requests (this is disregarded in local files because they aren't blocking)</param>
        /// <param name="headers">Any extra headers to send in the request.</param>
        /// <param name="callback">A callback used for async calls over the internet or local file system.</param>
        /// <returns>The JSON loaded, or empty JSON if an error happened.</returns>
        public static JSON Load(String url, int timeout, JSON headers, Action<JSON> callback)
        {
            JSON j = new JSON();

            try {
                // Is the URL an internet location
                if(url.StartsWith("http")) {
                    // The cookie container is static, so cookies persist across all Load calls in
                    // the process.
                    if(cookies == null) {
                        cookies = new CookieContainer();
                    }

                    var req = (HttpWebRequest)HttpWebRequest.Create(url);
                    req.CookieContainer = cookies;
                    // Timeout covers the blocking GetResponse; HttpWebRequest ignores it for
                    // BeginGetResponse.
                    req.Timeout         = timeout;
                    req.ContentType     = "application/json";

                    // An array of headers holds "Name: value" strings, and a dictionary maps names
                    // to values. Headers that HttpWebRequest restricts, such as Content-Type,
                    // throw ArgumentException here and end up in the error result.
                    foreach(JSON header in headers) {
                        if(headers.IsArray) {
                            req.Headers.Add(header.String);
                        }
                        else if(headers.IsDictionary) {
                            req.Headers.Add(header.Key, header.String);
                        }
                    }

                    // Non-Async calls
                    if(callback == null) {
                        using(Stream stream = req.GetResponse().GetResponseStream()) {
                            using(StreamReader reader = new StreamReader(stream)) {
                                j = new JSON(reader.ReadToEnd());
                            }
                        }
                    }
                    // Async calls
                    else {
                        // Delegate.BeginInvoke starts the request on the thread pool and is
                        // supported only on .NET Framework. The caller gets a receipt at once, and
                        // the callback later receives {"response": parsed body} or an "error"
                        // object.
                        Action d = delegate { 
                            req.BeginGetResponse(delegate(IAsyncResult result) { 
                                try {
                                    using(Stream stream = ((HttpWebRequest)result.AsyncState).EndGetResponse(result).GetResponseStream()) {
                                        using(StreamReader reader = new StreamReader(stream)) {
                                            callback(new JSON("response", new JSON(reader.ReadToEnd())));
                                        }
                                    }
                                }
                                catch(Exception e) {
                                    callback(new JSON(new JSONException("Couldn't load JSON from: " + url, e)));
                                }
                            }, req); 
                        };
                        // EndInvoke is called so that the asynchronous delegate call is completed.
                        d.BeginInvoke(delegate(IAsyncResult result) { 
                            ((Action)result.AsyncState).EndInvoke(result); 
                        }, d);

                        // The receipt is {"success":true,"request":url,"sent":local time}.
                        j = new JSON("success", "true").Add("request", url).Add("sent", new JSON(DateTime.Now));
                    }
                }
                // It's a file, on the local machine, and we're in a Server environment where files can be accessed relative to the app.
                else if(HttpContext.Current != null && File.Exists(HttpContext.Current.Server.MapPath(url))) {
                    // In a web context the path is first mapped relative to the application; when
                    // that file is missing, the path is tried as given.
                    j = new JSON(File.ReadAllText(HttpContext.Current.Server.MapPath(url)));
                }
                // It's a file, on the local machine, and we're in a debug session or console app where the file can be accessed directly.
                else if(File.Exists(url)) {
                    j = new JSON(File.ReadAllText(url));
                }
                else {
                    throw new FileNotFoundException("File not found.");
                }
            }
            catch(Exception e) {
                // Failures inside do not escape Load; the result is then an "error" object, which
                // HasErrors detects.
                j = new JSON(new JSONException("Couldn't load JSON from: " + url, e));
            }

            return j;
        }

        /// <summary>
        /// Determines if the JSON is null or empty or if its reference its self is null. 
        /// This removes the need for the developer to check the reference against a null value or the JSON for null/empty value.
        /// </summary>
        /// <param name="json">The json handle to check</param>
        /// <returns>True if the JSON handle is null or the JSON is null or empty</returns>
        public static bool IsNullOrEmpty(JSON json)
        {
            // "json == null" uses this class's operator, which is already true for null nodes, and
            // IsEmpty adds empty containers. A "" string is not empty.
            return json == null || json.IsNull || json.IsEmpty;
        }

        /// <summary>
        /// Takes a JSON handle and checks if its safe to be used. If its null then it returns a blank, empty JSON.
        /// </summary>
        /// <param name="json">The handle to check</param>
        /// <returns>The original or empty JSON depending for use</returns>
        public static JSON Safe(JSON json)
        {
            // Because of the overloaded ==, null nodes are replaced here too, not only null
            // references.
            return json == null ? new JSON() : json;
        }

        /// <summary>
        /// Takes a JSON handle and checks if its safe to be used. If its null then it returns a blank, empty JSON.
        /// </summary>
        /// <param name="json">The handle to check</param>
        /// <param name="jsonIfNull">The original or safe JSON depending for use</param>
        /// <returns>The original or safe JSON depending for use</returns>
        public static JSON Safe(JSON json, JSON jsonIfNull)
        {
            // jsonIfNull is returned as given and may itself be null.
            return json == null || json.IsNull ? jsonIfNull : json;
        }
        #endregion
        #endregion
    } 
}
