// Stand-in for System.Data.OleDb (Windows OLE DB providers such as Jet; Mono's copy throws NotImplementedException).
// Only the members XMLWcfService's ValidateSerialKey calls. No OLE DB provider exists here, so Open() always fails.
namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        public OleDbConnection(string connectionString) { }
        public void Open() { throw new InvalidOperationException("No OLE DB provider is registered on this machine."); }
    }

    public class OleDbParameterCollection
    {
        public void AddWithValue(string name, object value) { }
    }

    public class OleDbCommand
    {
        public OleDbCommand(string text, OleDbConnection connection) { }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();
        public OleDbDataReader ExecuteReader() { throw new InvalidOperationException("The connection is not open."); }
    }

    public class OleDbDataReader
    {
        public bool Read() { return false; }
    }
}
