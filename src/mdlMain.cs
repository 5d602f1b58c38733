/*
 * Starts the program, manages the shared database connection, creates the local tables and can
 * change a device policy. Main first offers the policy change, then lets
 * mdlDatabase.gp_CreateDatabase build the database if its file is missing. A freshly built
 * database ends the run with a prompt to sync, while an existing one starts the main form.
 * gf_OpenConnectionCE opens, reopens or releases cnGlobal, and the query helpers in mdlGlobal call
 * it before each command. The table builders run their SQL on cnGlobal and show failures in a
 * message box instead of throwing.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using System.Data;
using Microsoft.VisualBasic;

namespace BillQuickCE2009
{
    static class mdlMain
    {
        /// <summary>
        /// With true, it creates and opens the connection if none exists, or reopens it if it is
        /// Closed. Any other state, such as Open, is left alone, so calling it before every command
        /// costs little. With false, it closes the connection if needed and drops the reference, so
        /// the next true call builds a new one.
        /// </summary>
        public static void gf_OpenConnectionCE(bool OpenFlag)
        {
            try
            {
                if (OpenFlag)
                {
                    if (mdlDatabase.cnGlobal == null)
                    {
                        mdlDatabase.cnGlobal = new SqlCeConnection();
                        mdlDatabase.cnGlobal.ConnectionString = mdlDatabase.gs_ConnString;
                        mdlDatabase.cnGlobal.Open();

                    }
                    else if (mdlDatabase.cnGlobal.State == ConnectionState.Closed)
                    {
                        // The connection string is set again before reopening, so a change to
                        // gs_ConnString takes effect on the next reopen.
                        mdlDatabase.cnGlobal.ConnectionString = mdlDatabase.gs_ConnString;
                        mdlDatabase.cnGlobal.Open();

                    }
                }
                else
                {
                    if (mdlDatabase.cnGlobal != null)
                    {
                        if (mdlDatabase.cnGlobal.State != ConnectionState.Closed)
                        {
                            mdlDatabase.cnGlobal.Close();
                        }
                        mdlDatabase.cnGlobal = null;
                    }
                }
            }

            catch (SqlCeException Ex)
            {
                // Only a SqlCeException is caught and shown. If the first Open fails, cnGlobal
                // still holds the unopened connection, so the next call with true takes the reopen
                // branch.
                MessageBox.Show(Ex.Message, "BillQuick CE - gf_OpenConnectionCE");

            }
        }





        //Creates the Employee Table in the database
        public static void gp_CreateEmployeeTable()
        {
            SqlCeCommand cmdCreateWorkingSchedule = new SqlCeCommand();
            // Rates and the overhead factor are stored as nvarchar(8) text, not numbers, so
            // readers must parse them and each value is capped at eight characters.
            string SQLCreateTable = "CREATE TABLE Employee (EmployeeID nvarchar(66) NOT NULL, " +
                                    "EmpName nvarchar(92), " +
                                    "EmpCostRate nvarchar(8), " +
                                    "EmpBillRate nvarchar(8), " +
                                    "TESecurity nvarchar(11), " +
                                    "ELSecurity nvarchar(11), " +
                                    "IsSub nvarchar(2), " +
                                    "OverHeadFactor nvarchar(8));";
            try
            {
                cmdCreateWorkingSchedule = new SqlCeCommand();
                cmdCreateWorkingSchedule.CommandType = CommandType.Text;
                cmdCreateWorkingSchedule.CommandText = SQLCreateTable;
                // Uses the shared connection as it stands, so the caller must open it first, as
                // gp_CreateDatabase does. The statement fails if Employee already exists, and that
                // error is only shown.
                cmdCreateWorkingSchedule.Connection = mdlDatabase.cnGlobal;

                cmdCreateWorkingSchedule.ExecuteNonQuery();
            }
            catch (SqlCeException Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Critical, "Error: Create Employee table");
            }
            catch (Exception Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Information, "Error: Create Employee table");
            }
            finally
            {
                // Disposal runs on success and failure. Errors never reach the caller, so
                // gp_CreateDatabase goes on to the next table even after this one fails.
                cmdCreateWorkingSchedule.Dispose();
            }

        }

       
        //Creates the Activity table in database 
        public static void gp_CreateActivityTable()
        {

            SqlCeCommand cmdCreateWorkingSchedule = new SqlCeCommand();
            // Builds the statement by appending column clauses; ActivityID is the only NOT NULL
            // column, and no primary key is declared.
            string SQLCreateTable = "CREATE TABLE Activity(";
            SQLCreateTable += "ActivityID nvarchar(31) NOT NULL,";
            SQLCreateTable += "ActivityDescription nvarchar(101),";
            SQLCreateTable += "ActivityBillable nvarchar(2),";
            SQLCreateTable += "AC_MinHours nvarchar(8));";
            
            try
            {
                cmdCreateWorkingSchedule = new SqlCeCommand();
                cmdCreateWorkingSchedule.CommandType = CommandType.Text;
                cmdCreateWorkingSchedule.CommandText = SQLCreateTable;
                cmdCreateWorkingSchedule.Connection = mdlDatabase.cnGlobal;

                cmdCreateWorkingSchedule.ExecuteNonQuery();
            }
            catch (SqlCeException Ex)
            {
                // A SqlCeException gets a Critical icon and any other error an Information icon;
                // both show the message, and the caller is not told.
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Critical, "Error: Create Activity table");
            }
            catch (Exception Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Information, "Error: Create Activity table");
            }
            finally
            {
                cmdCreateWorkingSchedule.Dispose();
            }

        }

        //Creates the ExpenseCodes table in database 
        public static void gp_CreateExpenseCodesTable()
        {

            SqlCeCommand cmdCreateWorkingSchedule = new SqlCeCommand();
            // The table created here is named Expense, so SQL elsewhere must use that name; ExpID
            // allows nulls and no key is declared.
            string SQLCreateTable = "CREATE TABLE Expense(";
            SQLCreateTable += "ExpID nvarchar(31),";
            SQLCreateTable += "ExpenseDescription nvarchar(101),";
            SQLCreateTable += "ExpenseBillable nvarchar(2),";
            SQLCreateTable += "Cost nvarchar(8));";
            

            try
            {
                cmdCreateWorkingSchedule = new SqlCeCommand();
                cmdCreateWorkingSchedule.CommandType = CommandType.Text;
                cmdCreateWorkingSchedule.CommandText = SQLCreateTable;
                cmdCreateWorkingSchedule.Connection = mdlDatabase.cnGlobal;

                cmdCreateWorkingSchedule.ExecuteNonQuery();
            }
            catch (SqlCeException Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Critical, "Error: Create Expense table");
            }
            catch (Exception Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Information, "Error: Create Expense table");
            }
            finally
            {
                cmdCreateWorkingSchedule.Dispose();
            }

        }


        //Creates the Project table in database 
        public static void gp_CreateProjectTable()
        {

            SqlCeCommand cmdCreateWorkingSchedule = new SqlCeCommand();
            // Project has only a nullable identifier and name with no key, so duplicate ProjectID
            // rows are accepted.
            string SQLCreateTable = "CREATE TABLE Project(";
            SQLCreateTable += "ProjectID nvarchar(66),";
            SQLCreateTable += "ProjectName nvarchar(51));";
            

            try
            {
                cmdCreateWorkingSchedule = new SqlCeCommand();
                cmdCreateWorkingSchedule.CommandType = CommandType.Text;
                cmdCreateWorkingSchedule.CommandText = SQLCreateTable;
                cmdCreateWorkingSchedule.Connection = mdlDatabase.cnGlobal;

                cmdCreateWorkingSchedule.ExecuteNonQuery();
            }
            catch (SqlCeException Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Critical, "Error: Create Project table");
            }
            catch (Exception Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Information, "Error: Create Project table");
            }
            finally
            {
                cmdCreateWorkingSchedule.Dispose();
            }

        }


        //Creates the ExpenseLog Table in the database
        public static void gp_CreateExpenseLogTable()
        {
            SqlCeCommand cmdCreateWorkingSchedule = new SqlCeCommand();

            string SQLCreateTable = "CREATE TABLE ExpenseLog (";
            // ELID is a primary key without IDENTITY, so every insert must supply its own unique
            // value.
            SQLCreateTable += "ELID  int Primary Key NOT NULL , ";
            SQLCreateTable += "EmployeeID nvarchar(66), ";
            SQLCreateTable += "ProjectID nvarchar(66), ";
            SQLCreateTable += "ExpID nvarchar(31), ";
            SQLCreateTable += "ElDescription nvarchar(101), ";
            SQLCreateTable += "ProjectName nvarchar(51), ";
            SQLCreateTable += "ELCost nvarchar(8), ";
            SQLCreateTable += "ELChgAmt nvarchar(8), ";
            SQLCreateTable += "ELUnits nvarchar(8), ";
            // Flags use bit columns, while cost, charge amount and units stay as nvarchar(8) text.
            SQLCreateTable += "Reimbursable bit, ";
            SQLCreateTable += "ELSendStatus nvarchar(1), ";
            SQLCreateTable += "ELPosted bit, ";
            SQLCreateTable += "ELBillable bit, ";
            SQLCreateTable += "IsSub bit, ";
            SQLCreateTable += "ELpaid bit , ";
            SQLCreateTable += "ELMemo ntext ,";
            // The date is kept as nvarchar(50) text rather than a date type, so sorting and
            // comparing work on the text.
            SQLCreateTable += "ELDate nvarchar(50) );";

            try
            {
                cmdCreateWorkingSchedule = new SqlCeCommand();
                cmdCreateWorkingSchedule.CommandType = CommandType.Text;
                cmdCreateWorkingSchedule.CommandText = SQLCreateTable;
                cmdCreateWorkingSchedule.Connection = mdlDatabase.cnGlobal;

                cmdCreateWorkingSchedule.ExecuteNonQuery();
            }
            catch (SqlCeException Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Critical, "Error: Create Expense Log table");
            }
            catch (Exception Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Information, "Error: Create Expense Log table");
            }
            finally
            {
                cmdCreateWorkingSchedule.Dispose();
            }

        }

        //Creates the Time Entry Table in the database
        public static void gp_CreateTimeEntryTable()
        {
       
            SqlCeCommand cmdCreateWorkingSchedule = new SqlCeCommand();
            string SQLCreateTable = "CREATE TABLE TimeEntry(";
            // TEID, like ELID, is a primary key without IDENTITY, so inserts must supply it.
            SQLCreateTable += "TEID  int Primary Key NOT NULL , ";
            SQLCreateTable += "EmployeeID nvarchar(66),";
            SQLCreateTable += "ProjectID nvarchar(66),";
            SQLCreateTable += "ActivityID nvarchar(31),";
            SQLCreateTable += "TEDescription nvarchar(101),";
            SQLCreateTable += "ProjectName nvarchar(51),";
            SQLCreateTable += "TEBillRate nvarchar(8),";
            SQLCreateTable += "TECostRate nvarchar(8),";
            // aHours and TeHours are separate text columns, while StartTime and StopTime are
            // integers.
            SQLCreateTable += "aHours nvarchar(8),";
            SQLCreateTable += "TeHours nvarchar(8),";
            SQLCreateTable += "StartTime int,";
            SQLCreateTable += "StopTime int,";
            SQLCreateTable += "TESendStatus nvarchar(1),";
            SQLCreateTable += "TEPosted bit,";
            SQLCreateTable += "TEBillable bit,";
            SQLCreateTable += "TEXtraWork bit,";
            SQLCreateTable += "ISsub bit,";
            SQLCreateTable += "TEOT bit ,";
            SQLCreateTable += "TEMemo ntext ,";
            // TEDate follows the ExpenseLog pattern: text, not a date type.
            SQLCreateTable += "TEDate nvarchar(50) );";

            try
            {
                cmdCreateWorkingSchedule = new SqlCeCommand();
                cmdCreateWorkingSchedule.CommandType = CommandType.Text;
                cmdCreateWorkingSchedule.CommandText = SQLCreateTable;
                cmdCreateWorkingSchedule.Connection = mdlDatabase.cnGlobal;

                cmdCreateWorkingSchedule.ExecuteNonQuery();
            }
            catch (SqlCeException Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Critical, "Time Entry table");
            }
            catch (Exception Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Information, "Time Entry table");
            }
            finally
            {
                cmdCreateWorkingSchedule.Dispose();
            }

        }

        /// <summary>
        /// Creates the settings table and seeds it with one row; unlike the other builders, it runs
        /// two statements through one command object.
        /// </summary>
        public static void gp_CreateBQSettingsTable()
        {
            SqlCeCommand cmdCreateWorkingSchedule = new SqlCeCommand();

            string SQLCreateTable = "CREATE TABLE BQSettings(";
            SQLCreateTable += "SettingsName nvarchar(35),";
            SQLCreateTable += "MinTEInc nvarchar(15),";
            SQLCreateTable += "SettingValue nvarchar(95));";

            try
            {
                cmdCreateWorkingSchedule = new SqlCeCommand();
                cmdCreateWorkingSchedule.CommandType = CommandType.Text;
                cmdCreateWorkingSchedule.CommandText = SQLCreateTable;
                cmdCreateWorkingSchedule.Connection = mdlDatabase.cnGlobal;
                // If this CREATE fails, the jump to the catch also skips the insert, so no seed
                // row is written.
                cmdCreateWorkingSchedule.ExecuteNonQuery();

                // The seed row is keyed by SettingsName 'Version', and both of its numbers are
                // stored as text.
                SQLCreateTable = "INSERT INTO BQSettings (SettingsName,MinTEInc, SettingValue ) VALUES  ('Version','0.25','10.00') ";

                cmdCreateWorkingSchedule.CommandType = CommandType.Text;
                cmdCreateWorkingSchedule.CommandText = SQLCreateTable;
                cmdCreateWorkingSchedule.Connection = mdlDatabase.cnGlobal;
                cmdCreateWorkingSchedule.ExecuteNonQuery();
                               

          
            }
            catch (SqlCeException Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Critical, "Error: Create Settings table");
            }
            catch (Exception Ex)
            {
                Interaction.MsgBox(Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Information, "Error: Create Settings table");
            }
            finally
            {
                cmdCreateWorkingSchedule.Dispose();
            }

        }

        /// <summary>
        /// On OS major version 5 or later, checks two policy values under HKLM
        /// Security\Policies\Policies. Where value 00001001 is not 1 or value 00001005 is not 40,
        /// the user is asked; only on Yes are they set and the device reset, since a change only
        /// takes effect after a reset. On earlier versions the method does nothing.
        /// </summary>
        public static void EnableRAPIOnMobile5()
        {
            //this function searches the registry on windows mobile 5 or later devices
            //to identify whether RAPI Server is enabled
            //if RAPI is not enabled, the user is asked whether to enable it
            //on Yes, it is enabled by editing the registry and the device is reset

            System.OperatingSystem os;
            //operating system info
            System.Version OSVersion;
            //holds the os version
            string regKeyName;
            //path to registry that holds RAPI setting
            bool blnFlag;
            //flag that indicates whether registry was edited
            string regItemName;
            //name of the registry value that holds RAPI setting

            try
            {
                // Only the Major part of the platform version decides whether anything below runs.
                os = Environment.OSVersion;
                OSVersion = os.Version;

                if (OSVersion.Major >= 5)
                {
                    blnFlag = false;
                    regKeyName = "Security\\Policies\\Policies";
                    // Each value is read on its own, and either mismatch sets the flag; when both
                    // match, the device is left untouched with no prompt.
                    regItemName = "00001001";
                    // RAPI Settings key
                    string RAPIvalue = "2";
                    // Enabled=1
                    // Disabled=2
                    if (RegistryCE.gf_GetfromRegHKLM(ref regKeyName, ref regItemName, RegistryCE.REG_DWORD, ref RAPIvalue) != "1")
                    {
                        blnFlag = true;
                    }


                    regItemName = "00001005";
                    // Each read gets its own local string by ref, and only the method's return
                    // value is compared.
                    string TransAuth = "16";
                    if (RegistryCE.gf_GetfromRegHKLM(ref regKeyName, ref regItemName, RegistryCE.REG_DWORD, ref TransAuth) != "40")
                    {
                        blnFlag = true;
                    }



                    // Only prompts when a value differs, and writes nothing until the user says
                    // Yes. No is the default button, so a change and a reset need an explicit Yes.
                    if (blnFlag == true)
                    {
                        DialogResult Result = MessageBox.Show("Allow a desktop computer to connect to this device (RAPI)? This changes the device's security policy, and you need to reset your device to take the setting into effect.", "BillQuick CE", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                        //change the policy only with the user's consent, then reset the device
                        if (Result == DialogResult.Yes)
                        {
                            // regItemName still names the second value after the reads, so it is
                            // set back to the first before writing; regKeyName never changes.
                            regItemName = "00001001";
                            string RAPIEnabled = "1";
                            // On Yes, both values are written, even if only one differed.
                            RegistryCE.gp_WritetoRegHKLM(ref regKeyName, ref regItemName, ref RAPIEnabled, RegistryCE.REG_DWORD);
                            regItemName = "00001005";
                            string TransAuthValue = "40";
                            RegistryCE.gp_WritetoRegHKLM(ref regKeyName, ref regItemName, ref TransAuthValue, RegistryCE.REG_DWORD);
                            // The reset is requested only after both writes have returned.
                            RegistryCE.ResetPocketPC();
                        }

                    }

                }
            }


            catch (Exception Ex)
            {
                // Any failure in reading, writing or resetting ends here with one message, and
                // Main then goes on to the database step.
                Interaction.MsgBox("Error occurred while trying to enable RAPI on your device.\r\n" + Ex.Message.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Critical, "BillQuick CE");
            }
        }





        #region "global variables"

        /// <summary>
        /// Static flags start false and keep their value for the life of the process; any code can
        /// set or clear them.
        /// </summary>
        public static bool SentToTE = false;
        public static bool SentToEL = false;

        #endregion

        /// <summary>
        /// Runs the policy check first, then the database step, then the main form only for an
        /// existing database, and finally releases the connection.
        /// </summary>
        public static void Main()
        {

            try
            {

                //Check to see if RAPI is enabled on Windows Mobile 5
                EnableRAPIOnMobile5();

                
                // True means this run built an empty database, so the user is told to sync and the
                // main form is not started.
                if (mdlDatabase.gp_CreateDatabase())
                {
                    MessageBox.Show("Please Sync your device with BillQuick company data file prior to using this application.", "BillQuick CE");
                }
                else
                {
                    frmMain f2 = new frmMain();
                    // Application.Run blocks until the main form closes, so the cleanup below runs
                    // at the end of the session.
                    Application.Run(f2);
                }


                // Releases cnGlobal through gf_OpenConnectionCE, so it is closed and set to null
                // before exit.
                if (mdlDatabase.cnGlobal != null)
                {

                    mdlMain.gf_OpenConnectionCE(false);
                }

                Application.Exit();

            }
            catch (SqlCeException Ex)
            {
                MessageBox.Show(Ex.Message.ToString(), "BillQuick CE - Sub Main()");
            }
            catch (Exception Ex)
            {
                // The inner exception, when present, is appended in full to help trace start-up
                // failures.
                MessageBox.Show(Ex.Message.ToString() + "\r\n" + (Ex.InnerException != null ? Ex.InnerException.ToString() : ""), "BillQuick CE - Sub Main()");
            }


        }


    }
}
