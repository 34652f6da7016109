/*
 * Checks the loaded level for broken sector geometry, bad adjoins, misplaced things and lights,
 * and cog values naming deleted objects, or checks that each resource file the level uses can be
 * opened. Check and CheckResources both clear the shared Problems list, fill it through Add and
 * end in ShowResults, which copies it into the list box, writes the error and warning counts and
 * brings this tab forward. Each Problem keeps the indexes of its object as they were at check
 * time, and GoTo range-checks them before selecting anything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// The "Consistency Check" tab: checks the level and its resources and lists what is wrong.
	/// Double-clicking a line (or Go to) selects the object in the map.
	/// </summary>
	public class ConsistencyChecker : UserControl
	{
		public enum Severity { Error, Warning }

		/// <summary>One finding, with the object it is about (-1 where none).</summary>
		public class Problem
		{
			public Severity Severity;
			public string Text;
			/// <summary>
			/// Each index stays -1 unless Add was given it; GoTo uses the first valid one in the
			/// order thing, sector and surface, sector, light, cog.
			/// </summary>
			public int Sector = -1;
			public int Surface = -1;
			public int Thing = -1;
			public int Light = -1;
			public int Cog = -1;

			/// <summary>
			/// The list box shows each item through ToString, so this is the text of each line.
			/// </summary>
			public override string ToString()
			{
				return (Severity == Severity.Error ? "Error: " : "Warning: ") + Text;
			}
		}

		/// <summary>The findings of the last check, in the order listed.</summary>
		public readonly List<Problem> Problems = new List<Problem>();

		/// <summary>Distance below which points count as equal, and off-plane distance allowed.</summary>
		public const double Epsilon = Utils.Eps;

		ListBox LBProblems;
		Button BNCheck, BNResources, BNGoto;
		Label LBSummary;

		public ConsistencyChecker()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Read on every use, so a check always runs on the level loaded at that moment.
		/// </summary>
		JKLevel Level { get { return GlobalVars.Level; } }

		/// <summary>
		/// Named optional arguments let a caller pass only the object concerned, as in th: th.
		/// </summary>
		void Add(Severity s, string text, int sc = -1, int sf = -1, int th = -1, int lt = -1, int cog = -1)
		{
			Problems.Add(new Problem { Severity = s, Text = text, Sector = sc, Surface = sf, Thing = th, Light = lt, Cog = cog });
		}

		/// <summary>Checks the level's geometry, adjoins, things, lights and cogs and shows the findings.</summary>
		public void Check()
		{
			// Cleared first so findings from an earlier level or resource check don't mix with
			// these.
			Problems.Clear();
			JKLevel level = Level;
			for (int sc = 0; sc < level.sectors.Count; sc++)
				CheckSector(level, sc);
			// Compares every pair of sectors, which is why it only runs when the option is set.
			if (GlobalVars.CheckOverlaps)
				CheckOverlaps(level);
			for (int th = 0; th < level.things.Count; th++)
				CheckThing(level, th);
			for (int lt = 0; lt < level.lights.Count; lt++)
				if (Utils.SectorAt(level, level.lights[lt].Pos) == -1)
					Add(Severity.Warning, "Light " + lt + " is outside every sector", lt: lt);
			for (int c = 0; c < level.cogs.Count; c++)
				CheckCog(level, c);
			ShowResults("level");
		}

		void CheckSector(JKLevel level, int sc)
		{
			JKSector sec = level.sectors[sc];
			// The smallest closed solid has 4 faces and 4 corners; below that the other tests mean
			// nothing, so the sector is not checked further.
			if (sec.surfaces.Count < 4 || sec.vertices.Count < 4)
			{
				Add(Severity.Error, "Sector " + sc + " has " + sec.surfaces.Count + " surfaces and " + sec.vertices.Count + " vertices; a closed sector needs at least 4 of each", sc);
				return;
			}
			// Collects every vertex a surface refers to, so leftover sector vertices can be
			// reported after the loop.
			var used = new HashSet<Vertex>();
			for (int sf = 0; sf < sec.surfaces.Count; sf++)
			{
				JKSurface surf = sec.surfaces[sf];
				foreach (Vertex v in surf.vertices)
					used.Add(v);
				// A surface that CheckSurface rejects is left out of the convexity test, because
				// its normal can't be relied on; its vertices still count as used.
				if (!CheckSurface(level, sc, sf))
					continue;
				// Convexity: every vertex of the sector is on the inner side of every surface.
				double d = surf.normal * surf.vertices[0].v;
				foreach (JKVertex v in sec.vertices)
				{
					if (surf.normal * v.v - d < -Epsilon * 10)
					{
						Add(Severity.Error, "Sector " + sc + " is not convex (vertex " + v.num + " is behind surface " + sf + ")", sc, sf);
						break;
					}
				}
			}
			foreach (JKVertex v in sec.vertices)
				if (!used.Contains(v))
					Add(Severity.Warning, "Sector " + sc + " has a vertex no surface uses (" + v.num + ")", sc);
		}

		/// <summary>Checks one surface; false when it is too broken for the sector tests.</summary>
		bool CheckSurface(JKLevel level, int sc, int sf)
		{
			JKSurface surf = level.sectors[sc].surfaces[sf];
			string name = "Sector " + sc + " surface " + sf;
			if (surf.vertices.Count < 3)
			{
				Add(Severity.Error, name + " has fewer than 3 vertices", sc, sf);
				return false;
			}
			// Each vertex is compared with the one NextVX gives for it, so two neighbours at the
			// same place stop the remaining tests.
			for (int i = 0; i < surf.vertices.Count; i++)
			{
				if ((surf.vertices[i].v - surf.vertices[surf.NextVX(i)].v).Magnitude < Epsilon)
				{
					Add(Severity.Error, name + " has two vertices at the same place", sc, sf);
					return false;
				}
			}
			Vec3 n;
			surf.CalcNormal(out n);
			// A computed normal shorter than 0.5 is taken as a surface with no area.
			if (n.Magnitude < 0.5)
			{
				Add(Severity.Error, name + " has no area", sc, sf);
				return false;
			}
			// Planarity is measured against the freshly computed normal, not the stored one. A
			// failure is only a warning, and the surface still counts as usable.
			double d = n * surf.vertices[0].v;
			foreach (Vertex v in surf.vertices)
			{
				if (Math.Abs(n * v.v - d) > Epsilon * 10)
				{
					Add(Severity.Warning, name + " is not planar", sc, sf);
					break;
				}
			}
			if (surf.texvertices.Count != surf.vertices.Count)
				Add(Severity.Error, name + " has " + surf.texvertices.Count + " texture vertices for " + surf.vertices.Count + " vertices", sc, sf);
			// Without an adjoin the surface is a wall: a hidden one leaves a hole, and a drawn one
			// needs a material.
			if (surf.adjoin == null)
			{
				if (surf.geo == Surface.GeoModeType.NotRendered)
					Add(Severity.Warning, name + " is not drawn and has no adjoin (a hole in the level)", sc, sf);
				if (string.IsNullOrEmpty(surf.material) && surf.geo != Surface.GeoModeType.NotRendered)
					Add(Severity.Warning, name + " has no material", sc, sf);
				return true;
			}
			JKSurface adj = surf.adjoin;
			// The far surface must sit in a sector that is still in the level and still lists it;
			// otherwise the adjoin points at deleted geometry. The surface itself is still usable,
			// hence true.
			if (adj.sector == null || !level.sectors.Contains(adj.sector) || !adj.sector.surfaces.Contains(adj))
			{
				Add(Severity.Error, name + " is adjoined to a surface that is not in the level", sc, sf);
				return true;
			}
			if (adj.sector == surf.sector)
				Add(Severity.Error, name + " is adjoined to its own sector", sc, sf);
			// Adjoins must point at each other, and the shapes are compared only when they do.
			if (adj.adjoin != surf)
				Add(Severity.Error, name + " is adjoined to sector " + adj.sector.num + " surface " + adj.num + ", which is not adjoined back", sc, sf);
			else if (!SameShape(surf, adj))
				Add(Severity.Error, name + " and its adjoin (sector " + adj.sector.num + " surface " + adj.num + ") do not have the same vertices", sc, sf);
			return true;
		}

		/// <summary>True when two surfaces have their vertices at the same places (in any order).</summary>
		static bool SameShape(JKSurface a, JKSurface b)
		{
			// Each vertex of a needs some vertex of b within 10·Epsilon; this is a nested scan
			// over both lists.
			if (a.vertices.Count != b.vertices.Count)
				return false;
			foreach (Vertex v in a.vertices)
			{
				bool found = false;
				foreach (Vertex w in b.vertices)
					if ((v.v - w.v).Magnitude < Epsilon * 10)
					{
						found = true;
						break;
					}
				if (!found)
					return false;
			}
			return true;
		}

		static Box3 Bounds(JKSector sec)
		{
			Box3 bb = Box3.Expandable;
			foreach (JKVertex v in sec.vertices)
				bb.Expand(v.v);
			return bb;
		}

		/// <summary>Sectors one of whose vertices or whose centre lies inside another sector.</summary>
		void CheckOverlaps(JKLevel level)
		{
			// Each box is computed once rather than once per pair, and j starts at i + 1 so each
			// pair is tested once.
			var boxes = new Box3[level.sectors.Count];
			for (int i = 0; i < boxes.Length; i++)
				boxes[i] = Bounds(level.sectors[i]);
			for (int i = 0; i < level.sectors.Count; i++)
			{
				for (int j = i + 1; j < level.sectors.Count; j++)
				{
					Box3 a = boxes[i], b = boxes[j];
					// Boxes separated on any axis, or touching within Epsilon, are skipped.
					// Neighbours sharing a wall touch like this, so only boxes that truly
					// intersect reach the test below, which checks each sector's centre against
					// the other sector.
					if (a.Right <= b.Left + Epsilon || b.Right <= a.Left + Epsilon || a.Front <= b.Back + Epsilon || b.Front <= a.Back + Epsilon || a.Top <= b.Bottom + Epsilon || b.Top <= a.Bottom + Epsilon)
						continue;
					if (StrictlyInside(level.sectors[j], Utils.FindCenter(level.sectors[i])) || StrictlyInside(level.sectors[i], Utils.FindCenter(level.sectors[j])))
						Add(Severity.Warning, "Sectors " + i + " and " + j + " overlap", i);
				}
			}
		}

		/// <summary>
		/// p counts as inside only when it is more than 10·Epsilon on the inner side of every
		/// surface, so a point on a shared wall is not inside. A degenerate sector never contains
		/// anything.
		/// </summary>
		static bool StrictlyInside(JKSector sec, Vec3 p)
		{
			if (sec.surfaces.Count < 4)
				return false;
			foreach (JKSurface surf in sec.surfaces)
			{
				if (surf.vertices.Count < 3)
					return false;
				if (surf.normal * (p - surf.vertices[0].v) <= Epsilon * 10)
					return false;
			}
			return true;
		}

		void CheckThing(JKLevel level, int th)
		{
			JKThing thing = level.things[th];
			string name = "Thing " + th + " (" + thing.name + ")";
			// The sector found from the position outranks the stored one: outside every sector is
			// an error, and a missing or wrong stored sector is a warning.
			int sc = Utils.SectorAt(level, thing.pos);
			if (sc == -1)
				Add(Severity.Error, name + " is outside every sector", th: th);
			else if (thing.sec == null || !level.sectors.Contains(thing.sec))
				Add(Severity.Warning, name + " has no sector; it is in sector " + sc, th: th);
			else if (!Utils.IsInSector(thing.sec, thing.pos))
				Add(Severity.Warning, name + " is not in its sector " + thing.sec.num + " but in sector " + sc, th: th);
			// Skipped when no templates are loaded, since every thing would then be reported.
			if (Templates.All.Count > 0 && Templates.IndexOfName(thing.name) == -1)
				Add(Severity.Error, name + " has a template that does not exist", th: th);
		}

		void CheckCog(JKLevel level, int c)
		{
			JKCOG cog = level.cogs[c];
			foreach (COGValue v in cog.vals)
			{
				// Local values are skipped. Of the rest, only sector, surface and thing values
				// whose object has that type are checked.
				if (v.local)
					continue;
				switch (v.cogType)
				{
				case COGType.Sector:
					if (v.obj is JKSector && !level.sectors.Contains((JKSector)v.obj))
						Add(Severity.Error, "Cog " + c + " (" + cog.name + ") value " + v.name + " names a deleted sector", cog: c);
					break;
				case COGType.Surface:
					// A surface counts as deleted when its sector is null or no longer in the
					// level.
					if (v.obj is JKSurface && (((JKSurface)v.obj).sector == null || !level.sectors.Contains(((JKSurface)v.obj).sector)))
						Add(Severity.Error, "Cog " + c + " (" + cog.name + ") value " + v.name + " names a deleted surface", cog: c);
					break;
				case COGType.Thing:
					if (v.obj is JKThing && !level.things.Contains((JKThing)v.obj))
						Add(Severity.Error, "Cog " + c + " (" + cog.name + ") value " + v.name + " names a deleted thing", cog: c);
					break;
				}
			}
		}

		/// <summary>
		/// The resources the level uses (materials, colormaps, templates and the files they name,
		/// cogs, sounds), each looked for where the game and the editor find them.
		/// </summary>
		public void CheckResources()
		{
			Problems.Clear();
			JKLevel level = Level;
			// The used-resource list is filled by running the JKL save into a discarded
			// MemoryStream. If that throws, the error is listed and the check goes on with
			// whatever the list holds.
			var ulm = new JKLevel.ClassSaveToJKL.UsedListMatrix(false);
			try
			{
				using (var sw = new StreamWriter(new MemoryStream()))
					new JKLevel.ClassSaveToJKL(level, sw).Save(false, true, ulm);
				ulm.Finish(true);
			}
			catch (Exception ex)
			{
				Add(Severity.Error, "Can't list the resources: " + ex.Message);
			}
			// IndexOf gives the thing's position for Go to.
			foreach (JKThing th in level.things)
				if (Templates.All.Count > 0 && Templates.IndexOfName(th.name) == -1)
					Add(Severity.Error, "Template " + th.name + " does not exist", th: level.things.IndexOf(th));
			// The lookups below would each report a missing file in the messages as well.
			bool warnings = GlobalVars.ShowWarnings;
			// Restored in finally so a failing lookup can't leave warnings switched off.
			GlobalVars.ShowWarnings = false;
			try
			{
				foreach (string f in ulm.files)
				{
					if (!ResourceExists(f))
						Add(Severity.Error, "Resource " + f + " can't be found", FirstUser(level, f));
				}
			}
			finally
			{
				GlobalVars.ShowWarnings = warnings;
			}
			ShowResults("resources (" + ulm.files.Count + " files)");
		}

		/// <summary>The sector of the first surface using a material, for Go to; -1 otherwise.</summary>
		static int FirstUser(JKLevel level, string file)
		{
			// Sectors are searched in order, with a sector's colormap checked before its surfaces,
			// ignoring case. Files of other kinds get -1, so Go to does nothing for them.
			for (int i = 0; i < level.sectors.Count; i++)
			{
				if (file.Equals(level.sectors[i].colormap, StringComparison.InvariantCultureIgnoreCase))
					return i;
				foreach (JKSurface s in level.sectors[i].surfaces)
					if (file.Equals(s.material, StringComparison.InvariantCultureIgnoreCase))
						return i;
			}
			return -1;
		}

		static bool ResourceExists(string name)
		{
			try
			{
				// A file counts as found when OpenGameFile returns one; any exception counts as
				// missing. The file is disposed after the test.
				using (BaseFile f = FileOperations.OpenGameFile(name))
					return f != null;
			}
			catch (Exception)
			{
				return false;
			}
		}

		void ShowResults(string what)
		{
			LBProblems.BeginUpdate();
			LBProblems.Items.Clear();
			foreach (Problem p in Problems)
				LBProblems.Items.Add(p);
			LBProblems.EndUpdate();
			// There are only two severities, so warnings are the total minus the errors.
			int errors = Problems.FindAll(p => p.Severity == Severity.Error).Count;
			LBSummary.Text = "Checked " + what + ": " + errors + " errors, " + (Problems.Count - errors) + " warnings";
			NedMain ned = GlobalVars.NedMain;
			if (ned != null)
				ned.tabControl3.SelectedTab = ned.tabConsistencyCheck;
			// The summary goes to the messages too: as Info when nothing was found, otherwise as a
			// Warning.
			Utils.PanMessage(Problems.Count == 0 ? Utils.MessageType.Info : Utils.MessageType.Warning, LBSummary.Text);
		}

		/// <summary>Selects the object of a finding in the map.</summary>
		public void GoTo(Problem p)
		{
			NedMain ned = GlobalVars.NedMain;
			if (ned == null || p == null)
				return;
			// The indexes come from the last check; each is range-checked against the current
			// level, since objects may have been deleted since then.
			if (p.Thing >= 0 && p.Thing < Level.things.Count)
				ned.GotoTH(p.Thing);
			else if (p.Sector >= 0 && p.Sector < Level.sectors.Count && p.Surface >= 0 && p.Surface < Level.sectors[p.Sector].surfaces.Count)
				ned.GotoSF(p.Sector, p.Surface);
			else if (p.Sector >= 0 && p.Sector < Level.sectors.Count)
				ned.GotoSC(p.Sector);
			else if (p.Light >= 0 && p.Light < Level.lights.Count)
			{
				ned.SetCurLT(p.Light);
				ned.SetMapMode(NedMain.MapMode.Light);
				ned.CenterViewOnObject(false);
			}
			else if (p.Cog >= 0 && GlobalVars.CogForm != null)
			{
				ned.tabControl3.SelectedTab = ned.tabCogs;
				GlobalVars.CogForm.GotoCOG(p.Cog);
			}
		}

		/// <summary>
		/// The Go to button takes the same path; with no selection, GoTo gets null and returns.
		/// </summary>
		void LBProblems_DoubleClick(object sender, EventArgs e)
		{
			GoTo(LBProblems.SelectedItem as Problem);
		}

		void InitializeComponent()
		{
			LBProblems = new ListBox();
			BNCheck = new Button();
			BNResources = new Button();
			BNGoto = new Button();
			LBSummary = new Label();
			SuspendLayout();
			BNCheck.Text = "Check level";
			BNCheck.Location = new Point(3, 3);
			BNCheck.Size = new Size(90, 23);
			BNCheck.Click += (s, e) => Check();
			BNResources.Text = "Check resources";
			BNResources.Location = new Point(97, 3);
			BNResources.Size = new Size(110, 23);
			BNResources.Click += (s, e) => CheckResources();
			BNGoto.Text = "Go to";
			BNGoto.Location = new Point(211, 3);
			BNGoto.Size = new Size(60, 23);
			BNGoto.Click += (s, e) => GoTo(LBProblems.SelectedItem as Problem);
			LBSummary.Location = new Point(277, 8);
			LBSummary.Size = new Size(300, 18);
			LBSummary.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			LBProblems.Name = "LBProblems";
			LBProblems.Location = new Point(3, 30);
			LBProblems.Size = new Size(417, 118);
			LBProblems.IntegralHeight = false;
			LBProblems.HorizontalScrollbar = true;
			LBProblems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			LBProblems.DoubleClick += LBProblems_DoubleClick;
			Controls.Add(BNCheck);
			Controls.Add(BNResources);
			Controls.Add(BNGoto);
			Controls.Add(LBSummary);
			Controls.Add(LBProblems);
			Name = "ConsistencyChecker";
			Size = new Size(423, 152);
			ResumeLayout(false);
		}
	}
}
