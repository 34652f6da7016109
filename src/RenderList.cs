using System;
using System.Collections.Generic;

namespace Valvilio
{
    /// <summary>
    /// This is a list of all the things that will be rendered.
    /// </summary>
    public class RenderList : List<RenderList.Entry>, IDisposable
	{
		public readonly Camera Camera;
		
		
		#region Entries
		
		
		/* base class for all types of entries that can be added to the list: */
		public abstract class Entry
		{
			/// <summary>
			/// Fixed when the entry is built from the camera's near plane. Moving the camera or the
			/// object later does not update it.
			/// </summary>
			public double DistFromNearPlane;
			
			public abstract void Render( Renderer r, double dt, WorldRenderer.RenderListMode mode, WorldRenderer.RenderPassInfo rpi );
			public abstract void RenderDebug( Renderer r, double dt, WorldRenderer.RenderListMode mode, WorldRenderer.RenderPassInfo rpi );
			
			public Entry( double _DistFromNearPlane )
			{
				DistFromNearPlane = _DistFromNearPlane;
            }
        }
        
        /* entry that causes a sector to be rendered: */
        public class SectorEntry : Entry
        {
			public Sector Sector;
			
			public SectorEntry( Camera cam, Sector _Sector ) : base(cam.NearPlane.Halfspace(_Sector.Center))
			{
				Sector = _Sector;
            }
            
			public override void Render( Renderer r, double dt, WorldRenderer.RenderListMode mode, WorldRenderer.RenderPassInfo rpi )
			{
				// Sector entries draw only in Sectors mode and thing entries only in Things mode,
				// so one list serves both passes.
				if ( mode != WorldRenderer.RenderListMode.Sectors )
					return;
				
				Sector.Render(r, dt, rpi);
            }
            
            public override void RenderDebug( Renderer r, double dt, WorldRenderer.RenderListMode mode, WorldRenderer.RenderPassInfo rpi )
            {
				if ( mode != WorldRenderer.RenderListMode.Sectors )
					return;
				
				Sector.RenderDebug(r, dt, rpi);
            }
        }
        
        /* actually causes a Thing to be rendered: */
		public class ThingEntry : Entry
		{
			public Thing Thing;
			
			public ThingEntry( Camera cam, Thing _Thing ) : base(cam.NearPlane.Halfspace(_Thing.Position))
			{
				Thing = _Thing;
			}

			public override void Render( Renderer r, double dt, WorldRenderer.RenderListMode mode, WorldRenderer.RenderPassInfo rpi )
			{
				if ( mode != WorldRenderer.RenderListMode.Things )
					return;

				if ( Program.MainForm.renderThings.Checked )
				{
					// The pushed attribute state is restored by PopAttrib below, which undoes the
					// culling change.
					gl.PushAttrib(0x00002000);
					gl.Disable(0x0B44/*CULL_FACE*/);
					// Invisible or disabled things are still drawn in the special effect pass.
					if ( ((Thing.Flags & Thing.Flag.Invisible) == 0 && !Thing.Disabled) || rpi.Pass == WorldRenderer.RenderPass.SpecialEffect )
					{
						// Depth-only passes draw only things that can cast shadows. RenderWorld
						// always runs here. In third person without slo-mo, Render is skipped for
						// the camera focus override, or for the camera's own Thing when no
						// override is set.
						if ( !rpi.DepthOnly || Thing.CanCastShadows )
						{
							/* render it: */
							Thing.RenderWorld(r, rpi);
							/* if we're doing a special 3rd person camera, don't render the Thing that the camera is constrained to */
							if ( Game.WorldRenderer.DoingSloMoCam || Game.WorldRenderer.CameraMode != WorldRenderer.CameraModeType.ThirdPerson
							     || ((Thing != rpi.CameraThing || Game.WorldRenderer.CameraFocusOverride_FirstPerson != null) && Thing != Game.WorldRenderer.CameraFocusOverride_FirstPerson) )
							    Thing.Render(r, rpi);
                        }
					}
					gl.PopAttrib();
                }
            }
            
