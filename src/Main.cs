/*
 * Main window of the engine: the world renderer fills the left panel and tabs of settings, cheats,
 * debugging and networking fill the right. Startup runs in order: the constructor builds the
 * controls and syncs labels, Main_Load reads saved settings from config.ini, and the one-shot
 * initialLaunch timer calls InitJK once the message loop is running. InitJK resets the Resource
 * search lists, parses the command line, registers directories and GOBs and starts networking. It
 * then either loads the first jkl under a path override at once, optionally taking the camera from
 * another process's memory, or fills episodeList with one row per level. JKInitialized gates
 * ShutdownJK, which writes that camera back, saves settings and tears down networking and audio.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace Valvilio
{
    public class Main : Form
    {
        /// <summary>
        /// Settings file, created in the constructor from the current working directory rather than
        /// the executable's folder. Main_Load and InitJK read it, and ShutdownJK and the
        /// calibration loop in InitJK write to it.
        /// </summary>
        public INIFile configINI = null;
        /// <summary>
        /// Mirrors debugGUICheckbox; loaded in Main_Load and written back as "1"/"0" by ShutdownJK.
        /// </summary>
        public bool debugGUI = false;
        /// <summary>
        /// Becomes true only once InitJK gets past audio and network setup. ShutdownJK returns at
        /// once while it is false, so a second shutdown in a row (form closing, MOTS toggle,
        /// InitJK's own opening call) does nothing.
        /// </summary>
        public bool JKInitialized = false;
        /// <summary>
        /// Set only after coordinates read from the other process pass the range check in InitJK;
        /// ShutdownJK then writes the current camera back to the same five addresses.
        /// </summary>
        public bool UpdateThatJEDBitchOnExit = false;
        /// <summary>
        /// Handle on an external process found by name in InitJK; stays null when no matching
        /// process runs, which also blocks the write-back on exit.
        /// </summary>
        public MemHaxer HaxJED = null;
        /// <summary>
        /// Address of five consecutive doubles in that process: x, y, z at +0, +8, +16, then two
        /// angles at +24 and +32. Zero means no usable address, and 123 is the stored value meaning
        /// calibration was declined.
        /// </summary>
        private UInt64 JEDXOffset = 0;
        /// <summary>
        /// True while Main_Load sets checkbox states, so the CheckedChanged handlers ignore those
        /// programmatic changes instead of copying them back into the fields.
        /// </summary>
        private bool startingup = true;
        /// <summary>
        /// True only for the duration of LoadLevel; the renderer is invalidated and repainted both
        /// when it is set and when it is cleared.
        /// </summary>
        public bool loadingLevel = false;
        /// <summary>
        /// Actor picked with the Mark AI button; the Move and Attack buttons send orders to its
        /// Brain until another actor is marked.
        /// </summary>
        private Actor markAI = null;

        //
        // World renderer proxy, for friendlier code
        //
        private bool mouseInverted
        {
            get { return worldRenderer1.mouseInverted; }
            set { worldRenderer1.mouseInverted = value; }
        }
        public bool allowCutscenes = true;
        public bool allowMusic = true;
        /// <summary>
        /// Cleared by the first initialLaunch tick, just before the first InitJK runs.
        /// </summary>
        public bool WaitingForInitialInit = true;

        /// <summary>
        /// The designer code assigns each slider's Value before attaching its ValueChanged handler,
        /// so the handler never fires for the initial value; the three direct calls bring the
        /// labels and COG.MaxSynchronousTime in line with the design-time values.
        /// </summary>
        public Main()
        {
            InitializeComponent();

            fieldOfViewSlider_ValueChanged(fieldOfViewSlider, new EventArgs());
            antialiasingSlider_ValueChanged(antialiasingSlider, new EventArgs());
            cogMaxSynchronous_ValueChanged(cogMaxSynchronous, new EventArgs());

            // Shows the port in effect at construction; a -p2pport switch is only parsed later in
            // InitJK and does not update this box.
            remotePort.Text = Net.P2PPort.ToString();

            configINI = new INIFile(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "config.ini"));
        }

        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the form runs the same teardown as a re-init, including the write-back to
            // the external process and saving settings.
            ShutdownJK();
        }

        /// <summary>
        /// Teardown in a fixed order: camera write-back, renderer, closing sound, settings,
        /// network, audio, then flags and the episode list. Callers include form closing, InitJK
        /// (before every re-init) and the MOTS checkbox.
        /// </summary>
        public void ShutdownJK()
        {
            if (!JKInitialized) return;

            // All three conditions must hold, so the write-back happens only when a calibrated
            // address was accepted earlier in this run. The angles are negated here just as they
            // were negated on read, keeping the layout symmetric: +24 pairs with pitch, +32 with
            // yaw.
            if (UpdateThatJEDBitchOnExit && HaxJED != null && JEDXOffset != 0)
            {
                HaxJED.SetDouble(JEDXOffset + 0, Game.WorldRenderer.Camera.Position.x);
                HaxJED.SetDouble(JEDXOffset + 8, Game.WorldRenderer.Camera.Position.y);
                HaxJED.SetDouble(JEDXOffset + 16, Game.WorldRenderer.Camera.Position.z);
                HaxJED.SetDouble(JEDXOffset + 24, -Game.WorldRenderer.Camera.Orientation.pitch);
                HaxJED.SetDouble(JEDXOffset + 32, -Game.WorldRenderer.Camera.Orientation.yaw);

                Calibrate3DPreviewCapture.Focus3DPreview();
            }

            // The renderer is shut down before the closing sound so nothing is drawn during the
            // up-to-one-second wait below.
            worldRenderer1.Shutdown();

            if (Program.LaunchSounds)
            {
                Audio.Channel c = Audio.PlaySound("deactivate03.wav", false, false, false);
                if (c != null)
                {
                    DateTime t = DateTime.Now;
                    // Polls every 10 ms until the sound ends or 1000 ms pass, so it can be heard
                    // before Audio.CleanupAllSounds runs further down; the UI thread is blocked
                    // meanwhile.
                    while (DateTime.Now.Subtract(t).TotalMilliseconds < 1000.0 && c.IsPlaying)
                        Thread.Sleep(10);
                }
            }

            //
            // Settings.
            //
            configINI.WriteKey("Config", "MouseInverted", mouseInverted ? "1" : "0");
            // Each flag is saved as "1" or "0"; Main_Load reads them back, parsing all but the
            // mouse setting through Flex.AsBool.
            configINI.WriteKey("Config", "AllowCutscenes", allowCutscenes ? "1" : "0");
            configINI.WriteKey("Config", "AllowMusic", allowMusic ? "1" : "0");
            configINI.WriteKey("Config", "DebugGUI", debugGUI ? "1" : "0");

            // Network goes down before audio cleanup and before JKInitialized is cleared, so
            // nothing after this point runs with a live connection.
            Net.Shutdown();

            Audio.CleanupAllSounds();

            JKInitialized = false;
            worldRenderer1.Invalidate();

            // Emptied so the next InitJK can refill the list without duplicate rows.
            episodeList.Items.Clear();
        }

        /// <summary>
        /// Initialises the engine for a game folder, or re-initialises it. Every exception is
        /// caught, logged and the form made visible again, and the finally block always re-enables
        /// the path button, so a failed init leaves the window usable.
        /// </summary>
        public void InitJK(string jkpath)
        {
            // Tears down any previous session first; on the first run JKInitialized is false, so
            // this returns at once.
            ShutdownJK();

            // Start fresh.
            Resource.GOBs.Clear();
            // Both search lists are emptied so directories and GOBs from an earlier path or mode
            // cannot answer lookups for the new one.
            Resource.Directories.Clear();
            JKInitialized = false;
            worldRenderer1.Invalidate();

            // Disabled for the duration of init. Only browseJKPath is re-enabled in finally; the
            // mouse box is re-enabled only on success, and the music box only if music.cd is also
            // present.
            mouseInvertCheckbox.Enabled = false;
            allowMusicCheckbox.Enabled = false;
            browseJKPath.Enabled = false;

            try
            {
                // An empty or missing path ends here with JKInitialized still false. The finally
                // block still runs, so the user can browse for a new path.
                if (String.IsNullOrEmpty(jkpath) || !Directory.Exists(jkpath))
                {
                    return;
                }

                //
                // Command line.
                //
                string jkRootPathOverride = null;
                // Starts at 1 because element 0 of GetCommandLineArgs is the program path, which
                // is used later to find the executable's folder.
                int scanParam = 1;
                bool launchGiveEverything = false;
                bool launchHost = false;
                string remoteIp = null;
                // Captured before the switches are parsed, so a -connect value without a port uses
                // the port in effect before any -p2pport switch.
                int remotePort = Net.P2PPort;
                int autoNetDebugLaunch = 0;
                string[] cmdParts = System.Environment.GetCommandLineArgs();
                for (int i = 0; i < cmdParts.Length; i++)
                    cmdParts[i] = cmdParts[i].Trim('"');
                while (scanParam < cmdParts.Length)
                {
                    // Switches are lower-cased, so they match in any case; unknown switches are
                    // skipped. Switches that take a value consume the next argument through
                    // scanParam++.
                    string param = cmdParts[scanParam++].ToLowerInvariant();
                    switch (param)
                    {
                        case "-path":
                            {
                                jkRootPathOverride = cmdParts[scanParam++];
                                break;
                            }

                        case "-p2pport":
                            {
                                // Changes the shared P2P port before Net.Initialize below, and
                                // also the base for the +10 port used by -autonetdebug.
                                Net.P2PPort = int.Parse(cmdParts[scanParam++]);
                                break;
                            }

                        case "-connect":
                            {
                                // Splits on ':'. For "host:4000" the ip becomes "host" and the
                                // port 4000; with no colon the port stays at the default captured
                                // above.
                                string[] p = cmdParts[scanParam++].Split(':');
                                remoteIp = p[0];
                                if (p.Length > 1)
                                    remotePort = int.Parse(p[1]);
                                break;
                            }

                        case "-host":
                            {
                                launchHost = true;
                                break;
                            }

                        case "-neo":
                            {
                                neo.Checked = true;
                                break;
                            }

                        case "-giveeverything":
                            {
                                launchGiveEverything = true;
                                break;
                            }

                        case "-autonetdebug":
                            {
                                // A value of exactly "host" selects mode 1 (host and spawn a
                                // joining child); any other value selects mode 2 (spawn a hosting
                                // child and join it).
                                autoNetDebugLaunch = cmdParts[scanParam++] == "host" ? 1 : 2;
                                break;
                            }

                        case "-nodump":
                            {
                                Program.DumpDebug = false;
                                break;
                            }
                    }
                }

                // Non-null only when a valid -path override was given; that alone selects the
                // direct-load branch further down instead of building the episode list.
                string jkPath = null;
                if (!String.IsNullOrEmpty(jkRootPathOverride))
                {
                    if (!Directory.Exists(jkRootPathOverride))
                    {
                        // A bad override is only logged; init carries on with the normal path and
                        // the episode list.
                        Log.Error("Provided path \"" + jkRootPathOverride + "\" doesn't exist bro");
                    }
                    else
                    {
                        jkPath = jkRootPathOverride;

                        // Search everywhere!
                        Resource.AddDirectory(jkRootPathOverride, true);

                        // Common to JK/FL, but might not exist.
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "3do"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "3do\\key"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "3do\\mat"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "cog"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "jkl"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "mat"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "misc"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "misc\\ai"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "misc\\cmp"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "misc\\par"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "misc\\pup"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "misc\\snd"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "cog\\spr"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "sound"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "ui"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "ui\\bm"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "ui\\sft"), false);
                        Resource.AddDirectory(Path.Combine(jkRootPathOverride, "voice"), false);
                        // Turns off the startup sound test and the one-second closing sound wait
                        // for override sessions.
                        Program.LaunchSounds = false;
                    }
                }

                // The normal game folder and its COG and Resource subfolders are added in every
                // case, after any override folders.
                Resource.AddDirectory(jkpath, true);
                Resource.AddDirectory(Path.Combine(jkpath, "COG"), true);
                Resource.AddDirectory(Path.Combine(jkpath, "Resource"), true);
                Resource.AddDirectory(Path.Combine(jkpath, "Resource\\COG"), true);
                Resource.AddEpisodeDirectory(Path.Combine(jkpath, "Episode"));

                // JK.MOTS, driven by the mots checkbox, picks which pair of resource archives is
                // loaded and, later, which extension the episode scan looks for.
                if (JK.MOTS)
                {
                    // These are what FL uses to load MOTS
                    Resource.AddGOB("jkmres.goo", false);
                    Resource.AddGOB("jkmsndlo.goo", false);
                }
                else
                {
                    // Always relevant to FL GOB loader.
                    Resource.AddGOB("res2.gob", false);
                    Resource.AddGOB("res1hi.gob", false);
                }

                // GUI renders from res gobs, so init it now
                GUIResource.Initialize();

                // Runs after the GOBs and GUI resources are registered, so anything it needs is
                // already reachable through the Resource lookups.
                JK.InitPlayerConfigs(jkpath);

                //
                // Dump UI fonts.
                //
                if (Program.DumpDebug)
                {
                    // The null check lets the dump be skipped when no GOB with this name was
                    // registered above.
                    GOB gob = Resource.GetGOB("res1hi.gob");
                    if (gob != null)
                    {
                        foreach (string n in gob)
                        {
                            if (n.StartsWith("ui\\bm\\", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string path = "c:\\valvilio\\tmp\\ui";
                                Directory.CreateDirectory(path);
                                BMImage bmi = new BMImage(Path.GetFileName(n), gob[n]);
                                for (int i = 0; i < bmi.Bitmaps.Count; i++)
                                {
                                    Bitmap b = bmi.Bitmaps[i];
                                    // One .bmp per bitmap inside each BM file, numbered by index:
                                    // a ui\bm entry holding three bitmaps is saved as name.0.bmp,
                                    // name.1.bmp and name.2.bmp.
                                    b.Save(Path.Combine(path, Path.GetFileNameWithoutExtension(n) + "." + i.ToString() + ".bmp"));
                                }
                            }
                        }
                    }
                }

                //
                // Dump COG scripts
                //
                if (Program.DumpDebug)
                {
                    // Every .dat entry in every registered GOB is copied as text under its bare
                    // file name, so same-named entries in later GOBs overwrite earlier ones.
                    foreach (GOB gob in Resource.GOBs)
                        foreach (string p in gob)
                        {
                            if (p.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase))
                            {
                                using (StreamReader sr = new StreamReader(gob[p]))
                                {
                                    File.WriteAllText("c:\\valvilio\\tmp\\" + Path.GetFileName(p), sr.ReadToEnd());
                                }
                            }
                        }
                }

                //
                // Debug sounds.
                //
                if (Program.LaunchSounds)
                {
                    // This lookup is the check that the path really holds game data; if it fails,
                    // init stops before Net.Initialize and JKInitialized stays false.
                    Audio.Sound testSound = Audio.GetSound("activate02.wav");
                    if (testSound == null)
                    {
                        Log.Error("JK Path is bad, can't find audio resource");
                        return;
                    }
                    Audio.PlaySound(testSound, false);
                }


                // Networking starts with the name typed in the Network tab at this moment; editing
                // the box afterwards does not affect this call.
                Net.Initialize(Program.MainForm.playerName.Text);

                // From here on ShutdownJK will do real work on the next close or re-init.
                JKInitialized = true;
                worldRenderer1.Invalidate();
                mouseInvertCheckbox.Enabled = true;
                // The music box is only enabled when music.cd exists in the current working
                // directory, matching the check in Main_Load.
                if (File.Exists("music.cd"))
                    allowMusicCheckbox.Enabled = true;

                {
                    //
                    // EPISODE STUFF
                    //
                    // With a path override, the first jkl found in its jkl folder
                    // is loaded directly. Otherwise the GOBs in the Episode folder
                    // are scanned and one selectable item is added per level.
                    //

                    if (!String.IsNullOrEmpty(jkPath))
                    {
                        //
                        // Episode 1
                        //
                        string jklPath = Path.Combine(jkPath, "jkl");
                        if (Directory.Exists(jklPath))
                        {
                            // Only the first match is loaded, in whatever order the file system
                            // returns them; the rest are ignored.
                            string[] episode1Levels = Directory.GetFiles(jklPath, "*.jkl");
                            if (episode1Levels.Length > 0)
                            {
                                //
                                // Figure out the episode's level type from
                                // episode.jk, if there is one.
                                //
                                Episode.EpisodeType et = Episode.EpisodeType.JediTraining;
                                Stream binStream = Resource.GetFile("episode.jk");
                                if (binStream != null)
                                {
                                    Episode epData1 = new Episode(binStream);
                                    et = epData1.Type;
                                }

                                // The renderer is stopped here and LoadLevel also shuts down and
                                // re-inits worldRenderer1 before loading.
                                Game.WorldRenderer.Shutdown();
                                // A null GOB skips the mod patch lookup in LoadLevel.
                                Program.MainForm.LoadLevel(null, episode1Levels[0], et);

                                // Runs after the level load so a local player exists; the handler
                                // itself returns when there is none.
                                if (launchGiveEverything)
                                    Program.MainForm.cheatGiveEverything_Click(Program.MainForm.cheatGiveEverything, new EventArgs());


                                // Either process name matches; null means neither is running,
                                // which takes the else branch and only logs.
                                HaxJED = MemHaxer.CreateFromProcessName(new string[] { "jed", "zed" });
                                if (HaxJED != null)
                                {
                                    // Each pass either accepts the stored address and breaks,
                                    // breaks on a stored or new refusal, or runs the calibration
                                    // dialog and loops to validate the new address. Because the
                                    // process id is saved before the dialog, the next pass always
                                    // takes the stored-address path.
                                    while (true)
                                    {
                                        // A stored id that differs from the running process means
                                        // the saved address belongs to an older instance, so
                                        // calibration runs again.
                                        UInt32 lastJEDPid = UInt32.Parse(configINI.GetKeyString("Development", "JEDProcessId", "0"));
                                        if (lastJEDPid == HaxJED.ID)
                                        {
                                            // Have a position already.
                                            JEDXOffset = UInt64.Parse(configINI.GetKeyString("Development", "JEDCamXOffset", "0"));
                                            if (JEDXOffset != 0)
                                            {
                                                if (JEDXOffset == 123)
                                                    break; // user doesn't want to bother

                                                double px = HaxJED.ReadDouble(JEDXOffset + 0);
                                                double py = HaxJED.ReadDouble(JEDXOffset + 8);
                                                double pz = HaxJED.ReadDouble(JEDXOffset + 16);
                                                double horz = HaxJED.ReadDouble(JEDXOffset + 24);
                                                double vert = HaxJED.ReadDouble(JEDXOffset + 32);
                                                // Plausibility check on the raw doubles: each
                                                // coordinate must be under 10000 in magnitude. A
                                                // wrong address that reads, say, 1e300 fails, logs a
                                                // warning and falls through to recalibration.
                                                if (Math.Abs(px) < 10000 && Math.Abs(py) < 10000 && Math.Abs(pz) < 10000)
                                                {
                                                    Log.Info("Teleporting player to 3d preview orientation from " + HaxJED.Name.ToUpper());
                                                    Game.LocalPlayer.Teleport(new Vec3(px, py, pz));
                                                    // +32 drives yaw and +24 drives head pitch, both
                                                    // negated; ShutdownJK writes them back the same way.
                                                    Game.LocalPlayer.Orientation.yaw = -vert;
                                                    Game.LocalPlayer.HeadPitch = -horz;

                                                    UpdateThatJEDBitchOnExit = true;
                                                    break;
                                                }
                                                Log.Warning("Out of range values for 3d preview orientation from " + HaxJED.Name.ToUpper());
                                            }
                                        }

                                        // New process! Recalibrate
                                        this.Visible = false;
                                        Calibrate3DPreviewCapture cal = new Calibrate3DPreviewCapture(HaxJED);
                                        configINI.WriteKey("Development", "JEDProcessId", HaxJED.ID.ToString());
                                        if (cal.ShowDialog() != DialogResult.OK)
                                        {
                                            // Cancelling stores 123, so later runs against the
                                            // same process skip calibration without asking.
                                            configINI.WriteKey("Development", "JEDCamXOffset", "123");
                                            break;
                                        }

                                        UInt64 newCalibration = cal.Offset;
                                        configINI.WriteKey("Development", "JEDCamXOffset", newCalibration.ToString());
                                    }
                                }
                                else
                                {
                                    Log.Info("Could not find JED/ZED process to pull 3d preview orientation");
                                }

                                this.Visible = true;
                                // Direct-load mode ends init here: no episode list is built and
                                // the -connect, -host and -autonetdebug switches are not acted on.
                                return;
                            }
                        }
                    }

                    //
                    // Episodes 2 through 4+
                    //
                    // Scan for GOBs in Episode folder.
                    //
                    string[] gobs = System.IO.Directory.GetFiles(Resource.EpisodeDir, JK.MOTS ? "*.goo" : "*.gob");
                    foreach (var gob in gobs)
                    {
                        // Each GOB is opened only to read its listing; it is not added to Resource
                        // here.
                        GOB g = new GOB(gob);

                        //
                        // Episode metadata is cached here for the level selection list.
                        //
                        Episode ep = null;
                        Stream epManifestStream = g["episode.jk"];
                        if (epManifestStream != null)
                            ep = new Episode(epManifestStream);
                        if (ep == null)
                        {
                            //
                            // These GOB files have no episode.jk, so
                            // we create one out of thin air from the
                            // jkls the GOB contains.
                            //
                            List<String> jkls = new List<string>();
                            foreach (string f in g)
                            {
                                // static.jkl is left out because LoadLevel loads it separately as
                                // the shared base for every level.
                                if (f.EndsWith(".jkl", StringComparison.InvariantCultureIgnoreCase) && !Path.GetFileName(f).Equals("static.jkl", StringComparison.InvariantCultureIgnoreCase))
                                    jkls.Add(f);
                            }
                            if (jkls.Count == 0)
                                continue;
                            Log.Warning("GOB " + Path.GetFileName(g.Path) + " contains JKLs but no episode.jk;  constructing one");
                            // The made-up episode is titled after the GOB file name. Each jkl
                            // becomes a Level entry with no CD song, no power points and both
                            // gotos at -1.
                            ep = new Episode(Path.GetFileNameWithoutExtension(g.Path), Episode.EpisodeType.JediTraining);
                            foreach (string f in jkls)
                            {
                                Episode.Entry ent = new Episode.Entry();
                                ent.CDSong = 0;
                                ent.Type = Episode.EntryType.Level;
                                // Level is the file's position in the list: the second jkl found
                                // gets 1.
                                ent.Level = jkls.IndexOf(f);
                                ent.File = Path.GetFileName(f);
                                ent.LightPow = 0;
                                ent.DarkPow = 0;
                                ent.GotoA = -1;
                                ent.GotoB = -1;
                                ep.Entries.Add(ent);
                            }
                        }

                        //
                        // If present, cogstrings.uni can contain the real/correct
                        // names for the levels. Need to use that a a replacement
                        // for the JKL filenames.
                        //
                        UNI cugNames = null;
                        Stream uniNamesStream = g["misc\\cogstrings.uni"];
                        if (uniNamesStream != null)
                            cugNames = new UNI("cogstrings.uni", uniNamesStream);

                        // One list row per Level entry; the key used to look up the display name
                        // is the entry's file name without extension, so "level2.jkl" is looked up
                        // as "level2".
                        foreach (var e in ep.Entries)
                        {
                            // Entries whose Type is not Level get no row.
                            if ((e.Type != Episode.EntryType.Level))
                                continue;

                            // Replace level filename with cog string names (pretty name = cog string name)
                            string niceName;
                            if (cugNames != null)
                                niceName = cugNames.Get(Path.GetFileNameWithoutExtension(e.File));
                            else
                                niceName = e.File;

                            // The choice keeps the full GOB path, but the click handler sends only
                            // its file name to peers.
                            EpisodeChoice ec = new EpisodeChoice();
                            ec.EpisodeType = ep.Type;
                            ec.GOBFilename = gob;
                            ec.EpisodeEntry = e;

                            // Row columns follow the header order: GOB file name, episode title,
                            // level name.
                            ListViewItem lvi = new ListViewItem(Path.GetFileName(gob));
                            lvi.Tag = ec;
                            lvi.SubItems.Add(ep.Title);
                            lvi.SubItems.Add(niceName);
                            episodeList.Items.Add(lvi);
                        }
                    }

                    if (autoNetDebugLaunch != 0)
                    {
                        // Mode 1 hosts and starts a second copy on port+10 that connects back.
                        // Mode 2 starts a copy hosting on port+10 and then joins it. With P2PPort
                        // 5000 the child listens on 5010. Each child gets -nodump.
                        if (autoNetDebugLaunch == 1)
                        {
                            // HOST
                            Net.Host();
                            // The child executable is found next to this one by a fixed file name,
                            // using the path from argument 0.
                            String p = Path.Combine(Path.GetDirectoryName(cmdParts[0]), "Valvilio.exe");
                            System.Diagnostics.Process.Start(p, "-p2pport " + (Net.P2PPort + 10) + " -connect 127.0.0.1:" + Net.P2PPort + " -nodump");
                        }
                        else
                        {
                            // JOIN
                            String p = Path.Combine(Path.GetDirectoryName(cmdParts[0]), "Valvilio.exe");
                            System.Diagnostics.Process.Start(p, "-p2pport " + (Net.P2PPort + 10) + " -host -nodump");
                            // Blocks the UI thread for two seconds to give the child time to start
                            // hosting before connecting to it.
                            Thread.Sleep(2000);
                            Net.Connect("127.0.0.1", Net.P2PPort + 10);
                        }
                    }
                    else if (!String.IsNullOrEmpty(remoteIp))
                        Net.Connect(remoteIp, remotePort);
                    else if (launchHost)
                        Net.Host();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. Visibility is restored because the calibration
                // branch may have hidden the form before the throw.
                Log.Error("JK initialization failed: " + ex.Message);
                this.Visible = true;
            }
            finally
            {
                browseJKPath.Enabled = true;
                // Forces a repaint so the re-enabled button shows at once, even while the caller
                // keeps the UI thread busy.
                Update();
            }
        }

        /// <summary>
        /// Runs once when the form loads. It sets up input and reads saved settings, with defaults
        /// of mouse inverted, cutscenes on, music on and debug GUI off.
        /// </summary>
        private void Main_Load(object sender, EventArgs e)
        {
            Input.Init();

            // Any stored value other than exactly "0" counts as inverted; the other settings go
            // through Flex.AsBool instead.
            mouseInverted = configINI.GetKeyString("Config", "MouseInverted", "1") != "0";
            allowCutscenes = new Flex(configINI.GetKeyString("config", "AllowCutscenes", "1")).AsBool;
            allowMusic = new Flex(configINI.GetKeyString("config", "AllowMusic", "1")).AsBool;
            debugGUI = new Flex(configINI.GetKeyString("config", "DebugGUI", "0")).AsBool;

            if (Program.DumpDebug)
                Directory.CreateDirectory("c:\\valvilio\\tmp");

            // While this flag is set, the CheckedChanged handlers return early, so the Checked
            // assignments below do not write back into the fields.
            startingup = true;
            debugGUICheckbox.Checked = debugGUI;
            mouseInvertCheckbox.Checked = mouseInverted;
            allowCutscenes = false;
            // Without music.cd in the working directory, music is forced off and the box is
            // disabled, whatever the saved setting; InitJK re-checks the same file.
            if (!File.Exists("music.cd"))
            {
                allowMusic = false;
                allowMusicCheckbox.Checked = false;
                allowMusicCheckbox.Enabled = false;
            }
            else
            {
                allowMusicCheckbox.Enabled = true;
                allowMusicCheckbox.Checked = allowMusic;
            }
            startingup = false;
        }

        /// <summary>
        /// Appends to the network message list, keeping it short. It removes oldest items while
        /// there are more than 100, then adds one, so the list peaks at 101: with 101 items one is
        /// removed, then the add brings it back to 101.
        /// </summary>
        public void NetMsg(String msg)
        {
            while (netmsgLog.Items.Count > 100)
                netmsgLog.Items.RemoveAt(0);
            netmsgLog.Items.Add(msg);
            // Repaints the list at once instead of waiting for the message loop.
            netmsgLog.Update();
        }

        /// <summary>
        /// Loads a level from an already-registered resource set. It registers any known mod patch
        /// GOBs, resets the renderer, reads templates, inventory and static.jkl, then builds the
        /// level JKL and hands it to the renderer. The finally block always clears loadingLevel,
        /// including on an early return.
        /// </summary>
        public void LoadLevel(GOB gob, string jklfile, Episode.EpisodeType episodeType)
        {
            loadingLevel = true;
            worldRenderer1.Invalidate();
            // Invalidate plus Update repaints at once, before the blocking work below starts.
            worldRenderer1.Update();

            try
            {
                // Play loading ambience
                Audio.Channel lavaChannel = null;
                if (Program.LaunchSounds)
                    lavaChannel = Audio.PlaySound("00techamb04.wav", false, true, false);

                // Set before anything is parsed, so code run during the load sees the new episode
                // type.
                Game.GameType = episodeType;

                //
                // Some mod episodes need their patch GOBs loaded before the rest of the
                // episode. This builds the list of GOBs we should try to load.
                //
                List<String> modsNeeded = new List<string>();
                // Patch GOBs are chosen by exact (case-insensitive) file name of the episode GOB,
                // or by the "AJD3" prefix; a null GOB, as in direct-load mode, adds none.
                if (gob != null)
                {
                    string goName = Path.GetFileName(gob.Path);
                    if (goName.Equals("A Jedi's Discovery.gob", StringComparison.InvariantCultureIgnoreCase))
                        modsNeeded.Add("Obi Wan1 (this is the patch).gob");
                    if (goName.Equals("A Jedi's Discovery2.gob", StringComparison.InvariantCultureIgnoreCase))
                        modsNeeded.Add("AJD2.gob");
                    if (goName.StartsWith("AJD3", StringComparison.InvariantCultureIgnoreCase))
                        modsNeeded.Add("AJD3(patch).gob");
                    if (goName.Equals("shelva.gob", StringComparison.InvariantCultureIgnoreCase))
                        modsNeeded.Add("shelvapatch10.gob");
                    if (goName.Equals("baronrpg.gob", StringComparison.InvariantCultureIgnoreCase))
                        modsNeeded.Add("rpgcode.gob");
                    if (goName.Equals("Leia.gob", StringComparison.InvariantCultureIgnoreCase))
                        modsNeeded.Add("Leiaxtra.gob");
                }
                foreach (string modGobName in modsNeeded)
                {
                    // these GOBs may not be present or necessary
                    GOB modGob = Resource.AddGOB(modGobName, false);
                    if (modGob == null)
                    {
                        Log.Warning("Wanted to auto-load patch " + modGobName + " but it couldn't be found");
                        continue;
                    }
                    Log.Info("Auto-loaded patch " + modGobName);
                }


                worldRenderer1.Shutdown();
                // A fresh renderer state is set up before any level data is created for it.
                worldRenderer1.Init();

                Stream jklStream = Resource.GetFile(jklfile);
                if (jklStream == null)
                {
                    Log.Error("Bad jkl stream");
                    // A missing level file ends the load here; the finally block still clears
                    // loadingLevel.
                    return;
                }

                // Thing templates
                JK.InitTemplates();

                Stream invStream = Resource.GetFile("items.dat");
                if (invStream == null)
                {
                    Log.Error("Can't find items.dat; substituting dummy/default inventory bins");
                }
                // Built even when items.dat is missing (null stream), matching the logged promise
                // of default bins.
                InventoryBinSet invBinSet = new InventoryBinSet(invStream);

                JKL staticJkl = null;
                Stream staticJklStream = Resource.GetFile("static.jkl");
                if (staticJklStream != null)
                    staticJkl = new JKL("static.jkl", staticJklStream, invBinSet, worldRenderer1.renderer, null);

                JKL jkl = new JKL(jklfile, jklStream, invBinSet, worldRenderer1.renderer, staticJkl);
                worldRenderer1.Load(jkl);

                if (lavaChannel != null)
                {
                    lavaChannel.Stop();
                    lavaChannel = null;
                }
            }
            finally
            {
                loadingLevel = false;
                worldRenderer1.Invalidate();
                worldRenderer1.Update();
            }
        }

        /// <summary>
        /// Rebuilds the player list from Net.Peers, one line per peer as "name thingId address";
        /// BeginUpdate/EndUpdate hold redraws until the rebuild is done.
        /// </summary>
        public void RefreshPlayersList()
        {
            playerList.BeginUpdate();
            playerList.Items.Clear();
            foreach (Net.Peer p in Net.Peers)
                playerList.Items.Add(p.PlayerName + " " + p.PlayerThingId.ToString() + " " + p.ipaddress);
            playerList.EndUpdate();
        }


        private void browseJKPath_Click(object sender, EventArgs e)
        {
            //
            // Browse to new path
            //
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "Select JK install path.";
            fbd.ShowNewFolderButton = false;
            if (fbd.ShowDialog() != DialogResult.OK)
                return;

            // The new path goes to config first and the parameterless InitJK reads it back, so the
            // config file holds the chosen path.
            configINI.WriteKey("Config", "JKPath", fbd.SelectedPath);

            InitJK();
        }

        private void mouseInvertCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (startingup)
                return;
            // Ignored during Main_Load; otherwise the value goes straight into the renderer
            // through the mouseInverted proxy.
            mouseInverted = (sender as CheckBox).Checked;
        }

        private void allowCutscenesCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (startingup)
                return;
            allowCutscenes = (sender as CheckBox).Checked;
        }

        private void allowMusicCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (startingup)
                return;
            allowMusic = (sender as CheckBox).Checked;
            // Turning music off stops the current song at once; turning it on starts nothing here.
            if (allowMusic == false)
                Audio.StopSong();
        }

        private void connectButton_Click(object sender, EventArgs e)
        {
            NetMsg("Connecting to " + remoteIp.Text);
            // Uses the address and port typed in the Network tab, and the port is parsed as a
            // decimal integer.
            Net.Connect(remoteIp.Text, int.Parse(remotePort.Text));
        }

        private void hostButton_Click(object sender, EventArgs e)
        {
            NetMsg("Hosting");
            Net.Host();
        }

        private void episodeList_MouseClick(object sender, MouseEventArgs e)
        {
            // Hit-tests the click position; a click on empty space, or on a row without an
            // EpisodeChoice tag, does nothing.
            ListViewItem lvi = episodeList.GetItemAt(e.X, e.Y);
            if (lvi == null)
                return;
            EpisodeChoice ec = lvi.Tag as EpisodeChoice;
            if (ec == null)
                return;

            // Send new episode/level to all
            Net.Broadcast(new Net.MsgLoadLevel(Net.LocalPeer, Path.GetFileName(ec.GOBFilename), ec.EpisodeEntry.File, ec.EpisodeType), true);
        }

        private void renderMarkCam_Click(object sender, EventArgs e)
        {
            worldRenderer1.MarkCamera();
        }

        private void renderClearCam_Click(object sender, EventArgs e)
        {
            worldRenderer1.ClearMarkedCamera();
        }

        private void transformBobaFett_Click(object sender, EventArgs e)
        {
            Game.LocalPlayer.TransformIntoPlayer("kyh4.3do", "kybobafett.snd");
        }

        private void transformMynok_Click(object sender, EventArgs e)
        {
            Game.LocalPlayer.TransformInto("mynok");
        }

        private void transformSentry_Click(object sender, EventArgs e)
        {
            Game.LocalPlayer.TransformInto("robotsentry");
        }

        private void transformRandom_Click(object sender, EventArgs e)
        {
            Game.LocalPlayer.TransformInto(JK.GetRandomActorTemplate().Name);
        }

        private void fieldOfViewSlider_ValueChanged(object sender, EventArgs e)
        {
            // Shows the slider value in degrees: at 70 the label reads "Field of View: 70°".
            fieldOfViewLabel.Text = "Field of View: " + (sender as TrackBar).Value.ToString() + "°";
        }

        private void fieldOfViewDefault_Click(object sender, EventArgs e)
        {
            // Assigning Value raises ValueChanged only when the value actually changes; the label
            // is already correct otherwise.
            fieldOfViewSlider.Value = 70;
        }

        private void transformBossk_Click(object sender, EventArgs e)
        {
            Game.LocalPlayer.TransformInto("bosskrld");
        }

        private void funAIMark_Click(object sender, EventArgs e)
        {
            // Uses whatever the renderer currently highlights; nothing is marked unless that is an
            // Actor with a Brain.
            JKL.RaycastResult rhit = Game.Renderer.HighlightRaycastResult;
            if (rhit == null)
                return;
            if (rhit.Thing == null)
                return;
            Actor a = rhit.Thing as Actor;
            if ((a == null) || (a.Brain == null))
                return;
            markAI = a;
        }

        private void aiMove_Click(object sender, EventArgs e)
        {
            if (markAI == null)
                return;
            JKL.RaycastResult rhit = Game.Renderer.HighlightRaycastResult;
            if (rhit == null)
                return;
            // The marked actor is sent to the highlighted hit point.
            markAI.Brain.SetMoveTarget(rhit.IntersectionPoint, true);
        }

        private void aiAttack_Click(object sender, EventArgs e)
        {
            if (markAI == null)
                return;
            JKL.RaycastResult rhit = Game.Renderer.HighlightRaycastResult;
            if (rhit == null)
                return;
            if (rhit.Thing == null)
                return;
            // Any highlighted Thing becomes the attack target, not only actors.
            markAI.Brain.SetAttackTarget(rhit.Thing);
        }

        private void debugGUICheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // No startingup guard, so the Checked assignment in Main_Load writes the same loaded
            // value back.
            debugGUI = (sender as CheckBox).Checked;
        }

        private void recordButton_Click(object sender, EventArgs e)
        {
            // Toggles recording. Stopping enables the playback controls, rewinds the trackbar to 0
            // and sets its range to the recorded frame count. Starting clears any earlier
            // recording first.
            if (Game.IsRecording)
            {
                recordButton.Text = "Record";
                Game.StopRecording();
                clearButton.Enabled = true;

                recordTrackBar.Enabled = true;
                recordTrackBar.Value = 0;
                recordTrackBar.Maximum = Game.NumRecordedFrames;
                recordStepBack.Enabled = true;
                recordStepForward.Enabled = true;
                recordPlayButton.Enabled = true;

                // Trigger re-render
                recordTrackBar_ValueChanged(recordTrackBar, new EventArgs());

                // Ghost camera starts at the player's position and aim
                Game.WorldRenderer.ghostCamPos = Game.LocalPlayer.Position;
                Game.WorldRenderer.ghostCamOrient = Game.LocalPlayer.AimOrientation;
            }
            else
            {
                recordButton.Text = "Stop";
                ClearRecording();
                Game.StartRecording();
            }
        }

        /// <summary>
        /// Resets the recorder and the playback controls; the trackbar goes back to the 0–100 range
        /// used before anything is recorded.
        /// </summary>
        private void ClearRecording()
        {
            Game.ClearRecording();

            recordTrackBar.Value = 0;
            recordTrackBar.Maximum = 100;
            recordedFramesLabel.Text = "-no frames-";

            clearButton.Enabled = false;

            recordTrackBar.Enabled = false;
            recordStepBack.Enabled = false;
            recordStepForward.Enabled = false;
            recordPlayButton.Enabled = false;
            recordPlayButton.Text = "Play";
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            ClearRecording();
        }

        private void recordTrackBar_ValueChanged(object sender, EventArgs e)
        {
            // Shows position, frame count, size in MB and length: value 50 of 200 with 3,145,728
            // bytes over 12.34 seconds reads "50/200 (3.0mb, 12.3sec)".
            recordedFramesLabel.Text = recordTrackBar.Value.ToString() + "/" + recordTrackBar.Maximum.ToString() + " (" + ((double)Game.RecordedBytes / 1024.0 / 1024.0).ToString("#0.0") + "mb, " + Game.RecordedTime.ToString("#0.0") + "sec)";
        }

        private void recordStepBack_Click(object sender, EventArgs e)
        {
            // Clamped at 0; the trackbar's ValueChanged handler refreshes the label.
            recordTrackBar.Value = Math.Max(0, recordTrackBar.Value - 1);
        }

        private void recordStepForward_Click(object sender, EventArgs e)
        {
            // Clamped to Maximum - 1, so with 200 frames stepping forward stops at 199.
            recordTrackBar.Value = Math.Min(recordTrackBar.Maximum - 1, recordTrackBar.Value + 1);
        }

        private void recordPlayButton_Click(object sender, EventArgs e)
        {
            // Play and Stop only flip Game.IsAutoPlaying and the button text.
            if (Game.IsAutoPlaying)
            {
                recordPlayButton.Text = "Play";
                Game.IsAutoPlaying = false;
            }
            else
            {
                recordPlayButton.Text = "Stop";
                Game.IsAutoPlaying = true;
            }
        }

        private void destroyEverythingExceptPlayer_Click(object sender, EventArgs e)
        {
            // Calls Destroy on every thing in the level except the local player.
            foreach (Thing t in Game.Level.Things)
                if (t != Game.LocalPlayer)
                    t.Destroy();
        }

        /// <summary>
        /// Carried in each episode row's Tag so the click handler knows which GOB, entry and
        /// episode type the row stands for.
        /// </summary>
        public class EpisodeChoice
        {
            public string GOBFilename;
            public Episode.EpisodeType EpisodeType;
            public Episode.Entry EpisodeEntry;
        }

        /// <summary>
        /// Makes every inventory bin available and passes ChangeInv that bin's full maximum. It
        /// does nothing without a local player, and in MOTS mode bin 93 is set to 0 and skipped.
        /// </summary>
        private void cheatGiveEverything_Click(object sender, EventArgs e)
        {
            if (Game.LocalPlayer == null)
                return;

            foreach (InventoryBin b in Game.LocalPlayer.Inventory)
            {
                Flex invId = new Flex(b.ID);

                if (JK.MOTS && b.ID == 93)
                {
                    Game.LocalPlayer.SetInventory(invId, new Flex(0));
                    continue;
                }

                double invMax = Game.LocalPlayer.GetInventoryMax(invId).AsDouble;

                Game.LocalPlayer.SetInventoryAvailable(invId, Flex.True);
                Game.LocalPlayer.ChangeInv(invId, new Flex(invMax));
            }
        }


        /// <summary>
        /// Attached to both cheat checkboxes; the renderer reads their current state itself.
        /// </summary>
        private void updatecheats(object sender, EventArgs e)
        {
            Game.WorldRenderer.UpdatePlayerCheats();
        }

        /// <summary>
        /// The timer is enabled at design time with a 1 ms interval, so the first tick comes right
        /// after the message loop starts. Stopping it before InitJK matters because InitJK can open
        /// modal dialogs that keep pumping messages and would fire the tick again.
        /// </summary>
        private void initialLaunch_Tick(object sender, EventArgs e)
        {
            WaitingForInitialInit = false;
            worldRenderer1.Invalidate();
            initialLaunch.Stop();
            InitJK();
        }

        /// <summary>
        /// Reads the saved path; with no JKPath key the empty default makes InitJK return early.
        /// </summary>
        public void InitJK()
        {
            string jkpath = configINI.GetKeyString("Config", "JKPath", String.Empty);
            InitJK(jkpath);
        }

        private void antialiasingDefault_Click(object sender, EventArgs e)
        {
            // 2 is the design-time value, which the label shows as 4x.
            antialiasingSlider.Value = 2;
        }

        private void antialiasingSlider_ValueChanged(object sender, EventArgs e)
        {
            int v = (sender as TrackBar).Value;
            if (v == 0)
                antialiasingLabel.Text = "Antialiasing: off";
            else
                antialiasingLabel.Text = "Antialiasing: " + ((int)Math.Pow(2, v)).ToString() + "x";
        }

        private void gpuMipmaps_CheckedChanged(object sender, EventArgs e)
        {
            // Drops all renderer textures so none made under the old setting remain; before a
            // renderer exists this does nothing.
            if (Game.Renderer != null)
                Game.Renderer.DeleteAllTextures();
        }

        private void textureUpscale_CheckedChanged(object sender, EventArgs e)
        {
            if (Game.Renderer != null)
                Game.Renderer.DeleteAllTextures();
        }

        private void engineStatusTimer_Tick(object sender, EventArgs e)
        {
            Rectangle showArea = engineStatus.ClientRectangle;
            // The refresh, every 750 ms, is skipped while the pointer is over the list.
            if (showArea.Contains(engineStatus.PointToClient(Control.MousePosition)))
                return;

            engineStatus.BeginUpdate();
            engineStatus.Items.Clear();
            engineStatus.Items.Add("Resource: " + Resource.GOBs.Count.ToString() + " gobs, " + Resource.Directories.Count.ToString()+ " dirs");
            engineStatus.EndUpdate();
        }

        private void mots_CheckedChanged(object sender, EventArgs e)
        {
            // Shuts down before changing JK.MOTS, so teardown happens under the old mode; InitJK's
            // own ShutdownJK call is then a no-op.
            ShutdownJK();
            JK.MOTS = (sender as CheckBox).Checked;
            InitJK();
        }

        private void cogMaxSynchronous_ValueChanged(object sender, EventArgs e)
        {
            int v = (sender as TrackBar).Value;
            String s = "COG Synchronicity: ";
            // Maps the 0–100 slider to a time limit: 0 or less means no limit, 100 or more means 0
            // (single step), and values between give 1/v seconds. The default of 20 gives 0.05 s,
            // labelled "20 fps".
            if (v <= 0)
            {
                s += "Infinite";
                COG.MaxSynchronousTime = double.MaxValue;
            }
            else if (v >= 100)
            {
                s += "Single Step";
                COG.MaxSynchronousTime = 0;
            }
            else
            {
                s += v.ToString() + " fps";
                COG.MaxSynchronousTime = 1.0 / (double)v;
            }
            cogMaxSynchronousLabel.Text = s;
        }

        private void cogSyncDefault_Click(object sender, EventArgs e)
        {
            // Assigning 20 raises ValueChanged, which updates both the label and
            // COG.MaxSynchronousTime.
            cogMaxSynchronous.Value = 20;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Owns the two timers created with it, so disposing the form also disposes them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. Slider values are assigned before their ValueChanged handlers are
        /// attached, which is why the constructor calls three of those handlers by hand.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.mots = new System.Windows.Forms.CheckBox();
            this.episodeList = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.browseJKPath = new System.Windows.Forms.Button();
            this.allowMusicCheckbox = new System.Windows.Forms.CheckBox();
            this.mouseInvertCheckbox = new System.Windows.Forms.CheckBox();
            this.loglist = new System.Windows.Forms.ListBox();
            this.tabPage7 = new System.Windows.Forms.TabPage();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.cheatDumbAI = new System.Windows.Forms.CheckBox();
            this.cheatGiveEverything = new System.Windows.Forms.Button();
            this.cheatMagSealed = new System.Windows.Forms.CheckBox();
            this.cheatInvunerable = new System.Windows.Forms.CheckBox();
            this.aiAttack = new System.Windows.Forms.Button();
            this.aiMove = new System.Windows.Forms.Button();
            this.funAIMark = new System.Windows.Forms.Button();
            this.neo = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.transformBossk = new System.Windows.Forms.Button();
            this.transformPowerups = new System.Windows.Forms.CheckBox();
            this.transformRandom = new System.Windows.Forms.Button();
            this.transformSentry = new System.Windows.Forms.Button();
            this.transformMynok = new System.Windows.Forms.Button();
            this.transformBobaFett = new System.Windows.Forms.Button();
            this.tabPage9 = new System.Windows.Forms.TabPage();
            this.engineStatus = new System.Windows.Forms.ListBox();
            this.destroyEverythingExceptPlayer = new System.Windows.Forms.Button();
            this.physicsDrawDebugInfo = new System.Windows.Forms.CheckBox();
            this.recordedFramesLabel = new System.Windows.Forms.Label();
            this.recordPlayButton = new System.Windows.Forms.Button();
            this.recordStepForward = new System.Windows.Forms.Button();
            this.recordStepBack = new System.Windows.Forms.Button();
            this.recordTrackBar = new System.Windows.Forms.TrackBar();
            this.clearButton = new System.Windows.Forms.Button();
            this.recordButton = new System.Windows.Forms.Button();
            this.engineThingBVHRenderDebug = new System.Windows.Forms.CheckBox();
            this.engineSectorBVHRenderDebug = new System.Windows.Forms.CheckBox();
            this.engineThingBVH = new System.Windows.Forms.CheckBox();
            this.engineRaycastRightClickDebug = new System.Windows.Forms.CheckBox();
            this.debugGUICheckbox = new System.Windows.Forms.CheckBox();
            this.enginePerformanceInfo = new System.Windows.Forms.CheckBox();
            this.engineSectorBVH = new System.Windows.Forms.CheckBox();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.textureUpscale = new System.Windows.Forms.CheckBox();
            this.gpuMipmaps = new System.Windows.Forms.CheckBox();
            this.anisotropicTextures = new System.Windows.Forms.CheckBox();
            this.antialiasingDefault = new System.Windows.Forms.Button();
            this.antialiasingLabel = new System.Windows.Forms.Label();
            this.antialiasingSlider = new System.Windows.Forms.TrackBar();
            this.renderShaders = new System.Windows.Forms.CheckBox();
            this.fieldOfViewDefault = new System.Windows.Forms.Button();
            this.fieldOfViewLabel = new System.Windows.Forms.Label();
            this.fieldOfViewSlider = new System.Windows.Forms.TrackBar();
            this.renderClearCam = new System.Windows.Forms.Button();
            this.renderMarkCam = new System.Windows.Forms.Button();
            this.renderCellAndPortal = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lightingDynamicCoalesce = new System.Windows.Forms.CheckBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.staticLightThingSectorExtra = new System.Windows.Forms.CheckBox();
            this.staticLightThingSelf = new System.Windows.Forms.CheckBox();
            this.staticLightThingSectorAmbient = new System.Windows.Forms.CheckBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.staticLightVertexColored = new System.Windows.Forms.CheckBox();
            this.staticLightVertex = new System.Windows.Forms.CheckBox();
            this.staticLightSurfaceExtra = new System.Windows.Forms.CheckBox();
            this.staticLightSectorExtra = new System.Windows.Forms.CheckBox();
            this.lightingDynamic = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.renderThings = new System.Windows.Forms.CheckBox();
            this.renderBaseGeometry = new System.Windows.Forms.CheckBox();
            this.renderSpecial = new System.Windows.Forms.CheckBox();
            this.renderTranslucentSurfaces = new System.Windows.Forms.CheckBox();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.remotePort = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.playerList = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.playerName = new System.Windows.Forms.TextBox();
            this.hostButton = new System.Windows.Forms.Button();
            this.connectButton = new System.Windows.Forms.Button();
            this.remoteIp = new System.Windows.Forms.TextBox();
            this.netmsgLog = new System.Windows.Forms.ListBox();
            this.initialLaunch = new System.Windows.Forms.Timer(this.components);
            this.engineStatusTimer = new System.Windows.Forms.Timer(this.components);
            this.cogMaxSynchronous = new System.Windows.Forms.TrackBar();
            this.cogMaxSynchronousLabel = new System.Windows.Forms.Label();
            this.worldRenderer1 = new WorldRenderer();
            this.cogSyncDefault = new System.Windows.Forms.Button();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage7.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tabPage9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.recordTrackBar)).BeginInit();
            this.tabPage5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.antialiasingSlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldOfViewSlider)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cogMaxSynchronous)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.worldRenderer1);
            this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
            this.splitContainer1.Size = new System.Drawing.Size(1420, 619);
            this.splitContainer1.SplitterDistance = 978;
            this.splitContainer1.TabIndex = 6;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage7);
            this.tabControl1.Controls.Add(this.tabPage9);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(436, 617);
            this.tabControl1.TabIndex = 6;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.mots);
            this.tabPage1.Controls.Add(this.episodeList);
            this.tabPage1.Controls.Add(this.browseJKPath);
            this.tabPage1.Controls.Add(this.allowMusicCheckbox);
            this.tabPage1.Controls.Add(this.mouseInvertCheckbox);
            this.tabPage1.Controls.Add(this.loglist);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(428, 591);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Main";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // mots
            // 
            this.mots.AutoSize = true;
            this.mots.Location = new System.Drawing.Point(139, 263);
            this.mots.Name = "mots";
            this.mots.Size = new System.Drawing.Size(57, 17);
            this.mots.TabIndex = 11;
            this.mots.Text = "MOTS";
            this.mots.UseVisualStyleBackColor = true;
            this.mots.CheckedChanged += new System.EventHandler(this.mots_CheckedChanged);
            // 
            // episodeList
            // 
            this.episodeList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.episodeList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader1,
            this.columnHeader2});
            this.episodeList.FullRowSelect = true;
            this.episodeList.GridLines = true;
            this.episodeList.Location = new System.Drawing.Point(3, 6);
            this.episodeList.MultiSelect = false;
            this.episodeList.Name = "episodeList";
            this.episodeList.Size = new System.Drawing.Size(415, 247);
            this.episodeList.TabIndex = 10;
            this.episodeList.UseCompatibleStateImageBehavior = false;
            this.episodeList.View = System.Windows.Forms.View.Details;
            this.episodeList.MouseClick += new System.Windows.Forms.MouseEventHandler(this.episodeList_MouseClick);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "GOB";
            this.columnHeader3.Width = 80;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Episode";
            this.columnHeader1.Width = 120;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Level";
            this.columnHeader2.Width = 250;
            // 
            // browseJKPath
            // 
            this.browseJKPath.Location = new System.Drawing.Point(347, 259);
            this.browseJKPath.Name = "browseJKPath";
            this.browseJKPath.Size = new System.Drawing.Size(75, 23);
            this.browseJKPath.TabIndex = 7;
            this.browseJKPath.Text = "JK Path...";
            this.browseJKPath.UseVisualStyleBackColor = true;
            this.browseJKPath.Click += new System.EventHandler(this.browseJKPath_Click);
            // 
            // allowMusicCheckbox
            // 
            this.allowMusicCheckbox.AutoSize = true;
            this.allowMusicCheckbox.Location = new System.Drawing.Point(242, 263);
            this.allowMusicCheckbox.Name = "allowMusicCheckbox";
            this.allowMusicCheckbox.Size = new System.Drawing.Size(82, 17);
            this.allowMusicCheckbox.TabIndex = 6;
            this.allowMusicCheckbox.Text = "Allow Music";
            this.allowMusicCheckbox.UseVisualStyleBackColor = true;
            this.allowMusicCheckbox.CheckedChanged += new System.EventHandler(this.allowMusicCheckbox_CheckedChanged);
            // 
            // mouseInvertCheckbox
            // 
            this.mouseInvertCheckbox.AutoSize = true;
            this.mouseInvertCheckbox.Location = new System.Drawing.Point(6, 263);
            this.mouseInvertCheckbox.Name = "mouseInvertCheckbox";
            this.mouseInvertCheckbox.Size = new System.Drawing.Size(88, 17);
            this.mouseInvertCheckbox.TabIndex = 4;
            this.mouseInvertCheckbox.Text = "Mouse Invert";
            this.mouseInvertCheckbox.UseVisualStyleBackColor = true;
            this.mouseInvertCheckbox.CheckedChanged += new System.EventHandler(this.mouseInvertCheckbox_CheckedChanged);
            // 
            // loglist
            // 
            this.loglist.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.loglist.FormattingEnabled = true;
            this.loglist.Location = new System.Drawing.Point(6, 286);
            this.loglist.Name = "loglist";
            this.loglist.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.loglist.Size = new System.Drawing.Size(415, 290);
            this.loglist.TabIndex = 3;
            // 
            // tabPage7
            // 
            this.tabPage7.Controls.Add(this.groupBox6);
            this.tabPage7.Controls.Add(this.aiAttack);
            this.tabPage7.Controls.Add(this.aiMove);
            this.tabPage7.Controls.Add(this.funAIMark);
            this.tabPage7.Controls.Add(this.neo);
            this.tabPage7.Controls.Add(this.groupBox3);
            this.tabPage7.Location = new System.Drawing.Point(4, 22);
            this.tabPage7.Name = "tabPage7";
            this.tabPage7.Size = new System.Drawing.Size(428, 591);
            this.tabPage7.TabIndex = 6;
            this.tabPage7.Text = "Fun";
            this.tabPage7.UseVisualStyleBackColor = true;
            // 
            // groupBox6
            // 
            this.groupBox6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox6.Controls.Add(this.cheatDumbAI);
            this.groupBox6.Controls.Add(this.cheatGiveEverything);
            this.groupBox6.Controls.Add(this.cheatMagSealed);
            this.groupBox6.Controls.Add(this.cheatInvunerable);
            this.groupBox6.Location = new System.Drawing.Point(240, 3);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(181, 216);
            this.groupBox6.TabIndex = 10;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Cheats";
            // 
            // cheatDumbAI
            // 
            this.cheatDumbAI.AutoSize = true;
            this.cheatDumbAI.Location = new System.Drawing.Point(6, 65);
            this.cheatDumbAI.Name = "cheatDumbAI";
            this.cheatDumbAI.Size = new System.Drawing.Size(67, 17);
            this.cheatDumbAI.TabIndex = 14;
            this.cheatDumbAI.Text = "Dumb AI";
            this.cheatDumbAI.UseVisualStyleBackColor = true;
            // 
            // cheatGiveEverything
            // 
            this.cheatGiveEverything.Location = new System.Drawing.Point(6, 106);
            this.cheatGiveEverything.Name = "cheatGiveEverything";
            this.cheatGiveEverything.Size = new System.Drawing.Size(90, 23);
            this.cheatGiveEverything.TabIndex = 13;
            this.cheatGiveEverything.Text = "Give Everything";
            this.cheatGiveEverything.UseVisualStyleBackColor = true;
            this.cheatGiveEverything.Click += new System.EventHandler(this.cheatGiveEverything_Click);
            // 
            // cheatMagSealed
            // 
            this.cheatMagSealed.AutoSize = true;
            this.cheatMagSealed.Location = new System.Drawing.Point(6, 42);
            this.cheatMagSealed.Name = "cheatMagSealed";
            this.cheatMagSealed.Size = new System.Drawing.Size(119, 17);
            this.cheatMagSealed.TabIndex = 12;
            this.cheatMagSealed.Text = "Magnetically sealed";
            this.cheatMagSealed.UseVisualStyleBackColor = true;
            this.cheatMagSealed.CheckedChanged += new System.EventHandler(this.updatecheats);
            // 
            // cheatInvunerable
            // 
            this.cheatInvunerable.AutoSize = true;
            this.cheatInvunerable.Location = new System.Drawing.Point(6, 19);
            this.cheatInvunerable.Name = "cheatInvunerable";
            this.cheatInvunerable.Size = new System.Drawing.Size(90, 17);
            this.cheatInvunerable.TabIndex = 11;
            this.cheatInvunerable.Text = "Invulnerability";
            this.cheatInvunerable.UseVisualStyleBackColor = true;
            this.cheatInvunerable.CheckedChanged += new System.EventHandler(this.updatecheats);
            // 
            // aiAttack
            // 
            this.aiAttack.Location = new System.Drawing.Point(98, 295);
            this.aiAttack.Name = "aiAttack";
            this.aiAttack.Size = new System.Drawing.Size(83, 23);
            this.aiAttack.TabIndex = 8;
            this.aiAttack.Text = "Attack";
            this.aiAttack.UseVisualStyleBackColor = true;
            this.aiAttack.Click += new System.EventHandler(this.aiAttack_Click);
            // 
            // aiMove
            // 
            this.aiMove.Location = new System.Drawing.Point(98, 266);
            this.aiMove.Name = "aiMove";
            this.aiMove.Size = new System.Drawing.Size(83, 23);
            this.aiMove.TabIndex = 7;
            this.aiMove.Text = "Move";
            this.aiMove.UseVisualStyleBackColor = true;
            this.aiMove.Click += new System.EventHandler(this.aiMove_Click);
            // 
            // funAIMark
            // 
            this.funAIMark.Location = new System.Drawing.Point(9, 266);
            this.funAIMark.Name = "funAIMark";
            this.funAIMark.Size = new System.Drawing.Size(83, 23);
            this.funAIMark.TabIndex = 6;
            this.funAIMark.Text = "Mark AI";
            this.funAIMark.UseVisualStyleBackColor = true;
            this.funAIMark.Click += new System.EventHandler(this.funAIMark_Click);
            // 
            // neo
            // 
            this.neo.AutoSize = true;
            this.neo.Location = new System.Drawing.Point(9, 225);
            this.neo.Name = "neo";
            this.neo.Size = new System.Drawing.Size(101, 17);
            this.neo.TabIndex = 2;
            this.neo.Text = "I know Kung Fu";
            this.neo.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.transformBossk);
            this.groupBox3.Controls.Add(this.transformPowerups);
            this.groupBox3.Controls.Add(this.transformRandom);
            this.groupBox3.Controls.Add(this.transformSentry);
            this.groupBox3.Controls.Add(this.transformMynok);
            this.groupBox3.Controls.Add(this.transformBobaFett);
            this.groupBox3.Location = new System.Drawing.Point(3, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(133, 216);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Transform Player";
            // 
            // transformBossk
            // 
            this.transformBossk.Location = new System.Drawing.Point(6, 106);
            this.transformBossk.Name = "transformBossk";
            this.transformBossk.Size = new System.Drawing.Size(75, 23);
            this.transformBossk.TabIndex = 5;
            this.transformBossk.Text = "Bossk";
            this.transformBossk.UseVisualStyleBackColor = true;
            this.transformBossk.Click += new System.EventHandler(this.transformBossk_Click);
            // 
            // transformPowerups
            // 
            this.transformPowerups.AutoSize = true;
            this.transformPowerups.Location = new System.Drawing.Point(6, 171);
            this.transformPowerups.Name = "transformPowerups";
            this.transformPowerups.Size = new System.Drawing.Size(83, 17);
            this.transformPowerups.TabIndex = 4;
            this.transformPowerups.Text = "By Powerup";
            this.transformPowerups.UseVisualStyleBackColor = true;
            // 
            // transformRandom
            // 
            this.transformRandom.Location = new System.Drawing.Point(6, 142);
            this.transformRandom.Name = "transformRandom";
            this.transformRandom.Size = new System.Drawing.Size(75, 23);
            this.transformRandom.TabIndex = 3;
            this.transformRandom.Text = "Random";
            this.transformRandom.UseVisualStyleBackColor = true;
            this.transformRandom.Click += new System.EventHandler(this.transformRandom_Click);
            // 
            // transformSentry
            // 
            this.transformSentry.Location = new System.Drawing.Point(6, 77);
            this.transformSentry.Name = "transformSentry";
            this.transformSentry.Size = new System.Drawing.Size(75, 23);
            this.transformSentry.TabIndex = 2;
            this.transformSentry.Text = "Sentry";
            this.transformSentry.UseVisualStyleBackColor = true;
            this.transformSentry.Click += new System.EventHandler(this.transformSentry_Click);
            // 
            // transformMynok
            // 
            this.transformMynok.Location = new System.Drawing.Point(6, 48);
            this.transformMynok.Name = "transformMynok";
            this.transformMynok.Size = new System.Drawing.Size(75, 23);
            this.transformMynok.TabIndex = 1;
            this.transformMynok.Text = "Mynok";
            this.transformMynok.UseVisualStyleBackColor = true;
            this.transformMynok.Click += new System.EventHandler(this.transformMynok_Click);
            // 
            // transformBobaFett
            // 
            this.transformBobaFett.Location = new System.Drawing.Point(6, 19);
            this.transformBobaFett.Name = "transformBobaFett";
            this.transformBobaFett.Size = new System.Drawing.Size(75, 23);
            this.transformBobaFett.TabIndex = 0;
            this.transformBobaFett.Text = "Boba Fett";
            this.transformBobaFett.UseVisualStyleBackColor = true;
            this.transformBobaFett.Click += new System.EventHandler(this.transformBobaFett_Click);
            // 
            // tabPage9
            // 
            this.tabPage9.Controls.Add(this.cogSyncDefault);
            this.tabPage9.Controls.Add(this.cogMaxSynchronousLabel);
            this.tabPage9.Controls.Add(this.cogMaxSynchronous);
            this.tabPage9.Controls.Add(this.engineStatus);
            this.tabPage9.Controls.Add(this.destroyEverythingExceptPlayer);
            this.tabPage9.Controls.Add(this.physicsDrawDebugInfo);
            this.tabPage9.Controls.Add(this.recordedFramesLabel);
            this.tabPage9.Controls.Add(this.recordPlayButton);
            this.tabPage9.Controls.Add(this.recordStepForward);
            this.tabPage9.Controls.Add(this.recordStepBack);
            this.tabPage9.Controls.Add(this.recordTrackBar);
            this.tabPage9.Controls.Add(this.clearButton);
            this.tabPage9.Controls.Add(this.recordButton);
            this.tabPage9.Controls.Add(this.engineThingBVHRenderDebug);
            this.tabPage9.Controls.Add(this.engineSectorBVHRenderDebug);
            this.tabPage9.Controls.Add(this.engineThingBVH);
            this.tabPage9.Controls.Add(this.engineRaycastRightClickDebug);
            this.tabPage9.Controls.Add(this.debugGUICheckbox);
            this.tabPage9.Controls.Add(this.enginePerformanceInfo);
            this.tabPage9.Controls.Add(this.engineSectorBVH);
            this.tabPage9.Location = new System.Drawing.Point(4, 22);
            this.tabPage9.Name = "tabPage9";
            this.tabPage9.Size = new System.Drawing.Size(428, 591);
            this.tabPage9.TabIndex = 8;
            this.tabPage9.Text = "Engine";
            this.tabPage9.UseVisualStyleBackColor = true;
            // 
            // engineStatus
            // 
            this.engineStatus.FormattingEnabled = true;
            this.engineStatus.Location = new System.Drawing.Point(8, 386);
            this.engineStatus.Name = "engineStatus";
            this.engineStatus.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.engineStatus.Size = new System.Drawing.Size(413, 199);
            this.engineStatus.TabIndex = 25;
            // 
            // destroyEverythingExceptPlayer
            // 
            this.destroyEverythingExceptPlayer.Location = new System.Drawing.Point(37, 157);
            this.destroyEverythingExceptPlayer.Name = "destroyEverythingExceptPlayer";
            this.destroyEverythingExceptPlayer.Size = new System.Drawing.Size(167, 23);
            this.destroyEverythingExceptPlayer.TabIndex = 24;
            this.destroyEverythingExceptPlayer.Text = "Destroy all things except player";
            this.destroyEverythingExceptPlayer.UseVisualStyleBackColor = true;
            this.destroyEverythingExceptPlayer.Click += new System.EventHandler(this.destroyEverythingExceptPlayer_Click);
            // 
            // physicsDrawDebugInfo
            // 
            this.physicsDrawDebugInfo.AutoSize = true;
            this.physicsDrawDebugInfo.Checked = true;
            this.physicsDrawDebugInfo.CheckState = System.Windows.Forms.CheckState.Checked;
            this.physicsDrawDebugInfo.Location = new System.Drawing.Point(8, 349);
            this.physicsDrawDebugInfo.Name = "physicsDrawDebugInfo";
            this.physicsDrawDebugInfo.Size = new System.Drawing.Size(146, 17);
            this.physicsDrawDebugInfo.TabIndex = 23;
            this.physicsDrawDebugInfo.Text = "Draw Physics Debug Info";
            this.physicsDrawDebugInfo.UseVisualStyleBackColor = true;
            // 
            // recordedFramesLabel
            // 
            this.recordedFramesLabel.AutoSize = true;
            this.recordedFramesLabel.Location = new System.Drawing.Point(250, 209);
            this.recordedFramesLabel.Name = "recordedFramesLabel";
            this.recordedFramesLabel.Size = new System.Drawing.Size(59, 13);
            this.recordedFramesLabel.TabIndex = 22;
            this.recordedFramesLabel.Text = "-no frames-";
            // 
            // recordPlayButton
            // 
            this.recordPlayButton.Enabled = false;
            this.recordPlayButton.Location = new System.Drawing.Point(253, 301);
            this.recordPlayButton.Name = "recordPlayButton";
            this.recordPlayButton.Size = new System.Drawing.Size(42, 23);
            this.recordPlayButton.TabIndex = 21;
            this.recordPlayButton.Text = "Play";
            this.recordPlayButton.UseVisualStyleBackColor = true;
            this.recordPlayButton.Click += new System.EventHandler(this.recordPlayButton_Click);
            // 
            // recordStepForward
            // 
            this.recordStepForward.Enabled = false;
            this.recordStepForward.Location = new System.Drawing.Point(157, 301);
            this.recordStepForward.Name = "recordStepForward";
            this.recordStepForward.Size = new System.Drawing.Size(33, 23);
            this.recordStepForward.TabIndex = 20;
            this.recordStepForward.Text = ">";
            this.recordStepForward.UseVisualStyleBackColor = true;
            this.recordStepForward.Click += new System.EventHandler(this.recordStepForward_Click);
            // 
            // recordStepBack
            // 
            this.recordStepBack.Enabled = false;
            this.recordStepBack.Location = new System.Drawing.Point(118, 301);
            this.recordStepBack.Name = "recordStepBack";
            this.recordStepBack.Size = new System.Drawing.Size(33, 23);
            this.recordStepBack.TabIndex = 19;
            this.recordStepBack.Text = "<";
            this.recordStepBack.UseVisualStyleBackColor = true;
            this.recordStepBack.Click += new System.EventHandler(this.recordStepBack_Click);
            // 
            // recordTrackBar
            // 
            this.recordTrackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.recordTrackBar.Enabled = false;
            this.recordTrackBar.LargeChange = 10;
            this.recordTrackBar.Location = new System.Drawing.Point(8, 250);
            this.recordTrackBar.Maximum = 100;
            this.recordTrackBar.Name = "recordTrackBar";
            this.recordTrackBar.Size = new System.Drawing.Size(413, 45);
            this.recordTrackBar.TabIndex = 18;
            this.recordTrackBar.TickFrequency = 10;
            this.recordTrackBar.ValueChanged += new System.EventHandler(this.recordTrackBar_ValueChanged);
            // 
            // clearButton
            // 
            this.clearButton.Enabled = false;
            this.clearButton.Location = new System.Drawing.Point(118, 204);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(75, 23);
            this.clearButton.TabIndex = 17;
            this.clearButton.Text = "Clear";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // recordButton
            // 
            this.recordButton.Location = new System.Drawing.Point(37, 204);
            this.recordButton.Name = "recordButton";
            this.recordButton.Size = new System.Drawing.Size(75, 23);
            this.recordButton.TabIndex = 16;
            this.recordButton.Text = "Record";
            this.recordButton.UseVisualStyleBackColor = true;
            this.recordButton.Click += new System.EventHandler(this.recordButton_Click);
            // 
            // engineThingBVHRenderDebug
            // 
            this.engineThingBVHRenderDebug.AutoSize = true;
            this.engineThingBVHRenderDebug.Location = new System.Drawing.Point(108, 26);
            this.engineThingBVHRenderDebug.Name = "engineThingBVHRenderDebug";
            this.engineThingBVHRenderDebug.Size = new System.Drawing.Size(96, 17);
            this.engineThingBVHRenderDebug.TabIndex = 15;
            this.engineThingBVHRenderDebug.Text = "Render Debug";
            this.engineThingBVHRenderDebug.UseVisualStyleBackColor = true;
            // 
            // engineSectorBVHRenderDebug
            // 
            this.engineSectorBVHRenderDebug.AutoSize = true;
            this.engineSectorBVHRenderDebug.Location = new System.Drawing.Point(108, 3);
            this.engineSectorBVHRenderDebug.Name = "engineSectorBVHRenderDebug";
            this.engineSectorBVHRenderDebug.Size = new System.Drawing.Size(96, 17);
            this.engineSectorBVHRenderDebug.TabIndex = 14;
            this.engineSectorBVHRenderDebug.Text = "Render Debug";
            this.engineSectorBVHRenderDebug.UseVisualStyleBackColor = true;
            // 
            // engineThingBVH
            // 
            this.engineThingBVH.AutoSize = true;
            this.engineThingBVH.Checked = true;
            this.engineThingBVH.CheckState = System.Windows.Forms.CheckState.Checked;
            this.engineThingBVH.Location = new System.Drawing.Point(3, 26);
            this.engineThingBVH.Name = "engineThingBVH";
            this.engineThingBVH.Size = new System.Drawing.Size(78, 17);
            this.engineThingBVH.TabIndex = 13;
            this.engineThingBVH.Text = "Thing BVH";
            this.engineThingBVH.UseVisualStyleBackColor = true;
            // 
            // engineRaycastRightClickDebug
            // 
            this.engineRaycastRightClickDebug.AutoSize = true;
            this.engineRaycastRightClickDebug.Location = new System.Drawing.Point(5, 134);
            this.engineRaycastRightClickDebug.Name = "engineRaycastRightClickDebug";
            this.engineRaycastRightClickDebug.Size = new System.Drawing.Size(146, 17);
            this.engineRaycastRightClickDebug.TabIndex = 12;
            this.engineRaycastRightClickDebug.Text = "Right-click raycast debug";
            this.engineRaycastRightClickDebug.UseVisualStyleBackColor = true;
            // 
            // debugGUICheckbox
            // 
            this.debugGUICheckbox.AutoSize = true;
            this.debugGUICheckbox.Location = new System.Drawing.Point(5, 88);
            this.debugGUICheckbox.Name = "debugGUICheckbox";
            this.debugGUICheckbox.Size = new System.Drawing.Size(80, 17);
            this.debugGUICheckbox.TabIndex = 11;
            this.debugGUICheckbox.Text = "Debug GUI";
            this.debugGUICheckbox.UseVisualStyleBackColor = true;
            this.debugGUICheckbox.CheckedChanged += new System.EventHandler(this.debugGUICheckbox_CheckedChanged);
            // 
            // enginePerformanceInfo
            // 
            this.enginePerformanceInfo.AutoSize = true;
            this.enginePerformanceInfo.Location = new System.Drawing.Point(5, 111);
            this.enginePerformanceInfo.Name = "enginePerformanceInfo";
            this.enginePerformanceInfo.Size = new System.Drawing.Size(107, 17);
            this.enginePerformanceInfo.TabIndex = 2;
            this.enginePerformanceInfo.Text = "Performance Info";
            this.enginePerformanceInfo.UseVisualStyleBackColor = true;
            // 
            // engineSectorBVH
            // 
            this.engineSectorBVH.AutoSize = true;
            this.engineSectorBVH.Checked = true;
            this.engineSectorBVH.CheckState = System.Windows.Forms.CheckState.Checked;
            this.engineSectorBVH.Location = new System.Drawing.Point(3, 3);
            this.engineSectorBVH.Name = "engineSectorBVH";
            this.engineSectorBVH.Size = new System.Drawing.Size(82, 17);
            this.engineSectorBVH.TabIndex = 1;
            this.engineSectorBVH.Text = "Sector BVH";
            this.engineSectorBVH.UseVisualStyleBackColor = true;
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.textureUpscale);
            this.tabPage5.Controls.Add(this.gpuMipmaps);
            this.tabPage5.Controls.Add(this.anisotropicTextures);
            this.tabPage5.Controls.Add(this.antialiasingDefault);
            this.tabPage5.Controls.Add(this.antialiasingLabel);
            this.tabPage5.Controls.Add(this.antialiasingSlider);
            this.tabPage5.Controls.Add(this.renderShaders);
            this.tabPage5.Controls.Add(this.fieldOfViewDefault);
            this.tabPage5.Controls.Add(this.fieldOfViewLabel);
            this.tabPage5.Controls.Add(this.fieldOfViewSlider);
            this.tabPage5.Controls.Add(this.renderClearCam);
            this.tabPage5.Controls.Add(this.renderMarkCam);
            this.tabPage5.Controls.Add(this.renderCellAndPortal);
            this.tabPage5.Controls.Add(this.groupBox2);
            this.tabPage5.Controls.Add(this.groupBox1);
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Size = new System.Drawing.Size(428, 591);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "Renderer";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // textureUpscale
            // 
            this.textureUpscale.AutoSize = true;
            this.textureUpscale.Checked = true;
            this.textureUpscale.CheckState = System.Windows.Forms.CheckState.Checked;
            this.textureUpscale.Location = new System.Drawing.Point(246, 209);
            this.textureUpscale.Name = "textureUpscale";
            this.textureUpscale.Size = new System.Drawing.Size(104, 17);
            this.textureUpscale.TabIndex = 16;
            this.textureUpscale.Text = "Texture Upscale";
            this.textureUpscale.UseVisualStyleBackColor = true;
            this.textureUpscale.CheckedChanged += new System.EventHandler(this.textureUpscale_CheckedChanged);
            // 
            // gpuMipmaps
            // 
            this.gpuMipmaps.AutoSize = true;
            this.gpuMipmaps.Checked = true;
            this.gpuMipmaps.CheckState = System.Windows.Forms.CheckState.Checked;
            this.gpuMipmaps.Location = new System.Drawing.Point(246, 232);
            this.gpuMipmaps.Name = "gpuMipmaps";
            this.gpuMipmaps.Size = new System.Drawing.Size(94, 17);
            this.gpuMipmaps.TabIndex = 15;
            this.gpuMipmaps.Text = "GPU Mipmaps";
            this.gpuMipmaps.UseVisualStyleBackColor = true;
            this.gpuMipmaps.CheckedChanged += new System.EventHandler(this.gpuMipmaps_CheckedChanged);
            // 
            // anisotropicTextures
            // 
            this.anisotropicTextures.AutoSize = true;
            this.anisotropicTextures.Checked = true;
            this.anisotropicTextures.CheckState = System.Windows.Forms.CheckState.Checked;
            this.anisotropicTextures.Location = new System.Drawing.Point(246, 255);
            this.anisotropicTextures.Name = "anisotropicTextures";
            this.anisotropicTextures.Size = new System.Drawing.Size(149, 17);
            this.anisotropicTextures.TabIndex = 5;
            this.anisotropicTextures.Text = "Anisotropic texture filtering";
            this.anisotropicTextures.UseVisualStyleBackColor = true;
            // 
            // antialiasingDefault
            // 
            this.antialiasingDefault.Location = new System.Drawing.Point(346, 312);
            this.antialiasingDefault.Name = "antialiasingDefault";
            this.antialiasingDefault.Size = new System.Drawing.Size(57, 23);
            this.antialiasingDefault.TabIndex = 14;
            this.antialiasingDefault.Text = "Default";
            this.antialiasingDefault.UseVisualStyleBackColor = true;
            this.antialiasingDefault.Click += new System.EventHandler(this.antialiasingDefault_Click);
            // 
            // antialiasingLabel
            // 
            this.antialiasingLabel.Location = new System.Drawing.Point(243, 317);
            this.antialiasingLabel.Name = "antialiasingLabel";
            this.antialiasingLabel.Size = new System.Drawing.Size(115, 13);
            this.antialiasingLabel.TabIndex = 13;
            this.antialiasingLabel.Text = "Antialiasing";
            // 
            // antialiasingSlider
            // 
            this.antialiasingSlider.LargeChange = 1;
            this.antialiasingSlider.Location = new System.Drawing.Point(246, 333);
            this.antialiasingSlider.Maximum = 3;
            this.antialiasingSlider.Name = "antialiasingSlider";
            this.antialiasingSlider.Size = new System.Drawing.Size(157, 45);
            this.antialiasingSlider.TabIndex = 12;
            this.antialiasingSlider.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.antialiasingSlider.Value = 2;
            this.antialiasingSlider.ValueChanged += new System.EventHandler(this.antialiasingSlider_ValueChanged);
            // 
            // renderShaders
            // 
            this.renderShaders.AutoSize = true;
            this.renderShaders.Location = new System.Drawing.Point(9, 397);
            this.renderShaders.Name = "renderShaders";
            this.renderShaders.Size = new System.Drawing.Size(65, 17);
            this.renderShaders.TabIndex = 11;
            this.renderShaders.Text = "Shaders";
            this.renderShaders.UseVisualStyleBackColor = true;
            // 
            // fieldOfViewDefault
            // 
            this.fieldOfViewDefault.Location = new System.Drawing.Point(260, 426);
            this.fieldOfViewDefault.Name = "fieldOfViewDefault";
            this.fieldOfViewDefault.Size = new System.Drawing.Size(57, 23);
            this.fieldOfViewDefault.TabIndex = 10;
            this.fieldOfViewDefault.Text = "Default";
            this.fieldOfViewDefault.UseVisualStyleBackColor = true;
            this.fieldOfViewDefault.Click += new System.EventHandler(this.fieldOfViewDefault_Click);
            // 
            // fieldOfViewLabel
            // 
            this.fieldOfViewLabel.Location = new System.Drawing.Point(139, 431);
            this.fieldOfViewLabel.Name = "fieldOfViewLabel";
            this.fieldOfViewLabel.Size = new System.Drawing.Size(115, 13);
            this.fieldOfViewLabel.TabIndex = 9;
            this.fieldOfViewLabel.Text = "Field of View";
            // 
            // fieldOfViewSlider
            // 
            this.fieldOfViewSlider.LargeChange = 15;
            this.fieldOfViewSlider.Location = new System.Drawing.Point(142, 447);
            this.fieldOfViewSlider.Maximum = 179;
            this.fieldOfViewSlider.Minimum = 1;
            this.fieldOfViewSlider.Name = "fieldOfViewSlider";
            this.fieldOfViewSlider.Size = new System.Drawing.Size(279, 45);
            this.fieldOfViewSlider.SmallChange = 5;
            this.fieldOfViewSlider.TabIndex = 8;
            this.fieldOfViewSlider.TickFrequency = 10;
            this.fieldOfViewSlider.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.fieldOfViewSlider.Value = 70;
            this.fieldOfViewSlider.ValueChanged += new System.EventHandler(this.fieldOfViewSlider_ValueChanged);
            // 
            // renderClearCam
            // 
            this.renderClearCam.Location = new System.Drawing.Point(120, 498);
            this.renderClearCam.Name = "renderClearCam";
            this.renderClearCam.Size = new System.Drawing.Size(105, 23);
            this.renderClearCam.TabIndex = 7;
            this.renderClearCam.Text = "Clear Camera";
            this.renderClearCam.UseVisualStyleBackColor = true;
            this.renderClearCam.Click += new System.EventHandler(this.renderClearCam_Click);
            // 
            // renderMarkCam
            // 
            this.renderMarkCam.Location = new System.Drawing.Point(9, 498);
            this.renderMarkCam.Name = "renderMarkCam";
            this.renderMarkCam.Size = new System.Drawing.Size(105, 23);
            this.renderMarkCam.TabIndex = 6;
            this.renderMarkCam.Text = "Mark Camera";
            this.renderMarkCam.UseVisualStyleBackColor = true;
            this.renderMarkCam.Click += new System.EventHandler(this.renderMarkCam_Click);
            // 
            // renderCellAndPortal
            // 
            this.renderCellAndPortal.AutoSize = true;
            this.renderCellAndPortal.Checked = true;
            this.renderCellAndPortal.CheckState = System.Windows.Forms.CheckState.Checked;
            this.renderCellAndPortal.Location = new System.Drawing.Point(9, 420);
            this.renderCellAndPortal.Name = "renderCellAndPortal";
            this.renderCellAndPortal.Size = new System.Drawing.Size(82, 17);
            this.renderCellAndPortal.TabIndex = 5;
            this.renderCellAndPortal.Text = "Cell && Portal";
            this.renderCellAndPortal.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lightingDynamicCoalesce);
            this.groupBox2.Controls.Add(this.groupBox5);
            this.groupBox2.Controls.Add(this.groupBox4);
            this.groupBox2.Controls.Add(this.lightingDynamic);
            this.groupBox2.Location = new System.Drawing.Point(3, 109);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(200, 269);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Lighting";
            // 
            // lightingDynamicCoalesce
            // 
            this.lightingDynamicCoalesce.AutoSize = true;
            this.lightingDynamicCoalesce.Checked = true;
            this.lightingDynamicCoalesce.CheckState = System.Windows.Forms.CheckState.Checked;
            this.lightingDynamicCoalesce.Location = new System.Drawing.Point(124, 230);
            this.lightingDynamicCoalesce.Name = "lightingDynamicCoalesce";
            this.lightingDynamicCoalesce.Size = new System.Drawing.Size(70, 17);
            this.lightingDynamicCoalesce.TabIndex = 6;
            this.lightingDynamicCoalesce.Text = "Coalesce";
            this.lightingDynamicCoalesce.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.staticLightThingSectorExtra);
            this.groupBox5.Controls.Add(this.staticLightThingSelf);
            this.groupBox5.Controls.Add(this.staticLightThingSectorAmbient);
            this.groupBox5.Location = new System.Drawing.Point(6, 125);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(188, 99);
            this.groupBox5.TabIndex = 5;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Static - Thing";
            // 
            // staticLightThingSectorExtra
            // 
            this.staticLightThingSectorExtra.AutoSize = true;
            this.staticLightThingSectorExtra.Checked = true;
            this.staticLightThingSectorExtra.CheckState = System.Windows.Forms.CheckState.Checked;
            this.staticLightThingSectorExtra.Location = new System.Drawing.Point(6, 42);
            this.staticLightThingSectorExtra.Name = "staticLightThingSectorExtra";
            this.staticLightThingSectorExtra.Size = new System.Drawing.Size(84, 17);
            this.staticLightThingSectorExtra.TabIndex = 10;
            this.staticLightThingSectorExtra.Text = "Sector Extra";
            this.staticLightThingSectorExtra.UseVisualStyleBackColor = true;
            // 
            // staticLightThingSelf
            // 
            this.staticLightThingSelf.AutoSize = true;
            this.staticLightThingSelf.Checked = true;
            this.staticLightThingSelf.CheckState = System.Windows.Forms.CheckState.Checked;
            this.staticLightThingSelf.Location = new System.Drawing.Point(6, 65);
            this.staticLightThingSelf.Name = "staticLightThingSelf";
            this.staticLightThingSelf.Size = new System.Drawing.Size(44, 17);
            this.staticLightThingSelf.TabIndex = 9;
            this.staticLightThingSelf.Text = "Self";
            this.staticLightThingSelf.UseVisualStyleBackColor = true;
            // 
            // staticLightThingSectorAmbient
            // 
            this.staticLightThingSectorAmbient.AutoSize = true;
            this.staticLightThingSectorAmbient.Checked = true;
            this.staticLightThingSectorAmbient.CheckState = System.Windows.Forms.CheckState.Checked;
            this.staticLightThingSectorAmbient.Location = new System.Drawing.Point(6, 19);
            this.staticLightThingSectorAmbient.Name = "staticLightThingSectorAmbient";
            this.staticLightThingSectorAmbient.Size = new System.Drawing.Size(98, 17);
            this.staticLightThingSectorAmbient.TabIndex = 8;
            this.staticLightThingSectorAmbient.Text = "Sector Ambient";
            this.staticLightThingSectorAmbient.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.staticLightVertexColored);
            this.groupBox4.Controls.Add(this.staticLightVertex);
            this.groupBox4.Controls.Add(this.staticLightSurfaceExtra);
            this.groupBox4.Controls.Add(this.staticLightSectorExtra);
            this.groupBox4.Location = new System.Drawing.Point(6, 19);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(188, 100);
            this.groupBox4.TabIndex = 4;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Static - Level";
            // 
            // staticLightVertexColored
            // 
            this.staticLightVertexColored.AutoSize = true;
            this.staticLightVertexColored.Checked = true;
            this.staticLightVertexColored.CheckState = System.Windows.Forms.CheckState.Checked;
            this.staticLightVertexColored.Location = new System.Drawing.Point(89, 65);
            this.staticLightVertexColored.Name = "staticLightVertexColored";
            this.staticLightVertexColored.Size = new System.Drawing.Size(62, 17);
            this.staticLightVertexColored.TabIndex = 8;
            this.staticLightVertexColored.Text = "Colored";
            this.staticLightVertexColored.UseVisualStyleBackColor = true;
            // 
            // staticLightVertex
            // 
            this.staticLightVertex.AutoSize = true;
            this.staticLightVertex.Checked = true;
            this.staticLightVertex.CheckState = System.Windows.Forms.CheckState.Checked;
            this.staticLightVertex.Location = new System.Drawing.Point(7, 65);
            this.staticLightVertex.Name = "staticLightVertex";
            this.staticLightVertex.Size = new System.Drawing.Size(56, 17);
            this.staticLightVertex.TabIndex = 7;
            this.staticLightVertex.Text = "Vertex";
            this.staticLightVertex.UseVisualStyleBackColor = true;
            // 
            // staticLightSurfaceExtra
            // 
            this.staticLightSurfaceExtra.AutoSize = true;
            this.staticLightSurfaceExtra.Checked = true;
            this.staticLightSurfaceExtra.CheckState = System.Windows.Forms.CheckState.Checked;
            this.staticLightSurfaceExtra.Location = new System.Drawing.Point(7, 42);
            this.staticLightSurfaceExtra.Name = "staticLightSurfaceExtra";
            this.staticLightSurfaceExtra.Size = new System.Drawing.Size(90, 17);
            this.staticLightSurfaceExtra.TabIndex = 6;
            this.staticLightSurfaceExtra.Text = "Surface Extra";
            this.staticLightSurfaceExtra.UseVisualStyleBackColor = true;
            // 
            // staticLightSectorExtra
            // 
            this.staticLightSectorExtra.AutoSize = true;
            this.staticLightSectorExtra.Checked = true;
            this.staticLightSectorExtra.CheckState = System.Windows.Forms.CheckState.Checked;
            this.staticLightSectorExtra.Location = new System.Drawing.Point(7, 19);
            this.staticLightSectorExtra.Name = "staticLightSectorExtra";
            this.staticLightSectorExtra.Size = new System.Drawing.Size(84, 17);
            this.staticLightSectorExtra.TabIndex = 5;
            this.staticLightSectorExtra.Text = "Sector Extra";
            this.staticLightSectorExtra.UseVisualStyleBackColor = true;
            // 
            // lightingDynamic
            // 
            this.lightingDynamic.AutoSize = true;
            this.lightingDynamic.Checked = true;
            this.lightingDynamic.CheckState = System.Windows.Forms.CheckState.Checked;
            this.lightingDynamic.Location = new System.Drawing.Point(6, 230);
            this.lightingDynamic.Name = "lightingDynamic";
            this.lightingDynamic.Size = new System.Drawing.Size(98, 17);
            this.lightingDynamic.TabIndex = 3;
            this.lightingDynamic.Text = "Dynamic Lights";
            this.lightingDynamic.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.renderThings);
            this.groupBox1.Controls.Add(this.renderBaseGeometry);
            this.groupBox1.Controls.Add(this.renderSpecial);
            this.groupBox1.Controls.Add(this.renderTranslucentSurfaces);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(275, 100);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Render Passes";
            // 
            // renderThings
            // 
            this.renderThings.AutoSize = true;
            this.renderThings.Checked = true;
            this.renderThings.CheckState = System.Windows.Forms.CheckState.Checked;
            this.renderThings.Location = new System.Drawing.Point(171, 19);
            this.renderThings.Name = "renderThings";
            this.renderThings.Size = new System.Drawing.Size(58, 17);
            this.renderThings.TabIndex = 4;
            this.renderThings.Text = "Things";
            this.renderThings.UseVisualStyleBackColor = true;
            // 
            // renderBaseGeometry
            // 
            this.renderBaseGeometry.AutoSize = true;
            this.renderBaseGeometry.Checked = true;
            this.renderBaseGeometry.CheckState = System.Windows.Forms.CheckState.Checked;
            this.renderBaseGeometry.Location = new System.Drawing.Point(6, 19);
            this.renderBaseGeometry.Name = "renderBaseGeometry";
            this.renderBaseGeometry.Size = new System.Drawing.Size(98, 17);
            this.renderBaseGeometry.TabIndex = 0;
            this.renderBaseGeometry.Text = "Base Geometry";
            this.renderBaseGeometry.UseVisualStyleBackColor = true;
            // 
            // renderSpecial
            // 
            this.renderSpecial.AutoSize = true;
            this.renderSpecial.Checked = true;
            this.renderSpecial.CheckState = System.Windows.Forms.CheckState.Checked;
            this.renderSpecial.Location = new System.Drawing.Point(6, 65);
            this.renderSpecial.Name = "renderSpecial";
            this.renderSpecial.Size = new System.Drawing.Size(61, 17);
            this.renderSpecial.TabIndex = 2;
            this.renderSpecial.Text = "Special";
            this.renderSpecial.UseVisualStyleBackColor = true;
            // 
            // renderTranslucentSurfaces
            // 
            this.renderTranslucentSurfaces.AutoSize = true;
            this.renderTranslucentSurfaces.Checked = true;
            this.renderTranslucentSurfaces.CheckState = System.Windows.Forms.CheckState.Checked;
            this.renderTranslucentSurfaces.Location = new System.Drawing.Point(6, 42);
            this.renderTranslucentSurfaces.Name = "renderTranslucentSurfaces";
            this.renderTranslucentSurfaces.Size = new System.Drawing.Size(127, 17);
            this.renderTranslucentSurfaces.TabIndex = 1;
            this.renderTranslucentSurfaces.Text = "Translucent Surfaces";
            this.renderTranslucentSurfaces.UseVisualStyleBackColor = true;
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.remotePort);
            this.tabPage4.Controls.Add(this.label2);
            this.tabPage4.Controls.Add(this.playerList);
            this.tabPage4.Controls.Add(this.label1);
            this.tabPage4.Controls.Add(this.playerName);
            this.tabPage4.Controls.Add(this.hostButton);
            this.tabPage4.Controls.Add(this.connectButton);
            this.tabPage4.Controls.Add(this.remoteIp);
            this.tabPage4.Controls.Add(this.netmsgLog);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(428, 591);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Network";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // remotePort
            // 
            this.remotePort.Location = new System.Drawing.Point(122, 54);
            this.remotePort.Name = "remotePort";
            this.remotePort.Size = new System.Drawing.Size(43, 20);
            this.remotePort.TabIndex = 8;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 108);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Players";
            // 
            // playerList
            // 
            this.playerList.FormattingEnabled = true;
            this.playerList.Location = new System.Drawing.Point(3, 124);
            this.playerList.Name = "playerList";
            this.playerList.Size = new System.Drawing.Size(151, 121);
            this.playerList.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(109, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Name";
            // 
            // playerName
            // 
            this.playerName.Location = new System.Drawing.Point(3, 3);
            this.playerName.Name = "playerName";
            this.playerName.Size = new System.Drawing.Size(100, 20);
            this.playerName.TabIndex = 4;
            this.playerName.Text = "buttweasel";
            // 
            // hostButton
            // 
            this.hostButton.Location = new System.Drawing.Point(317, 51);
            this.hostButton.Name = "hostButton";
            this.hostButton.Size = new System.Drawing.Size(75, 23);
            this.hostButton.TabIndex = 3;
            this.hostButton.Text = "Host";
            this.hostButton.UseVisualStyleBackColor = true;
            this.hostButton.Click += new System.EventHandler(this.hostButton_Click);
            // 
            // connectButton
            // 
            this.connectButton.Location = new System.Drawing.Point(171, 54);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(75, 23);
            this.connectButton.TabIndex = 2;
            this.connectButton.Text = "Connect";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // remoteIp
            // 
            this.remoteIp.Location = new System.Drawing.Point(3, 54);
            this.remoteIp.Name = "remoteIp";
            this.remoteIp.Size = new System.Drawing.Size(113, 20);
            this.remoteIp.TabIndex = 1;
            // 
            // netmsgLog
            // 
            this.netmsgLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.netmsgLog.FormattingEnabled = true;
            this.netmsgLog.Location = new System.Drawing.Point(3, 251);
            this.netmsgLog.Name = "netmsgLog";
            this.netmsgLog.Size = new System.Drawing.Size(418, 329);
            this.netmsgLog.TabIndex = 0;
            // 
            // initialLaunch
            // 
            this.initialLaunch.Enabled = true;
            this.initialLaunch.Interval = 1;
            this.initialLaunch.Tick += new System.EventHandler(this.initialLaunch_Tick);
            // 
            // engineStatusTimer
            // 
            this.engineStatusTimer.Enabled = true;
            this.engineStatusTimer.Interval = 750;
            this.engineStatusTimer.Tick += new System.EventHandler(this.engineStatusTimer_Tick);
            // 
            // cogMaxSynchronous
            // 
            this.cogMaxSynchronous.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cogMaxSynchronous.LargeChange = 10;
            this.cogMaxSynchronous.Location = new System.Drawing.Point(253, 134);
            this.cogMaxSynchronous.Maximum = 100;
            this.cogMaxSynchronous.Name = "cogMaxSynchronous";
            this.cogMaxSynchronous.Size = new System.Drawing.Size(163, 45);
            this.cogMaxSynchronous.TabIndex = 26;
            this.cogMaxSynchronous.TickFrequency = 10;
            this.cogMaxSynchronous.Value = 20;
            this.cogMaxSynchronous.ValueChanged += new System.EventHandler(this.cogMaxSynchronous_ValueChanged);
            // 
            // cogMaxSynchronousLabel
            // 
            this.cogMaxSynchronousLabel.AutoSize = true;
            this.cogMaxSynchronousLabel.Location = new System.Drawing.Point(250, 115);
            this.cogMaxSynchronousLabel.Name = "cogMaxSynchronousLabel";
            this.cogMaxSynchronousLabel.Size = new System.Drawing.Size(59, 13);
            this.cogMaxSynchronousLabel.TabIndex = 27;
            this.cogMaxSynchronousLabel.Text = "-no frames-";
            // 
            // worldRenderer1
            // 
            this.worldRenderer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.worldRenderer1.Location = new System.Drawing.Point(0, 0);
            this.worldRenderer1.Name = "worldRenderer1";
            this.worldRenderer1.Size = new System.Drawing.Size(976, 617);
            this.worldRenderer1.TabIndex = 0;
            this.worldRenderer1.Text = "worldRenderer1";
            // 
            // cogSyncDefault
            // 
            this.cogSyncDefault.Location = new System.Drawing.Point(339, 88);
            this.cogSyncDefault.Name = "cogSyncDefault";
            this.cogSyncDefault.Size = new System.Drawing.Size(77, 23);
            this.cogSyncDefault.TabIndex = 28;
            this.cogSyncDefault.Text = "Default Sync";
            this.cogSyncDefault.UseVisualStyleBackColor = true;
            this.cogSyncDefault.Click += new System.EventHandler(this.cogSyncDefault_Click);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1420, 619);
            this.Controls.Add(this.splitContainer1);
            this.Name = "Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Valvilio Engine - KLM 2018";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
            this.Load += new System.EventHandler(this.Main_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage7.ResumeLayout(false);
            this.tabPage7.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.tabPage9.ResumeLayout(false);
            this.tabPage9.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.recordTrackBar)).EndInit();
            this.tabPage5.ResumeLayout(false);
            this.tabPage5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.antialiasingSlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldOfViewSlider)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cogMaxSynchronous)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Fills the left split panel; init, shutdown, level loading and the camera buttons all
        /// drive it directly.
        /// </summary>
        public WorldRenderer worldRenderer1;
        public System.Windows.Forms.ListBox loglist;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Button browseJKPath;
        private System.Windows.Forms.CheckBox allowMusicCheckbox;
        private System.Windows.Forms.CheckBox mouseInvertCheckbox;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.ListBox netmsgLog;
        private System.Windows.Forms.Button hostButton;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.TextBox remoteIp;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListBox playerList;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.TextBox playerName;
        private System.Windows.Forms.GroupBox groupBox1;
        public System.Windows.Forms.TabPage tabPage5;
        public System.Windows.Forms.CheckBox renderBaseGeometry;
        public System.Windows.Forms.CheckBox renderSpecial;
        public System.Windows.Forms.CheckBox renderTranslucentSurfaces;
        private System.Windows.Forms.GroupBox groupBox2;
        public System.Windows.Forms.CheckBox lightingDynamic;
        public System.Windows.Forms.CheckBox renderThings;
        private System.Windows.Forms.ListView episodeList;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        public System.Windows.Forms.CheckBox renderCellAndPortal;
        private System.Windows.Forms.Button renderMarkCam;
        private System.Windows.Forms.Button renderClearCam;
        private System.Windows.Forms.TabPage tabPage7;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button transformRandom;
        private System.Windows.Forms.Button transformSentry;
        private System.Windows.Forms.Button transformMynok;
        private System.Windows.Forms.Button transformBobaFett;
        public System.Windows.Forms.CheckBox transformPowerups;
        /// <summary>
        /// Can be checked at startup by the -neo command-line switch, as well as by hand.
        /// </summary>
        public System.Windows.Forms.CheckBox neo;
        private System.Windows.Forms.Label fieldOfViewLabel;
        /// <summary>
        /// Range 1–179 degrees, default 70; only its label is updated in this form.
        /// </summary>
        public System.Windows.Forms.TrackBar fieldOfViewSlider;
        private System.Windows.Forms.Button fieldOfViewDefault;
        private System.Windows.Forms.Button transformBossk;
        private System.Windows.Forms.Button funAIMark;
        private System.Windows.Forms.Button aiAttack;
        private System.Windows.Forms.Button aiMove;
        private System.Windows.Forms.GroupBox groupBox5;
        public System.Windows.Forms.CheckBox staticLightThingSelf;
        public System.Windows.Forms.CheckBox staticLightThingSectorAmbient;
        private System.Windows.Forms.GroupBox groupBox4;
        public System.Windows.Forms.CheckBox staticLightVertex;
        public System.Windows.Forms.CheckBox staticLightSurfaceExtra;
        public System.Windows.Forms.CheckBox staticLightSectorExtra;
        public System.Windows.Forms.CheckBox staticLightThingSectorExtra;
        public System.Windows.Forms.CheckBox renderShaders;
        private System.Windows.Forms.TabPage tabPage9;
        public System.Windows.Forms.CheckBox engineSectorBVH;
        public System.Windows.Forms.CheckBox enginePerformanceInfo;
        public System.Windows.Forms.CheckBox engineRaycastRightClickDebug;
        public System.Windows.Forms.CheckBox debugGUICheckbox;
        public System.Windows.Forms.CheckBox engineThingBVH;
        public System.Windows.Forms.CheckBox engineThingBVHRenderDebug;
        public System.Windows.Forms.CheckBox engineSectorBVHRenderDebug;
        public System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Button recordPlayButton;
        private System.Windows.Forms.Button recordStepForward;
        private System.Windows.Forms.Button recordStepBack;
        private System.Windows.Forms.Button clearButton;
        private System.Windows.Forms.Button recordButton;
        private System.Windows.Forms.Label recordedFramesLabel;
        /// <summary>
        /// Range is the recorded frame count after a recording stops, and 100 while empty.
        /// </summary>
        public System.Windows.Forms.TrackBar recordTrackBar;
        public System.Windows.Forms.CheckBox physicsDrawDebugInfo;
        private System.Windows.Forms.Button destroyEverythingExceptPlayer;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Button cheatGiveEverything;
        public System.Windows.Forms.CheckBox cheatMagSealed;
        public System.Windows.Forms.CheckBox cheatInvunerable;
        /// <summary>
        /// One-shot: its first tick stops it and runs the first InitJK.
        /// </summary>
        private System.Windows.Forms.Timer initialLaunch;
        public System.Windows.Forms.CheckBox lightingDynamicCoalesce;
        public System.Windows.Forms.CheckBox staticLightVertexColored;
        private System.Windows.Forms.Label antialiasingLabel;
        /// <summary>
        /// Range 0–3, each step doubling the sample count shown on the label.
        /// </summary>
        public System.Windows.Forms.TrackBar antialiasingSlider;
        private System.Windows.Forms.Button antialiasingDefault;
        public System.Windows.Forms.CheckBox anisotropicTextures;
        public System.Windows.Forms.CheckBox gpuMipmaps;
        public System.Windows.Forms.CheckBox textureUpscale;
        private System.Windows.Forms.TextBox remotePort;
        private System.Windows.Forms.ListBox engineStatus;
        /// <summary>
        /// Refreshes the engine status list every 750 ms unless the pointer is over it.
        /// </summary>
        private System.Windows.Forms.Timer engineStatusTimer;
        public System.Windows.Forms.CheckBox cheatDumbAI;
        /// <summary>
        /// Toggling it shuts down and fully re-initialises the engine in the other mode.
        /// </summary>
        private System.Windows.Forms.CheckBox mots;
        private System.Windows.Forms.Label cogMaxSynchronousLabel;
        /// <summary>
        /// Range 0–100, default 20; its handler sets COG.MaxSynchronousTime.
        /// </summary>
        public System.Windows.Forms.TrackBar cogMaxSynchronous;
        private System.Windows.Forms.Button cogSyncDefault;

        #endregion
    }
}
