using System;
using System.Drawing;
using System.Windows.Forms;
using Gartavia.Template;
using lib_prog_normerel;
using tordeNex;

namespace Gartavia.Process
{
    /// <summary>
    /// A dialog that programs a hex file into the robot through its USB bootloader and shows the
    /// progress the programmer reports. It closes with OK when the robot is programmed; when no
    /// robot is plugged in, or programming fails, it says so and closes with Abort.
    /// </summary>
    public class ProgramProcessForm : Form
    {
        private const int PROGRESS_COMPLETE = 101;

        private readonly string hexPath;
        private readonly progmow2 programmer = new progmow2();
        private readonly ProgressBar pbProgress = new ProgressBar();
        private readonly Label lbState = new Label();

        private delegate void ParameterDelegate(int progress);

        public ProgramProcessForm(string hexPath)
        {
            this.hexPath = hexPath;
            Text = ScratchMessages.PROGRAMMING;
            ClientSize = new Size(320, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterParent;
            lbState.SetBounds(12, 12, 296, 20);
            lbState.Text = ScratchMessages.PROGRAMMING;
            pbProgress.SetBounds(12, 40, 296, 24);
            Controls.Add(lbState);
            Controls.Add(pbProgress);
            programmer.Progress += new ProgramProgressEventHandler(programmer_Progress);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (programmer.UpdateBatFirm())
                programmer.Prog(hexPath);
            else
                Finish(ScratchMessages.NO_ROBOT);
        }

        /// <summary>
        /// Raised on the programming thread; the form is updated on its own thread.
        /// </summary>
        private void programmer_Progress(object sender, ProgramEventArgs args)
        {
            BeginInvoke(new ParameterDelegate(ShowProgress), args.Progress);
        }

        private void ShowProgress(int progress)
        {
            if (progress <= pbProgress.Maximum)
            {
                pbProgress.Value = progress;
                lbState.Text = ScratchMessages.PROGRAMMING + " " + progress + "%";
            }
            else if (progress == PROGRESS_COMPLETE)
            {
                pbProgress.Value = pbProgress.Maximum;
                DialogResult = DialogResult.OK;
                Close();
            }
            else
                Finish(ScratchMessages.PROGRAM_FAILED);
        }

        private void Finish(string message)
        {
            lbState.Text = message;
            GartaviaMessageBox.Show(message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            DialogResult = DialogResult.Abort;
            Close();
        }
    }
}
