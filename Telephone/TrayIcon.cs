/*
 * Tray icon component that puts the application in the notification area, with a context menu
 * whose items forward to the PhoneWindow set through Mainwindow. EnableAnimation records a user
 * and starts a timer that steps the icon through messageIcons. Clicking the icon or its balloon
 * while it animates stops the animation and opens that user's message window. Close closes the
 * tray window if one exists, removes the icon and disposes the component, which also disposes the
 * designer-created container.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace Telephone
{
    public class TrayIcon : System.ComponentModel.Component
    {
        System.ComponentModel.ComponentResourceManager res;

        List<Icon> messageIcons = new List<Icon>();

        PhoneWindow mainwindow;

        /// <summary>
        /// Index into messageIcons of the next frame; frame 0 is the resting icon, and the
        /// animation cycles from 1.
        /// </summary>
        int indexAnim = 0;

        public PhoneWindow Mainwindow
        {
            get { return mainwindow; }
            set { mainwindow = value; }
        }

        TrayWindow win;

        Phone.Net.User user;

        private System.ComponentModel.IContainer components = null;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem butView;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem butConfig;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem butExit;
        private Timer timerAnimation;

        /// <summary>
        /// True while the icon is blinking for an unread message; the click handlers check it to
        /// decide whether to open the message window.
        /// </summary>
        public bool IsAnimationMessageIcon
        {
            set;
            get;
        }


        public TrayIcon()
        {
            InitializeComponent();
            Setlanguage();
            SetIcon();
            FillList();
        }

        public TrayIcon(System.ComponentModel.IContainer container)
        {
            /// Required for Windows.Forms Class Composition Designer support
            container.Add(this);

            InitializeComponent();

            Setlanguage();

            SetIcon();

            FillList();
        }

        private void FillList()
        {
        }

        internal void ShowMessage(string title, string message)
        {
            // The balloon is requested with a 500 ms timeout and the Info icon.
            notifyIcon1.ShowBalloonTip(500, title, message, ToolTipIcon.Info);
        }

        public void Setlanguage()
        {
            notifyIcon1.Text = Phone.Net.LocalizationLanguage.L.PhoneWindowTitle;
            butConfig.Text = Phone.Net.LocalizationLanguage.L.buttonConfig;
            butExit.Text = Phone.Net.LocalizationLanguage.L.butMenuClose;
            butView.Text = Phone.Net.LocalizationLanguage.L.butView;
        }

        public void SetIcon()
        {
        }

        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            // A pending message is handled first, whatever the mouse button; a left click then
            // also shows the main window.
            if (IsAnimationMessageIcon)
            {
                EnableAnimation(false, user);
                mainwindow.ShowMessageWindow(user);
            }

            if (e.Button == MouseButtons.Left && (mainwindow != null))
            {
                mainwindow.ShowWindow();
            }

            if (win != null && e.Button == MouseButtons.Right)
            {
                Screen la = Screen.PrimaryScreen;
            }
        }

        private void butExit_Click(object sender, EventArgs e)
        {
            if (mainwindow != null)
                mainwindow.Close();
        }

        private void butConfig_Click(object sender, EventArgs e)
        {
            if (mainwindow != null)
                mainwindow.buttonConfig_Click(null, null);
        }

        private void butView_Click(object sender, EventArgs e)
        {
            if (mainwindow != null)
                mainwindow.ShowWindow();
        }

        public void Close()
        {
            if (win != null)
            {
                win.IsClose = true;
                win.Close();
            }
            // Disposing the NotifyIcon removes it from the notification area; base.Dispose then
            // runs Dispose(true) below, which disposes the container along with the timer and menu
            // it holds.
            notifyIcon1.Dispose();
            base.Dispose();
        }

        public void EnableAnimation(bool enable, Phone.Net.User user)
        {
            this.user = user;
            IsAnimationMessageIcon = enable;

            if (enable)
            {
                // Starting at 1 skips frame 0, the resting icon, which is restored when the
                // animation stops if the list holds any icons.
                indexAnim = 1;
                timerAnimation.Enabled = true;
            }
            else
            {
                timerAnimation.Enabled = false;
                indexAnim = 0;
                if (messageIcons.Count > 0)
                    notifyIcon1.Icon = messageIcons[0];
            }
        }

        private void timerAnimation_Tick(object sender, EventArgs e)
        {
            if (IsAnimationMessageIcon)
            {
                // Shows frames 1 to Count-1 in turn, one per 250 ms tick; a tick past the end only
                // resets the index, so with three icons the sequence is 1, 2, pause, 1, 2 and so
                // on.
                if (indexAnim < messageIcons.Count)
                {
                    notifyIcon1.Icon = messageIcons[indexAnim];
                    indexAnim++;
                }
                else
                {
                    indexAnim = 1;
                }
            }

        }

        private void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
        {
            // Acts like a click on the icon while animating: stops the blinking and opens the
            // stored user's message window.
            if (IsAnimationMessageIcon)
            {
                EnableAnimation(false, user);
                mainwindow.ShowMessageWindow(user);
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrayIcon));
            this.res = resources;
            this.notifyIcon1 = new NotifyIcon(this.components);
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.butView = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.butConfig = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.butExit = new ToolStripMenuItem();
            this.timerAnimation = new Timer(this.components);
            this.contextMenuStrip1.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.BalloonTipClicked += new EventHandler(this.notifyIcon1_BalloonTipClicked);
            this.notifyIcon1.MouseClick += new MouseEventHandler(this.notifyIcon1_MouseClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.BackColor = SystemColors.Control;
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.butView,
            this.toolStripSeparator1,
            this.butConfig,
            this.toolStripSeparator2,
            this.butExit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(135, 82);
            // 
            // butView
            // 
            this.butView.Image = ((Image)(resources.GetObject("butView.Image")));
            this.butView.Name = "butView";
            this.butView.Size = new Size(134, 22);
            this.butView.Text = "Показать";
            this.butView.Click += new EventHandler(this.butView_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(131, 6);
            // 
            // butConfig
            // 
            this.butConfig.Image = ((Image)(resources.GetObject("butConfig.Image")));
            this.butConfig.Name = "butConfig";
            this.butConfig.Size = new Size(134, 22);
            this.butConfig.Text = "Настройки";
            this.butConfig.Click += new EventHandler(this.butConfig_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(131, 6);
            // 
            // butExit
            // 
            this.butExit.Image = ((Image)(resources.GetObject("butExit.Image")));
            this.butExit.Name = "butExit";
            this.butExit.Size = new Size(134, 22);
            this.butExit.Text = "Закрыть";
            this.butExit.Click += new EventHandler(this.butExit_Click);
            // 
            // timerAnimation
            // 
            this.timerAnimation.Interval = 250;
            this.timerAnimation.Tick += new EventHandler(this.timerAnimation_Tick);
            this.contextMenuStrip1.ResumeLayout(false);
        }

    }
}
