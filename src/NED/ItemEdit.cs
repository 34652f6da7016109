/*
 * A property panel that shows one level object at a time (sector, surface, thing, thing frame,
 * vertex, extra object, light or edge) as name/value rows in the SGFields grid, each row tagged
 * with an ID that says which field it holds. Each Load method clears the panel through ResetEdit,
 * fills the rows, and then points the ValueChange and ValueDoubleClick delegates at the handlers
 * for that object kind, so grid events reach the right code. A typed value goes to a change
 * handler, which starts an undo record, applies the text to the current object through a
 * Val...Field parser and then repeats it for every object in the matching multi-selection held by
 * GlobalVars.NedMain. A double-click opens a picker or flag editor and writes the chosen text back
 * to the cell. Buttons add or remove named thing values and copy or paste a position and
 * orientation as clipboard text.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;

namespace Valvilio.NED
{
    public partial class ItemEdit : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Members in different groups share numbers, so ID.Ambient, ID.Material, ID.Name and
        /// ID.Range are one value, as are Flags, AdjFlags, Sec and Intensity. A C# switch cannot
        /// have two labels of equal value, so the code below uses one name per number; the surface
        /// handlers, for example, test ID.Tint for the geometry mode because Tint and Geo are both
        /// 4.
        /// </summary>
        public enum ID
        {
            /// <summary>
            /// Tags display-only rows: the panels that use it either leave ValueChange unset or
            /// install EdgeChange, which rejects every edit.
            /// </summary>
            Invalid = -1,
            // Sector flags
            Flags = 0,
            Ambient = 1,
            ExtraL = 2,
            Colormap = 3,
            Tint = 4,
            Sound = 5,
            SndVol = 6,

            // Surface flags
            AdjFlags = 0,
            Material = 1,
            SurfFlags = 2,
            FaceFlags = 3,
            Geo = 4,
            LightMode = 5,
            Tex = 6,
            SFExtra = 7,
            Adjoin = 8,
            UScale = 9,
            VScale = 10,
            Layer = 15,

            // Thing values
            Sec = 0,
            Name = 1,
            X = 2,
            Y = 3,
            Z = 4,
            PCH = 5,
            YAW = 6,
            ROL = 7,
            /// <summary>
            /// Thing value rows are tagged THLast plus the value's index in JKThing.vals, so tag 23
            /// is vals[3]; ThingChange and ThingDoubleClick read any tag of 20 or more this way,
            /// which is why the fixed thing field IDs, Layer at 15 included, stay below it.
            /// </summary>
            THLast = 20,            // Make sure values don't collide

            // Light values
            Intensity = 0,
            Range = 1,
            RGBRange = 10,
            RGBIntensity = 11,
            RGB = 12,
            LFlags = 14,

            // Fields
            ThingFields = 9,

            // Edge
            EdgeLen = 2,
        }

        /// <summary>
        /// Handler for an edited cell: it gets the row's ID and text, may rewrite the text, and
        /// returns true when the value was accepted so the grid shows the returned text.
        /// </summary>
        delegate bool ValueChangeEvent(ID id, ref string val);
        ValueChangeEvent ValueChange;
        /// <summary>
        /// Handler for a double-clicked row: it may open a picker and replace the text; true means
        /// the text should be written back into the cell.
        /// </summary>
        delegate bool ValueDoubleClickEvent(ID id, ref string val);
        ValueDoubleClickEvent ValueDoubleClick;
        public int cedge = -1;

        /// <summary>
        /// The object each panel last loaded. ResetEdit does not clear these, so each keeps
        /// pointing at the last object of its kind after another kind is shown; the thing and frame
        /// buttons test Cur_Thing or Cur_Frame for null rather than checking which panel is active.
        /// </summary>
        public JKSector Cur_Sec;
        public JKSurface Cur_Surf;
        public JKVertex Cur_VX;
        public JKThing Cur_Thing;
        public JedLight Cur_Light;
        public TemplateValue Cur_Frame;

        public ItemEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Brings the item editor tab to the front of the main form's tab control, and does nothing
        /// when the main form is not set.
        /// </summary>
        public void Show()
        {
            if (GlobalVars.NedMain != null)
            {
                GlobalVars.NedMain.tabControl1.SelectedTab = GlobalVars.NedMain.tabItemEditor;
            }
        }

        #region Do Picks

        /// <summary>
        /// Runs the material picker for the current surface as if its +MATERIAL row had been
        /// double-clicked. The row is found by its ID.Ambient tag, which equals ID.Material; only
        /// the first such row is used, and if the picker handler returns false the cell is left as
        /// it was.
        /// </summary>
        public void DoPickTexture()
        {
            if (Cur_Surf == null)
                return;

            foreach (DataGridViewRow r in SGFields.Rows)
            {
                ID id = (ID)r.Tag;
                if (id == ID.Ambient)
                {
                    string val = r.Cells[1].Value as string;
                    if (!SurfaceDoubleClick(id, ref val))
                        break;

                    r.Cells[1].Value = val;
                    // The grid uses EditOnEnter, so the open editing control may still hold the
                    // old text; RefreshEdit reloads it from the cell.
                    SGFields.RefreshEdit();
                    break;
                }
            }
        }

        /// <summary>
        /// Same as DoPickTexture for things: ID.Ambient equals ID.Name, so this finds the +NAME row
        /// and runs the thing template picker through ThingDoubleClick.
        /// </summary>
        public void DoPickThing()
        {
            if (Cur_Thing == null)
                return;

            foreach (DataGridViewRow r in SGFields.Rows)
            {
                ID id = (ID)r.Tag;
                if (id == ID.Ambient)
                {
                    string val = r.Cells[1].Value as string;
                    if (!ThingDoubleClick(id, ref val))
                        break;

                    r.Cells[1].Value = val;
                    SGFields.RefreshEdit();
                    break;
                }
            }
        }

        #endregion

        #region Display Helpers

        /// <summary>
        /// Clears both delegates before emptying the grid and hiding the thing and frame buttons,
        /// so no handler is attached while a Load method adds its rows; each Load sets the
        /// delegates only after filling them. The title label is not cleared here; callers set it
        /// through Text.
        /// </summary>
        public void ResetEdit()
        {
            ValueChange = null;
            ValueDoubleClick = null;

            SGFields.Rows.Clear();
            BNAdd.Visible = false;
            BNRemove.Visible = false;
            BNAsFrame.Visible = false;
            BNPaste.Visible = false;
            LBCogs.Items.Clear();
            LBText.Text = string.Empty;
        }

        /// <summary>
        /// The first cell shows the name, the second holds the editable text, and the row's Tag
        /// keeps the ID that the change and double-click handlers read back.
        /// </summary>
        public void AddFieldString(string name, ID id, string val)
        {
            DataGridViewRow r = new DataGridViewRow();
            r.Tag = id;
            r.CreateCells(SGFields, name, val);
            SGFields.Rows.Add(r);
        }

        /// <summary>
        /// Bare hex without a prefix, so 0x4A0 shows as "4A0", matching the NumberStyles.HexNumber
        /// parsing used when such a row is edited.
        /// </summary>
        public void AddFieldHex(string name, ID id, uint val)
        {
            AddFieldString(name, id, val.ToString("X"));
        }

        /// <summary>
        /// Formatted with the current culture, the same culture double.TryParse uses when the
        /// edited text comes back.
        /// </summary>
        public void AddFieldDouble(string name, ID id, double val)
        {
            AddFieldString(name, id, val.ToString());
        }

        public void AddFieldInt(string name, ID id, int val)
        {
            AddFieldString(name, id, val.ToString());
        }

        #endregion

        /// <summary>
        /// Read from GlobalVars on every access, so the panel always works on whatever level is
        /// currently loaded.
        /// </summary>
        public JKLevel Level { get { return GlobalVars.Level; } }


        public void Display()
        {
            Visible = true;
        }

        /// <summary>
        /// Expects three space-separated components in 0..1. Each is scaled by 255 and truncated,
        /// so "0.5 1 0" gives (127, 255, 0). A component outside 0..1 gives null, since a result
        /// outside 0..255 would make Color.FromArgb throw ArgumentException.
        /// </summary>
        public static System.Drawing.Color? ParseColor(string s)
        {
            // Runs of spaces count as one separator, so "1  0 0" is accepted; other whitespace is
            // not a separator.
            string[] parts = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                return null;

            double r, g, b;
            if (!double.TryParse(parts[0], out r) || !double.TryParse(parts[1], out g) || !double.TryParse(parts[2], out b))
                return null;
            if (r < 0 || r > 1 || g < 0 || g > 1 || b < 0 || b > 1)
                return null;

            return Color.FromArgb((int)(r * 255), (int)(g * 255), (int)(b * 255));
        }

        /// <summary>
        /// Inverse of ParseColor: each byte is divided by 255 and printed with at most three
        /// decimals, so (255, 127, 0) gives "1 0.498 0".
        /// </summary>
        public static string FormatColor(Color clr)
        {
            return (clr.R / 255.0).ToString("0.###") + " " + (clr.G / 255.0).ToString("0.###") + " " + (clr.B / 255.0).ToString("0.###");
        }
        
        /// <summary>
        /// Applies one text value to one sector. It returns false on a null sector or text that
        /// does not parse; otherwise it stores the field, notifies the main form through
        /// SectorChanged and returns true. The undo snapshot is taken before parsing, so it is
        /// saved even when the text is then rejected, and only the ExtraL case passes true as
        /// SectorChanged's second argument.
        /// </summary>
        public bool ValSecField(string s, JKSector sec, ID id)
        {
            if (sec == null)
                return false;

            Undo.SaveSecUndo(sec, Undo.Change.Changed, Undo.SectorChange.Val);
            bool extraL = false;
            double x; uint u;
            switch (id)
            {
                case ID.Flags:
                    // Text like "1A" is read as 0x1A; NumberStyles.HexNumber does not accept a
                    // leading 0x.
                    if (!uint.TryParse(s, NumberStyles.HexNumber, null, out u))
                        return false;
                    sec.flags = (Sector.Flag)u;
                    break;

                case ID.ExtraL:
                    if (!double.TryParse(s, out x))
                        return false;
                    sec.extra = x;
                    extraL = true;
                    break;

                case ID.Colormap:
                    sec.colormap = s;
                    break;

                case ID.Tint:
                    Color? clr = ParseColor(s);
                    if (!clr.HasValue)
                        return false;
                    // The tint is edited as three 0..1 components and stored as a Color4 built
                    // from the parsed Color.
                    sec.tint = new Color4(clr.Value);
                    break;

                case ID.Sound:
                    sec.sound = s;
                    break;

                case ID.SndVol:
                    if (!double.TryParse(s, out x))
                        return false;
                    sec.snd_vol = x;
                    break;

                case ID.Layer:
                    // The text is a layer name; Toolbar.AddLayer turns it into the stored layer
                    // value, which LoadSector shows again through Level.GetLayerName.
                    sec.layer = GlobalVars.NedMain.Toolbar.AddLayer(s);
                    break;
            }
            GlobalVars.NedMain.SectorChanged(sec, extraL);
            return true;
        }


        /// <summary>
        /// Applies the edit to Cur_Sec first; only if that succeeds is it repeated for each sector
        /// in scsel, whose results are not checked, so a sector that is both current and selected
        /// is written twice with the same text. The undo record is started before any snapshot is
        /// saved.
        /// </summary>
        bool SectorChange(ID id, ref string val)
        {
            Undo.StartUndoRec("Change Sector(s)");

            if (!ValSecField(val, Cur_Sec, id))
                return false;

            SCMultiSel sel = GlobalVars.NedMain.scsel;
            for (int i = 0; i < sel.Count; i++)
                ValSecField(val, Level.sectors[sel.GetSC(i)], id);

            return true;
        }

        /// <summary>
        /// Opens the system colour dialog on the given colour and returns false if it is cancelled.
        /// </summary>
        bool PickColor(ref Color clr)
        {
            ColorDialog clrdlg = new ColorDialog();
            clrdlg.Color = clr;
            clrdlg.SolidColorOnly = false;
            clrdlg.FullOpen = true;
            // CustomColors takes 0x00BBGGRR values, so red sits in the low byte: (255, 128, 0)
            // packs to 255 | 128<<8 = 33023, putting the starting colour in the first custom slot.
            int clsr = 0;
            clsr |= clr.R;
            clsr |= clr.G << 8;
            clsr |= clr.B << 16;
            clrdlg.CustomColors = new int[] { clsr };
            if (clrdlg.ShowDialog(this) != DialogResult.OK)
                return false;

            clr = clrdlg.Color;
            return true;
        }

        /// <summary>
        /// Double-click on a sector row: flags open the bit editor, colormap, sound and layer open
        /// resource pickers, and the tint opens the colour dialog. Other IDs and a cancelled tint
        /// dialog return true with the text unchanged; only text that fails to parse as hex flags
        /// or as a colour returns false.
        /// </summary>
        bool SectorDoubleClick(ID id, ref string val)
        {
            switch (id)
            {
                case ID.Flags:
                    uint uval;
                    if (!uint.TryParse(val, NumberStyles.HexNumber, null, out uval))
                        return false;
                    FlagEdit.EditSectorFlags(ref uval);
                    // Written back as bare hex so ValSecField can parse it again.
                    val = uval.ToString("X");
                    break;

                case ID.Colormap:
                    ResPicker.PickCMP(ref val);
                    break;

                case ID.Sound:
                    ResPicker.PickSecSound(ref val);
                    break;

                case ID.Tint:
                    Color? c = ParseColor(val);
                    if (!c.HasValue)
                        return false;
                    Color clr = c.Value;
                    if (PickColor(ref clr))
                        val = FormatColor(clr);
                    break;

                case ID.Layer:
                    ResPicker.PickLayer(ref val);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Set-only; it writes the title label above the grid.
        /// </summary>
        public string Text { set { LBTitle.Text = value; } }

        /// <summary>
        /// Row order here only sets what the user sees; the tags, not the positions, decide how
        /// each edit is applied.
        /// </summary>
        public void LoadSector(JKSector sec)
        {
            Cur_Sec = sec;
            Text = "Sector " + sec.num.ToString();
            ResetEdit();

            LBText.Text = sec.surfaces.Count.ToString() + " Surfaces " + sec.vertices.Count.ToString() + " Vertices";

            AddFieldHex("+FLAGS", ID.Flags, (uint)sec.flags);
            AddFieldDouble("EXTRA LIGHT", ID.ExtraL, sec.extra);
            AddFieldString("+COLORMAP", ID.Colormap, sec.colormap);
            AddFieldString("+TINT", ID.Tint, FormatColor((Color)sec.tint));
            AddFieldString("+SOUND", ID.Sound, sec.sound);
            AddFieldDouble("VOLUME", ID.SndVol, sec.snd_vol);
            AddFieldString("+LAYER", ID.Layer, Level.GetLayerName(sec.layer));
            Display();

            ValueChange = SectorChange;
            ValueDoubleClick = SectorDoubleClick;
        }

        #region Surfaces


        /// <summary>
        /// Applies one text value to one surface. Because IDs share numbers, the sector names
        /// select surface fields: Ambient is the material, Tint the geometry mode, SndVol the
        /// texture mode, Sound the light mode, Flags the adjoin flags, ExtraL the surface flags and
        /// Colormap the face flags. Modes are parsed as decimal integers and flags as bare hex.
        /// SectorChanged gets true for light mode, adjoin flags, extra light and adjoin changes.
        /// </summary>
        public bool ValSurfField(string s, JKSurface surf, ID id)
        {
            if (surf == null)
                return false;

            // The snapshot covers the whole owning sector, since the surface belongs to it.
            Undo.SaveSecUndo(surf.sector, Undo.Change.Changed, Undo.SectorChange.Val);
            bool extraL = false;
            int val;
            uint uval;
            double dval;

            switch (id)
            {
                case ID.Ambient:
                    surf.material = s;
                    break;

                case ID.Tint:
                    if (!int.TryParse(s, out val))
                        return false;
                    surf.SetGeo("ValSurfField",(Surface.GeoModeType)val);
                    break;

                case ID.SndVol:
                    if (!int.TryParse(s, out val))
                        return false;
                    surf.tex = (Surface.TextureModeType)val;
                    break;

                case ID.Sound:
                    if (!int.TryParse(s, out val))
                        return false;
                    surf.light = (Surface.LightModeType)val;
                    extraL = true;
                    break;

                case ID.Flags:
                    if (!uint.TryParse(s, NumberStyles.HexNumber, null, out uval))
                        return false;
                    surf.adjoinFlags = (Adjoin.Flag)uval;
                    extraL = true;
                    break;

                case ID.ExtraL:
                    if (!uint.TryParse(s, NumberStyles.HexNumber, null, out uval))
                        return false;
                    surf.surfaceFlags = (Surface.Flag)uval;
                    break;

                case ID.Colormap:
                    if (!uint.TryParse(s, NumberStyles.HexNumber, null, out uval))
                        return false;
                    surf.faceFlags = (Surface.FaceFlag)uval;
                    break;

                case ID.SFExtra:
                    if (!double.TryParse(s, out dval))
                        return false;
                    surf.extraLight = dval;
                    extraL = true;
                    break;

                case ID.UScale:
                    if (!double.TryParse(s, out dval))
                        return false;
                    surf.texScale.x = dval;
                    surf.RecalcAll();
                    break;

                case ID.VScale:
                    if (!double.TryParse(s, out dval))
                        return false;
                    surf.texScale.y = dval;
                    surf.RecalcAll();
                    break;

                case ID.Adjoin: // Format: 12 3 -> sector id, surface num
                    {
                        string[] parts = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length < 1)
                            return false;

                        int adsec = 0, adsurf = 0;
                        if (!int.TryParse(parts[0], out adsec))
                            return false;

                        // A first number of -1 clears the adjoin and any further parts are
                        // ignored, so "-1" and "-1 5" both unlink the surface.
                        if (adsec == -1)    // Invalid adjoin sector
                        {
                            surf.adjoin = null;
                        }
                        else
                        {
                            if (parts.Length < 2)
                                return false;
                            if (!int.TryParse(parts[1], out adsurf))
                                return false;

                            // Both numbers are range-checked before the lookup: "12 3" links to
                            // surface 3 of sector 12 only if sector 12 exists and has at least
                            // four surfaces; otherwise nothing changes and false is returned.
                            if (adsec < 0 || adsec >= Level.sectors.Count)
                                return false;
                            JKSector sec = Level.sectors[adsec];
                            if (adsurf < 0 || adsurf >= sec.surfaces.Count)
                                return false;

                            surf.adjoin = sec.surfaces[adsurf];
                        }
                        extraL = true;
                    }
                    break;
            }
            GlobalVars.NedMain.SectorChanged(surf.sector, extraL);
            return true;
        }


        /// <summary>
        /// Same flow as SectorChange: the current surface first, then every surface in sfsel, each
        /// selection entry giving a sector index and a surface index within that sector.
        /// </summary>
        bool SurfaceChange(ID id, ref string val)
        {
            Undo.StartUndoRec("Change surface(s)");

            if (!ValSurfField(val, Cur_Surf, id))
                return false;

            SFMultiSel sel = GlobalVars.NedMain.sfsel;
            for (int i = 0; i < sel.Count; i++)
            {
                int sc, sf;
                sel.GetSCSF(i, out sc, out sf);
                ValSurfField(val, Level.sectors[sc].surfaces[sf], id);
            }
            return true;
        }


        /// <summary>
        /// Double-click on a surface row. The material picker is given the level's master colormap;
        /// the geometry, texture and light mode pickers work on the integer mode, and the three
        /// flag rows on the parsed hex value. Rows with other IDs, such as the scales or adjoin,
        /// return true and leave the text as it was.
        /// </summary>
        bool SurfaceDoubleClick(ID id, ref string val)
        {
            switch (id)
            {
                case ID.Ambient:
                    if (Cur_Surf == null)
                        return false;

                    ResPicker.PickMAT(ref val, Level.GetMasterCMP());
                    break;

                case ID.Tint:   // Geometry Mode
                    {
                        int m;
                        if (!int.TryParse(val, out m))
                            return false;
                        SCFieldPicker.PickGeo(ref m);
                        val = m.ToString();
                    }
                    break;

                case ID.SndVol: // Texture Mode
                    {
                        int m;
                        if (!int.TryParse(val, out m))
                            return false;
                        SCFieldPicker.PickTex(ref m);
                        val = m.ToString();
                    }
                    break;

                case ID.Sound: // Light Mode
                    {
                        int m;
                        if (!int.TryParse(val, out m))
                            return false;
                        SCFieldPicker.PickLightMode(ref m);
                        val = m.ToString();
                    }
                    break;

                case ID.Flags:
                    {
                        uint uval;
                        if (!uint.TryParse(val, NumberStyles.HexNumber, null, out uval))
                            return false;
                        FlagEdit.EditAdjoinFlags(ref uval);
                        val = uval.ToString("X");
                    }
                    break;

                case ID.ExtraL:
                    {
                        uint uval;
                        if (!uint.TryParse(val, NumberStyles.HexNumber, null, out uval))
                            return false;
                        FlagEdit.EditSurfaceFlags(ref uval);
                        val = uval.ToString("X");
                    }
                    break;

                case ID.Colormap:
                    {
                        uint uval;
                        if (!uint.TryParse(val, NumberStyles.HexNumber, null, out uval))
                            return false;
                        FlagEdit.EditFaceFlags(ref uval);
                        val = uval.ToString("X");
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Rows are tagged with the sector-group IDs whose numbers equal the surface IDs
        /// ValSurfField switches on, so +GEO carries ID.Tint (4, the same as Geo). After the rows,
        /// the cog list is filled with every cog value that refers to this surface.
        /// </summary>
        public void LoadSurface(JKSurface surf)
        {
            Cur_Surf = surf;
            Text = "Sector " + surf.sector.num.ToString() + " Surface " + surf.num.ToString();
            ResetEdit();

            LBText.Text = surf.vertices.Count.ToString() + " Vertices";

            AddFieldString("+MATERIAL", ID.Ambient, surf.material);
            AddFieldDouble("U scale", ID.UScale, surf.texScale.x);
            AddFieldDouble("V scale", ID.VScale, surf.texScale.y);
            AddFieldInt("+GEO", ID.Tint, (int)surf.geo);
            AddFieldInt("+TEX", ID.SndVol, (int)surf.tex);
            AddFieldInt("+LIGHT MODE", ID.Sound, (int)surf.light);
            // An adjoin is shown as "sector surface", such as "12 3", or as "-1" when there is
            // none; this is the format ValSurfField parses.
            AddFieldString("ADJOIN", ID.Adjoin, surf.adjoin == null ? "-1" : surf.adjoin.sector.num.ToString() + " " + surf.adjoin.num.ToString());

            AddFieldHex("+ADJOIN FLAGS", ID.Flags, (uint)surf.adjoinFlags);
            AddFieldHex("+SURF FLAGS", ID.ExtraL, (uint)surf.surfaceFlags);
            AddFieldHex("+FACE FLAGS", ID.Colormap, (uint)surf.faceFlags);
            AddFieldDouble("EXTRA LIGHT", ID.SFExtra, surf.extraLight);
            Display();
            AddCogs(COGType.Surface, Cur_Surf);

            ValueChange = SurfaceChange;
            ValueDoubleClick = SurfaceDoubleClick;
        }
        #endregion

        #region Frames

        /// <summary>
        /// Sets one component of a frame. The text is parsed first, so a rejected value leaves the
        /// frame untouched; then the whole frame is read, one field replaced and the frame written
        /// back. Tags reuse the thing numbering: ExtraL, Colormap and Tint (2, 3, 4, as X, Y, Z)
        /// select the position, and Sound, SndVol and SFExtra (5, 6, 7, as PCH, YAW, ROL) the
        /// orientation. Other IDs write the frame back unchanged and still return true.
        /// </summary>
        bool ValFRField(string s, TemplateValue frame, ID id)
        {
            if (frame == null)
                return false;
            double dval;
            if (!double.TryParse(s, out dval))
                return false;

            Vec3 pos; Orient o;
            frame.GetFrame(out pos, out o);
            switch (id)
            {
                case ID.ExtraL:
                    pos.x = dval;
                    break;
                case ID.Colormap:
                    pos.y = dval;
                    break;
                case ID.Tint:
                    pos.z = dval;
                    break;
                case ID.Sound:
                    o.pitch = dval;
                    break;
                case ID.SndVol:
                    o.yaw = dval;
                    break;
                case ID.SFExtra:
                    o.roll = dval;
                    break;
            }
            frame.SetFrame(pos, o);
            return true;
        }

        /// <summary>
        /// Writes Cur_Frame and then each frame in frsel; selection entries whose frame index is -1
        /// have no frame value and are skipped.
        /// </summary>
        public bool FrameChange(ID id, ref string val)
        {
            if (!ValFRField(val, Cur_Frame, id))
                return false;

            FRMultiSel sel = GlobalVars.NedMain.frsel;
            for (int i = 0; i < sel.Count; i++)
            {
                int t, f;
                sel.GetTHFR(i, out t, out f);
                if (f != -1)
                    ValFRField(val, Level.things[t].vals[f], id);
            }
            return true;
        }

        /// <summary>
        /// A negative frame index shows only the thing's frame count on a read-only row with no
        /// change handler. Otherwise fr indexes the thing's vals, and the title numbers the frame
        /// by counting Frame-type values before it: with vals [thingflags, frame, frame, frame] and
        /// fr = 3, two earlier frames give "Frame 2".
        /// </summary>
        public void LoadFrame(int th, int fr)
        {
            ResetEdit();
            if (fr < 0)
            {
                Text = "Thing " + th.ToString();
                AddFieldInt("numframes", ID.Invalid, Level.things[th].nframes);
                return;
            }
            // Only the copy and paste buttons apply to frames; ResetEdit has already hidden the
            // add and remove buttons.
            BNAsFrame.Visible = true;
            BNPaste.Visible = true;

            JKThing t = Level.things[th];
            int frame_n = 0;
            for (int i = 0; i < t.vals.Count; i++)
            {
                if (i >= fr)
                    break;
                if (t.vals[i].adjType == AdjType.Frame)
                    frame_n++;
            }
            Text = "Thing " + th.ToString() + " Frame " + frame_n.ToString();

            Cur_Frame = Level.things[th].vals[fr];
            Vec3 pos; Orient o;
            Cur_Frame.GetFrame(out pos, out o);

            AddFieldDouble("X", ID.ExtraL, pos.x);
            AddFieldDouble("Y", ID.Colormap, pos.y);
            AddFieldDouble("Z", ID.Tint, pos.z);
            AddFieldDouble("PCH", ID.Sound, o.pitch);
            AddFieldDouble("YAW", ID.SndVol, o.yaw);
            AddFieldDouble("ROL", ID.SFExtra, o.roll);
            Display();

            // No double-click handler is set, so double-clicking a frame row does nothing.
            ValueChange = FrameChange;
        }
        #endregion

        #region Things

        /// <summary>
        /// Finds the n-th value (counting from 0) whose name matches fname without regard to case
        /// and applies the text through TemplateValue.Val. fval stays set only when the loop breaks
        /// on the wanted match, so a thing with n or fewer such values ends with null and returns
        /// false before any undo snapshot is taken.
        /// </summary>
        bool ValTHValue(string s, JKThing thing, string fname, int n)
        {
            int cn = 0;
            TemplateValue fval = null;
            for (int i = 0; i < thing.vals.Count; i++)
            {
                fval = thing.vals[i];
                if (!fval.name.Equals(fname, StringComparison.InvariantCultureIgnoreCase))
                {
                    fval = null;
                    continue;
                }
                if (cn == n)
                    break;
                cn++;
                fval = null;
            }
            if (fval == null)
                return false;

            Undo.SaveThingUndo(thing, Undo.Change.Changed);
            // Text that Val rejects returns false after the snapshot is already saved, and
            // ThingChanged is not called.
            if (!fval.Val(s))
                return false;

            GlobalVars.NedMain.ThingChanged(thing);
            return true;
        }


        /// <summary>
        /// Applies one text value to a fixed thing field. Ambient is the template name (same number
        /// as Name), Flags the sector (same as Sec), ExtraL through SFExtra the position and
        /// orientation in the order X, Y, Z, PCH, YAW, ROL, and Layer the layer name. Any other ID
        /// saves a snapshot and notifies the main form without changing anything.
        /// </summary>
        bool ValTHField(string s, JKThing thing, ID id)
        {
            if (thing == null)
                return false;

            Undo.SaveThingUndo(thing, Undo.Change.Changed);
            int val; double dval;
            switch (id)
            {
                case ID.Ambient: // Name
                    thing.name = s;
                    break;

                case ID.Flags: // Sector
                    if (!int.TryParse(s, out val))
                        return false;
                    // -1 detaches the thing from any sector; any other value must be an existing
                    // sector index.
                    if (val == -1)
                        thing.sec = null;
                    else
                    {
                        if (val < 0 || val >= Level.sectors.Count)
                            return false;
                        thing.sec = Level.sectors[val];
                    }
                    break;

                case ID.ExtraL: // Pos x
                    if (!double.TryParse(s, out dval))
                        return false;
                    thing.pos.x = dval;
                    break;

                case ID.Colormap: // Pos y
                    if (!double.TryParse(s, out dval))
                        return false;
                    thing.pos.y = dval;
                    break;

                case ID.Tint: // Pos Z
                    if (!double.TryParse(s, out dval))
                        return false;
                    thing.pos.z = dval;
                    break;

                case ID.Sound: // pitch
                    if (!double.TryParse(s, out dval))
                        return false;
                    thing.orient.pitch = dval;
                    break;

                case ID.SndVol: // yaw
                    if (!double.TryParse(s, out dval))
                        return false;
                    thing.orient.yaw = dval;
                    break;

                case ID.SFExtra: // roll
                    if (!double.TryParse(s, out dval))
                        return false;
                    thing.orient.roll = dval;
                    break;
                case ID.Layer:
                    thing.layer = GlobalVars.NedMain.Toolbar.AddLayer(s);
                    break;

                default: // values
                    break;
            }
            GlobalVars.NedMain.ThingChanged(thing);
            return true;
        }


        /// <summary>
        /// Tags below THLast are fixed fields and go through ValTHField for the current thing and
        /// then each thing in thsel. A higher tag is an index into the current thing's vals; the
        /// value is found in the other things by its name and its position among values of that
        /// name, rather than by raw index.
        /// </summary>
        bool ThingChange(ID id, ref string val)
        {
            Undo.StartUndoRec("Change thing(s)");

            if (id < ID.THLast)
            {
                if (!ValTHField(val, Cur_Thing, id))
                    return false;
                THMultiSel sel = GlobalVars.NedMain.thsel;
                for (int i = 0; i < sel.Count; i++)
                    ValTHField(val, Level.things[sel.GetTH(i)], id);
            }
            else
            {
                // We're modifying a thing value
                // Find out how many values of that type we have
                string fname = Cur_Thing.vals[(int)id - (int)ID.THLast].name;
                // ft_n counts earlier values with the same name: with vals [frame, frame,
                // thingflags] and tag THLast + 1, fname is "frame" and ft_n is 1, so each selected
                // thing gets its second frame value edited, wherever that sits in its list.
                int ft_n = 0;
                for (int i = (int)id - (int)ID.THLast - 1; i >= 0; i--)
                {
                    if (Cur_Thing.vals[i].name.Equals(fname, StringComparison.InvariantCultureIgnoreCase))
                        ft_n++;
                }
                if (!ValTHValue(val, Cur_Thing, fname, ft_n))
                    return false;

                THMultiSel sel = GlobalVars.NedMain.thsel;
                for (int i = 0; i < sel.Count; i++)
                    ValTHValue(val, Level.things[sel.GetTH(i)], fname, ft_n);
            }
            return true;
        }

        /// <summary>
        /// Double-click on a thing row: the name opens the template picker and the layer opens the
        /// layer picker. A value row is handled only when it is a thingflags value, whose hex text
        /// opens the flag editor; any other row returns false and leaves the cell unchanged.
        /// </summary>
        bool ThingDoubleClick(ID id, ref string val)
        {
            if (Cur_Thing == null)
                return false;

            if (id == ID.Ambient) // Name, pick things
            {
                ResPicker.PickThing(ref val);
            }
            else if (id == ID.Layer)
            {
                ResPicker.PickLayer(ref val);
            } 
            else if (id >= ID.THLast)
            {
                int ft_n = (int)id - (int)ID.THLast;
                if (ft_n >= Cur_Thing.vals.Count)
                    return false;

                // Value flags or picked by name ?
                if (!Cur_Thing.vals[ft_n].name.Equals("thingflags", StringComparison.InvariantCultureIgnoreCase))
                    return false;
                uint uval;
                if (!uint.TryParse(val, NumberStyles.HexNumber, null, out uval))
                    return false;
                FlagEdit.EditThingFlags(ref uval);
                // Unlike the other flag rows, the result keeps a 0x prefix, so ThingChange and
                // TemplateValue.Val receive "0x" followed by the hex digits.
                val = "0x" + uval.ToString("X");
            }
            else
                return false;
            return true;
        }


        /// <summary>
        /// Fills nine fixed rows, then one row per template value tagged THLast plus its index;
        /// BNRemove relies on there being exactly nine fixed rows to turn a row position back into
        /// a value index. A thingflags value gets a "+" prefix like the other "+" rows, which are
        /// the ones the double-click handlers act on.
        /// </summary>
        public void LoadThing(JKThing thing)
        {
            Text = "Thing " + thing.num.ToString();
            ResetEdit();
            BNAdd.Visible = true;
            BNRemove.Visible = true;
            BNAsFrame.Visible = true;
            BNPaste.Visible = true;


            Cur_Thing = thing;
            AddFieldString("+NAME", ID.Ambient, thing.name);
            AddFieldInt("SECTOR", ID.Flags, (thing.sec == null ? -1 : thing.sec.num));
            AddFieldDouble("X", ID.ExtraL, thing.pos.x);
            AddFieldDouble("Y", ID.Colormap, thing.pos.y);
            AddFieldDouble("Z", ID.Tint, thing.pos.z);
            AddFieldDouble("PCH", ID.Sound, thing.orient.pitch);
            AddFieldDouble("YAW", ID.SndVol, thing.orient.yaw);
            AddFieldDouble("ROL", ID.SFExtra, thing.orient.roll);
            AddFieldString("+LAYER", ID.Layer, Level.GetLayerName(thing.layer));

            // Make a list of thing values we're using
            for (int i = 0; i < thing.vals.Count; i++)
            {
                TemplateValue tfv = thing.vals[i];
                if (tfv.name.Equals("thingflags", StringComparison.InvariantCultureIgnoreCase))
                    AddFieldString("+" + tfv.name, (ID)((int)ID.THLast + i), tfv.AsString);
                else
                    AddFieldString(tfv.name, (ID)((int)ID.THLast + i), tfv.AsString);
            }

            AddCogs(COGType.Thing, Cur_Thing);
            Display();

            ValueDoubleClick = ThingDoubleClick;
            ValueChange = ThingChange;
        }
        #endregion

        #region VX

        /// <summary>
        /// Sets one coordinate of a vertex, ExtraL, Colormap and Tint being 2, 3, 4, the same
        /// numbers as X, Y, Z. A geometry undo snapshot of the owning sector is saved before
        /// parsing, and after the change RecalcAll runs on every surface of the sector and
        /// SectorChanged is called with true.
        /// </summary>
        bool ValVertField(string s, JKVertex vx, ID id)
        {
            if (vx == null)
                return false;

            Undo.SaveSecUndo(vx.Sector, Undo.Change.Changed, Undo.SectorChange.Geo);
            double dval;
            if (!double.TryParse(s, out dval))
                return false;
            switch (id)
            {
                case ID.ExtraL:
                    vx.v.x = dval;
                    break;
                case ID.Colormap:
                    vx.v.y = dval;
                    break;
                case ID.Tint:
                    vx.v.z = dval;
                    break;
            }

            // All surfaces are affected 
            foreach (JKSurface surf in vx.Sector.surfaces)
                surf.RecalcAll();
            GlobalVars.NedMain.SectorChanged(vx.Sector, true);
            return true;
        }



        /// <summary>
        /// Writes Cur_VX and then each vertex in vxsel, each entry giving a sector index and a
        /// vertex index within that sector.
        /// </summary>
        bool VertexChange(ID id, ref string val)
        {
            Undo.StartUndoRec("Change vertices");

            if (!ValVertField(val, Cur_VX, id))
                return false;

            VXMultiSel sel = GlobalVars.NedMain.vxsel;
            for (int i = 0; i < sel.Count; i++)
            {
                int sc, vx;
                sel.GetSCVX(i, out sc, out vx);
                ValVertField(val, Level.sectors[sc].vertices[vx], id);
            }
            return true;
        }

        /// <summary>
        /// Only the position rows are shown, and no double-click handler is set.
        /// </summary>
        public void LoadVertex(JKVertex vert)
        {
            Text = "Sector " + vert.Sector.num.ToString() + " vertex " + vert.num.ToString();
            ResetEdit();
            Cur_VX = vert;
            AddFieldDouble("X", ID.ExtraL, vert.v.x);
            AddFieldDouble("Y", ID.Colormap, vert.v.y);
            AddFieldDouble("Z", ID.Tint, vert.v.z);
            Display();

            ValueChange = VertexChange;
        }
        #endregion

        #region Extras

        /// <summary>
        /// Like ValVertField but for a helper vertex held by the main form: no undo snapshot is
        /// taken and no change notification is sent here. The Name row's ID.Ambient tag is parsed
        /// as a number too and, when it parses, changes nothing yet returns true.
        /// </summary>
        bool ValExtraVertex(string s, NedMain.ExtraVertex ev, ID id)
        {
            if (ev == null)
                return false;
            double dval;
            if (!double.TryParse(s, out dval))
                return false;
            switch (id)
            {
                case ID.ExtraL:
                    ev.v.x = dval;
                    break;
                case ID.Colormap:
                    ev.v.y = dval;
                    break;
                case ID.Tint:
                    ev.v.z = dval;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Edits the extra object at the main form's Cur_EX, not an object kept in this control,
        /// and only when it is an ExtraVertex; no multi-selection is applied. FireOnExtraMove is
        /// called with false after a successful change.
        /// </summary>
        bool ExtraChange(ID id, ref string val)
        {
            object ex = GlobalVars.NedMain.ExtraObjs[GlobalVars.NedMain.Cur_EX];

            if (!(ex is NedMain.ExtraVertex))
                return false;
            NedMain.ExtraVertex ev = ex as NedMain.ExtraVertex;
            if (!ValExtraVertex(val, ev, id))
                return false;

            // Fire move
            GlobalVars.NedMain.FireOnExtraMove(ev, false);
            return true;
        }

        /// <summary>
        /// Only an ExtraVertex gets coordinate rows and a change handler; lines and polygons show
        /// just their name, with ValueChange left null so nothing is editable.
        /// </summary>
        public void LoadExtra(int ex)
        {
            Text = GlobalVars.NedMain.ExtraObjsName + " " + ex.ToString();
            ResetEdit();

            object o = GlobalVars.NedMain.ExtraObjs[ex];
            if (o is NedMain.ExtraVertex)
            {
                NedMain.ExtraVertex ev = o as NedMain.ExtraVertex;
                AddFieldString("Name", ID.Ambient, ev.Name);
                AddFieldDouble("X", ID.ExtraL, ev.v.x);
                AddFieldDouble("Y", ID.Colormap, ev.v.y);
                AddFieldDouble("Z", ID.Tint, ev.v.z);
                ValueChange = ExtraChange;
            }
            if (o is NedMain.ExtraLine)
                AddFieldString("Name", ID.Ambient, (o as NedMain.ExtraLine).Name);
            if (o is NedMain.ExtraPolygon)
                AddFieldString("Name", ID.Ambient, (o as NedMain.ExtraPolygon).Name);

            Display();
        }

        #endregion

        #region Lights

        /// <summary>
        /// Applies one text value to one light. Numbers are reused again: Flags (0) is the
        /// intensity and Ambient (1) the range, while ExtraL, Colormap and Tint are X, Y, Z. Flags
        /// are bare hex and RGB is three 0..1 components read by ParseColor. Every success calls
        /// LevelChanged(true) rather than a per-object notification.
        /// </summary>
        bool ValLTField(string s, JedLight light, ID id)
        {
            if (light == null)
                return false;

            Undo.SaveLightUndo(light, Undo.Change.Changed);
            double x; uint u;
            switch (id)
            {
                case ID.ExtraL: // X
                    if (!double.TryParse(s, out x))
                        return false;
                    light.Pos.x = x;
                    break;

                case ID.Colormap: // Y
                    if (!double.TryParse(s, out x))
                        return false;
                    light.Pos.y = x;
                    break;

                case ID.Tint: // Z
                    if (!double.TryParse(s, out x))
                        return false;
                    light.Pos.z = x;
                    break;

                case ID.Flags: // Intensity
                    if (!double.TryParse(s, out x))
                        return false;
                    light.intensity = x;
                    break;

                case ID.Ambient: // Range
                    if (!double.TryParse(s, out x))
                        return false;
                    light.range = x;
                    break;

                case ID.LFlags: // Flags
                    if (!uint.TryParse(s, NumberStyles.HexNumber, null, out u))
                        return false;
                    light.flags = (LightFlag)u;
                    break;

                case ID.Layer:
                    light.layer = GlobalVars.NedMain.Toolbar.AddLayer(s);
                    break;

                case ID.RGB: // Colors!
                    Color? clr = ParseColor(s);
                    if (!clr.HasValue)
                        return false;
                    light.clr = new Color4(clr.Value);
                    break;

                case ID.RGBIntensity:
                    if (!double.TryParse(s, out x))
                        return false;
                    light.rgbintensity = x;
                    break;
            }
            GlobalVars.NedMain.LevelChanged(true);
            return true;
        }

        /// <summary>
        /// Same flow as the other change handlers: the current light first, then each light in
        /// ltsel.
        /// </summary>
        bool LightChange(ID id, ref string val)
        {
            Undo.StartUndoRec("Change light(s)");

            if (!ValLTField(val, Cur_Light, id))
                return false;

            LTMultiSel sel = GlobalVars.NedMain.ltsel;
            for (int i = 0; i < sel.Count; i++)
                ValLTField(val, Level.lights[sel.GetLT(i)], id);

            return true;
        }

        /// <summary>
        /// Unlike the sector tint, a cancelled colour dialog here returns false, so the cell is not
        /// rewritten.
        /// </summary>
        bool LightDoubleClick(ID id, ref string val)
        {
            if (Cur_Light == null)
                return false;

            switch (id)
            {
                case ID.Layer:
                    ResPicker.PickLayer(ref val);
                    break;
                case ID.LFlags:
                    {
                        uint uval;
                        if (!uint.TryParse(val, NumberStyles.HexNumber, null, out uval))
                            return false;
                        FlagEdit.EditLightFlags(ref uval);
                        val = uval.ToString("X");
                    }
                    break;
                case ID.RGB:
                    {
                        Color? c = ParseColor(val);
                        if (!c.HasValue)
                            return false;
                        Color clr = c.Value;
                        if (!PickColor(ref clr))
                            return false;
                        val = FormatColor(clr);
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// An index past the end of the light list leaves the panel with only its title, no rows,
        /// no handlers and Cur_Light unchanged.
        /// </summary>
        public void LoadLight(int nlight)
        {
            Text = "Light " + nlight.ToString();
            ResetEdit();
            if (nlight >= Level.lights.Count)
                return;
            Cur_Light = Level.lights[nlight];

            AddFieldDouble("Intensity", ID.Flags, Cur_Light.intensity);
            AddFieldDouble("Range", ID.Ambient, Cur_Light.range);
            AddFieldDouble("X", ID.ExtraL, Cur_Light.Pos.x);
            AddFieldDouble("Y", ID.Colormap, Cur_Light.Pos.y);
            AddFieldDouble("Z", ID.Tint, Cur_Light.Pos.z);
            AddFieldHex("+Flags", ID.LFlags, (uint)Cur_Light.flags);
            // The RGB rows appear only when GlobalVars.IsMOTS is set; ValLTField accepts their IDs
            // either way.
            if (GlobalVars.IsMOTS)
            {
                AddFieldString("+RGB", ID.RGB, FormatColor((Color)Cur_Light.clr));
                AddFieldDouble("RGBIntensity", ID.RGBIntensity, Cur_Light.rgbintensity);
            }
            AddFieldString("+LAYER", ID.Layer, Level.GetLayerName(Cur_Light.layer));
            Display();

            ValueDoubleClick = LightDoubleClick;
            ValueChange = LightChange;
        }
        #endregion

        #region Edges

        /// <summary>
        /// Rejects every edit, so the edge rows are display only.
        /// </summary>
        bool EdgeChange(ID id, ref string val)
        {
            return false;
        }

        /// <summary>
        /// The edge runs from vertex ed of the surface to the vertex NextVX gives for it, and its
        /// length is the magnitude of their difference, so (0,0,0) to (3,4,0) shows 5. Vertex
        /// numbers are tagged ID.Invalid and the length ID.ExtraL, which has the same value as
        /// ID.EdgeLen.
        /// </summary>
        public void LoadEdge(JKSurface surf, int ed)
        {
            Text = "Sec " + surf.sector.num.ToString() + " Surf " + surf.num.ToString() + " Edge " + ed.ToString();
            ResetEdit();

            Vertex v1 = surf.vertices[ed];
            Vertex v2 = surf.vertices[surf.NextVX(ed)];

            AddFieldInt("Starting VX", ID.Invalid, v1.num);
            AddFieldInt("Ending VX", ID.Invalid, v2.num);
            AddFieldDouble("Length", ID.ExtraL, (v2.v - v1.v).Magnitude);
            Display();

            ValueChange = EdgeChange;
        }
        #endregion

        /// <summary>
        /// List box item pairing a display text with its cog; the ListBox shows the ToString
        /// result.
        /// </summary>
        class COGEntry
        {
            public string name;
            public JKCOG cog;
            public COGEntry(string _name, JKCOG _cog) { name = _name; cog = _cog; }
            public override string ToString()
            {
                return name;
            }
        }

        /// <summary>
        /// Adds one entry per cog value whose type matches and whose object is the same reference
        /// as lobj, labelled "cogname\valuename"; a cog that refers to the object through several
        /// values appears once per value.
        /// </summary>
        void AddCogs(COGType ct, object lobj)
        {
            foreach (JKCOG cog in Level.cogs)
            {
                foreach (COGValue val in cog.vals)
                {
                    if (val.cogType == ct && val.obj == lobj)
                        LBCogs.Items.Add(new COGEntry(cog.name + "\\" + val.name, cog));
                }
            }
        }

        /// <summary>
        /// Ignores header or out-of-range row indices, then hands the row's tag and text to the
        /// current ValueChange handler. A rejected value leaves the cell showing the text the user
        /// typed.
        /// </summary>
        private void SGFields_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= SGFields.Rows.Count)
                return;

            DataGridViewRow r = SGFields.Rows[e.RowIndex];
            if (ValueChange != null)
            {
                string val = r.Cells[1].Value as string;
                if (ValueChange((ID)r.Tag, ref val))
                {
                    r.Cells[1].Value = val;
                    SGFields.RefreshEdit();
                }
            }
        }

        /// <summary>
        /// Same routing as CellValueChanged but through ValueDoubleClick; when the handler returns
        /// true the picked text is written into the cell.
        /// </summary>
        private void SGFields_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= SGFields.Rows.Count)
                return;

            DataGridViewRow r = SGFields.Rows[e.RowIndex];
            if (ValueDoubleClick != null)
            {
                string val = r.Cells[1].Value as string;
                if (ValueDoubleClick((ID)r.Tag, ref val))
                {
                    r.Cells[1].Value = val;
                    SGFields.RefreshEdit();
                }
            }
        }

        /// <summary>
        /// IndexFromPoint returns a negative value when the click lands on no item. The entry's cog
        /// is looked up again in Level.cogs, and a cog no longer in that list is ignored.
        /// </summary>
        private void LBCogs_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            int n = LBCogs.IndexFromPoint(e.Location);
            if (n < 0)
                return;
            COGEntry entry = LBCogs.Items[n] as COGEntry;
            n = Level.cogs.IndexOf(entry.cog);
            if (n >= 0)
                GlobalVars.CogForm.GotoCOG(n);
        }

        /// <summary>
        /// Asks for a value name, defaulting to THINGFLAGS, and appends a value of that name to the
        /// current thing and every thing in thsel. When the thing's template defines that field its
        /// value is copied; otherwise the value starts empty apart from its name, and adjType and
        /// vType always come from the name. Only one grid row is added, tagged with the current
        /// thing's last index and showing the last value created.
        /// </summary>
        private void BNAdd_Click(object sender, EventArgs e)
        {
            if (Cur_Thing == null)
                return;
            string name = "THINGFLAGS";
            if (Utils.InputBox("Value name", "Enter value name", ref name) != DialogResult.OK)
                return;

            Undo.StartUndoRec("Add thing value(s)");
            THMultiSel sel = GlobalVars.NedMain.thsel;
            // The current thing is added to the selection for the loop, and the value AddTH
            // returns is passed to DeleteN afterwards to take it out again.
            int idel = sel.AddTH(GlobalVars.NedMain.Cur_TH);
            TemplateValue tfixed = null;
            for (int i = 0; i < sel.Count; i++)
            {
                // The right thing to do would be to add default values from the .tpl file.
                // But the Template editor does not support values yet, so it makes more sense
                // for them to be empty by default.

                JKThing th = GlobalVars.Level.things[sel.GetTH(i)];
                Undo.SaveThingUndo(th, Undo.Change.Changed);

                TemplateValue tv = Templates.GetTPLField(th.name, name);
                tfixed = new TemplateValue();
                if (tv != null)
                {
                    tfixed.Assign(tv);
                    tfixed.Val(tv.AsString);
                }

                tfixed.name = name;
                tfixed.adjType = Values.GetTPLType(tfixed.name);
                tfixed.vType = Values.GetTPLVType(tfixed.name);
                th.vals.Add(tfixed);
            }
            sel.DeleteN(idel);

            if (tfixed != null)
            {
                if (name.Equals("thingflags", StringComparison.InvariantCultureIgnoreCase))
                    AddFieldString("+" + name, (ID)((int)ID.THLast + Cur_Thing.vals.Count - 1), tfixed.AsString);
                else
                    AddFieldString(name, (ID)((int)ID.THLast + Cur_Thing.vals.Count - 1), tfixed.AsString);
            }
        }

        /// <summary>
        /// Removes the selected value row from the current thing and the matching value from each
        /// selected thing. Row positions 0 to 8 are the fixed fields from LoadThing, so row 11 is
        /// vals[2]; the other things are matched by name and occurrence, as in ThingChange. The
        /// panel is reloaded afterwards because every later value's index, and so its row tag, has
        /// shifted.
        /// </summary>
        private void BNRemove_Click(object sender, EventArgs e)
        {
            if (Cur_Thing == null)
                return;

            if (SGFields.SelectedRows.Count != 1)
                return;

            DataGridViewRow sel = SGFields.SelectedRows[0];
            if (sel.Index < 9)   // infrastructure fields
                return;

            int vindex = sel.Index - 9;

            string name = Cur_Thing.vals[vindex].name;

            // Figure out n siblings
            int n = 0;
            // n counts earlier values of the same name: in [frame, thingflags, frame], removing
            // row 11 gives name "frame" and n = 1, the second frame.
            for (int i = vindex - 1; i >= 0; i--)
            {
                if (Cur_Thing.vals[i].name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    n++;
            }

            THMultiSel thsel = GlobalVars.NedMain.thsel;
            int idel = thsel.AddTH(GlobalVars.NedMain.Cur_TH);


            Undo.StartUndoRec("Remove thing value(s)");
            // Remove this value from the other things
            for (int i = 0; i < thsel.Count; i++)
                RemoveTHValue(Level.things[thsel.GetTH(i)], name, n);
            thsel.DeleteN(idel);

            LoadThing(Cur_Thing);
        }

        /// <summary>
        /// Removes the n-th value named fname, counted from 0 with case ignored. cval follows the
        /// loop index, so it holds the match only when the loop breaks; with too few matches fval
        /// ends null and nothing is removed or recorded.
        /// </summary>
        public void RemoveTHValue(JKThing thing, string fname, int n)
        {
            int cn = 0;
            int cval = -1;
            TemplateValue fval = null;
            for (int i = 0; i < thing.vals.Count; i++)
            {
                cval = i;
                fval = thing.vals[i];
                if (!fval.name.Equals(fname, StringComparison.InvariantCultureIgnoreCase))
                {
                    fval = null;
                    continue;
                }
                if (cn == n)
                    break;
                cn++;
                fval = null;
            }
            if (fval == null)
                return;

            Undo.SaveThingUndo(thing, Undo.Change.Changed);
            thing.vals.RemoveAt(cval);
            GlobalVars.NedMain.ThingChanged(thing);
        }

        /// <summary>
        /// Accepts only clipboard text whose first character is '(' and whose first ')' is its last
        /// character, the shape BNAsFrame writes. Orient is initialised because C# requires a ref
        /// argument to be assigned before the call. The result goes to the current thing or frame
        /// according to the main form's map mode, not the last panel loaded, and EditObject is then
        /// called; in other modes nothing changes.
        /// </summary>
        private void BNPaste_Click(object sender, EventArgs e)
        {
            if (!Clipboard.ContainsText())
                return;
            string s = Clipboard.GetText();

            if (s.IndexOf('(') != 0)
                return;
            if (s.IndexOf(')') != s.Length - 1)
                return;

            Vec3 pos;
            Orient o = Orient.Zero;
            JK.ParseFrame(s, out pos, ref o);

            switch (GlobalVars.NedMain.map_mode)
            {
                case NedMain.MapMode.Thing:
                    if (Cur_Thing == null)
                        return;
                    Cur_Thing.pos = pos;
                    Cur_Thing.orient = o;
                    GlobalVars.NedMain.ThingChanged(Cur_Thing);
                    GlobalVars.NedMain.EditObject();
                    break;

                case NedMain.MapMode.Frame:
                    if (Cur_Frame == null)
                        return;
                    Cur_Frame.SetFrame(pos, o);
                    GlobalVars.NedMain.LevelChanged(false);
                    GlobalVars.NedMain.EditObject();
                    break;
            }
        }

        /// <summary>
        /// Copies the current thing's or frame's position and orientation as
        /// "(x/y/z:pitch/yaw/roll)", each number formatted by Utils.dstr with 5 as its second
        /// argument; this is the text BNPaste accepts. In any other map mode nothing is copied.
        /// </summary>
        private void BNAsFrame_Click(object sender, EventArgs e)
        {
            Vec3 pos;
            Orient o;

            switch (GlobalVars.NedMain.map_mode)
            {
                case NedMain.MapMode.Thing:
                    if (Cur_Thing == null)
                        return;
                    pos = Cur_Thing.pos;
                    o = Cur_Thing.orient;
                    break;

                case NedMain.MapMode.Frame:
                    if (Cur_Frame == null)
                        return;
                    Cur_Frame.GetFrame(out pos, out o);
                    break;

                default:
                    return;
            }
            Clipboard.SetText("("
                + Utils.dstr(pos.x, 5) + "/" + Utils.dstr(pos.y, 5) + "/" + Utils.dstr(pos.z, 5) + ":"
                + Utils.dstr(o.pitch, 5) + "/" + Utils.dstr(o.yaw, 5) + "/" + Utils.dstr(o.roll, 5) + ")");
        }
    }
}
