/*
 * Runs SQL text on the shared connection in mdlDatabase and supplies a helper that quotes strings
 * for that text. Each query helper first calls mdlMain.gf_OpenConnectionCE, so callers need no
 * setup, and the connection stays open afterwards for reuse. Errors are shown in a message box and
 * reach the caller only through the return value.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlServerCe;


namespace BillQuickCE2009
{
    static class mdlGlobal
    {
        /// <summary>
        /// Static fields keep their values for the life of the process and can be read or written
        /// from anywhere in the program.
        /// </summary>
        public static string gbTmrSTATE = "";
        public static DateTime gbTmrStartTime;
        public static DateTime gbTmrStopTime;
        public static string gs_StartTimeInMin = "0";
        public static string gs_EndTimeInMin = "0";
        public static double gtmrTempHrs;



        //executes a non-query SQL statement
        public static int gf_ExecuteNonQuery(string pString)
        {
            int functionReturnValue = 0;


           
            SqlCeCommand cmd = new SqlCeCommand();


            try
            {
                // The result stays -1 for blank input or after a SqlCeException. Otherwise it
                // becomes the count of affected rows. Other exception types are not caught here.
                functionReturnValue = -1;


                if (pString.Trim() != "")
                {
                    mdlMain.gf_OpenConnectionCE(true);
                    cmd.Connection = mdlDatabase.cnGlobal;
                    cmd.CommandText = pString;
                    functionReturnValue = cmd.ExecuteNonQuery();
                }
            }

            catch (SqlCeException Ex)
            {

                MessageBox.Show(Ex.Message, "BillQuick CE");

            }
            finally
            {
                cmd.Dispose();
                cmd = null;
            }
            return functionReturnValue;
        }

        //gets a datatable defined by the SQL statement passed
        public static DataSet gf_GetDataSet(string strSQL, string tblName)
        {
            DataSet functionReturnValue = null;
            SqlCeDataAdapter adapter = null;
            try
            {
                mdlMain.gf_OpenConnectionCE(true);
                adapter = new SqlCeDataAdapter(strSQL, mdlDatabase.cnGlobal); 
                var ds = new DataSet(); 
                // The filled table is named tblName inside the new DataSet; after any error the
                // method returns null.
                adapter.Fill(ds, tblName);
                functionReturnValue = ds;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "BillQuick CE");
            }
            finally
            {
                if (adapter != null) adapter.Dispose();
            }
            return functionReturnValue;

        }

        //gets a datatable defined by the SQL statement passed
        public static DataTable gf_GetDataTable(string strSQL)
        {
            DataTable functionReturnValue = null;
            SqlCeDataAdapter adapter = null;

            try
            {
                mdlMain.gf_OpenConnectionCE(true);
                adapter = new SqlCeDataAdapter(strSQL, mdlDatabase.cnGlobal); 
                var dTable =  new DataTable(); 
                adapter.Fill(dTable);
                functionReturnValue = dTable;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "BillQuick CE");
            }
            finally
            {
                adapter.Dispose();
            }
            return functionReturnValue;

        }


        public static string gf_CleanString(string sInput)
        {
            if (sInput != "")
            {
                sInput = sInput.Trim();
            }


            // Doubling each single quote lets the value sit inside a quoted SQL literal, for
            // example " it's " becomes "it''s".
            string sClean = sInput.Replace("'", "''");


            return sClean;
        }



    }
}
