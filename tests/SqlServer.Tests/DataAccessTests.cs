using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using Audio_DemoProject.DataAccess;
using Xunit;

namespace AudioSuite.Tests
{
    /// <summary>DAO (006) as the portal's data layer uses it: a subclass made during a request of the
    /// portal's site, on the AudioService database.</summary>
    public class DataAccessTests
    {
        class Dao : DAO
        {
            public SqlCommand Proc(string name) { var c = GetNewCommand(); c.CommandText = name; return c; }
            public SqlCommand Int(SqlCommand c, string n, int? v) { AddIntParameter(c, n, v); return c; }
            public SqlCommand Str(SqlCommand c, string n, string v) { AddStringParameter(c, n, v); return c; }
            public SqlCommand InOut(SqlCommand c, string n, string v) { AddStringInputOutputParameter(c, n, v); return c; }
            public SqlCommand Nulls(SqlCommand c) { AddDateTimeParameter(c, "@d", null); AddDecimalParameter(c, "@m", null); return c; }
            public DataSet Query(SqlCommand c) => ExecuteQuery(c);
            public SqlDataReader Reader(SqlCommand c) => ExecuteReader(c);
            public XmlReader Xml(SqlCommand c) => ExecuteXmlQuery(c);
        }

        readonly Dao dao;

        public DataAccessTests()
        {
            // As the portal's host runs a page: the site folder, whose Web.config holds DBCon, and a request.
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", Path.Combine(TestPaths.Root, "Audio_Demo_Project") + "/");
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            dao = new Dao();
        }

        // A procedure that runs without error and reports no row count (-1, as under SET NOCOUNT ON) saved.
        [Fact]
        public void ExecuteNonQueryString_ProcedureWithoutRowCount_ReportsSuccess()
        {
            string name = "test-machine-" + Guid.NewGuid().ToString("N");
            var add = dao.Proc("SP_SaveMachineDetails");
            dao.Str(add, "@mode", "Add"); dao.Int(add, "@Id", 0); dao.Str(add, "@Machine_Name", name);
            dao.Str(add, "@Service_Url", "http://127.0.0.1:8011/AudioService.svc?wsdl");
            string saved = dao.ExecuteNonQueryString(add);
            string removed = dao.ExecuteScalar(new SqlCommand("DELETE FROM dbo.\"tbl_MachineDetails\" WHERE \"Machine_Name\" = @n RETURNING \"Id\"") { Parameters = { new SqlParameter("@n", name) } });
            Assert.Equal("Saved Successfully! &^ Success", saved);
            Assert.NotEqual("", removed);
        }

        // No rows: an empty answer. Null values reach the procedure as NULL, not as parameters left out,
        // and an input-output string's value reaches the statement.
        [Fact]
        public void NoRowsAndNullValues_AreAnswered()
        {
            Assert.Equal("", dao.ExecuteScalar(dao.Int(dao.Proc("Qry_Get_UserEdit"), "@id", -1)));
            Assert.Empty(dao.Query(dao.Int(dao.Proc("Qry_Get_UserEdit"), "@id", null)).Tables[0].Rows);
            Assert.All(dao.Nulls(new SqlCommand()).Parameters.Cast<SqlParameter>(), p => Assert.Equal(DBNull.Value, p.Value));
            Assert.Equal("abc", dao.ExecuteScalar(dao.InOut(new SqlCommand("SELECT @s"), "@s", "abc")));
        }

        // The connection stays open under a returned reader (the XML is longer than the first buffer).
        [Fact]
        public void ReturnedReaders_CanBeRead()
        {
            using (var r = dao.Reader(dao.Proc("Qry_Get_UserList")))
                Assert.True(r.Read());
            using (var x = dao.Xml(new SqlCommand("SELECT CAST('<a>' || repeat('1', 100000) || '</a>' AS xml)")))
            {
                x.Read();
                Assert.Equal(100007, x.ReadOuterXml().Length);
            }
        }

        [Fact]
        public void DAOException_WithoutSqlException_HasNoErrors()
        {
            var e = new DAOException("Exception in Connect", null);
            Assert.Contains("Exception in Connect", e.ToString());
            Assert.Null(e.GetSqlErrors());
            Assert.False(e.CheckForErrorNumber(4060));
            Assert.False(e.CheckForSingleErrorNumber(4060));
        }
    }
}
