/*
 * These xUnit tests exercise the program's startup, its registry helpers, database creation, the
 * shared connection, the SQL helpers and date formatting, each inside a fresh temporary working
 * folder. Windows opened during a call are dismissed from Application.Idle and their titles are
 * collected, so a test can assert exactly which dialogs appeared. The constructor resets the
 * shared connection and Dispose closes it, so no test inherits another test's state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The tests share static state (cnGlobal) and the working directory: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BillQuickCE2009.Tests
{
    /// <summary>
    /// Runs the start's test last: once Main has called Application.Exit, Mono shows no more
    /// message boxes in this process.
    /// </summary>
    public class StartLast : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            // OrderBy on a bool puts false first, so tests whose names start with "Start_" run
            // last. Because OrderBy is stable, the other tests keep their original order.
            return testCases.OrderBy(c => c.TestMethod.Method.Name.StartsWith("Start_"));
        }
    }

    /// <summary>
    /// Each test runs in a fresh temporary working folder, which holds the database file and the
    /// device stand-in's registry file.
    /// </summary>
    [TestCaseOrderer("BillQuickCE2009.Tests.StartLast", "TimeExpenseCE.Tests")]
    public class TimeExpenseTests : IDisposable
    {
        /// <summary>
        /// This is captured before the constructor changes directory, so Dispose can restore it.
        /// </summary>
        readonly string previousDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// A Guid gives every test instance its own folder, and xUnit creates a new instance for
        /// each test.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public TimeExpenseTests()
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            // Each test starts with no shared connection. The blank-text test relies on this to
            // prove gf_ExecuteNonQuery opened nothing.
            mdlDatabase.cnGlobal = null;
        }

        public void Dispose()
        {
            // Passing false closes and clears the shared connection, which releases the database
            // file before its folder is deleted.
            mdlMain.gf_OpenConnectionCE(false);
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Runs the action, closing each window that it shows, or answering a question with the
        /// given button; returns their titles.
        /// </summary>
        static List<string> CloseWindowsDuring(Action action, DialogResult answer = DialogResult.None)
        {
            var shown = new List<string>();
            // Idle fires whenever the message loop waits, including inside a modal dialog or
            // Main's loop. That lets the handler reach windows the action opens while the action
            // is still running.
            EventHandler close = (s, e) =>
            {
                // The list is copied first because closing a form changes Application.OpenForms
                // during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    shown.Add(form.Text);
                    // Setting DialogResult on a modal form ends its ShowDialog with that button.
                    // Without an answer, the form is simply closed.
                    if (answer != DialogResult.None && form.Modal) form.DialogResult = answer;
                    else form.Close();
                }
            };
            Application.Idle += close;
            // The finally block unhooks the handler even if the action throws, so later tests are
            // not affected by it.
            try { action(); }
            finally { Application.Idle -= close; }
            return shown;
        }

        static string ReadHKLM(string name)
        {
            // Reads and writes share this one key. The read returns the "missing" fallback when a
            // value is absent, and the RAPI tests compare against that text.
            string key = "Security\\Policies\\Policies", missing = "missing";
            return RegistryCE.gf_GetfromRegHKLM(ref key, ref name, RegistryCE.REG_DWORD, ref missing);
        }

        static void WriteHKLM(string name, string value)
        {
            string key = "Security\\Policies\\Policies";
            RegistryCE.gp_WritetoRegHKLM(ref key, ref name, ref value, RegistryCE.REG_DWORD);
        }

        [Fact]
        public void Start_WithDatabaseAndRapiSet_RunsMainWindowThenClosesConnection()
        {
            mdlDatabase.gp_CreateDatabase();
            // This closes the connection that gp_CreateDatabase leaves open. Main then starts
            // without one, so the final null check shows that Main closed the connection it
            // opened.
            mdlMain.gf_OpenConnectionCE(false);
            // With both values already set, the RAPI step asks nothing, so only Main's own window
            // should appear.
            WriteHKLM("00001001", "1");
            WriteHKLM("00001005", "40");

            Assert.Equal(new[] { "Time & Expense" }, CloseWindowsDuring(mdlMain.Main));
            Assert.Null(mdlDatabase.cnGlobal);
        }

        [Fact]
        public void RapiStep_OnNewDevice_AsksFirst_WritesBothValuesOnlyOnYes()
        {
            // Answering No stores nothing, so the same fresh registry asks again and the second
            // call can answer Yes.
            Assert.Equal(new[] { "BillQuick CE" }, CloseWindowsDuring(mdlMain.EnableRAPIOnMobile5, DialogResult.No));
            Assert.Equal("missing", ReadHKLM("00001001"));
            Assert.Equal("missing", ReadHKLM("00001005"));

            Assert.Equal(new[] { "BillQuick CE" }, CloseWindowsDuring(mdlMain.EnableRAPIOnMobile5, DialogResult.Yes));
            Assert.Equal("1", ReadHKLM("00001001"));
            Assert.Equal("40", ReadHKLM("00001005"));
        }

        [Fact]
        public void RapiStep_WithValuesSet_AsksNothingAndKeepsThem()
        {
            WriteHKLM("00001001", "1");
            WriteHKLM("00001005", "40");

            // No answer is supplied, so any window would just be closed. An empty list proves the
            // step showed none.
            Assert.Empty(CloseWindowsDuring(mdlMain.EnableRAPIOnMobile5));
            Assert.Equal("1", ReadHKLM("00001001"));
            Assert.Equal("40", ReadHKLM("00001005"));
        }

        [Fact]
        public void RegistryHKCU_WritesTextAndReadsItBack_DefaultWhenMissing()
        {
            // The apostrophe and the space check that the text round-trips exactly as written.
            string key = "Software\\TimeExpense", name = "Server", value = "O'Neil 1", fallback = "none";
            RegistryCE.gp_WritetoRegHKCU(ref key, ref name, ref value);

            Assert.Equal("O'Neil 1", RegistryCE.gf_GetfromRegHKCU(ref key, ref name, RegistryCE.REG_SZ, ref fallback));
            string other = "Port", missingKey = "Software\\Nothing";
            // Both a missing value and a missing key fall back to the given default.
            Assert.Equal("none", RegistryCE.gf_GetfromRegHKCU(ref key, ref other, RegistryCE.REG_SZ, ref fallback));
            Assert.Equal("none", RegistryCE.gf_GetfromRegHKCU(ref missingKey, ref name, RegistryCE.REG_SZ, ref fallback));
        }

        [Fact]
        public void ResetPocketPC_SendsTheSoftResetControlCode()
        {
            // CTL_CODE packs device type, function, method and access into one code. Function 0x0F
            // shifted left by two gives 0x3C, the low byte of the expected value.
            Assert.Equal(0x0101003C, RegistryCE.CTL_CODE(RegistryCE.FILE_DEVICE_HAL, 0x0F, RegistryCE.METHOD_BUFFERED, RegistryCE.FILE_ANY_ACCESS));
            // A nonzero return is taken as the reset call succeeding.
            Assert.NotEqual(0, RegistryCE.ResetPocketPC());
        }

        [Fact]
        public void CreateDatabase_FirstCallCreatesTablesAndSeed_SecondOnlyOpens()
        {
            Assert.Empty(CloseWindowsDuring(() => Assert.True(mdlDatabase.gp_CreateDatabase())));

            Assert.True(File.Exists(@"\My Documents\BQCEDB10.sdf"));
            // ORDER BY name makes the expected table list alphabetical.
            DataTable tables = mdlGlobal.gf_GetDataTable("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name");
            Assert.Equal(new[] { "Activity", "BQSettings", "Employee", "Expense", "ExpenseLog", "Project", "TimeEntry" },
                tables.Rows.Cast<DataRow>().Select(r => (string)r[0]));
            DataRow seed = mdlGlobal.gf_GetDataTable("SELECT * FROM BQSettings").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { "Version", "0.25", "10.00" }, seed.ItemArray);

            mdlMain.gf_OpenConnectionCE(false);
            // When the file already exists, the call returns false but still opens the shared
            // connection.
            Assert.False(mdlDatabase.gp_CreateDatabase());
            Assert.Equal(ConnectionState.Open, mdlDatabase.cnGlobal.State);
        }

        [Fact]
        public void CreateTable_ThatExists_ShowsTheError()
        {
            mdlDatabase.gp_CreateDatabase();

            // gp_CreateDatabase already created Employee, so creating it again fails and the error
            // appears in a window with this title.
            Assert.Equal(new[] { "Error: Create Employee table" }, CloseWindowsDuring(mdlMain.gp_CreateEmployeeTable));
        }

        [Fact]
        public void SharedConnection_OpensOnceAndReuses_CloseClears()
        {
            mdlDatabase.gp_CreateDatabase();
            var first = mdlDatabase.cnGlobal;

            // With a connection already open, passing true reuses the same object instead of
            // creating a new one.
            mdlMain.gf_OpenConnectionCE(true);
            Assert.Same(first, mdlDatabase.cnGlobal);
            Assert.Equal(ConnectionState.Open, first.State);

            mdlMain.gf_OpenConnectionCE(false);
            Assert.Null(mdlDatabase.cnGlobal);
            Assert.Equal(ConnectionState.Closed, first.State);
        }

        [Fact]
        public void SqlHelpers_ExecuteAndRead()
        {
            mdlDatabase.gp_CreateDatabase();

            // The input is trimmed and its apostrophe doubled, so " O'Neil " becomes "O''Neil".
            // The SQL literal then stores a single apostrophe, which the read back confirms.
            string name = mdlGlobal.gf_CleanString(" O'Neil ");
            Assert.Equal("O''Neil", name);
            Assert.Equal(1, mdlGlobal.gf_ExecuteNonQuery("INSERT INTO Project (ProjectID, ProjectName) VALUES ('P1', '" + name + "')"));

            DataSet ds = mdlGlobal.gf_GetDataSet("SELECT ProjectName FROM Project", "Projects");
            Assert.Equal("O'Neil", ds.Tables["Projects"].Rows[0][0]);
            Assert.Equal("P1", mdlGlobal.gf_GetDataTable("SELECT ProjectID FROM Project").Rows[0][0]);
        }

        [Fact]
        public void ExecuteNonQuery_BlankTextNeverReachesEngine_WrongSqlShowsErrorAndReturnsMinusOne()
        {
            // Blank text returns -1 before any connection is opened.
            Assert.Equal(-1, mdlGlobal.gf_ExecuteNonQuery("   "));
            Assert.Null(mdlDatabase.cnGlobal);

            mdlDatabase.gp_CreateDatabase();
            int result = 0;
            // An engine error is reported in a "BillQuick CE" box, and the helper returns -1
            // instead of throwing.
            Assert.Equal(new[] { "BillQuick CE" }, CloseWindowsDuring(() => result = mdlGlobal.gf_ExecuteNonQuery("DELETE FROM NoSuchTable")));
            Assert.Equal(-1, result);
        }

        [Fact]
        public void SQLDateValue_PadsPartsAndNamesTheMonth()
        {
            // Day and hour are padded to two digits, the month is written as three capital
            // letters, and milliseconds follow as 000.
            Assert.Equal("05 MAR 2009 07:08:09:000", mdlDateConversion.gf_SQLDateValue(new DateTime(2009, 3, 5, 7, 8, 9)));
            // Hours stay on the 24-hour clock, so 17 is written as 17.
            Assert.Equal("25 DEC 2010 17:48:59:000", mdlDateConversion.gf_SQLDateValue(new DateTime(2010, 12, 25, 17, 48, 59)));
            // DateTime.MinValue is mapped to NULLDATE instead of being formatted as a date.
            Assert.Equal(mdlDateConversion.NULLDATE, mdlDateConversion.gf_SQLDateValue(DateTime.MinValue));
        }
    }
}
