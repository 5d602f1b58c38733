using System.Windows.Forms;

namespace BillQuickCE2009
{
    /// <summary>
    /// The main window that mdlMain.Main runs once a database is there.
    /// </summary>
    partial class frmMain : Form
    {
        public frmMain()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmMain
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Name = "frmMain";
            this.Text = "Time & Expense";
            this.ResumeLayout(false);
        }
    }
}
