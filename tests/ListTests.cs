/*
 * Checks List's paged document queries, the XML built from a page of documents and the choice of
 * display date. Departments gives two department trees, 1-2-3 and 6-7, plus a lone department 8,
 * and channels 10 with child 11 and 12.
 */
using System.Data;
using System.Linq;
using Xunit;

public class ListTests
{
    const string Departments = "insert into department (id, fatherId, Name, depth) values (1, 0, 'Top', 1), (2, 1, 'Mid', 2), (3, 2, 'Low', 3), (6, 0, 'Six', 1), (7, 6, 'SixA', 2), (8, 0, 'Other', 1);"
        + "insert into channel (id, fatherId, Name, path) values (10, 0, 'Root', 'a/b/c'), (11, 10, 'Child', 'a/b/c/d'), (12, 0, 'Leaf', 'a/b/e');";

    public ListTests()
    {
        Site.Request("");
    }

    [Fact]
    public void GetListPagesTheDocumentsBelowTheChannelAndDepartment()
    {
        // 31 documents with status 9 in department 3, channel 11 and region R1, a day apart, plus
        // four that each differ in one column: draft status, region R2, department 8 and channel
        // 12.
        Site.Rows(Departments + "insert into document (id, template, title, pubtime, deptId, chanid, chanName, RegionId, statusid)"
            + " select i, 1, 'doc ' || i, timestamp '2020-01-01' + i * interval '1 day', 3, 11, '通知', 'R1', 9 from generate_series(1, 31) i;"
            + "insert into document (id, title, pubtime, deptId, chanid, chanName, RegionId, statusid) values"
            + " (40, 'draft', '2019-01-01', 3, 11, '通知', 'R1', 1), (41, 'region', '2019-01-01', 3, 11, '通知', 'R2', 9),"
            + " (42, 'dept', '2019-01-01', 8, 11, '通知', 'R1', 9), (43, 'channel', '2019-01-01', 3, 12, '其他', 'R1', 9)");
        // With the 31 matching documents newest first, rows numbered 16 to 30 fill this table of
        // 15, which are ids 16 down to 2; the second table lists all 31.
        DataSet ds = new List().getList(2, 10, 1);
        Assert.Equal(15, ds.Tables[0].Rows.Count);
        Assert.Equal(16L, ds.Tables[0].Rows[0]["number"]);
        Assert.Equal(16, ds.Tables[0].Rows[0]["id"]);
        Assert.Equal(2, ds.Tables[0].Rows[14]["id"]);
        Assert.Equal(31, ds.Tables[1].Rows.Count);

        ds = new List().getList(1, -1, 1);
        Assert.Equal(0, ds.Tables[0].Rows.Count);
        Assert.Equal(0, ds.Tables[1].Rows.Count);

        // getList1 lets in one more of the four odd documents, 32 in all, but never the one under
        // channel 12.
        ds = new List().getList1(1, 10, 1);
        Assert.Equal(15, ds.Tables[0].Rows.Count);
        Assert.Equal(32, ds.Tables[1].Rows.Count);
        Assert.DoesNotContain(43, ds.Tables[1].Rows.Cast<DataRow>().Select(row => (int)row["id"]));
    }

    [Fact]
    public void GenerationXMLWritesARecordPerDocument()
    {
        Site.Rows(Departments + "insert into document (id, title, times, pubtime, keywords, deptId, chanid, chanName, Field6, RegionId, statusid) values"
            + " (1, 'a<b', '2022-02-02', '2020-01-03', 'k1,k2,k3,k4,k5,k6', 3, 10, '通知', 'F1', 'R1', 9),"
            + " (2, 'six', '1949-01-01', '2020-01-02', 'k', 7, 10, '通知', 'F2', 'R1', 9),"
            + " (3, 'other', null, '2020-01-01', 'x', 7, 10, '其他', 'F3', 'R1', 9),"
            + " (4, 'undated', null, null, 'y', 8, 10, '其他', 'F4', 'R1', 9);"
            + "insert into Template01 (id, Field4, field5) values (1, '', 'C1')");
        // The undated document comes first and the rest newest first. Organ is the top department
        // above each document's own, so 3 gives Top and 7 gives Six. Date is times, or pubtime
        // where times is null or, as for record 2, 1949-01-01. Keywords stop at five, and fileCode
        // comes from Template01's field5.
        string xml = new List().GenerationXML(new List().getList(1, 1, 0).Tables[0]);
        Assert.Equal("<xml id=\"xmlTouchContent\"><root>"
            + "<record id=\"4\"><title>undated</title><askCode>F4</askCode><column>其他</column><organ>Other</organ><date></date><fileCode></fileCode><key>y</key></record>"
            + "<record id=\"1\"><title>a&lt;b</title><askCode>F1</askCode><column>通知</column><organ>Top</organ><date>2022-02-02</date><fileCode>C1</fileCode><key>k1,k2,k3,k4,k5</key></record>"
            + "<record id=\"2\"><title>six</title><askCode>F2</askCode><column>通知</column><organ>Six</organ><date>2020-01-02</date><fileCode></fileCode><key></key></record>"
            + "<record id=\"3\"><title>other</title><askCode>F3</askCode><column>其他</column><organ>Six</organ><date>2020-01-01</date><fileCode></fileCode><key>x</key></record>"
            + "</root></xml>", xml);
    }

    [Fact]
    public void GetCurrentTimePrefersTheTemplateDate()
    {
        Site.Rows("insert into Template01 (id, Field4) values (1, '2020-05-06 10:00'), (2, 'none')");
        // A template date that parses gives its date part, one that doesn't gives the fallback's
        // date part, and a missing template returns the fallback text unchanged.
        Assert.Equal("2020-05-06", new List().getCurrentTime("1", "2021-01-01 08:00"));
        Assert.Equal("2021-01-01", new List().getCurrentTime("2", "2021-01-01 08:00"));
        Assert.Equal("soon", new List().getCurrentTime("3", "soon"));
    }
}
