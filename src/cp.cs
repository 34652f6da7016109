/*
 * Bridges the level's sector and adjoin data to a native visibility library and uses ray probes
 * around the listener to pick an audio reverb preset. The static class cp must load a level before
 * Update or Solve are called. Load sends adjoin geometry in sector-then-adjoin order, and Update
 * later sends per-adjoin flags in that same order. Each Process call on EnvironmentDetector runs a
 * fixed pipeline: cast a few rays, refilter all of them, group their materials, measure the room,
 * then choose the reverb. The debug methods only read the state that pipeline leaves behind.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection.Emit;
using System.Linq;

namespace Valvilio
	{
	/// <summary>
	/// Thin wrapper over the native visibility library; callers are expected to call Init once,
	/// then Load per level, then Update and Solve, and Close before the next Load.
	/// </summary>
	public static class cp
		{
		[DllImport("cp.dll")]
		public static extern void Init();

		[DllImport("cp.dll")]
		public static extern void Shutdown();

		[DllImport("cp.dll")]
		static extern void LoadLevel(IntPtr pBuf, int nLen);

		[DllImport("cp.dll")]
		static extern void ShutdownLevel();

		[DllImport("cp.dll")]
		static extern void Update(IntPtr pflags);

		[DllImport("cp.dll")]
		static extern bool Solve(IntPtr d, Int32 numPolyVerts, IntPtr pViewPoly, Int32 sectorId, IntPtr pVisibleSectors, out Int32 numVisibleSectors);

		/// <summary>
		/// Marshals the camera and a 2D view polygon to the native solver and turns the returned
		/// sector IDs into Sector objects from Game.Level. The out array is built from
		/// numVisibleSectors whether or not the call succeeded.
		/// </summary>
		public static unsafe bool Solve(Camera cam, Poly2 viewPoly, Sector sec, out Sector[] sectors)
			{
			int numViewPoints = viewPoly.Count;
			// View points are written as packed x,y pairs: point i goes to slots 2i and 2i+1.
			float* pViewPoly = stackalloc float[numViewPoints * 3];
			for (int i = 0; i < numViewPoints; i++)
				{
				pViewPoly[i * 2] = (float)viewPoly[i].x;
				pViewPoly[i * 2 + 1] = (float)viewPoly[i].y;
				}
			// Camera block of 39 floats: position (3), four frustum planes as normal plus d (4 x 4
			// = 16), the 16-entry final matrix, then viewport left, bottom, width and height (4).
			// The native side reads it by offset, so the order below must not change.
			float* pcam = stackalloc float[(3 + (4 * 4) + 16 + 4)];
			*(pcam + 0) = (float)cam.Position.x;
			*(pcam + 1) = (float)cam.Position.y;
			*(pcam + 2) = (float)cam.Position.z;
			*(pcam + 3) = (float)cam.LeftPlane.n.x;
			*(pcam + 4) = (float)cam.LeftPlane.n.y;
			*(pcam + 5) = (float)cam.LeftPlane.n.z;
			*(pcam + 6) = (float)cam.LeftPlane.d;
			*(pcam + 7) = (float)cam.RightPlane.n.x;
			*(pcam + 8) = (float)cam.RightPlane.n.y;
			*(pcam + 9) = (float)cam.RightPlane.n.z;
			*(pcam + 10) = (float)cam.RightPlane.d;
			*(pcam + 11) = (float)cam.TopPlane.n.x;
			*(pcam + 12) = (float)cam.TopPlane.n.y;
			*(pcam + 13) = (float)cam.TopPlane.n.z;
			*(pcam + 14) = (float)cam.TopPlane.d;
			*(pcam + 15) = (float)cam.BottomPlane.n.x;
			*(pcam + 16) = (float)cam.BottomPlane.n.y;
			*(pcam + 17) = (float)cam.BottomPlane.n.z;
			*(pcam + 18) = (float)cam.BottomPlane.d;
			// Matrix entries occupy slots 19 to 34, right after the bottom plane's d at slot 18.
			for (int i = 0; i < 16; i++)
				{
				*(pcam + 19 + i) = (float)cam.FinalMatrix[i];
				}
			*(pcam + 19 + 16 + 0) = (float)cam.ViewportLeft;
			*(pcam + 19 + 16 + 1) = (float)cam.ViewportBottom;
			*(pcam + 19 + 16 + 2) = (float)cam.ViewportWidth;
			*(pcam + 19 + 16 + 3) = (float)cam.ViewportHeight;
			// Receives sector IDs written by the native call; only the first numVisibleSectors
			// entries are read back.
			int[] visible_sectors_temp = new int[4096];
			Int32 numVisibleSectors;
			bool success = false;
			fixed (int* psectors = visible_sectors_temp)
				{
				success = Solve((IntPtr)pcam, numViewPoints, (IntPtr)pViewPoly, sec.ID, (IntPtr)psectors, out numVisibleSectors);
				}
			sectors = new Sector[numVisibleSectors];
			for (int i = 0; i < numVisibleSectors; i++)
				{
				// IDs index Game.Level.Sectors directly, so the native side must have been loaded
				// from the same level's sector order.
				sectors[i] = Game.Level.Sectors[visible_sectors_temp[i]];
				}
			return success;
			}

		/// <summary>
		/// Serializes every sector's precached adjoins into one in-memory buffer and hands it to
		/// the native LoadLevel.
		/// </summary>
		public static unsafe void Load(JKL jkl)
			{
			using (var strm = new MemoryStream())
				{
				ZipUtil zip = new ZipUtil_Stream(strm);

				// Layout: sector count, then per sector an adjoin count, and per adjoin normal,
				// vertex, polygon point count, points and the mirror sector's ID.
				zip.WriteInt(jkl.Sectors.Count);
				for (int i = 0; i < jkl.Sectors.Count; i++)
					{
					var pa = jkl.Sectors[i].PrecachedAdjoins;
					zip.WriteInt(pa.Length);
					foreach (var a in pa)
						{
						zip.WriteFloat((float)a.Normal.x);
						zip.WriteFloat((float)a.Normal.y);
						zip.WriteFloat((float)a.Normal.z);
						zip.WriteFloat((float)a.Vertex.x);
						zip.WriteFloat((float)a.Vertex.y);
						zip.WriteFloat((float)a.Vertex.z);
						zip.WriteInt(a.Polygon.Count);
						foreach (var p in a.Polygon)
							{
							zip.WriteFloat((float)p.x);
							zip.WriteFloat((float)p.y);
							zip.WriteFloat((float)p.z);
							}
						zip.WriteInt(a.MirrorSector.ID);
						}
					}
				// The writer is closed before the stream's bytes are copied out.
				zip.Close();

				// GetBuffer returns the stream's backing array, which can be longer than the
				// written data, so exactly Length bytes are copied into a right-sized array.
				byte[] buf = new byte[strm.Length];
				Array.Copy(strm.GetBuffer(), buf, buf.Length);
				fixed (byte* pbuf = buf)
					{
					LoadLevel((IntPtr)pbuf, buf.Length);
					}
				}
			}

		/// <summary>
		/// Sends one flag word per adjoin, walked in the same sector-then-adjoin order as Load. No
		/// count is passed, so the array must line up one-to-one with the adjoins Load sent.
		/// </summary>
		public static unsafe void Update(JKL jkl)
			{
			List<UInt32> flags = new List<UInt32>();
			foreach (Sector s in jkl.Sectors)
				{
				foreach (var ai in s.PrecachedAdjoins)
					{
					flags.Add((uint)ai.Adjoin.Flags);
					}
				}
			fixed (UInt32* pflags = flags.ToArray())
				{
				Update((IntPtr)pflags);
				}
			}

		/// <summary>
		/// Releases only the loaded level; Shutdown is a separate call.
		/// </summary>
		public static void Close()
			{
			ShutdownLevel();
			}
		}
	
	/// <summary>
	/// Estimates the listener's surroundings from a rolling set of ray probes and maps size, shape
	/// and dominant material to an FMOD reverb preset.
	/// </summary>
	public class EnvironmentDetector
		{
		/// <summary>
		/// One ray result: where it started and hit, its distance from the current position,
		/// whether it hit sky, and its material.
		/// </summary>
		private class ProbeEntry
			{
			public readonly RayOriginEntry origin;
			public NED.MaterialAttributeEditor.MatAttributes MaterialAttributes;
			public Vec3 StartPoint;
			public Vec3 HitPoint;
			public double Distance;
			public bool Sky;
			public ProbeEntry(RayOriginEntry _origin)
				{
				origin = _origin;
				}
			}
		private class RayOriginEntry
			{
			public readonly double Pitch;
			public readonly double Yaw;
			public RayOriginEntry(double _Pitch, double _Yaw)
				{
				Pitch = _Pitch;
				Yaw = _Yaw;
				}
			}
		/// <summary>
		/// Groups filtered probes that share the same material attributes object.
		/// </summary>
		private class MaterialClassEntry
			{
			public readonly NED.MaterialAttributeEditor.MatAttributes Attributes;
			public List<ProbeEntry> Probes = new List<ProbeEntry>();
			public MaterialClassEntry(NED.MaterialAttributeEditor.MatAttributes _Attributes)
				{
				Attributes = _Attributes;
				}
			}

		public readonly JKL jkl;

		public Sector sector;
		public Vec3 pos;
		public Thing thing;

		const double startPitch = -90.0;
		const double endPitch = 90.0;
		const double pitchIncrement = 12.0;
		const uint GL_COLOR_BUFFER_BIT = 0x4000;
		
		private static RayOriginEntry[] _RayOrigins = null;
		/// <summary>
		/// Built once and shared by all instances: pitch rings from -90 to 90 in 12 degree steps
		/// (16 rings), with fewer yaw samples toward the poles. Rings within 10 degrees of level
		/// get 25 rays, under 45 get 8, under 70 get 3, and the poles get a single ray each.
		/// </summary>
		private static RayOriginEntry[] RayOrigins
			{
			get
				{
				if (_RayOrigins == null)
					{
					List<RayOriginEntry> ros = new List<RayOriginEntry>();
					for (double pitch = startPitch; pitch <= endPitch; pitch += pitchIncrement)
						{
						double numrays;
						double absp = Math.Abs(pitch);
						if (absp < 10)
							{
							numrays = 25;
							}
						else if (absp < 45)
							{
							numrays = 8;
							}
						else if (absp < 70)
							{
							numrays = 3;
							}
						else
							{
							numrays = 1;
							}
						// Yaw step is 360/numrays, so for 8 rays the yaws are 0, 45, ... 315, and
						// a single-ray ring only casts at yaw 0.
						for (double yaw = 0; yaw < 360; yaw += 360 / numrays)
							{
							ros.Add(new RayOriginEntry(pitch, yaw));
							}
						}
					_RayOrigins = ros.ToArray();
					}
				return _RayOrigins;
				}
			}
		int numProbesThisTime = 0;
		int totalMaterialClassEntries = 0;

		List<ProbeEntry> unfilteredprobes = new List<ProbeEntry>();
		List<ProbeEntry> filteredprobes = new List<ProbeEntry>();
		List<MaterialClassEntry> materialClasses = new List<MaterialClassEntry>();
		Box2 horbox;
		List<Vec2> horizontalPoints;
		Poly2 horhull;
		Poly2 horoobb;
		double horZOffset;
		Box2 floorbox;
		List<Vec2> floorPoints;
		Poly2 floorhull;
		Poly2 flooroobb;
		double floorZOffset;
		Box2 ceilbox;
		List<Vec2> ceilPoints;
		Poly2 ceilhull;
		Poly2 ceiloobb;
		double ceilZOffset;
		double hallWidth;
		double hallLength;
		double hallHeight;
		double skyAmount;

		/// <summary>
		/// Older probes were cast from earlier positions, so every distance is measured again
		/// against the current pos before filtering.
		/// </summary>
		void RecalculateProbeDistances()
			{
			foreach (var p in unfilteredprobes)
				{
				if (p == null)
					{
					continue;
					}
				p.Distance = (p.HitPoint - pos).Magnitude;
				}
			}
		/// <summary>
		/// Casts a time-scaled batch of rays, each replacing the probe stored at its ray-origin
		/// slot, so the whole sphere is refreshed over several frames.
		/// </summary>
		void ProbeEnvironment(double dt)
			{
			if (thing == null)
				{
				return;
				}
			// Ten rays per 60 Hz frame, clamped to 1..10: dt of 1/60 gives 10, dt of 1/120 gives
			// 5, and a long frame still gives only 10.
			numProbesThisTime = Math.Max(1, Math.Min(10, (int)Math.Ceiling((dt / (1.0 / 60.0)) * 10)));
			for (int t = 0; t < numProbesThisTime; t++)
				{
				// While the list is still filling, the slot does not exist yet and the insert
				// below appends instead of replacing.
				if (curRayOrigin < unfilteredprobes.Count)
					{
					unfilteredprobes.RemoveAt(curRayOrigin);
					}
				var ro = RayOrigins[curRayOrigin];
				ProbeEntry p = null;
				Orient o = new Orient(ro.Pitch, ro.Yaw, 0);
				var cast = jkl.CastRay(thing.Sector, pos, o.Forward, false, false, false, false, true, true, false, true, true);
				if (cast != null)
					{
					p = new ProbeEntry(ro);
					p.StartPoint = cast.StartPoint;
					p.HitPoint = cast.IntersectionPoint;
					p.Sky = false;
					// Rays ending on Horizon or Ceiling flagged surfaces count as sky for
					// skyAmount.
					if (cast.Surface != null && (cast.Surface.Flags & (Surface.Flag.Horizon | Surface.Flag.Ceiling)) != 0)
						{
						p.Sky = true;
						}
					// Materials resolve from the hit surface, else metal for a metal-flagged
					// thing, else the "default" class; nothing is assigned when no materials
					// database exists.
					if (Audio.materialsDB != null)
						{
						if (cast.Surface != null)
							{
							p.MaterialAttributes = cast.Surface.MaterialAttributes;
							}
						else if (cast.Thing != null && (cast.Thing.Flags & Thing.Flag.Metal)!=0)
							{
							p.MaterialAttributes = Audio.materialsDB.GetClass("metal");
							}
						if (p.MaterialAttributes == null)
							{
							p.MaterialAttributes = Audio.materialsDB.GetClass("default");
							}
						}
					}
				// A null entry is stored when the ray hit nothing, keeping list index equal to
				// ray-origin index.
				unfilteredprobes.Insert(curRayOrigin, p);
				curRayOrigin = NED.Utils.NextIdx(curRayOrigin, RayOrigins.Length);
				}
			}
		/// <summary>
		/// Per pitch ring, keeps probes whose distance lies within one inter-third range of the
		/// middle third. For sorted distances 1,2,2,3,3,4,10,12 the values at indices 2 and 5 are 2
		/// and 4, so the range is 2 and only 0..6 is kept, dropping 10 and 12.
		/// </summary>
		void FilterProbes()
			{
			filteredprobes.Clear();
			// This loop repeats the RayOrigins pitch sequence, so the exact equality test on pitch
			// matches the stored values.
			for (double pitch = startPitch; pitch <= endPitch; pitch += pitchIncrement)
				{
				var probes = new List<EnvironmentDetector.ProbeEntry>();
				foreach (var p in unfilteredprobes)
					{
					if (p == null)
						{
						continue;
						}
					if (p.origin.Pitch == pitch)
						{
						probes.Add(p);
						}
					}
				// Rings with fewer than three probes are too small to judge outliers and pass
				// through unfiltered.
				if (probes.Count < 3)
					{
					filteredprobes.AddRange(probes);
					continue;
					}

				probes.Sort((ProbeEntry a, ProbeEntry b) =>
				{
					if (a.Distance > b.Distance)
						{
						return 1;
						}
					else if (a.Distance < b.Distance)
						{
						return -1;
						}
					return 0;
				});

				double median33 = probes[probes.Count / 3].Distance;
				double median66 = probes[(probes.Count * 2) / 3].Distance;
				var range = median66 - median33;
				var min = median33 - 1.0 * range;
				var max = median66 + 1.0 * range;
				foreach (var dp in probes)
					{
					if (dp.Distance < min || dp.Distance > max)
						{
						continue;
						}
					filteredprobes.Add(dp);
					}
				}
			}
		/// <summary>
		/// Groups filtered probes by reference equality of their attributes object, then orders
		/// classes by probe count, largest first. _DetermineReverb relies on this order.
		/// </summary>
		void DetermineMaterialClasses()
			{
			totalMaterialClassEntries = 0;
			materialClasses.Clear();
			foreach (var p in filteredprobes)
				{
				if (p.MaterialAttributes == null)
					{
					continue;
					}
				MaterialClassEntry e = null;
				foreach (var matclass in materialClasses)
					{
					if (matclass.Attributes == p.MaterialAttributes)
						{
						e = matclass;
						break;
						}
					}
				if (e == null)
					{
					e = new MaterialClassEntry(p.MaterialAttributes);
					materialClasses.Add(e);
					}
				e.Probes.Add(p);
				totalMaterialClassEntries++;
				}
			materialClasses.Sort((MaterialClassEntry a, MaterialClassEntry b) => 
			{
				return a.Probes.Count > b.Probes.Count ? -1 : a.Probes.Count < b.Probes.Count ? 1 : 0;
			});
			}
		/// <summary>
		/// Projects the hits of one pitch band onto the horizontal plane relative to pos and
		/// averages their height offset. Box starts as the axis-aligned bounds but is replaced by
		/// the oriented bounding box when the hull has at least four points.
		/// </summary>
		void AnalyzeProbeGeometry(double minPitch, double maxPitch, out double avgZOffset, out List<Vec2> points, out Box2 box, out Poly2 hull, out Poly2 oobb)
			{
			box = Box2.Expandable;
			points = new List<Vec2>();
			avgZOffset = 0.0;
			foreach (var p in filteredprobes)
				{
				if (p.origin.Pitch < minPitch || p.origin.Pitch > maxPitch)
					{
					continue;
					}
				Vec3 hpDiff = p.HitPoint - pos;
				avgZOffset += hpDiff.z;
				Vec2 v2 = hpDiff.XY;
				box.Expand(v2);
				points.Add(v2);
				}
			if (points.Count > 0)
				{
				avgZOffset /= (double)points.Count;
				}
			else
				{
				avgZOffset = 0.0;
				}
			hull = MathLib.ConvexHull(points);
			// Too few hull points leave box as the axis-aligned bounds and no oriented box.
			if (hull == null || hull.Count < 4)
				{
				oobb = null;
				return;
				}
			double rot;
			hull.CalculateOOBB(out box, out rot);
			oobb = box.Polygon.Transformed(Mat3.Rotation(rot));
			}
		/// <summary>
		/// Bands are floor (-90 to -10), walls (-10 to 35) and ceiling (35 to 90); since ring
		/// pitches are -90 plus multiples of 12, none lands on -10 or 35, so no ring falls into two
		/// bands.
		/// </summary>
		void DetermineRoomShape()
			{
			AnalyzeProbeGeometry(startPitch, -10.0, out floorZOffset, out floorPoints, out floorbox, out floorhull, out flooroobb);
			AnalyzeProbeGeometry(-10.0, 35.0, out horZOffset, out horizontalPoints, out horbox, out horhull, out horoobb);
			AnalyzeProbeGeometry(35.0, endPitch, out ceilZOffset, out ceilPoints, out ceilbox, out ceilhull, out ceiloobb);

			// Horizontal-band box gives hall size: shorter side is width, longer is length. Height
			// is the gap between mean ceiling and mean floor hit heights.
			hallWidth = Math.Min(horbox.Width, horbox.Height);
			hallLength = Math.Max(horbox.Width, horbox.Height);
			hallHeight = ceilZOffset - floorZOffset;
			}

		/// <summary>
		/// Index of the next ray origin to cast; Reset only rewinds it and keeps existing probes.
		/// </summary>
		int curRayOrigin = 0;
		public void Reset()
			{
			curRayOrigin = 0;
			}
		public FMOD.REVERB_PROPERTIES Reverb;
		public string AudioEnvironment;
		public EnvironmentDetector(JKL _jkl)
			{
			jkl = _jkl;
			}
		/// <summary>
		/// Picks a preset from room size, narrowness and dominant material. A script answering true
		/// to "queryenvironment" forces reverb off; underwater sectors always use the underwater
		/// preset.
		/// </summary>
		void _DetermineReverb(out FMOD.REVERB_PROPERTIES reverb, out string audioEnvironment)
			{
			if (Program.MainForm.autoexec != null && Program.MainForm.autoexec.HasMessage("queryenvironment"))
				{
				reverb = FMOD.PRESET.OFF();
				audioEnvironment = "Off";
				if (Program.MainForm.autoexec.Message("queryenvironment", thing, Flex.From(-1)).AsBool)
					{
               return;
               }
				}
			reverb = FMOD.PRESET.OFF();
			audioEnvironment = "Off";
			if ((sector.Flags & Sector.Flag.Underwater) != 0)
				{
				reverb = FMOD.PRESET.UNDERWATER();
				audioEnvironment = "Underwater";
				return;
				}

			// listener environment
			double narrowNess = MathLib.Clamp(hallLength / hallWidth / 4.0, 0.0, 1.0);
			// Worked example: width 2 and length 6 give narrowNess 6/2/4 = 0.75 and bigNess 12/15
			// = 0.8.
			double bigNess = MathLib.Clamp(hallWidth * hallLength / 15.0, 0.0, 1.0);
			audioEnvironment = "Size "+((int)(bigNess*100))+"% - Hall "+((int)(narrowNess*100))+"% - ";

			int littleness;
			if (bigNess < 0.15)
				{
				littleness = 0;
				}
			else if (bigNess < 0.55)
				{
				littleness = 1;
				}
			else
				{
				littleness = 2;
				}
			// wideness is 0 or 1. op is that value for small rooms, 2 for medium and 3 for large;
			// the example above gives littleness 2, so op is 3.
			int wideness = (int)Math.Round(narrowNess * 1.0);
			int op;
			if (littleness == 0)
			   {
			   op = wideness;
			   }
			else
				{
			   op = 1 + littleness;
			   }

			string raycastMaterial = "default";
			// Takes the most common material class whose name is one of the six known names; if
			// none match, "default" is kept.
			foreach (var mc in materialClasses)
				{
				bool gotit = false;
				foreach (var cmaterial in new [] { "wood", "fabric", "plastic", "metal", "stone", "default"})
					{
					if (mc.Attributes.Name.Equals(cmaterial, StringComparison.InvariantCultureIgnoreCase))
						{
						raycastMaterial = mc.Attributes.Name;
						gotit = true;
						break;
						}
					}
				if (gotit)
					{
					break;
					}
				}


			if (raycastMaterial.Equals("wood", StringComparison.InvariantCultureIgnoreCase) || raycastMaterial.Equals("fabric", StringComparison.InvariantCultureIgnoreCase) || raycastMaterial.Equals("plastic", StringComparison.InvariantCultureIgnoreCase))
				{
				switch (op)
					{
					case 0:
						reverb = FMOD.PRESET.PADDEDCELL();
						audioEnvironment += "Padded Cell";
						break;
					case 1:
						reverb = FMOD.PRESET.CARPETTEDHALLWAY();
						audioEnvironment += "Carpetted Hallway";
						break;
					case 2:
						reverb = FMOD.PRESET.LIVINGROOM();
						audioEnvironment += "Livingroom";
						break;
					case 3:
						reverb = FMOD.PRESET.FOREST();
						audioEnvironment += "Forest";
						break;
					}
				}
			if (raycastMaterial.Equals("metal", StringComparison.InvariantCultureIgnoreCase))
				{
				switch (op)
					{
					case 0:
						reverb = FMOD.PRESET.BATHROOM();
						audioEnvironment += "Bathroom";
						break;
					case 1:
						reverb = FMOD.PRESET.SEWERPIPE();
						audioEnvironment += "Sewer Pipe";
						break;
					case 2:
						reverb = FMOD.PRESET.ARENA();
						audioEnvironment += "Arena";
						break;
					case 3:
						reverb = FMOD.PRESET.HANGAR();
						audioEnvironment += "Hangar";
						break;
					}
				}
			if (raycastMaterial.Equals("stone", StringComparison.InvariantCultureIgnoreCase))
				{
				switch (op)
					{
					case 0:
						reverb = FMOD.PRESET.BATHROOM();
						audioEnvironment += "Bathroom";
						break;
					case 1:
						reverb = FMOD.PRESET.STONECORRIDOR();
						audioEnvironment += "Stone Corridor";
						break;
					case 2:
						reverb = FMOD.PRESET.STONEROOM();
						audioEnvironment += "Stone Room";
						break;
					case 3:
						reverb = FMOD.PRESET.CAVE();
						audioEnvironment += "Cave";
						break;
					}
				}
			if (raycastMaterial.Equals("default", StringComparison.InvariantCultureIgnoreCase))
				{
				switch (op)
					{
					case 0:
						reverb = FMOD.PRESET.PADDEDCELL();
						audioEnvironment += "Padded Cell";
						break;
					case 1:
						reverb = FMOD.PRESET.ALLEY();
						audioEnvironment += "Alley";
						break;
					case 2:
						reverb = FMOD.PRESET.ROOM();
						audioEnvironment += "Room";
						break;
					case 3:
						reverb = FMOD.PRESET.MOUNTAINS();
						audioEnvironment += "Mountains";
						break;
					}
				}
			}
		Vec3? lastpos;
		Sector lastsec;
		Thing lastthing;
		/// <summary>
		/// Runs the whole detection pipeline for one tick; steps depend on the previous one's
		/// output, so their order must stay.
		/// </summary>
		public void Process(double dt, double truedt, Sector _sector, Vec3 _pos, Thing _thing)
			{
			if (truedt > 0.05)
				{
				// skip environmental updates on this tick - engine is lagging too much
				return;
				}
			sector = _sector;
			pos = _pos;
			thing = _thing;
			// A new thing, or the first tick, restarts the ray cursor at the first origin.
			if (lastpos == null || lastsec == null || thing != lastthing)
				{
				Reset();
				}
			lastpos = pos;
			lastsec = sector;
			lastthing = thing;
			ProbeEnvironment(dt);
			RecalculateProbeDistances();
			FilterProbes();
			DetermineMaterialClasses();
			DetermineRoomShape();
			int numKeptSky = 0;
			foreach (var p in filteredprobes)
				{
				if (p.Sky == true)
					{
					numKeptSky++;
					}
				}
			if (filteredprobes.Count == 0)
				{
				skyAmount = 0.0;
				}
			else
				{
				// Example: 3 sky hits among 12 filtered probes gives 0.25, shown as 25% in
				// DebugText.
				skyAmount = (double)numKeptSky / (double)filteredprobes.Count;
				}
			_DetermineReverb(out Reverb, out AudioEnvironment);
			}
		public string DebugText
			{
			get
				{
				string s = string.Empty;
				s += "Environment: " + AudioEnvironment + "\n";
				s += "Hall: "+hallWidth.ToString("0.0") + " wide, " + hallLength.ToString("0.0") + " long, " + hallHeight.ToString("0.0") + " high\n";
				s += "Sky: "+((int)(skyAmount*100.0)).ToString() + "%\n";
				s += numProbesThisTime.ToString() + " probes / frame\n";
				s += unfilteredprobes.Count.ToString() + " raw probes, " + filteredprobes.Count.ToString() + " filtered probes\n";
				foreach (var mc in materialClasses)
					{
					s += mc.Attributes.Name + " " + mc.Probes.Count.ToString() + "/" + totalMaterialClassEntries.ToString() + "\n";
					}
				return s;
				}
			}
		/// <summary>
		/// Draws rejected probes in red and kept ones in white and yellow; null slots are skipped.
		/// </summary>
		public void RenderDebugWorld(Renderer r)
			{
			foreach (var p in unfilteredprobes)
				{
				if (p == null || filteredprobes.Contains(p))
					{
					continue;
					}
				r.DebugDrawLine(p.StartPoint, p.HitPoint, Color4.red(0.05));
				r.DebugDrawSphere(p.HitPoint, 0.002, Color4.red(0.45));
				}
			foreach (var p in filteredprobes)
				{
				r.DebugDrawLine(p.StartPoint, p.HitPoint, Color4.white(0.05));
				r.DebugDrawSphere(p.HitPoint, 0.002, Color4.yellow(0.45));
				}
			}
		/// <summary>
		/// Plots the floor, wall and ceiling points, hulls and oriented boxes inside rc, clipped to
		/// rc by the stencil set up below.
		/// </summary>
		public void RenderDebugGUI(Renderer r, Box2 rc)
			{
			r.FillRectangle(rc, Color4.black(0.8));
			r.DrawRectangle(rc, Color4.white(0.2));
			gl.PushAttrib(GL_COLOR_BUFFER_BIT);
			// Marks rc in the stencil so the plot below is drawn only inside it; the matching
			// ClearNonzeroAlpha pass afterwards removes the mark.
			r.PushStencil(Renderer.Stencil.SetNonzeroAlpha);
				r.FillRectangle(rc, Color4.white());
			r.PopStencil();
			r.PushStencil(Renderer.Stencil.DrawIfSet);
			// Grid size is the largest band-box side, rounded up to 5, 15 or 30 units; above 30 it
			// is left as is.
			double gridsize = Math.Max(floorbox.Width, Math.Max(floorbox.Height, Math.Max(horbox.Width, Math.Max(horbox.Height, Math.Max(ceilbox.Width, ceilbox.Height)))));
			if (gridsize < 5.0)
				{
				gridsize = 5.0;
				}
			else if (gridsize < 15.0)
				{
				gridsize = 15.0;
				}
			else if (gridsize < 30.0)
				{
				gridsize = 30.0;
				}
			r.DrawText(new TextDescriptor("1:" + ((int)gridsize)), rc, StringAlignment.Near, StringAlignment.Near, Color4.white());
			// Scales grid units to the shorter side of rc and centers the origin (the listener) in
			// rc. A 200 by 150 rect with grid 15 gives 10 pixels per unit.
			var m = Mat3.Scaling(Vec2.One * (1.0 / gridsize) * Math.Min(rc.Width, rc.Height)) * Mat3.Translation(rc.Center);
			if (floorhull != null)
				{
				r.DrawPolygon(floorhull.Transformed(m), Color4.red(0.2));
				}
			if (flooroobb != null)
				{
				r.DrawPolygon(flooroobb.Transformed(m), Color4.pink(0.5));
				}
			if (floorPoints != null)
				{
				foreach (Vec2 p in floorPoints)
					{
					r.DrawPoint(p.Transformed(m), Color4.red(0.1));
					}
				}
			if (horhull != null)
				{
				r.DrawPolygon(horhull.Transformed(m), Color4.yellow(0.4));
				}
			if (horoobb != null)
				{
				r.DrawPolygon(horoobb.Transformed(m), Color4.orange(0.9));
				}
			if (horizontalPoints != null)
				{
				foreach (Vec2 p in horizontalPoints)
					{
					r.DrawPoint(p.Transformed(m), Color4.yellow(0.4));
					}
				}
			if (ceilhull != null)
				{
				r.DrawPolygon(ceilhull.Transformed(m), Color4.blue(0.2));
				}
			if (ceiloobb != null)
				{
				r.DrawPolygon(ceiloobb.Transformed(m), Color4.cyan(0.5));
				}
			if (ceilPoints != null)
				{
				foreach (Vec2 p in ceilPoints)
					{
					r.DrawPoint(p.Transformed(m), Color4.blue(0.1));
					}
				}
			r.PopStencil();
			r.PushStencil(Renderer.Stencil.ClearNonzeroAlpha);
				r.FillRectangle(rc, Color4.white());
			r.PopStencil();
			gl.PopAttrib();
			}
		}
	}
