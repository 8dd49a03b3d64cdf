using System;
using System.IO;
using System.Web;
using Xunit;

// The tests share the database's tables, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Sets this test domain up as the web host does (Web.config read from the application folder)
/// and gives each test a request of its own.
/// </summary>
static class Site
{
    public static readonly string Connection;

    static Site()
    {
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        Request("");
        Connection = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
    }

    public static void Request(string query)
    {
        HttpContext.Current = new HttpContext(new HttpRequest("Search.aspx", "http://localhost/Search.aspx", query), new HttpResponse(new StringWriter()));
    }

    /// <summary>
    /// Empties the tables and runs the statements that put a test's rows in.
    /// </summary>
    public static void Rows(string sql)
    {
        new TalviNo.Database().SqlExecuteNonQuery(Connection, "delete from channel; delete from userinfo; delete from department; delete from document; delete from Template01; delete from documentcodeex; " + sql);
    }
}
