using System;
using System.Windows.Forms;
using QuaviLor.Dashboard.Quicklaunch2;

namespace QuaviLor.Dashboard
{
    /// <summary>
    /// The dashboard window, with the Quicklaunch component across its top. The component is
    /// initialized once the window's handle exists, and follows the window's ForeColor as its
    /// theme.
    /// </summary>
    public class DashboardForm : Form
    {
        private QuicklaunchControl quicklaunch;

        public DashboardForm()
        {
            this.Text = "Dashboard";
            quicklaunch = new QuicklaunchControl();
            quicklaunch.Dock = DockStyle.Top;
            this.Controls.Add(quicklaunch);
            this.Load += new EventHandler(DashboardForm_Load);
            this.ForeColorChanged += new EventHandler(DashboardForm_ForeColorChanged);
        }

        private void DashboardForm_Load(object sender, EventArgs e)
        {
            quicklaunch.InitializeControl();
        }

        private void DashboardForm_ForeColorChanged(object sender, EventArgs e)
        {
            quicklaunch.CheckThemeElements();
        }

        [STAThread]
        public static void Main()
        {
            Application.Run(new DashboardForm());
        }
    }
}
