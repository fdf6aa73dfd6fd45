// Stand-in for the ADOX type library (a Windows COM component): Catalog.Create makes the empty
// database file that the Jet connection string names, as an SQLite file for the OleDb stand-in.
using System.Data.OleDb;
using Mono.Data.Sqlite;

namespace ADOX
{
    public class Catalog
    {
        public void Create(string connectString)
        {
            SqliteConnection.CreateFile(OleDbConnection.DataSource(connectString));
        }
    }
}
