/*
 * Keeps the shared SQL Server CE connection string, engine and connection, and builds the local
 * database file when it is missing. gp_CreateDatabase checks for the file, and only if it is
 * absent creates it, opens cnGlobal and calls the mdlMain table builders in a fixed order while a
 * splash form shows progress. It always ends by opening the connection and returns true only when
 * this call created the database.
 */
using System;
using System.Data.SqlServerCe;
using System.Windows.Forms;
using Microsoft.VisualBasic;


namespace BillQuickCE2009
{
    static class mdlDatabase
    {
        #region "BillQuick CE Database"

        //variable to hold the database name
        public static string gs_ConnString = @"Data Source=\My Documents\BQCEDB10.sdf";

        public static SqlCeEngine SQLEngine;

        //variable to hold the connection object
        public static SqlCeConnection cnGlobal;

        #endregion
        
        public static bool gp_CreateDatabase()
        {

            bool blnNewDB = false;

            frmSplash f1 = null;

            try
            {

                // Any existing file is taken as a complete database, with no table check, so the
                // build steps run only for a fresh file.
                if (!(System.IO.File.Exists(@"\My Documents\BQCEDB10.sdf")))
                {
                    f1 = new frmSplash();
                    f1.Refresh();
                    f1.Show();

                    f1.lblStatus.Text = "Creating database ...";
                    f1.pbLoad.Value = 40;

                    mdlDatabase.SQLEngine = new SqlCeEngine(@"Data Source=\My Documents\BQCEDB10.sdf");
                    SQLEngine.CreateDatabase();

                    f1.pbLoad.Value = 50;
                    f1.Refresh();

                    f1.pbLoad.Value = 55;
                    f1.lblStatus.Text = "Creating Tables ...";
                    f1.pbLoad.Value = 60;
                    f1.Refresh();

                    // The table builders use cnGlobal without opening it, so it must be open
                    // before the first of them runs.
                    mdlMain.gf_OpenConnectionCE(true);
                    mdlMain.gp_CreateEmployeeTable();
                    f1.pbLoad.Value = 65;

                    mdlMain.gp_CreateActivityTable();
                    f1.pbLoad.Value = 70;

                    mdlMain.gp_CreateExpenseCodesTable();
                    f1.pbLoad.Value = 75;
                    f1.Refresh();

                    mdlMain.gp_CreateProjectTable();
                    f1.pbLoad.Value = 80;

                    mdlMain.gp_CreateExpenseLogTable();
                    f1.pbLoad.Value = 85;
                    f1.Refresh();

                    mdlMain.gp_CreateTimeEntryTable();
                    f1.pbLoad.Value = 90;

                    mdlMain.gp_CreateBQSettingsTable();

                    f1.lblStatus.Text = "Finished Creating Tables ...";
                    f1.pbLoad.Value = 95;
                    f1.Refresh();

                    f1.Hide();
                    f1.Close();
                    f1 = null;

                    blnNewDB = true;

                }

                mdlMain.gf_OpenConnectionCE(true);
                return blnNewDB;
            }
            catch (SqlCeException Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), MsgBoxStyle.Information, "gp_CreateDatabase()");

            }
            catch (Exception Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), MsgBoxStyle.OkOnly, null);
            }
            finally
            {
                // Set to null once closed above, so this only closes a splash left by an error.
                if (f1 != null) f1.Close();
            }

            // Reached only after a caught error; the result is then false even if the file was
            // created first, and Main acts on false by starting the main form.
            return false;
        }
    }
}
