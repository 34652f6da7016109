/*
 * Hosts the 3D view of a loaded level inside a Windows Forms control and runs each frame of it.
 * Load prepares a level: player slots, the COG startup broadcast, Created calls, a respawn and the
 * level vertex buffer. Each Process call then advances COGs, the level, the camera, audio and
 * input, and draws the frame. Shutdown tears all of this down in a fixed order, and Init recreates
 * the renderer. Drawing goes through RenderWorld, which takes the top of a stack of visibility
 * results, draws base and translucent passes plus one additive pass per dynamic light, and is
 * reused for emissive, VR-eye, shadow-depth and bitmap captures. Mouse and keyboard handlers drive
 * the local player, the spectator offsets or the ghost camera, RenderGUI draws tooltips, the HUD
 * and debug text on top, and OnPaint draws a splash screen whenever no renderer exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using FMOD;

namespace Valvilio
{
	/// <summary>
	/// The control owns the renderer, the loaded level and the per-frame loop. OnMouseMove writes
	/// the ghost orientation back through Game.WorldRenderer, so that property must refer to this
	/// instance for the ghost camera to turn.
	/// </summary>
	public class WorldRenderer:Control
	{
		/// <summary>
		/// Non-null only from Init until Shutdown. OnPaint checks it to choose between doing
		/// nothing (the 3D loop draws) and drawing the splash screen.
		/// </summary>
		public Renderer renderer;
		JKL _jkl;
		public JKL jkl { get { return _jkl; } set { _jkl = value; } }
		/// <summary>
		/// Set at the end of Init and cleared in Shutdown. WantShutdown is checked at the top of
		/// Process, which then calls Shutdown and skips the rest of that frame.
		/// </summary>
		public bool Initialized;
		public bool WantShutdown;
		/// <summary>
		/// Passed to PerformMouseLook as invertY and flipped by F2. With true, moving the mouse
		/// down raises the pitch.
		/// </summary>
		public bool mouseInverted = true;
		public bool ShowHUD = true;
		public VBOHelper levelVBO;
		public Camera Camera;
		/// <summary>
		/// The channel returned by the camera sector's PlaySound is kept here and handed back on
		/// the next frame. It is stopped once the camera is in no sector, and again at Shutdown.
		/// </summary>
		Audio.Channel lastSectorSound;
		/// <summary>
		/// Looping ambience started the first time RenderWorld draws the out-of-sector view. It is
		/// stopped, with a one-shot cue, when a later non-depth pass finds the camera back inside a
		/// sector.
		/// </summary>
		Audio.Channel l33thaxAmbience;
		public EnvironmentDetector environ;
		/// <summary>
		/// Multiplies the clamped dt in Process. Process rewrites it every frame: the slomo engine
		/// may set it when the slomo camera cheat is on, otherwise it becomes 0.1 with
		/// WantManualSlomo and 1.0 without. Each frame is therefore scaled by the value chosen on
		/// the previous frame.
		/// </summary>
		public double TimeScale = 1.0f;
		public bool WantManualSlomo;
		/// <summary>
		/// Texture id loaded in Init. RenderGUI draws it in the top-right corner whenever the
		/// camera position lies in no sector.
		/// </summary>
		uint neotex;
		/// <summary>
		/// Frozen copy of the camera made by MarkCamera. While it is set, visibility is computed
		/// from it, rendering uses the ghost position and orientation, and mouse and movement keys
		/// steer the ghost instead of the player.
		/// </summary>
		Camera MarkedCamera;
		/// <summary>
		/// Free camera state used when a recording plays back or a camera is marked. OnMouseMove
		/// turns it and the movement block in Process moves it.
		/// </summary>
		public Vec3 ghostCamPos = Vec3.Zero;
		public Orient ghostCamOrient = Orient.Zero;
		/// <summary>
		/// Keeps the first-person model's light level between frames. RenderPOV passes the summed
		/// light through it only when ColorExtensions is on and the pass is not emissive-only.
		/// </summary>
		Thing.FinalLightInterpolator povLightInterpolator = new Thing.FinalLightInterpolator();
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The numeric values 0, 1 and 2 also index CamEntries, and F1 steps through them modulo
		/// Cutscene + 1.
		/// </summary>
		public enum CameraModeType{
			FirstPerson,
			ThirdPerson,
			Cutscene
			};
		public enum RenderListMode
		{
			Things,
			Sectors
		}
		/// <summary>
		/// RenderWorld draws BaseGeometry with depth writes, then TransparentGeometry without depth
		/// writes, then SpecialEffect additively. The pass is stored in RenderPassInfo.Pass.
		/// </summary>
		public enum RenderPass
		{
			BaseGeometry,
			TransparentGeometry,
			SpecialEffect
		}
		/// <summary>
		/// Stored per source thing in LightInstance.SourceIlluminateMap. RenderPOV lights the
		/// player's first-person model with a light only if the player has no entry in the map or
		/// has one with Illuminate set.
		/// </summary>
		[Flags]
		public enum SourceIlluminateFlag
		{
			Illuminate = 1 << 0,
			CastShadow = 1 << 1
		}
		public enum TooltipType
		{
			Newbie,
			PowerUser,
			Developer
		}
		CameraModeType _CameraMode = CameraModeType.FirstPerson;
		/// <summary>
		/// A live local player forces ThirdPerson while killed or falling, unless a recording is
		/// playing or a first-person focus override is set. In every other case the stored mode is
		/// returned, so the setter's value can differ from what the getter reports.
		/// </summary>
		public CameraModeType CameraMode { get {
				if (Game.LocalPlayer != null)
				{
					if(!Game.IsPlayingRecording && CameraFocusOverride_FirstPerson == null)
					if (Game.LocalPlayer.Killed || Game.LocalPlayer.IsFalling)
						return CameraModeType.ThirdPerson;
				}
				return _CameraMode;
			}set{
				_CameraMode = value; } }

		public List<HUDMessage> HUDMessages = new List<HUDMessage>();
		/// <summary>
		/// One line of the centred HUD text. Time counts up in RenderGUI, and the message is
		/// removed once it reaches 5 seconds.
		/// </summary>
		public class HUDMessage
		{
			public string Message;
			public double Time;
			public HUDMessage(string _Message) { Message = _Message; }
		}
		/// <summary>
		/// Keeps at most three messages and drops the oldest first. A fourth message evicts the one
		/// at index 0.
		/// </summary>
		public void AddHUDMessage(string msg)
		{
			HUDMessages.Add(new HUDMessage(msg));
			while (HUDMessages.Count > 3)
			{
				HUDMessages.RemoveAt(0);
			}
		}

		/// <summary>
		/// Cached tint for the current frame. Process sets it back to null at the start of each
		/// frame, so the first read in a frame samples the camera's sector again.
		/// </summary>
		Color4? _CameraTint;

		/// <summary>
		/// Returns white when the camera is in no sector or the sector tint is black. Otherwise the
		/// tint is pulled 87.5% of the way toward its own weighted gray and passed through
		/// UnitColorRGB. Because it reads jkl and Camera, it must not be read before a level and a
		/// camera exist.
		/// </summary>
		public Color4 CameraTint { get { 
				if(_CameraTint == null)
				{
					_CameraTint = Color4.white();
					Sector sec = jkl.GetSectorByPoint(Camera.Position, 0.0);
					if(sec != null)
					{
						if(sec.Tint.r != 0.0f || sec.Tint.g != 0.0 || sec.Tint.b != 0.0f)
					{
						Color4 tint = sec.Tint;
						double grayscalePower = 0.875;
						// k is the weighted gray of the tint. For a tint of (1,0,0), k = 0.3, red
						// becomes 1 + 0.875*(0.3-1) = 0.3875, and green and blue both become
						// 0.2625, before UnitColorRGB.
						double k = (0.3 * tint.r) + (0.6 * tint.g) + (0.1 * tint.b);
						tint.r += grayscalePower * (k - tint.r);
						tint.g += grayscalePower * (k - tint.g);
						tint.b += grayscalePower * (k - tint.b);
						_CameraTint = tint.UnitColorRGB;
					}
					}
				}
				return _CameraTint.Value; } }


		/// <summary>
		/// One dynamic light for a single frame, built by DetermineLights or added by actor and
		/// sector AccumulateSpecialLights. RenderWorld and RenderPOV read it, and a fresh list is
		/// built for each main render.
		/// </summary>
		public class LightInstance
		{
			/// <summary>
			/// Maps each source thing to how this light treats it. DetermineLights gives a thing's
			/// own light Illuminate only when its Fieldlight flag is set, and a saber light always
			/// gets Illuminate.
			/// </summary>
			public Dictionary<Thing, SourceIlluminateFlag> SourceIlluminateMap = new Dictionary<Thing, SourceIlluminateFlag>();

			public Vec3 Position;
			public double Value;
			/// <summary>
			/// The light's reach is twice its value. A saber light of 0.65 reaches 1.3 units, and
			/// that reach also sets the far plane of its shadow cameras.
			/// </summary>
			public double Radius { get { return Value * 2.0; } }
			public Color4 Color;
			/// <summary>
			/// Set by RenderWorld when no sector or thing lies inside the light's culling box.
			/// RenderPOV then skips the light for the first-person model.
			/// </summary>
			public bool Skip;
			public bool CastShadows;
		}
		/// <summary>
		/// Settings shared by one render pass and every render-list entry it draws. RenderWorld
		/// fills the lighting switches from the main form's checkboxes on each call, and
		/// SetupRenderPass picks the shader from EmissiveOnly, DepthOnly, Light and Pass.
		/// </summary>
		public class RenderPassInfo
		{
			public Camera Camera;
			public Thing CameraThing;
			public RenderPass Pass;
			public LightInstance Light;
			public bool DepthOnly;
			public bool EmissiveOnly;
			public bool Textures;
			public bool GeoLightExtraSector = false;
			public bool GeoLightExtraSurface = false;
			public bool GeoLightSurfaceEmissive = false;
			public bool GeoLightVertex = false;
			public bool GeoLightVertexColored = false;
			public bool ThingLightAmbientSector = false;
			public bool ThingLightExtraSector = false;
			public bool ThingLightSelf = false;
		}

		/// <summary>
		/// Near and far ends of a projected pick ray. RenderWorld draws them as a sphere and a line
		/// while debugging a marked camera.
		/// </summary>
		public class MarkedProjectedPoint
		{
			public Vec3 NearPoint;
			public Vec3 FarPoint;
		}
		public List<MarkedProjectedPoint> MarkedProjectedCameraPoints = new List<MarkedProjectedPoint>();

		/// <summary>
		/// True while the cursor is hidden and kept at the centre for mouse-look without a button
		/// held. In this mode the keyboard and mouse are read through JK control functions instead
		/// of raw keys.
		/// </summary>
		public bool FPSMouse;
		/// <summary>
		/// Screen position to restore when capture ends. It is set by a left-button capture and by
		/// EnableFPSMouse, and cleared when the cursor is put back.
		/// </summary>
		Point? saveMousePt;
		bool MiddleMouseDown = false;
		/// <summary>
		/// Counts Cursor.Hide calls made on left-button press, so that OnMouseUp can call Show the
		/// same number of times.
		/// </summary>
		int CursorHides = 0;

		/// <summary>
		/// Thing shown with the animated three-ring marker in RenderGUI. Shutdown clears it.
		/// </summary>
		public Thing Target;
		double TargetTime;
		/// <summary>
		/// Palette indices into dflt.cmp, one color for each of the three target rings.
		/// </summary>
		public int[] TargetColors = new int[3] { 16, 216, 223 };

		/// <summary>
		/// Offset added to the first-person camera. Process moves it back toward zero by
		/// POVShakePositionResetSpeed * dt each frame, and the orientation shake decays the same
		/// way.
		/// </summary>
		public Vec3 POVShakePosition = Vec3.Zero;
		public double POVShakePositionResetSpeed;
		public Orient POVShakeOrient = Orient.Zero;
		public double POVShakeOrientResetSpeed;
		/// <summary>
		/// Not read anywhere in the code shown.
		/// </summary>
		Orient thingorient = new Orient(-10, 60, 0);


		/// <summary>
		/// Weapon bob inputs for povmat: x and y scale the sideways and vertical offsets, z scales
		/// a roll, and WaggleValue is the phase. The phase advances with player speed times
		/// WaggleSpeed and is reset to 0 whenever the player stands still.
		/// </summary>
		public Vec3 Waggle = Vec3.Zero;
		public double WaggleSpeed;
		public double WaggleValue = 0.0;


		/// <summary>
		/// Latches for the force-power and item keys, so that the activate and deactivate calls run
		/// only when the held state changes.
		/// </summary>
		bool usingforcepower,usingitem;
		/// <summary>
		/// Force powers are cycled within inventory bins 21 to 34 and items within bins 40 to 51.
		/// These starting values are the first bin of each range.
		/// </summary>
		int SelectedForcePowerBin = 21;
		int SelectedItemBin = 40;
		/// <summary>
		/// Seconds left to show the selected item or force-power icon. Cycling sets it to 3, and
		/// RenderGUI counts it down by dt.
		/// </summary>
		double ShowItemTime;
		double ShowForcePowerTime;


		/// <summary>
		/// Camera magnification that eases linearly from its value at request time to a target over
		/// a delay. CamEntry.Process advances it every frame.
		/// </summary>
		public class CamMag
		{
			public double Zoom = 1.0;
			double StartZoom = 1.0f;
			double TargetZoom = 1.0f;
			double Time = 0.0;
			double Delay = 0.0;
			/// <summary>
			/// Does nothing unless a transition is running. For a change from 1 to 2 over 0.5 s, a
			/// frame at Time = 0.25 gives 1.5, and the frame that reaches 0.5 snaps to 2 and clears
			/// Time and Delay.
			/// </summary>
			public void Process(double dt)
			{
				if (Delay > 0.0)
				{
					Time += dt;
					if (Time >= Delay)
					{
						Zoom = TargetZoom;
						Time = 0.0;
						Delay = 0.0;
					}
					else
					{
						Zoom = MathLib.InterpolateLinear(StartZoom, TargetZoom, Time / Delay);
					}
				}
			}
			/// <summary>
			/// A delay of zero or less applies the target at once. Otherwise the transition starts
			/// from the current Zoom, so a new request made mid-transition continues from wherever
			/// the zoom is.
			/// </summary>
			public void SetTargetZoom(double target, double delay)
			{
				if (delay <= 0.0)
				{
					Zoom = target;
					Delay = 0.0;
					return;
				}
				StartZoom = Zoom;
				TargetZoom = target;
				Time = 0.0;
				Delay = delay;
			}
		}
		/// <summary>
		/// Per-camera-mode state: an optional focus thing, the magnification, and for Cutscene a
		/// secondary thing that the camera is turned to face.
		/// </summary>
		public class CamEntry
		{
			public Thing Thing;
			public CamMag Mag = new CamMag();

			public Thing SecondaryFocus;

			public bool PosInterp, LookInterp;
			public double InterpTime;

			public void Process(double dt)
			{
				Mag.Process(dt);
			}
		}

		/// <summary>
		/// Three entries indexed by CameraModeType. The array is null from Shutdown until Init, and
		/// during that time the focus override properties read null and ignore writes.
		/// </summary>
		public CamEntry[] CamEntries;
		/// <summary>
		/// When set, replaces the FOV slider value, and the mode's zoom is then not applied.
		/// </summary>
		public double? CamFOVOverride;
		public WorldRenderer()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Calls Shutdown first, so it can also restart a running view. It then builds a new
		/// renderer, sets the viewport and initial GL state, honors a -fullscreen argument and
		/// creates the three camera entries.
		/// </summary>
		public void Init()
		{
			Shutdown();
			renderer = new Renderer(this);
			// The GL calls in this block are made inside the renderer's Context scope, which is
			// disposed when the block ends.
			using (renderer.Context)
			{
				renderer.SetupViewport(ClientRectangle, new Box2(ClientRectangle));
				gl.FrontFace(gl.CCW);
				gl.Disable(gl.CULL_FACE);
				gl.Disable(gl.ALPHA_TEST);
				neotex = renderer.LoadImage(Program.GetEmbeddedFile("forcepenis.png")); 
			}

			Initialized = true;
			if (new List<string>(Program.MainForm.CommandLineArgs).Contains("-fullscreen"))
			{
				SetFullscreen(true);
			}
			// Created after SetFullscreen, so the FPS mouse switch made for -fullscreen does not
			// depend on the camera entries.
			CamEntries = new CamEntry[]{
				new CamEntry(),
				new CamEntry(),
				new CamEntry()
			};
		}
		/// <summary>
		/// Reads and decodes the resource on every access and returns its first bitmap, or null
		/// when the resource is absent. The same holds for BKLoading.
		/// </summary>
		public Bitmap BKMain
		{
			get
			{
				Stream file = Resource.GetFile("bkmain.bm");

				if (file == null)
					return null;

				return new BMImage("bkmain.bm", file, null, false).Bitmaps[0];
			}
		}
		public Bitmap BKLoading
		{
			get
			{
				Stream file = Resource.GetFile("bkloading.bm");

				if (file == null)
					return null;

				return new BMImage("bkloading.bm", file, null, false).Bitmaps[0];
			}
		}
		/// <summary>
		/// Draws only while renderer is null, that is before Init or after Shutdown, because the 3D
		/// loop otherwise owns the surface. The splash shows a GUI screen, or a hatch pattern when
		/// none are loaded, then a status message and the control size in the bottom-left corner.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (renderer != null)
			{
				return;
			}
			if (DesignMode)
			{
				e.Graphics.FillRectangle(new SolidBrush(Color.DarkBlue), ClientRectangle);
				e.Graphics.DrawString("designer mode", new Font("Verdana", 16.0f), new SolidBrush(Color.White), new Point(0,0));
				return;
			}
			
			Graphics g = e.Graphics;

			if (GUIResource.Screens.Count == 0)
			{
				HatchBrush hb = new HatchBrush(HatchStyle.WideUpwardDiagonal, Color.FromArgb(30, 5, 00), Color.Black);
				g.FillRectangle(hb, ClientRectangle);
			}
			else
			{
				// While a level is loading, screen 6 is forced. The loop below wraps the index
				// into range, so index 7 with five screens becomes 2.
				if (Program.MainForm.loadingLevel)
					ScreenIndex = 6;
				while (ScreenIndex >= GUIResource.Screens.Count)
				{
					ScreenIndex -= GUIResource.Screens.Count;
				}

				GUIResource.Screens[ScreenIndex].Draw(g, ClientRectangle);
			}
			
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;

			// Only the first matching condition sets the message: still initializing, then game
			// type not loaded, then no level chosen.
			string errorString = string.Empty;
			if (Program.MainForm.WaitingForInitialInit)
			{
				errorString = "Hang on to your butts...";
			}
			else
			{
				if (string.IsNullOrEmpty(errorString) && !Program.MainForm.JKInitialized) errorString = ("unable to load game type\ncheck game path");
				if (string.IsNullOrEmpty(errorString) && jkl == null) errorString = ("please pick level or cutscene");
			}
			if (!string.IsNullOrEmpty(errorString))
			{
				g.DrawString(errorString, new Font("Verdana", 24.0f, FontStyle.Bold), new SolidBrush(Color.Orange), new Box2(ClientRectangle), sf);
			}

			sf.Alignment = StringAlignment.Near;
			sf.LineAlignment = StringAlignment.Far;
			g.DrawString(ClientRectangle.Width+"x"+ClientRectangle.Height, new Font("Verdana", 16.0f, FontStyle.Bold), new SolidBrush(Color.Black), new Box2(ClientRectangle), sf);
			
		}
		/// <summary>
		/// Splash screen index. Shutdown sets it back to 7, and Y increments the current screen's
		/// Elementindex.
		/// </summary>
		int ScreenIndex = 7;
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			//the renderer control is entirely redrawn, there is no background.
		}
		/// <summary>
		/// The overloads only choose how the source and sender are wrapped and typed. A missing
		/// source or sender becomes -1 with type None, and the one-argument form also passes null
		/// for all four extra parameters.
		/// </summary>
		public void COGBroadcast(string name)
		{
			COGBroadcast(name, Flex.From(-1), COG.MessageParamType.None, Flex.From(-1), COG.MessageParamType.None, null, null, null, null);
		}
		public void COGBroadcast(string name, Thing senderRef)
		{
			COGBroadcast(name, Flex.From(-1), COG.MessageParamType.None, Flex.From(senderRef), COG.MessageParamType.Thing);
		}
		public void COGBroadcast(string name, Thing sourceRef, Surface senderRef, Flex param0 = null, Flex param1 = null, Flex param2 = null, Flex param3 = null)
		{
			COGBroadcast(name, Flex.From(sourceRef), COG.MessageParamType.Thing, Flex.From(senderRef), COG.MessageParamType.Surface, param0, param1, param2, param3);
		}
		public void COGBroadcast(string name, Thing sourceRef, Flex senderRef)
		{
			COGBroadcast(name, Flex.From(sourceRef), COG.MessageParamType.Thing, senderRef, COG.MessageParamType.System);
		}
		public void COGBroadcast(string name, Thing sourceRef, Thing senderRef, Flex param0 = null, Flex param1 = null, Flex param2 = null, Flex param3 = null)
		{
			COGBroadcast(name, Flex.From(sourceRef), COG.MessageParamType.Thing, Flex.From(senderRef), COG.MessageParamType.Thing, param0, param1, param2, param3);
		}
		public void COGBroadcast(string name, Thing sourceRef, Sector senderRef, Flex param0 = null, Flex param1 = null, Flex param2 = null, Flex param3 = null)
		{
			COGBroadcast(name, Flex.From(sourceRef), COG.MessageParamType.Thing, Flex.From(senderRef), COG.MessageParamType.Sector, param0, param1, param2, param3);
		}
		/// <summary>
		/// The autoexec COG, when present, gets the message first, then each level COG in list
		/// order. The jkl != null test is repeated on each step, so the loop stops if a handler
		/// clears the level, and COGs appended during the loop also receive the message.
		/// </summary>
		public void COGBroadcast(string name, Flex sourceRef, COG.MessageParamType sourceType, Flex senderRef, COG.MessageParamType senderType, Flex param0 = null, Flex param1 = null, Flex param2 = null, Flex param3 = null)
		{
			if (Program.MainForm.autoexec != null)
			{
				Program.MainForm.autoexec.Message(name, sourceRef, sourceType, senderRef, senderType, param0, param1, param2, param3, false);
			}
			for (int i = 0; jkl != null && i < jkl.COGs.Count; i++)
			{
				COG c = jkl.COGs[i];
				c.Message(name, sourceRef, sourceType, senderRef, senderType, param0, param1, param2, param3, false);
			}
		}
		/// <summary>
		/// Every COG's triggers are frozen before any COG is processed. Processing then runs
		/// autoexec first and the level COGs in order. The indexed loop reads Count on each step,
		/// so COGs added during processing also run this frame.
		/// </summary>
		void COGProcess(double dt, double truedt)
		{
			if (Program.MainForm.autoexec != null)
				Program.MainForm.autoexec.FreezeTriggers();
			foreach (COG cog in jkl.COGs)
				cog.FreezeTriggers();
			if (Program.MainForm.autoexec != null)
				Program.MainForm.autoexec.Process(dt, truedt);
			for (int i = 0; i < jkl.COGs.Count; i++)
			{
				jkl.COGs[i].Process(dt, truedt);
			}
		}
		/// <summary>
		/// Calls AutoAttach on every thing in the level, including destroyed ones. Load does this
		/// before anything else.
		/// </summary>
		void AutoAttachAll()
		{
			for (int i = 0; i < jkl.Things.Length; i++)
			{
				jkl.Things[i].AutoAttach();
			}
		}
		/// <summary>
		/// The order matters. Things attach before the COG startup broadcast, player things are
		/// disabled and slot 0 becomes the local player before COGs see "startup", Created runs
		/// after startup, Respawn(true) follows once COGs are running, and the level vertex buffer
		/// is built last. Render passes need that buffer through RenderRenderList.
		/// </summary>
		public void Load(JKL _jkl)
		{
			jkl = _jkl;

			AutoAttachAll();

			cp.Load(jkl);

			if (Program.MainForm.engineAudioGeometry.Checked)
			{
				Audio.LoadGeometry(jkl);
			}

			{
				bool staticLightVertex = Program.MainForm.staticLightVertex.Checked;
				bool staticLightVertexColored = Program.MainForm.staticLightVertexColored.Checked;

				Thing[] things = jkl.Things;

				// Collects the indices of things whose type flags equal Player exactly. Each gets
				// a player slot and the Disabled flag, and slot 0 is taken as the local player
				// below.
				List<int> ourPlayers = new List<int>();
				for (int i = 0; i < things.Length; i++)
				{
					if (things[i].ThingTypeFlags == Thing.ThingTypeFlag.Player)
						ourPlayers.Add(i);
				}
				Game.PlayerSlots = new Game.PLAYERSLOT[ourPlayers.Count];
				for (int i = 0; i < ourPlayers.Count; i++)
				{
					Game.PLAYERSLOT newone = new Game.PLAYERSLOT();
					newone.thingIndex = ourPlayers[i];
					things[newone.thingIndex].Flags |= Thing.Flag.Disabled;
					Game.PlayerSlots[i] = newone;
				}

				//set up player 0 as localplayer
				Game.LocalSlotIndex = 0;
				Log.Info("load level forcing non-MP  into player");
				if (Game.LocalPlayer != null)
				{
					Game.LocalPlayer.TransformIntoPlayer(true);
				}
				
				foreach (Thing t in jkl.Things)
				{
					if (t.Destroyed) continue;
					Player p = t as Player;
					if (p != null && p == Game.LocalPlayer)
					{
						InventoryBin[] bins = p.Inventory;
						for (int i = 0; i < bins.Length; i++)
						{
							InventoryBin bin = bins[i];
							COG symbol = bin.COG;
						}
					}
				}
				//create the system objects
				COGBroadcast("startup");
				// Stops here if jkl became null during the startup broadcast. The Created calls
				// and the vertex buffer are then skipped.
				if (jkl == null)
				{
					return;
				}
				foreach (Thing t in jkl.Things)
				{
					if (t.Destroyed) continue;
					t.Created();
				}
				//now that cogs are loaded, respawn for real
				Respawn(true);
				// Applies a start position given to the program. The pitch and yaw are applied
				// only when an orientation was given as well.
				if (Game.LocalPlayer != null && Program.TeleportPos.HasValue)
				{
					Game.LocalPlayer.Teleport(Program.TeleportPos.Value);
					if (Program.TeleportOrient.HasValue)
					{
						Game.LocalPlayer.SetAimPitch(Program.TeleportOrient.Value.pitch);
						Game.LocalPlayer.SetAimYaw(Program.TeleportOrient.Value.yaw);
					}
				}
				
				// Each surface appends its geometry to one shared helper, using the same
				// vertex-lighting options that RenderWorld later reads. The single buffer is then
				// generated and bound per sectors pass in RenderRenderList.
				levelVBO = new VBOHelper();
				for (int i = 0; i < jkl.Surfaces.Count; i++)
				{
					jkl.Surfaces[i].VBOShit(levelVBO, false, staticLightVertex, staticLightVertexColored);
				}
				levelVBO.GenerateSelfBuffer("levelVBO");
			}
		}
		/// <summary>
		/// Does nothing without a renderer. Otherwise, inside the renderer context, it deletes the
		/// renderer's textures and cleans up the geosets of every loaded model, skipping null
		/// models.
		/// </summary>
		public void DeleteAllTextures()
		{
			if (renderer != null)
			{
				using (renderer.Context)
				{
					renderer.DeleteAllTextures();
					foreach (Model m in Resource.Models.Values)
					{
						if (m == null) continue;
						foreach (Model.Geoset g in m.Geosets)
						{
							g.Cleanup();
						}
					}
				}
			}
		}
		/// <summary>
		/// Teardown order matters. COGs hear "shutdown" while the level still exists. The level is
		/// flagged and disposed before sounds and geometry are released, and DeleteAllTextures runs
		/// before the renderer is disposed, because it does nothing once renderer is null. The
		/// final Invalidate makes OnPaint draw the splash, which it only does with no renderer.
		/// </summary>
		public void Shutdown()
		{
			PluginManager.OnShutdownLevelPre();
			if (!DesignMode) COGBroadcast("shutdown");
			Initialized = false;

			SetFullscreen(false);
			DisableFPSMouse(true);
			Target = null;


			if (jkl != null)
			{
				jkl.ShuttingDown = true; //let things know so they don't access textures
				jkl.Dispose();
				jkl = null;
			}
			Audio.StopSong();
			if (lastSectorSound != null)
			{
				lastSectorSound.Stop();
				lastSectorSound = null;
			}
			// Resets the camera state. With CamEntries null, the two override setters below return
			// without doing anything.
			CameraMode = CameraModeType.FirstPerson;
			CamEntries = null;
			CamFOVOverride = null;

			CameraFocusOverride_FirstPerson = null;
			CameraFocusOverride_ThirdPerson = null;


			this.environ = null;



			if (!DesignMode) cp.Close();

			Audio.StopAllSounds(true);

			// Cleanup spares the startup splash music channel, so that music can keep playing
			// across levels.
			Audio.CleanupAllSounds(StartupSplash.musicchan);
			Audio.CleanupGeometry(false);
			Resource.ClearRegisteredSoundBuffers();

			PluginManager.OnShutdownLevelPost();
			if (levelVBO != null)
			{
				levelVBO.Dispose();
				levelVBO = null;
			}
			
			DeleteAllTextures();
			WantShutdown = false;
			if (renderer != null)
			{
				renderer.Dispose();
				renderer = null;
			}
			Resource.ClearRegisteredMemoryMaterials();
			Resource.ClearRegisteredMemoryAnimations();

			// Puts the splash back on screen 7 and asks for a repaint. OnPaint now draws it
			// because renderer is null.
			ScreenIndex = 7;
			Invalidate();
		}
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (DesignMode) return;
		}
		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			Focus();
		}
		/// <summary>
		/// The character's code is cast directly to Input.VirtualKey, so the code itself is the key
		/// code. Lowercase letters and the other characters passed in Process therefore select keys
		/// by their codes, not the letters they print as.
		/// </summary>
		bool IsKeyHeld(char c)
		{
			return Input.IsKeyDown(Input.VK_to_JK((Input.VirtualKey)c));
		}
		/// <summary>
		/// Mirrors the invulnerability and magnetic-seal checkboxes onto the local player's flags.
		/// Process calls it every frame, so unchecking a box removes the flag on the next frame.
		/// </summary>
		public void UpdatePlayerCheats()
		{
			if (Game.LocalPlayer == null) return;
			if (Program.MainForm.cheatInvunerable.Checked)
				Game.LocalPlayer.ActorFlags |= Actor.ActorFlag.Invulnerability;
			else
				Game.LocalPlayer.ActorFlags &= ~Actor.ActorFlag.Invulnerability;
			if (Program.MainForm.cheatMagSealed.Checked)
			{
				Game.LocalPlayer.Flags |= Thing.Flag.MagneticallySealed;
			}
			else
			{
				Game.LocalPlayer.Flags &= ~Thing.Flag.MagneticallySealed;
			}
		}
		/// <summary>
		/// Does nothing without a level or a local player. Unless disableKill is set, the player is
		/// first killed by itself. The player is then revived with full health and cleared
		/// animations, the "newplayer" message is broadcast, and the give-everything cheat runs
		/// when its checkbox is on. Load passes true so that no kill happens on level start.
		/// </summary>
		public void Respawn(bool disableKill=false)
		{
			if (jkl == null || Game.LocalPlayer == null) return;
			if (!disableKill)
			if (Game.LocalPlayer != null && !Game.LocalPlayer.Killed)
			{
				Game.LocalPlayer.Kill(Game.LocalPlayer);
			}
			Log.Info("RESPAWN DESIRED");
			Actor p = Game.LocalPlayer;
			{
				if (p != null)
				{
					// Clears the PlayerThePlayer flag, then revives the player. The broadcast
					// afterward lets COGs set the new player up.
					p.Flags &= ~Thing.Flag.PlayerThePlayer;
					p.Killed = false;
					p.Health = p.MaxHealth;
					if (p.ModelState != null) p.ModelState.ClearAllAnimations();
					if (p.SithPuppet!=null) p.SithPuppet.ClearAll(p);

					COGBroadcast("newplayer", p, p);
				}
			}
			if (Program.MainForm.cheatAutoBadass.Checked)
			{
				Program.MainForm.cheatGiveEverything_Click(Program.MainForm.cheatGiveEverything, new EventArgs());
			}
		}
		public CameraModeType CameraFocusOnNextFrame;
		/// <summary>
		/// Focus override for first person, stored in CamEntries[FirstPerson].Thing. Setting it
		/// also stops the CameraMode getter from forcing ThirdPerson when the player dies or falls.
		/// </summary>
		public Thing CameraFocusOverride_FirstPerson {
			get { if (CamEntries == null || CamEntries[(int)(CameraModeType.FirstPerson)] == null) return null; return CamEntries[(int)(CameraModeType.FirstPerson)].Thing; }
			set
			{
				if (CamEntries == null || CamEntries[(int)(CameraModeType.FirstPerson)] == null) return;
				CamEntries[(int)(CameraModeType.FirstPerson)].Thing = value;
			}
		}
		public Thing CameraFocusOverride_ThirdPerson
		{
			get { if (CamEntries == null || CamEntries[(int)(CameraModeType.ThirdPerson)] == null) return null; return CamEntries[(int)(CameraModeType.ThirdPerson)].Thing; }
			set
			{
				if (CamEntries == null || CamEntries[(int)(CameraModeType.ThirdPerson)] == null) return;
				CamEntries[(int)(CameraModeType.ThirdPerson)].Thing = value;
			}
		}
		/// <summary>
		/// Starts a zoom change for one camera mode. Process divides that mode's FOV by the
		/// resulting zoom. CamEntries must exist, which is only the case between Init and Shutdown.
		/// </summary>
		public void SetCameraZoom(CameraModeType mode, double mag, double delay)
		{
			CamEntries[(int)mode].Mag.SetTargetZoom(mag, delay);
		}
		/// <summary>
		/// Handles a right click or the ACTIVATE control. It plays the activate animation, casts a
		/// pick ray through the point while skipping the local player, and remembers the hit for
		/// the debug highlight. It then messages the COGs of the thing or surface that was hit.
		/// When no COG handled the hit, the local player's AI brain gets the result.
		/// </summary>
		void Activate(Point loc)
		{
			if (renderer == null)
			{
				return;
			}
			Game.LocalPlayer.PlayMode("activate",false,-1);
			JKL.RaycastResult result = Pick(new Vec2(loc),Game.LocalPlayer);
			renderer.HighlightRaycastResult = result;
			if (result == null)
			{
				Log.Info("CastRay hit nothing");
			}
			else
			{
				bool wantTryAI = true;
				if (result.Thing != null)
				{
					Log.Info("CastRay hit Thing " + result.Thing.TemplateName);
					foreach (COG cog in result.Thing.CapturedCOGs.ToArray())
					{
						if (cog.HasMessage("activate") || cog.HasMessage("activated"))
						{
							Log.Info("Triggering activate message to cog " + cog.Name);
							wantTryAI = false;
							// A null reply to "activate" is taken to mean the COG did not handle
							// it, and "activated" is sent instead. Surfaces below are treated the
							// same way.
							if (cog.Message("activate", Game.LocalPlayer, result.Thing) == null)
							{
								cog.Message("activated", Game.LocalPlayer, result.Thing);
							}
						}
					}
				}
				if (result.Surface != null)
				{
					Log.Info("CastRay hit Surface " + jkl.Surfaces.IndexOf(result.Surface).ToString());
					if (result.Surface.AdjoinId != -1)
					{
						Adjoin adj = jkl.Adjoins[result.Surface.AdjoinId];
						Log.Info("Surface adjoin flags " + adj.Flags.ToString());
					}
					foreach (COG cog in result.Surface.CapturedCOGs.ToArray())
					{
						Log.Info("Triggering activate message to cog " + cog.Name);
						wantTryAI = false;
						if (cog.Message("activate", Game.LocalPlayer, result.Surface) == null)
						{
							cog.Message("activated", Game.LocalPlayer, result.Surface);
						}
						// With Shift held, each surface COG also gets "damaged" with 100 and 16 as
						// its two values.
						if ((ModifierKeys & Keys.Shift) != 0)
						{
							cog.Message("damaged", Game.LocalPlayer, result.Surface, Flex.From(100.0), Flex.From(16));
						}
					}
				}
				// The "debugraycast" broadcast sends the surface when one was hit, otherwise the
				// thing, which can be null.
				if (result.Surface != null)
					COGBroadcast("debugraycast", Flex.From(0), COG.MessageParamType.None, Flex.From(result.Surface), COG.MessageParamType.Surface);
				else
					COGBroadcast("debugraycast", Flex.From(0), COG.MessageParamType.None, Flex.From(result.Thing), COG.MessageParamType.Thing);
				if (wantTryAI)
				{
					TryPlayerAI(result);
				}
			}
		}
		/// <summary>
		/// Gives the local player's brain an order from the pick result. A hit actor, or a thing
		/// whose COG handles "damaged", becomes the attack target. Any other thing or surface
		/// becomes a move point. A point within 0.2 of the player becomes a look target, and a null
		/// result clears both the move and attack targets.
		/// </summary>
		void TryPlayerAI(JKL.RaycastResult result)
			{
			//when player right clicks/aims in open space/any surface, try to get AI brain of local player to go there.
				if(!Program.MainForm.enableRightClickAIAttack.Checked)
				{
					return;
				}
				Brain b = Game.LocalPlayer.Brain;
				if(b == null)
				{
					return;
				}
				if(result != null)
				{
					Vec3? movePoint = null;
					if(result.Thing != null)
					{
						Actor thingAsActor = result.Thing as Actor;
						if(thingAsActor != null)
						{
							Log.Info("player rightclick is making AI attack ENEMY "+thingAsActor.TemplateName);
							b.SetAttackTarget(thingAsActor);
							return;
						}
						bool damageable = false;
						foreach (COG cog in result.Thing.CapturedCOGs.ToArray())
						{
							if (cog.HasMessage("damaged"))
							{
								damageable = true;
								break;
							}
						}
						if(damageable)
						{
							Log.Info("player rightclick is making AI attack DAMAGEABLE "+result.Thing.TemplateName);
							b.SetAttackTarget(result.Thing);
							return;
						}
						movePoint = result.IntersectionPoint;
					}
					else if(result.Surface != null)
					{
						// A floor hit becomes a move point raised by the player's insert offset,
						// so the player is not sent into the floor.
						if((result.Surface.Flags & Surface.Flag.Floor) != 0)
							{
							movePoint = result.IntersectionPoint+Vec3.PosZ * Game.LocalPlayer.InsertOffsetZ;
						}
						else
						{
							// For walls and ceilings the point is pushed 0.05 out along the
							// surface normal. A player that cannot fly is then dropped onto
							// whatever lies straight below it, raised by the insert offset again.
							// If the downward ray misses, the pushed-out point is kept.
							Vec3 cand = result.IntersectionPoint+result.Surface.Normal*0.05;
							if((Game.LocalPlayer.PhysicsFlags & Thing.PhysicsFlag.CanFly) == 0)
							{
								//cast a ray straight down to see if we hit a surface.
								JKL.RaycastResult downRay = jkl.CastRay(
									jkl.GetSectorByPoint(cand, 0.0),
									cand,
									Vec3.NegZ,
									false,false,false,false,
									true,
									false,false,true,false,Game.LocalPlayer);
								if(downRay != null)
								{
									cand = downRay.IntersectionPoint + Vec3.PosZ * Game.LocalPlayer.InsertOffsetZ;
								}
							}
							//either normal surface or above surface.
							b.SetAttackTarget(null);
							movePoint = cand;
						}
					}
					
					if(movePoint != null)
					{
						// The test uses the hit point, not the adjusted move point. A close hit
						// only turns the player to look and then falls through, so the code after
						// the block still clears the move and attack targets.
						if((result.IntersectionPoint - Game.LocalPlayer.Position).Magnitude < 0.2)
						{
							b.SetLookTarget(movePoint.Value);
							b.SetAttackTarget(null);
						}
						else
						{
						b.SetMoveTarget(movePoint.Value,true,0.05);
						return;
					}
					}
					
				}
				b.SetMoveTarget((Thing)null,false);
				b.SetAttackTarget(null);
				}
		/// <summary>
		/// Builds a world-space ray through a client pixel. The y value is flipped because window
		/// rows count down from the top, and depth values -1 and 1 are unprojected for the near and
		/// far ends. Both ends are zero when there is no camera yet.
		/// </summary>
		public void GetPickRay(Vec2 dcPt, out Vec3 nearPt3d, out Vec3 farPt3d)
		{
			if (this.Camera == null)
			{
				nearPt3d = Vec3.Zero;
				farPt3d = Vec3.Zero;
				return;
			}
			Vec3 nearPt = new Vec3(dcPt.x, ClientRectangle.Height - dcPt.y - 1, -1);
			Vec3 farPt = new Vec3(dcPt.x, ClientRectangle.Height - dcPt.y - 1, 1);

			nearPt3d = Camera.Unproject(nearPt);
			farPt3d = Camera.Unproject(farPt);
		}
		/// <summary>
		/// Right click picks on the animator timeline when that tab is open, then activates under
		/// the cursor unless FPS mouse is on. Middle click starts spectator orbiting. Left click,
		/// with a level loaded and FPS mouse off, captures the mouse, hides the cursor and moves it
		/// to the centre for mouse-look.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				if (Program.MainForm.IsOnThingAnimatorTab)
				{
					Program.MainForm.animTimeline1.Pick(new Vec2(e.Location));
				}
				if (FPSMouse)
					return;
				Activate(e.Location);
				return;
			}
			if (e.Button == MouseButtons.Middle)
			{
				Log.Info("starting cam move");
				MiddleMouseDown = true;
			}
			if (e.Button != MouseButtons.Left) return;
			if (jkl == null) return;
			if (!FPSMouse)
			{
				// The saved point and the hide count are undone in OnMouseUp. CapMouseTarget is
				// the centre that PerformMouseLook measures from.
				Capture = true;
				Cursor.Hide();
				CursorHides++;
				saveMousePt = Cursor.Position;
				Cursor.Position = CapMouseTarget;
			}
		}
		/// <summary>
		/// One wheel notch, a delta of 120, changes the spectator zoom by 0.2. Rolling forward
		/// reduces the zoom value, which shortens the third-person camera distance.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			double delta = (((double)(e.Delta)) / 120.0) * 0.2;
			Log.Info(string.Format("wheel: {0}", delta));
			if (Game.LocalPlayer != null)
				Game.LocalPlayer.SpectatorZoom -= delta;
			base.OnMouseWheel(e);
		}
		/// <summary>
		/// Ends a left-button capture: puts the cursor back, calls Show once for each Hide made on
		/// press, and releases capture. Nothing is restored while FPS mouse is on.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Middle)
			{
				Log.Info("ending cam move");
				MiddleMouseDown = false;
			}
			if (e.Button != MouseButtons.Left) return;

			if (jkl == null) return;

			if (!FPSMouse)
			{
				if (saveMousePt != null)
				{
					Cursor.Position = saveMousePt.Value;
					saveMousePt = null;
				}
				while (CursorHides > 0)
				{
					Cursor.Show();
					CursorHides--;
				}
				Capture = false;
			}
		}
		public Point CapMouseTarget { get { return PointToScreen(new Point(ClientRectangle.Left + ClientRectangle.Width / 2, ClientRectangle.Top + ClientRectangle.Height / 2)); } }

		/// <summary>
		/// Turns the cursor's offset from the control's centre into angle changes at 0.1 degree per
		/// pixel. A cursor 10 px right of centre gives a yaw change of -1, and 10 px below gives a
		/// pitch change of -1, or +1 with invertY.
		/// </summary>
		public static void PerformMouseLook(Point curPoint, Control ctrl, bool invertY, out double pitchdiff, out double yawdiff)
		{
			Point mousePointDiff = Point.Empty;
			Point centr = ctrl.PointToScreen(new Point(ctrl.ClientRectangle.Left + ctrl.ClientRectangle.Width / 2, ctrl.ClientRectangle.Top + ctrl.ClientRectangle.Height / 2));
			mousePointDiff.X = (int)(curPoint.X - centr.X);
			mousePointDiff.Y = (int)(curPoint.Y - centr.Y);

			pitchdiff = -((double)(mousePointDiff.Y)) * (0.1) * (invertY ? -1.0 : 1.0);
			yawdiff = -((double)(mousePointDiff.X)) * (0.1);
		}
		public static void FinishMouseLook(Control ctrl)
		{
			// A cursor already in the middle is left alone: under X11 every warp is followed by a
			// mouse move, which would warp again without end.
			Point middle = ctrl.PointToScreen(new Point(ctrl.ClientRectangle.Left + ctrl.ClientRectangle.Width / 2, ctrl.ClientRectangle.Top + ctrl.ClientRectangle.Height / 2));
			if (Cursor.Position != middle)
				Cursor.Position = middle;
		}

		/// <summary>
		/// Every mouse move measures the distance from the centre and then puts the cursor back, so
		/// each event carries only the motion since the last one. A middle drag turns the spectator
		/// camera. Otherwise the left button must be held unless FPS mouse is on, and the ghost
		/// camera or the player's aim is turned.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (jkl == null) return;

			double pitchdiff, yawdiff;
			PerformMouseLook(Cursor.Position,this,mouseInverted,out pitchdiff,out yawdiff); 

			if (MiddleMouseDown)
			{
				Log.Info("moving cam lol");

				Game.LocalPlayer.ChangeSpectatorPitch(pitchdiff);
				Game.LocalPlayer.ChangeSpectatorYaw(yawdiff);
				FinishMouseLook(this);
				return;
			}

			if (!FPSMouse)
			if (e.Button != MouseButtons.Left) return;
			if (Game.IsPlayingRecording || MarkedCamera != null)
			{
				Orient o = Game.WorldRenderer.ghostCamOrient;
				// Ghost pitch is clamped to ±70 degrees. Yaw is left unbounded.
				o.pitch = Math.Max(-70, Math.Min(70, o.pitch + pitchdiff));
						o.yaw += yawdiff;
				Game.WorldRenderer.ghostCamOrient = o;
			}
			else
			if (jkl != null && Game.LocalPlayer != null)
			{
				Game.LocalPlayer.ChangeAimPitch(pitchdiff);
				Game.LocalPlayer.ChangeAimYaw(yawdiff);
			}

			FinishMouseLook(this);
		}
		/// <summary>
		/// Releasing Space or Ctrl ends the held weapon for a real player type when FPS mouse is
		/// off. Ctrl release is not handled here while the animator tab is open, where it goes to
		/// the timeline instead.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (jkl == null) return;
			if (Game.LocalPlayer != null && Game.LocalPlayer.IsRealPlayerType)
			{
				if (e.KeyCode == Keys.Space && !FPSMouse)
				{
					spaceDown = false;
					Game.LocalPlayer.DeactivateWeapon();
				}
				if (!Program.MainForm.IsOnThingAnimatorTab)
				if (!FPSMouse && e.KeyCode == Keys.ControlKey)
				{
					spaceDown = false;
					Game.LocalPlayer.DeactivateWeapon();
				}
			}
			if (Program.MainForm.IsOnThingAnimatorTab)
			{
				if (e.KeyCode == Keys.ControlKey)
				{
					Program.MainForm.animTimeline1.DoKeyUp(e);
				}
			}
		}

		/// <summary>
		/// Deselects the current force bin, shows the icon for 3 s, and searches bins 21 to 34 in
		/// the chosen direction for the next bin with a nonzero count, wrapping once. The found
		/// bin, or the old one if none was found, is then selected again.
		/// </summary>
		void CycleForcePower(bool forward)
		{
			if (Game.LocalPlayer == null) return;
			Game.LocalPlayer.DeselectBin(Flex.From(SelectedForcePowerBin));
			ShowForcePowerTime = 3.0f;
			if (forward)
			{
				bool loopsdone = false;
				// Example, going forward from 33 where only 22 is owned: 34 is empty, 35 wraps to
				// 21, 21 is empty, and 22 is chosen. loopsdone stops a second wrap, and reaching
				// the starting bin ends the loop without a change.
				for (int z = SelectedForcePowerBin + 1; z != SelectedForcePowerBin;)
				{
					if (z == 35)
					{
						if (loopsdone)
							break;
						loopsdone = true;
						z = 21;
					}
					if (Game.LocalPlayer.GetInventory(Flex.From(z)).AsDouble != 0)
					{
						SelectedForcePowerBin = z;
						break;
					}
					z++;
				}
			}
			else
			{
				bool loopsdone = false;
				for (int z = SelectedForcePowerBin - 1; z != SelectedForcePowerBin;)
				{
					if (z == 20)
					{
						if (loopsdone)
							break;
						loopsdone = true;
						z = 34;
					}
					if (Game.LocalPlayer.GetInventory(Flex.From(z)).AsDouble != 0)
					{
						SelectedForcePowerBin = z;
						break;
					}
					z--;
				}
			}
			Game.LocalPlayer.SelectBin(Flex.From(SelectedForcePowerBin));
		}
		/// <summary>
		/// Same search as CycleForcePower over item bins 40 to 51, wrapping at 52 and 39. It does
		/// nothing at all for game type DW.
		/// </summary>
		void CycleItem(bool forward)
		{
			if (Game.LocalPlayer == null) return;
			if (JK.GameType == GameType.DW)
				return;
			Game.LocalPlayer.DeselectBin(Flex.From(SelectedItemBin));
			ShowItemTime = 3.0f;

			if (forward)
			{
				bool loopsdone = false;
				for (int z = SelectedItemBin + 1; z != SelectedItemBin;)
				{
					if (z == 52)
					{
						if (loopsdone)
							break;
						loopsdone = true;
						z = 40;
					}
					if (Game.LocalPlayer.GetInventory(Flex.From(z)).AsDouble != 0)
					{
						SelectedItemBin = z;
						break;
					}
					z++;
				}
			}
			else
			{
				bool loopsdone = false;
				for (int z = SelectedItemBin - 1; z != SelectedItemBin;)
				{
					if (z == 39)
					{
						if (loopsdone)
							break;
						loopsdone = true;
						z = 51;
					}
					if (Game.LocalPlayer.GetInventory(Flex.From(z)).AsDouble != 0)
					{
						SelectedItemBin = z;
						break;
					}
					z--;
				}
			}
			Game.LocalPlayer.SelectBin(Flex.From(SelectedItemBin));

		}
		/// <summary>
		/// Sends the hotkey activate or deactivate for the selected item only when the held state
		/// changes. Process calls it every frame with the current key state. UseForcePower below
		/// works the same way for the selected force bin.
		/// </summary>
		void UseItem(bool on)
		{
			if (on == usingitem) return;
			usingitem = on;
			if (on)
			{
				Game.LocalPlayer.ActivateBin_Hotkey(Flex.From(SelectedItemBin),Flex.From(0.0));
			}
			else
			{
				Game.LocalPlayer.DeactivateBin_Hotkey(Flex.From(SelectedItemBin));
			}

		}
		void UseForcePower(bool on)
		{
			if (on == usingforcepower) return;
			usingforcepower = on;
			if (on)
			{
				Game.LocalPlayer.ActivateBin_Hotkey(Flex.From(SelectedForcePowerBin),Flex.From(0.0));
			}
			else
			{
				Game.LocalPlayer.DeactivateBin_Hotkey(Flex.From(SelectedForcePowerBin));
			}
		}
		/// <summary>
		/// Derived from the main form: having no border means fullscreen. SetFullscreen changes
		/// that border.
		/// </summary>
		public bool IsFullscreen {
			get {
				return (Program.MainForm != null && Program.MainForm.FormBorderStyle == FormBorderStyle.None);
			}
		}
		/// <summary>
		/// Going fullscreen moves this control straight onto the main form, hides the split
		/// container and turns on FPS mouse. Going back puts the control into the split container's
		/// first panel and turns FPS mouse off. A call that matches the current state does nothing.
		/// </summary>
		public void SetFullscreen(bool on)
		{
			if (on == IsFullscreen)
				return;
			if (on)
			{
				Program.MainForm.FormBorderStyle = FormBorderStyle.None;
				Program.MainForm.WindowState = FormWindowState.Maximized;
				Program.MainForm.worldRenderer1.Parent = Program.MainForm;
				Program.MainForm.splitContainer1.Visible = false;
				EnableFPSMouse();
			}
			else
			{
				Program.MainForm.FormBorderStyle = FormBorderStyle.Sizable;
				Program.MainForm.WindowState = FormWindowState.Normal;
				Program.MainForm.worldRenderer1.Parent = Program.MainForm.splitContainer1.Panel1;
				Program.MainForm.splitContainer1.Visible = true;
				DisableFPSMouse(false);
			}
		}
		public void ToggleFullscreen()
		{
			SetFullscreen(!IsFullscreen);
		}
		/// <summary>
		/// One latch shared by Space, Ctrl, FIRE1 and FIRE2. Once any of them has started a weapon,
		/// the others do not start it again until a release clears the latch.
		/// </summary>
		bool spaceDown = false;
		/// <summary>
		/// The animator timeline may consume the key first. T and Y work without a level. Every key
		/// after the jkl check needs a level, and several of them use Game.LocalPlayer without a
		/// null check.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (Program.MainForm.IsOnThingAnimatorTab)
			{
				Program.MainForm.animTimeline1.PeekKeyDown(e);
				if (e.Handled)
					return;
			}
			if (e.KeyCode == Keys.T)
			{
				if (Game.LocalPlayer != null)
				{
					Brain b = Game.LocalPlayer.Brain;
					if (b != null)
					{
						b.TalkNow();
					}
				}
			}
			// Moves the current splash screen to its next element and repaints. ScreenIndex must
			// be valid for GUIResource.Screens.
			if (e.KeyCode == Keys.Y)
			{
				GUIResource.Screens[ScreenIndex].Elementindex++;
				Invalidate();
			}


			if (jkl == null) return;


			if (e.KeyCode == Keys.R)
			{
				Respawn();
			}
			// Only works after 90 s of real level time. It plays a cue, lights the player briefly,
			// pauses the splash music and gives everything.
			if (e.KeyCode == Keys.B)
			{
				if (jkl.TotalTrueTime >= 90 && Game.LocalPlayer != null)
				{
					Audio.PlaySound("forceabsorb02.wav", Audio.DimensionMode._2D, false);
					Game.LocalPlayer.SetLight(0.45, new Color4(1.0, 0.7, 0.6), 3.0);
					if (StartupSplash.musicchan != null) StartupSplash.musicchan.Paused = true;
					Program.MainForm.cheatGiveEverything_Click(Program.MainForm.cheatGiveEverything, new EventArgs());
				}
			}
			if (e.KeyCode == Keys.OemOpenBrackets)
			{
				CycleItem(false);
			}
			if (e.KeyCode == Keys.OemCloseBrackets)
			{
				CycleItem(true);
			}
			if (e.KeyCode == Keys.OemSemicolon)
			{
				CycleForcePower(false);
			}
			if (e.KeyCode == Keys.OemQuotes)
			{
				CycleForcePower(true);
			}
			// Plus and minus change the status HUD scale in steps of 0.25. Nothing bounds the
			// value.
			if (e.KeyCode == Keys.Oemplus)
			{
				uiscale += 0.25;
			}
			if (e.KeyCode == Keys.OemMinus)
			{
				uiscale -= 0.25;
			}
			// Space starts the primary weapon once per press for real player types. Other player
			// types fire the primary on every key-down, including key repeats.
			if (Game.LocalPlayer != null)
			{
				if (e.KeyCode == Keys.Space && !FPSMouse)
				{
					if (Game.LocalPlayer.IsRealPlayerType)
					{
						if (!spaceDown)
						{
							spaceDown = true;
							Game.LocalPlayer.secondaryfire = false;
							Game.LocalPlayer.ActivateWeapon();
						}
					}
					else
					{
						Game.LocalPlayer.FirePrimary();
					}
				}
			}
			if (e.KeyCode == Keys.G)
			{
				Program.MainForm.neo.Checked = !Program.MainForm.neo.Checked;
			}
			if (e.KeyCode == Keys.H)
			{
				WantManualSlomo = !WantManualSlomo;
			}
			// Loading a random level goes through Shutdown, which leaves fullscreen, so the
			// earlier state is captured and restored.
			if (e.KeyCode == Keys.N)
			{
				bool full = IsFullscreen;
				Program.MainForm.LoadRandomLevel();
				SetFullscreen(full);
			}
			if (!Program.MainForm.IsOnThingAnimatorTab)
				if (!FPSMouse && e.KeyCode == Keys.ControlKey)
				{
					if(Game.LocalPlayer.IsRealPlayerType)
					{
						if (!spaceDown)
						{
							spaceDown = true;
							Game.LocalPlayer.secondaryfire = true;
							Game.LocalPlayer.ActivateWeapon();
						}
					}
					else
					{
						Game.LocalPlayer.FireSecondary();
					}
				}

			// Plays an activate-like animation, then messages everything near the player. Things
			// and sector centres within 0.5 units count, and surfaces are measured from their
			// first vertex. Things get activate, activated, entered and touched, sectors get
			// entered, and surfaces get activate, activated, crossed and touched.
			if (e.KeyCode == Keys.E && Game.LocalPlayer != null)
			{
				Game.LocalPlayer.PlayAnyOfMode(new string[]{"activate","magic","magic2","magic3"},false,-1);
				foreach (Thing t in jkl.Things)
				{
					if (!t.Destroyed)
					{
						if (!t.Disabled)
						{
							if (t != Game.LocalPlayer)
							{
								{
									Vec3 base1 = t.Position - Game.LocalPlayer.Position;
									if (base1.Magnitude < 0.5)
									{
										foreach (COG cog in t.CapturedCOGs.ToArray())
										{
											if (cog != null)
											{
												cog.Message("activate", Game.LocalPlayer, t);
												cog.Message("activated", Game.LocalPlayer, t);
												cog.Message("entered", Game.LocalPlayer, t);
												cog.Message("touched", Game.LocalPlayer, t);
											}
										}
									}
								}
							}
						}
					}
				}
				foreach (Sector sec in jkl.Sectors)
				{
					{
						Vec3 base1 = sec.Center - Game.LocalPlayer.Position;
						if (base1.Magnitude < 0.5)
						{
							foreach (COG cog in sec.CapturedCOGs)
							{
								if (cog != null)
								{
									cog.Message("entered", Game.LocalPlayer, sec);
								}
							}
						}
					}
				}
				foreach (Surface sur in jkl.Surfaces)
				{
					{
						Vec3 base1 = jkl.Vertices[sur.Vertices[0].VertexId] - Game.LocalPlayer.Position;
						if (base1.Magnitude < 0.5)
						{
							foreach (COG cog in sur.CapturedCOGs)
							{
								if (cog != null)
								{
									cog.Message("activate", Game.LocalPlayer, sur);
									cog.Message("activated", Game.LocalPlayer, sur);
									cog.Message("crossed", Game.LocalPlayer, sur);
									cog.Message("touched", Game.LocalPlayer, sur);
								}
							}
						}
					}
				}
			}
			// Spawns a random actor at the player. The modifier keys choose a faction:
			// Ctrl+Alt+Shift Civilian, Ctrl+Alt Animal, Ctrl+Shift Tuskan, Alt+Shift Player, Alt
			// Empire, Ctrl Reeyee, none any faction.
			if (!FPSMouse && Program.MainForm.cheatCSpawnsActors.Checked && e.KeyCode == Keys.C)
			{
				Log.Warning("DEBUG MODE SPAWNING ENTITIES");
				Template t;
				Actor.Faction f = Actor.Faction.Undefined;
				bool ctrl = (ModifierKeys & Keys.Control) != 0;
				bool alt = (ModifierKeys & Keys.Alt) != 0;
				bool shift = (ModifierKeys & Keys.Shift) != 0;
				if (ctrl & alt & shift)
					f = Actor.Faction.Civilian;
				else if (ctrl & alt)
					f = Actor.Faction.Animal;
				else if (ctrl & shift)
					f = Actor.Faction.Tuskan;
				else if (alt & shift)
					f = Actor.Faction.Player;
				else if (alt)
					f = Actor.Faction.Empire;
				else if (ctrl)
					f = Actor.Faction.Reeyee;
				// With a faction chosen, templates are drawn until one belongs to it. With no
				// faction, the first draw is taken.
				do
				{
					t = JK.GetRandomActorTemplate(null);
				} while (f != Actor.Faction.Undefined && Actor.GetFaction(t.Name) != f);
				Thing.Create(null, jkl, Game.LocalPlayer.SectorId, Game.LocalPlayer.Position, Game.LocalPlayer.Orientation, t.Name, renderer);
			}

			if (e.KeyCode == Keys.P)
			{
				if (Program.VR)
				{
					VRSys.ResetPose();
				}
			}
			// NumPad0 resets the spectator offsets and switches to third person, and Decimal
			// resets them and switches to first person. Both are ignored while FPS mouse is on.
			if (!FPSMouse)
			if (e.KeyCode == Keys.NumPad0)
			{
				Game.LocalPlayer.ResetSpectator();
				CameraMode = CameraModeType.ThirdPerson;
			}

			if (!FPSMouse)
				if (e.KeyCode == Keys.Decimal)
				{
					Game.LocalPlayer.ResetSpectator();
					CameraMode = CameraModeType.FirstPerson;
				}

			if (e.KeyCode == Keys.Escape)
			{
				if (MessageBox.Show("Want to quit?", "Quit", MessageBoxButtons.OKCancel) != DialogResult.OK)
					return;
				Program.MainForm.Close();
			}
			// For IJIF and DW, F1 cycles all three modes: (ThirdPerson + 1) % 3 is Cutscene and
			// (Cutscene + 1) % 3 is FirstPerson. Other game types toggle only between first and
			// third person. The message shows the mode the getter then reports.
			if (e.KeyCode == Keys.F1)
			{
				if (JK.GameType == GameType.IJIF || JK.GameType == GameType.DW)
				{
					CameraMode = (CameraModeType)(((int)(CameraMode) + 1) % ((int)(CameraModeType.Cutscene) + 1));
				}
				else
				{
					if (CameraMode == CameraModeType.ThirdPerson)
						CameraMode = CameraModeType.FirstPerson;
					else
						CameraMode = CameraModeType.ThirdPerson;
				}
				Audio.PlaySound("thermloop01.wav", Audio.DimensionMode._2D);
				AddHUDMessage("Camera switched to " + CameraMode);
			}
			if (e.KeyCode == Keys.F2)
			{
				Audio.PlaySound("thermloop01.wav", Audio.DimensionMode._2D);
				mouseInverted = !mouseInverted;
			}
			if (e.KeyCode == Keys.F12)
			{
				ToggleFullscreen();
			}
			if (e.KeyCode == Keys.Back)
			{
				ShowHUD = !ShowHUD;
			}

			if (e.KeyCode == Keys.F11)
			{
				Program.MainForm.SidePanelVisible = !Program.MainForm.SidePanelVisible;
			}
			// F2 also reaches this block after the invert toggle above, so the same press
			// activates bin 42 when a level and player exist. F3 and F4 activate bins 41 and 40.
			if (e.KeyCode == Keys.F2)
			{
				if (jkl != null && Game.LocalPlayer != null)
				{
					Game.LocalPlayer.ActivateBin(Flex.From(42),Flex.From(0.0));
				}
			}
			if (e.KeyCode == Keys.F3)
			{
				if (jkl != null && Game.LocalPlayer != null)
				{
					Game.LocalPlayer.ActivateBin(Flex.From(41), Flex.From(0.0));
				}
			}
			if (e.KeyCode == Keys.F4)
			{
				if (jkl != null && Game.LocalPlayer != null)
				{
					Game.LocalPlayer.ActivateBin(Flex.From(40),Flex.From(0.0));
				}
			}
			// D1 to D9 select weapons 1 to 9. D0 selects weapon 11 for MOTS and 10 for other game
			// types.
			if ((e.KeyCode >= Keys.D1 && e.KeyCode <= Keys.D9) || e.KeyCode == Keys.D0)
			{
				if (jkl != null && Game.LocalPlayer != null)
				{
					int num;
					if (e.KeyCode == Keys.D0)
					{
						if (JK.GameType == GameType.MOTS)
							num = 11;
						else
							num = 10;
					}
					else
						num = (1 + (int)(e.KeyCode - Keys.D1));
					Game.LocalPlayer.SelectWeapon(Flex.From(num));
				}
			}
			// F5 toggles FPS mouse. Turning it off is not forced, so a missing saved cursor point
			// leaves it on.
			if (e.KeyCode == Keys.F5)
			{
				if (FPSMouse)
					DisableFPSMouse(false);
				else
					EnableFPSMouse();
			}
			// Fires six bolts, each with random pitch and yaw offsets within ±10 degrees.
			if (e.KeyCode == Keys.F6)
			{
				for (int i = 0; i < 6; i++)
				{
					double v = 20.0;
					Game.LocalPlayer.FireProjectile("+crossbowbolt3", "", false, 15, Vec3.Zero, new Orient((Program.random.NextDouble() * v) - (v / 2), (Program.random.NextDouble() * v) - (v / 2), 0), 0.0);
				}
			}

		}
		/// <summary>
		/// Hides the cursor, remembers where it was and moves it to the centre. Only the first call
		/// has an effect until DisableFPSMouse succeeds.
		/// </summary>
		public void EnableFPSMouse()
		{
			if (FPSMouse) return;
			FPSMouse = true;
			Cursor.Hide();
			saveMousePt = Cursor.Position;
			Cursor.Position = CapMouseTarget;
		}
		/// <summary>
		/// With force false it does nothing when FPS mouse is off. In either case it returns early
		/// when no cursor point was saved, leaving FPSMouse as it is. Shutdown passes true.
		/// </summary>
		public void DisableFPSMouse(bool force)
		{
			if (!force && !FPSMouse) return;
			if (saveMousePt == null) return;
			Cursor.Position = saveMousePt.Value;
			Cursor.Show();
			FPSMouse = false;
			saveMousePt = null;
		}
		/// <summary>
		/// Only updates the viewport when a renderer exists. Process builds its camera from the
		/// current Width and Height each frame anyway.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (renderer != null)
			{
				renderer.SetupViewport(ClientRectangle, new Box2(ClientRectangle));
			}
		}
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
			components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Advances and draws one frame. It resets counters, handles a pending shutdown, copies
		/// settings into the statics, measures dt, steps plugins, physics, recording, network,
		/// input, camera zooms and the renderer, runs COGs and the level, builds the camera,
		/// refreshes tooltips, updates audio, VR and movement, and finally renders. The very first
		/// call only records a timestamp.
		/// </summary>
		public void Process()
		{
			RendererBase.ShaderBase.setupVBO = 0;
			RendererBase.ShaderBase.setupVBOWho.Clear();
			RendererBase.ShaderBase.setupVBOtime = 0;
			VBOHelper.generates = 0;
			Thing.jointRebuilds = 0;
			Thing.jointRebuildTime = 0.0d;
			// Clearing the cached tint makes CameraTint sample the camera's sector again on its
			// first read this frame.
			_CameraTint = null;
			// Logs once each time RendererBase.bad changes value, then remembers the new value.
			if (RendererBase.bad != lastbad)
			{
				Log.Error("!!!!!OMFGGG BAD IS NOW " + RendererBase.bad + "   THIS IS BAD!!!!!!!");
				lastbad = RendererBase.bad;
			}
			if (WantShutdown)
			{
				Shutdown();
				Log.Info("LEVEL SHUTDOWN;  SHOULD WE DO SOEM LIKE INTERLEVEL STUFF");
				return;
			}

			UpdatePlayerCheats();
			// Copies the main form's render options into the static fields read by the rest of the
			// render code. Sliders are in percent, so a slider at 40 gives a strength of 0.4.
			BloomStrength = Program.MainForm.bloomStrength.Value / 100.0;
			BumpmapStrength = Program.MainForm.bumpmapStrength.Value / 100.0;
			EnableShadows = Program.MainForm.lightingShadows.Checked;
			AllLightsCastShadows = Program.MainForm.lightingAllLightShadows.Checked;
			AllThingsCastShadows = Program.MainForm.lightingAllThingShadows.Checked;
			ShadowsGeo = Program.MainForm.lightingShadowsGeo.Checked;
			EnableBumpmaps = Program.MainForm.rendererBumpMaps.Checked;
			ColorExtensions = Program.MainForm.lightingColorExtensions.Checked;
			ModelLODs = Program.MainForm.modelLODs.Checked;
			ParticlesUpgrade = Program.MainForm.renderParticlesUpgrade.Checked;
			ShadowStrength = Program.MainForm.shadowStrength.Value / 100.0;

			renderer.CleanupPreviousStringTextures();

			double scale = 1.0;
			double xxx = this.Width * scale;
			double yyy = this.Height * scale;
			int ix = (int)(xxx), iy = (int)(yyy);
			// Full-screen rectangle in pixels used for the full-screen draws: the emissive add,
			// bloom and the HDR composite.
			Box2 fullBovid = Box2.At(Vec2.Zero, new Vec2(xxx, yyy));
			// The report of the previous frame is taken before the reset, so the Performance debug
			// panel shows whole-frame timings.
			PerfTrack.StepReport[] lastFramePerfReport = PerfTrack.GetReport();
			PerfTrack.Reset();
			if (lastTimestamp == 0)
			{
				//initial timestop prevents physics from moving objects too far in the first frame
				lastTimestamp = PerfTimer.Timestamp;
				return;
			}
			long curTimestamp = PerfTimer.Timestamp;

			// A zero or negative interval skips the frame without moving lastTimestamp. Example: a
			// 0.2 s stall gives truedt = 0.2 and dt = 0.05. currentDT stores that 0.05, and with
			// TimeScale 0.1 the simulation then steps by 0.005.
			double truedt = PerfTimer.TimeBetween(lastTimestamp, curTimestamp);
			if (truedt <= 0) return;
			double dt;
			//Max dt 0.05 corresponds to min FPS 20
			if (truedt > 0.05)
				dt = 0.05;
			else
				dt = truedt;
			lastTimestamp = curTimestamp;
			currentDT = dt;
			dt *= TimeScale;

			TargetTime += dt;

			PluginManager.OnMainLoop(dt, truedt);

			PhysicsExperiment.Process(dt, truedt);
			// While recording, the level time and both step sizes are saved each frame. During
			// playback the trackbar advances one frame per call and loops at the end, and
			// RestoreFrame overwrites the level time, dt and truedt, so everything after this runs
			// with the recorded steps.
			if (Game.IsRecording)
			{
				Game.RecordFrame(jkl.TotalTime, dt, truedt);
			}
			else if (Game.IsPlayingRecording)
			{
				if (Game.IsAutoPlaying)
				{
					//loop playback if you don't touch the trackbar
					if (Program.MainForm.recordTrackBar.Value >= Program.MainForm.recordTrackBar.Maximum)
					{
						Program.MainForm.recordTrackBar.Value = 0;
					}
					else
					{
						Program.MainForm.recordTrackBar.Value++;
					}
				}
				Game.RestoreFrame(out jkl.TotalTime, out dt, out truedt);

			}
			Net.Process(dt, truedt);
			Input.Process(dt, truedt);
			// Assumes Init has created CamEntries. Each entry's magnification moves forward by the
			// scaled dt.
			foreach (CamEntry cam in CamEntries)
				cam.Process(dt);
			renderer.Process(dt);
			// Without a level, the frame ends after input, the camera zooms and the renderer have
			// been stepped.
			if (jkl == null)
			{
				return;
			}
			jkl.thingBVH.dt = dt;
			// COGs are not run during playback, so the recording alone drives the state.
			if (!Game.IsPlayingRecording)
			{
				PerfTrack.Start("COG Process "+((Program.MainForm.autoexec != null ? 1 : 0) + jkl.COGs.Count));
				PerfTrack.Push();
				COGProcess(dt, truedt);
				PerfTrack.Pop();
			}
			PerfTrack.Start("JKL Process");
			PerfTrack.Push();
			jkl.Process(renderer, dt, truedt);
			PerfTrack.Pop();

			{
				slomo.Process(dt,truedt);
                Program.MainForm.animTimeline1.Process(dt, truedt);
				PerfTrack.Start("Camera logic");
				PerfTrack.Push();
				// The camera follows the local player, or else the thing in player slot 0 when it
				// is an actor, or nothing.
				Actor dude = Game.LocalPlayer ?? (Game.PlayerSlots.Length ==0 ? null : Game.Level.GetThingByIndex(Game.PlayerSlots[0].thingIndex) as Actor);
				Vec3 pos = Vec3.Zero;
				Orient ori = Orient.Zero;
				double fov = Program.MainForm.fieldOfViewSlider.Value;
				Thing _camThing = dude;
				Vec3 eyePos = Vec3.Zero;
				Vec3 velocity = Vec3.Zero;
				bool doThirdPersonCamera = true;
				bool doCamHud = true;
				// When a recording plays or a camera is marked, the ghost camera supplies the view
				// and the listener position. Otherwise the view comes from the current camera mode
				// and its focus thing.
				if (Game.IsPlayingRecording || MarkedCamera != null)
				{
					pos = ghostCamPos;
					eyePos = ghostCamPos;
					ori = ghostCamOrient;
				}
				else
				{
					if (dude != null)
					{
						double height = dude.Size;
						// Third person aims along the actor's aim orientation plus the spectator
						// orientation, at a distance of three times the focus size scaled by the
						// spectator zoom. Example: size 0.1 with zoom 1.5 puts the camera 0.45
						// behind.
						if (CameraMode == CameraModeType.ThirdPerson)
						{
							_camThing = CameraFocusOverride_ThirdPerson ?? dude;
							eyePos = _camThing.Position;
							velocity = _camThing.Velocity;
							double dist = height * 3;
							Orient orient = _camThing.Orientation;
							if (_camThing is Actor)
							{
								Actor chara = _camThing as Actor;
								orient = chara.AimOrientation;
								orient += chara.SpectatorOrient;
								eyePos += chara.SpectatorOffset;
								dist *= chara.SpectatorZoom;
							}
							Vec3 ctarget = _camThing.Position;
							// The camera target is the focus position raised by 0.02, plus the eye
							// offset rotated by the orientation, minus distance times the forward
							// vector.
							ctarget = ctarget + new Vec3(0, 0, 0.02) + _camThing.EyeOffset.Transformed(orient.Matrix) + orient.Forward * -dist;

							//cross the raw positions over to sectors.
							JKL.RaycastResult result = jkl.CastLineClosest(null, _camThing.Position, ctarget, false, false, false, false, false, true, true, false, true, true, _camThing);
							// If the line from the focus to the target hits something, the camera
							// sits at the hit point moved 0.01 back toward the focus, so it stays
							// off the wall.
							if (result != null)
							{
								pos = result.IntersectionPoint;
								Vec3 stoc = _camThing.Position - result.IntersectionPoint;
								pos += (stoc).Unit * 0.01;
							}
							else
							{
								pos = ctarget;
							}
							ori = orient;
						}
						else if (CameraMode == CameraModeType.FirstPerson)
						{
							// First person uses the focus thing's eye offset rotated by its own
							// orientation, while looking along the actor's aim orientation. Shake
							// offsets are added afterwards.
							_camThing = CameraFocusOverride_FirstPerson ?? dude;
							eyePos = _camThing.Position;
							velocity = _camThing.Velocity;
							Vec3 pivot = _camThing.EyeOffset;
							Orient orient = _camThing.Orientation;
							if (_camThing is Actor)
							{
								orient = (_camThing as Actor).AimOrientation;
							}
							// For IJIF, or for a path-moving override with hierarchy matrices, the
							// camera takes the position and forward direction of node 0 of the
							// override. It then moves along with that thing.
							if (CameraFocusOverride_FirstPerson != null && (JK.GameType == GameType.IJIF || (CameraFocusOverride_FirstPerson.Move == Thing.MoveType.Path && CameraFocusOverride_FirstPerson.GetHierarchyNodeMatrices() != null)))
							{
								//move along with towed
								Mat4 m = CameraFocusOverride_FirstPerson.GetHierarchyNodeMatrices()[0];
								pos = m.Position;
								ori = Orient.FromVec(m.Forward, Vec3.PosZ);
							}
							else
							{
								pos = _camThing.Position + pivot.Transformed(_camThing.Orientation.Matrix);
								ori = orient;
							}
							pos += POVShakePosition;
							ori += POVShakeOrient;
						}
						else if (CameraMode == CameraModeType.Cutscene)
						{
							// Cutscene mode views from the Cutscene entry's thing. It turns toward
							// the secondary focus when one is set, and otherwise keeps the thing's
							// own orientation. Without a thing, pos and ori stay at zero.
							_camThing = CamEntries[(int)(CameraMode)].Thing;
							if (_camThing != null)
							{
								eyePos = _camThing.Position;
								Orient camother = _camThing.Orientation;

								Thing lookAt = CamEntries[(int)(CameraMode)].SecondaryFocus;
								if (lookAt != null)
								{
									Vec3 diff = lookAt.Position - _camThing.Position;
									camother = Orient.FromVec(diff.Unit, Vec3.PosZ);
								}
								pos = _camThing.Position;
								ori = camother;
							}
						}
						// An explicit FOV override wins. Otherwise the slider FOV is divided by
						// the current mode's zoom, so 90 degrees at zoom 2 becomes 45.
						if (CamFOVOverride != null)
						{
							fov = CamFOVOverride.Value;
						}
						else
						{
							int camIndex = (int)(CameraMode);
							if (camIndex < 0 || camIndex >= CamEntries.Length)
							{
								Log.Warning(string.Format("tried to use camIndex {0} but we have {1} cameras", camIndex, CamEntries.Length));
							}
							else
							{
								fov /= CamEntries[camIndex].Mag.Zoom;
							}
						}
					}
				}
				// A new camera is built each frame, so the old one is disposed first.
				if (this.Camera != null)
				{
					Camera.Dispose();
				}
				
				// When the slomo camera cheat is on and the slomo engine takes over, it may change
				// the view, FOV and TimeScale, and the first-person model and HUD are not drawn.
				// Otherwise TimeScale is reset here and takes effect on the next frame.
				if (Program.MainForm.cheatSlomoCam.Checked && slomo.ModifyCamera(ref pos, ref ori, ref fov, ref TimeScale)  )
				{
					doThirdPersonCamera = false;
					doCamHud = false;
				}
				else
				{
					if(WantManualSlomo)
					{
						TimeScale = 0.1;
					}
					else
					{
						TimeScale = 1.0;
					}
				}

				// Near and far clip planes are 0.01 and 1000. Viewport size is the control's pixel
				// size.
				this.Camera = new Camera(pos, ori, ix, iy, fov, 0.01, 1000.0f);
				// Builds hint bubbles for things and surfaces within 0.9 of the camera. Things
				// must be live, enabled, collidable and not the local player. Each call to Tooltip
				// refreshes an existing bubble or adds a new one.
				if (ShowHUD && Program.MainForm.isHintBubbles)
				{
					foreach (Thing t in jkl.Things)
					{
						if (t == Game.LocalPlayer) continue;
						if (t.Destroyed) continue;
						if (t.Disabled) continue;
						if (t.CollideType == Thing.Collide.None) continue;
						{
							Vec3 diff = t.Position - pos;
							if (diff.Magnitude < 0.9)
							{
								foreach (COG cog in t.CapturedCOGs.ToArray())
								{
									COG.Symbol valToUse = null;
									string thingtype;
									// Some COG names get fixed labels. For every other COG the
									// label is the name of the COG's thing symbol linked to this
									// thing, and COGs without such a linked symbol are skipped.
									switch (cog.Name.ToLowerInvariant())
									{
										case "xtank1.cog":      //hardcoded "crates"
										case "xtank3.cog":
										case "xtank4.cog":
										case "xtank4rd.cog":
											thingtype = "barrel";
											break;
										case "actor_wc.cog":     //"demosmackable" bp's
											thingtype = "crate";
											break;
										default:
											{
												valToUse = cog.GetSenderSymbol("thing", Flex.From(t));

												if (valToUse == null || valToUse.LinkId == -1)
												{
													continue;
												}
												thingtype = valToUse.Name;
											}
											break;
									}

									// The verb is chosen by priority: Kill for a live thing with
									// "killed", then Touch, then Damage for a live non-actor, then
									// Activate, then Enter for non-actors, and Unknown only for
									// live things. After the first COG that yields a bubble, the
									// loop stops for this thing.
									string verb;
									bool shouldHighlight = true;
									{
										bool activate = cog.HasMessage("activate") || cog.HasMessage("activated");
										bool damage = cog.HasMessage("damaged");
										bool kill = cog.HasMessage("killed");
										bool touch = cog.HasMessage("touched");
										bool enter = cog.HasMessage("entered");
										if (activate || damage || kill || touch || enter)
										{
											if (kill && !t.Killed)
											{
												verb = "Kill";
												shouldHighlight = false; //since explode wouldn't be within 0.9m 
											}
											else if (touch)
											{
												verb = "Touch";
											}
											else if (damage && !t.Killed)
											{
												if (t is Actor) continue; // No yelling "DAMAGE GRUNT" on every AI

												verb = "Damage";
											}
											else if (activate)
											{
												verb = "Activate";
											}
											else if (enter)
											{
												if (t is Actor) continue; // A soldier ENTER COG symbol is basically useless in 99% of cases
												verb = "Enter";
											}
											else
											{
												if (t.Killed)
													continue;
												verb = "Unknown";
											}

											// For symbol-based labels, COGs whose symbols drive
											// effects rather than player triggers are filtered.
											// The filter depends on the COG name and link id, and
											// for all other COGs local symbols are filtered.
											if (valToUse != null)
											{
												bool fxSoundClasses = false;
												switch (cog.Name.ToLowerInvariant())
												{
													case "00_elev_switch.cog":
													case "00_elev_switch2.cog":
														fxSoundClasses = valToUse.LinkId != 1;
														break;
													case "00_elev_doors5.cog":
														fxSoundClasses = valToUse.LinkId > 5;
														break;
													case "00_doorswitch.cog":
														fxSoundClasses = valToUse.LinkId != 2;
														break;
													case "crglift.cog":
													case "00_ainotbemoved.cog":
													case "09_tankdoors.cog":
													case "09_tilting_floor.cog":
													case "00_aiframepatrol.cog":
													case "00_aiframemove.cog":
													case "06_ruinsdroids.cog":
														fxSoundClasses = true;		// Active non-precise stuff we don't care about
														break;
													default:
														if (valToUse.Local)
														{
															fxSoundClasses = true;		// local symbols on nearby objects are not player triggers
														}
														break;
												}
												if (fxSoundClasses)
													continue;
											}
											Tooltip(verb + " " + thingtype, TooltipType.Newbie, (object)t, shouldHighlight, 2.0);
											break;
										}
									}
								}
								// Item things also get a "Pick up" bubble. A bin id from a "bin"
								// or "ammobin" symbol, or from the two hard-wired names, is looked
								// up in a string table. The template name is used when the lookup
								// fails.
								if (t is ItemThing)
								{
									COG thingcog = t.CapturedCOGs.Count < 1 ? null : t.CapturedCOGs[0];
									if (thingcog != null && thingcog.HasMessage("taken"))
									{
										COG.Symbol bin = thingcog.GetIdentifierSymbol("bin");
										COG.Symbol ammoBin = thingcog.GetIdentifierSymbol("ammobin");
										int binId = -1;
										if (bin != null)
										{
											binId = bin.Value.AsInt;
										}
										else if (ammoBin != null)
										{
											binId = ammoBin.Value.AsInt;
										}
										else
										{
											if (t.Name.Equals("healthpack", StringComparison.InvariantCultureIgnoreCase))
											{
												binId = 201;
											}
											else if (t.Name.Equals("rrevivepack", StringComparison.InvariantCultureIgnoreCase))
											{
												binId = 66;
											}
										}
										if (binId != -1)
										{
											// Ids of 1000 and above come from cogstrings.uni,
											// lower ones from jkstrings.uni. The key pads the id
											// to five digits, so bin 201 becomes COG_00201.
											UNI strings = binId >= 1000 ? Game.Renderer.GetUNI("cogstrings.uni",true) : Game.Renderer.GetUNI("jkstrings.uni",true);
											string key = "COG_" + (binId).ToString("00000");
											string value = strings == null ? null : strings.Get(key);
											if (!string.IsNullOrEmpty(value))
											{
												Tooltip(("Pick up " + value), TooltipType.Newbie, t, true, 2.0);
												continue;
											}
										}
									}
									Tooltip(("Pick up " + t.TemplateName), TooltipType.Newbie, (object)t, true, 2.0);
								}
								else if (t is WeaponThing)
								{
									if (((t as WeaponThing).WeaponFlags & WeaponThing.WeaponFlag.CloseProximityTrigger) != 0)
									{
										Tooltip("DANGER " + t.TemplateName, TooltipType.Newbie, (object)t, true, 2.0);
									}
								}
							}
						}
					}
					// Surfaces within 0.9 of the camera get a bubble when a COG handles activate,
					// damaged or crossed and has a surface symbol linked to that surface.
					// Effect-only COGs are filtered, and for other COGs a surface that is only
					// crossed is filtered too.
					foreach (Surface s in jkl.Surfaces)
					{
						{
							Vec3 diff = s.Center - pos;
							if (diff.Magnitude < 0.9)
							{
								foreach (COG cog in s.CapturedCOGs.ToArray())
								{
									bool activate = cog.HasMessage("activate") || cog.HasMessage("activated");
									bool damage = cog.HasMessage("damaged");
									bool touch;
									touch = touch = cog.HasMessage("crossed");
									if (activate || damage || touch)
									{
										COG.Symbol symbol = cog.GetSenderSymbol("surface", Flex.From(s));
										if (symbol != null && symbol.LinkId != -1)
										{
											bool fxSoundClasses = false;
											switch (cog.Name.ToLowerInvariant())
											{
												case "00_std_elev.cog":
													fxSoundClasses = true;	// sfx on these COGs mean nothing to a user; only show events the player can trigger
													break;
												case "00_elev_switch.cog":
													fxSoundClasses = symbol.Name.ToLowerInvariant() != "button";
													break;
												case "crglift.cog":
													fxSoundClasses = symbol.LinkId == 98;
													break;
												default:
													if (!activate && !damage)
														fxSoundClasses = true;
													break;
											}
											if (fxSoundClasses)
												continue;
											string verb;
											if (activate)
												verb = "Activate";
											else if (damage)
												verb = "Damage";
											else if (touch)
												verb = "Cross";
											else
												continue;
											Tooltip(verb + " " + symbol.Name, TooltipType.Newbie, (object)s, true, 2.0);
										}
									}
								}
							}
						}
					}
				}


				// Each bubble's lifetime shrinks faster the farther its subject is from the
				// camera: 1 + 8 × distance. With 2 s of life, a subject 0.5 away lasts 2 / 5 = 0.4
				// s unless a later frame refreshes it.
				for (int i = 0; i < tooltips.Count; i++)
				{
					TooltipEntry e = tooltips[i];
					e.Time -= dt * (1.0 + (e.Position - pos).Magnitude * 8.0);
					if (e.Time <= 0)
					{
						tooltips.RemoveAt(i);
						i--;
						continue;
					}
				}

				// Shake offsets decay linearly back toward zero.
				POVShakePosition = POVShakePosition.Toward(Vec3.Zero, POVShakePositionResetSpeed * dt);
				POVShakeOrient = POVShakeOrient.Toward(Orient.Zero, POVShakeOrientResetSpeed * dt);
				PerfTrack.Pop();

				Sector camsector = jkl.GetSectorByPoint(this.Camera.Position, 0f);

				// During playback every sound is stopped each frame, and audio processing is
				// skipped.
				if (Game.IsPlayingRecording)
				{
					Audio.StopAllSounds(true);
				}
				else
				{
					PerfTrack.Start("Audio process");
					PerfTrack.Push();
					// Reverb is off unless automatic environment detection is enabled. Outside any
					// sector, the neo view or playback uses the auditorium preset. Inside a
					// sector, the detector is created lazily, dropped while the sector hierarchy
					// is being built, and supplies the reverb.
					FMOD.REVERB_PROPERTIES rev = FMOD.PRESET.OFF();
					if (Program.MainForm.engineAutoAudioEnvironment.Checked)
					{
						if (camsector == null)
						{
							if (Program.MainForm.neo.Checked || Game.IsPlayingRecording)
							{
								rev = FMOD.PRESET.AUDITORIUM();
							}
							else
							{
								rev = FMOD.PRESET.OFF();
							}
						}
						else
						{
							PerfTrack.Start("Environment detect");
							if (jkl.BuildingBVH)
							{
								this.environ = null;
							}
							else
							if (environ == null)
							{
								environ = new EnvironmentDetector(jkl);
							}
							if (environ != null)
							{
								environ.Process(dt, truedt, camsector, eyePos, _camThing);
								rev = environ.Reverb;
							}
						}
					}


					// Moves toward the chosen reverb using 0.225 as the transition value. The
					// listener is then placed at the eye position with the camera's up and forward
					// vectors.
					Audio.SetTargetEnvironment(rev, 0.225);
					PerfTrack.Start("Process");
					Audio.Process(dt, truedt, eyePos, velocity, Camera.Orientation.Up, Camera.Orientation.Forward);
					PerfTrack.Pop();
				}
				if (Program.VR)
				{
					PerfTrack.Start("VR process");
					PerfTrack.Push();
					VRSys.Process(dt,truedt,Camera.Position,Camera.Orientation,Camera.Near,Camera.Far);
					PerfTrack.Pop();
				}
				PerfTrack.Start("Misc logic");
				PerfTrack.Push();
				// Lets the camera's sector keep or replace its sound on the kept channel. Outside
				// any sector, the last channel is stopped.
				if (camsector != null)
				{
					Audio.Channel newchan = camsector.PlaySound(lastSectorSound);
					lastSectorSound = newchan;
				}
				else
				{
					if (lastSectorSound != null)
					{
						lastSectorSound.Stop();
						lastSectorSound = null;
					}
				}
				// Reads movement input each frame. Raw keys are used without FPS mouse, JK control
				// functions with it. Outside playback and marked-camera mode this sets the
				// player's movement flags, and it always builds a direction vector, used only for
				// neo flight and the ghost camera.
				if (Game.LocalPlayer != null)
				{
					Vec3 vec = Vec3.Zero;
					Orient o = Camera.Orientation;
					if (FPSMouse ? JK.IsFunctionActive(JK.ControlFunction.FORWARD) : IsKeyHeld('W'))
					{
						if (!Game.IsPlayingRecording && MarkedCamera == null)
						{
							Game.LocalPlayer.MovementFlags |= Actor.MovementFlag.Forward;
						}
						// Forward moves along the camera yaw. At yaw 0 with dt 0.05, x stays 0 and
						// y grows by 0.25, and strafing uses the perpendicular direction. The Up
						// and Down flag clears below run even in playback or marked-camera mode.
						vec.x -= 5.0 * dt * Math.Sin(MathLib.ToRad(o.yaw));
						vec.y += 5.0 * dt * Math.Cos(MathLib.ToRad(o.yaw));
					}
					else if (!Game.IsPlayingRecording && MarkedCamera == null)
					{
						Game.LocalPlayer.MovementFlags &= ~Actor.MovementFlag.Forward;
					}
					if (FPSMouse ? JK.IsFunctionActive(JK.ControlFunction.FORWARD, true) : IsKeyHeld('S'))
					{
						if (!Game.IsPlayingRecording && MarkedCamera == null)
						{
							Game.LocalPlayer.MovementFlags |= Actor.MovementFlag.Backward;
						}
						vec.x += 5.0 * dt * Math.Sin(MathLib.ToRad(o.yaw));
						vec.y -= 5.0 * dt * Math.Cos(MathLib.ToRad(o.yaw));
					}
					else if (!Game.IsPlayingRecording && MarkedCamera == null)
					{
						Game.LocalPlayer.MovementFlags &= ~Actor.MovementFlag.Backward;
					}
					if (FPSMouse ? JK.IsFunctionActive(JK.ControlFunction.SLIDE, true) : IsKeyHeld('A'))
					{
						if (!Game.IsPlayingRecording && MarkedCamera == null)
						{
							Game.LocalPlayer.MovementFlags |= Actor.MovementFlag.StrafeLeft;
						}
						vec.x -= 5 * dt * Math.Cos(MathLib.ToRad(o.yaw));
						vec.y -= 5 * dt * Math.Sin(MathLib.ToRad(o.yaw));
					}
					else if (!Game.IsPlayingRecording && MarkedCamera == null)
					{
						Game.LocalPlayer.MovementFlags &= ~Actor.MovementFlag.StrafeLeft;
					}
					if (FPSMouse ? JK.IsFunctionActive(JK.ControlFunction.SLIDE, false) : IsKeyHeld('D'))
					{
						if (!Game.IsPlayingRecording && MarkedCamera == null)
						{
							Game.LocalPlayer.MovementFlags |= Actor.MovementFlag.StrafeRight;
						}
						vec.x += 5 * dt * Math.Cos(MathLib.ToRad(o.yaw));
						vec.y += 5 * dt * Math.Sin(MathLib.ToRad(o.yaw));
					}
					else if (!Game.IsPlayingRecording && MarkedCamera == null)
					{
						Game.LocalPlayer.MovementFlags &= ~Actor.MovementFlag.StrafeRight;
					}
					if (!FPSMouse && IsKeyHeld('Q') || FPSMouse && JK.IsFunctionActive(JK.ControlFunction.JUMP))
					{
						if (!Game.IsPlayingRecording && MarkedCamera == null)
						{
							Game.LocalPlayer.MovementFlags |= Actor.MovementFlag.Up;
						}
						vec.z += (5 * dt);
					}
					else
					{
						Game.LocalPlayer.MovementFlags &= ~Actor.MovementFlag.Up;
					}
					bool wantcrouch = false;
					if (!FPSMouse && IsKeyHeld('Z') || FPSMouse && JK.IsFunctionActive(JK.ControlFunction.DUCK))
					{
						if (!Game.IsPlayingRecording && MarkedCamera == null)
						{
							Game.LocalPlayer.MovementFlags |= Actor.MovementFlag.Down;
						}
						if (Game.LocalPlayer.AttachedTo == null)
						{
							vec.z -= (5 * dt);
						}
						wantcrouch = true;
					}
					else
					{
						Game.LocalPlayer.MovementFlags &= ~Actor.MovementFlag.Down;
					}
					// Run multiplies the vector by 4. AlwaysRun counts only outside neo mode,
					// playback and marked-camera mode, while a held Shift or FAST counts
					// everywhere.
					if (Game.AlwaysRun && !Game.LocalPlayer.Neo && !Game.IsPlayingRecording && MarkedCamera == null || (!FPSMouse && Input.IsKeyDown(Input.JKKey.DIK_LSHIFT) || FPSMouse && JK.IsFunctionActive(JK.ControlFunction.FAST)))
					{
						vec *= 4.0;
						if (!Game.IsPlayingRecording && MarkedCamera == null)
						{
							Game.LocalPlayer.MovementFlags |= Actor.MovementFlag.Run;
						}
					}
					else if (!Game.IsPlayingRecording && MarkedCamera == null)
					{
						Game.LocalPlayer.MovementFlags &= ~Actor.MovementFlag.Run;
					}
					double rate1 = 1.0;
					double rate2 = 80;
					double rate3 = 1;
					bool camdirty = false;
					// Without FPS mouse, the keys chosen by these character codes move the
					// spectator camera. With the extra modifier key they shift the offset at 1
					// unit/s, without it they turn it at 80 degrees/s and change zoom at 1/s. Any
					// change switches to third person.
					if (!FPSMouse)
					{
						if (IsKeyHeld('\u00A0'))
						{
							if (IsKeyHeld('f'))
							{
								Game.LocalPlayer.ChangeSpectatorX(rate1 * dt);
								camdirty = true;
							}
							else if (IsKeyHeld('d'))
							{
								Game.LocalPlayer.ChangeSpectatorX(-rate1 * dt);
								camdirty = true;
							}
							if (IsKeyHeld('h'))
							{
								Game.LocalPlayer.ChangeSpectatorZ(-rate1 * dt);
								camdirty = true;
							}
							else if (IsKeyHeld('b'))
							{
								Game.LocalPlayer.ChangeSpectatorZ(rate1 * dt);
								camdirty = true;
							}
						}
						else
						{
							if (IsKeyHeld('f'))
							{
								Game.LocalPlayer.ChangeSpectatorYaw(rate2 * dt);
								camdirty = true;
							}
							else if (IsKeyHeld('d'))
							{
								Game.LocalPlayer.ChangeSpectatorYaw(-rate2 * dt);
								camdirty = true;
							}
							if (IsKeyHeld('h'))
							{
								Game.LocalPlayer.ChangeSpectatorPitch(-rate2 * dt);
								camdirty = true;
							}
							else if (IsKeyHeld('b'))
							{
								Game.LocalPlayer.ChangeSpectatorPitch(rate2 * dt);
								camdirty = true;
							}

							if (IsKeyHeld('k'))
							{
								Game.LocalPlayer.SpectatorZoom += rate3 * dt;
								camdirty = true;
							}
							else if (IsKeyHeld('m'))
							{
								Game.LocalPlayer.SpectatorZoom -= rate3 * dt;
								camdirty = true;
							}
						}
						if (camdirty)
						{
							CameraMode = CameraModeType.ThirdPerson;
						}
					}

					// The ghost camera moves by the vector times 3, or 12 with Shift, and times
					// dt.
					if (Game.IsPlayingRecording || MarkedCamera != null)
					{
						ghostCamPos += vec * (((ModifierKeys & Keys.Shift) != 0) ? 12 : 3) * dt;
					}
					else
					if (dude != null)
					{
						// Outside neo mode, the flags drive the player and the horizontal vector
						// is dropped. A jump needs the jump key pressed this frame with upward
						// input present, so vec.z > 0.
						if (!Program.MainForm.neo.Checked)
						{
							if (wantcrouch)
							{
								dude.PhysicsFlags |= Thing.PhysicsFlag.IsCrouching;
							}
							else
							{
								dude.PhysicsFlags &= ~Thing.PhysicsFlag.IsCrouching;
							}
							vec.x = 0;
							vec.y = 0;
							if (!FPSMouse && Input.WasKeyPressed(Input.VK_to_JK((Input.VirtualKey)(int)('Q'))) || FPSMouse && JK.WasFunctionActivated(JK.ControlFunction.JUMP))
							{
								if (vec.z > 0)
								{
									dude.Jump();
								}
							}
							dude.Neo = false;
						}
						else
						{
							// Neo mode flies the player directly. Velocity loses 4*dt of itself
							// each frame (20% at dt 0.05) and gains the input vector, and the
							// movement flags are cleared.
							dude.MovementFlags = Actor.MovementFlag.None;
							dude.Velocity -= dude.Velocity * 4 * dt;
							dude.Velocity += vec * 1;
							dude.Neo = true;
						}
						UseForcePower(!FPSMouse && IsKeyHeld('F') || FPSMouse && JK.IsFunctionActive(JK.ControlFunction.USESKILL));
						UseItem(!FPSMouse && IsKeyHeld('\r') || FPSMouse && JK.IsFunctionActive(JK.ControlFunction.USEINV));
						// The three ACTIVATE controls fire hotkey bins 40, 41 and 42. ACTIVATE
						// uses the centre of the screen as the pick point.
						if (FPSMouse && JK.WasFunctionActivated(JK.ControlFunction.ACTIVATE14) && this.jkl != null && Game.LocalPlayer != null)
						{
							Game.LocalPlayer.ActivateBin_Hotkey(Flex.From(40), Flex.From(0d));
						}
						if (FPSMouse && JK.WasFunctionActivated(JK.ControlFunction.ACTIVATE15) && this.jkl != null && Game.LocalPlayer != null)
						{
							Game.LocalPlayer.ActivateBin_Hotkey(Flex.From(41), Flex.From(0d));
						}
						if (FPSMouse && JK.WasFunctionActivated(JK.ControlFunction.ACTIVATE16) && this.jkl != null && Game.LocalPlayer != null)
						{
							Game.LocalPlayer.ActivateBin_Hotkey(Flex.From(42), Flex.From(0d));	//42 is activate all.
						}
						if (FPSMouse && JK.WasFunctionActivated(JK.ControlFunction.ACTIVATE))
						{
							Point screenPt = new Point();
							screenPt.X = ClientRectangle.Left + ClientRectangle.Width / 2;
							screenPt.Y = ClientRectangle.Top + ClientRectangle.Height / 2;
							Activate(screenPt);
						}
						// FIRE1 and FIRE2 mirror Space and Ctrl for FPS mouse and share the
						// spaceDown latch. Releasing either one ends the weapon.
						if (FPSMouse && JK.WasFunctionActivated(JK.ControlFunction.FIRE1))
						{
							if (Game.LocalPlayer.IsRealPlayerType)
							{
								if (!spaceDown)
								{
									spaceDown = true;
									Game.LocalPlayer.secondaryfire = false;
									Game.LocalPlayer.ActivateWeapon();
								}
							}
							else
							{
								Game.LocalPlayer.FirePrimary();
							}
						}
						if (FPSMouse && JK.WasFunctionDeactivated(JK.ControlFunction.FIRE1))
						{
							spaceDown = false;
							Game.LocalPlayer.DeactivateWeapon();
						}
						if (FPSMouse && JK.WasFunctionActivated(JK.ControlFunction.FIRE2))
						{
							if (Game.LocalPlayer.IsRealPlayerType)
							{
								if (!spaceDown)
								{
									spaceDown = true;
									Game.LocalPlayer.secondaryfire = true;
									Game.LocalPlayer.ActivateWeapon();
								}
							}
							else
							{
								Game.LocalPlayer.FireSecondary();
							}
						}
						if (FPSMouse && JK.WasFunctionDeactivated(JK.ControlFunction.FIRE2))
						{
							spaceDown = false;
							Game.LocalPlayer.DeactivateWeapon();
						}
					}
				}
				PerfTrack.Pop();
				PerfTrack.Start("Render");
				PerfTrack.Push();
				cp.Update(jkl);
				// The visibility result for this frame goes on the stack here and is popped after
				// rendering. The marked camera is used when set, so frozen culling can be
				// inspected from the ghost view.
				PushVisibilityDetermination(MarkedCamera == null ? this.Camera : MarkedCamera);

				{
					double wagLength = Game.LocalPlayer == null ? 0 : Game.LocalPlayer.Velocity.Magnitude;
					if (MathLib.CompareScalar(wagLength, 0) == 0)
					{
						WaggleValue = 0;
					}
					else
						WaggleValue += WaggleSpeed * wagLength * dt;
				}

				// Rendering runs inside the renderer context. A plugin hook runs first and may
				// leave renderer null, in which case the frame ends there.
				using (renderer.Context)
				{
					PluginManager.OnPrepareMainRender(dt, truedt);
					if (renderer == null)
					{
						Log.Error("Dude really lol.. some plugin is crap probably");
						return;
					}
					Camera visCam = this.Camera;

					// The antialiasing slider value is a power of two: 2 gives 4 samples.
					int AA = (int)Math.Pow(2, Program.MainForm.antialiasingSlider.Value);

					RenderPassInfo rpi;
					List<LightInstance> lights;
					// With surface emissive lighting on, an emissive-only world pass goes into its
					// own 4-sample target at full size (divider 1). With it off, that target is
					// released, which later skips the emissive add.
					if (!Program.MainForm.staticLightSurfaceEmissive.Checked)
					{
						renderer.emissivefbo.Cleanup(renderer);
					}
					else
					{
						int divider = 1;
						PerfTrack.Start("Emissive camera");
						PerfTrack.Push();
						renderer.PushFBO(renderer.emissivefbo, renderer, visCam.ViewportWidth / divider, visCam.ViewportHeight / divider, 4);
						renderer.PushViewport();
						renderer.SetViewport(visCam.ViewportWidth / divider, visCam.ViewportHeight / divider);
						gl.Clear(gl.COLOR_BUFFER_BIT | gl.DEPTH_BUFFER_BIT);
						renderer.PushStencil(Renderer.Stencil.Off);
						renderer.PushBlend(Renderer.Blend.Normal);
						renderer.PushTextureEnable(true);
						RenderPassInfo emissiveRpi;
						List<LightInstance> emissiveLights;
						RenderWorld(_camThing, visCam, Mat4.Identity, dt, truedt, camsector, true, true, null, false, false, out emissiveRpi, out emissiveLights, null);
						renderer.PopTextureEnable();
						renderer.PopBlend();
						renderer.PopStencil();
						renderer.PopViewport();
						renderer.PopFBO();
						PerfTrack.Pop();
					}
					// With a tracking headset, or in fake-VR mode, each eye is rendered into its
					// own target with its eye matrix and both are submitted before the main view.
					// The main view is still rendered afterwards.
					if (Program.VR && VRSys.IsHeadsetTracking || Program.FakeVR)
					{
						Camera leftCam = VRSys.GetCamera(false);
						Camera rightCam = VRSys.GetCamera(true);
						PerfTrack.Start("Left eye");
						PerfTrack.Push();
						renderer.PushFBO(renderer.leftfbo, renderer, leftCam.ViewportWidth, leftCam.ViewportHeight, AA);
						renderer.PushViewport();
						renderer.SetViewport(leftCam.ViewportWidth, leftCam.ViewportHeight);
						gl.Clear(gl.COLOR_BUFFER_BIT | gl.DEPTH_BUFFER_BIT);
						renderer.PushStencil(Renderer.Stencil.Off);
						renderer.PushBlend(Renderer.Blend.Normal);
						renderer.PushTextureEnable(true);
						RenderPassInfo eyeRpi;
						List<LightInstance> eyeLights;
						RenderWorld(_camThing, leftCam, VRSys.LeftEyeMatrix, dt, truedt, camsector, true, false, null, false, false, out eyeRpi, out eyeLights, null);
						renderer.PopBlend();
						renderer.PopTextureEnable();
						renderer.PopStencil();
						renderer.PopViewport();
						renderer.PopFBO();
						PerfTrack.Pop();
						PerfTrack.Start("Right eye");
						PerfTrack.Push();
						renderer.PushFBO(renderer.rightfbo, renderer, rightCam.ViewportWidth, rightCam.ViewportHeight, AA);
						renderer.PushViewport();
						renderer.SetViewport(rightCam.ViewportWidth, rightCam.ViewportHeight);
						gl.Clear(gl.COLOR_BUFFER_BIT | gl.DEPTH_BUFFER_BIT);
						renderer.PushStencil(Renderer.Stencil.Off);
						renderer.PushTextureEnable(true);
						renderer.PushBlend(Renderer.Blend.Normal);
						RenderWorld(_camThing, rightCam, VRSys.RightEyeMatrix, dt, truedt, camsector, true, false, null, false, false, out eyeRpi, out eyeLights, null);
						renderer.PopBlend();
						renderer.PopTextureEnable();
						renderer.PopStencil();
						renderer.PopViewport();
						renderer.PopFBO();
						PerfTrack.Pop();
						PerfTrack.Start("Submit eyes");
						VRSys.Submit(renderer.leftfbo.ResolveTexture,renderer.rightfbo.ResolveTexture);
						gl.Flush();
					}
					PerfTrack.Start("Main camera");
					PerfTrack.Push();
					renderer.PushFBO(renderer.worldfbo, renderer, ix, iy, AA);
					renderer.PushViewport();
					renderer.SetViewport(visCam.ViewportWidth, visCam.ViewportHeight);
					gl.Clear(gl.COLOR_BUFFER_BIT | gl.DEPTH_BUFFER_BIT);
					renderer.PushStencil(Renderer.Stencil.Off);
					renderer.PushBlend(Renderer.Blend.Normal);
					renderer.PushTextureEnable(true);
					if (Valvilio.NED.NedMain.NedRunning && !Valvilio.NED.NedMain.NedFocused)
					{
						Valvilio.NED.GlobalVars.Preview3D.SetCam(visCam.Position,visCam.Orientation);
					}
					// Flags are cleared so that the main pass, which sets triggerSighted, can mark
					// only the things in this frame's render list.
					foreach (Thing t in jkl.Things)
					{
                        t.CurrentlyRendered = false;
					}
					RenderWorld(_camThing, visCam, Mat4.Identity, dt, truedt, camsector, false, false, null, true, false, out rpi, out lights, null);
					rpi.EmissiveOnly = false;
					// The emissive image is added on top of the lit world with additive alpha
					// blending.
					if (renderer.emissivefbo != null && renderer.emissivefbo.Initialized)
					{
						gl.PushAttrib(gl.COLOR_BUFFER_BIT);
						gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE);
						renderer.DrawThreeVertices(renderer.simple, renderer.emissivefbo.ResolveTexture, fullBovid);
						gl.PopAttrib();
						PerfTrack.StopLast();
					}
					renderer.PopBlend();
					renderer.PopStencil();
					renderer.PopTextureEnable();
					renderer.PopFBO();

					// Post-processing draws into the final target without depth testing.
					renderer.PushFBO(renderer.fbo, renderer, ix, iy, AA);
					gl.Clear(gl.COLOR_BUFFER_BIT | gl.DEPTH_BUFFER_BIT);
					renderer.PushStencil(Renderer.Stencil.Off);
					renderer.PushBlend(Renderer.Blend.Normal);
					renderer.PushTextureEnable(true);
					gl.Disable(gl.DEPTH_TEST);
					gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE_MINUS_SRC_ALPHA);




					// Bloom: the world is drawn through the bloom shader into a scratch target
					// with the emissive image added, and then blurred.
					if (Program.MainForm.renderBloom.Checked)
					{
						int bloomdownscale = 1;
						int scaledWidth = (int)(fullBovid.Width / bloomdownscale);
						int scaledHeight = (int)(fullBovid.Height / bloomdownscale);
						Box2 scaledBovid = new Box2(0, 0, scaledWidth, scaledHeight);
						gl.Clear(gl.COLOR_BUFFER_BIT | gl.DEPTH_BUFFER_BIT);
						gl.Disable(gl.DEPTH_TEST);
						gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE_MINUS_SRC_ALPHA);
						//world with combine of emissive and extract brightest parts
						renderer.PushFBO(renderer.bloomscratch, renderer, scaledWidth, scaledHeight, 1);
						renderer.DrawThreeVertices(renderer.bloom, renderer.worldfbo.ResolveTexture, scaledBovid);
						gl.PushAttrib(gl.COLOR_BUFFER_BIT);
						gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE);
						renderer.DrawThreeVertices(renderer.simple, renderer.emissivefbo.ResolveTexture, scaledBovid);
						gl.PopAttrib();
						renderer.PopFBO();
						//blur the brightest parts
						RendererBase.NormalFBO currentfbo = null;
						// Ten passes alternate between the two scratch targets, horizontal on even
						// passes and vertical on odd ones. Pass 0 reads the first scratch target
						// and writes the second, and pass 9 writes back into the first, which
						// becomes the result.
						for (int z = 0; z < 10; z++)
						{
							RendererBase.NormalFBO source = ((z % 2) == 0) ? renderer.bloomscratch : renderer.bloomscratch2;
							currentfbo = ((z % 2) == 0) ? renderer.bloomscratch2 : renderer.bloomscratch;
							renderer.gauss.Horizontal = ((z % 2) == 0);
							renderer.PushFBO(currentfbo, renderer, scaledWidth, scaledHeight, 1);
							renderer.DrawThreeVertices(renderer.gauss, source.ResolveTexture, scaledBovid);
							renderer.PopFBO();
						}
						// The blurred result stays bound on texture unit 1 while the HDR composite
						// below draws, and is unbound right after it.
						gl.ActiveTexture(gl.TEXTURE1);
						gl.BindTexture(gl.GL_TEXTURE_2D, currentfbo.ResolveTexture);
						gl.ActiveTexture(gl.TEXTURE0);
						gl.Disable(gl.DEPTH_TEST);
						gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE_MINUS_SRC_ALPHA);
					}
					renderer.DrawThreeVertices(renderer.hdr, renderer.worldfbo.ResolveTexture, fullBovid);
					if (Program.MainForm.renderBloom.Checked)
					{
						gl.ActiveTexture(gl.TEXTURE1);
						gl.BindTexture(gl.GL_TEXTURE_2D, 0);
						gl.ActiveTexture(gl.TEXTURE0);
					}

					// The first-person model is drawn over the composited image, using the pass
					// info and light list returned by the main RenderWorld call.
					if (doThirdPersonCamera)
					{
						RenderPOV(visCam, rpi, lights, dt, truedt, camsector, false, false, false, false);
					}
					if (doCamHud)
					{
						RenderGUI(visCam, dt, truedt, lastFramePerfReport);
					}
					PerfTrack.Pop();


					// Stereo preview: a box over the left third of the bottom third is blacked
					// out, shrunk by 3% of the screen height, and split into left and right eye
					// images with a small gap between them.
					if (Program.VR && VRSys.IsHeadsetTracking || Program.FakeVR)
					{
						PerfTrack.Start("Compose stereo preview");
						gl.Disable(gl.DEPTH_TEST);
						gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE_MINUS_SRC_ALPHA);

						Box2 bovidet = fullBovid;
						Box2 rfinal = bovidet.Portion(0, 0.66, 0.33, 1);		//oriented to bottom left
						renderer.FillRectangle(rfinal,Color4.black());
						double inflationRate = 0.03;
						rfinal.Inflate(Vec2.One * (-bovidet.Height)*inflationRate);

						if (renderer.leftfbo.Initialized)
						{
							Box2 leftf = rfinal;
							leftf.Right = rfinal.Center.x - bovidet.Height * inflationRate / 3.0;
							renderer.DrawImageFlipped(renderer.leftfbo.ResolveTexture, leftf, Color4.white());
						}
						if (renderer.rightfbo.Initialized)
						{
							Box2 rightf = rfinal;

							rightf.Left = rfinal.Center.x + bovidet.Height * inflationRate / 3.0;
							renderer.DrawImageFlipped(renderer.rightfbo.ResolveTexture, rightf, Color4.white());
						}
					}
					renderer.PopViewport();

					// Resolving the final target with resolveOverride 0 and nearest-neighbor
					// sampling presents it, before the buffers are swapped.
					RendererBase.FinishFBOStruct fbs = new RendererBase.FinishFBOStruct();
					fbs.resolveOverride = 0;
					fbs.nearestNeighbor = true;
					renderer.PopFBO(fbs);
					renderer.PopBlend();
					renderer.PopStencil();
					renderer.PopTextureEnable();

					PerfTrack.Start("Swap buffers");
					gl.SwapBuffers(renderer.hDC);
					PerfTrack.Start("Finalize");

				}


				PopVisibilityDetermination();

				if (Program.VR)
				{
					VRSys.FinishFrame();
				}
				PerfTrack.Pop();
				
				PerfTrack.StopLast();
			}
		}
		/// <summary>
		/// Stack of visibility results. RenderList reads its top, Process pushes one per frame, and
		/// RenderWorld pushes its own when the top was built for a different camera or when it is
		/// given a list.
		/// </summary>
		Stack<RenderList> RenderListStack = new Stack<RenderList>();


		/// <summary>
		/// Global render options. Process copies them from the main form every frame, so values set
		/// in code elsewhere last until the next frame.
		/// </summary>
		public static double BloomStrength = 0.4;
		public static double BumpmapStrength = 0.4;
		public static bool EnableShadows = true;
		public static bool AllLightsCastShadows = false;
		public static bool AllThingsCastShadows = false;
		public static bool ShadowsGeo = true;
		public static bool EnableBumpmaps = true;
		public static bool ColorExtensions = true;
		public static bool ModelLODs = false;
		public static bool ParticlesUpgrade = true;
		public static double ShadowStrength = 0.6;
		/// <summary>
		/// Running totals for the COG debug panel. RenderGUI turns each into a rate and restarts
		/// the count once 2 s have passed since the start of its window.
		/// </summary>
		public static ulong TotalSyscalls = 0;
		public static DateTime TotalSyscallsStart = DateTime.UtcNow;
		public static ulong TotalInstructions = 0;
		public static DateTime TotalInstructionsStart = DateTime.UtcNow;

		public SlomoEngine slomo = new SlomoEngine();
		public bool DoingSloMoCam = false;
		/// <summary>
		/// HUD scale relative to a 640×480 layout, changed by the plus and minus keys.
		/// </summary>
		public double uiscale = 1.25;
		/// <summary>
		/// Renders the world into an FBO sized to visCam's viewport. A light-only shadow pass keeps
		/// the depth buffer and skips the colour resolve; normal passes resolve with override 0.
		/// </summary>
		public void RenderWorldFBO(RendererBase.FBOBase fbo, int msaaSamples, Thing camThing, Camera visCam, Sector camsec, double dt, double truedt, LightInstance lightSourceOnly, bool depthOnly, RenderList rl = null)
		{
			renderer.PushFBO(fbo, renderer, visCam.ViewportWidth, visCam.ViewportHeight, msaaSamples);
			renderer.PushViewport();
			renderer.SetViewport(visCam.ViewportWidth, visCam.ViewportHeight);
			gl.Clear(gl.COLOR_BUFFER_BIT | gl.DEPTH_BUFFER_BIT);
			renderer.PushStencil(Renderer.Stencil.Off);
			renderer.PushTextureEnable(true);
			renderer.PushBlend(Renderer.Blend.Normal);
			RenderPassInfo rpi;
			List<LightInstance> lights;
			RenderWorld(camThing, visCam, Mat4.Identity, dt, truedt, camsec, false, false, lightSourceOnly, false, depthOnly, out rpi, out lights, rl);
			renderer.PopViewport();
			RendererBase.FinishFBOStruct fbs = new RendererBase.FinishFBOStruct();
			fbs.resolveOverride = (lightSourceOnly == null) ? new uint?(0) : new uint?();
			fbs.depthBuffer = lightSourceOnly != null;
			renderer.PopFBO(fbs);
			renderer.PopBlend();
			renderer.PopStencil();
			renderer.PopTextureEnable();
		}
		/// <summary>
		/// Renders offscreen and copies the pixels into a 24-bit bitmap, swapping bytes 0 and 2 of
		/// each pixel between the buffer's RGB order and the bitmap's BGR layout. Rows are copied
		/// in order, without flipping. The FBO is released afterwards.
		/// </summary>
		public unsafe Bitmap RenderWorldBitmap(int msaaSamples, Thing camThing, Camera visCam, Sector camsec, double dt, double truedt)
		{
			using (renderer.Context)
			{
				RendererBase.FBOBase fbo = new RendererBase.NormalFBO(true);
				int vpx = visCam.ViewportWidth;
				int vpy = visCam.ViewportHeight;
				RenderWorldFBO(fbo, msaaSamples, camThing, visCam, camsec, dt, truedt, null, false);
				Bitmap bmres = new Bitmap(vpx, vpy, PixelFormat.Format24bppRgb);
				BitmapData bmd = bmres.LockBits(new Rectangle(0,0,vpx,vpy), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
				byte[] imgData = new byte[bmd.Stride * vpy];
				fixed (byte* cv = imgData)
				{
					gl.ReadPixels(0, 0, vpx, vpy, gl.RGB, gl.UNSIGNED_BYTE, (IntPtr)cv);
					for (int yi = 0; yi < vpy; yi++)
					{
						byte* p = cv + yi * bmd.Stride;
						byte* p2 = (byte*)(bmd.Scan0.ToInt64() + yi * bmd.Stride);
						for (int xi = 0; xi < vpx; xi++)
						{
							p2[0] = p[2];
							p2[1] = p[1];
							p2[2] = p[0];
							p += 3;
							p2 += 3;
						}
					}
				}
				bmres.UnlockBits(bmd);
				fbo.Cleanup(renderer);
				return bmres;
			}
		}
		/// <summary>
		/// Returns null for a missing or destroyed thing. The snapshot is taken from the thing's
		/// position, orientation and sector with fixed steps of 0.05, using the current
		/// antialiasing slider.
		/// </summary>
		public Bitmap RenderWorldBitmap(Thing camThing, int width, int height, double fov)
		{
			if (camThing == null || camThing.Destroyed)
			{
				return null;
			}
			Camera visCam = new Camera(camThing.Position, camThing.Orientation,width,height, fov, 0.01, 1000.0f);
			int msaaSamples = (int)Math.Pow(2, Program.MainForm.antialiasingSlider.Value);
			// Passes the thing as the camera thing, so RenderWorld treats it as the viewer.
			return RenderWorldBitmap(msaaSamples, camThing, visCam, camThing.Sector, 0.05, 0.05);
		}
		int lastRenderLightsCount = 0;
		/// <summary>
		/// Draws everything in screen space with an orthographic projection. It draws screen
		/// filters, hint bubbles, the crosshair, the target marker, the info text, goals, debug
		/// panels, HUD messages and the status HUD. Nothing is drawn while ShowHUD is false.
		/// </summary>
		void RenderGUI(Camera visCam, double dt, double truedt, PerfTrack.StepReport[] lastFramePerfReport)
		{
			if (!ShowHUD)
				return;
			PerfTrack.Start("GUI");
			PerfTrack.Push();
			gl.Disable(gl.DEPTH_TEST);
			gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE_MINUS_SRC_ALPHA);
			gl.MatrixMode(gl.PROJECTION);
			gl.LoadMatrixd((double[])Mat4.Ortho(new Box2(visCam.ClientRectangle)));
			gl.MatrixMode(gl.MODELVIEW);
			gl.LoadIdentity();

			gl.PushAttrib(gl.COLOR_BUFFER_BIT);
			// A filter below 1 in any channel darkens the screen by multiplying it. Negative
			// brightness lays black over the screen with alpha equal to its magnitude. A positive
			// colour add brightens through a screen-style blend.
			Color4 ScreenFilter = renderer.Filter_Final;
			if (ScreenFilter.r < 1 || ScreenFilter.g < 1 || ScreenFilter.b < 1)
			{
				gl.BlendFunc(gl.ZERO, gl.GL_SRC_COLOR);
				renderer.FillRectangle(new Box2(visCam.ClientRectangle), ScreenFilter);
			}
			if (renderer.Brightness < 0)
			{
				gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE_MINUS_SRC_ALPHA);
				renderer.FillRectangle(new Box2(visCam.ClientRectangle), Color4.black(-renderer.Brightness));
			}
			Color4 ColorAdd = renderer.ColorAdd_Final;
			if (ColorAdd.r > 0 || ColorAdd.g > 0 || ColorAdd.b > 0)
			{
				gl.BlendFunc(gl.ONE, gl.GL_ONE_MINUS_SRC_COLOR);
				renderer.FillRectangle(new Box2(visCam.ClientRectangle), ColorAdd);
			}
			gl.PopAttrib();

			// Bubble layout: each visible subject is projected, and its text is measured at 1.5%
			// of screen height. Overlapping bubbles with the same text are merged into one at
			// their midpoint, for at most 30 rounds. Overlapping bubbles are then removed, keeping
			// the one whose subject is nearer to the camera.
			if (ShowHUD && Program.MainForm.isHintBubbles)
			{
				foreach (TooltipEntry tooltip in tooltips)
				{
					tooltip.DrawRC = Box2.Expandable;
					tooltip.DrawTD = null;
					// Subjects behind the near plane keep the expandable box and no text. HasArea
					// later skips them when drawing.
					if (visCam.NearPlane.Halfspace(tooltip.Position) > 0)
					{
						tooltip.DrawTD = new TextDescriptor(tooltip.Text, "Verdana", FontStyle.Regular, StringAlignment.Near, visCam.ClientRectangle.Height * 0.1 * 0.15);
						Vec2 textSize = TextGenerator.MeasureString(tooltip.DrawTD.Value, renderer.Dpi);
						tooltip.DrawRC = Box2.Around(visCam.Project2D(tooltip.Position), textSize).Inflated(Vec2.One * 8.0);
					}
				}
				for (int attempt = 0; attempt < 30; attempt++)
				{
					bool turd = false;
					for (int i = 0; i < tooltips.Count; i++)
					{
						TooltipEntry a = tooltips[i];
						for (int j = i + 1; j < tooltips.Count; j++)
						{
							TooltipEntry b = tooltips[j];
							if (a.DrawRC.Intersect(b.DrawRC) && a.Text == b.Text)
							{
								turd = true;
								a.DrawRC = Box2.Around((a.DrawRC.Center + b.DrawRC.Center) * 0.5, a.DrawRC.Size);
								tooltips.RemoveAt(j);
								j--;
							}
						}
					}
					if (!turd)
						break;
				}
				bool dirty;
				do
				{
					dirty = false;
					for (int i = 0; i < tooltips.Count; i++)
					{
						TooltipEntry a = tooltips[i];
						for (int j = i + 1; j < tooltips.Count; j++)
						{
							TooltipEntry b = tooltips[j];
							bool turd = a.DrawRC.Intersect(b.DrawRC);
							if (turd)
							{
								dirty = true;
								// Removes b when a is nearer, and a when b is nearer or equally
								// near. The scan then restarts from the beginning until no overlap
								// remains.
								tooltips.RemoveAt(visCam.Position.DistanceTo(a.Position) < visCam.Position.DistanceTo(b.Position) ? j : i);
								break;
							}
						}
						if (dirty)
							break;
					}
				} while (dirty);
				foreach (TooltipEntry tooltip in tooltips)
				{
					if (tooltip.DrawRC.HasArea)
					{
						Poly2 p = tooltip.DrawRC.Polygon;
						p.BevelCornersIterative(4.0, 2.0, 0.5);
						renderer.FillPolygon(p, Color4.black(0.7));
						renderer.DrawPolygon(p, Color4.white(0.2));
						renderer.DrawText(tooltip.DrawTD.Value, tooltip.DrawRC, Color4.white(0.8));
					}
				}
			}
			// In first person with HUD allowed, four short lines form a cross with a gap of 20% of
			// its size in the middle. The blend factors draw the inverse of the pixels behind, so
			// it stays visible on any background.
			if (CameraMode == CameraModeType.FirstPerson)
			{
				if (((Game.LocalPlayer == null ? 0 : Game.LocalPlayer.ActorFlags) & Actor.ActorFlag.NoHud) == 0 && !Game.IsPlayingRecording)
				{
					Box2 around = new Box2(visCam.ClientRectangle);

					Box2 popPop = Box2.Around(around.Center, Vec2.One * around.Height * 0.1);
					double a = 0.1;


					Vec2 ul = popPop.FromUL(0.5, 0.0);
					Vec2 ur = popPop.FromUL(0.5, 0.5 - a);

					Vec2 lr = popPop.FromUL(0.5, 0.5 + a);
					Vec2 ll = popPop.FromUL(0.5, 1.0);
					Vec2 lu = popPop.FromUL(0.0, 0.5);
					Vec2 la = popPop.FromUL(0.5 - a, 0.5);

					Vec2 qr = popPop.FromUL(0.5 + a, 0.5);
					Vec2 qu = popPop.FromUL(1.0, 0.5);

					gl.PushAttrib(gl.COLOR_BUFFER_BIT);
					gl.BlendFunc(gl.ONE_MINUS_DST_COLOR, gl.ZERO);
					Color4 c = Color4.white();
					renderer.DrawLine(ul, ur, c);
					renderer.DrawLine(ll, lr, c);

					renderer.DrawLine(lu, la, c);
					renderer.DrawLine(qu, qr, c);
					gl.PopAttrib();
				}
			}
			// Target marker: a 16-sided unit circle drawn as three rings. Each ring's size pulses
			// with |cos| at a phase offset of 0.15 s from the previous one. At a 768 px tall view
			// the scale runs from 5 to 35 px, and line width grows with view height.
			if (Target != null && !Target.Destroyed)
			{
				Vec2 tpos = visCam.Project2D(Target.Position);
				Poly2 poly = new Poly2();
				int rounds = 16;
				for (int i = 0; i < rounds; i++)
				{
					double D = (double)(i) / (double)(rounds) * 360.0;
					poly.Add(new Vec2(MathLib.ToRad(D)));
				}
				Colormap from = Resource.GetColormap("dflt.cmp");
				Color4[] colors = new Color4[] { 
					(Color4)from.Palette[TargetColors[0]], 
					(Color4)from.Palette[TargetColors[1]], 
					(Color4)from.Palette[TargetColors[2]] };
				double inflationValue = (((double)(visCam.ViewportHeight)) / 768.0);
				float oldwidth = renderer.SetLineWidth((float)(inflationValue * 3.0f));

				for (int i = 0; i < 3; i++)
				{
					double effpadder = Math.Abs(Math.Cos((TargetTime - i * 0.15) * 3.0) * 0.5);
					renderer.DrawPolygon(poly.Transformed(Mat3.Scaling(Vec2.One * (inflationValue * (5.0 + effpadder * 60.0f)))*Mat3.Translation(tpos)),colors[i]);
				}
				renderer.SetLineWidth(oldwidth);
			}

			{
				List<string> info = new List<string>();
				// Frame rate comes from the real frame time, so 0.016 s shows 62 fps.
				info.Add(((int)(1 / truedt)) + " fps");
				if (jkl.BuildingBVH)
				{
					info.Add("Building sector BVH " + jkl.BuildBVHPercent + "% (performance limited" + (Program.MainForm.engineAutoAudioEnvironment.Checked ? ", audio environ detection disabled" : string.Empty) + ")");
				}
				if (this.environ != null && Program.AudioEnvironmentDebug)
				{
					info.Add(environ.DebugText);
				}
				else
				{
					Dictionary<string, int> ownerCount = new Dictionary<string, int>();
					foreach (var v in gl.bufferIDs)
					{
						if (ownerCount.ContainsKey(v.who))
						{
							ownerCount[v.who]++;
						}
						else
						{
							ownerCount.Add(v.who, 1);
						}
					}
					List<string> whos = RendererBase.ShaderBase.setupVBOWho;
					// With animation debugging on, the puppet state and one line per track are
					// listed. The prefix marks the current track C, else the death track D, else
					// the movement track M.
					if (Program.AnimationDebug)
					{
						if (Game.LocalPlayer.SithPuppet != null)
						{
							SithPuppet myPup = Game.LocalPlayer.SithPuppet;
							RdPuppet myRdPup = Game.LocalPlayer.RdPuppet;

							info.Add(String.Format("sithpuppet   armed:{0}  inwater:{1}  majormode:{2}   curanim:({3}) {4}   playanim:{5}   movetrack:{6}  deathtrack:{7}  curtrack:{8}  staleAnimTime:{9}", myPup.armedMode, myPup.inWater, myPup.majorMode, myPup.currentAnimation, AnimClass.SubModeFromInt(myPup.currentAnimation), myPup.playingAnim == null ? "null" : myPup.playingAnim.KEYFile, myPup.movementTrack, myPup.deathTrack, myPup.currentTrack, ((Game.Level.TotalTime - myPup.animStartedTime).ToString("#0.0"))));

							for (int i = 0; i < RdPuppet.MaxTracks; i++)
							{
								RdPuppet.Track cur = myRdPup.tracks[i];
								String prefix = "";
								prefix += String.Format("rdtrack{0}  ", i);
								if (i == myPup.currentTrack)
								{
									prefix += "C  ";
								}
								else if (i == myPup.deathTrack)
								{
									prefix += "D  ";
								}
								else if (i == myPup.movementTrack)
								{
									prefix += "M  ";
								}
								else
								{
									prefix += "-  ";
								}
								if (cur.status == 0)
								{
									info.Add(prefix + "status:0");
								}
								else
								{
									info.Add(String.Format("{0}status:{1}   startkeyflags:{2}   lopri:{3}   hipri:{4}   speed:{5}   playSpeed:{6}   fadeSpeed:{7}   frame:{8}{9}  keyframe:{10}", prefix, cur.status, cur.StartKeyFlags, cur.lowPri, cur.highPri, cur.speed, cur.playSpeed, cur.fadeSpeed, cur.nextFrame.ToString("#0.0"), cur.prevFrame != cur.nextFrame ? "*" : "", cur.keyframe == null ? "null" : cur.keyframe.Name));
								}
							}
						}
					}
				}
				if (Program.MainForm.isTutorial)
				{
					info.Add("left click and drag to look around");
					info.Add("F1 - 1st/3rd person");
					info.Add("F2 - toggle mouse invert");
					info.Add("WSAD - move around");
					info.Add("SHIFT - boost movement speed");
					info.Add("Q - jump / fly up");
					info.Add("Z - crouch (broken) / fly down");
					info.Add("Space - fire");
					info.Add("CTRL - altfire");
					info.Add("right click - activate (under mouse cursor)");
					info.Add("R - respawn");
					info.Add("F - force jump");
					info.Add("E - activate Everything in radius (HAXX)");
					info.Add("G - toggle NEO mode (HAXX)");
					info.Add("F5 - FPS mouse");
					info.Add("F11 - toggle side panel");
					info.Add("F12 - fullscreen FPS mouse");
					info.Add("backspace - toggle HUD");
					info.Add("numpad - control camera (0 reset view)");
				}
				StringBuilder sb = new StringBuilder();
				foreach (string str in info)
				{
					sb.AppendLine(str);
				}
				double siz = 8.0;
				TextDescriptor td = new TextDescriptor(sb.ToString(), "Verdana", FontStyle.Regular, StringAlignment.Near, siz);
				Vec2 textSize = TextGenerator.MeasureString(td, renderer.Dpi);
				Box2 textRC = Box2.At(new Vec2(0, 0), textSize);
				renderer.FillRectangle(textRC, Color4.black(0.3));
				renderer.DrawText(td, textRC, StringAlignment.Near, StringAlignment.Near, Color4.white());


				// Right-side panels stack downward. Each one adds its height to this offset.
				double gameGUIPosition = 0;
				{
					if (jkl.GetSectorByPoint(visCam.Position, 0) == null)
					{
						Box2 neoBox = new Box2(visCam.ClientRectangle);
						neoBox.Bottom = neoBox.Top + neoBox.Height * 0.1;
						neoBox.Left = neoBox.Right - neoBox.Height;
						neoBox.Offset(0, gameGUIPosition);

						gameGUIPosition += neoBox.Height;
						renderer.DrawImage(neotex, neoBox);
					}
					// One bar per visible goal, green when completed. The string id is the goal
					// base from inventory bin 99 plus the goal key, with a base of 0 taken as
					// 1000. Key 3 then reads GOAL_01003 from cogstrings.uni, or falls back to
					// "Goal #3".
					if (Game.LocalPlayer != null)
					foreach (int key in Game.LocalPlayer.goalFlags.Keys)
					{
						Player.GoalFlag value = Game.LocalPlayer.goalFlags[key];
						if ((value & Player.GoalFlag.Visible) == 0)
						{
							continue;
						}
						bool yep = (value & Player.GoalFlag.Completed) != 0;
						Box2 goalsBox = new Box2(visCam.ClientRectangle);
						goalsBox.Bottom = goalsBox.Top + goalsBox.Height * 0.04;
						goalsBox.Left = goalsBox.Right - goalsBox.Width * 3/8.0;
						goalsBox.Offset(0, gameGUIPosition);
						gameGUIPosition += goalsBox.Height;

						goalsBox.Inflate(new Vec2(-goalsBox.Width * 0.015, -goalsBox.Height * 0.12));

						Box2 padding = goalsBox;


						int goalBase = Game.LocalPlayer.GetInventory(Flex.From(99)).AsInt;
						if (goalBase < 1000)
						{
							if (goalBase == 0)
								goalBase = 1000;
						}
						int goalNumber = goalBase + key;

						string goalString = "Goal #"+key;
						UNI strings = Game.Renderer.GetUNI("cogstrings.uni");
						if (strings != null)
						{
							string key_name = "GOAL_" + (goalNumber).ToString("00000");

							string value2 = strings.Get(key_name);
							if (!string.IsNullOrEmpty(value2))
							{
								goalString = value2;
							}
						}

						Poly2 p = goalsBox.Polygon;
						p.BevelCornersIterative(4.0, 2.0, 0.5);
						renderer.FillPolygon(p, Color4.black(0.6));
						renderer.DrawPolygon(p, Color4.white(0.2));

						renderer.DrawText(new TextDescriptor(goalString, "Verdana", FontStyle.Bold,StringAlignment.Far,padding.Height*0.4,0.0,true), padding, StringAlignment.Far, StringAlignment.Center, yep ? Color4.green(0.5) : Color4.white(0.9));
					}

				}
				// Top-right region, the right third and top 40% of the view, shared by the debug
				// panels. The HUD message box also ends at its left edge.
				Box2 bv = new Box2(visCam.ClientRectangle);
				Box2 treg = bv.Portion(0.66, 0, 1, 0.4);
				if (Program.MainForm.DebugGUI == ValvilioMain.DebugGUIMode.COG)
				{
					renderer.FillRectangle(treg, Color4.black(0.3));

					COG.SyscallStruct[] racop = COG.RecentSyscalls;
					double mcsz = 8.0;
					TextDescriptor performance_text = new TextDescriptor("dummy", "Terminal", FontStyle.Regular, StringAlignment.Near, mcsz);
					mcsz = TextGenerator.MeasureString(performance_text, renderer.Dpi).y;
					double votingReformNow = treg.Bottom - mcsz * 0.5;
					// Rows are filled upward from the bottom. Row -1 is the rate line, then the
					// most recent entries in reverse order, and the loop stops when the next row
					// would pass the top.
					for (int i = -1; i < racop.Length; i++)
					{
						if (votingReformNow < treg.Top + mcsz * 0.5)
						{
							break;
						}
						Box2 myRect = Box2.At(treg.Left, votingReformNow - mcsz * 0.5, treg.Width, mcsz);
						votingReformNow -= mcsz;
						if (i == -1)
						{
							DateTime now = DateTime.UtcNow;
							TimeSpan span =now.Subtract(TotalSyscallsStart);
							double sec = span.TotalSeconds;
							// Rate over the current window. 150 syscalls in 3 s shows 50, and the
							// window then restarts because it has passed 2 s.
							int ratio = (int)(Math.Round((double)TotalSyscalls / (sec)));
							if (sec >= 2)
							{
								TotalSyscalls = 0;
								TotalSyscallsStart = DateTime.UtcNow;
							}
							TextDescriptor aText = new TextDescriptor(ratio + " syscalls / second", "Terminal", FontStyle.Regular, StringAlignment.Near, performance_text.CharacterHeightMM);
							Color4 myColor = Color4.white();
							renderer.DrawText(aText, myRect, myColor);

						}
						else
						{
							COG.SyscallStruct my_entry = racop[racop.Length - i - 1];
							string my_text = my_entry.ToString();

							TextDescriptor newT = new TextDescriptor(my_text, "Terminal", FontStyle.Regular, StringAlignment.Near, performance_text.CharacterHeightMM);
							renderer.DrawText(newT, myRect, Color4.white(0.6));

						}
					}
					bv = new Box2(visCam.ClientRectangle);

					Box2 dreamer = bv.Portion(0.66, 0.4, 1, 0.8);

					renderer.FillRectangle(dreamer, Color4.black(0.3));
					Compiler.Instruction[] uriel = VirtualMachine.RecentInstructions;
					double mcsa = 8.0;
					TextDescriptor performance_textb = new TextDescriptor("dummy", "Terminal", FontStyle.Regular, StringAlignment.Near, mcsa);
					mcsa = TextGenerator.MeasureString(performance_textb, renderer.Dpi).y;
					double votingReformNowB = dreamer.Bottom - mcsa * 0.5;
					for (int i = -1; i < uriel.Length; i++)
					{
						if (votingReformNowB < (dreamer.Top + mcsa * 0.5))
						{
							break;
						}
						Box2 myRect = Box2.At(dreamer.Left, votingReformNowB - mcsa * 0.5, dreamer.Width, mcsa);
						votingReformNowB -= mcsa;
						if (i == -1)
						{
							DateTime now = DateTime.UtcNow;
							TimeSpan span = now.Subtract(TotalInstructionsStart);
							double sec = span.TotalSeconds;
							int ratio = (int)(Math.Round((double)TotalInstructions / (sec)));
							if (sec >= 2)
							{
								TotalInstructions = 0;
								TotalInstructionsStart = DateTime.UtcNow;
							}
							TextDescriptor aText = new TextDescriptor(ratio + " instructions / second", "Terminal", FontStyle.Regular, StringAlignment.Near, performance_textb.CharacterHeightMM);
							Color4 myColor = Color4.white();
							renderer.DrawText(aText, myRect, myColor);

						}
						else
						{
							Compiler.Instruction my_entry = uriel[uriel.Length - i - 1];
							string my_text = my_entry.ToString();

							TextDescriptor newT = new TextDescriptor(my_text, "Terminal", FontStyle.Regular, StringAlignment.Near, performance_textb.CharacterHeightMM);
							renderer.DrawText(newT, myRect, Color4.white(0.6));

						}
					}




				}
				else if (Program.MainForm.DebugGUI == ValvilioMain.DebugGUIMode.Performance)
				{
					string total = string.Empty;
					foreach (PerfTrack.StepReport my in lastFramePerfReport)
					{
						total += my.ToString() + "\n";
					}
					TextDescriptor performance_text = new TextDescriptor(total, "Verdana", FontStyle.Regular, StringAlignment.Near, 8.0);
					Vec2 textSizePerf = TextGenerator.MeasureString(performance_text, renderer.Dpi);
					Box2 bfv = new Box2(visCam.ClientRectangle);

					Box2 performanceBox = bfv.Portion(0.66, 0, 1, 0.4);
					performanceBox.Left = performanceBox.Right - textSizePerf.x;
					performanceBox.Bottom = performanceBox.Top + textSizePerf.y;
					renderer.FillRectangle(performanceBox, Color4.black(0.3));
					renderer.DrawText(performance_text, performanceBox, Color4.white(0.8));
				}
				else if (Program.MainForm.DebugGUI == ValvilioMain.DebugGUIMode.Object)
				{
					string total = string.Empty;
					total += string.Format("dynamic lights: {0}\n", lastRenderLightsCount);
					total += string.Format("sectors: {0}\n", jkl.Sectors.Count);
					total += string.Format("surfaces: {0}\n", jkl.Surfaces.Count);
					total += string.Format("vertices: {0}\n", jkl.Vertices.Count);
					total += string.Format("texvertices: {0}\n", jkl.TextureVertices.Count);
					total += string.Format("things: {0}\n", jkl.Things.Length);
					total += string.Format("cogs: {0}\n", jkl.COGs.Count);
					total += string.Format("resource colormaps: {0}\n", Resource.Colormaps.Count);
					total += string.Format("resource mats: {0}\n", Resource.Materials.Count);
					total += string.Format("resource anims: {0}\n", Resource.Animations.Count);
					total += string.Format("resource models: {0}\n", Resource.Models.Count);
					total += string.Format("resource animclasses: {0}\n", Resource.AnimClasses.Count);
					total += string.Format("resource soundclasses: {0}\n", Resource.SoundClasses.Count);
					total += string.Format("resource aiclasses: {0}\n", Resource.AIClasses.Count);
					total += string.Format("resource sprites: {0}\n", Resource.Sprites.Count);
					TextDescriptor object_text = new TextDescriptor(total, "Verdana", FontStyle.Regular, StringAlignment.Near, 8.0);
					Vec2 textSizeObj = TextGenerator.MeasureString(object_text, renderer.Dpi);
					Box2 bfv = new Box2(visCam.ClientRectangle);

					Box2 objectBox = bfv.Portion(0.66, 0, 1, 0.4);
					objectBox.Left = objectBox.Right - textSizeObj.x;
					objectBox.Bottom = objectBox.Top + textSizeObj.y;
					renderer.FillRectangle(objectBox, Color4.black(0.3));
					renderer.DrawText(object_text, objectBox, Color4.white(0.8));
				}

				if (environ != null && Program.AudioEnvironmentDebug)
				{
					environ.RenderDebugGUI(renderer, new Box2(visCam.ClientRectangle).Portion(0.6,0.3,0.9,0.7));
				}

				PhysicsExperiment.Render2D(renderer, new Box2(visCam.ClientRectangle), dt, truedt);


				// Ages the messages by dt, drops any of 5 s or older, and joins the rest. The text
				// is shown centred between the info panel and the top-right region.
				string hud = string.Empty;
				for (int i = 0; i < HUDMessages.Count; i++)
				{
					HUDMessage msg = HUDMessages[i];
					msg.Time += dt;
					if (msg.Time >= 5.0)
					{
						HUDMessages.RemoveAt(i);
						i--;
						continue;
					}
					hud += msg.Message + "\n";
				}
				hud = hud.Trim(new char[] { '\n' });
				if (!String.IsNullOrEmpty(hud))
				{
					TextDescriptor hud_text = new TextDescriptor(hud, "Verdana", FontStyle.Regular, StringAlignment.Center, 8.0);
					textSize = TextGenerator.MeasureString(hud_text, renderer.Dpi);
					{
						Box2 center = new Box2(textRC.Right, 0, treg.Left, textSize.y);
						renderer.FillRectangle(center, Color4.black(0.3));
						renderer.DrawText(hud_text, center, StringAlignment.Center, StringAlignment.Near, Color4.yellow());
					}
				}
				// Status HUD for game types other than IJIF and DW. It uses bitmap frames laid out
				// for 640×480, scaled by the view size and uiscale. The left box holds shield,
				// health and armor, the right box holds power, force, field light and ammo.
				if (Game.LocalPlayer != null)
				{
					if (JK.GameType != GameType.IJIF && JK.GameType != GameType.DW)
					{
						if (((Game.LocalPlayer == null ? 0 : Game.LocalPlayer.ActorFlags) & Actor.ActorFlag.NoHud) == 0 && !Game.IsPlayingRecording)
						{

							Renderer.BMTextureEntry textureentry = renderer.GetBMTexture("statusleft16.bm",0);
							Box2 leftbox;
							Vec2 top_adjust = Vec2.One;
							// Without the left status image, a 30×30 default box is used only to
							// place the health and armor numbers.
							if (textureentry == null)
							{
								//use default
								leftbox = new Box2(0, visCam.ClientRectangle.Height - (30) * uiscale * (double)visCam.ClientRectangle.Height / 480, 0 + (30) * uiscale * (double)visCam.ClientRectangle.Width / 640, visCam.ClientRectangle.Bottom);

							}
							else
							{

								leftbox = new Box2(0, visCam.ClientRectangle.Height - (textureentry.Height) * uiscale * (double)visCam.ClientRectangle.Height / 480, 0 + (textureentry.Width) * uiscale * (double)visCam.ClientRectangle.Width / 640, visCam.ClientRectangle.Bottom);
								// The box is squared on its longer side and the stretch factor is
								// kept in top_adjust. At 1280×960 with uiscale 1.25, a 64×48 image
								// gives 160×120, then a 160 tall box with top_adjust.y = 4/3, so
								// sub-image offsets are stretched to match.
								if (leftbox.Width >= leftbox.Height)
								{
									top_adjust.y = leftbox.Width / leftbox.Height;
									leftbox.Top = leftbox.Bottom - leftbox.Width;
								}
								else
								{
									top_adjust.x = leftbox.Height / leftbox.Width;
									leftbox.Right = leftbox.Left + leftbox.Height;
								}

								renderer.DrawImage(textureentry.ID, leftbox);
								// Shield frames count down from full. 75 of 100 gives floor(7.5) =
								// 7 and frame 10 − 7 = 3, while an empty shield gives frame 10.
								double shield_amount = Game.LocalPlayer.GetInventory(Flex.From(60)).AsDouble;
								double shield_max = Game.LocalPlayer.GetInventoryMax(Flex.From(60)).AsDouble;
								int r_shield_amount = (int)Math.Floor((shield_amount / shield_max) * 10.0);
								r_shield_amount = 10 - r_shield_amount;
								Renderer.BMTextureEntry shield_region = renderer.GetBMTexture("stshield16.bm", r_shield_amount);
								if (shield_region != null)
								{
									Box2 shield_box = new Box2(leftbox.Left + shield_region.XOffset * uiscale * top_adjust.x * (double)visCam.ClientRectangle.Width / 640,
                                                         leftbox.Top + shield_region.YOffset * uiscale * top_adjust.y * (double)visCam.ClientRectangle.Height / 480,
                                                         leftbox.Left + (shield_region.XOffset + shield_region.Width) * uiscale * top_adjust.x * (double)visCam.ClientRectangle.Width / 640,
                                                         leftbox.Top + (shield_region.YOffset + shield_region.Height) * uiscale * top_adjust.y * (double)visCam.ClientRectangle.Height / 480);
									renderer.DrawImage(shield_region.ID, shield_box);
								}
							}

							//same for health
							double health_amount = Game.LocalPlayer == null ? 0 : Game.LocalPlayer.Health;
							double health_max = Game.LocalPlayer == null ? 0 : Game.LocalPlayer.MaxHealth;
							// Five steps: 60 of 100 health gives floor(3.0) = 3 and frame 5 − 3 =
							// 2.
							int r_health_amount = (int)Math.Floor((health_amount / health_max) * 5.0);
							r_health_amount = 5 - r_health_amount;
							Renderer.BMTextureEntry health_region = renderer.GetBMTexture("sthealth16.bm", r_health_amount);
							if (health_region != null)
							{
								Box2 health_box = new Box2(leftbox.Left + health_region.XOffset * uiscale * top_adjust.x * (double)visCam.ClientRectangle.Width / 640,
														   leftbox.Top + health_region.YOffset * uiscale * top_adjust.y * (double)visCam.ClientRectangle.Height / 480,
														   leftbox.Left + (health_region.XOffset + health_region.Width) * uiscale * top_adjust.x * (double)visCam.ClientRectangle.Width / 640,
														   leftbox.Top + (health_region.YOffset + health_region.Height) * uiscale * top_adjust.y * (double)visCam.ClientRectangle.Height / 480);
								renderer.DrawImage(health_region.ID, health_box);
							}
							Box2 rightbox = Box2.Empty;
							Vec2 bottom_adjust = Vec2.One;
							Renderer.BMTextureEntry rightentry = renderer.GetBMTexture("statusright16.bm",0);
							if (rightentry != null)
							{
								rightbox = new Box2(visCam.ClientRectangle.Width - (rightentry.Width) * uiscale * (double)visCam.ClientRectangle.Width / 640,
															 visCam.ClientRectangle.Height - (rightentry.Height) * uiscale * (double)visCam.ClientRectangle.Height / 480,
															 visCam.ClientRectangle.Right,
															 visCam.ClientRectangle.Bottom);
								if (rightbox.Width >= rightbox.Height)
								{
									bottom_adjust.y = rightbox.Width / rightbox.Height;
									rightbox.Top = rightbox.Bottom - rightbox.Width;
								}
								else
								{
									bottom_adjust.x = rightbox.Height / rightbox.Width;
									rightbox.Left = rightbox.Right - rightbox.Height;
								}
								renderer.DrawImage(rightentry.ID, rightbox);
								//weapon power
								double saber_power_amount = Game.LocalPlayer.GetInventory(Flex.From(13)).AsDouble;
								double saber_power_max = Game.LocalPlayer.GetInventoryMax(Flex.From(13)).AsDouble;
								// Power frames count up: 50% of the maximum gives floor(3.0) = 3
								// and frame 3. Frame 0 is empty.
								int r_saber_power_amount = (int)Math.Floor((saber_power_amount / saber_power_max) * 6.0);
								Renderer.BMTextureEntry saber_region = renderer.GetBMTexture("stbat16.bm", r_saber_power_amount);
								if (saber_region != null)
								{
									Box2 saber_box = new Box2(rightbox.Left + saber_region.XOffset * uiscale * bottom_adjust.x * visCam.ClientRectangle.Width / 640,
															  rightbox.Top + saber_region.YOffset * uiscale * bottom_adjust.y * visCam.ClientRectangle.Height / 480,
															  rightbox.Left + (saber_region.XOffset + saber_region.Width) * uiscale * bottom_adjust.x * visCam.ClientRectangle.Width / 640,
															  rightbox.Top + (saber_region.YOffset + saber_region.Height) * uiscale * bottom_adjust.y * visCam.ClientRectangle.Height / 480);
									renderer.DrawImage(saber_region.ID, saber_box);
								}
							}
							if (GUIResource.FontHealthNums != null)
								GUIResource.FontHealthNums.DrawText(renderer, Game.LocalPlayer == null ? "000" : Game.LocalPlayer.CurrentHealthText, leftbox, Color4.white(0.9), top_adjust * uiscale, 1.0, visCam.ClientRectangle, 12.15, 35, 5.125);
							{
								SFont usefont = (Game.LocalPlayer.SuperFlags & Actor.SuperFlag.ShieldSupercharge) != 0 ? GUIResource.FontArmorNumsSuper : GUIResource.FontArmorNums;
								if (usefont != null)
									usefont.DrawText(renderer, Game.LocalPlayer == null ? "000" : Game.LocalPlayer.CurrentArmorText, leftbox, Color4.white(0.9), top_adjust * uiscale, 1.0, visCam.ClientRectangle, 22.375, 43.25, 5.125);
							}
							double gun_power_amount = Game.LocalPlayer == null ? 0 : Game.LocalPlayer.GetInventory(Flex.From(14)).AsDouble;
							double gun_power_max = Game.LocalPlayer == null ? 0 : Game.LocalPlayer.GetInventoryMax(Flex.From(14)).AsDouble;
							// Fifteen inverted steps, so a full bar is frame 0. Force boost
							// replaces this with frame 0 of the super image.
							int r_gun_power_amount = (int)Math.Floor((gun_power_amount / gun_power_max) * 15.0);
							r_gun_power_amount = 15 - r_gun_power_amount;
							bool isSuperStamina = (Game.LocalPlayer.SuperFlags & Actor.SuperFlag.ForceBoost) != 0;
							Renderer.BMTextureEntry gun_region = renderer.GetBMTexture(isSuperStamina ? "stfrcsuper16.bm" : "stfrc16.bm", isSuperStamina ? 0 : r_gun_power_amount);
							if (gun_region != null)
							{
								Box2 gun_box = new Box2(rightbox.Left + gun_region.XOffset * uiscale * bottom_adjust.x * visCam.ClientRectangle.Width / 640,
														rightbox.Top + gun_region.YOffset * uiscale * bottom_adjust.y * visCam.ClientRectangle.Height / 480,
														rightbox.Left + (gun_region.XOffset + gun_region.Width) * uiscale * bottom_adjust.x * visCam.ClientRectangle.Width / 640,
														rightbox.Top + (gun_region.YOffset + gun_region.Height) * uiscale * bottom_adjust.y * visCam.ClientRectangle.Height / 480);
								renderer.DrawImage(gun_region.ID, gun_box);
							}

							{
								// Frame 1 when the player's Fieldlight flag is set, frame 0
								// otherwise.
								Renderer.BMTextureEntry fieldtextureentry = renderer.GetBMTexture("stfieldlite16.bm",  ((Game.LocalPlayer == null ? 0 : Game.LocalPlayer.ActorFlags) & Actor.ActorFlag.Fieldlight) == 0 ? 0 : 1);
								if (fieldtextureentry != null)
								{
									Box2 shield_box = new Box2(rightbox.Left + fieldtextureentry.XOffset * uiscale * bottom_adjust.x * (double)visCam.ClientRectangle.Width / 640,
															 rightbox.Top + fieldtextureentry.YOffset * uiscale * bottom_adjust.y * (double)visCam.ClientRectangle.Height / 480,
															 rightbox.Left + (fieldtextureentry.XOffset + fieldtextureentry.Width) * uiscale * bottom_adjust.x * (double)visCam.ClientRectangle.Width / 640,
															 rightbox.Top + (fieldtextureentry.YOffset + fieldtextureentry.Height) * uiscale * bottom_adjust.y * (double)visCam.ClientRectangle.Height / 480);
									renderer.DrawImage(fieldtextureentry.ID, shield_box);
								}
							}
							SFont usefont2 = (Game.LocalPlayer.SuperFlags & Actor.SuperFlag.WeaponSupercharge) != 0 ? GUIResource.FontAmmoNumsSuper : GUIResource.FontAmmoNums;
							if (usefont2 != null)
							{
								usefont2.DrawText(renderer, Game.LocalPlayer.CurrentAmmoText,  rightbox, Color4.white(0.9), bottom_adjust * uiscale, 1.0, visCam.ClientRectangle, 12.675, 19, 12.35);
							}
							// The selected force power icon sits 1.5 icon sizes above the bottom
							// centre, and the item icon 2.5 sizes above it, each while its show
							// timer runs.
							ShowForcePowerTime -= dt;
							if (ShowForcePowerTime <= 0)
							{
								ShowForcePowerTime = 0;
							}
							else
							{
								Renderer.BMTextureEntry muh_region = renderer.GetBMTexture(GUIResource.GetIcon(Game.LocalPlayer.GetInventoryName(Flex.From(SelectedForcePowerBin)), true), 0);
								if (muh_region != null)
								{
									double xs = ((double)muh_region.Width) / 640;
									double desired = xs * (double)visCam.ClientRectangle.Width * uiscale;
									Box2 muh_rect = Box2.Around(new Box2(visCam.ClientRectangle).Point(0.5, 1) - new Vec2(0, desired*1.5), Vec2.One * desired);
									renderer.DrawImage(muh_region.ID, muh_rect);
									Renderer.BMTextureEntry bracketEnt = renderer.GetBMTexture("forcebrack16.bm", 0);
									if (bracketEnt != null)
									{
										renderer.DrawImage(bracketEnt.ID, muh_rect);
									}
								}
							}
							ShowItemTime -= dt;
							if (ShowItemTime <= 0)
							{
								ShowItemTime = 0;
							}
							else
							{
								Renderer.BMTextureEntry muh_region = renderer.GetBMTexture(GUIResource.GetIcon(Game.LocalPlayer.GetInventoryName(Flex.From(SelectedItemBin)), true), 0);
								if (muh_region != null)
								{
									double xs = ((double)muh_region.Width) / 640;
									double desired = xs * (double)visCam.ClientRectangle.Width * uiscale;
									Box2 muh_rect = Box2.Around(new Box2(visCam.ClientRectangle).Point(0.5, 1) - new Vec2(0, desired * 2.5), Vec2.One * desired);
									renderer.DrawImage(muh_region.ID, muh_rect);
									Renderer.BMTextureEntry bracketEnt = renderer.GetBMTexture("icbrack16.bm", 0);
									if (bracketEnt != null)
									{
										renderer.DrawImage(bracketEnt.ID, muh_rect);
									}
								}
							}




						}
					}
				}
			}
			PerfTrack.Pop();
		}
		/// <summary>
		/// One hint bubble. Subject may be a Thing, a Surface or a boxed Vec3. DrawTD and DrawRC
		/// are refilled by RenderGUI every frame before layout.
		/// </summary>
		public class TooltipEntry
		{
			public TooltipType type;
			public string Text;
			public object Subject;
			public double Time;
			public bool Highlight;
			public TextDescriptor? DrawTD;
			public Box2 DrawRC = Box2.Expandable;
			/// <summary>
			/// Things with a radius of 0.2 or less are anchored 0.7 × radius above their position.
			/// Surfaces are anchored above their centre by 0.2 × the length of their first edge. A
			/// Vec3 is used as is, and any other subject anchors at the origin.
			/// </summary>
			public Vec3 Position { get {
					if (Subject is Thing)
					{
						Thing t = Subject as Thing;
						if (t.Radius > 0.2) return t.Position;
						return t.Position + new Vec3(0,0,0.7*t.Radius);
					}
					if (Subject is Surface)
					{
						Surface s = Subject as Surface;
						return s.Center + new Vec3(0,0,(s.CollisionSurface.Polygon[0] - s.CollisionSurface.Polygon[1]).Magnitude*0.2);
					}
					if (Subject is Vec3)
					{
						return (Vec3)Subject;
					}
					return Vec3.Zero; } }
		}
		/// <summary>
		/// An entry with the same text, type and subject gets its lifetime and highlight renewed
		/// instead of a duplicate. Subjects are compared by reference, so a boxed Vec3 never
		/// matches a new one.
		/// </summary>
		public void Tooltip(string text, TooltipType type, object subject, bool shouldHighlight = true, double time = 2.0)
		{
			foreach (TooltipEntry tooltip in tooltips)
			{
				if (tooltip.Text == text)
				{
					if (tooltip.type == type)
						if (tooltip.Subject == subject)
						{
							tooltip.Highlight = shouldHighlight;
							tooltip.Time = time;
							return;
						}
				}
			}
			TooltipEntry te = new TooltipEntry();
			te.type = type;
			te.Highlight = shouldHighlight;
			te.Text = text;
			te.Subject = subject;
			te.Time = time;
			tooltips.Add(te);
		}
		public List<TooltipEntry> tooltips = new List<TooltipEntry>();

		/// <summary>
		/// Plays an embedded file as a 3D positional sound at a point with zero velocity. A missing
		/// or empty file plays nothing.
		/// </summary>
		public void PlayEmbeddedSoundEffect(string name, Vec3 position)
		{
			var v = Program.GetEmbeddedFile(name);
			if (v == null || v.Length == 0)
			{
				return;
			}
			var sinid = Audio.GetSound(name, v, Audio.DimensionMode._3DPositional, false);
			var b = Audio.PlaySound(sinid, true);
			b.SetPosition(position, Vec3.Zero);
			b.Play();
		}
		/// <summary>
		/// Model matrix for the first-person model: an optional roll from Waggle.z, the bob
		/// offsets, the eye offset taken back out, then the camera's orientation and position. It
		/// assumes a local player exists.
		/// </summary>
		public Mat4 povmat(Camera visCam)
		{
			if (visCam == null)
			{
				Log.Error("UH OH DAMNIT povmat HAS A NULL CAMERA");
				return Mat4.Identity;
			}
			Vec3 pivot = (Game.LocalPlayer.EyeOffset);
			double x = Waggle.x / 2000;
			double y = Waggle.y / 2000;

			// With Waggle.y = 400 and WaggleValue = 90, y = 0.2 and the sideways offset is 0.2 × 1
			// / 2 = 0.1. The vertical offset follows cos(2 × WaggleValue + 90), twice as fast.
			double offx = y * (Math.Sin(MathLib.ToRad(WaggleValue)) / 2);
			double offy = 0;
			double offz = -x * (Math.Cos(MathLib.ToRad(WaggleValue * 2 + 90)) / 2);
			
			return Mat4.RotationY(MathLib.ToRad(Waggle.z * (WaggleValue / 100))) * Mat4.Translation(offx, offy, offz) * Mat4.Translation(-pivot) * visCam.Orientation.Matrix * Mat4.Translation(visCam.Position);
		}
		/// <summary>
		/// Draws the first-person weapon model over the finished frame, only when the local player
		/// is the camera thing in first person without another override. There is one base pass lit
		/// by the summed sector and self light, then one additive pass per dynamic light that
		/// reached anything and illuminates the player.
		/// </summary>
		public void RenderPOV(Camera visCam, RenderPassInfo rpi, List<LightInstance> lights, double dt, double truedt, Sector camsec, bool isvr, bool emissiveOnly, bool lightSourceOnly, bool depthOnly)
		{
			if (!ShowHUD)
				return;
			if (!lightSourceOnly)
				if (!Game.IsPlayingRecording)
					if (MarkedCamera == null)
					{
						if (CameraMode == CameraModeType.FirstPerson)
						{
							if (Game.LocalPlayer != null)
								if (Game.LocalPlayer.POVModel != null)
								{
									if (CameraFocusOverride_FirstPerson == null || CameraFocusOverride_FirstPerson == Game.LocalPlayer)
									{
										if (Game.LocalPlayer == rpi.CameraThing)
										{
											gl.PushAttrib(gl.ENABLE_BIT);
											gl.Disable(gl.CULL_FACE);
											gl.Enable(gl.DEPTH_TEST);
											PerfTrack.Start("POV Model");
											PerfTrack.Push();
											renderer.PushProjectionMatrix();
											renderer.ProjectionMatrix = visCam.ProjectionMatrix;
											renderer.PushViewMatrix();
											renderer.IdentityViewMatrix();
											renderer.MultViewMatrix(visCam.ViewMatrix);
											renderer.PushModelMatrix();
											renderer.IdentityModelMatrix();
											gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE_MINUS_SRC_ALPHA);
											// Light is the sector ambient plus extra plus the
											// player's own light, each as enabled, then smoothed
											// by the interpolator and clamped to 0..1. IR mode
											// forces 1.
											double average = 0.0;
											Color4 t = Game.LocalPlayer.CurrentTintColor;
											if (Game.LocalPlayer.Sector != null)
											{
												if (rpi.ThingLightAmbientSector)
													average += Game.LocalPlayer.Sector.AmbientLight;
												if (rpi.ThingLightExtraSector)
													average += Game.LocalPlayer.Sector.ExtraLight;
											}
											if (rpi.ThingLightSelf)
											{
												average += Game.LocalPlayer.Light;
											}
											if (!rpi.EmissiveOnly && ColorExtensions)
											{
												average = povLightInterpolator.ProcessFinalLight(average);
											}
											if (renderer.IRMode)
											{
												average = 1.0f;
											}
											renderer.PushModelMatrix();
											renderer.MultModelMatrix(povmat(visCam));
											if (!lightSourceOnly && !emissiveOnly)
											{
												rpi.Pass = RenderPass.BaseGeometry;
												SetupRenderPass(camsec, RenderListMode.Things, rpi);
												average = MathLib.Clamp(average, 0.0f, 1.0f);
												Renderer.BaseGeoShader bg = renderer.CurrentShader as Renderer.BaseGeoShader;
												if (bg != null)
												{
													Color4 trish = t;
													if (trish.r == 0 && trish.g == 0 && trish.b == 0)
														trish = Color4.white();
													bg.SetTintColor(trish);
													bg.SetBaseLight(average);

												}
												Game.LocalPlayer.POVModel.RenderNodePOV(renderer, true, average, Thing.GeoMode.FullDraw, 1.0, jkl.ColormapNames[0], Game.LocalPlayer.POVModel.DummyNode, Game.LocalPlayer.POVModelState, null, null, rpi);
												FinishRenderPass(RenderListMode.Things, rpi);
											}
											if (!lightSourceOnly && !emissiveOnly && !renderer.IRMode && Program.MainForm.lightingDynamic.Checked)
											{
												rpi.Pass = RenderPass.BaseGeometry;
												gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE);
												foreach (LightInstance instance in lights)
												{
													if (instance.Skip)
														continue;
													if (!instance.SourceIlluminateMap.ContainsKey(Game.LocalPlayer)
													|| (instance.SourceIlluminateMap[Game.LocalPlayer] & SourceIlluminateFlag.Illuminate) != 0
													)
													{
														rpi.Light = instance;
														SetupRenderPass(camsec, RenderListMode.Things, rpi);
														Renderer.BaseGeoShader bg = renderer.CurrentShader as Renderer.BaseGeoShader;
														if (bg != null)
														{
															Color4 trish = t;
															if (trish.r == 0 && trish.g == 0 && trish.b == 0)
																trish = Color4.white();
															bg.SetTintColor(trish);
														}
														Game.LocalPlayer.POVModel.RenderNodePOV(renderer, true, 1, Thing.GeoMode.FullDraw, 1.0, jkl.ColormapNames[0], Game.LocalPlayer.POVModel.DummyNode, Game.LocalPlayer.POVModelState, null, null, rpi);
														FinishRenderPass(RenderListMode.Things, rpi);
														rpi.Light = null;
													}
												}
												gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE_MINUS_SRC_ALPHA);
											}
											renderer.PopModelMatrix();
											PerfTrack.Pop();
											renderer.PopProjectionMatrix();
											renderer.PopViewMatrix();
											renderer.PopModelMatrix();


											gl.PopAttrib();
										}
									}
								}
						}
					}
		}
		/// <summary>
		/// Core world draw. It sets up matrices and GL state, builds the frame's lights unless this
		/// is an IR, emissive or single-light pass, and outputs the pass info and light list.
		/// Outside any sector in neo mode or playback, it draws a wireframe view instead of
		/// geometry. Otherwise it draws the render list in base and translucent passes with
		/// per-light additive passes, shadow maps and effects, then debug overlays and the
		/// first-person saber.
		/// </summary>
		void RenderWorld(Thing camThing, Camera visCam, Mat4 eyeMatrix, double dt, double truedt, Sector camsec, bool isvr, bool emissiveOnly, LightInstance lightSourceOnly, bool triggerSighted, bool depthOnly, out RenderPassInfo _rpi, out List<LightInstance> povlights, RenderList rl)
		{
			// In simulation mode nothing is drawn and both outputs are null, so callers must not
			// rely on them.
			if(Game.Level.Simulation)
			{
				_rpi = null;
				povlights = null;
				return;
			}
			renderer.PushProjectionMatrix();
			renderer.ProjectionMatrix = visCam.ProjectionMatrix;
			renderer.PushViewMatrix();
			renderer.IdentityViewMatrix();
			renderer.MultViewMatrix(visCam.ViewMatrix);
			renderer.PushModelMatrix();
			renderer.IdentityModelMatrix();
			gl.Enable(gl.ALPHA_TEST);
			gl.AlphaFunc(gl.GREATER, 0f);
			gl.Enable(gl.DEPTH_TEST);
			gl.Enable(gl.CULL_FACE);
			gl.FrontFace(gl.CCW);

			List<LightInstance> lights;
			if (renderer.IRMode || emissiveOnly || lightSourceOnly != null)
			{
				lights = new List<LightInstance>();
			}
			else
			{
				lights = DetermineLights();
				lastRenderLightsCount = lights.Count;
			}
			povlights = lights;

			RenderPassInfo rpi = new RenderPassInfo();
			rpi.Light = lightSourceOnly;
			rpi.EmissiveOnly = emissiveOnly;
			rpi.DepthOnly = depthOnly;
			rpi.Textures = true;
			rpi.GeoLightExtraSector = Program.MainForm.staticLightSectorExtra.Checked;
			rpi.GeoLightExtraSurface = Program.MainForm.staticLightSurfaceExtra.Checked;
			rpi.GeoLightVertex = Program.MainForm.staticLightVertex.Checked;
			rpi.GeoLightVertexColored = Program.MainForm.staticLightVertexColored.Checked;
			rpi.GeoLightSurfaceEmissive = Program.MainForm.staticLightSurfaceEmissive.Checked;
			rpi.ThingLightAmbientSector = Program.MainForm.staticLightThingSectorAmbient.Checked;
			rpi.ThingLightExtraSector = Program.MainForm.staticLightThingSectorExtra.Checked;
			rpi.ThingLightSelf = Program.MainForm.staticLightThingSelf.Checked;
			rpi.Camera = visCam;
			rpi.CameraThing = camThing;
			_rpi = rpi;


			if (camsec == null && (Program.MainForm.neo.Checked || Game.IsPlayingRecording))
			{
				if (!depthOnly)
				{
					if (l33thaxAmbience == null)
					{
						Audio.PlaySound("bcchargeup.wav", Audio.DimensionMode._3DRelative,false);
						l33thaxAmbience = Audio.PlaySound("00rumbleamb03.wav", Audio.DimensionMode._3DRelative, true);
					}
					// Holding Alt adds 25 to leethaxframes each pass, wrapping past 999999999.
					// Without Alt it is pinned at 999999999. leethax is always reset to 0.
					if((ModifierKeys & Keys.Alt) != 0)
					{
						if(RendererBase.leethaxframes > 999999999)
							RendererBase.leethaxframes = 0;
						RendererBase.leethax = 0;
						RendererBase.leethaxframes += 25;
					}
					else
					{						
						RendererBase.leethax = 0;
						RendererBase.leethaxframes = 999999999;
					}
					if (!rpi.EmissiveOnly && !rpi.DepthOnly && lightSourceOnly == null)
					{
						PerfTrack.Start("L33tHax");
						PerfTrack.Push();
						
						renderer.BeginDebugDraw();
						PerfTrack.Start("Sectors");
						jkl.RenderL33tHax(renderer, dt, Color4.green(0.3).AddedRGB(-0.3));
						if (Program.MainForm.renderThings.Checked)
						{
							PerfTrack.Start("Things");
							foreach (Thing t in jkl.Things)
							{
								// The camera thing is left out of the wireframe only in first
								// person.
								if (CameraMode != CameraModeType.FirstPerson || t != rpi.CameraThing)
                                    t.RenderL33tHax(rpi.Camera, renderer, Color4.green(0.3).AddedRGB(0.3));
							}
						}
						renderer.EndDebugDraw();
						PerfTrack.Pop();
					}
				}
			}
			else
			{
				if (!depthOnly)
				{
					if (l33thaxAmbience != null)
					{
						l33thaxAmbience.Stop();
						l33thaxAmbience = null;
						Audio.PlaySound("thermloop01.wav", Audio.DimensionMode._3DRelative,false);
					}
				}
				// A supplied list is pushed for this call. Otherwise the stack top is reused when
				// it was built for the same camera, or the marked camera when set, and a new
				// result is pushed when it was not. Either push is popped at the end of this
				// branch.
				bool wasEmptyStack = false;
				if (rl == null)
				{
					Camera alterCam = (MarkedCamera == null ? visCam : MarkedCamera);
					if (RenderList == null || RenderList.Camera != alterCam)
					{
						PushVisibilityDetermination(alterCam);
						wasEmptyStack = true;
					}
				}
				else 
				{
					PushVisibilityDetermination_RenderList(rl);
					wasEmptyStack = true;
				}
				// Only the main view sets this. Each listed thing is marked as rendered, and the
				// first time a thing is seen, COGs that handle "sighted" get the message, so it
				// fires once per thing.
				if (triggerSighted)
				{
					foreach (RenderList.Entry e in RenderList)
					{
	                    RenderList.ThingEntry thing = e as RenderList.ThingEntry;
	                    if (thing != null && thing.Thing != null)
	                    {
	                        thing.Thing.CurrentlyRendered = true;
	                        if (!thing.Thing.Sighted)
	                        {
	                            thing.Thing.Sighted = true;
	                            foreach (COG cog in thing.Thing.CapturedCOGs.ToArray())
	                            {
	                                if (cog.HasMessage("sighted"))
	                                {
	                                    Log.Info("WOO  firing off a sighted: message");
	                                    cog.Message("sighted", thing.Thing);
	                                }
	                            }
	                        }
	                    }
					}
				}

				
				gl.Disable(gl.LIGHTING);
				gl.DepthFunc(gl.LEQUAL);
				gl.ColorMaterial(gl.FRONT_AND_BACK, gl.AMBIENT_AND_DIFFUSE);
				gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE_MINUS_SRC_ALPHA);
				// Pass 0 is opaque geometry with depth writes. Pass 1 is translucent geometry with
				// depth writes off, so translucent surfaces do not hide each other. Each pass
				// draws sectors, then things, then the light passes.
				for (int ptl = 0; ptl < 2; ptl++)
				{
					rpi.Pass = (ptl == 0) ? RenderPass.BaseGeometry : RenderPass.TransparentGeometry;
					if (rpi.Pass != RenderPass.BaseGeometry || Program.MainForm.renderBaseGeometry.Checked)
					{
						if (rpi.Pass != RenderPass.TransparentGeometry || Program.MainForm.renderTranslucentSurfaces.Checked)
						{
							gl.PushAttrib(gl.DEPTH_BUFFER_BIT);
							if (rpi.Pass == RenderPass.BaseGeometry)
							{
								gl.DepthMask(1);
							}
							else
							{
								gl.DepthMask(0);
							}
							RenderRenderList(RenderList, dt,rpi, camsec, RenderListMode.Sectors);
							RenderRenderList(RenderList, dt,rpi, camsec, RenderListMode.Things);
							// Each dynamic light is drawn additively over the base pass. Only
							// sectors and things inside a box of Radius × 2 per axis around the
							// light are drawn. A light that reaches nothing is marked Skip and
							// drawn no further.
							if (lightSourceOnly == null && !emissiveOnly && !renderer.IRMode && Program.MainForm.lightingDynamic.Checked)
							{
								gl.PushAttrib(gl.COLOR_BUFFER_BIT);
								gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE);
								foreach (LightInstance instance in lights)
								{
									rpi.Light = instance;
									Box3 culler = Box3.Around(instance.Position, Vec3.One * instance.Radius * 2.0);
									List<Thing> things = new List<Thing>(jkl.GetRoughThingsByBox(culler, dt, true, true, true));
									List<Sector> sectors = new List<Sector>(jkl.GetRoughSectorsByBox(culler));
									RenderList subcull = this.RenderList.DetermineSubset(sectors, things);
									if (subcull.Count == 0)
									{
										rpi.Light = null;
										instance.Skip = true;
										continue;
									}
									// With shadows off, the shared depth target is released.
									// Otherwise a shadow-casting light renders a 512×512 cube
									// depth map from its position, 90° per face with its reach as
									// the far plane, before its lit pass. Depth-only passes never
									// nest another shadow render.
									if (!EnableShadows)
									{
										renderer.shadowdepthfbo.Cleanup(renderer);
									}
									else 
									if (instance.CastShadows && !depthOnly)
									{
										Vec3 lightPosition = instance.Position;
										Orient ori = Orient.Zero;
										Sector lightSector = jkl.GetSectorByPoint(lightPosition, 0);
										Thing lightSource = null;
										// Picks the first source thing whose flag lacks CastShadow
										// as the camera thing of the depth render.
										foreach (Thing thing in instance.SourceIlluminateMap.Keys)
										{
	                                        if ((instance.SourceIlluminateMap[thing] & SourceIlluminateFlag.CastShadow) == 0)
	                                        {
	                                            lightSource = thing;
	                                            break;
	                                        }
										}
										// Geometry-shader path: all six face matrices are stored
										// and the scene is rendered once with View = -1. The
										// camera passed in uses the face-5 orientation left from
										// the loop. The other path renders each face into its own
										// view.
										if (ShadowsGeo)
										{
											for (int frace = 0; frace < 6; frace++)
											{
												switch (frace)
												{
													case 0: ori = new Orient(0, -90, 90); break;
													case 1: ori = new Orient(0, 90,-90); break;
													case 2: ori = new Orient(0, 0, 0); break;
													case 3: ori = new Orient(180, 0, 0); break;
													case 4: ori = new Orient(90, 0, 0); break;
													case 5: ori = new Orient(-90, 0, 180); break;
													default:
														continue;
												}
												Camera trisection = new Camera(lightPosition, ori, 512, 512, 90, visCam.Near, instance.Radius);
												renderer.renderdepthgeo.shadowMatrices[frace] = trisection.FinalMatrix;
											}
											renderer.shadowdepthfbo.View = -1;
											Camera visCam2 = new Camera(lightPosition, ori, 512, 512, 90, visCam.Near, instance.Radius);
											renderer.CurrentCamera = visCam2;
											renderer.renderdepth.LightPosition = lightPosition;
											renderer.renderdepth.FarPlane = visCam2.Far;
											renderer.shadow.ShadowFarPlane = visCam2.Far;
											RenderWorldFBO(renderer.shadowdepthfbo, 1, lightSource, visCam2, lightSector, dt, truedt, instance, true, subcull);
										}
										else
										for (int frace = 0; frace < 6; frace++)
										{
											switch (frace)
											{
												case 0: ori = new Orient(0, -90, 90); break;
												case 1: ori = new Orient(0, 90, -90); break;
												case 2: ori = new Orient(0, 0, 0); break;
												case 3: ori = new Orient(180, 0, 0); break;
												case 4: ori = new Orient(90, 0, 0); break;
												case 5: ori = new Orient(-90, 0, 180); break;
												default:
													continue;
											}
											renderer.shadowdepthfbo.View = frace;
											Camera visCam2 = new Camera(lightPosition, ori, 512, 512, 90, visCam.Near, instance.Radius);
											renderer.CurrentCamera = visCam2;
											Mat4 sure = visCam2.FinalMatrix;
											renderer.renderdepthview.LightSpaceMatrix = sure;
											renderer.renderdepth.LightPosition = lightPosition;
											renderer.renderdepth.FarPlane = visCam2.Far;
											renderer.shadow.ShadowFarPlane = visCam2.Far;
											RenderWorldFBO(renderer.shadowdepthfbo, 1, lightSource, visCam2, lightSector, dt, truedt, instance, true, subcull);
										}
										// The view camera is restored and the cube depth map is
										// bound on texture unit 1 for the shadow shader. It is
										// unbound again after this light's lit draw.
										renderer.CurrentCamera = visCam;
										gl.ActiveTexture(gl.TEXTURE1);
										gl.BindTexture(gl.TEXTURE_CUBE_MAP, renderer.shadowdepthfbo.DepthCubeMap);
										gl.ActiveTexture(gl.TEXTURE0);
									}
									RenderRenderList(subcull,dt, rpi, camsec, RenderListMode.Sectors);
									RenderRenderList(subcull, dt, rpi, camsec, RenderListMode.Things);
									if (EnableShadows)
									if (instance.CastShadows)
									{
										gl.ActiveTexture(gl.TEXTURE1);
										gl.BindTexture(gl.TEXTURE_CUBE_MAP, 0);
										gl.ActiveTexture(gl.TEXTURE0);
									}
									rpi.Light = null;
								}
								gl.PopAttrib();
							}
							gl.PopAttrib();
						}
					}
				}
				// Special effects are drawn additively over the whole list with no light, followed
				// by each entry's debug rendering. Light-only passes skip both.
				if (lightSourceOnly == null && Program.MainForm.renderSpecial.Checked)
				{
					gl.BlendFunc(gl.GL_SRC_ALPHA, gl.GL_ONE);
					gl.DepthFunc(gl.LEQUAL);
					rpi.Light = null;
					rpi.Pass = RenderPass.SpecialEffect;
					RenderRenderList(RenderList, dt,rpi, camsec, RenderListMode.Sectors);
					RenderRenderList(RenderList, dt,rpi, camsec, RenderListMode.Things);

					RenderDebugRenderList(RenderList, dt, rpi, camsec, RenderListMode.Sectors);
					RenderDebugRenderList(RenderList, dt, rpi, camsec, RenderListMode.Things);
				}

				if (wasEmptyStack)
				{
					PopVisibilityDetermination();
				}
			}


			// Debug overlays only in full, non-emissive passes. Highlighted bubbles outline their
			// subject. The audio environment, physics experiment and animator draw their debug
			// output, and during playback with physics debugging the recorded collisions, thing
			// axes and overlap pushes are drawn.
			if (lightSourceOnly == null && !rpi.EmissiveOnly)
			{
				renderer.BeginDebugDraw();
                if (ShowHUD && Program.MainForm.isHintBubbles)
                {
                    double intense = 0.1 * 0.435;
                    float oldr = renderer.SetLineWidth(3.0f);

                    foreach (TooltipEntry tip in tooltips)
                    {
                        if (tip.Highlight)
                        {
                            if (tip.Subject is Thing)
                            {
                                (tip.Subject as Thing).RenderL33tHax(visCam, renderer, Color4.green(intense));
                            }
                            if (tip.Subject is Surface)
                            {
                                Surface surface = tip.Subject as Surface;
                                renderer.DebugDrawPolygon(surface.CollisionSurface.Polygon, Color4.green(intense));
                            }
                            if (tip.Subject is Vec3)
                            {
                                renderer.DebugDrawSphere((Vec3)tip.Subject, 0.025, Color4.white(intense));
                            }
                        }
                    }
                    renderer.SetLineWidth(oldr);
                }
				if (environ != null && Program.AudioEnvironmentDebug)
				{
					this.environ.RenderDebugWorld(renderer);
				}
           		PhysicsExperiment.Render(renderer, dt, truedt);
	            if (Program.MainForm.IsOnThingAnimatorTab)
		            Program.MainForm.animTimeline1.Render(renderer);
				if (Program.MainForm.physicsDrawDebugInfo.Checked && Game.IsPlayingRecording)
				{
					foreach (CollisionInstance ins in this.jkl.Collisions)
					{
						foreach (CollisionObject obj in new CollisionObject[] { ins.a, ins.b })
						{
							CollisionSurface surf = obj as CollisionSurface;
							if (surf != null)
							{
								renderer.DebugFillPolygon(surf.Polygon, Color4.yellow(0.3));
							}
							CollisionCapsule capsule = obj as CollisionCapsule;
							if (capsule != null)
							{
								renderer.DebugDrawCapsule(capsule.Capsule, Color4.blue(0.3));
							}
						}
					}
					foreach (Thing t in this.jkl.Things)
					{

						renderer.DebugDrawLine(t.Position, t.Position + t.Orientation.Forward * 0.1, Color4.yellow(0.5));
						renderer.DebugDrawLine(t.Position, t.Position + t.Orientation.Right * 0.1, Color4.red(0.5));
						renderer.DebugDrawLine(t.Position, t.Position + t.Orientation.Up * 0.1, Color4.blue(0.5));

						foreach (Thing.OverlapResolution o in t.OverlapResolutions)
						{
							if (o.Source is Thing)
							{
								renderer.DebugDrawLine((o.Source as Thing).Position, t.Position, Color4.pink(0.5));
							}
							else if (o.Source is Surface)
							{
								renderer.DebugDrawLine((o.Source as Surface).CollisionSurface.Center, t.Position, Color4.pink(0.5));
							}
							renderer.DebugDrawLine(t.Position, t.Position - o.Offset, Color4.cyan(0.7));
						}
					}
				}
				renderer.EndDebugDraw();
				PerfTrack.StopLast();
			}
			gl.Disable(gl.CULL_FACE);
					// The first-person saber is drawn in the same first-person conditions as the
					// POV model. With ColorExtensions and saber collision, the recorded blade
					// positions are first joined into translucent additive quads without depth
					// writes.
					if(lightSourceOnly == null)
						if(!Game.IsPlayingRecording)
							if(MarkedCamera == null)
								if(CameraMode == CameraModeType.FirstPerson)
									if(Game.LocalPlayer != null)
										if(Game.LocalPlayer.POVModel != null)
					{
						if(CameraFocusOverride_FirstPerson == null || CameraFocusOverride_FirstPerson == Game.LocalPlayer)
									{
											if (Game.LocalPlayer == rpi.CameraThing)
											if ((Game.LocalPlayer.JKFlags & Actor.JKFlag.HasSaber) != 0)
											{
												PerfTrack.Start("POV saber");
												PerfTrack.Push();
												Vec3 saberBase, saberTip;
												if (Game.LocalPlayer.GetSaberCoords(true, out saberBase, out saberTip, null, true))
												{
													if (ColorExtensions)
													{
														if ((Game.LocalPlayer.JKFlags & Actor.JKFlag.SaberCollision) != 0)
														{
															renderer.PushShader(null, rpi);
															gl.PushAttrib(gl.COLOR_BUFFER_BIT);
															gl.BlendFunc(gl.GL_ONE, gl.GL_ONE);
															gl.DepthMask(0);
															List<Actor.SaberCoordEntry> existing = new List<Actor.SaberCoordEntry>(Game.LocalPlayer.SaberCoordsHistory[0]);
															for (int i = 1; i < existing.Count; i++)
															{
																Actor.SaberCoordEntry previ = existing[i - 1];
																Actor.SaberCoordEntry me = existing[i];
																renderer.FillPolygon(new Poly3(new Vec3[] { previ.saberStart, previ.saberEnd, me.saberEnd, me.saberStart }), Game.LocalPlayer.GetSaberColor().alphad(0.2));
															}
															gl.DepthMask(1);
															gl.PopAttrib();
															renderer.PopShader(rpi);
														}
													}
													Thing.RenderLightsaber(renderer, rpi, saberBase, saberTip, Game.LocalPlayer.SaberBaseRadius, Game.LocalPlayer.SaberTipRadius, Game.LocalPlayer.SaberMaterialSide, Game.LocalPlayer.SaberMaterialTip, camsec == null ? "dflt.cmp" : camsec.ColormapName, false);
												}
												PerfTrack.Pop();
											}
									}
					}
			// Extra overlays for full passes: the right-click ray hit when enabled, marked pick
			// rays, the frozen near plane and its cell-and-portal debug, level debug drawables,
			// BVH boxes, and VR eye and controller markers outside the VR eye passes.
			if (lightSourceOnly == null && !emissiveOnly)
			{
                if (renderer.HighlightRaycastResult != null && Program.MainForm.engineRaycastRightClickDebug.Checked)
                {
                    if (renderer.HighlightRaycastResult.Surface != null)
                    {
                        renderer.DebugDrawPolygon(renderer.HighlightRaycastResult.Surface.CollisionSurface.Polygon, Color4.orange());
                        renderer.DebugDrawSphere(renderer.HighlightRaycastResult.IntersectionPoint, 0.0045, Color4.yellow());
                    }
                    if (renderer.HighlightRaycastResult.Thing != null)
                    {
                        renderer.HighlightRaycastResult.Thing.RenderL33tHax(visCam, renderer, Color4.orange());
                    }
                }
				foreach (MarkedProjectedPoint p in MarkedProjectedCameraPoints)
				{
					renderer.DebugDrawSphere(p.NearPoint, 0.0001, Color4.black(0.3));
					renderer.DebugDrawLine(p.NearPoint, p.FarPoint, Color4.red(0.3));
				}
				if (MarkedCamera != null)
				{
					renderer.BeginDebugDraw();
					renderer.DebugFillPolygon(MarkedCamera.NearPolygon, Color4.black(0.6));
					if (cellportal != null && !Program.MainForm.useCPlib.Checked)
					{
						this.cellportal.RenderDebug(MarkedCamera, renderer, (int)Program.MainForm.cpdebugStart.Value, Program.MainForm.cpSingleLevel.Checked ? (int)Program.MainForm.cpdebugStart.Value : (int)Program.MainForm.cpdebugEnd.Value);
					}
					renderer.EndDebugDraw();
				}
				renderer.BeginDebugDraw();
				// Drawables without the permanent flag are drawn once and removed. The index steps
				// back after each removal so that no entry is skipped.
				for (int z = 0; z < jkl.DebugDrawables.Count; z++)
				{
					JKL.DebugDrawableBase ddb = jkl.DebugDrawables[z];
					ddb.Render(renderer);
					if (!ddb.permanent)
					{
						jkl.DebugDrawables.RemoveAt(z);
						z--;
					}
				}
				renderer.EndDebugDraw();
				renderer.BeginDebugDraw();
				if (Program.MainForm.engineSectorBVHRenderDebug.Checked)
					if (jkl.sectorBVH != null)
						jkl.sectorBVH.RenderDebug(renderer);
				if (Program.MainForm.engineThingBVHRenderDebug.Checked)
					if (jkl.thingBVH != null)
						jkl.thingBVH.RenderDebug(renderer);
				if (Program.VR && !isvr)
				{
					Camera leftCam = VRSys.GetCamera(false);
					Camera rightCam = VRSys.GetCamera(true);
					renderer.DebugDrawPolygon(leftCam.NearPolygon, Color4.blue(0.8));
					renderer.DebugDrawPolygon(rightCam.NearPolygon, Color4.red(0.8));
					Vec3 leftCenter = (leftCam.LowerLeftNear + leftCam.UpperRightNear) * 0.5;
					Vec3 leftCenterFar = (leftCam.LowerLeftFar + leftCam.UpperRightFar) * 0.5;
					Vec3 rightCenter = (rightCam.LowerLeftNear + rightCam.UpperRightNear) * 0.5;
					Vec3 rightCenterFar = (rightCam.LowerLeftFar + rightCam.UpperRightFar) * 0.5;
					renderer.DebugDrawLine(leftCenter, leftCenterFar, Color4.blue(0.8));
					renderer.DebugDrawLine(rightCenter, rightCenterFar, Color4.red(0.8));




					double fingerSize = 0.1;
					Mat4 leftController = Mat4.Scaling(1.0 / fingerSize) * VRSys.LeftControllerMatrix.Inverse * Mat4.Scaling(fingerSize);
					Mat4 rightController = Mat4.Scaling(1.0 / fingerSize) * VRSys.RightControllerMatrix.Inverse * Mat4.Scaling(fingerSize);
					Vec3 leftControllerPosition = Vec3.Zero.Transformed(leftController);
					Vec3 rightControllerPosition = Vec3.Zero.Transformed(rightController);

					Mat4 correctorLeft = Mat4.Identity;
					Mat4 correctorRight = Mat4.Identity;
                    Vec3 my = Game.LocalPlayer.Position;
					Mat4 eye = Mat4.Translation(my).Inverse
						* Mat4.RotationX(MathLib.ToRad(-90))
							* (correctorLeft.Inverse
								* Mat4.Scaling(10.0 * 1) * VRSys.LeftControllerMatrix.Inverse * correctorRight.Inverse * Mat4.Scaling(1/10.0 * 1) 
								* correctorLeft);
					Mat4 eye2 = Mat4.Translation(my).Inverse 
						* Mat4.RotationX(MathLib.ToRad(-90))
							* (correctorLeft.Inverse
							 * Mat4.Scaling(10.0 * 1) * VRSys.RightControllerMatrix.Inverse * correctorRight.Inverse * Mat4.Scaling(1 / 10.0 * 1) 
							 * correctorLeft);
					renderer.DebugDrawSphere(Vec3.Zero.Transformed(eye), 0.01, Color4.blue(0.8));
					renderer.DebugDrawSphere(Vec3.Zero.Transformed(eye2), 0.01, Color4.red(0.8));
				}
				renderer.EndDebugDraw();
			}
			renderer.PopProjectionMatrix();
			renderer.PopViewMatrix();
			renderer.PopModelMatrix();
		}
		/// <summary>
		/// Freezes the current camera for visibility and debugging. The ghost camera starts 0.01
		/// behind it, so the frozen near plane stays in view.
		/// </summary>
		public void MarkCamera()
		{
			ghostCamPos = Camera.Position - Camera.Orientation.Forward * 0.01;
			ghostCamOrient = Camera.Orientation;
			MarkedCamera = Camera.Clone();
		}
		/// <summary>
		/// Returns to normal camera control and discards the marked pick rays.
		/// </summary>
		public void ClearMarkedCamera()
		{
			MarkedCamera = null;
			MarkedProjectedCameraPoints.Clear();
		}
		/// <summary>
		/// Builds the frame's dynamic lights: a light at the middle of each saber blade, actor
		/// special lights, each thing's own light when positive, then sector special lights. The
		/// 256 cap is checked only at the top of each thing, so lights added within that thing's
		/// iteration or by the sector loop can take the count past it.
		/// </summary>
		public List<LightInstance> DetermineLights()
		{
			List<LightInstance> lights = new List<LightInstance>();
			foreach (Thing t in jkl.Things)
			{
				if (lights.Count >= 256)
				{
					Log.Warning("Max lights (hardcoded 256)");
					break;
				}
				if (t.Destroyed) continue;
				if (t.Disabled) continue;
				{
					Actor actor = t as Actor;
					if (actor != null)
					{
						if ((actor.JKFlags & Actor.JKFlag.HasSaber) != 0)
						{
							for (int z = 0; z < 2; z++)
							{
								if (z == 0 || (actor.JKFlags & Actor.JKFlag.TwoSabers) != 0)
								{
									Vec3 saberStart, saberEnd;
									if (actor.GetSaberCoords(z == 0, out saberStart, out saberEnd, null, false))
									{
										LightInstance candidate = new LightInstance();
										double rndval = 0.0;
										Color4 rndColor = new Color4(0, 0, 0);
										if (ColorExtensions)
										{
											// With ColorExtensions the saber light flickers: its
											// value varies by ±0.01 around 0.65 and each colour
											// channel by ±0.005, then the result is clamped.
											rndval = 0.02 * (Program.random.NextDouble() - 0.5);
											rndColor = 0.01 * new Color4(Program.random.NextDouble() - 0.5, Program.random.NextDouble() - 0.5, Program.random.NextDouble() - 0.5); 
										}
										candidate.SourceIlluminateMap[t] = SourceIlluminateFlag.Illuminate;
										candidate.Position = (saberStart + saberEnd) * 0.5;
										candidate.Value = MathLib.Clamp(0.65 + rndval, 0, 1.0);
										candidate.Color =(actor.GetSaberColor() + rndColor).clamped();
										candidate.CastShadows = true;
										lights.Add(candidate);
									}
								}
							}
						}
                        actor.AccumulateSpecialLights(lights);
					}

					// A thing's light is placed at its rotated light offset, and it casts shadows
					// unless the thing is a weapon, item or explosion, or when all lights are
					// forced to cast shadows. Fieldlight adds the actor's intensity and marks the
					// light as illuminating its own source.
					double light = t.Light;
					if (light <= 0.0)
						continue;
					Vec3 pos = t.Position;
					double val = light;
					Color4 color = t.DetermineFinalLightColor();
					bool visible = false;
					if (t.LightOffset != Vec3.Zero)
					{
						pos += t.LightOffset.Transformed(t.Orientation.Matrix);
					}
					if (t is Actor)
					{
						if (((t as Actor).ActorFlags & Actor.ActorFlag.Fieldlight) != 0)
						{
							val += (t as Actor).LightIntensity;
							visible = true;
						}
					}
					LightInstance instance = new LightInstance();
                    instance.SourceIlluminateMap[t] = (visible ? SourceIlluminateFlag.Illuminate : 0);
					instance.Position = pos;
					instance.Value = val;
					instance.Color = color;
					if (AllLightsCastShadows) instance.CastShadows = true;
					else
					instance.CastShadows = !(t is WeaponThing || t is ItemThing || t is ExplosionThing);
					lights.Add(instance);
				}
            }
            foreach (Sector sector in jkl.Sectors)
            {
                sector.AccumulateSpecialLights(lights, Program.MainForm.indyDynamicSectorLight.Checked);
            }
			return lights;
		}
		/// <summary>
		/// Pushes a ready-made list, used by the shadow passes to draw only what a light reaches.
		/// </summary>
		public void PushVisibilityDetermination_RenderList(RenderList rl)
		{
			RenderListStack.Push(rl);
		}
		/// <summary>
		/// Computes visibility for a camera and pushes it. Each push must be matched by
		/// PopVisibilityDetermination.
		/// </summary>
		public void PushVisibilityDetermination(Camera visCam)
		{
			RenderListStack.Push(SimplePerformVisibilityDetermination(visCam));
		}
		public void PopVisibilityDetermination()
		{
			RenderListStack.Pop();
		}
		/// <summary>
		/// Top of the visibility stack, or null when it is empty. RenderRenderList draws nothing
		/// for a null list.
		/// </summary>
		public RenderList RenderList { get { if (RenderListStack.Count == 0) return null; return RenderListStack.Peek(); } }
		/// <summary>
		/// Without cell-and-portal culling, every sector and every thing without the Invisible flag
		/// is listed. With it, only the visible sectors and things from a fresh solve are listed,
		/// and that solve is kept for the marked-camera debug view. The list is sorted before it is
		/// returned.
		/// </summary>
		public RenderList SimplePerformVisibilityDetermination(Camera visCam)
		{
			RenderList rl = new RenderList(visCam);
			if (!Program.MainForm.renderCellAndPortal.Checked)
			{
				foreach (Sector sector in jkl.Sectors)
				{
					rl.Add(sector);
				}
				foreach (Thing thing in jkl.Things)
				{
					if ((thing.Flags & Thing.Flag.Invisible) == 0)
					{
						rl.Add(thing);
					}
				}
			}
			else
			{
				PerfTrack.Start("Cell and Portal");
				PerfTrack.Push();
				cellportal = new CellAndPortal(visCam, jkl);
				cellportal.Solve();
				PerfTrack.Pop();
				foreach (Sector sector in cellportal.VisibleSectors)
				{
					rl.Add(sector);
				}
				foreach (Thing thing in cellportal.VisibleThings)
				{
					if ((thing.Flags & Thing.Flag.Invisible) == 0)
					{
						rl.Add(thing);
					}
				}
			}
			rl.Sort();
			return rl;
		}
		public CellAndPortal cellportal;
		/// <summary>
		/// Sets the pass camera and pushes a shader chosen in this order: emissive-only, depth-only
		/// (front-face culling), per-light (additive blending, back-face culling, shadow shader
		/// when shadows apply), special effect (no shader), and base geometry otherwise.
		/// FinishRenderPass must pop it.
		/// </summary>
		void SetupRenderPass(Sector camsec, RenderListMode mode, RenderPassInfo rpi)
		{
			RendererBase.ShaderBase shader = null;
			renderer.CurrentCamera = rpi.Camera;
			if (rpi.EmissiveOnly)
			{
				shader = renderer.emissive;
			}
			else
				if (rpi.DepthOnly)
				{
					gl.CullFace(gl.FRONT);
					shader = renderer.renderdepth;
				}
				else
					if (rpi.Light != null)
					{
						gl.BlendFunc(gl.GL_ONE, gl.GL_ONE);
						gl.CullFace(gl.BACK);
						if (EnableShadows && rpi.Light.CastShadows)
						{
							shader = renderer.shadow;
						}
						else
						{
							shader = renderer.geolight;
						}
					}
					else if (rpi.Pass == RenderPass.SpecialEffect)
					{
						//no shader
					}
					else
					{
						shader = renderer.basegeo;
					}
			renderer.PushShader(shader,rpi);
		}
		/// <summary>
		/// Pops the shader and clears the current camera. Depth-only passes go back to back-face
		/// culling after the sectors draw.
		/// </summary>
		void FinishRenderPass(RenderListMode mode, RenderPassInfo rpi)
		{
			renderer.PopShader(rpi);
			renderer.CurrentCamera = null;
			if (rpi.DepthOnly)
			{
				if (mode == RenderListMode.Sectors)
				{
					gl.CullFace(gl.BACK);
				}
			}
		}
		/// <summary>
		/// Runs each entry's debug drawing with no shader pushed.
		/// </summary>
		void RenderDebugRenderList(RenderList rl,double dt, RenderPassInfo rpi, Sector camsec, RenderListMode mode)
		{
			if (rl == null)
				return;
			renderer.PushShader(null, rpi);
			rl.RenderDebug(renderer, dt, mode, rpi);
			renderer.PopShader(rpi);
		}
		/// <summary>
		/// Sector draws read the shared level buffer. Its six attributes are stored one whole array
		/// after another: positions, normals, colour, emissive, tangents and bitangents. Thing
		/// draws set up no buffer here.
		/// </summary>
		void RenderRenderList(RenderList rl, double dt, RenderPassInfo rpi, Sector camsec, RenderListMode mode)
		{
			if (rl == null) return;
			if (mode == RenderListMode.Sectors)
			{
				RendererBase.ShaderBase.setupVBO++;
				RendererBase.ShaderBase.setupVBOWho.Add("RenderRenderList sectors (" + rl.Count + ")");
				PerfTimer backup = new PerfTimer();
				backup.Start();
				
				gl.BindBuffer(gl.ARRAY_BUFFER, levelVBO.bufferID);
				// Each attribute starts after the previous whole array, 4 bytes per float. With
				// 100 vertices, normals start at byte 1200, colours at 2400, emissive at 4000,
				// tangents at 5600 and bitangents at 6800.
				int offset = 0;
				int Stride = levelVBO.TotalVerts;
				//vertices
				gl.VertexAttribPointer(0, 3, gl.FLOAT, 0, 0, new IntPtr(offset));
				gl.EnableVertexAttribArray(0);
				offset += Stride * 4 * 3;
				//normals
				gl.VertexAttribPointer(1, 3, gl.FLOAT, 0, 0, new IntPtr(offset));
				gl.EnableVertexAttribArray(1);
				offset += Stride * 4 * 3;
				//colors
				gl.VertexAttribPointer(2, 4, gl.FLOAT, 0, 0, new IntPtr(offset));
				gl.EnableVertexAttribArray(2);
				offset += Stride * 4 * 4;
				//emissive
				gl.VertexAttribPointer(3, 4, gl.FLOAT, 0, 0, new IntPtr(offset));
				gl.EnableVertexAttribArray(3);
				offset += Stride * 4 * 4;
				//tangents
				gl.VertexAttribPointer(4, 3, gl.FLOAT, 0, 0, new IntPtr(offset));
				gl.EnableVertexAttribArray(4);
				offset += Stride * 4 * 3;
				//bitangents
				gl.VertexAttribPointer(5, 3, gl.FLOAT, 0, 0, new IntPtr(offset));
				gl.EnableVertexAttribArray(5);
				offset += Stride * 4 * 3;
				backup.Stop();
				RendererBase.ShaderBase.setupVBOtime += backup.Duration;
			}
			SetupRenderPass(camsec, mode, rpi);
			rl.Render(renderer,dt, mode, rpi);
			FinishRenderPass(mode, rpi);
			// The six attribute arrays are disabled and the buffer unbound after a sectors draw,
			// so a later thing draw does not read level geometry.
			if (mode == RenderListMode.Sectors)
			{
				gl.DisableVertexAttribArray(5);
				gl.DisableVertexAttribArray(4);
				gl.DisableVertexAttribArray(3);
				gl.DisableVertexAttribArray(2);
				gl.DisableVertexAttribArray(1);
				gl.DisableVertexAttribArray(0);
				gl.BindBuffer(gl.ARRAY_BUFFER, 0);
			}
		}

		int lastbad = 0;
		/// <summary>
		/// Tears the level and renderer down when the window handle goes away, before the base
		/// class handles the event.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			Shutdown();
			base.OnHandleDestroyed(e);
		}
		public double currentDT = 0;
		/// <summary>
		/// Casts from the near end of the pick ray along its direction. In first person the local
		/// player is always skipped, otherwise skipThing. Returns null before any camera exists.
		/// </summary>
		public JKL.RaycastResult Pick(Vec2 dcPt, Thing skipThing = null)
		{
			if (this.Camera == null) return null;
			Vec3 nearPt3d, farPt3d;
			GetPickRay(dcPt, out nearPt3d, out farPt3d);
			return jkl.CastRay(null, nearPt3d, (farPt3d - nearPt3d).Unit, true, Program.MainForm.IsOnThingAnimatorTab, false, true, true, true, false, true, true, (CameraMode == CameraModeType.FirstPerson) ? Game.LocalPlayer : skipThing);
		}

		/// <summary>
		/// Zero until the first Process call, which only records it. Every later frame measures
		/// truedt from it.
		/// </summary>
		long lastTimestamp;
	}
}
