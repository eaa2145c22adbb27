/*
 * Exercises QuickDB with no database at all, over an in-memory DataSet. The checks cover typed
 * getters by column name or position, with defaults and row indexes, and how failed reads are
 * recorded. They also build and reshape tables with the Set and Remove calls and run the static
 * helpers. Each fact creates its own QuickDB.
 */
using System;
using System.Data;
using ElleTia.Data;
using Xunit;

namespace ElleTia.Tests
{
    public class QuickDBTests
    {
        /// <summary>
        /// Row 0 fills every column and row 1 is all DBNull, so each getter can be checked against
        /// a value and a null.
        /// </summary>
        static DataTable People()
        {
            DataTable t = new DataTable("people");
            t.Columns.Add("name");
            t.Columns.Add("age", typeof(int));
            t.Columns.Add("score", typeof(double));
            t.Columns.Add("ok", typeof(bool));
            t.Columns.Add("born", typeof(DateTime));
            t.Rows.Add("ann", 30, 1.5, true, new DateTime(1990, 1, 2));
            t.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
            return t;
        }

        [Fact]
        public void ReadResults()
        {
            QuickDB db = new QuickDB(People());
            // Columns are taken by name or position, and the row defaults to the first.
            Assert.Equal("ann", db.GetString("name"));
            Assert.Equal(30, db.GetInt(1));
            Assert.Equal(1.5, db.GetDouble("score"));
            Assert.True(db.GetBool(3));
            Assert.Equal(new DateTime(1990, 1, 2), db.GetDateTime("born"));
            // Reading the all-null row 1 returns the given default: "none", -1 and 2.5.
            Assert.Equal("none", db.GetString("name", "none", 1));
            Assert.Equal(-1, db.GetInt("age", 1, 0, -1));
            Assert.Equal(2.5, db.GetDouble(2, 2.5, 1));
            // Once set, the Default properties are returned for null cells when no default is
            // passed.
            db.DefaultString = "?";
            db.DefaultInt = 7;
            db.DefaultDouble = 0.5;
            db.DefaultBool = true;
            db.DefaultDateTime = new DateTime(2000, 1, 1);
            Assert.Equal("?", db.GetString(0, 1));
            Assert.Equal(7, db.GetInt("age", 1));
            Assert.Equal(0.5, db.GetDouble("score", 1));
            Assert.True(db.GetBool("ok", 1));
            Assert.Equal(new DateTime(2000, 1, 1), db.GetDateTime(4, 1));
            Assert.True(db.HasResult());

            // The null in row 1 is skipped, so the sum is 30.
            Assert.Equal(30, db.GetSum("age"));
            Assert.Equal(2, db.RowCount());
            Assert.Equal(1, db.TableCount());
            Assert.Equal("age", db.GetColumnName(1));
            Assert.Equal("people", db.GetTableName(0));
            // GetRow returns a DataRow, which can itself be wrapped in a new QuickDB.
            Assert.Equal("ann", new QuickDB(db.GetRow(0)).GetString("name"));
            Assert.Same(db.GetTable(0), db.GetTable("people"));
            Assert.Same(db.GetDataSet().Tables[0], db.GetTable());
            Assert.Equal("Off-line DataSet", db.ToString());
        }

        [Fact]
        public void ReadErrors()
        {
            QuickDB db = new QuickDB(People());
            // An unknown column returns the default and stores the IndexOutOfRangeException.
            // HasResult is false while that error is held.
            Assert.Equal("x", db.GetString("missing", "x"));
            Assert.IsType<IndexOutOfRangeException>(db.LastException);
            Assert.True(db.HasErrors() && !db.HasResult());
            db.ClearLastException();
            Assert.Null(db.GetLastException());
            // Column 9 and row 5 do not exist, so GetInt gives 0 and records an error.
            Assert.Equal(0, db.GetInt(9, 5));
            Assert.True(db.HasErrors());
            db.ClearLastException();
            // Lookups that miss return null, -1, 0 or an empty string instead of throwing.
            Assert.Null(db.GetRow(5));
            Assert.Null(db.GetTable("nope"));
            Assert.Equal(-1, db.GetSum("nope"));
            Assert.Equal(0, db.RowCount(3));
            Assert.Equal("", db.GetColumnName(9));
            Assert.True(db.HasErrors());
            // No change count has been recorded yet, and pl gives the plural.
            Assert.Equal("rows", db.pl("row", "rows"));
            // With no connection, Insert returns -1.
            Assert.Equal(-1, db.Insert("insert into x values (1)"));
        }

        [Fact]
        public void EditOffLine()
        {
            // Starting from a null DataSet, SetValue creates tables, columns and rows as needed.
            // The arguments run value, column, row and table, and a table given no name is called
            // "Table1".
            QuickDB db = new QuickDB((DataSet)null);
            db.SetValue("a", "first");
            db.SetValue("b", "first", 1);
            db.SetValue(3, "n", 0, "other");
            db.SetValue("c", 1, 0, "other");
            Assert.Equal(2, db.TableCount());
            Assert.Equal("b", db.GetString("first", 1));
            Assert.Equal("c", db.GetString(1, 0, 1));
            // Table1 has two rows and "other" has one, so 2 + 1 - 1 is 2.
            Assert.Equal(2, db.RowCount("Table1") + db.RowCount("other") - 1);

            db.SetColumnName("renamed", 0);
            db.SetTableName("main", 0);
            // SetRow copies row 0 over row 1, so the renamed first column of row 1 reads "a".
            db.SetRow(db.GetRow(0), 1);
            Assert.Equal("a", db.GetString("renamed", 1));
            // Naming a table that does not exist yet adds "copy" as the third table.
            db.SetRow(db.GetRow(0), 0, "copy");
            Assert.Equal("a", db.GetString(0, 0, 2));
            // Removing "n" shifts "c" to column 0. Removing column 0 of table 1 then leaves
            // "other" with no columns.
            db.RemoveColumn("n", "other");
            Assert.Equal("c", db.GetString(0, 0, 1));
            db.RemoveColumn(0, 1);
            Assert.Empty(db.GetTable("other").Columns);

            DataTable t = People();
            // SetTable with a new name appends the table, which becomes index 3. With an index, it
            // replaces the table already at that position.
            db.SetTable(t, "people");
            Assert.Same(t, db.GetTable("people"));
            db.SetTable(new DataTable("x"), 0);
            Assert.Equal("x", db.GetTableName(0));
            Assert.Equal("people", db.GetTableName(3));
        }

        [Fact]
        public void Helpers()
        {
            // pl picks the singular for a count of 1.
            Assert.Equal("row", QuickDB.pl(1, "row", "rows"));
            Assert.Equal("rows", QuickDB.pl(2, "row", "rows"));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", QuickDB.GetHash("abc", ""));
            // The salt is appended to the input before hashing, so "abc" with "salt" hashes like
            // "abcsalt".
            Assert.Equal(QuickDB.GetHash("abcsalt", ""), QuickDB.GetHash("abc", "salt"));
            // FromCamel splits at capitals with a space, and ToCamel joins words with their first
            // letters capitalised.
            Assert.Equal("Hello World", QuickDB.FromCamel("HelloWorld"));
            Assert.Equal("HelloWorld", QuickDB.ToCamel("hello world"));
        }
    }
}
