/*
 * Plays a SMUSH cutscene through a plug-in found by purpose, drawing its frames onto the main
 * form's world renderer and sending its sound to an FMOD stream. Test loads the file into a native
 * handle kept in the static smush field. It then loops: the plug-in advances one step, each new
 * frame is copied into a bitmap, any subtitle looked up in jkstrings.uni is drawn over it, and the
 * result is shown. GetStreamSamples is handed to Audio.CreateStream and reads from that same
 * handle, so the handle is destroyed only after the stream is released. A click or key press on
 * the display ends the loop.
 */
using FMOD;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Text;
using System.IO;

namespace Valvilio
{
    public static partial class Smush
    {
        /// <summary>
        /// Once the first lookup has run, this flag stays false, so a null result is cached too and
        /// never looked up again.
        /// </summary>
        private static bool _findplugin = true;
        private static Plugin _plugin = null;
        /// <summary>
        /// Every wrapper below goes through this property, so the first wrapper call triggers the
        /// lookup. With no plug-in, the wrappers return zero values or do nothing.
        /// </summary>
        private static Plugin plugin
        {
            get
            {
                if (_findplugin)
                {
                    _plugin = PluginManager.FindByPurpose(Plugin.PluginPurpose.SmushCutscene);
                    _findplugin = false;
                }
                return _plugin;
            }
        }

        private static IntPtr Load(IntPtr pBuffer, Int32 len) { return plugin == null ? IntPtr.Zero : plugin.smushLoad(pBuffer, len); }
        private static void GetInfo(IntPtr pSmush, out Int32 width, out Int32 height, out Int32 numframes, out Double fps) {
            if (plugin == null) {
                width = 0; height = 0; numframes = 0; fps = 0.0;
            } else {
                plugin.smushGetInfo(pSmush, out width, out height, out numframes, out fps);
            }
        }
        private static int Frame(IntPtr pSmush) { return plugin == null ? 0 : plugin.smushFrame(pSmush); }
        private static void GetFrame(IntPtr pSmush, IntPtr scan0, Int32 stride) { if (plugin != null) plugin.smushGetFrame(pSmush, scan0, stride); }
        private static void GetAudio(IntPtr pSmush, IntPtr buffer, Int32 len) { if (plugin != null) plugin.smushGetAudio(pSmush, buffer, len); }

        private static Int32 GetCutsceneStringId(IntPtr pSmush) { return plugin == null ? 0 : plugin.smushGetCutsceneStringId(pSmush); }
        private static void Destroy(IntPtr pSmush) { if (plugin != null) plugin.smushDestroy(pSmush); }

        /// <summary>
        /// Maps a cutscene string id into a numbered range. For example, 500 gives 50500, 2000
        /// gives 82000, 7000 gives 67000 and 20000 gives 90000.
        /// </summary>
        private static Int32 DetermineSubtitleID(Int32 stringID)
        {
            if (stringID < 1000)
                return stringID + 50000;
            else if (stringID < 6000)
                return stringID + 80000;
            else if (stringID < 16000)
                return stringID + 60000;
            return stringID + 70000;
        }

        /// <summary>
        /// This handle is shared by the playback loop and the audio callback. It is reset to zero
        /// after Destroy so the callback falls back to silence.
        /// </summary>
        static IntPtr smush = IntPtr.Zero;
        /// <summary>
        /// Set by the click and key handlers and read by the playback loop.
        /// </summary>
        static bool stopvideo = false;

        public static unsafe void Test(string file)
        {
            Stream fs = Resource.GetFile(file);
            if (fs == null)
            {
                return;
            }
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, (int)fs.Length);

            // The pointer is valid only inside this block, so Load must be called here.
            fixed (byte* pbuffer = data)
            {
                smush = Load((IntPtr)pbuffer, (int)fs.Length);
            }
            if (smush == IntPtr.Zero)
                return;

