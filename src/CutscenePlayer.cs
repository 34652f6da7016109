/*
 * Plays one cutscene as a segment of a single combined video. Play(name) matches the file name
 * case-insensitively against a list. It then takes that index's entry and the next one from a
 * parallel table of start positions as the segment bounds, and passes them to Play(start, end).
 * That overload does nothing unless allcutscenes.mp4 exists in the current directory; otherwise it
 * shows a maximized form with no control box as a modal dialog, and the form keeps the bounds in
 * StartPos and EndPos.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;

namespace Valvilio
{
    public class CutscenePlayer : Form
    {
        private IContainer components = null;
        private Timer timer1;
        private double StartPos;
        private double EndPos;

        /// <summary>
        /// Disposing components also disposes timer1, because timer1 was created inside that
        /// container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CutscenePlayer));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // CutscenePlayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(325, 312);
            this.ControlBox = false;
            this.Name = "CutscenePlayer";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CutscenePlayer_FormClosing);
            this.ResumeLayout(false);

        }

        public static void Play(string name)
        {
            double start = 0.0, end = 0.0;

            // Each entry is where a movie begins in the combined video, so the following entry is
            // where it ends; index i pairs with movies[i].
            double[] start_times = new double[]
            {
                0,
                229.76666666666668,
                395.4,
                461.6666666666667,
                672.3333333333334,
                766.3333333333334,
                816.6666666666666,
                930.8333333333334,
                971.3333333333334,
                1003.3,
                1019.8,
                1046.8,
                1262.6333333333334,
                1296.3,
                1368.9666666666667,
                1401.6333333333334,
                1536.1333333333334,
                1567.1333333333334,
                1639.3,
                1662.8,
                1684.3,
                1714.3,
                1828.6666666666667,
                1865.9,
                1962.0666666666666
            };

            List<string> movies = new List<string>()
            {
                "03-04a.smk",
                "06a.smk",
                "08-10a.smk",
                "12a.smk",
                "16a.smk",
                "18-19a.smk",
                "21a.smk",
                "23a.smk",
                "25a.smk",
                "27a.smk",
                "33-34a.smk",
                "36a.smk",
                "38a.smk",
                "39a.smk",
                "41da.smk",
                "41-42a.smk",
                "44a.smk",
                "46a.smk",
                "48a.smk",
                "50a.smk",
                "52-53a.smk",
                "54a.smk",
                "41da.smk",
                "41dsa.smk",
                "46a.smk",
                "57a.smk"
            };

            // The first case-insensitive match wins, so names listed twice, such as 41da.smk and
            // 46a.smk, resolve to their first index.
            int pos = -1;
            foreach (var item in movies)
            {
                if (item.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    pos = movies.IndexOf(item);
                    break;
                }
            }

            if (pos == -1)
                return;

            // An index with no following start entry has no end bound; for example, 57a.smk, the
            // last movie, reaches this warning.
            if (pos + 1 >= start_times.Length)
            {
                Log.Warning("No end time for cutscene");
                return;
            }

            // For example, 06a.smk is at index 1, which gives start 229.766… and end 395.4.
            start = start_times[pos];
            end = start_times[pos + 1];

            if (start >= end)
            {
                Log.Error("Unrecognized cutscene " + name);
                return;
            }

            Play(start, end);
        }

        public static void Play(double start, double end)
        {
            // A missing video file makes the call return without showing anything.
            if (!File.Exists(VideoPath))
                return;

            var player = new CutscenePlayer(start, end);
            // ShowDialog blocks the caller until the form closes.
            player.ShowDialog();
        }

        public static string VideoPath
        {
            get
            {
                return Path.Combine(Directory.GetCurrentDirectory(), "allcutscenes.mp4");
            }
        }

        private CutscenePlayer(double start, double end)
        {
            // InitializeComponent already enables timer1; its ticks only run through the dialog's
            // message loop, which starts after the bounds are stored.
            this.InitializeComponent();

            StartPos = start;
            EndPos = end;
        }

        private void CutscenePlayer_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
        }
    }
}
