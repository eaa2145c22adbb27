/*
 * Runs QuickDB against a local PostgreSQL server through an ODBC connection string. xUnit builds a
 * new instance for each fact, so the constructor recreates the table and a set-returning function
 * before every test. The facts cover ? parameters, change counts, a procedure call, notice
 * messages, error capture and a connection string looked up by name.
 */
using System;
using System.Data.Odbc;
using ElleTia.Data;
using Xunit;

namespace ElleTia.Tests
{
    public class QuickDBOdbcTests
    {
        const String Connection = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=postgres;Uid=postgres;Pwd=postgres;";

        public QuickDBOdbcTests()
        {
            QuickDB db = new QuickDB(Connection);
            // Each test starts from exactly two rows, ids 1 and 2.
            db.Execute("drop table if exists odbc_people; create table odbc_people (id int, name text); insert into odbc_people values (1, 'ann'), (2, 'bob')");
            db.Execute("create or replace function odbc_name(p int) returns table(name text) as $$ select name from odbc_people where id = p $$ language sql");
            Assert.False(db.HasErrors(), db.HasErrors() ? db.LastException.Message : "");
        }

        [Fact]
        public void SelectChangeAndProcedure()
        {
            QuickDB db = new QuickDB(Connection);
            Assert.Equal(Connection, db.ToString());
            // ODBC fills ? markers by position, so here the single value fills the single marker.
            db.SetSelectParameter("id", 2);
            db.Select("select name from odbc_people where id = ?");
            Assert.Equal("bob", db.GetString("name"));

            // The ? markers are filled by position, matching the order of these two calls: id,
            // then name.
            db.SetInsertParameter("id", 3);
            db.SetInsertParameter("name", "cy");
            Assert.Equal(1, db.Insert("insert into odbc_people values (?, ?)"));
            // pl picks the singular because the last change count was 1.
            Assert.Equal("row", db.pl("row", "rows"));
            // After the insert the table holds three rows, so the update counts 3.
            Assert.Equal(3, db.Update("update odbc_people set name = upper(name)"));
            Assert.Equal(1, db.Delete("delete from odbc_people where id = 1"));

            db.SetSelectParameter("p", 3);
            // The ODBC call escape runs the function. The update already upper-cased "cy", so it
            // returns "CY".
            db.Select("{call odbc_name(?)}", CmdType.StoredProcedure);
            Assert.Equal("CY", db.GetString(0));
            Assert.False(db.HasErrors());
        }

        [Fact]
        public void InfoMessageAndErrors()
        {
            QuickDB db = new QuickDB(Connection);
            String message = null;
            // A PostgreSQL NOTICE reaches the InfoMessage event as text.
            db.InfoMessage += (sender, text) => message = text;
            db.Execute("DO $$BEGIN RAISE NOTICE 'hello'; END$$");
            Assert.Contains("hello", message);

            // A failing query does not throw; the driver's OdbcException is kept in LastException.
            db.Select("select * from no_such_table");
            Assert.True(db.HasErrors());
            Assert.IsType<OdbcException>(db.LastException);
        }

        [Fact]
        public void NamedConnectionString()
        {
            // A new application domain reads the config file: under xunit on Mono, once System.Web has read its
            // configuration in the test's own domain, the test assembly's config file is no longer read there.
            AppDomain domain = AppDomain.CreateDomain("named", null, AppDomain.CurrentDomain.SetupInformation);
            try {
                NamedQuery query = (NamedQuery)domain.CreateInstanceAndUnwrap(typeof(NamedQuery).Assembly.FullName, typeof(NamedQuery).FullName);
                Assert.Equal(42, query.Answer());
            }
            finally {
                AppDomain.Unload(domain);
            }
        }
    }

    /// <summary>
    /// Deriving from MarshalByRefObject makes Answer run inside the other domain through a proxy.
    /// </summary>
    public class NamedQuery : MarshalByRefObject
    {
        public int Answer()
        {
            // Given a name rather than a connection string, QuickDB looks it up in the
            // configuration's connection strings.
            QuickDB db = new QuickDB("PostgresOdbc");
            db.Select("select 41 + 1 as answer");
            return db.GetInt("answer");
        }
    }
}
