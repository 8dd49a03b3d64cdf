/*
 * Database wraps ADO.NET for callers that pass a connection string with every call, with matching
 * SqlClient and OleDb methods for non-queries, stored procedures, DataTable or DataSet reads, and
 * paging. The TurnPage methods read the whole result into memory, copy one page of rows into a
 * schema clone, and fill a TurnPageInfo with counts plus the HTML footer from GetTurnPageContent.
 * That footer's turnPage script reloads the page with a new page value, which the overloads
 * without a page argument read back from the request. The parameterised SqlExecuteNonQuery goes
 * through BuildCommand, which asks BuildParameters to pair caller values with the @names found in
 * the SQL text. The paging overload of ExecuteGetDataSet hands the SQL to the sp_DivPageBySql
 * procedure instead.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;

namespace TalviNo
{
	/// <summary>
	/// Database 数据库访问组件
	/// </summary>
	public class Database
	{
		/// <summary>
		/// Database 构造函数
		/// </summary>
		public Database()
		{
		}
		
		/// <summary>
		/// 执行SQL语句，并返回影响行数
		/// </summary>
		/// <param name="sql">Ｔ－ＳＱＬ语句</param>
		/// <returns>影响行数</returns>
		public int SqlExecuteNonQuery(string connectionString, string sql)
		{
			// The caller supplies the whole statement text; nothing here adds parameters, so any
			// user text must already be escaped. The connection is closed whether or not the
			// command succeeds.
			SqlConnection sqlConnection	= new SqlConnection(connectionString);
			SqlCommand sqlCommand		= sqlConnection.CreateCommand();

			sqlCommand.CommandText = sql;

			int result;
			try
			{
				sqlConnection.Open();
				// ExecuteNonQuery returns the number of rows affected. If it throws, result is
				// never set and the exception propagates after the finally block has disposed the
				// command and connection.
				result = sqlCommand.ExecuteNonQuery();
			}
			finally
			{
				sqlCommand.Dispose();
				sqlConnection.Close();
				sqlConnection.Dispose();
			}

			return result;
		}
		
		/// <summary>
		/// 执行存储过程，并返回错误
		/// </summary>
		/// <param name="procedureName">存储过程的名称</param>
		/// <param name="parameters">参数数组</param>
		/// <returns>错误</returns>
		public string SqlExecuteProcedure(string connectionString, string procedureName, SqlParameter[] parameters)
		{
			// Any failure is reported as the exception message instead of a throw, after the
			// connection is closed; an empty string means the procedure ran.
			SqlConnection sqlConnection = null;
			try
			{
				sqlConnection = new SqlConnection(connectionString);
				SqlCommand sqlCommand = sqlConnection.CreateCommand();
				
				sqlCommand.CommandText = procedureName;
				sqlCommand.CommandType = CommandType.StoredProcedure;
				// Each SqlParameter is added to this command's collection and stays there, so the
				// same parameter objects cannot be passed to a second call; build fresh ones each
				// time.
				if(parameters != null)
					foreach(SqlParameter parameter in parameters)
						sqlCommand.Parameters.Add(parameter);
				
				sqlConnection.Open();
				sqlCommand.ExecuteNonQuery();
				
				sqlConnection.Close();
				sqlConnection.Dispose();
				sqlCommand.Dispose();

				return "";
			}
			catch(Exception e)
			{
				if(sqlConnection != null)
					sqlConnection.Dispose();
				// Only the message text comes back, and the exception type and stack are lost, so
				// callers must test for a non-empty string.
				return e.Message;
			}
		}

		/// <summary>
		/// 执行SQL语句，并返回DataTable
		/// </summary>
		/// <param name="sql">Ｔ－ＳＱＬ语句</param>
		/// <returns>DataTable</returns>
		public DataTable SqlExecuteDataTable(string connectionString, string sql)
		{
			DataTable result = new DataTable();
			// When given a connection string, the adapter opens and closes its own connection
			// around Fill. SQL errors propagate to the caller.
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sql, connectionString);
			sqlDataAdapter.Fill(result);
			sqlDataAdapter.Dispose();

			return result;
		}

		/// <summary>
		/// 执行SQL语句，并返回DataSet
		/// </summary>
		/// <param name="sql">Ｔ－ＳＱＬ语句</param>
		/// <returns>DataSet</returns>
		public DataSet SqlExecuteDataSet(string connectionString, string sql)
		{
			DataSet result = new DataSet();
			SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sql, connectionString);
			// Each result set of the batch becomes one table in the DataSet, in order.
			sqlDataAdapter.Fill(result);
			sqlDataAdapter.Dispose();

			return result;
		}

		/// <summary>
		/// 执行SQL语句，得到该语句范围内的数据
		/// </summary>
		/// <param name="sql">Ｔ－ＳＱＬ语句</param>
		/// <param name="pageSize">一页要显示的记录，值为一时返回全部记录</param>
		public TurnPageInfo SqlTurnPage(string connectionString, string sql, int pageSize)
		{
			TurnPageInfo result = new TurnPageInfo();

			//0. 初始化
			result.Dt					= new DataTable();
			result.PageSize				= pageSize;
			result.Page					= 0;
			result.RecordCount			= 0;
			result.PageCount			= 0;
			result.TurnPageContent		= "";
			result.Error				= "";

			//1. 指定当前页
			int page = 1;
			// The page number comes from the "page" query or form value; text that is not a number
			// gives 0, which is clamped to the first page below.
			if(HttpContext.Current.Request["page"] != null && HttpContext.Current.Request["page"] != "")
				int.TryParse(HttpContext.Current.Request["page"], out page);

			//2. 数据库操作
			DataTable dt = new DataTable();
			// Paging happens in memory: every row the sql returns is fetched here, and only one
			// page of them is kept.
			SqlDataAdapter dataAdapter = new SqlDataAdapter(sql, connectionString);
			dataAdapter.Fill(dt);
			// On an empty result the method stops early. Page and PageCount stay 0, Dt is an empty
			// table without columns, TurnPageContent is empty, and only Error is set.
			if(dt.Rows.Count == 0)
			{
				result.Error = "未找到数据！";

				return result;
			}
			result.Page				= page;
			result.RecordCount		= dt.Rows.Count;
			// Ceiling division: 23 records at 10 per page give 23 / 10 = 2, plus 1 for the
			// remainder, so 3 pages. pageSize must be positive, because 0 throws
			// DivideByZeroException here.
			result.PageCount		= (result.RecordCount % result.PageSize == 0 ? result.RecordCount / result.PageSize : result.RecordCount / result.PageSize + 1);

			//3. 判断当前页是否在正确的取值范围之内，若高则设最大值为sql语句获取记录集的最大页数
			if(result.Page < 1)
				result.Page = 1;
			// After clamping, a request for page 7 of 3 shows page 3, and a page of 0 or below
			// shows page 1.
			if(result.Page > result.PageCount)
				result.Page = result.PageCount;

			//4. 填充行
			result.Dt				= dt.Clone();
			// i is the exclusive end index and j the start index. Page 3 at size 10 runs j from 20
			// toward 30, cut off at RecordCount 23, so rows 20 to 22 are copied by value into the
			// clone, which has the source schema.
			for(int i = result.PageSize * result.Page, j = result.PageSize * (result.Page - 1); j < i && j < result.RecordCount; j++)
				result.Dt.Rows.Add(dt.Rows[j].ItemArray);

			//5. 翻页处理用户脚本
			result.TurnPageContent	= GetTurnPageContent(result.PageSize, result.Page, result.RecordCount);

			return result;
		}

		/// <summary>
		/// Same steps as the overload above, except the page number comes from the caller instead
		/// of the request, so no HttpContext is needed. Out-of-range values are clamped the same
		/// way.
		/// </summary>
		public TurnPageInfo SqlTurnPage(string connectionString, string sql, int pageSize, int page)
		{
			TurnPageInfo result = new TurnPageInfo();

			//0. 初始化
			result.Dt					= new DataTable();
			result.PageSize				= pageSize;
			result.Page					= 0;
			result.RecordCount			= 0;
			result.PageCount			= 0;
			result.TurnPageContent		= "";
			result.Error				= "";

			//2. 数据库操作
			DataTable dt = new DataTable();
			SqlDataAdapter dataAdapter = new SqlDataAdapter(sql, connectionString);
			// As in every TurnPage method, a query error propagates from Fill; only an empty
			// result is reported through Error.
			dataAdapter.Fill(dt);
			if(dt.Rows.Count == 0)
			{
				result.Error = "未找到数据！";

				return result;
			}
			result.Page				= page;
			result.RecordCount		= dt.Rows.Count;
			result.PageCount		= (result.RecordCount % result.PageSize == 0 ? result.RecordCount / result.PageSize : result.RecordCount / result.PageSize + 1);

			//3. 判断当前页是否在正确的取值范围之内，若高则设最大值为sql语句获取记录集的最大页数
			if(result.Page < 1)
				result.Page = 1;
			if(result.Page > result.PageCount)
				result.Page = result.PageCount;

			//4. 填充行
			result.Dt				= dt.Clone();
			for(int i = result.PageSize * result.Page, j = result.PageSize * (result.Page - 1); j < i && j < result.RecordCount; j++)
				result.Dt.Rows.Add(dt.Rows[j].ItemArray);

			//5. 翻页处理用户脚本
			result.TurnPageContent	= GetTurnPageContent(result.PageSize, result.Page, result.RecordCount);

			return result;
		}

		/// <summary>
		/// 执行SQL语句，并返回影响行数
		/// </summary>
		/// <param name="sql">ＳＱＬ语句</param>
		/// <returns>影响行数</returns>
		public int OleDbExecuteNonQuery(string connectionString, string sql)
		{
			// OleDb twin of the two-argument SqlExecuteNonQuery. The command is disposed and the
			// connection closed even when execution throws, and the exception then reaches the
			// caller.
			OleDbConnection oleDbConnection	= new OleDbConnection(connectionString);
			OleDbCommand oleDbCommand		= oleDbConnection.CreateCommand();

			oleDbCommand.CommandText = sql;

			int result;
			try
			{
				oleDbConnection.Open();
				result = oleDbCommand.ExecuteNonQuery();
			}
			finally
			{
				oleDbCommand.Dispose();
				oleDbConnection.Close();
				oleDbConnection.Dispose();
			}

			return result;
		}
		
		/// <summary>
		/// 执行存储过程，并返回错误
		/// </summary>
		/// <param name="procedureName">存储过程的名称</param>
		/// <param name="parameters">参数数组</param>
		/// <returns>错误</returns>
		public string OleDbExecuteProcedure(string connectionString, string procedureName, OleDbParameter[] parameters)
		{
			// Errors are returned as the message text, after the connection is closed; an empty
			// string means success.
			OleDbConnection oleDbConnection = null;
			try
			{
				oleDbConnection = new OleDbConnection(connectionString);
				OleDbCommand oleDbCommand = oleDbConnection.CreateCommand();
				
				oleDbCommand.CommandText = procedureName;
				oleDbCommand.CommandType = CommandType.StoredProcedure;
				// Parameters are added in array order, and a null array runs the procedure with
				// none.
				if(parameters != null)
					foreach(OleDbParameter parameter in parameters)
						oleDbCommand.Parameters.Add(parameter);
				
				oleDbConnection.Open();
				oleDbCommand.ExecuteNonQuery();
				
				oleDbConnection.Close();
				oleDbConnection.Dispose();
				oleDbCommand.Dispose();

				return "";
			}
			catch(Exception e)
			{
				if(oleDbConnection != null)
					oleDbConnection.Dispose();
				return e.Message;
			}
		}

		/// <summary>
		/// 执行SQL语句，并返回DataTable
		/// </summary>
		/// <param name="sql">ＳＱＬ语句</param>
		/// <returns>DataTable</returns>
		public DataTable OleDbExecuteDataTable(string connectionString, string sql)
		{
			DataTable result = new DataTable();
			OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(sql, connectionString);
			// The adapter manages its own connection, and the table receives the first result set.
			oleDbDataAdapter.Fill(result);
			oleDbDataAdapter.Dispose();

			return result;
		}

		/// <summary>
		/// 执行SQL语句，并返回DataSet
		/// </summary>
		/// <param name="sql">ＳＱＬ语句</param>
		/// <returns>DataSet</returns>
		public DataSet OleDbExecuteDataSet(string connectionString, string sql)
		{
			DataSet result = new DataSet();
			OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(sql, connectionString);
			// As in the Sql version, each result set becomes one table.
			oleDbDataAdapter.Fill(result);
			oleDbDataAdapter.Dispose();

			return result;
		}

		/// <summary>
		/// 执行SQL语句，得到该语句范围内的数据
		/// </summary>
		/// <param name="sql">ＳＱＬ语句</param>
		/// <param name="pageSize">一页要显示的记录，值为一时返回全部记录</param>
		public TurnPageInfo OleDbTurnPage(string connectionString, string sql, int pageSize)
		{
			TurnPageInfo result = new TurnPageInfo();

			//0. 初始化
			result.Dt					= new DataTable();
			result.PageSize				= pageSize;
			result.Page					= 0;
			result.RecordCount			= 0;
			result.PageCount			= 0;
			result.TurnPageContent		= "";
			result.Error				= "";

			//1. 指定当前页
			int page = 0;
			// Absent or non-numeric input leaves 0 here, unlike the default of 1 in SqlTurnPage,
			// but the clamp below raises it to 1 either way.
			if(HttpContext.Current.Request["page"] != null && HttpContext.Current.Request["page"] != "")
				int.TryParse(HttpContext.Current.Request["page"], out page);

			//2. 数据库操作
			DataTable dt = new DataTable();
			// As in SqlTurnPage, every row is fetched and only one page is kept.
			OleDbDataAdapter dataAdapter = new OleDbDataAdapter(sql, connectionString);
			dataAdapter.Fill(dt);
			if(dt.Rows.Count == 0)
			{
				result.Error = "未找到数据！";

				return result;
			}
			result.Page				= page;
			result.RecordCount		= dt.Rows.Count;
			result.PageCount		= (result.RecordCount % result.PageSize == 0 ? result.RecordCount / result.PageSize : result.RecordCount / result.PageSize + 1);

			//3. 判断当前页是否在正确的取值范围之内，若高则设最大值为sql语句获取记录集的最大页数
			if(result.Page < 1)
				result.Page = 1;
			if(result.Page > result.PageCount)
				result.Page = result.PageCount;

			//4. 填充行
			result.Dt				= dt.Clone();
			// Same slice as SqlTurnPage: page 1 at size 20 copies rows 0 to 19, or fewer when
			// RecordCount is smaller.
			for(int i = result.PageSize * result.Page, j = result.PageSize * (result.Page - 1); j < i && j < result.RecordCount; j++)
				result.Dt.Rows.Add(dt.Rows[j].ItemArray);

			//5. 翻页处理用户脚本
			result.TurnPageContent	= GetTurnPageContent(result.PageSize, result.Page, result.RecordCount);

			return result;
		}

		/// <summary>
		/// The page number is supplied by the caller; apart from the provider, this matches the
		/// four-argument SqlTurnPage.
		/// </summary>
		public TurnPageInfo OleDbTurnPage(string connectionString, string sql, int pageSize, int page)
		{
			TurnPageInfo result = new TurnPageInfo();

			//0. 初始化
			result.Dt					= new DataTable();
			result.PageSize				= pageSize;
			result.Page					= 0;
			result.RecordCount			= 0;
			result.PageCount			= 0;
			result.TurnPageContent		= "";
			result.Error				= "";

			//2. 数据库操作
			DataTable dt = new DataTable();
			OleDbDataAdapter dataAdapter = new OleDbDataAdapter(sql, connectionString);
			dataAdapter.Fill(dt);
			if(dt.Rows.Count == 0)
			{
				result.Error = "未找到数据！";

				return result;
			}
			result.Page				= page;
			result.RecordCount		= dt.Rows.Count;
			result.PageCount		= (result.RecordCount % result.PageSize == 0 ? result.RecordCount / result.PageSize : result.RecordCount / result.PageSize + 1);

			//3. 判断当前页是否在正确的取值范围之内，若高则设最大值为sql语句获取记录集的最大页数
			if(result.Page < 1)
				result.Page = 1;
			if(result.Page > result.PageCount)
				result.Page = result.PageCount;

			//4. 填充行
			result.Dt				= dt.Clone();
			for(int i = result.PageSize * result.Page, j = result.PageSize * (result.Page - 1); j < i && j < result.RecordCount; j++)
				result.Dt.Rows.Add(dt.Rows[j].ItemArray);

			//5. 翻页处理用户脚本
			result.TurnPageContent	= GetTurnPageContent(result.PageSize, result.Page, result.RecordCount);

			return result;
		}
		
		/// <summary>
		/// 翻页处理用户脚本
		/// </summary>
		/// <param name="pageSize">每页的记录数目</param>
		/// <param name="page">当前页面</param>
		/// <param name="recordCount">通过SQL语句获取的记录集的数目</param>
		/// <returns>翻页处理用户脚本</returns>
		public string GetTurnPageContent(int pageSize, int page, int recordCount)
		{
			//1. 判断当前页是否在正确的取值范围之内，若高则设为SQL语句获取记录集的最大页数
			int maxPage = recordCount % pageSize == 0 ? recordCount / pageSize : recordCount / pageSize + 1;
			// This repeats the TurnPage methods' upper bound so the footer can also be built on
			// its own. Example: with 23 records at size 10 and page 5, maxPage is 3, page becomes
			// 3, prePage is 2, and nextPage is 4, clamped to 3.
			if(page > maxPage)
				page = maxPage;
			int prePage  = page - 1;
			int nextPage = page + 1;
			if(prePage <= 0)
				prePage = 1;
			if(nextPage > maxPage)
				nextPage = maxPage;

			//2. 处理翻页脚本
			System.Text.StringBuilder str = new System.Text.StringBuilder(1024);
			str.Append("<table cellspacing='0' cellpadding='0' style='width:100%'>");
			str.Append("<tr valign='bottom'>");
			str.Append("<td style='text-align:left;'>");
			str.Append("总计" + recordCount + "条 每页" + pageSize + "条 共" + maxPage + "页 当前第" + page + "页");
			str.Append("</td>");
			str.Append("<td style='text-align:right;'>");
			str.Append("<a href='javascript:turnPage(1);'>首页</a>");
			str.Append("　　<a href='javascript:turnPage(" + prePage + ");'>上页</a>");
			str.Append("　　<a href='javascript:turnPage(" + nextPage + ");'>下页</a>");
			str.Append("　　<a href='javascript:turnPage(" + maxPage + ");'>尾页</a>");
			// The box has the id page. The button's onclick reads page.value through the browser's
			// id lookup and passes the typed text unchecked to turnPage.
			str.Append("　　转到第<input type='text' id='page' value='" + page + "' style='width:20px;'/>页");
			str.Append("　<input type='button' value='确定' onclick='turnPage(page.value);'/>");
			str.Append("</td>");
			str.Append("</tr>");
			str.Append("</table>");
			str.Append("<script language='javascript' type='text/javascript'>");
			str.Append("function turnPage(p)");
			str.Append("{");
			// turnPage keeps every query pair that does not start with page= and then appends
			// page=p. For example, list.aspx?a=1&page=2 with p 5 becomes list.aspx?a=1&page=5, and
			// a URL with no ? gets ?page=5.
			str.Append("var uri = window.location.toString();");
			str.Append("if(uri.lastIndexOf('?') > 0)");
			str.Append("{");
			str.Append("var arrayParam = uri.substr(uri.lastIndexOf('?') + 1).split('&');");
			str.Append("uri = uri.substr(0, uri.lastIndexOf('?') + 1);");
			str.Append("var params = '';");
			str.Append("for(i = 0; i < arrayParam.length; i++)");
			str.Append("{");
			str.Append("if(arrayParam[i].indexOf('page=') != 0) params += arrayParam[i] + '&';");
			str.Append("}");
			str.Append("uri += params + 'page=';");
			str.Append("}");
			str.Append("else uri += '?page=';");
			str.Append("window.location.href = uri + p;");
			str.Append("}");
			str.Append("</script>");

			return str.ToString();
		}

 #region 公用方法
 
        /// <summary>
        /// 执行更新，添加、删除语句
        /// </summary>
        /// <param name="strSql">执行语句</param>
        /// <param name="paramsName">参数名称数组</param>
        /// <param name="paramsValue">参数值数组</param>
        public int SqlExecuteNonQuery(string connStr, string strSql, string[] paramsName, object[] paramsValue)
        {
			// Errors are rethrown as a plain Exception that carries only the message, after the
			// finally block closes the connection. On success the method returns the rows
			// affected.
			int result = -1;
            SqlConnection conn = new SqlConnection(connStr);
            try
            {
                conn.Open();
                // The command is built after Open, from the SQL text and both arrays;
                // BuildParameters decides how values are matched to names.
                SqlCommand cmd = BuildCommand(strSql, conn, paramsName, paramsValue);
                result = cmd.ExecuteNonQuery();
				cmd.Dispose();
            }
            catch(Exception e)
            {
                result = -1;
                throw new Exception(e.Message);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return result;
        }

        /// <summary>
        /// 根据执行语句和参数值集合创建参数集合
        /// </summary>
        /// <param name="strSql">执行语句</param>
        /// <param name="paramsValue">参数值数组</param>
        private System.Data.SqlClient.SqlParameter[] BuildParameters(string strSql, string[] paramsName, object[] paramsValue)
        {
            System.Data.SqlClient.SqlParameter[] cmdParams = null;
            // Every @ followed by word characters counts as a name, and repeats are dropped in
            // order of first appearance. For example, a=@id or b=@id and c=@name gives @id, @name.
            System.Text.RegularExpressions.MatchCollection params1 = System.Text.RegularExpressions.Regex.Matches(strSql, @"(?<paraName>@\w+)");
            System.Collections.ArrayList paraList = new System.Collections.ArrayList();
            //去掉重复的参数
            for (int i = 0; i < params1.Count; i++)
            {
                if (paraList.IndexOf(params1[i].Value) < 0)
                {
                    paraList.Add(params1[i].Value);
                }
            }

            cmdParams = new System.Data.SqlClient.SqlParameter[paraList.Count];
            // SQL with no @names returns null, and BuildCommand then adds no parameters.
            if (cmdParams.Length <= 0) { return null; }
            // Names are used only when both arrays match the distinct-name count, and then they
            // are used as given, without being checked against the SQL. Otherwise values alone
            // pair by position with the names in first-appearance order. If neither count fits,
            // every slot stays null and no parameter is added.
            if (paramsName != null && paramsValue != null && paramsName.Length == paramsValue.Length && paramsName.Length == cmdParams.Length)
            {
                for (int i = 0; i < cmdParams.Length; i++)
                {
                    // To send SQL NULL, a caller must pass DBNull.Value, which is not null here; a
                    // null name or value drops that parameter.
                    if (paramsName[i] != null && paramsValue[i] != null)
                    {
                        cmdParams[i] = new System.Data.SqlClient.SqlParameter(paramsName[i], paramsValue[i]);
                    }
                }
            }
            else if (paramsValue != null && paramsValue.Length == cmdParams.Length)
            {
                for (int i = 0; i < cmdParams.Length; i++)
                {
                    if (paramsValue[i] != null)
                    {
                        cmdParams[i] = new System.Data.SqlClient.SqlParameter(paraList[i].ToString(), paramsValue[i]);
                    }
                }
            }
            return cmdParams;

        }

        /// <summary>
        /// 根据执行语句和参数值集合创建Command
        /// </summary>
        /// <param name="strSql">执行语句</param>
        /// <param name="paramsValue">参数值数组</param>
        private System.Data.SqlClient.SqlCommand BuildCommand(string strSql, System.Data.SqlClient.SqlConnection conn,
            string[] paramsName, object[] paramsValue)
        {
            System.Data.SqlClient.SqlParameter[] cmdParams = null;
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(strSql, conn);
            cmdParams = BuildParameters(strSql, paramsName, paramsValue);
            // Null slots in the array, left by null values, are skipped.
            if (cmdParams != null && cmdParams.Length > 0)
            {
                foreach (System.Data.SqlClient.SqlParameter par in cmdParams)
                {
                    if (par != null)
                        cmd.Parameters.Add(par);
                }
            }
            return cmd;
        }

        /// <summary>
        /// 使用带分页的存储过程返回 DataSet，失败返回空的DataSet
        /// </summary>
        /// <param name="strSql">执行的sql语句</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">页面大小</param>
        /// <param name="recordCount">记录总数，使用服务器分页该参数有效</param>
        public System.Data.DataSet ExecuteGetDataSet(string connStr, string strSql, int pageIndex, int pageSize,
            out Int32 recordCount)
        {
            recordCount = 0;
            System.Data.DataSet ds = new System.Data.DataSet();
            try
            {
                // The paging work is done by the sp_DivPageBySql procedure, which receives the SQL
                // text, page index and page size. Fill opens and closes the new connection itself.
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("sp_DivPageBySql",
                        new System.Data.SqlClient.SqlConnection(connStr));
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                System.Data.SqlClient.SqlParameter[] parames = new System.Data.SqlClient.SqlParameter[]
                {
                    new System.Data.SqlClient.SqlParameter("@strSql",strSql), //执行的sql语句
                    new System.Data.SqlClient.SqlParameter("@nPageIndex", pageIndex), //当前的页码
                    new System.Data.SqlClient.SqlParameter("@nPageSize", pageSize), //页面大小
                    new System.Data.SqlClient.SqlParameter("@nRecordCount", recordCount) //服务器端分页有效
                };
                // @nRecordCount goes in as 0 but is marked as output so the procedure can return
                // the total.
                parames[3].Direction = System.Data.ParameterDirection.Output;

                foreach (System.Data.SqlClient.SqlParameter par in parames)
                {
                    cmd.Parameters.Add(par);
                }
                System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd);
                adapter.Fill(ds);
                // The first result set returned is removed, leaving the later ones. If the
                // procedure returns only one, the DataSet ends up empty.
                ds.Tables.RemoveAt(0);

                // Read after Fill has consumed every result set, since only then is the output
                // value filled in.
                recordCount = Convert.ToInt32(parames[3].Value); //得到数据总数
            }
            catch (Exception e)
            {
                ds = null;
                recordCount = -1;
                throw e;
            }
            return ds;
        }
		/// <summary>
        /// 执行SQL语句，并返回DataSet
        /// </summary>
        /// <param name="sql">Ｔ－ＳＱＬ语句</param>
        /// <returns>DataSet</returns>
        public System.Data.DataSet ExecuteGetDataSet(string connectionString, string sql)
        {
            System.Data.DataSet result = new System.Data.DataSet();
            // Only the empty string skips the database, and it gives an empty DataSet.
            if (sql != "")
            {
                System.Data.SqlClient.SqlDataAdapter sqlDataAdapter = new System.Data.SqlClient.SqlDataAdapter(sql, connectionString);
                sqlDataAdapter.Fill(result);
                sqlDataAdapter.Dispose();
            }
            return result;
        }
        #endregion 
    }

	/// <summary>
	/// TurnPageInfo is a struct, so assignment copies the counts and strings while Dt still refers
	/// to the same table. Changing a copy leaves the original's values as they were.
	/// </summary>
	public struct TurnPageInfo
	{
		/// <summary>
		/// A default instance starts with null and 0 fields; the paging methods set all of them
		/// before returning.
		/// </summary>
		private	DataTable	dt;
		private int			pageSize;
		private int			page;
		private int			recordCount;
		private int			pageCount;
		private	string		turnPageContent;
		private	string		error;

		/// <summary>
		/// 得到SQL语句获取的记录集
		/// </summary>
		public DataTable Dt
		{
			get {return dt;}
			set {dt = value;}
		}

		/// <summary>
		/// 设置每页的记录数目
		/// </summary>
		public int PageSize
		{
			get {return pageSize;}
			set {pageSize = value;}
		}

		/// <summary>
		/// 得到当前页面
		/// </summary>
		public int Page
		{
			// Holds the clamped page that is actually shown, which can differ from the number
			// requested.
			get {return page;}
			set {page = value;}
		}

		/// <summary>
		/// 得到通过SQL语句获取的记录集的数目
		/// </summary>
		public int RecordCount
		{
			get {return recordCount;}
			set {recordCount = value;}
		}

		/// <summary>
		/// 得到总页数
		/// </summary>
		public int PageCount
		{
			// This is 0 when the query returned no rows, and otherwise at least 1.
			get {return pageCount;}
			set {pageCount = value;}
		}

		/// <summary>
		/// 得到翻页用户自定义脚本
		/// </summary>
		public string TurnPageContent
		{
			get {return turnPageContent;}
			set {turnPageContent = value;}
		}

		/// <summary>
		/// 得到错误信息
		/// </summary>
		public string Error
		{
			get {return error;}
			set {error = value;}
		}
	}
}
