/*
 * Pins each level of ReplaceSpecialChar: 1 doubles quotes, 2 turns CRLF into <BR>, 3 drops CRLF, 4
 * does both 1 and 3, and 5 changes nothing; the lone LF is kept at each level, and null gives an
 * empty string.
 */
using Xunit;

public class CommonClassTests
{
    [Fact]
    public void ReplaceSpecialCharAppliesEachLevel()
    {
        string text = "it's\r\nsaid\n";
        Assert.Equal("it''s\r\nsaid\n", CommonClass.ReplaceSpecialChar(text, 1));
        Assert.Equal("it's<BR>said\n", CommonClass.ReplaceSpecialChar(text, 2));
        Assert.Equal("it'ssaid\n", CommonClass.ReplaceSpecialChar(text, 3));
        Assert.Equal("it''ssaid\n", CommonClass.ReplaceSpecialChar(text, 4));
        Assert.Equal(text, CommonClass.ReplaceSpecialChar(text, 5));
        Assert.Equal("", CommonClass.ReplaceSpecialChar("", 1));
        Assert.Equal("", CommonClass.ReplaceSpecialChar(null, 1));
    }
}
