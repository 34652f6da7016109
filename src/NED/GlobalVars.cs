/*
 * Holds the editor's process-wide state: the current level, the single main editor form and the
 * forms reached through it, plus settings, default steps and map colours that other code reads
 * directly. The level is created on first read unless LevelOverride is set. The main form exists
 * only between CreateNED and DestroyNED or Cleanup. Properties that reach child forms go through
 * NedMain and yield null while no main form exists, so callers must check before use.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Valvilio.GUI;

namespace Valvilio.NED
{
	public static class GlobalVars
	{
		/// <summary>
		/// Clears the level and disposes both held forms, setting each field to null so that a
		/// later read of Level or UrqForm, or a call to CreateNED, builds fresh instances.
		/// </summary>
		public static void Cleanup()
		{
			_Level = null;
			if (_NedMain != null)
			{
				_NedMain.Dispose();
				_NedMain = null;
			}
			if (_UrqForm != null)
			{
				_UrqForm.Dispose();
				_UrqForm = null;
			}
		}

		/// <summary>
		/// When non-null, Level returns this instead of the owned level and does not create or
		/// touch _Level.
		/// </summary>
		public static JKLevel LevelOverride = null;
		private static JKLevel _Level = null;
		private static NedMain _NedMain = null;
		private static UrqForm _UrqForm = null;
		/**
		 * @brief Current level
		 * @return Current level
		 */
		public static JKLevel Level
		{
			// Never returns null: the override wins if set, and otherwise the owned level is built
			// on first read and kept until Cleanup.
			get
			{
				if (LevelOverride != null)
					return LevelOverride;
				if (_Level == null)
					_Level = new JKLevel();
				return _Level;
			}
		}

		public static string ProjectGob
		{
			// Yields the part of the main form's LevelFile before its first '>', e.g. "abc>def"
			// gives "abc". It yields null when there is no main form, when the name is null or
			// empty, or when it has no '>'.
			get {
				if(String.IsNullOrEmpty(NedMain?.LevelFile))
					return null;
				int pos = NedMain.LevelFile.IndexOf('>');
				if(pos == -1)
					return null;
				return NedMain.LevelFile.Substring(0, pos);
			}
		}

		////////////////
		// FORMS
		////////////////
		public static NedMain NedMain
		{
			get
			{
				return _NedMain;
			}
		}

		/// <summary>
		/// Only one main form is kept, so a second call while it exists neither recreates it nor
		/// shows it again.
		/// </summary>
		public static void CreateNED()
		{
			if (_NedMain == null)
			{
				_NedMain = new NedMain();
				_NedMain.Show();
			}
		}

		/// <summary>
		/// Does the same disposal as Cleanup for the main form, but leaves the level and UrqForm
		/// alive.
		/// </summary>
		public static void DestroyNED()
		{
			if (_NedMain != null)
			{
				_NedMain.Dispose();
				_NedMain = null;
			}
		}

		/// <summary>
		/// Yields null while no main form exists, as do the other child-form properties that go
		/// through NedMain.
		/// </summary>
		public static Preview3D Preview3D
		{
			get { return NedMain?.preview3D1; }
		}

		public static MsgForm MsgForm
		{
			get { return NedMain?.msgForm1; }
		}

		public static CogForm CogForm
		{
			get { return NedMain?.cogForm1; }
		}

		public static UrqForm UrqForm
		{
			// Unlike the other forms, this one is not owned by the main form: it is created on
			// first read and lives until Cleanup disposes it.
			get
			{
				if (_UrqForm == null)
					_UrqForm = new UrqForm();
				return _UrqForm;
			}
		}

		public static ConsistencyChecker ConsistencyChecker
		{
			get {  return NedMain == null ? null : NedMain.consistencyChecker1; }
		}

		public static ItemEdit ItemEdit
		{
			get { return NedMain == null ? null : NedMain.itemEdit1; }
		}

		public static Tools ToolForm
		{
			get { return NedMain == null ? null : NedMain.tools2; }
		}

		public static EpisodeEdit EpisodeEdit
		{
			get { return NedMain == null ? null : NedMain.episodeEdit1; }
		}

		/// <summary>
		/// These are plain wrappers over Form.TopMost, and f must not be null.
		/// </summary>
		public static bool GetStayOnTop(Form f)
		{
			return f.TopMost;
		}

		public static void SetStayOnTop(Form f, bool ontop)
		{
			f.TopMost = ontop;
		}

		////////////////
		// GLOBAL VARS
		////////////////
		public static Rectangle MWinPos = Rectangle.Empty;		// main window position (ned)
		public static bool MWMaxed = false;						// main window maximized (ned)
		public static bool CFOnTop = false;						// cog form ontop (ned)
		public static string JedVerNum = "0.951";
		public static string Recent1 = string.Empty;
		public static string Recent2 = string.Empty;
		public static string Recent3 = string.Empty;
		public static string Recent4 = string.Empty;
		public static bool ShowInfo = true;
		public static bool ShowWarnings = true;
		public static bool IsMOTS = false;
		public static bool P3DOnTop = false;
		public static bool P3DFullLit = false;
		public static bool P3DColoredLights = false;
		public static double P3DGamma = 1.0;
		public static bool P3DVisLayers = false;
		public static bool P3DThings = true;

		/// <summary>
		/// Set this through NewLightCalc so that the main form's lights get marked dirty.
		/// </summary>
		private static bool _NewLightCalc = true;
		/** @brief Actuall settings */
		public static bool AutoSave = false;
		public static int SaveInterval = 0; // in seconds, 0 means not saving automatically
		public static bool ValvilioNeo = false;
		public static bool ValvilioSyncCameras = true;
		public static bool ValvilioMini = true;
		public static bool ValvilioNoPrecache = true;
		public static bool NewOnFloor = false;
		public static bool UndoEnabled = true;
		public static bool MoveFrames = true;
		public static bool GOBSmart = false;
		public static bool CheckOverlaps = false;
		/// <summary>
		/// The setter does nothing when the value is unchanged; a real change marks the main form's
		/// lights for recalculation, if that form exists.
		/// </summary>
		public static bool NewLightCalc
		{
			get { return _NewLightCalc; }
			set
			{
				if (_NewLightCalc == value)
					return;
				_NewLightCalc = value;
				if (_NedMain != null)
					_NedMain.lightsDirty = true;
			}
		}
		public static bool ConfirmRevert = false;
		public static bool CalculateLightsAuto = true;
		public enum MapRotation : int
		{
			New,
			Old,
		};
		public static MapRotation MapRot = MapRotation.New;
		public static string ProjectDir = string.Empty;
		public static string GameDir = string.Empty;
		public static string JKDir = string.Empty;
		public static string MOTSDir = string.Empty;
		public static string IJIFDir = string.Empty;
		public static string DWDir = string.Empty;
		public static string res1_gob = string.Empty;
		public static string res2_gob = string.Empty;
		public static string sp_gob = string.Empty;
		public static string mp1_gob = string.Empty;
		public static string mp2_gob = string.Empty;
		public static string mp3_gob = string.Empty;

		public static NedMain.ThingView ThingView = NedMain.ThingView.Wireframes;
		public static NedMain.MultiselectMode DefMSelMode = NedMain.MultiselectMode.Toggle;
		public static double GridSize = 10.0;
		public static double P3DStep = 0.1;
		public static double PerpStep = 0.02;
		public static double TXStep = 0.5;
		public static double TXRotStep = 1.0;
		public static double TXScaleStep = 2.0;

		public static double DefGridStep = 0.2;
		public static double DefGridLine = 1.0;
		public static double DefGridDot = 0.2;
		public static string DefShape = "Cube";
		public static double DefGridSize = 10.0;
		public static double GridMoveStep = 0.001;
		public static double DefTXStep = 0.5;
		public static double DefTXRotStep = 1.0;
		public static double DefTXScaleStep = 2.0;
		public static double DefPerpStep = 0.02;
		public static double DefP3DStep = 0.1;

		/// <summary>
		/// Map drawing colours, given as three channels from 0.0 to 1.0; e.g. the selection colour
		/// is full red and its back variant is half red.
		/// </summary>
		public static Color4 clMapBack = new Color4(0.0, 0.0, 0.0);
		public static Color4 clMapGeo = new Color4(1.0, 1.0, 1.0);
		public static Color4 clMapGeoBack = new Color4(0.5, 0.5, 0.5);
		public static Color4 clMapSel = new Color4(1.0, 0.0, 0.0);
		public static Color4 clMapSelBack = new Color4(0.5, 0.0, 0.0);
		public static Color4 clGrid = new Color4(1.0, 0.0, 1.0);
		public static Color4 clVertex = new Color4(0.0, 0.0, 1.0);
		public static Color4 clThing = new Color4(0.0, 1.0, 0.0);
		public static Color4 clFrame = new Color4(0.0, 0.5, 0.0);
		public static Color4 clLight = new Color4(1.0, 1.0, 0.0);
		public static Color4 clMSel = new Color4(0.0, 1.0, 1.0);
		public static Color4 clMSelBack = new Color4(0.0, 0.5, 0.5);
		public static Color4 clSelMsel = new Color4(1.0, 0.5, 0.0);
		public static Color4 clSelMselBack = new Color4(0.5, 0.25, 0.0);
		public static Color4 clGridX = new Color4(1.0, 1.0, 0.0);
		public static Color4 clGridY = new Color4(0.0, 0.0, 1.0);
		public static Color4 clExtra = new Color4(0.0, 1.0, 0.5);

		///////////////////////
		// READ-ONLY PROPERTIES
		///////////////////////
		public static string BaseDir { get { return Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]); } }
		/// <summary>
		/// Reads ppUnit from the current level, which the Level getter creates if needed.
		/// </summary>
		public static double PixelsPerUnit { get { return Level == null ? 320.0 : Level.ppUnit; } }
	}
}
