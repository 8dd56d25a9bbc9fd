/*
 * Shows a countdown form that closes itself once a background timer runs out. Loading the form
 * starts a BackgroundWorker that sleeps one second per step and reports each step to the progress
 * bar. When the worker completes, the form closes, and the FormClosed handler waits until the
 * worker has cleared timeRunning.
 */
namespace Seagull.Security
{
    using System;
    using System.Windows.Forms;
    using System.Threading;
    using System.Drawing;
    using System.ComponentModel;
    using Seagull.Framework.Controls;


    public partial class DelayMessageForm : FrameworkForm
    {
        /// <summary>
        /// Set by the worker while it counts and cleared when it ends; FormClosed polls it.
        /// </summary>
        private bool timeRunning;
        int _timeOut;
        private BackgroundWorker delayWorker = new BackgroundWorker();
        public DelayMessageForm(int timeout)
        {
            InitializeComponent();

            Message.Text = String.Format(Seagull.Security.Properties.Resources.DelayMessage, timeout);
            this.Text = Seagull.Security.Properties.Resources.DelayTitle;
            pictureBox1.Image = new Bitmap(Seagull.Security.Properties.Resources.Warning_hires);

            delayWorker.DoWork += new DoWorkEventHandler(delayWorker_DoWork);
            delayWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delayWorker_RunWorkerCompleted);
            delayWorker.ProgressChanged += new ProgressChangedEventHandler(delayWorker_ProgressChanged);
            delayWorker.WorkerReportsProgress = true;

            this.Load += new EventHandler(DelayMessageForm_Load);

            // The progress bar needs to be one ahead of the timer -- makes sense if you think about it.
            progressBar1.Maximum = timeout + 1;
            _timeOut = timeout;
        }

        private void DelayMessageForm_Load(Object sender, EventArgs e)
        {
            delayWorker.RunWorkerAsync(_timeOut);
            this.UseWaitCursor = true;   
        }

        void delayWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            int i = 0;
            timeRunning = true;

            int timeOut = (int)e.Argument;
            BackgroundWorker worker = sender as BackgroundWorker;

            // i runs from 1 to timeOut + 1, so the worker sleeps timeOut + 1 times and its last
            // report equals progressBar1.Maximum. With a timeout of 3 it reports 1, 2, 3 and 4
            // over about four seconds.
            while (i <= timeOut)
            {
                Thread.Sleep(1000);
                worker.ReportProgress(++i);
            }
            timeRunning = false;
        }

        void delayWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                timeRunning = false;
            }
            else if (!e.Cancelled) 
            {
                timeRunning = false;
            }
            this.Close();
        }

        void delayWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
        }

        private void DelayMessageForm_FormClosed(Object sender, FormClosedEventArgs e)
        {
            this.Hide();
            // If the form closes before the worker ends, the closing thread blocks here, checking
            // once a second, until timeRunning turns false.
            while (timeRunning)
            {
                Thread.Sleep(1000);
            }
        }

    }

}
