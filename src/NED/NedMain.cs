/*
 * Main editor window. It keeps one multi-selection per map mode, the index of the current object
 * of each kind, and the mouse and map modes, and it turns editing commands into changes on
 * GlobalVars.Level. Most edit commands first open an undo record and save the sector or thing they
 * touch, then make the change and report it through SectorChanged or ThingChanged. Init reads the
 * command line, creates the editor through GlobalVars and may open a level, and Shutdown saves
 * settings and destroys it. Light calculation state sits in volatile fields shared with
 * calcLightThread, and HaltLightCalc and ResumeLightCalc are called in pairs around changes to the
 * whole level, as NewProject does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Valvilio.GUI;
using Environment = System.Environment;
namespace Valvilio.NED;
public partial class NedMain : BaseForm
{
    public const int AllLayers = -100;
    /// <summary>
    /// Start surface for stitching and its sector, recorded by StartStitch. DoStitch checks that
    /// both are still in the level before using them.
    /// </summary>
    private JKSector stitch_sec;
    private JKSurface stitch_surf;
    /// <summary>
    /// Nesting count of HaltLightCalc calls. Light calculation stays disabled until ResumeLightCalc
    /// brings this back to zero.
    /// </summary>
    private int LightCalcHalts;
    /// <summary>
    /// Cached result of AllSectors3DOPreview. Null means not computed yet, and NewProject sets it
    /// back to null.
    /// </summary>
    private bool? _AllSectors3DOPreview;
    public JKLevel Level => GlobalVars.Level;
    public bool isMots;
    public bool AskSaveAs = true;
    public bool NewLevel = true;
    public string LevelFile = "Untitled.jed";
    /// <summary>
    /// One multi-selection per map mode. TranslateSelection and the texture commands use the one
    /// that matches map_mode.
    /// </summary>
    public SCMultiSel scsel = new SCMultiSel();
    public SFMultiSel sfsel = new SFMultiSel();
    public VXMultiSel vxsel = new VXMultiSel();
    public THMultiSel thsel = new THMultiSel();
    public LTMultiSel ltsel = new LTMultiSel();
    public EDMultiSel edsel = new EDMultiSel();
    public FRMultiSel frsel = new FRMultiSel();
    public THMultiSel exsel = new THMultiSel();
    public List<object> ExtraObjs = new List<object>();
    public string ExtraObjsName = string.Empty;
    public delegate void NotifyEvent();
    public NotifyEvent OnExtraSelect;
    public delegate void ExtraMoveEvent(object ex, bool continued);
    public ExtraMoveEvent OnExtraMove;
    public MapMode map_mode;
    public MultiselectMode msel_mode;
    public Orient camOrient = Orient.Zero;
    public bool LightsHidden;
    public bool ThingsHidden;
    public bool ShowWeirdAdjoins;
    public int csel = -1;
    /// <summary>
    /// Index of the current object of each kind. In frame mode, a Cur_FR of -1 makes a move shift
    /// the thing while keeping its frames.
    /// </summary>
    public int Cur_SC;
    public int Cur_SF;
    public int Cur_VX;
    public int Cur_ED;
    public int Cur_LT;
    public int Cur_TH;
    public int Cur_FR;
    public int Cur_EX;
    private Vec2 lastSelXY = Vec2.Zero;
    public bool changed;
    private bool SCCreateStarted;
    private bool CleaveStarted;
    private Vec3 CleaveOrg = Vec3.Zero;
    private bool RectSelStarted;
    public bool SnapToGrid = true;
    private Vec2 CleaveOrgXY = Vec2.Zero;
    private Vec2 LastXY = Vec2.Zero;
    private Vec2 DrawToXY = Vec2.Zero;
    private Vec3 DragOrg = Vec3.Zero;
    private Vec3 DragOrgPos = Vec3.Zero;
    private Vec2 RectOrgXY = Vec2.Zero;
    private Vec2 RectLastXY = Vec2.Zero;
    private Vec2 CamOrgXY = Vec2.Zero;
    private Vec2 GOrgXY = Vec2.Zero;
    private Orient GOrg = Orient.Zero;
    public MouseMode mouse_mode;
    private bool snapToY;
    private Vec3 OrgX = Vec3.PosX;
    private Vec3 OrgY = Vec3.PosY;
    private Vec3 OrgZ = Vec3.PosZ;
    private static Cursor _SaberCursor;
    private static Cursor _SingleDragCursor;
    private static Cursor _MultiDragCursor;
    public static bool NedRunning = false;
    private bool handleFirstClickOnActivated;
    private bool updatestuff;
    private string lastSaveGob = string.Empty;
    private long lastTimestamp = 0L;
    /// <summary>
    /// These fields are volatile because the light thread shares them. HaltLightCalc sets
    /// disableLightCalc and then polls calcingLights until it turns false.
    /// </summary>
    private volatile bool disableLightCalc = false;
    private volatile bool calcingLights = false;
    private volatile Thread calcLightThread = null;
    private volatile bool wantCalcLight = false;
    public volatile bool lightsDirty = false;
    public volatile bool lightsFinished = false;
    public volatile int calcLightProgress = 0;

    private IContainer components;
    private StatusStrip statusStrip1;
    private ToolStripStatusLabel PXYZ;
    private ToolStripStatusLabel PMsel;
    private ToolStripContainer toolStripContainer;
    private ToolStrip toolStrip1;
    private ToolStripButton BNSC;
    private ToolStripButton BNSF;
    private ToolStripButton BNVX;
    private ToolStripButton BNED;
    private ToolStripButton BNTH;
    private ToolStripButton BNLT;
    private ToolStripButton BNFR;
    private ToolStripButton BNEX;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripButton PNProjType;
    public ToolStripStatusLabel PMsg;
    private MenuStrip mainMenu;
    private ToolStripMenuItem FileMenu;
    private ToolStripMenuItem New1;
    private ToolStripMenuItem NewMOTSProject1;
    private ToolStripSeparator N1;
    private ToolStripMenuItem OpenMenu;
    private ToolStripMenuItem Save1;
    private ToolStripMenuItem SaveAs1;
    private ToolStripMenuItem Reverttosaved1;
    private ToolStripMenuItem MakeaBackupCopy1;
    private ToolStripSeparator N4;
    private ToolStripSeparator N3;
    private ToolStripMenuItem SaveJKLGob1;
    private ToolStripMenuItem Exit1;
    private ToolStripSeparator RecentBar;
    private System.Windows.Forms.Timer SaveTimer;
    private ToolStripMenuItem Edit1;
    private ToolStripMenuItem miUndo;
    private ToolStripMenuItem miCopy;
    private ToolStripMenuItem miPaste;
    private ToolStripSeparator N5;
    private ToolStripMenuItem Find1;
    private ToolStripMenuItem FindNext1;
    private ToolStripMenuItem View1;
    private ToolStripMenuItem ViewthingsAs1;
    private ToolStripMenuItem Dots;
    private ToolStripMenuItem Boxes;
    private ToolStripMenuItem Wireframes;
    private ToolStripMenuItem Multiselectionmode1;
    private ToolStripMenuItem miToggle;
    private ToolStripMenuItem miAdd;
    private ToolStripMenuItem miSubtract;
    private ToolStripMenuItem HideThings;
    private ToolStripMenuItem HideLights;
    private RenderControl renderControl1;
    private ToolStripMenuItem Commands1;
    private ToolStripMenuItem Tools1;
    private ToolStripMenuItem Options1;
    private ToolStripMenuItem N3DPreview1;
    private ToolStripSeparator funcsSep;
    private ToolStripMenuItem TemplateCreator1;
    private ToolStripMenuItem SaveJKLGOBandTestValvilio1;
    private ToolStripMenuItem PlcedCogs1;
    private ToolStripSeparator toolsSep;
    private ToolStripMenuItem Messages1;
    private ToolStripMenuItem N3DOHierarchy1;
    private ToolStripMenuItem ConsistencyCheck1;
    private ToolStripSeparator resCheckSep;
    private ToolStripMenuItem CheckResources1;
    private ToolStripMenuItem CalculateLights1;
    private ToolStripSeparator calcLightsSep;
    private ToolStripMenuItem CalcLightOnLayers;
    private ToolStripMenuItem CalcLightInSel;
    private ToolStripStatusLabel PNEDStatus;
    private ToolStripMenuItem Levelheadereditor1;
    private SplitContainer splitContainer1;
    public MapSettings mapSettings1;
    public TabControl tabControl1;
    public TabPage tabItemEditor;
    public TabPage tabMapSettings;
    public ItemEdit itemEdit1;
    public TabPage tabTools;
    public Tools tools2;
    private ToolStripMenuItem matAttributeEdit;
    public TabPage tabEpisode;
    public EpisodeEdit episodeEdit1;
    private ToolStripMenuItem exportToolStripMenuItem;
    private ToolStripMenuItem Export1;
    private ToolStripMenuItem export3DOToolStripMenuItem;
    private ToolStripMenuItem ExportSectoras3DO1;
    private ToolStripMenuItem ExportSectorasShape1;
    private ToolStripSeparator toolStripMenuItem1;
    private ToolStripMenuItem extractProjectFromGOB;
    private ToolStripSeparator toolStripMenuItem2;
    private SplitContainer splitContainer2;
    public Preview3D preview3D1;
    private SplitContainer splitContainer3;
    public CogForm cogForm1;
    public TabControl tabControl3;
    public TabPage tabCogs;
    public TabControl tabControl2;
    public TabPage tab3dPreview;
    public TabPage tabConsistencyCheck;
    public ConsistencyChecker consistencyChecker1;
    public TabPage tabMessages;
    public MsgForm msgForm1;
    private ToolStripMenuItem viewToGridToolStripMenuItem;
    private ToolStripMenuItem gridToViewToolStripMenuItem;
    private ToolStripMenuItem ExportSectorAsOBJ;
    private ToolStripMenuItem exportModGOBToolStripMenuItem;
    private ToolStripMenuItem saveJKLToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem3;
    private ToolStripMenuItem showWeirdAdjoinsIn3DPreviewToolStripMenuItem;

    /// <summary>
    /// Win32 PostMessage from user32, declared for posting a message to a window handle.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern uint PostMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam);

    /// <summary>
    /// Reads the command line, creates the editor, applies the MOTS option and opens the level
    /// given with -path, if any.
    /// </summary>
    public static void Init(string[] cmdlineargs)
    {
        var path = null as string;
        var mots = false;

        // The quotes are trimmed on a copy, so the caller's array is left unchanged.
        var cmdargs = new string[cmdlineargs.Length];
        Array.Copy(cmdlineargs, cmdargs, cmdlineargs.Length);
        for (var i = 0; i < cmdargs.Length; i++)
        {
            cmdargs[i] = cmdargs[i].Trim('"');
        }
        // Parsing starts at index 1, so the first argument is never read as an option, and unknown
        // options are skipped. For example, { x, "-path", "C:\a.jed", "-MOTS" } sets path to
        // C:\a.jed and mots to true, because options are compared in lower case.
        for (var i = 1; i < cmdargs.Length;)
        {
            var unarg = cmdargs[i++].ToLowerInvariant();
            switch (unarg)
            {
                case "-path":
                    var temPath = cmdargs[i++];
                    // Only full paths are accepted: a drive letter such as "C:" on Windows, a
                    // path from the root elsewhere; anything else is silently ignored and no
                    // level is opened.
                    if (string.IsNullOrEmpty(temPath) || (temPath.Length < 2 || temPath[1] != ':') && !System.IO.Path.IsPathRooted(temPath))
                    {
                        break;
                    }
                    path = temPath;
                    break;
                case "-mots":
                    mots = true;
                    break;
            }
        }
        // The editor is created before the open below, which reaches it through
        // GlobalVars.NedMain. Pending window messages are processed before the level is opened.
        GlobalVars.CreateNED();
        Options.SetMOTS(mots);
        if (!string.IsNullOrEmpty(path))
        {
            Application.DoEvents();
            GlobalVars.NedMain.performopen(path);
        }
    }

    /// <summary>
    /// Settings are saved before the editor is destroyed.
    /// </summary>
    public static void Shutdown()
    {
        Options.SaveSettings(true);
        GlobalVars.DestroyNED();
    }

    public NedMain()
    {
        // The starter level is built before InitializeComponent, so Level is already filled when
        // the controls are created. GlobalVars.NedMain does not point at this form yet, so
        // NewProject halts and resumes the light calculation on this form itself.
        NewProject();
        InitializeComponent();
        // The button glyphs are set after InitializeComponent, which creates the buttons.
        BNSC.Image = ImportGlyph(Program.LoadAssetImage("BNSC.bmp"));
        BNSF.Image = ImportGlyph(Program.LoadAssetImage("BNSF.bmp"));
        BNED.Image = ImportGlyph(Program.LoadAssetImage("BNED.bmp"));
        BNVX.Image = ImportGlyph(Program.LoadAssetImage("BNVX.bmp"));
        BNTH.Image = ImportGlyph(Program.LoadAssetImage("BNTH.bmp"));
        BNFR.Image = ImportGlyph(Program.LoadAssetImage("BNFR.bmp"));
        BNLT.Image = ImportGlyph(Program.LoadAssetImage("BNLT.bmp"));
        BNEX.Image = ImportGlyph(Program.LoadAssetImage("BNEX.bmp"));
        FitLayout();
        WireControls();
    }

    /// <summary>
    /// Copies the left square of the bitmap, Height by Height pixels, into a 32-bit ARGB bitmap.
    /// Every pixel with R=128, G=128, B=0 becomes transparent, and all other pixels are copied as
    /// they are.
    /// </summary>
    private Bitmap ImportGlyph(Bitmap g)
    {
        var r = new Bitmap(g.Height, g.Height, PixelFormat.Format32bppArgb);
        for (var y = 0; y < g.Height; y++)
        {
            for (var x = 0; x < g.Height; x++)
            {
                var p = g.GetPixel(x, y);
                if (p.R == 128 && p.G == 128 && p.B == 0)
                {
                    p = Color.Transparent;
                }
                r.SetPixel(x, y, p);
            }
        }
        return r;
    }

    /// <summary>
    /// Only raises the updatestuff flag. The item editor is not refreshed here.
    /// </summary>
    public void UpdateItemEditor()
    {
        updatestuff = true;
    }

    /// <summary>
    /// Moves the selection along the grid normal by GlobalVars.PerpStep. For example, a normal of
    /// (0,0,1) with PerpStep 0.1 gives a step of (0,0,0.1) for Up and (0,0,-0.1) otherwise.
    /// </summary>
    public void RaiseObject(RaiseObjectType how)
    {
        Vec3 RaiseStep;
        if (how == RaiseObjectType.Up)
        {
            RaiseStep = renderer.GridNormal * GlobalVars.PerpStep;
        }
        else
        {
            RaiseStep = -renderer.GridNormal * GlobalVars.PerpStep;
        }
        TranslateSelection(RaiseStep);
    }

    /// <summary>
    /// Moves the current object and the selection of the map mode by RaiseStep, in one undo record.
    /// </summary>
    void TranslateSelection(Vec3 RaiseStep)
    {
        // A mode with no case here leaves the level unchanged and starts no undo record.
        switch (map_mode)
        {
            case MapMode.Sector:
                Undo.StartUndoRec("Translate sector(s)");
                Utils.TranslateSectors(Level, scsel, Cur_SC, RaiseStep);
                break;
            case MapMode.Surface:
                Undo.StartUndoRec("Translate surface(s)");
                Utils.TranslateSurfaces(Level, sfsel, Cur_SC, Cur_SF, RaiseStep);
                break;
            case MapMode.Vertex:
                Undo.StartUndoRec("Translate vertices");
                Utils.TranslateVertices(Level, vxsel, Cur_SC, Cur_VX, RaiseStep);
                break;
            case MapMode.Edge:
                Undo.StartUndoRec("Translate Edge(s)");
                Utils.TranslateEdges(Level, edsel, Cur_SC, Cur_SF, Cur_ED, RaiseStep);
                break;
            case MapMode.Thing:
                Undo.StartUndoRec("Translate thing(s)");
                Utils.TranslateThings(Level, thsel, Cur_TH, RaiseStep, GlobalVars.MoveFrames);
                break;
            case MapMode.Frame:
                {
                    Undo.StartUndoRec("Translate frame(s)");
                    // Cur_FR of -1 means no frame is current, so the thing itself is moved while
                    // its frames keep their positions.
                    if (Cur_FR == -1)
                    {
                        Utils.TranslateThingKeepFrame(Level, Cur_TH, RaiseStep);
                    }
                    else
                    {
                        Utils.TranslateFrames(Level, frsel, Cur_TH, Cur_FR, RaiseStep);
                    }
                    break;
                }
            case MapMode.Light:
                Undo.StartUndoRec("Translate light(s)");
                Utils.TranslateLights(Level, ltsel, Cur_LT, RaiseStep);
                break;
        }
    }

    public enum ShiftTextureType
    {
        Left,
        Right,
        Up,
        Down
    }

    /// <summary>
    /// Shifts the texture of the current surface and of every selected surface by
    /// GlobalVars.TXStep. For example, with TXStep 0.5, Left adds 0.5 to the first texture
    /// coordinate of each texture vertex, and Up subtracts 0.5 from the second. Outside surface
    /// mode, the mode is switched first.
    /// </summary>
    public void ShiftTexture(ShiftTextureType how)
    {
        if (map_mode != MapMode.Surface)
        {
            SetMapMode(MapMode.Surface);
        }
        Vec2 Offset;
        switch (how)
        {
            case ShiftTextureType.Left:
                Offset = new Vec2(GlobalVars.TXStep, 0.0);
                break;
            case ShiftTextureType.Right:
                Offset = new Vec2(-GlobalVars.TXStep, 0.0);
                break;
            case ShiftTextureType.Up:
                Offset = new Vec2(0.0, -GlobalVars.TXStep);
                break;
            case ShiftTextureType.Down:
                Offset = new Vec2(0.0, GlobalVars.TXStep);
                break;
            // An unknown direction returns after the mode switch, before any undo record is
            // started.
            default:
                return;
        }
        Undo.StartUndoRec("Shift texture");
        // The current surface joins the loop through AddSF, and the n it returns is passed to
        // DeleteN once the loop ends.
        int n = sfsel.AddSF(Cur_SC, Cur_SF);
        for (int i = 0; i < sfsel.Count; i++)
        {
            int sc;
            int sf;
            sfsel.GetSCSF(i, out sc, out sf);
            JKSurface surf = Level.sectors[sc].surfaces[sf];
            // The sector is saved to the undo record before its texture vertices move.
            Undo.SaveSecUndo(surf.sector, Undo.Change.Changed, Undo.SectorChange.Geo);
            foreach (TexVertex tv in surf.texvertices)
            {
                tv.v += Offset;
            }
            SectorChanged(surf.sector, false);
        }
        sfsel.DeleteN(n);
    }

    /// <summary>
    /// Turns the texture of the current surface only by GlobalVars.TXRotStep degrees, negative for
    /// Left. Up and Down return after any mode switch, without an undo record.
    /// </summary>
    public void RotateTexture(ShiftTextureType how)
    {
        int VertexOffset = 0;
        if (map_mode == MapMode.Surface)
        {
            VertexOffset = 0;
        }
        else if (map_mode == MapMode.Edge)
        {
            // In edge mode, the texture is arranged from the current edge instead of from vertex
            // 0.
            VertexOffset = Cur_ED;
        }
        else
        {
            // Any other mode switches to surface mode, and the texture is arranged from vertex 0.
            SetMapMode(MapMode.Surface);
        }
        double cos, sin;
        switch (how)
        {
            case ShiftTextureType.Left:
                {
                    cos = Math.Cos(MathLib.ToRad(-GlobalVars.TXRotStep));
                    sin = Math.Sin(MathLib.ToRad(-GlobalVars.TXRotStep));
                    break;
                }
            case ShiftTextureType.Right:
                {
                    cos = Math.Cos(MathLib.ToRad(GlobalVars.TXRotStep));
                    sin = Math.Sin(MathLib.ToRad(GlobalVars.TXRotStep));
                    break;
                }
            default:
                return;
        }
        Undo.StartUndoRec("Rotate texture");
        JKSurface surf = Level.sectors[Cur_SC].surfaces[Cur_SF];
        Undo.SaveSecUndo(surf.sector, Undo.Change.Changed, Undo.SectorChange.Geo);
        surf.CalcUVNormals(out var D, out var H);
        // The UV axes are rotated by the angle. The first axis becomes cos·D + sin·H and the
        // second becomes cos·H − sin·D, and they are passed in that order below. For example, 90°
        // gives the axes H and −D, and 0° leaves D and H unchanged.
        var newD = new Vec3(-sin * D.x + cos * H.x, -sin * D.y + cos * H.y, -sin * D.z + cos * H.z);
        var newH = new Vec3(cos * D.x + sin * H.x, cos * D.y + sin * H.y, cos * D.z + sin * H.z);
        surf.UpdateSurfUVData(newH, newD);
        surf.ArrangeTexture(VertexOffset, newH, newD);
        SectorChanged(surf.sector, false);
    }

    /// <summary>
    /// Multiplies or divides the texture scale of the current surface and of the selected surfaces
    /// by GlobalVars.TXScaleStep, then arranges each texture again from vertex 0.
    /// </summary>
    public void ScaleTexture(ShiftTextureType how)
    {
        if (map_mode != MapMode.Surface)
        {
            SetMapMode(MapMode.Surface);
        }
        Undo.StartUndoRec("Scale texture");
        int n = sfsel.AddSF(Cur_SC, Cur_SF);
        for (int i = 0; i < sfsel.Count; i++)
        {
            int sc;
            int sf;
            sfsel.GetSCSF(i, out sc, out sf);
            JKSurface surf = Level.sectors[sc].surfaces[sf];
            Undo.SaveSecUndo(surf.sector, Undo.Change.Changed, Undo.SectorChange.Geo);
            switch (how)
            {
                case ShiftTextureType.Up:
                    // For example, with texScale 1 and TXScaleStep 2, Up gives 2 and Down gives
                    // 0.5.
                    surf.texScale *= GlobalVars.TXScaleStep;
                    break;
                case ShiftTextureType.Down:
                    surf.texScale /= GlobalVars.TXScaleStep;
                    break;
                default:
                    return;
            }
            // The UV axes are computed again after the scale change, and the texture is laid out
            // from vertex 0.
            surf.CalcUVNormals(out var D, out var H);
            surf.ArrangeTexture(0, D, H);
            SectorChanged(surf.sector, false);
        }
        sfsel.DeleteN(n);
    }

    /// <summary>
    /// Lays textures out again along the default or current UV axes. In surface mode this covers
    /// the selected surfaces plus the current one, and in edge mode it covers the selected edges
    /// plus the current one. Other modes change nothing.
    /// </summary>
    public void StraightenTexture(bool zero, bool rot90)
    {
        int n;
        switch (map_mode)
        {
            case MapMode.Surface:
                Undo.StartUndoRec("Straighten surfaces");
                n = sfsel.AddSF(Cur_SC, Cur_SF);
                for (int i = 0; i < sfsel.Count; i++)
                {
                    sfsel.GetSCSF(i, out var SC, out var SF);
                    JKSurface surf = Level.sectors[SC].surfaces[SF];
                    Undo.SaveSecUndo(surf.sector, Undo.Change.Changed, Undo.SectorChange.Geo);
                    Vec3 dNormal, hNormal;
                    if (rot90)
                    {
                        // With rot90, the axes are read in swapped order and the new H axis is
                        // negated. This gives the layout turned by a quarter, and it is stored on
                        // the surface before arranging.
                        surf.CalcUVNormals(out hNormal, out dNormal);
                        hNormal = -hNormal;
                        surf.UpdateSurfUVData(dNormal, hNormal);
                    }
                    else
                    {
                        surf.CalcUVNormals(out dNormal, out hNormal);
                    }
                    // With zero, the first texture vertex is set to (0,0) before the layout, so
                    // the arrangement starts from the origin.
                    if (zero)
                    {
                        surf.texvertices[0].v = Vec2.Zero;
                    }
                    surf.ArrangeTexture(0, dNormal, hNormal);
                    SectorChanged(surf.sector, false);
                }
                sfsel.DeleteN(n);
                break;
            // Edge mode takes its default axes from the selected edge, and the layout starts at
            // that edge's index.
            case MapMode.Edge:
                Undo.StartUndoRec("Straighten surfaces");
                n = edsel.AddED(Cur_SC, Cur_SF, Cur_ED);
                for (int i = 0; i < edsel.Count; i++)
                {
                    edsel.GetSCSFED(i, out var SC, out var SF, out var ED);
                    JKSurface surf = Level.sectors[SC].surfaces[SF];
                    Undo.SaveSecUndo(surf.sector, Undo.Change.Changed, Undo.SectorChange.Geo);
                    Vec3 dNormal, hNormal;
                    if (rot90)
                    {
                        surf.CalcDefaultUVNormals(ED, out hNormal, out dNormal);
                        hNormal = -hNormal;
                        surf.UpdateSurfUVData(dNormal, hNormal);
                    }
                    else
                    {
                        surf.CalcDefaultUVNormals(ED, out dNormal, out hNormal);
                    }
                    if (zero)
                    {
                        surf.texvertices[0].v = Vec2.Zero;
                    }
                    surf.ArrangeTexture(ED, dNormal, hNormal);
                    SectorChanged(surf.sector, false);
                }
                edsel.DeleteN(n);
                break;
        }
    }

    /// <summary>
    /// Puts the thing at the centre of the surface, raised along the surface normal so that the
    /// bottom of its box rests on the surface. It also orients the thing from the surface's first
    /// edge and its normal.
    /// </summary>
    public void BringThingToSurf(int th, int sc, int sf)
    {
        Undo.StartUndoRec("Bring thing to Surface");
        JKSurface surf1 = Level.sectors[sc].surfaces[sf];
        Vec3 p = Utils.CalcSurfCenter(surf1);
        JKThing thing = Level.things[th];
        Undo.SaveThingUndo(thing, Undo.Change.Changed);
        // For example, a box with Bottom −0.05 gives yDif 0.05, so the thing's position lies 0.05
        // above the centre along the normal.
        double yDif = -thing.box.Bottom;
        p += surf1.normal * yDif;
        thing.pos = p;
        Vertex p2 = surf1.vertices[0];
        Vertex p3 = surf1.vertices[1];
        Vec3 normal2 = surf1.normal;
        // d is the unit direction from vertex 0 to vertex 1, and h comes from d and the normal
        // through the ^ operator. GetJKPYR turns h, d and the normal into pitch, yaw and roll.
        Vec3 d = (p3.v - p2.v).Unit;
        Vec3 h = d ^ normal2;
        thing.orient = Utils.GetJKPYR(h, d, normal2);
        ThingChanged(thing);
    }

    /// <summary>
    /// Adds a thing copied from the current thing and places it on the current surface, then makes
    /// it current.
    /// </summary>
    public void AddThingAtSurf()
    {
        Undo.StartUndoRec("Add thing(s)");
        JKThing th = Level.NewThing();
        // The current thing is copied only when Cur_TH is a valid index, and otherwise the new
        // thing keeps NewThing's values.
        if (Cur_TH < Level.things.Count)
        {
            th.Assign(Level.things[Cur_TH]);
        }
        // The count before Add is the index the new thing receives.
        int th_n = Level.things.Count;
        Level.things.Add(th);
        ThingAdded(th);
        Level.RenumThings();
        // RenumThings runs before the thing is placed. The Added undo entry is saved only after
        // the thing has its final position and layer.
        BringThingToSurf(th_n, Cur_SC, Cur_SF);
        LayerThing(th_n);
        Undo.SaveThingUndo(th, Undo.Change.Added);
        SetCurTH(th_n);
    }

    /// <summary>
    /// Same as AddThingAtSurf, but the position and orientation are set directly from p and o.
    /// </summary>
    public void AddThingAtXYZPYR(Vec3 p, Orient o)
    {
        Undo.StartUndoRec("Add thing(s)");
        JKThing th = Level.NewThing();
        if (Cur_TH < Level.things.Count)
        {
            th.Assign(Level.things[Cur_TH]);
        }
        int th_n = Level.things.Count;
        Level.things.Add(th);
        ThingAdded(th);
        Level.RenumThings();
        th.pos = p;
        th.orient = o;
        LayerThing(th_n);
        Undo.SaveThingUndo(th, Undo.Change.Added);
        SetCurTH(th_n);
    }

    /// <summary>
    /// Records the current surface as the start for DoStitch. Outside surface mode, the previous
    /// start is kept.
    /// </summary>
    public void StartStitch()
    {
        if (map_mode == MapMode.Surface)
        {
            stitch_sec = Level.sectors[Cur_SC];
            stitch_surf = Level.sectors[Cur_SC].surfaces[Cur_SF];
        }
    }

    /// <summary>
    /// Stitches the texture of the current surface to the recorded start surface and copies its
    /// material when it has one. Nothing happens outside surface mode.
    /// </summary>
    public void DoStitch()
    {
        if (map_mode != MapMode.Surface) return;

        if (stitch_sec == null || stitch_surf == null)
        {
            Utils.PanMessage(Utils.MessageType.Error, "No start surface was set for stitching");
            return;
        }
        // The start may have been removed since StartStitch, so it must still be found in the
        // sector list and in its sector's surfaces.
        if (Level.sectors.IndexOf(stitch_sec) < 0 || stitch_sec.surfaces.IndexOf(stitch_surf) < 0)
        {
            Utils.PanMessage(Utils.MessageType.Error, "The stitching start surface was deleted");
            return;
        }
        JKSurface s1 = stitch_surf;
        JKSurface s2 = Level.sectors[Cur_SC].surfaces[Cur_SF];
        Undo.StartUndoRec("Stitch surfaces");
        Utils.StitchSurfaces(s1, s2);
        //match material when using surface copy
        if (!string.IsNullOrEmpty(s1.material))
            s2.material = s1.material;
        SectorChanged(s2.sector, false);
        // The current surface becomes the new start, so repeated calls stitch a chain of surfaces
        // one after another.
        StartStitch();
        GlobalVars.NedMain.EditObject();
    }

    /// <summary>
    /// Disables light calculation. Only the first of nested calls waits for a running calculation
    /// to end, blocking the calling thread while it polls every 10 ms.
    /// </summary>
    public void HaltLightCalc()
    {
        if (LightCalcHalts == 0)
        {
            disableLightCalc = true;
            if (calcingLights && calcLightThread != null)
            {
                PNEDStatus.Text = "Stopping light calc...";
                statusStrip1.Update();
                // The wait ends only when the light thread clears calcingLights.
                while (calcingLights)
                {
                    Thread.Sleep(10);
                }
                PNEDStatus.Text = "Halted";
                statusStrip1.Update();
            }
        }
        LightCalcHalts++;
    }

    /// <summary>
    /// Undoes one HaltLightCalc call. For example, Halt, Halt and then Resume leaves the count at 1
    /// with calculation still off, and a second Resume brings it to 0 and enables it again. At 0
    /// the count stays at 0.
    /// </summary>
    public void ResumeLightCalc()
    {
        if (LightCalcHalts > 0)
        {
            LightCalcHalts--;
        }
        if (LightCalcHalts == 0)
        {
            disableLightCalc = false;
        }
    }

    /// <summary>
    /// True when every sector has the Preview3DO flag, and true for an empty sector list. The first
    /// sector without the flag ends the scan. The result is cached until NewProject clears it.
    /// </summary>
    public bool AllSectors3DOPreview
    {
        get
        {
            if (!_AllSectors3DOPreview.HasValue)
            {
                _AllSectors3DOPreview = true;
                foreach (JKSector sec in Level.sectors)
                {
                    if ((sec.flags & Sector.Flag.Preview3DO) != 0) continue;

                    _AllSectors3DOPreview = false;
                    break;
                }
            }
            return _AllSectors3DOPreview.Value;
        }
    }

    /// <summary>
    /// Replaces the level with a starter level: one box sector, a walkplayer thing and one light.
    /// It resets the file state to Untitled.jed. The whole rebuild runs with light calculation
    /// halted.
    /// </summary>
    public void NewProject()
    {
        HaltLightCalc();
        Level.Clear();
        JKSector sec1 = Level.NewSector();
        Level.sectors.Add(sec1);
        // Vertices 0–3 form the square at z=0 and vertices 4–7 form the square at z=1, giving a
        // 2×2×1 box.
        sec1.NewVertex(-1.0, 1.0, 0.0);
        sec1.NewVertex(-1.0, -1.0, 0.0);
        sec1.NewVertex(1.0, -1.0, 0.0);
        sec1.NewVertex(1.0, 1.0, 0.0);
        sec1.NewVertex(-1.0, 1.0, 1.0);
        sec1.NewVertex(1.0, 1.0, 1.0);
        sec1.NewVertex(1.0, -1.0, 1.0);
        sec1.NewVertex(-1.0, -1.0, 1.0);
        JKSurface surf = sec1.NewSurface();
        sec1.surfaces.Add(surf);
        // Of the six faces, only the first, built from vertices 0,1,2,3, is flagged as floor.
        surf.surfaceFlags |= Surface.Flag.Floor;
        surf.AddVertices(sec1.GetVertices(0, 1, 2, 3));
        surf = sec1.NewSurface();
        sec1.surfaces.Add(surf);
        surf.AddVertices(sec1.GetVertices(4, 5, 6, 7));
        surf = sec1.NewSurface();
        sec1.surfaces.Add(surf);
        surf.AddVertices(sec1.GetVertices(2, 6, 5, 3));
        surf = sec1.NewSurface();
        sec1.surfaces.Add(surf);
        surf.AddVertices(sec1.GetVertices(1, 7, 6, 2));
        surf = sec1.NewSurface();
        sec1.surfaces.Add(surf);
        surf.AddVertices(sec1.GetVertices(0, 4, 7, 1));
        surf = sec1.NewSurface();
        sec1.surfaces.Add(surf);
        surf.AddVertices(sec1.GetVertices(3, 5, 4, 0));
        JKThing thing = Level.NewThing();
        Level.things.Add(thing);
        // The player is placed at z 0.1 in sector 0, and the light at z 0.5, both inside the box.
        thing.pos = new Vec3(0.0, 0.0, 0.1);
        thing.name = "walkplayer";
        thing.sec = Level.sectors[0];
        JedLight light = Level.NewLight();
        Level.lights.Add(light);
        light.Pos = new Vec3(0.0, 0.0, 0.5);
        foreach (JKSurface surface in sec1.surfaces)
        {
            // Surface data is recalculated before the sector is renumbered and the header is set.
            surface.RecalcAll();
        }
        sec1.Renumber();
        Level.SetDefaultHeader();
        AskSaveAs = true;
        NewLevel = true;
        _AllSectors3DOPreview = null;
        LevelFile = "Untitled.jed";
        Level.AddMissingLayers();
        Level.masterCMP = string.Empty;
        Level.mots = isMots;
        lightsDirty = false;
        // The starter level has no light values yet (a loaded level brings its own): light it here.
        SCMultiSel starter = new SCMultiSel();
        starter.AddSC(0);
        if (GlobalVars.NewLightCalc) Utils.CalcLightingNew(Level, starter, false); else Utils.CalcLighting(Level, starter, false);
        ResumeLightCalc();
    }

    private void ResettingEditor()
    {
        MsgForm.Clear();
    }

    /// <summary>
    /// Sets the window title and the project directory from LevelFile, and makes that directory the
    /// current one when it exists. An untitled level, where AskSaveAs is true, gets an empty
    /// project directory.
    /// </summary>
    private void SetLevelName()
    {
        Text = "Ned - " + LevelFile;
        if (AskSaveAs)
        {
            GlobalVars.ProjectDir = string.Empty;
        }
        else
        {
            GlobalVars.ProjectDir = FileOperations.ExtractPath(LevelFile);
        }
        //fuck this hack below
        string projectdir;
        // A .jkl file kept in a "jkl" folder uses the parent folder as the project directory.
        if (FileOperations.ExtractExt(LevelFile)
            .Equals(".jkl", StringComparison.InvariantCultureIgnoreCase))
        {
            string dir = GlobalVars.ProjectDir.TrimEnd('\\', '/');
            if (System.IO.Path.GetFileName(dir).Equals("jkl", StringComparison.InvariantCultureIgnoreCase))
            {
                GlobalVars.ProjectDir = System.IO.Path.GetDirectoryName(dir) ?? string.Empty;
            }
        }
        projectdir = GlobalVars.ProjectDir;
        // A '>' cuts the path there, and the part from the last '.' is then dropped. For example,
        // "D:\mods\lev.gob>x" becomes "D:\mods\lev.gob" and then "D:\mods\lev".
        int delimiter = projectdir.IndexOf('>');
        if (delimiter != -1)
        {
            Log.Warning("UH OH.. THIS SHOULNDT HAPPENN");
            projectdir = projectdir.Substring(0, delimiter);
            delimiter = projectdir.LastIndexOf('.');
            if (delimiter != -1)
            {
                projectdir = projectdir.Substring(0, delimiter);
            }
        }
        // The current directory changes only for a non-empty directory that exists.
        if (!string.IsNullOrEmpty(projectdir) && System.IO.Directory.Exists(projectdir))
        {
            System.IO.Directory.SetCurrentDirectory(projectdir);
        }
    }

    /// <summary>
    /// Moves fname to the top of the four recent entries. For example, opening C when the list is
    /// A,B,C,D gives C,A,B,D. A new E gives E,A,B,C,D, and the list is cut back to four by dropping
    /// D. Only the first matching copy is removed.
    /// </summary>
    public void AddRecent(string fname)
    {
        var recents = new List<string>(new[] { GlobalVars.Recent1, GlobalVars.Recent2, GlobalVars.Recent3, GlobalVars.Recent4 });
        recents.Remove(fname);
        recents.Insert(0, fname);
        GlobalVars.Recent1 = recents[0];
        GlobalVars.Recent2 = recents[1];
        GlobalVars.Recent3 = recents[2];
        GlobalVars.Recent4 = recents[3];
        SyncRecents();
    }

    /// <summary>
    /// Rebuilds the recent-file items by removing every item below RecentBar and adding one item
    /// per entry that is not empty.
    /// </summary>
    public void SyncRecents()
    {
        var delimiter = FileMenu.DropDownItems.IndexOf(RecentBar);
        while (FileMenu.DropDownItems.Count > delimiter + 1)
        {
            FileMenu.DropDownItems.RemoveAt(delimiter + 1);
        }
        foreach (string s in new[] { GlobalVars.Recent1, GlobalVars.Recent2, GlobalVars.Recent3, GlobalVars.Recent4 })
        {
            if (string.IsNullOrEmpty(s))
            {
                continue;
            }
            var tsmi = new ToolStripMenuItem();
            // Paths longer than 32 characters are shown as the first 28 characters of the folder,
            // then "...\" and the file name.
            if (s.Length > 32)
            {
                var path = FileOperations.ExtractPath(s);
                path = path.Substring(0, Math.Min(28, path.Length));
                tsmi.Text = path + "...\\" + FileOperations.ExtractName(s);
            }
            else
            {
                tsmi.Text = s;
            }
            // The full path is kept in ToolTipText, and Recent_Click reads it back from there.
            tsmi.ToolTipText = s;
            tsmi.Click += Recent_Click;
            FileMenu.DropDownItems.Add(tsmi);
        }
    }

    /// <summary>
    /// Opens the clicked recent file, or with Ctrl held copies a command line for it to the
    /// clipboard.
    /// </summary>
    void Recent_Click(object sender, EventArgs e)
    {
        var filename = (sender as ToolStripMenuItem).ToolTipText;
        // The file must either be inside a container or exist on disk, and otherwise the click
        // does nothing.
        if (string.IsNullOrEmpty(filename) || !FileOperations.IsInContainer(filename) && !System.IO.File.Exists(filename))
        {
            return;
        }
        if ((ModifierKeys & Keys.Control) != 0)
        {
            // The copied text uses the -path form that Init reads.
            var fullstr = "-ned -path \"" + filename + "\"";
            Clipboard.SetText(fullstr);
            MessageBox.Show(fullstr + "\ncopied to clipboard");
            return;
        }
        // When AskSave returns false, the current level stays open.
        if (!AskSave())
        {
            return;
        }
        OpenProject(filename, OpenMethod.Open);
    }
}
