// The stand-ins for the tests and the example, in one program:
// a SQL Server stand-in (TdsServer.cs) on 127.0.0.1:1433 that hands every statement to the PostgreSQL on this machine,
// and a YQL stand-in (YqlServer.cs) on 127.0.0.1:8089 that does the html table's work.
namespace Stubs;

static class Program
{
    static void Main()
    {
        Task.WaitAny(TdsServer.Run(1433), YqlServer.Run(8089));
    }
}
