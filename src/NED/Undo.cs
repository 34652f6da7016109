using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvilio.NED
{
	/// <summary>
	/// The editor's undo buffer: each record (StartUndoRec) groups the snapshots of the sectors,
	/// things, lights and hierarchy nodes an edit changes, and ApplyUndo restores the last record.
	/// A snapshot is taken before the object changes, once per object and record (a drag calls
	/// the Save methods on every mouse move); restoring puts the same objects back, so adjoins and
	/// cog references between them stay valid. Records are restored last entry first, so deleted
	/// objects go back to their places.
	/// </summary>
	public static class Undo
	{
		public enum Change { Added, Changed, Deleted }
		public enum SectorChange { Geo, Val, Both }

		/// <summary>The oldest records are dropped beyond this many.</summary>
		public const int MaxRecords = 100;

		abstract class Entry
		{
			public object obj;
			public Change change;
			public JKLevel level;
			public abstract void Restore();
			public virtual void Notify(NedMain ned) { }

			/// <summary>Removes (Added) or puts back (Deleted) the object in its list; false when the state needs no restoring.</summary>
			protected bool Place<T>(List<T> list, T item, int index)
			{
				if (change == Change.Added)
				{
					list.Remove(item);
					return false;
				}
				if (change == Change.Deleted && !list.Contains(item))
					list.Insert(Math.Max(0, Math.Min(index, list.Count)), item);
				return true;
			}
		}

		class Record
		{
			public string name;
			public List<Entry> entries = new List<Entry>();
		}

		static readonly List<Record> records = new List<Record>();

		/// <summary>The number of records that can be undone.</summary>
		public static int Count
		{
			get { return records.Count(r => r.entries.Count > 0); }
		}

		/// <summary>Opens a record; an empty record on top is reused rather than kept.</summary>
		public static void StartUndoRec(string name)
		{
			if (!GlobalVars.UndoEnabled)
				return;
			if (records.Count > 0 && records[records.Count - 1].entries.Count == 0)
			{
				records[records.Count - 1].name = name;
				return;
			}
			records.Add(new Record { name = name });
			if (records.Count > MaxRecords)
				records.RemoveAt(0);
		}

		/// <summary>
		/// Adds the entry made by make to the open record, unless the object has one already:
		/// a change after any snapshot of the same object adds nothing, as does a repeat.
		/// </summary>
		static void Save(object obj, Change change, Func<Entry> make)
		{
			if (!GlobalVars.UndoEnabled || obj == null)
				return;
			if (records.Count == 0)
				StartUndoRec("Edit");
			Record r = records[records.Count - 1];
			if (r.entries.Any(e => e.obj == obj && (change == Change.Changed || e.change == change)))
				return;
			Entry n = make();
			n.obj = obj;
			n.change = change;
			r.entries.Add(n);
		}

		/// <summary>Snapshot of the whole sector (values and geometry, whatever what says) before it changes.</summary>
		public static void SaveSecUndo(JKSector sec, Change change, SectorChange what)
		{
			Save(sec, change, () => new SectorEntry(sec, change));
		}

		public static void SaveThingUndo(JKThing thing, Change change)
		{
			Save(thing, change, () => new ThingEntry(thing));
		}

		/// <summary>A light of the editor's level (GlobalVars.Level).</summary>
		public static void SaveLightUndo(JedLight light, Change change)
		{
			SaveLightUndo(GlobalVars.Level, light, change);
		}

		internal static void SaveLightUndo(JKLevel level, JedLight light, Change change)
		{
			Save(light, change, () => new LightEntry(level, light));
		}

		/// <summary>A hierarchy node of the editor's level (GlobalVars.Level).</summary>
		public static void SaveNodeUndo(JKModel.HNode node, Change change)
		{
			Save(node, change, () => new NodeEntry(GlobalVars.Level.hnodes, node));
		}

		internal static void SaveCogUndo(JKLevel level, JKCOG cog, Change change)
		{
			Save(cog, change, () => new CogEntry(level, cog));
		}

		/// <summary>The object a cog value refers to, before the value is pointed elsewhere.</summary>
		internal static void SaveCogRefUndo(COGValue val)
		{
			Save(val, Change.Changed, () => new CogRefEntry(val));
		}

		public static void ClearUndoBuffer()
		{
			records.Clear();
		}

		/// <summary>Forgets the hierarchy node snapshots (the node list was replaced).</summary>
		public static void ClearNodesUndo()
		{
			foreach (Record r in records)
				r.entries.RemoveAll(e => e is NodeEntry);
		}

		/// <summary>Restores the last record and drops it; the editor's views are refreshed.</summary>
		public static void ApplyUndo()
		{
			while (records.Count > 0 && records[records.Count - 1].entries.Count == 0)
				records.RemoveAt(records.Count - 1);
			if (records.Count == 0)
			{
				Utils.PanMessage(Utils.MessageType.Info, "Nothing to undo");
				return;
			}
			Record rec = records[records.Count - 1];
			records.RemoveAt(records.Count - 1);
			for (int i = rec.entries.Count - 1; i >= 0; i--)
				rec.entries[i].Restore();
			foreach (JKLevel level in rec.entries.Select(e => e.level).Where(l => l != null).Distinct())
			{
				level.RenumSecs();
				level.RenumThings();
				foreach (JKSector sec in level.sectors)
					sec.Renumber();
			}
			NedMain ned = GlobalVars.NedMain;
			if (ned != null)
			{
				foreach (Entry e in rec.entries)
					e.Notify(ned);
				if (rec.entries.Any(e => e is CogEntry || e is CogRefEntry))
					GlobalVars.CogForm?.RefreshList();
				if (rec.entries.Any(e => e is NodeEntry))
					GlobalVars.UrqForm.Reload();
			}
			Utils.PanMessage(Utils.MessageType.Info, "Undone: " + rec.name);
		}

		class SurfaceState
		{
			JKSurface surf, adjoin;
			Vertex[] vertices;
			TexVertex[] texvertices;
			Vec3[] vertNormals;
			Adjoin.Flag adjoinFlags;
			string material;
			Surface.Flag surfaceFlags;
			Surface.FaceFlag faceFlags;
			Surface.GeoModeType geo;
			Surface.LightModeType light;
			Surface.TextureModeType tex;
			double extraLight;
			int mark, nadj, nmat, d3did;
			Vec2 texScale;
			Vec3 normal;

			public SurfaceState(JKSurface s)
			{
				surf = s;
				adjoin = s.adjoin;
				vertices = s.vertices.ToArray();
				texvertices = s.texvertices.Select(tv => { TexVertex c = new TexVertex(); c.Assign(tv); return c; }).ToArray();
				vertNormals = s.vertNormals.ToArray();
				adjoinFlags = s.adjoinFlags;
				material = s.material;
				surfaceFlags = s.surfaceFlags;
				faceFlags = s.faceFlags;
				geo = s.geo;
				light = s.light;
				tex = s.tex;
				extraLight = s.extraLight;
				mark = s.mark;
				nadj = s.nadj;
				nmat = s.nmat;
				d3did = s.d3did;
				texScale = s.texScale;
				normal = s.normal;
			}

			public JKSurface Apply(JKSector sec)
			{
				surf.sector = sec;
				surf.adjoin = adjoin;
				surf.vertices.Clear();
				surf.vertices.AddRange(vertices);
				surf.texvertices.Clear();
				surf.texvertices.AddRange(texvertices);
				surf.vertNormals.Clear();
				surf.vertNormals.AddRange(vertNormals);
				surf.adjoinFlags = adjoinFlags;
				surf.material = material;
				surf.surfaceFlags = surfaceFlags;
				surf.faceFlags = faceFlags;
				if (surf.geo != geo)
					surf.SetGeo("Undo", geo);
				surf.light = light;
				surf.tex = tex;
				surf.extraLight = extraLight;
				surf.mark = mark;
				surf.nadj = nadj;
				surf.nmat = nmat;
				surf.d3did = d3did;
				surf.texScale = texScale;
				surf.normal = normal;
				return surf;
			}
		}

		class SectorEntry : Entry
		{
			JKSector sec, values;
			int index, mark;
			JKVertex[] vertices;
			Vec3[] positions;
			SurfaceState[] surfaces;

			public SectorEntry(JKSector _sec, Change change)
			{
				sec = _sec;
				level = sec.level;
				index = level.sectors.IndexOf(sec);
				if (change == Change.Added)
					return;
				values = new JKSector(level);
				values.Assign(sec);
				mark = sec.mark;
				vertices = sec.vertices.ToArray();
				positions = vertices.Select(v => v.v).ToArray();
				surfaces = sec.surfaces.Select(s => new SurfaceState(s)).ToArray();
			}

			public override void Restore()
			{
				if (!Place(level.sectors, sec, index))
					return;
				sec.Assign(values);
				sec.mark = mark;
				sec.vertices.Clear();
				for (int i = 0; i < vertices.Length; i++)
				{
					vertices[i].v = positions[i];
					sec.vertices.Add(vertices[i]);
				}
				sec.surfaces.Clear();
				foreach (SurfaceState s in surfaces)
					sec.surfaces.Add(s.Apply(sec));
				sec.Renumber();
			}

			public override void Notify(NedMain ned)
			{
				if (change == Change.Added)
					ned.SectorDeleted(sec);
				else if (change == Change.Deleted)
					ned.SectorAdded(sec);
				else
					ned.SectorChanged(sec, true);
			}
		}

		class ThingEntry : Entry
		{
			JKThing thing;
			int index, layer;
			string name;
			Vec3 pos;
			Orient orient;
			JKSector sec;
			JKModel model;
			Box3 box;
			bool dynamicLight;
			TemplateValue[] vals;

			public ThingEntry(JKThing _thing)
			{
				thing = _thing;
				level = thing.level;
				index = level == null ? -1 : level.things.IndexOf(thing);
				name = thing.name;
				pos = thing.pos;
				orient = thing.orient;
				layer = thing.layer;
				sec = thing.sec;
				model = thing.model;
				box = thing.box;
				dynamicLight = thing.NEDDynamicLight;
				vals = thing.vals.Select(v => { TemplateValue c = new TemplateValue(); c.Assign(v); return c; }).ToArray();
			}

			public override void Restore()
			{
				if (level != null && !Place(level.things, thing, index))
					return;
				thing.name = name;
				thing.pos = pos;
				thing.orient = orient;
				thing.layer = layer;
				thing.sec = sec;
				thing.model = model;
				thing.box = box;
				thing.NEDDynamicLight = dynamicLight;
				thing.vals.Clear();
				thing.vals.AddRange(vals);
			}

			public override void Notify(NedMain ned)
			{
				if (change == Change.Added)
					ned.ThingDeleted(thing);
				else if (change == Change.Deleted)
					ned.ThingAdded(thing);
				else
					ned.ThingChanged(thing);
			}
		}

		class LightEntry : Entry
		{
			JedLight light, values = new JedLight();
			int index;

			public LightEntry(JKLevel _level, JedLight _light)
			{
				level = _level;
				light = _light;
				index = level.lights.IndexOf(light);
				values.Assign(light);
				values.Pos = light.Pos;
				values.flags = light.flags;
				values.rgbrange = light.rgbrange;
				values.mark = light.mark;
			}

			public override void Restore()
			{
				if (!Place(level.lights, light, index))
					return;
				light.Assign(values);
				light.Pos = values.Pos;
				light.flags = values.flags;
				light.rgbrange = values.rgbrange;
				light.mark = values.mark;
			}

			public override void Notify(NedMain ned)
			{
				ned.LevelChanged(true);
			}
		}

		class NodeEntry : Entry
		{
			JKModel.HNodes list;
			JKModel.HNode node, values = new JKModel.HNode();
			int index;

			public NodeEntry(JKModel.HNodes _list, JKModel.HNode _node)
			{
				list = _list;
				node = _node;
				index = list.IndexOf(node);
				values.Assign(node);
			}

			public override void Restore()
			{
				if (Place(list, node, index))
					node.Assign(values);
			}
		}

		class CogEntry : Entry
		{
			JKCOG cog;
			int index;

			public CogEntry(JKLevel _level, JKCOG _cog)
			{
				level = _level;
				cog = _cog;
				index = level.cogs.IndexOf(cog);
			}

			public override void Restore()
			{
				Place(level.cogs, cog, index);
			}
		}

		class CogRefEntry : Entry
		{
			COGValue val;
			object target;

			public CogRefEntry(COGValue _val)
			{
				val = _val;
				target = val.obj;
			}

			public override void Restore()
			{
				val.obj = target;
			}
		}
	}
}
