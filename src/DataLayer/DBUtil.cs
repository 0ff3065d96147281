/*
 * Runs SQL Server commands for the business layer: filling a DataTable or DataSet, reading a
 * single value, executing a statement, inserting one DataRow through a command builder, and
 * turning a name=value string into parameters. Each data call opens a connection for itself and
 * closes it before returning, except the InsertRow overload that receives an already open
 * connection. Callers create their commands without a connection, and the methods here attach one.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Services.DataLayer
{
    /// <summary>
    /// Every member is static, and the class keeps no state between calls.
    /// </summary>
    internal class DBUtil
    {
        /// <summary>
        /// Attaches a new open connection to the caller's command and fills a table named
        /// TableName. The connection is closed in finally whether the fill succeeds or throws.
        /// </summary>
        public static DataTable  GetDataTable(SqlCommand sqlCommand, string TableName, string connectionString)
        {
            SqlConnection connection = null;
            DataTable dtResult = new DataTable(TableName);
            try
            {
                connection = new SqlConnection(connectionString);
                connection.Open();

                sqlCommand.Connection = connection;
                SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
                da.Fill(dtResult);
                return dtResult;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (connection != null && connection.State == ConnectionState.Open)
                    connection.Close();
            }
        }

        /// <summary>
        /// Works like GetDataTable but fills a DataSet: TableName becomes the DataSet's name, and
        /// the filled table gets the adapter's default name.
        /// </summary>
        public static DataSet GetDataSet(SqlCommand sqlCommand, string TableName, string connectionString)
        {
            SqlConnection connection = null;
            DataSet dsResult = new DataSet(TableName);
            try
            {
                connection = new SqlConnection(connectionString);
                connection.Open();

                sqlCommand.Connection = connection;
                SqlDataAdapter da = new SqlDataAdapter(sqlCommand);
                da.Fill(dsResult);
                return dsResult;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (connection != null && connection.State == ConnectionState.Open)
                    connection.Close();
            }
        }

        /// <summary>
        /// Sorguyu çalıştırır.
        /// </summary>
        public static object GetScalar(string Sorgu)
        {
            // Runs the text on a connection from Common.ConnectionString() and returns the first
            // column of the first row: null when no row comes back, DBNull when that value is
            // NULL. Statements that return no rows, such as UPDATE, also run through here and
            // yield null.
            object result;
            SqlConnection cn = null;
            try
            {
                 cn = new SqlConnection(Services.BusiLayer.Common.ConnectionString());
                 cn.Open();
                SqlCommand myCommand = new SqlCommand(Sorgu, cn);

                result = myCommand.ExecuteScalar();
            }
            finally
            {
                if (cn != null)
                {
                    cn.Close();
                    cn.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// The connection is opened before the try, so an open failure propagates with nothing to
        /// clean up; otherwise the call is delegated and the connection is closed afterwards.
        /// </summary>
        public static void InsertRow(string strCriteriaQuery, DataRow dr, string connectionString)
        {
            SqlConnection sqlConnection = null;
            sqlConnection = new SqlConnection(connectionString);
            sqlConnection.Open();
            try
            {
                DBUtil.InsertRow(strCriteriaQuery, dr, sqlConnection);
             }
             catch (Exception)
             {
                 throw;
             }
             finally
             {
                 if (sqlConnection != null)
                 {
                     sqlConnection.Close();
                     sqlConnection.Dispose();
                 }
             }

         }

        /// <summary>
        /// The connection must already be open, since the transaction is begun on it.
        /// strCriteriaQuery is a SELECT whose table and columns the command builder uses to create
        /// the INSERT. The row is sent alone, is inserted only if its state is Added, and is rolled
        /// back on failure.
        /// </summary>
        public static void InsertRow(string strCriteriaQuery, DataRow dr,SqlConnection sqlConnection)

         {
             SqlDataAdapter adapter = new SqlDataAdapter(strCriteriaQuery ,sqlConnection);
                    SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                    adapter.InsertCommand = builder.GetInsertCommand();

             SqlTransaction transaction = null;
             try
             {
                 transaction = sqlConnection.BeginTransaction();
                 adapter.InsertCommand.Transaction = transaction;

                 adapter.ContinueUpdateOnError = false;
                 adapter.Update(new DataRow[] { dr });

                 transaction.Commit();
             }
             catch (Exception)
             {
                 if (transaction != null)
                     transaction.Rollback();
                 throw;
             }
             finally
             {
                 if (transaction != null)
                 {
                     transaction.Dispose();
                 }
             }

         }

        public static void ExecuteQuery(SqlCommand sqlCommand, CommandType sqlCommandType, string connectionString)
        {
            SqlConnection connection = null;

            try
            {
                connection = new SqlConnection(connectionString);

                connection.Open();
                // A timeout of 0 lets the statement run with no time limit.
                sqlCommand.CommandTimeout = 0;
                // The caller chooses the command type, so stored procedure names can run here as
                // well.
                sqlCommand.CommandType = sqlCommandType;
                sqlCommand.Connection = connection;

                sqlCommand.ExecuteNonQuery();


            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection != null && connection.State == ConnectionState.Open)
                    connection.Close();
            }

        }

        public static void AddParamsFromString(SqlCommand sqlCommand, string _strParams)
        {

            string[] arrCollection;
            int i;
            string[] arrItem;


            arrCollection = _strParams.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (i = 0; i < arrCollection.GetLength(0); i++)
            {
                arrItem = arrCollection[i].Split(new char[] { '=' });
                if (arrItem.GetLength(0) > 1)
                {
                    SqlParameter prm = new SqlParameter(arrItem[0].Trim(), SqlDbType.VarChar);
                    prm.Direction = ParameterDirection.Input;
                    prm.Value = arrItem[1].Trim();
                    sqlCommand.Parameters.Add(prm);
                }
            }
        }
    }

}
