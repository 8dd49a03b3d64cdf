/*
 * Turns rows of the channel table into nested HTML link trees for a page. GetAllChannel() loads
 * every flag=0 row whose computed Level exceeds 2, takes the Level 3 rows as roots, and lets
 * getChildColumn_zfxxgk_leftBottom recurse down the fatherId links; each node links to
 * Search.aspx?columnId. GetUnitChannel builds the same shape for one department: the private
 * GetAllChannel(DeptId) loads only the channel ids stored on a matching userinfo row, and
 * getChildColumn_zfxxgk_leftBottom1 builds links to index.aspx that carry gpiid and dept. Child
 * groups are written inside hidden divs, and the toggle spans call the script named in their
 * onclick.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
public class Channel
{
    private string XML_Path = HttpContext.Current.Server.MapPath("Config/gpiColumns.xml");
    public Channel() { }

    #region 获取栏目
    /// <summary>
    /// 获取栏目
    /// </summary>
    /// <returns>栏目列表</returns>
    public string GetAllChannel()
    {
        string strSQL = "select Id,fatherId,Name,dbo.f_split([path],'/') as [Level] from channel where flag=0 and dbo.f_split([path],'/')>2";
        DataTable dt = new DataTable();
        DataBase DB = new DataBase();
        DB.GetTable(strSQL, ref dt);
		string strresult = "";
		string str = "";
		string strid = "";
		string strbig = "";
		if(dt != null && dt.Rows.Count > 0)
		{
			// Roots are the Level 3 rows. A deeper row appears only under a parent that is itself
			// in the table, so a row whose father was filtered out is never shown.
			DataRow[] ChannelRow = dt.Select("[Level]=3");
			if(ChannelRow.Length > 0)
			{
				for(int i=0;i<ChannelRow.Length;i++)
				{
					// The children are built first so that the toggle icon can depend on whether
					// any exist: the clickable A.jpg span when they do, and the plain -.jpg span
					// when they don't.
					string str_childs = getChildColumn_zfxxgk_leftBottom(dt, ChannelRow[i]["id"].ToString().Trim());
					str = ChannelRow[i]["name"].ToString().Trim();
					strid = ChannelRow[i]["id"].ToString().Trim();
					str = "<a href=\"Search.aspx?columnId="+strid+"\">"+str+"</a>";
					if(str_childs != "")
					{
						strbig = "<span style=\"cursor:pointer;\" onclick=\"showChilds_zfxxgk_leftBottom(this);\"><img src=\"images/A.jpg\" alt=\"\" /></span> ";
					}
					else
					{
						strbig = "<span style=\"cursor:pointer;\"><img src=\"images/-.jpg\" alt=\"\" /></span> ";
					}
					strresult = strresult + "<div>\r\n"+ strbig + str + "\r\n" + str_childs + "</div>\r\n";
				}
			}
		}
		return "<div align=\"left\" style=\"overflow:auto;\">"+strresult+"</div>";
    }

	//递归出栏目
	private string getChildColumn_zfxxgk_leftBottom(DataTable dt,string parent)
	{
		DataRow[] array;
		// The fatherId links must form a tree. The recursion stops only when no row names this id
		// as its father, so a cycle would never end.
		array = dt.Select("fatherId="+parent);
		string childs = "";
		if(array.Length>0)
		{
			childs="<div style=\"display:none;\";>\r\n";
			for(int i=0;i<array.Length;i++)
			{
				string child1 = getChildColumn_zfxxgk_leftBottom(dt,array[i]["id"].ToString().Trim());
				string str_childs = "&nbsp;&nbsp;";
				string str = array[i]["name"].ToString().Trim();
				string strblank = "";
				string strid = array[i]["id"].ToString().Trim();
				if(child1 != "")
				{
					str_childs = "<span style=\"cursor:pointer;\" onclick=\"showChilds_zfxxgk_leftBottom(this);\"><img src=\"images/A.jpg\" alt=\"\" /></span> ";
				}
				// The indent is one pair of &nbsp; for each level above 1. For example, a Level 4
				// row runs j = 1..3 and gets six &nbsp;.
				for(int j = 1;j<Convert.ToInt32(array[i]["Level"].ToString().Trim());j++)
				{
					strblank = strblank + "&nbsp;&nbsp;";
				}
				str = "<a href=\"Search.aspx?columnId="+strid+"\">"+str+"</a>";
				childs=childs+"<div>\r\n"+strblank+str_childs+str+"\r\n"+child1+"</div>\r\n";
			}
			childs = childs + "</div>";
		}
		return childs;
	}
    #endregion

    #region 获取单位栏目
    /// <summary>
	/// 获取栏目
	/// </summary>
	/// <returns>栏目列表</returns>
	private DataTable GetAllChannel(string DeptId)
	{
		DataTable dt = new DataTable();
		string idlist = "";
		int deptIdValue;
		// A non-numeric DeptId yields an empty table, so GetUnitChannel returns only the outer
		// div.
		if(!int.TryParse(DeptId, out deptIdValue))
			return dt;
		DataBase DB = new DataBase();
		// Only the first matching user counts: same deptid, flag 0, a roleid that contains the
		// configured roleId text, and the configured RegionId. Both of those values are read from
		// the connectionStrings section.
		DB.GetTable("select top 1 ChanNelId from userinfo where deptid="+DeptId+" and roleid like '%"+System.Configuration.ConfigurationManager.ConnectionStrings["roleId"].ConnectionString+"%' and flag=0 and RegionId='"+System.Configuration.ConfigurationManager.ConnectionStrings["RegionId"].ConnectionString+"'",ref dt);
		if(dt != null && dt.Rows.Count>0)
		{
			idlist = dt.Rows[0]["ChanNelId"].ToString().Trim();//得到channeid
			// The stored id list is '|'-separated with a leading separator; both are turned into a
			// comma list for the IN clause. An empty list stays empty.
			idlist = idlist.Replace('|',',');
			if(idlist.Length > 0)
				idlist = idlist.Substring(1);
		}
		// The userinfo result is replaced so that an empty id list returns an empty table rather
		// than the user row.
		dt = new DataTable();
		if(idlist.Trim().Length > 0)
		{
			string strSQL = "select Id,fatherId,Name,dbo.f_split([path],'/') as [Level] from channel where flag=0 and dbo.f_split([path],'/')>2 and Id in("+idlist+")";
			DataBase DB2 = new DataBase();
			DB2.GetTable(strSQL,ref dt);
		}
		return dt;
	}

	private string getChildColumn_zfxxgk_leftBottom1(DataTable dt,int ParentId,string deptid)
	{
		DataRow[] arr_drs;
		string str_result;
		str_result="";
		arr_drs=dt.Select("fatherid='"+ParentId+"'");
		if(arr_drs.Length>0)
		{
			str_result="<div style=\"display:none;\";>\r\n";
		   for(int i=0;i<arr_drs.Length;i++)
		   {
			 // Ids must be integer text, because Convert.ToInt32 throws on anything else.
			 string str_childs=getChildColumn_zfxxgk_leftBottom1(dt,Convert.ToInt32(arr_drs[i]["id"].ToString()),deptid);
			 string str_child="&nbsp;&nbsp;";
			 string str_name = arr_drs[i]["Name"].ToString();
			 string strblank = "";
			 string strid = arr_drs[i]["id"].ToString();
			 if(str_childs!="")

				 str_child="<span style=\"cursor:pointer;\" onclick=\"showChilds_zfxxgk(this);\"><img src=\"../images/A.jpg\" alt=\"\" /></span> ";

			 for(int j = 1;j<Convert.ToInt32(arr_drs[i]["Level"].ToString().Trim());j++)
			 {
				strblank = strblank + "&nbsp;&nbsp;";
			 }
			 str_name = "<a href=\"index.aspx?gpiid="+strid+"&dept="+deptid+"\">"+str_name+"</a>";
			 str_result=str_result+"<div>\r\n" + strblank + str_child + str_name + "\r\n" + str_childs + "</div>\r\n";


		   }
		  str_result=str_result + "</div>";
		}
		return str_result;
	}

	public string GetUnitChannel(string deptid)
	{
		 DataTable dt=GetAllChannel(deptid);
		 string strresult;
		 string str;
		 string strbig;
		 string strid;
		strresult = "";
		str = "";
		strid = "";
		strbig = "";
		// The private overload always returns a table and never null, so only the row count is
		// checked.
		if(dt.Rows.Count>0)
		{
			DataRow[] ChannelRow = dt.Select("[Level]=3");
			for(int i=0;i<ChannelRow.Length;i++)
			{
				string str_childs = getChildColumn_zfxxgk_leftBottom1(dt,Convert.ToInt32(ChannelRow[i]["id"].ToString().Trim()),deptid);
				str = ChannelRow[i]["name"].ToString();
				strid = ChannelRow[i]["id"].ToString();
				str = "<a href=\"index.aspx?gpiid="+strid+"&dept="+deptid+"\">"+str+"</a>";
				if(str_childs != "")
				{
					strbig = "<span style=\"cursor:pointer;\" onclick=\"showChilds_zfxxgk(this);\"><img src=\"../images/A.jpg\" alt=\"\" /></span> ";
				}
				else
				{
					strbig = "<span style=\"cursor:pointer;\"><img src=\"../images/-.jpg\" alt=\"\" /></span> ";
				}
				strresult = strresult + "<div>\r\n"+ strbig + str + "\r\n" + str_childs + "</div>\r\n";
			}
		}
		return "<div align=\"left\" style=\"overflow:auto;\">"+strresult+"</div>";
	}
    #endregion
}
