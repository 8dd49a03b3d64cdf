/*
 * Checks the HTML channel menus that Channel builds from the rows the constructor puts in after
 * Site.Rows empties the tables.
 */
using Xunit;

public class ChannelTests
{
    public ChannelTests()
    {
        // Root and Leaf have three-segment paths and flag 0, Low has two segments and Off has flag
        // 1, so only Root, with Child nested, and Leaf are expected as roots. Of department 5's
        // two users, the one with channels 10 and 11 should show and the one with 12 should not.
        Site.Rows("insert into channel (id, fatherId, Name, path, flag) values (10, 0, 'Root', 'a/b/c', 0), (11, 10, 'Child', 'a/b/c/d', 0),"
            + " (12, 0, 'Leaf', 'a/b/e', 0), (13, 0, 'Low', 'a/b', 0), (14, 0, 'Off', 'a/b/f', 1);"
            + "insert into userinfo (ChanNelId, deptid, roleid, flag, RegionId) values ('|12', 5, '3', 0, 'R2'), ('|10|11', 5, '2,3', 0, 'R1'), ('', 6, '3', 0, 'R1')");
        Site.Request("");
    }

    [Fact]
    public void GetAllChannelNestsChildrenUnderLevelThreeRoots()
    {
        string menu = new Channel().GetAllChannel();
        Assert.Contains("onclick=\"showChilds_zfxxgk_leftBottom(this);\"><img src=\"images/A.jpg\" alt=\"\" /></span> <a href=\"Search.aspx?columnId=10\">Root</a>\r\n"
            + "<div style=\"display:none;\";>\r\n<div>\r\n&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<a href=\"Search.aspx?columnId=11\">Child</a>", menu);
        Assert.Contains("<img src=\"images/-.jpg\" alt=\"\" /></span> <a href=\"Search.aspx?columnId=12\">Leaf</a>", menu);
        Assert.DoesNotContain("columnId=13", menu);
        Assert.DoesNotContain("columnId=14", menu);
    }

    [Fact]
    public void GetUnitChannelShowsTheChannelsOfTheDepartmentsUser()
    {
        string menu = new Channel().GetUnitChannel("5");
        Assert.Contains("<img src=\"../images/A.jpg\" alt=\"\" /></span> <a href=\"index.aspx?gpiid=10&dept=5\">Root</a>", menu);
        Assert.Contains("<a href=\"index.aspx?gpiid=11&dept=5\">Child</a>", menu);
        Assert.DoesNotContain("gpiid=12", menu);
        // SQL appended to the department id, and department 6, whose user has no channels, both
        // give only the empty wrapper.
        Assert.Equal("<div align=\"left\" style=\"overflow:auto;\"></div>", new Channel().GetUnitChannel("5 or 1=1"));
        Assert.Equal("<div align=\"left\" style=\"overflow:auto;\"></div>", new Channel().GetUnitChannel("6"));
    }
}