            public override void RenderDebug( Renderer r, double dt, WorldRenderer.RenderListMode mode, WorldRenderer.RenderPassInfo rpi )
			{
				if ( mode != WorldRenderer.RenderListMode.Things )
					return;
				
				if ( Program.MainForm.renderThings.Checked )
				{
					gl.Disable(0x0B44/*CULL_FACE*/);
					if ( ((Thing.Flags & Thing.Flag.Invisible) == 0 && !Thing.Disabled) || rpi.Pass == WorldRenderer.RenderPass.SpecialEffect )
					{
						if ( Game.WorldRenderer.CameraMode != WorldRenderer.CameraModeType.ThirdPerson
						     || ((Thing != rpi.CameraThing || Game.WorldRenderer.CameraFocusOverride_FirstPerson != null) && Thing != Game.WorldRenderer.CameraFocusOverride_FirstPerson) )
						{
							/* draw overlapping pre-collision solid states when overlap resolution is just calculated: */
							if ( Program.MainForm.physicsDrawDebugInfo.Checked && Game.IsPlayingRecording
							     && Thing.OverlapResolutions.Count > 0 )
							{
								// The two swaps must stay paired. The first shows the
								// pre-collision state for the orange outline, and the second puts
								// the current state back.
								Thing.SwapPrecollisionState();
								Thing.RenderL33tHax(rpi.Camera, r, Color4.orange());
								Thing.SwapPrecollisionState();
                            }
							
							Thing.RenderDebug(r, rpi);
                        }
                    }
					gl.Enable(0x0B44/*CULL_FACE*/);
                }
            }
		}

		#endregion

		~RenderList()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		bool disposed = false;

		/// <summary>
		/// Only an explicit Dispose clears the entries; the finalizer path leaves the list alone.
		/// Repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if ( disposed ) return;

			if ( disposing )
			{
				this.Clear();
			}

			disposed = true;
		}
		
		/* based on a list of sectors and things, determine the corresponding subset of entries in this render list: */
		public RenderList DetermineSubset( List<Sector> sectors, List<Thing> things )
		{
			// The subset shares entry objects with this list and keeps their order, so a sorted
			// list stays sorted. Entries that are neither sector nor thing entries are always
			// kept.
			RenderList l = new RenderList(Camera);
			foreach ( Entry e in this )
			{
				if ( e is SectorEntry )
				{
					if ( sectors.Contains((e as SectorEntry).Sector) == false )
					    continue;
				}
				else if ( e is ThingEntry )
				{
					if ( things.Contains((e as ThingEntry).Thing) == false )
					    continue;
                }
				
				l.Add(e);
            }
            return (l);
        }

        public RenderList(Camera _Camera)
		{
            Camera = _Camera;
        }
		
		public void Render( Renderer r, double dt, WorldRenderer.RenderListMode mode, WorldRenderer.RenderPassInfo rpi )
		{
			// Walks from the end, so after Sort the entries are drawn from the largest
			// DistFromNearPlane to the smallest.
			for ( int i = this.Count - 1; i >= 0; i-- )
				this[i].Render(r, dt, mode, rpi);
		}

		public void RenderDebug( Renderer r, double dt, WorldRenderer.RenderListMode mode, WorldRenderer.RenderPassInfo rpi )
		{
			for ( int i = this.Count - 1; i >= 0; i-- )
				this[i].RenderDebug(r, dt, mode, rpi);
		}
		
		public bool Contains( Thing t )
		{
			foreach ( Entry e in this )
			{
				if ( e is ThingEntry )
					if ( (e as ThingEntry).Thing == t )
						return (true);
            }
			
			return (false);
        }
        
        /* required for ZBuffering. Sort from front to back. */
        public void Sort()
        {
			// Sorts by ascending DistFromNearPlane. List.Sort is not stable, so entries at equal
			// distance may come out in either order.
			base.Sort((Entry a, Entry b) =>
			          {
			          	if ( a.DistFromNearPlane < b.DistFromNearPlane ) return (-1);
			          	if ( a.DistFromNearPlane > b.DistFromNearPlane ) return (1);
			          	return (0);
			          });
        }

		/// <summary>
		/// Duplicates are dropped only by these overloads. Adding an Entry directly goes to
		/// List.Add and is not checked.
		/// </summary>
		public void Add( Sector sec )
		{
			/* avoid dupes: */
			bool found = false;
			foreach ( Entry e in this )
			{
				if ( e is SectorEntry )
					found |= (e as SectorEntry).Sector == sec;
			}
			if ( found )
				return;
			
			// Resolves to List.Add(Entry), since a SectorEntry is not a Sector.
			this.Add(new SectorEntry(Camera, sec));
		}

		public void Add( Thing thing )
		{
			/* avoid dupes: */
			bool found = false;
			foreach ( Entry e in this )
			{
				if ( e is ThingEntry )
					found |= (e as ThingEntry).Thing == thing;
			}
			if ( found )
				return;

			this.Add(new ThingEntry(Camera, thing));
		}
	}
}