            Int32 width, height, numframes;
            Double framesps, framerate;
            GetInfo(smush, out width, out height, out numframes, out framesps);
            // This is the frame count divided by the frame rate, which is the clip length in
            // seconds. For example, 300 frames at 15 fps gives 20.
            framerate = numframes / framesps;

            UNI uni = null;
            Stream s = Resource.GetFile("jkstrings.uni");
            if (s != null) uni = new UNI("jkstrings.uni", s);

            Control gamedisplay = Program.MainForm.worldRenderer1;
            // Reset here because a previous playback leaves this flag true.
            stopvideo = false;
            gamedisplay.Click += new EventHandler(gamedisplay_Click);
            gamedisplay.KeyDown += new KeyEventHandler(gamedisplay_KeyDown);
            Graphics gfx = gamedisplay.CreateGraphics();
            // The swap bitmap is drawn off screen first and then copied in one call, so a frame
            // and its subtitle appear together.
            Bitmap swap = new Bitmap(gamedisplay.Width, gamedisplay.Height);
            Graphics swapgfx = Graphics.FromImage(swap);
            swapgfx.InterpolationMode = InterpolationMode.High;

            Bitmap frame = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            int numchannels = 2;
            int bitsPerSample = 16;
            int sampleRate = 44100;

            // Fix for DW audio
            if (JK.GameType == GameType.DW)
            {
                // On a DW game, audio uses 22050 Hz instead of 44100, while still using two 16-bit
                // channels.
                sampleRate = 22050;

                if (file.Equals("droids.san", StringComparison.InvariantCultureIgnoreCase))
                {
                    Log.Error("DROIDS.SAN unsupported;  causes divide-by-zero in codec");
                    return;
                }
            }

            FMOD.Sound stream = Audio.CreateStream(GetStreamSamples, framerate, framesps, 4096, numchannels, bitsPerSample, sampleRate);
            FMOD.Channel channel = Audio.PlayStream(stream);

            string subtitle = string.Empty;
            // The remaining display time, in seconds of wall clock.
            double subtimeleft = 0.0;
            // Remembers the last raw string id, so the same id on later frames does not restart
            // the subtitle timer.
            Int32 lastID = 0;

            int framesRead = 0;
            DateTime lastFrameTime = DateTime.UtcNow;

