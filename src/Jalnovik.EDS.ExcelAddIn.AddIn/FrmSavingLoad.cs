using System.Windows.Forms;

namespace Jalnovik.EDS.ExcelAddIn.AddIn
{
    /// <summary>
    /// Progress form shown while a workbook is saved; it shows which step runs. Each call processes the
    /// pending window messages, so the form shows and repaints while the saving goes on in the same thread.
    /// </summary>
    public class FrmSavingLoad : Form
    {
        private static FrmSavingLoad instance;

        private readonly Label lblStep;

        private FrmSavingLoad()
        {
            Text = "Saving";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ClientSize = new System.Drawing.Size(300, 60);
            lblStep = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
            Controls.Add(lblStep);
        }

        public static FrmSavingLoad GetInstance()
        {
            if (instance == null || instance.IsDisposed)
            {
                instance = new FrmSavingLoad();
            }
            return instance;
        }

        /// <summary>
        /// Shows that the given step runs.
        /// </summary>
        public void StartProgress(int step)
        {
            lblStep.Text = string.Format("Saving: step {0} running...", step);
            if (!Visible)
            {
                Show();
            }
            Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Shows that the given step is done.
        /// </summary>
        public void StopProgress(int step)
        {
            lblStep.Text = string.Format("Saving: step {0} done.", step);
            Refresh();
            Application.DoEvents();
        }
    }
}
