/*
 * Reads published documents from the database through the DataBase helper and renders a page of
 * them as an XML string. getList and getList1 each run two statements in one batch, so their
 * DataSet holds a 15-row page first and then every matching id. GenerationXML takes such a page
 * table and shortens each row's keywords. For each row it calls GetKeys, which climbs the
 * department tree to the depth-1 ancestor for the organ name and may clear the keywords through
 * its ref argument. getCurrentTime separately normalizes a single document's date, preferring
 * Field4 of template01.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;

public class List
{
    public List()
    {
    }

    /// <summary>
    /// 获取展示有效实际时间
    /// </summary>
    public string getCurrentTime(string id, string pubtime)
    {
        DataSet ds = new DataSet();
        // If pubtime parses it is reformatted to yyyy-MM-dd; otherwise it is returned exactly as
        // passed in and the exception is swallowed.
        string realTime = pubtime;
        try
        {
            DateTime dtime = Convert.ToDateTime(realTime);
            realTime = dtime.ToString("yyyy-MM-dd");
        }
        catch { }
        // Single quotes in id are doubled and a null id becomes an empty string before it is
        // placed inside the quoted literal.
        string getFieldSql = "select Field4 from template01 where id='" + (id ?? "").Replace("'", "''") + "'";
        DataBase database = new DataBase();
        database.GetDataSet(getFieldSql, ref ds);
        // Only a result with exactly one table and at least one row is used; the first row's
        // Field4 then replaces the date if it parses, otherwise the earlier value stands.
        if (ds != null && ds.Tables.Count == 1 && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
        {
            try
            {
                realTime = Convert.ToDateTime(ds.Tables[0].Rows[0]["Field4"].ToString().Trim()).ToString("yyyy-MM-dd");
            }
            catch { }
        }
        return realTime;
    }

    /// <summary>
    /// 获取文件列表
    /// </summary>
    public DataSet getList(int Page,int ChannelId, int DeptId)
    {
        // Pages hold 15 rows and row numbers are one-based, so page 3 gives start 31 and end 45,
        // and page 0 or below is treated as page 1.
        if (Page < 1)
        {
            Page = 1;
        }
        int start = 1;
        int end = 15;
        if (Page > 1)
        {
            start = (Page - 1) * 15 + 1;
            end = Page * 15;
        }
        // Rows are numbered by pubtime descending. The shown pubtime uses times only when its year
        // is after 1950, else pubtime. Filters are the RegionId entry of the connection strings
        // section, status 9, and the departments returned by getAllDepartment for DeptId.
        string sql = "select * from (select row_number() over(order by d.pubtime desc) as number,d.id,d.template, d.title, case when Year(d.times)>1950 then d.times else d.pubtime end as pubtime, isNull(t.field5, '') code,d.publisher, d.keywords, d.deptId, d.chanName, d.Field6 from document d left join Template01 t on d.id = t.id where d.RegionId='" + ConfigurationManager.ConnectionStrings["RegionId"].ConnectionString + "' and d.statusid=9 and d.deptid in(select id from dbo.getAllDepartment(" + DeptId + "))";
        // ChannelId 1 skips the channel filter; any other value limits rows to the ids returned by
        // getChannelFlags.
        if (ChannelId != 1)
        {
            sql += " and d.chanid in(select id from dbo.getChannelFlags(" + ChannelId + "))";
        }        
        sql += ") data where number between " + start + " and " + end + ";";

        // This second statement repeats the filters without paging, so the DataSet's second table
        // holds every matching id and can serve as the total count.
        sql += "select d.id from document d left join Template01 t on d.id = t.id where d.RegionId='" + ConfigurationManager.ConnectionStrings["RegionId"].ConnectionString + "' and d.statusid=9 and d.deptid in(select id from dbo.getAllDepartment(" + DeptId + ")) ";
        if (ChannelId != 1)
        {
            sql += " and d.chanid in(select id from dbo.getChannelFlags(" + ChannelId + "))";
        } 

        DataSet ds = new DataSet();
        DataBase database = new DataBase();
        database.GetDataSet(sql, ref ds);
        return ds;
    }

    public DataSet getList1(int Page,int ChannelId, int DeptId)
    {
        if (Page < 1)
        {
            Page = 1;
        }
        int start = 1;
        int end = 15;
        if (Page > 1)
        {
            start = (Page - 1) * 15 + 1;
            end = Page * 15;
        }
        // Same paging and date rule as getList, but the code column comes from documentcodeex, and
        // rows are chosen by a fixed list of thirteen channel names instead of department and
        // channel ids.
        string sql = "select * from (select row_number() over(order by doc.pubtime desc) as number,doc.keywords,doc.Field6,doc.publisher,doc.ChanName,doc.deptid,doc.chanid,doc.title,case when Year(doc.times)>1950 then doc.times else doc.pubtime end as pubtime,doc.id,doc.template,isnull(code.code,'') code from document doc left join documentcodeex code on doc.id=code.id";

        sql += " where doc.statusid=9 and doc.RegionId='" + ConfigurationManager.ConnectionStrings["RegionId"].ConnectionString + "' ";
        sql += " and doc.ChanName in('命令','决定','公告','通告','通知','通报','议案','报告','请示','批复','意见','函','会议纪要')";
        
        sql += ") data where number between " + start + " and " + end + ";";
        
        // Second table: all matching ids under the same region, status and channel-name filter.
        sql += "select id from document where statusid=9 and RegionId='" + ConfigurationManager.ConnectionStrings["RegionId"].ConnectionString + "' ";
        sql += " and ChanName in('命令','决定','公告','通告','通知','通报','议案','报告','请示','批复','意见','函','会议纪要')";
        DataSet ds = new DataSet();
        DataBase database = new DataBase();
        database.GetDataSet(sql, ref ds);
        return ds;
    }

    /// <summary>
    /// 生产XML
    /// </summary>
    public string GenerationXML(DataTable dt)
    {
        string xml = "<xml id=\"xmlTouchContent\">";
        xml += "<root>";
        foreach (DataRow row in dt.Rows)
        {
            string keywords = "";
            // More than five comma-separated parts are cut to the first five, so a,b,c,d,e,f gives
            // a,b,c,d,e; five or fewer keep the whole trimmed string.
            string[] strs = row["keywords"].ToString().Trim().Split(',');
            if (strs.Length > 5)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (keywords == "")
                    {
                        keywords = strs[i];
                    }
                    else
                    {
                        keywords += "," + strs[i];
                    }
                }
            }
            else
            {
                keywords = row["keywords"].ToString().Trim();
            }
            // GetKeys must run before the record is written because it may empty keywords through
            // the ref argument.
            string organ = GetKeys(row["deptid"].ToString().Trim(),row["ChanName"].ToString().Trim(),ref keywords);
            try
            {
                // The date is parsed before anything is appended, so a row without a valid date is
                // written once, by the catch below.
                string date = Convert.ToDateTime(row["pubtime"].ToString()).ToString("yyyy-MM-dd");
                // Every value is HTML-encoded before it goes into the markup.
                xml += "<record id=\"" + HttpContext.Current.Server.HtmlEncode(row["id"].ToString().Trim()) + "\">";
                xml += "<title>" + HttpContext.Current.Server.HtmlEncode(row["title"].ToString().Trim()) + "</title>";
                xml += "<askCode>" + HttpContext.Current.Server.HtmlEncode(row["Field6"].ToString().Trim()) + "</askCode>";
                xml += "<column>" + HttpContext.Current.Server.HtmlEncode(row["ChanName"].ToString().Trim()) + "</column>";
                xml += "<organ>" + HttpContext.Current.Server.HtmlEncode(organ) + "</organ>";
                xml += "<date>" + HttpContext.Current.Server.HtmlEncode(date) + "</date>";
                xml += "<fileCode>" + HttpContext.Current.Server.HtmlEncode(row["code"].ToString().Trim()) + "</fileCode>";
                xml += "<key>" + HttpContext.Current.Server.HtmlEncode(keywords) + "</key>";
                xml += "</record>";
            }
            catch
            {
                // The fallback record has the same elements, but its date is the raw pubtime text.
                xml += "<record id=\"" + HttpContext.Current.Server.HtmlEncode(row["id"].ToString().Trim()) + "\">";
                xml += "<title>" + HttpContext.Current.Server.HtmlEncode(row["title"].ToString().Trim()) + "</title>";
                xml += "<askCode>" + HttpContext.Current.Server.HtmlEncode(row["Field6"].ToString().Trim()) + "</askCode>";
                xml += "<column>" + HttpContext.Current.Server.HtmlEncode(row["ChanName"].ToString().Trim()) + "</column>";
                xml += "<organ>" + HttpContext.Current.Server.HtmlEncode(organ) + "</organ>";
                xml += "<date>" + HttpContext.Current.Server.HtmlEncode(row["pubtime"].ToString()) + "</date>";
                xml += "<fileCode>" + HttpContext.Current.Server.HtmlEncode(row["code"].ToString().Trim()) + "</fileCode>";
                xml += "<key>" + HttpContext.Current.Server.HtmlEncode(keywords) + "</key>";
                xml += "</record>";
            }
            
        }
        xml += "</root>";
        xml += "</xml>";
        return xml;
    }

    /// <summary>
    /// 获取部门信息和关键字
    /// </summary>
    private string GetKeys(string id, string channelName, ref string keys)
    {
        // Walks up the department tree by fatherId until a row with depth 1 is found and returns
        // that row's Name; an id with no department row yields an empty name.
        string speOrganID = "6";
        string name = "";
        string organID = "";
        // id is concatenated without quotes, so it is expected to be numeric text such as a deptid
        // value.
        string sql = "select id,fatherId,Name,depth from department where id=" + id;
        DataTable dt = new DataTable();
        DataBase database = new DataBase();
        database.GetTable(sql, ref dt);
        if (dt != null && dt.Rows.Count > 0)
        {
            if (dt.Rows[0]["depth"].ToString().Trim() == "1")
            {
                name = dt.Rows[0]["Name"].ToString();
                organID = dt.Rows[0]["id"].ToString();
            }
            else
            {
                // The recursive call returns the ancestor's name, but organID stays empty in this
                // frame, so the keyword check below acts only in the frame that reached depth 1.
                name = GetKeys(dt.Rows[0]["fatherid"].ToString().Trim(), channelName, ref keys);
            }
        }
        // When that depth-1 department has id 6 and the channel is one of the thirteen names also
        // listed in getList1, the caller's keywords are cleared, leaving the record's key element
        // empty.
        if (organID.Trim() == speOrganID)
        {
            if (channelName.Trim() == "命令" || channelName.Trim() == "决定" || channelName.Trim() == "公告" || channelName.Trim() == "通告" || channelName.Trim() == "通知" || channelName.Trim() == "通报" || channelName.Trim() == "议案" || channelName.Trim() == "报告" || channelName.Trim() == "请示" || channelName.Trim() == "批复" || channelName.Trim() == "意见" || channelName.Trim() == "函" || channelName.Trim() == "会议纪要")
            {
                keys = "";
            }
        }
        return name;
    }


}
