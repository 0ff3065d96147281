/*
 * Inserts a module, procedure and message row into Nokta_Error_Log through a parameterized
 * command.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Services.DataLayer;

namespace Services.BusiLayer
{
	public class ErrorManager
	{
		public static void InsertErrorLog(string ModuleName, string Proc_Name, string ErrorMessage)
		{
			try
			{
				string strSQL = "";
				strSQL = " INSERT INTO Nokta_Error_Log ( Module_Name , Proc_Name , Err_Desc )";
				strSQL += " VALUES ( @Module_Name , @Proc_Name , @Err_Desc )";

				SqlCommand cmd = new SqlCommand(strSQL);
				cmd.Parameters.AddWithValue("@Module_Name", ModuleName);
				cmd.Parameters.AddWithValue("@Proc_Name", Proc_Name);
				cmd.Parameters.AddWithValue("@Err_Desc", ErrorMessage);
				DBUtil.ExecuteQuery(cmd, CommandType.Text, Common.ConnectionString());
			}
			catch (Exception)
			{

			}


		}
	}
}
