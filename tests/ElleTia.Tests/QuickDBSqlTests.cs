/*
 * Runs QuickDB through SqlClient against a local PostgreSQL server, using the four-argument
 * constructor. Each fact gets a fresh class instance, so the constructor drops and recreates
 * sql_items and a set-returning function first. The facts cover named @ parameters of several CLR
 * types, typed reads, a function called by bare name, change counts and byte data. They also cover
 * notices, error capture, a command timeout and a bulk import of a DataTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using ElleTia.Data;
using Xunit;

namespace ElleTia.Tests
{
    public class QuickDBSqlTests
    {
        /// <summary>
        /// Every call returns a new QuickDB, so no facts share connection state.
        /// </summary>
        static QuickDB Connect() { return new QuickDB("127.0.0.1", "postgres", "postgres", "postgres"); }

        public QuickDBSqlTests()
        {
            QuickDB db = Connect();
            db.Execute("drop table if exists sql_items; create table sql_items (id int, name text, price float8, ok boolean, made timestamp)");
            db.Execute("create or replace function sql_item_name(item int) returns table(name text) as $$ select name from sql_items where id = item $$ language sql");
            Assert.False(db.HasErrors(), db.HasErrors() ? db.LastException.ToString() : "");
        }

        [Fact]
        public void SelectWithParameter()
        {
            QuickDB db = Connect();
            // Each value's CLR type must map to its column: text, float, boolean and timestamp.
            db.SetInsertParameter("@id", 1);
            db.SetInsertParameter("@name", "pen");
            db.SetInsertParameter("@price", 1.5);
            db.SetInsertParameter("@ok", true);
            db.SetInsertParameter("@made", new DateTime(2020, 1, 2, 3, 4, 5));
            Assert.Equal(1, db.Insert("insert into sql_items values (@id, @name, @price, @ok, @made)"));
            Assert.False(db.HasErrors(), db.HasErrors() ? db.LastException.ToString() : "");
            db.SetSelectParameter("@id", 1);
            db.Select("select * from sql_items where id = @id");
            Assert.False(db.HasErrors(), db.HasErrors() ? db.LastException.ToString() : "");
            Assert.Equal("pen", db.GetString("name"));
            Assert.Equal(1, db.GetInt("id"));
            Assert.Equal(1.5, db.GetDouble("price"));
            Assert.True(db.GetBool("ok"));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), db.GetDateTime("made"));
            // Select given only a function name still returns its rows, with @item supplying its
            // argument.
            db.SetSelectParameter("@item", 1);
            db.Select("sql_item_name");
            Assert.False(db.HasErrors(), db.HasErrors() ? db.LastException.ToString() : "");
            Assert.Equal("pen", db.GetString(0));
        }

        [Fact]
        public void ChangeCountsAndParameterTypes()
        {
            QuickDB db = Connect();
            // A 5000-character string and a decimal exercise parameter types beyond the ones
            // above.
            db.SetInsertParameter("@name", new String('x', 5000));
            db.SetInsertParameter("@price", 2.25m);
            Assert.Equal(1, db.Insert("insert into sql_items (id, name, price) values (2, @name, @price)"));
            // A null parameter value stores NULL in the column.
            db.SetInsertParameter("@name", null);
            db.SetInsertParameter("@id", 3L);
            Assert.Equal(1, db.Insert("insert into sql_items (id, name) values (@id, @name)"));
            Assert.Equal("row", db.pl("row", "rows"));
            db.SetUpdateParameter("@bytes", new byte[] { 1, 2, 3 });
            // The byte array is hex-encoded into name for ids 2 and 3, so 2 rows change and pl
            // then picks the plural.
            Assert.Equal(2, db.Update("update sql_items set name = encode(@bytes, 'hex') where id >= 2"));
            Assert.Equal("rows", db.pl("row", "rows"));
            // The constructor reset the table, so ordered by id the rows are 2 and 3. Row index 1
            // is id 3 with name "010203", and the read without a row index gives id 2's price,
            // 2.25.
            db.Select("select id, name, price, decode(name, 'hex') as raw from sql_items order by id");
            Assert.Equal("010203", db.GetString("name", 1));
            Assert.Equal(2.25, db.GetDouble("price"));
            // GetValue with row 1 returns the raw column decoded back to the original bytes.
            Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])db.GetValue("raw", null, 1));
            Assert.Equal(2, db.Delete("delete from sql_items"));
            Assert.False(db.HasErrors(), db.HasErrors() ? db.LastException.ToString() : "");
        }

        [Fact]
        public void MessagesErrorsAndTimeout()
        {
            QuickDB db = Connect();
            String message = null;
            db.InfoMessage += (sender, text) => message = text;
            db.Execute("DO $$BEGIN RAISE NOTICE 'hello'; END$$");
            Assert.Contains("hello", message);

            // The failure is stored, not thrown, and the stored SqlException carries the server's
            // message naming the table.
            db.Select("select * from no_such_table");
            Assert.True(db.HasErrors());
            Assert.IsType<SqlException>(db.LastException);
            Assert.Contains("no_such_table", db.LastException.Message);

            // Clearing first means the next LastException can only come from the timeout.
            db.ClearLastException();
            // A one-second timeout cuts off the five-second sleep, so the call returns well under
            // four seconds with a SqlException stored.
            db.Timeout = 1;
            DateTime start = DateTime.Now;
            db.Execute("select pg_sleep(5)");
            Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(4));
            Assert.IsType<SqlException>(db.LastException);
            // Once cleared, the same object runs queries normally again.
            db.ClearLastException();
            db.Select("select 1 as one");
            Assert.Equal(1, db.GetInt("one"));
        }

        [Fact]
        public void ImportTable()
        {
            DataTable t = new DataTable();
            t.Columns.Add("id", typeof(int));
            t.Columns.Add("name");
            t.Columns.Add("made", typeof(DateTime));
            t.Rows.Add(7, "bulk", new DateTime(2021, 5, 6));
            t.Rows.Add(8, DBNull.Value, DBNull.Value);
            QuickDB db = Connect();
            // A result is already loaded when Import runs.
            db.Select("select count(*) from sql_items");
            db.Import("sql_items", t);
            Assert.False(db.HasErrors(), db.HasErrors() ? db.LastException.ToString() : "");
            db.Select("select * from sql_items order by id");
            // Both imported rows arrive, and the DBNull name in row 1 reads back as the given
            // default "none".
            Assert.Equal(2, db.RowCount());
            Assert.Equal("bulk", db.GetString("name"));
            Assert.Equal(new DateTime(2021, 5, 6), db.GetDateTime("made"));
            Assert.Equal("none", db.GetString("name", "none", 1));
        }
    }
}
