/*
 * Main form of the Valvilio program. It holds the runtime flags, the designer-built controls and
 * the teardown sequence for the engine. The constructor builds the controls, fills the marker
 * list, applies the starting slider values, and sets the volume slider from Audio.MasterVolume.
 * Closing the form runs ShutdownJK, which stops physics, rendering, audio and networking, copies
 * the current option and cheat values into the application settings, releases resources, and then
 * clears JKInitialized. Because of that guard, later ShutdownJK calls return at once until the
 * engine is marked initialized again. SidePanelVisible moves the world renderer between the form
 * and the split container so the view stays on screen when the side panel is hidden.
 */
using Valvilio.GUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valvilio
{
    public partial class ValvilioMain : BaseForm
    {
        /// <summary>
        /// Arguments handed to the constructor, kept as passed without any parsing here.
        /// </summary>
        public string[] CommandLineArgs;

        /// <summary>
        /// Rendering surface for the world; mouseInverted and ShutdownJK both go through it, so it
        /// must be set before either is used.
        /// </summary>
        public WorldRenderer worldRenderer1;
        /// <summary>
        /// Raised only while the constructor sets the volume slider in code, so a handler that
        /// checks it can tell that change from one the user makes.
        /// </summary>
        bool updatingControls;

        /// <summary>
        /// Static flag shared by the whole program; Main_FormClosing clears it only after the
        /// engine shutdown has finished.
        /// </summary>
        public static bool ValvilioRunning;

        /// <summary>
        /// Guards ShutdownJK: while false, ShutdownJK does nothing, and ShutdownJK sets it back to
        /// false once its cleanup is done.
        /// </summary>
        public bool JKInitialized;

        /// <summary>
        /// Starts as true and is copied into Settings.Default.VSync during shutdown.
        /// </summary>
        public bool vsync = true;

        public bool WaitingForInitialInit = true;

        /// <summary>
        /// Starts as true; this part of the class never reads or changes it.
        /// </summary>
        bool firstLaunch = true;
        /// <summary>
        /// Collected GOB names; ShutdownJK empties the list, so nothing in it outlives a shutdown.
        /// </summary>
        List<string> PatchFileGOBs = new List<string>();

        /// <summary>
        /// Backing field for WasNeo; null means no value has been assigned yet, which a plain bool
        /// could not express.
        /// </summary>
        bool? _WasNeo = null;

        /// <summary>
        /// Fixed absolute path kept as a verbatim string, so the backslashes are literal.
        /// </summary>
        const string indydumppath = @"c:\valvilio\tmp\indydump";
        const string indystaticsubname = @"jones3dstatic";

        /// <summary>
        /// Has no storage of its own: reads and writes go straight to worldRenderer1, so they throw
        /// if the renderer has not been created yet.
        /// </summary>
        private bool mouseInverted
        {
            get { return worldRenderer1.mouseInverted; }
            set { worldRenderer1.mouseInverted = value; }
        }
        /// <summary>
        /// Starts as true and is saved to Settings.Default.AllowCutscenes in ShutdownJK.
        /// </summary>
        public bool allowCutscenes = true;

        /// <summary>
        /// The checkbox itself is the only store for this option, so reading it gives whatever the
        /// control shows, including a user's click.
        /// </summary>
        public bool isHintBubbles
        {
            get => hintbubbles.Checked;
            set => hintbubbles.Checked = value;
        }
        /// <summary>
        /// Same pattern as isHintBubbles, backed by the tutorial checkbox; ShutdownJK saves this
        /// value to the Tutorial setting.
        /// </summary>
        public bool isTutorial
        {
            get => tutorial.Checked;
            set => tutorial.Checked = value;
        }

        bool startingup = false;

        bool UpdateGUI = false;

        bool setGfxCardSpecificStuff = false;


        public bool loadingLevel = false;


        /// <summary>
        /// Public COG reference kept on the form; nothing in this part of the class assigns it.
        /// </summary>
        public COG autoexec;

        private Actor markAI;

        bool changingGameType = false;

        JKL forceKeepOriginalJKLLol;

        /// <summary>
        /// Fields from here down hold the controls that InitializeComponent creates. The public
        /// ones, such as splitContainer1, are reached from other code through Program.MainForm.
        /// </summary>
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.ListBox loglist;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabMain;
        private System.Windows.Forms.Button browseJKPath;
        private System.Windows.Forms.CheckBox mouseInvertCheckbox;
        private System.Windows.Forms.GroupBox groupBox1;
        public System.Windows.Forms.TabPage tabRenderer;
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
        private System.Windows.Forms.TabPage tabFun;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button transformRandom;
        private System.Windows.Forms.Button transformSentry;
        private System.Windows.Forms.Button transformMynok;
        private System.Windows.Forms.Button transformBobaFett;
        public System.Windows.Forms.CheckBox transformPowerups;
        private System.Windows.Forms.Label fieldOfViewLabel;
        public System.Windows.Forms.TrackBar fieldOfViewSlider;
        private System.Windows.Forms.Button fieldOfViewDefault;
        private System.Windows.Forms.Button transformDarkJedi;
        private System.Windows.Forms.GroupBox groupBox5;
        public System.Windows.Forms.CheckBox staticLightThingSelf;
        public System.Windows.Forms.CheckBox staticLightThingSectorAmbient;
        private System.Windows.Forms.GroupBox groupBox4;
        public System.Windows.Forms.CheckBox staticLightVertex;
        public System.Windows.Forms.CheckBox staticLightSurfaceExtra;
        public System.Windows.Forms.CheckBox staticLightSectorExtra;
        public System.Windows.Forms.CheckBox staticLightThingSectorExtra;
        private System.Windows.Forms.TabPage tabEngine;
        public System.Windows.Forms.CheckBox engineSectorBVH;
        public System.Windows.Forms.CheckBox engineRaycastRightClickDebug;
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
        public System.Windows.Forms.TrackBar recordTrackBar;
        public System.Windows.Forms.CheckBox physicsDrawDebugInfo;
        private System.Windows.Forms.Button destroyEverythingExceptPlayer;
        private System.Windows.Forms.GroupBox groupBox6;
        public System.Windows.Forms.CheckBox cheatMagSealed;
        public System.Windows.Forms.CheckBox cheatInvunerable;
        private System.Windows.Forms.Timer initialLaunch;
        public System.Windows.Forms.CheckBox staticLightVertexColored;
        private System.Windows.Forms.Label antialiasingLabel;
        public System.Windows.Forms.TrackBar antialiasingSlider;
        private System.Windows.Forms.Button antialiasingDefault;
        public System.Windows.Forms.CheckBox anisotropicTextures;
        public System.Windows.Forms.CheckBox gpuMipmaps;
        public System.Windows.Forms.CheckBox textureUpscale;
        private System.Windows.Forms.ListBox engineStatus;
        private System.Windows.Forms.Timer engineStatusTimer;
        public System.Windows.Forms.CheckBox cheatDumbAI;
        private System.Windows.Forms.Label cogMaxSynchronousLabel;
        public System.Windows.Forms.TrackBar cogMaxSynchronous;
        private System.Windows.Forms.Button cogSyncDefault;
        public System.Windows.Forms.CheckBox staticLightSurfaceEmissive;
        public System.Windows.Forms.CheckBox renderVSync;
        public System.Windows.Forms.CheckBox modelLODs;
        public System.Windows.Forms.CheckBox bilinearFiltering;
        private System.Windows.Forms.CheckBox vr;
        private System.Windows.Forms.TabPage tabCellPortal;
        private System.Windows.Forms.Button renderClearCam;
        private System.Windows.Forms.Button renderMarkCam;
        public System.Windows.Forms.CheckBox renderCellAndPortal;
        private System.Windows.Forms.Label cpdebugEndLabel;
        private System.Windows.Forms.Label cpdebugstartLabel;
        public System.Windows.Forms.TrackBar cpdebugEnd;
        public System.Windows.Forms.TrackBar cpdebugStart;
        public System.Windows.Forms.CheckBox cpSingleLevel;
        private System.Windows.Forms.Label cplevelinfo;
        private System.Windows.Forms.GroupBox groupBox9;
        public System.Windows.Forms.CheckBox adjoinAccepted;
        public System.Windows.Forms.CheckBox adjoinRejectedNormal;
        public System.Windows.Forms.CheckBox adjoinRejectedViewClip;
        public System.Windows.Forms.CheckBox adjoinRejectedFrustum;
        private System.Windows.Forms.GroupBox cellportalDebugTools;
        public System.Windows.Forms.CheckBox useCPlib;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button precacheTextures;
        private System.Windows.Forms.TabPage tabThingAnim;
        private System.Windows.Forms.Button animLoadKey;
        private System.Windows.Forms.Button animSaveKey;
        private System.Windows.Forms.Button saveSFA;
        private System.Windows.Forms.Button openSFA;
        private System.Windows.Forms.Button newSFA;
        private System.Windows.Forms.Label label6;
        public System.Windows.Forms.NumericUpDown animDuration;
        public AnimTimeline animTimeline1;
        public System.Windows.Forms.CheckBox animChooseThing;
        public System.Windows.Forms.Label chosenThingLabel;
        public System.Windows.Forms.GroupBox animTrackControls;
        private System.Windows.Forms.Label label9;
        public DraggableNumericUpDown trackOrientR;
        public DraggableNumericUpDown trackOrientY;
        public DraggableNumericUpDown trackOrientP;
        private System.Windows.Forms.Label label8;
        public DraggableNumericUpDown trackPosZ;
        public DraggableNumericUpDown trackPosY;
        private System.Windows.Forms.Label label7;
        public DraggableNumericUpDown trackPosX;
        public System.Windows.Forms.ComboBox trackMarker;
        public System.Windows.Forms.NumericUpDown animTimeSnap;
        private System.Windows.Forms.Label label10;
        public System.Windows.Forms.CheckBox animLooping;
        private System.Windows.Forms.Button animSnapshot;
        public System.Windows.Forms.CheckBox animPlay;
        private System.Windows.Forms.Label label11;
        public System.Windows.Forms.TextBox animSyncSound;
        private System.Windows.Forms.Button animReverse;
        private System.Windows.Forms.TabPage tabAudio;
        private System.Windows.Forms.CheckBox allowMusicCheckbox;
        public System.Windows.Forms.CheckBox engineAudioGeometry;
        public System.Windows.Forms.CheckBox engineAutoAudioEnvironment;
        private YouTubeButton youTubeButton2;
        public System.Windows.Forms.CheckBox audioDoppler;
        private System.Windows.Forms.Button transformTurret;
        public System.Windows.Forms.CheckBox engineRaycastStartingSector;
        public System.Windows.Forms.CheckBox hintbubbles;
        public System.Windows.Forms.CheckBox tutorial;
        public System.Windows.Forms.CheckBox lightingShadows;
        public System.Windows.Forms.CheckBox renderBloom;
        public System.Windows.Forms.CheckBox lightingColorExtensions;
        private System.Windows.Forms.GroupBox groupBox7;
        public System.Windows.Forms.Button autoconfigureEnhanced;
        public System.Windows.Forms.Button autoconfigureNostalgic;
        public System.Windows.Forms.Button cheatGiveEverything;
        public System.Windows.Forms.CheckBox neo;
        public System.Windows.Forms.CheckBox renderParticlesUpgrade;
        public System.Windows.Forms.CheckBox rendererBumpMaps;
        public System.Windows.Forms.TrackBar bumpmapStrength;
        private System.Windows.Forms.Label bumpmapStrengthlabel;
        public System.Windows.Forms.CheckBox rendererBitCrush;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        public System.Windows.Forms.NumericUpDown gamma;
        public System.Windows.Forms.NumericUpDown exposure;
        private System.Windows.Forms.Label bloomStrengthLabel;
        public System.Windows.Forms.TrackBar bloomStrength;
        private System.Windows.Forms.Button shutdownlevelbutton;
        private System.Windows.Forms.Button randomlevelbutton;
        public System.Windows.Forms.CheckBox lightingShadowsGeo;
        private System.Windows.Forms.Label shadowStrengthLabel;
        public System.Windows.Forms.TrackBar shadowStrength;
        private System.Windows.Forms.ComboBox gametype;
        private System.Windows.Forms.Button lastlevelButton;
        private System.Windows.Forms.TrackBar masterVolumeSlider;
        private System.Windows.Forms.Label mastervollabel;
        private System.Windows.Forms.Button openlevelinNED;
        private System.Windows.Forms.ComboBox loglevelcombo;
        private System.Windows.Forms.Label label3;
        public System.Windows.Forms.CheckBox lightingAllLightShadows;
        private System.Windows.Forms.TabPage tabPlugins;
        private System.Windows.Forms.ListView pluginList;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.ColumnHeader columnHeader8;
        private System.Windows.Forms.GroupBox pluginDetailsGroup;
        private System.Windows.Forms.CheckedListBox pluginPermissions;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox pluginDetailsAuthor;
        private System.Windows.Forms.TextBox pluginDetailsName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox pluginDetailsDesc;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.ListView pluginAttributions;
        private System.Windows.Forms.ColumnHeader columnHeader9;
        private System.Windows.Forms.ColumnHeader columnHeader10;
        private System.Windows.Forms.TextBox pluginDetailsHomepage;
        private System.Windows.Forms.TextBox pluginDetailsAuthorEmail;
        private System.Windows.Forms.CheckBox pluginDetailsEnabled;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.PictureBox pluginDetailsVerified;
        private System.Windows.Forms.ColumnHeader columnHeader11;
        private System.Windows.Forms.CheckBox pluginDetailsAutoupdate;
        private System.Windows.Forms.Button pluginDetailsBrowseTo;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.TextBox currentLevelFile;
        private System.Windows.Forms.TextBox episodeSearch;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.CheckBox allowSoundCheckbox;
        public System.Windows.Forms.CheckBox enablePlayerAI;
        public System.Windows.Forms.CheckBox enableRightClickAIAttack;
        public System.Windows.Forms.CheckBox engineDrawAIDebug;
        public System.Windows.Forms.ComboBox episodeFilterGame;
        private System.Windows.Forms.Button resetSpectator;
        private System.Windows.Forms.Button generateOBJ;
        public System.Windows.Forms.CheckBox indyDynamicSectorLight;
        private System.Windows.Forms.Label label23;
        public System.Windows.Forms.ComboBox engineDebugInfo;
        public System.Windows.Forms.CheckBox smoothkeyframes;
        public System.Windows.Forms.CheckBox animatorFramePreview;
        public System.Windows.Forms.CheckBox animatorAutoScroll;
        private System.Windows.Forms.GroupBox executeCogGroup;
        private System.Windows.Forms.Button executeCogExecute;
        private System.Windows.Forms.TextBox executeCogText;
        public System.Windows.Forms.CheckBox cheatDKMode;
        public System.Windows.Forms.CheckBox cheatGibbing;
        public System.Windows.Forms.CheckBox cheatCSpawnsActors;
        public System.Windows.Forms.CheckBox lightingAllThingShadows;
        public System.Windows.Forms.CheckBox cheatSlomoCam;
        private System.Windows.Forms.Button simCloneWorld;
        public System.Windows.Forms.CheckBox cheatAutoBadass;
        private System.Windows.Forms.Button transformMax;
        private System.Windows.Forms.ListBox transformActorList;

        /// <summary>
        /// Order matters here: the controls must exist before the marker list and sliders are
        /// touched, which is why InitializeComponent runs first.
        /// </summary>
        public ValvilioMain(string[] _CommandLineArgs)
        {
            CommandLineArgs = _CommandLineArgs;

            InitializeComponent();

            // Enum.GetNames returns the MarkerType names ordered by their underlying values, so
            // item index 0 is the lowest-valued marker type. Setting SelectedIndex to 0 throws if
            // the enum has no members.
            trackMarker.Items.AddRange(Enum.GetNames(typeof(Animation.MarkerType)));
            trackMarker.SelectedIndex = 0;

            // The ValueChanged handlers are called directly with a fresh EventArgs, so whatever
            // they do runs once for the starting values set by InitializeComponent, not only after
            // the user moves a slider.
            fieldOfViewSlider_ValueChanged(fieldOfViewSlider, new EventArgs());
            antialiasingSlider_ValueChanged(antialiasingSlider, new EventArgs());
            cogMaxSynchronous_ValueChanged(cogMaxSynchronous, new EventArgs());

            // The flag is set true before the assignment and false right after, so it is raised
            // only for this one programmatic change.
            updatingControls = true;
            // Audio.MasterVolume is scaled by 100 to fit the integer slider range, so a volume of
            // 0.75 shows as 75; the cast truncates, so 0.755 becomes 75.
            // The slider only reaches 100, so a louder -vol shows as 100 without changing the volume.
            masterVolumeSlider.Value = Math.Max(0, Math.Min(100, (int)(Audio.MasterVolume * 100.0)));
            updatingControls = false;
        }

        /// <summary>
        /// Shutdown runs with unloadCore set to true so core resources are released too, and only
        /// after that is the static ValvilioRunning flag cleared.
        /// </summary>
        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Passing true makes Resource.Cleanup release core resources as well.
            ShutdownJK(true);
            ValvilioRunning = false;
        }

        /// <summary>
        /// Tears down the running engine in a fixed order. Physics stops first, then the renderer,
        /// and then audio, which stops all sounds before cleaning them up and cleaning up geometry.
        /// Next the option and cheat values are copied into Settings.Default, and only after that
        /// are networking and resources shut down. When unloadCore is false, the first and third
        /// arguments to Resource.Cleanup are false, while the second is always true. The flag is
        /// cleared before the lists are emptied, so a re-entrant call made after that point returns
        /// early.
        /// </summary>
        public void ShutdownJK(bool unloadCore)
        {
            // Makes repeated calls harmless: a second call after a completed shutdown returns
            // here, because the flag is already false.
            if (!JKInitialized)
                return;

            // The renderer and physics are shut down before the sound cleanup, which passes
            // StartupSplash.musicchan to CleanupAllSounds.
            PhysicsExperiment.Shutdown();
            worldRenderer1.Shutdown();
            Audio.StopAllSounds(true);
            Audio.CleanupAllSounds(StartupSplash.musicchan);
            Audio.CleanupGeometry(true);
            // Each setting is read from its live source, which may be a property, a field or a
            // checkbox's Checked state. The copy happens while the controls and the renderer are
            // still in place, so the values reflect what the user last chose. The values are only
            // assigned to Settings.Default here; no Save call is made in this method.
            Valvilio.Properties.Settings.Default.MouseInverted = mouseInverted;
            Valvilio.Properties.Settings.Default.AllowCutscenes = allowCutscenes;
            Valvilio.Properties.Settings.Default.AllowMusic = Audio.AllowMusic;
            Valvilio.Properties.Settings.Default.VSync = vsync;
            Valvilio.Properties.Settings.Default.HintBubbles = isHintBubbles;
            Valvilio.Properties.Settings.Default.Tutorial = isTutorial;
            Valvilio.Properties.Settings.Default.DumbAI = cheatDumbAI.Checked;
            Valvilio.Properties.Settings.Default.Invulnerability = cheatInvunerable.Checked;
            Valvilio.Properties.Settings.Default.Gibbing = cheatGibbing.Checked;
            Valvilio.Properties.Settings.Default.DKMode = cheatDKMode.Checked;
            Valvilio.Properties.Settings.Default.CSpawnActors = cheatCSpawnsActors.Checked;
            Valvilio.Properties.Settings.Default.SloMoCam = cheatSlomoCam.Checked;
            Valvilio.Properties.Settings.Default.AutoBadass = cheatAutoBadass.Checked;
            // Networking shuts down after the settings copy and before resources are released.
            Net.Shutdown();
            // The first and third flags follow unloadCore, the second is always true, and the
            // string names the caller.
            Resource.Cleanup(unloadCore, true, unloadCore, "ShutdownJK");
            PatchFileGOBs.Clear();

            // GUI resources are cleaned up separately, after the engine resources.
            GUIResource.Cleanup();

            // Cleared only after every subsystem has been released, so the guard at the top stays
            // true until the cleanup above has finished.
            JKInitialized = false;

            // Invalidate asks the renderer control to repaint now that the engine is down.
            worldRenderer1.Invalidate();
            // The episode, hidden-episode and plugin lists are emptied so that a later
            // initialization can fill them again without duplicates.
            episodeList.Items.Clear();
            hiddenEpisodeItems.Clear();
            pluginList.Items.Clear();
        }

        /// <summary>
        /// Both accessors go through Program.MainForm instead of this, so they act on the program's
        /// registered main form, which may not be the instance this property is called on.
        /// </summary>
        public bool SidePanelVisible
        {
            get { return Program.MainForm.splitContainer1.Visible; }
            set
            {
                // Returns early when nothing would change, so the renderer is not reparented for
                // nothing.
                if (this.SidePanelVisible == value)
                {
                    return;
                }
                if (!value)
                {
                    // The renderer is reparented to the form before the split container is hidden,
                    // since hiding the container would also hide a renderer still inside Panel1.
                    Program.MainForm.worldRenderer1.Parent = Program.MainForm;
                    Program.MainForm.splitContainer1.Visible = false;
                }
                else
                {
                    // To show the panel, the renderer goes back into Panel1 before the container
                    // becomes visible again.
                    Program.MainForm.worldRenderer1.Parent = Program.MainForm.splitContainer1.Panel1;
                    Program.MainForm.splitContainer1.Visible = true;
                }
            }
        }

        /// <summary>
        /// Plain wrapper around _WasNeo with no checks; a null value means no value has been
        /// assigned since the form was built.
        /// </summary>
        public bool? WasNeo
        {
            get { return _WasNeo; }

            set { _WasNeo = value; }
        }

    }
}
