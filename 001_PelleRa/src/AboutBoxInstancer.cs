/*
 * Drives a small startup window that shows a bold title, a status line and a progress bar.
 * OpenSplashScreenWindow builds the form and its controls, shows it, then passes its text and
 * progress on to ReplaceSplashScreenContent. That method sets the title and hands on to
 * ProgressSplashScreenWindow, which sets the status and bar and repaints at once. Each method
 * returns early while fSplash is null, so a call before opening or after CloseSplashScreenWindow
 * does nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelleRa
{
    /// <summary>
    /// The splash window shown while the program starts. Progress runs from 0 to 10000.
    /// </summary>
    public class AboutBoxInstancer
    {
        private Form fSplash;
        private Label fTitle;
        private Label fStatus;
        private ProgressBar fProgress;

        public void OpenSplashScreenWindow(int InstallBehaviour, int LCID, string Text, int Progress)
        {
            fSplash = new Form();
            fSplash.FormBorderStyle = FormBorderStyle.FixedSingle;
            fSplash.ControlBox = false;
            fSplash.ShowInTaskbar = false;
            fSplash.StartPosition = FormStartPosition.CenterScreen;
            fSplash.ClientSize = new Size(420, 160);
            fSplash.BackgroundImage = Properties.Resources.CPVis;
            fTitle = new Label();
            fTitle.Dock = DockStyle.Fill;
            fTitle.TextAlign = ContentAlignment.MiddleCenter;
            fTitle.Font = new Font(fSplash.Font.FontFamily, 12F, FontStyle.Bold);
            fStatus = new Label();
            fStatus.Dock = DockStyle.Bottom;
            fProgress = new ProgressBar();
            fProgress.Dock = DockStyle.Bottom;
            fProgress.Maximum = 10000;
            // Docking is laid out from the last control backwards, so the bar takes the bottom
            // edge, the status label sits just above it and the title fills the rest.
            fSplash.Controls.AddRange(new Control[] { fTitle, fStatus, fProgress });
            fSplash.Show();
            ReplaceSplashScreenContent(InstallBehaviour, LCID, Text, Progress);
        }

        public void ReplaceSplashScreenContent(int InstallBehaviour, int LCID, string Text, int Progress)
        {
            if (fSplash == null) return;
            fTitle.Text = Text;
            ProgressSplashScreenWindow(String.Empty, Progress);
        }

        public void ProgressSplashScreenWindow(string Text, int Progress)
        {
            if (fSplash == null) return;
            fStatus.Text = Text;
            // Only values above 10000 are capped; 12000, for example, shows a full bar.
            fProgress.Value = Math.Min(Progress, fProgress.Maximum);
            fSplash.Refresh();
            // Pumps waiting window messages so the splash repaints while startup work keeps the UI
            // thread busy.
            Application.DoEvents();
        }

        public void CloseSplashScreenWindow()
        {
            if (fSplash == null) return;
            fSplash.Close();
            // Clearing the field lets a later OpenSplashScreenWindow build a new window.
            fSplash = null;
        }
    }
}
