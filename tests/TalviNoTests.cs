/*
 * Checks TalviNo.Database and DataBase against five departments, 1 with children 2 and 3 and 4
 * with child 5, which the TalviNoTests constructor puts in through Site.Rows. The tests cover row
 * counts, parameter binding, typed reads, batches, paging from the request or an explicit page,
 * the paging procedure and connections given back after failures. TurnPageContentTests only
 * formats a pager and touches no rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

// The pager needs no database, so it stands apart from the tests that write rows.
public class TurnPageContentTests
{
    [Fact]
    public void GetTurnPageContentClampsPreviousAndNext()
    {
        // 25 records at 10 per page make 3 pages: on page 1 the previous link stays at 1, and page
        // 9 is clamped to 3, so next and last both point at 3.
        string first = new TalviNo.Database().GetTurnPageContent(10, 1, 25);
        Assert.Contains("总计25条 每页10条 共3页 当前第1页", first);
        Assert.Contains("turnPage(1);'>上页", first);
        Assert.Contains("turnPage(2);'>下页", first);
        string last = new TalviNo.Database().GetTurnPageContent(10, 9, 25);
        Assert.Contains("当前第3页", last);
        Assert.Contains("turnPage(2);'>上页", last);
        Assert.Contains("turnPage(3);'>下页", last);
        Assert.Contains("turnPage(3);'>尾页", last);
    }
}

public class TalviNoTests
{
    readonly TalviNo.Database database = new TalviNo.Database();

    public TalviNoTests()
    {
        Site.Rows("insert into department (id, fatherId, Name, depth) values (1, 0, 'a', 1), (2, 1, 'b', 2), (3, 1, 'c', 2), (4, 0, 'd', 1), (5, 4, 'e', 2)");
    }

    [Fact]
    public void SqlExecuteNonQueryReturnsRowCount()
    {
        // Only departments 2 and 3 have fatherId 1.
        Assert.Equal(2, database.SqlExecuteNonQuery(Site.Connection, "update department set depth = 9 where fatherId = 1"));
        Assert.Equal(2, database.SqlExecuteDataTable(Site.Connection, "select id from department where depth = 9").Rows.Count);
    }

    [Fact]
    public void SqlExecuteNonQueryBindsParametersByNameAndByPosition()
    {
        // Named values bind by name, so id 3 gets 'named'. With a null name list, values bind in
        // the order the parameters appear in the text, so @name takes 'positional' and @id takes
        // 2.
        Assert.Equal(1, database.SqlExecuteNonQuery(Site.Connection, "update department set Name = @name where id = @id",
            new string[] { "@id", "@name" }, new object[] { 3, "named" }));
        Assert.Equal(1, database.SqlExecuteNonQuery(Site.Connection, "update department set Name = @name where id = @id",
            null, new object[] { "positional", 2 }));
        DataTable dt = database.SqlExecuteDataTable(Site.Connection, "select Name from department where id in (2, 3) order by id");
        Assert.Equal("positional", dt.Rows[0]["Name"]);
        Assert.Equal("named", dt.Rows[1]["Name"]);
        // Assert.Throws passes only for exactly Exception, not a subclass, so this overload must
        // surface the failure as a plain Exception; FailedStatementsGiveTheirConnectionBack
        // expects SqlException from the overload without parameters.
        Assert.Throws<Exception>(() => database.SqlExecuteNonQuery(Site.Connection, "update nothing set a = @a", null, new object[] { 1 }));
    }

    [Fact]
    public void SqlExecuteDataTableReadsTypedRowsAndNulls()
    {
        database.SqlExecuteNonQuery(Site.Connection, "insert into document (id, title, pubtime) values (1, '标题', '2021-03-04 05:06:07'), (2, null, null)");
        DataTable dt = database.SqlExecuteDataTable(Site.Connection, "select id, title, pubtime from document order by id");
        // Values come back typed, with an integer id and a DateTime pubtime, and SQL nulls come
        // back as DBNull.Value rather than null.
        Assert.Equal(1, dt.Rows[0]["id"]);
        Assert.Equal("标题", dt.Rows[0]["title"]);
        Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), dt.Rows[0]["pubtime"]);
        Assert.Equal(DBNull.Value, dt.Rows[1]["title"]);
        Assert.Equal(DBNull.Value, dt.Rows[1]["pubtime"]);
    }

    [Fact]
    public void TwoStatementBatchFillsTwoTables()
    {
        // Depth 1 holds departments 1 and 4, and top 2 in descending order starts at 5; an empty
        // text gives no tables.
        string sql = "select id from department where depth = 1; select top 2 id from department order by id desc";
        DataSet ds = database.SqlExecuteDataSet(Site.Connection, sql);
        Assert.Equal(2, ds.Tables.Count);
        Assert.Equal(2, ds.Tables[0].Rows.Count);
        Assert.Equal(5, ds.Tables[1].Rows[0]["id"]);
        Assert.Equal(2, database.ExecuteGetDataSet(Site.Connection, sql).Tables.Count);
        Assert.Empty(database.ExecuteGetDataSet(Site.Connection, "").Tables);
    }

    [Fact]
    public void SqlTurnPageTakesThePageFromTheRequestAndClampsIt()
    {
        // 5 records at 2 per page make 3 pages, and page=2 from the query string holds ids 3 and
        // 4; a page that is not a number falls back to 1.
        Site.Request("page=2");
        TalviNo.TurnPageInfo info = database.SqlTurnPage(Site.Connection, "select id from department order by id", 2);
        Assert.Equal(2, info.Page);
        Assert.Equal(3, info.PageCount);
        Assert.Equal(5, info.RecordCount);
        Assert.Equal(3, info.Dt.Rows[0]["id"]);
        Assert.Equal(4, info.Dt.Rows[1]["id"]);
        Assert.Contains("当前第2页", info.TurnPageContent);

        Site.Request("page=abc");
        Assert.Equal(1, database.SqlTurnPage(Site.Connection, "select id from department order by id", 2).Page);

        // An explicit page 7 is clamped to the last page, 3, which holds only id 5; a query with
        // no rows gives the error text and page 0.
        info = database.SqlTurnPage(Site.Connection, "select id from department order by id", 2, 7);
        Assert.Equal(3, info.Page);
        Assert.Equal(5, Assert.Single(info.Dt.Rows.Cast<DataRow>())["id"]);

        info = database.SqlTurnPage(Site.Connection, "select id from department where id > 9", 2, 1);
        Assert.Equal("未找到数据！", info.Error);
        Assert.Equal(0, info.Page);
    }

    [Fact]
    public void ExecuteGetDataSetPagesThroughTheProcedure()
    {
        int recordCount;
        // At two per page in id order, these rows are ids 3 and 4, so the second is 'd'; one table
        // comes back, and the total of 5 goes to the out value.
        DataSet ds = database.ExecuteGetDataSet(Site.Connection, "select id, Name from department order by id", 2, 2, out recordCount);
        Assert.Equal(5, recordCount);
        DataTable page = Assert.Single(ds.Tables.Cast<DataTable>());
        Assert.Equal(2, page.Rows.Count);
        Assert.Equal(3, page.Rows[0]["id"]);
        Assert.Equal("d", page.Rows[1]["Name"]);
    }

    [Fact]
    public void SqlExecuteProcedureFillsOutputParametersAndReportsErrors()
    {
        SqlParameter[] parameters =
        {
            new SqlParameter("@strSql", "select id from department where depth = 2"),
            new SqlParameter("@nPageIndex", 1),
            new SqlParameter("@nPageSize", 10),
            new SqlParameter("@nRecordCount", SqlDbType.Int) { Direction = ParameterDirection.Output }
        };
        // An empty string means success, and the output parameter gets the count of depth-2
        // departments 2, 3 and 5; a missing procedure comes back as message text, not as an
        // exception.
        Assert.Equal("", database.SqlExecuteProcedure(Site.Connection, "sp_DivPageBySql", parameters));
        Assert.Equal(3, parameters[3].Value);
        Assert.Contains("does not exist", database.SqlExecuteProcedure(Site.Connection, "sp_Missing", null));
    }

    [Fact]
    public void FailedStatementsGiveTheirConnectionBack()
    {
        // With a pool of one connection and a 3-second timeout, a failed call that kept its
        // connection would make the next call time out waiting for the pool, so the calls
        // succeeding in turn show that each failure released it.
        string one = Site.Connection + ";Max Pool Size=1;Connect Timeout=3";
        Assert.ThrowsAny<SqlException>(() => database.SqlExecuteNonQuery(one, "update nothing set a = 1"));
        Assert.Contains("does not exist", database.SqlExecuteProcedure(one, "sp_Missing", null));
        Assert.Equal(5, database.SqlExecuteNonQuery(one, "update department set depth = depth"));
    }

    [Fact]
    public void DataBaseReadsThroughTheConnectionSetting()
    {
        Site.Request("");
        DataTable dt = new DataTable();
        new DataBase().GetTable("select Name from department where id = 4", ref dt);
        Assert.Equal("d", dt.Rows[0]["Name"]);
        DataSet ds = null;
        new DataBase().GetDataSet("select 1; select 2", ref ds);
        Assert.Equal(2, ds.Tables.Count);
    }
}
