using System.Windows.Forms;

namespace BillQuickCE2009
{
    /// <summary>
    /// Shown while a new database is created; mdlDatabase.gp_CreateDatabase sets its status text
    /// and progress.
    /// </summary>
    partial class frmSplash : Form
    {
        public frmSplash()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The splash runs with no message loop, and Mono's Refresh repaints only the form itself,
        /// so its controls are repainted here too.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            foreach (Control control in Controls)
                control.Update();
        }

        internal Label lblStatus;
        internal ProgressBar pbLoad;

        private void InitializeComponent()
        {
            this.lblStatus = new System.Windows.Forms.Label();
            this.pbLoad = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(20, 40);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(200, 20);
            // 
            // pbLoad
            // 
            this.pbLoad.Location = new System.Drawing.Point(20, 70);
            this.pbLoad.Name = "pbLoad";
            this.pbLoad.Size = new System.Drawing.Size(200, 20);
            // 
            // frmSplash
            // 
            this.ClientSize = new System.Drawing.Size(240, 120);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.pbLoad);
            this.Name = "frmSplash";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Time & Expense";
            this.ResumeLayout(false);
        }
    }
}
