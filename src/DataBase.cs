/*
 * Runs a query against the connection string stored under the name Connection in the config's
 * connectionStrings section, and fills a new DataTable or DataSet. Each call opens and closes its
 * own connection inside using blocks, so instances share nothing but that string. The ref argument
 * is overwritten, so any table or set the caller passed in is dropped rather than added to.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;

/// <summary>
/// DataBase 数据库访问类
/// </summary>
public class DataBase
{
    /// <summary>
    /// Read and trimmed as each instance is built. A missing Connection entry makes the constructor
    /// throw NullReferenceException.
    /// </summary>
    private string Connection = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ConnectionString.Trim();

    public DataBase()
    {
    }

    public void GetTable(string sql, ref System.Data.DataTable dt)
    {
        dt = new DataTable();
        using (SqlConnection conn = new SqlConnection())
        {
            conn.ConnectionString = Connection;
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.Connection = conn;
                cmd.CommandText = sql;
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    conn.Open();
                }
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // A query error propagates from Fill, and the using blocks still close the
                // connection.
                da.Fill(dt);
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
    }


    public void GetDataSet(string sql, ref System.Data.DataSet ds)
    {
        ds = new DataSet();
        using (SqlConnection conn = new SqlConnection())
        {
            conn.ConnectionString = Connection;
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.Connection = conn;
                cmd.CommandText = sql;
                if (conn.State == System.Data.ConnectionState.Closed)
                {
                    conn.Open();
                }
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds);
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
    }
}