            do
            {
                Int32 r = Frame(smush);
                // A return of 2 ends playback and a return of 1 means a new frame is ready. With
                // any other value the loop only pumps events.
                if (r == 2)
                {
                    break;
                }
                else if (r == 1)
                {
                    // The bitmap is locked so the plug-in can write 24-bit pixels straight into
                    // it, using the bitmap's own stride.
                    BitmapData bmpData = frame.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                    GetFrame(smush, bmpData.Scan0, bmpData.Stride);
                    frame.UnlockBits(bmpData);

                    Int32 codestring = GetCutsceneStringId(smush);
                    if (codestring != 0 && codestring != lastID)
                    {
                        Int32 stringID = DetermineSubtitleID(codestring);
                        // The id is padded to five digits, so 50500 becomes COG_50500.
                        string codeid = "COG_" + stringID.ToString("00000");
                        subtitle = uni != null ? uni.Get(codeid) : string.Empty;
                        // A leading '|' marks text that should stay up. The bar is removed and the
                        // timer is set to 999 seconds instead of 5.
                        if (subtitle.Length > 0 && subtitle[0] == '|')
                        {
                            subtitle = subtitle.Substring(1);
                            subtimeleft = 999;                      // one unlimited persistent text
                        }
                        else
                            subtimeleft = 5.0;                      // normal  N sec text
                        Log.Info("Subtitle ID=" + codestring + "->" + stringID.ToString("00000") + ": " + (string.IsNullOrEmpty(subtitle) ? "invalid" : subtitle));
                        lastID = codestring;
                    }

                    swapgfx.DrawImage(frame, gamedisplay.ClientRectangle);

                    DateTime now = DateTime.UtcNow;
                    // The subtitle timer counts down by real elapsed time, not by frame count.
                    double frametime = now.Subtract(lastFrameTime).TotalSeconds;
                    lastFrameTime = now;

                    if (subtimeleft > 0.0)
                    {
                        subtimeleft -= frametime;
                        if (subtimeleft <= 0.0)
                        {
                            subtitle = string.Empty;
                        }
                    }

                    if (!string.IsNullOrEmpty(subtitle))
                    {
                        // The font height is 4% of the display height. For example, a 600-pixel
                        // display gives 24-pixel text.
                        Font subfont = new Font("Verdana", (float)(gamedisplay.ClientRectangle.Height * 0.04), FontStyle.Regular, GraphicsUnit.Pixel);
                        Vec2 textsize = new Vec2(swapgfx.MeasureString(subtitle, subfont));
                        // The width is capped at the display width. The box is twice the text
                        // height and centred on FromUL(0.5, 0.85) of the client area.
                        textsize.x = Math.Min(textsize.x, gamedisplay.ClientRectangle.Width);
                        Box2 rspot = Box2.Around(new Box2(gamedisplay.ClientRectangle).FromUL(0.5, 0.85), textsize.MultComps(1.0, 2.0));
                        StringFormat textformat = new StringFormat();
                        textformat.Alignment = StringAlignment.Center;
                        textformat.LineAlignment = StringAlignment.Center;
                        swapgfx.DrawString(subtitle, subfont, new SolidBrush(Color.Black), rspot, textformat);
                        // The black copy is drawn first and the white copy 2 pixels up and left,
                        // so the black one shows as a shadow.
                        swapgfx.DrawString(subtitle, subfont, new SolidBrush(Color.White), rspot.Offsetted(-2, -2), textformat);
                    }
                    gfx.DrawImage(swap, new Point(0, 0));

                    framesRead += 1;
                }

              // Pumping messages here lets the click and key handlers run and set stopvideo while
              // the loop is busy.
              Application.DoEvents();
            }
            while (!stopvideo && gamedisplay.IsHandleCreated);

            SaveWav();
            if (channel != null)
                channel.stop();
            // The stream is released before Destroy, so the audio callback cannot read the handle
            // after it is freed.
            stream.release();

            gamedisplay.Click -= new EventHandler(gamedisplay_Click);
            gamedisplay.KeyDown -= new KeyEventHandler(gamedisplay_KeyDown);
            // Invalidate makes the control repaint its normal content over the last video frame.
            gamedisplay.Invalidate();
            Destroy(smush);
            smush = IntPtr.Zero;
        }

        private static void gamedisplay_KeyDown(object sender, KeyEventArgs e)
        {
            stopvideo = true;
        }

        private static void gamedisplay_Click(object sender, EventArgs e)
        {
            stopvideo = true;
        }

        /// <summary>
        /// Pulled by the audio stream: maxlen bytes of the cutscene's sound, filled by the plug-in
        /// while a cutscene is loaded, silence otherwise.
        /// </summary>
        static byte[] GetStreamSamples(int maxlen)
        {
            // A negative request is clamped to an empty buffer, and an empty buffer is returned
            // without calling the plug-in.
            byte[] samples = new byte[Math.Max(0, maxlen)];
            if (smush != IntPtr.Zero && samples.Length > 0)
            {
                // The array is pinned so its address stays fixed while the plug-in writes into it.
                // It is freed in finally even if the call throws.
                System.Runtime.InteropServices.GCHandle pin = System.Runtime.InteropServices.GCHandle.Alloc(samples, System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    GetAudio(smush, pin.AddrOfPinnedObject(), samples.Length);
                }
                finally
                {
                    pin.Free();
                }
            }
            return samples;
        }

        private static void write(BinaryWriter bw, string w)
        {
            byte[] raw = Encoding.UTF8.GetBytes(w);
            bw.Write(raw);
        }
        private static void SaveWav()
        {
        }
    }
}
