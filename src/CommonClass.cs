/*
 * Rewrites text for embedding in SQL or HTML according to a numeric level. Null and empty input
 * both give an empty string. Only CRLF pairs are matched, so a lone \n or \r survives levels 2 to
 * 4, and an unknown level returns the text unchanged.
 */
using System;

/// <summary>
/// CommonClass 一些公共处理方法
/// </summary>
public class CommonClass
{	
	public CommonClass()
	{}

	/// <summary>
	/// 处理数据库敏感参数
	/// </summary>
	/// <param name="content">要处理的字符串</param>
	/// <param name="level">处理级别，1:单引号转义 2:换行转&lt;BR&gt; 3:去掉换行 4:单引号转义并去掉换行</param>
	/// <returns>处理后的字符串</returns>	
	public static string ReplaceSpecialChar(string content,int level)
	{
		if (content=="")
		{
			return "";
		}
	
		if (content==null)
		{
			return "";
		}

		if (level==1)
		{
			// Example: O'Neil becomes O''Neil.
			content=content.Replace("'","''");
			return content;
		}
	
		if (level == 2)
		{	
			content=content.Replace("\r\n","<BR>");
			return content;
		}

		if (level == 3)
		{	
			content=content.Replace("\r\n","");
			return content;
		}

		if (level == 4)
		{	
			content=content.Replace("'","''").Replace("\r\n","");
			return content;
		}
		return content;
	}
}
