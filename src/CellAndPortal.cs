using System;
using System.Collections.Generic;

namespace Valvilio
{
	/// <summary>
	/// Managed portal visibility: from the camera's sector, floods through the adjoins the camera
	/// sees and collects the visible sectors and their things. Each portal is clipped to the view
	/// narrowed by the portals before it, so a sector is visible only through an open chain of
	/// portals on screen.
	/// </summary>
	public partial class CellAndPortal
	{
		public List<Sector> VisibleSectors = new List<Sector>();
		public List<Thing> VisibleThings = new List<Thing>();

		/// <summary>
		/// How many portals deep a chain may run.
		/// </summary>
		const int MaxDepth = 64;

		/// <summary>
		/// How often one sector may be flooded from, through different chains, in one Solve.
		/// </summary>
		const int MaxExpansionsPerSector = 8;

		/// <summary>
		/// A camera this close to a portal's plane looks through it without narrowing the view.
		/// </summary>
		const double PortalPlaneEpsilon = 0.0001;

		readonly Camera camera;
		readonly JKL jkl;

		/// <summary>
		/// Why RenderDebug outlines a portal: the flood passed it, or dropped it because it faces
		/// away, because the view narrowed by the portals before it clips it away, or because the
		/// camera's own frustum does.
		/// </summary>
		public enum PortalKind { Accepted, RejectedNormal, RejectedViewClip, RejectedFrustum }

		/// <summary>
		/// The portals of the last Solve with the depth each was met at: passed ones clipped,
		/// dropped ones whole.
		/// </summary>
		readonly List<(int depth, Poly3 polygon, PortalKind kind)> solvedPortals = new List<(int, Poly3, PortalKind)>();

		List<Plane3> frustum;

		readonly Dictionary<Sector, int> expansions = new Dictionary<Sector, int>();

		public CellAndPortal(Camera cam, JKL jkl)
		{
			this.camera = cam;
			this.jkl = jkl;
		}

		/// <summary>
		/// A camera in no sector sees every sector.
		/// </summary>
		public void Solve()
		{
			VisibleSectors.Clear();
			VisibleThings.Clear();
			solvedPortals.Clear();
			expansions.Clear();

			Sector start = jkl.GetSectorByPoint(camera.Position, 0);
			if (start == null)
				start = jkl.GetSectorByPoint(camera.Position, 0.001);
			if (start == null)
			{
				VisibleSectors.AddRange(jkl.Sectors);
			}
			else
			{
				frustum = new List<Plane3> { camera.LeftPlane, camera.RightPlane, camera.TopPlane, camera.BottomPlane };
				var path = new HashSet<Sector> { start };
				var visible = new HashSet<Sector>();
				Flood(start, frustum, 0, path, visible);
			}

			foreach (var sector in VisibleSectors)
				VisibleThings.AddRange(sector.SectorThings);
		}

		void Flood(Sector sector, List<Plane3> planes, int depth, HashSet<Sector> path, HashSet<Sector> visible)
		{
			if (visible.Add(sector))
				VisibleSectors.Add(sector);

			int count;
			expansions.TryGetValue(sector, out count);
			if (depth >= MaxDepth || count >= MaxExpansionsPerSector)
				return;
			expansions[sector] = count + 1;

			foreach (var portal in sector.PrecachedAdjoins)
			{
				if ((portal.Adjoin.Flags & Adjoin.Flag.RenderPastAdjoin) == 0)
					continue;
				Sector next = portal.MirrorSector;
				if (next == null || path.Contains(next) || portal.Polygon == null || portal.Polygon.Count < 3)
					continue;

				// The normal points into this sector, so the camera sees the portal from inside
				// when it is on the normal's side.
				double side = (camera.Position - portal.Vertex) * portal.Normal;
				if (side < -PortalPlaneEpsilon)
				{
					solvedPortals.Add((depth, portal.Polygon, PortalKind.RejectedNormal));
					continue;
				}

				List<Plane3> nextPlanes;
				Poly3 clipped = portal.Polygon;
				if (side <= PortalPlaneEpsilon)
				{
					nextPlanes = planes;
				}
				else
				{
					clipped = Clip(clipped, planes);
					if (clipped.Count < 3)
					{
						// Clipped by the frustum itself, or else tried against it alone.
						bool outsideFrustum = planes == frustum || Clip(portal.Polygon, frustum).Count < 3;
						solvedPortals.Add((depth, portal.Polygon, outsideFrustum ? PortalKind.RejectedFrustum : PortalKind.RejectedViewClip));
						continue;
					}
					nextPlanes = PlanesThrough(clipped);
				}
				solvedPortals.Add((depth, clipped, PortalKind.Accepted));

				path.Add(next);
				Flood(next, nextPlanes, depth + 1, path, visible);
				path.Remove(next);
			}
		}

		static Poly3 Clip(Poly3 polygon, List<Plane3> planes)
		{
			foreach (var plane in planes)
			{
				polygon = plane.Clip(polygon);
				if (polygon.Count < 3)
					break;
			}
			return polygon;
		}

		/// <summary>
		/// The planes through the camera and each edge of the polygon, facing the polygon.
		/// </summary>
		List<Plane3> PlanesThrough(Poly3 polygon)
		{
			var planes = new List<Plane3>();
			Vec3 eye = camera.Position;
			Vec3 inside = polygon.Centroid;
			for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
			{
				Vec3 n = (polygon[j] - eye) ^ (polygon[i] - eye);
				if (n.Magnitude < 1e-12)
					continue;
				var plane = new Plane3(n.Unit, eye);
				if (plane.Halfspace(inside) < 0)
					plane = plane.Inverse;
				planes.Add(plane);
			}
			return planes;
		}

		/// <summary>
		/// Outlines the portals of the last Solve met at depths start to end, of the kinds whose
		/// Adjoins box is checked on the Cell &amp; Portal tab: passed ones shaded by depth, dropped
		/// ones grey (facing away), yellow (view clip) or blue (frustum).
		/// </summary>
		public void RenderDebug(Camera cam, Renderer r, int start, int end)
		{
			ValvilioMain f = Program.MainForm;
			bool[] shown = { f.adjoinAccepted.Checked, f.adjoinRejectedNormal.Checked, f.adjoinRejectedViewClip.Checked, f.adjoinRejectedFrustum.Checked };
			Color4[] rejected = { new Color4(0.6, 0.6, 0.6, 0.8), Color4.yellow(0.8), Color4.blue(0.8) };
			foreach (var portal in solvedPortals)
			{
				if (portal.depth < start || portal.depth > end || !shown[(int)portal.kind])
					continue;
				double shade = 1.0 - Math.Min(portal.depth, 8) / 10.0;
				r.DebugDrawPolygon(portal.polygon, portal.kind == PortalKind.Accepted ? new Color4(shade, 1.0 - shade, 0.2, 0.8) : rejected[(int)portal.kind - 1]);
			}
		}
	}
}
