using System;
using ElleTia.Data;
using ElleTia.Javascript;

namespace ElleTia.Example
{
    /// <summary>
    /// Runs the SQL statement on the command line through the connection string named Demo, and prints the result as JSON.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            QuickDB db = new QuickDB("Demo");
            JSON result = new JSON(db.Select(string.Join(" ", args)));
            if (db.HasErrors())
            {
                Console.WriteLine(db.LastException.Message);
                return 1;
            }
            result.DoResponse();
            Console.WriteLine();
            Console.WriteLine(db.RowCount() + " " + db.pl("row", "rows"));
            return 0;
        }
    }
}
