/*
 * Models one level sector: its flags, thrust, tint, lighting, ambient sound, and a contiguous run
 * of the level's surfaces that starts at SurfaceStart. Process runs each frame: it advances any
 * light fade that SetLight started, clears the things cache, and processes each surface. Render
 * draws the sector's surfaces for one render pass, using sky shaders for ceiling and horizon
 * surfaces and bump and emissive texturing for the rest; in the transparent pass it then overlays
 * scorch decals. Setting Flags so that AdjoinsDisabled changes rewrites the flags of every adjoin
 * the sector's surfaces own. The colormap, the precached adjoins and the sector's things are
 * cached lazily.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Valvilio
{
    public class Sector
    {
		/// <summary>
		/// Bit flags, so values combine with bitwise OR. Only AdjoinsDisabled has side effects, and
		/// only through the Flags setter.
		/// </summary>
		[Flags]
        public enum Flag : uint
        {
            NoGravity = 0x1,
            Underwater = 0x2,
            CogLinked = 0x4,
            HasThrust = 0x8,
            HideOnMap = 0x10,
            NoActorEnter = 0x20,
            Pit = 0x40,
			AdjoinsDisabled = 0x80,
            Unknown0 = 0x100,
            Unknown1 = 0x200,
            Unknown2 = 0x400,
            Unknown3 = 0x800,
            HasCollideBox = 0x1000,
            Unknown4 = 0x2000,
            ShowOnMap = 0x4000,
            Preview3DO = 0x80000000
        }
        /// <summary>
        /// Raw OpenGL enum values passed to the gl calls in Render.
        /// </summary>
        private const uint GL_ONE = 1;
        private const uint GL_TRIANGLES = 4;
        private const uint GL_POLYGON = 9;
        private const uint GL_SRC_ALPHA = 770;
        private const uint GL_ONE_MINUS_SRC_ALPHA = 771;
        private const uint GL_TEXTURE_2D = 3553;
        private const uint GL_TEXTURE0 = 33984;
        private const uint GL_TEXTURE2 = 33986;
        private const uint GL_TEXTURE3 = 33987;
		/// <summary>
		/// Writing this field directly, as _AssignFlags does, skips the adjoin updates in the Flags
		/// setter.
		/// </summary>
		private Flag _Flags = 0;
        public Vec3 Thrust = Vec3.Zero;
        public List<COG> CapturedCOGs = new List<COG>();
		public Color4 Tint = new Color4(0, 0, 0);
        public Box3 BoundBox = Box3.Empty;
        public Box3 CollideBox = Box3.Empty;
        public double AmbientLight = 0f;
		/// <summary>
		/// The light value that SetLight and the fade in Process change, and that the save state
		/// keeps.
		/// </summary>
		public double ExtraLight = 0f;
        public string SoundName = string.Empty;
		/// <summary>
		/// Changing the name through ColormapName drops the cached _Colormap, so the next Colormap
		/// read reloads it.
		/// </summary>
		private string _ColormapName = string.Empty;
        private Colormap _Colormap = null;
        /// <summary>
        /// A per-adjoin snapshot taken once: the surface normal and its first vertex fix the portal
        /// plane, and MirrorSector is the sector on the far side.
        /// </summary>
        public class PrecachedAdjoin
        {
            public Surface Surface = null;
            public Adjoin Adjoin = null;
            public Vec3 Normal;
            public Vec3 Vertex;
            public Poly3 Polygon = null;
            public Sector MirrorSector = null;
        }
        /// <summary>
        /// Built on first read of PrecachedAdjoins and never rebuilt in the code here.
        /// </summary>
        private PrecachedAdjoin[] _PrecachedAdjoins = null;
        /// <summary>
        /// A light that AccumulateSpecialLights emits as a shadow-casting light, but only when
        /// addIndyLights is true.
        /// </summary>
        public class DynamicLightInfo
        {
            public Vec3 pos;
            public Color4 clr;
            public double value;
            public DynamicLightInfo(Vec3 _pos, Color4 _clr, double _value)
            {
                pos = _pos;
                clr = _clr;
                value = _value;
            }
        }
        public DynamicLightInfo DynamicLight = null;
        public double SoundVolume;
        public Vec3 Center = Vec3.Zero;
        /// <summary>
        /// Cleared at the start of every Process, so the list lasts at most one frame.
        /// </summary>
        private Thing[] _SectorThings = null;
        /// <summary>
        /// Fade state. TargetLightDuration &gt; 0 means a fade is running, and TargetLightTimer
        /// counts seconds from StartLight toward TargetLight.
        /// </summary>
        private double StartLight = 0;
        private double TargetLight = 0;
        private double TargetLightTimer = 0;
        private double TargetLightDuration = 0;
        public double Radius;
        public int[] Vertices;
        /// <summary>
        /// Surfaces of this sector are jkl.Surfaces[SurfaceStart] through jkl.Surfaces[SurfaceStart
        /// + NumSurfaces - 1].
        /// </summary>
        public int SurfaceStart;
        public int NumSurfaces;
        public JKL jkl { get { return Game.Level == null ? null : Game.Level; } }
        /// <summary>
        /// A linear IndexOf search on each read. It gives -1 if the sector is not in the current
        /// level's list.
        /// </summary>
        public int ID { get { return jkl.Sectors.IndexOf(this); } }
        public Flex Flex { get { return Flex.From(this); } }
        /// <summary>
        /// The state cogs change while the level runs: flags, thrust, tint, extra light and a light
        /// fade under way. Field order must match SerializeFrom.
        /// </summary>
        public void SerializeTo(ZipUtil zip)
        {
            zip.WriteUInt((uint)_Flags);
            zip.WriteVec3(Thrust);
            zip.WriteColor4(Tint);
            zip.WriteDouble(ExtraLight);
            zip.WriteDouble(StartLight);
            zip.WriteDouble(TargetLight);
            zip.WriteDouble(TargetLightTimer);
            zip.WriteDouble(TargetLightDuration);
        }
        /// <summary>
        /// The flags are set without the adjoin side effects: the adjoins restore their own flags.
        /// </summary>
        public void SerializeFrom(ZipUtil zip)
        {
            _AssignFlags((Flag)zip.ReadUInt());
            Thrust = zip.ReadVec3();
            Tint = zip.ReadColor4();
            ExtraLight = zip.ReadDouble();
            // Restoring the whole fade state lets a fade that was running at save time resume at
            // the same point.
            StartLight = zip.ReadDouble();
            TargetLight = zip.ReadDouble();
            TargetLightTimer = zip.ReadDouble();
            TargetLightDuration = zip.ReadDouble();
        }
        /// <summary>
        /// A null sector converts to Flex.From(-1), so callers can pass "no sector" without a null
        /// check.
        /// </summary>
        public static implicit operator Flex(Sector s)
        {
            return s == null ? Flex.From(-1) : s.Flex;
        }
		public void _AssignFlags(Flag flags)
		{
			_Flags = flags;
		}
		public Flag Flags
        {
            get
            {
                return _Flags;
            }
            set
            {
                // The adjoins change only when the AdjoinsDisabled bit actually differs. Other bit
                // changes are just stored.
                if ((_Flags & Flag.AdjoinsDisabled) != (value & Flag.AdjoinsDisabled))
                {
                    // On re-enable, each adjoin gets render-past and sound-passing set and Mirror
                    // cleared. On disable, rendering and sound are cleared and BlocksLight is set.
                    bool en = ((value & Flag.AdjoinsDisabled) == 0);
                    for (int s = 0; s < NumSurfaces; s++)
                    {
                        var srf = jkl.Surfaces[s + SurfaceStart];
                        if (srf.AdjoinId != -1)
                        {
                            var adj = jkl.Adjoins[srf.AdjoinId];
                            if (en)
                            {
                                adj.Flags |= Adjoin.Flag.RenderPastAdjoin;
                                adj.Flags |= Adjoin.Flag.AllowsSound;
                                adj.Flags &= ~Adjoin.Flag.Mirror;
                            }
                            else
                            {
                                adj.Flags &= ~(Adjoin.Flag.RenderPastAdjoin | Adjoin.Flag.AllowsSound);
                                adj.Flags |= Adjoin.Flag.BlocksLight;
                            }
                        }
                    }
                }
                _Flags = value;
            }
        }
        /// <summary>
        /// Assigning the current name keeps the cache, so repeated sets cost nothing.
        /// </summary>
        public string ColormapName { get { return _ColormapName; } set { if (value != _ColormapName) { _ColormapName = value; _Colormap = null; } } }
        public Colormap Colormap {
            get
            {
                // If the lookup yields null, it is retried on every access.
                if (_Colormap == null)
                    _Colormap = Resource.GetColormap(ColormapName);
                return _Colormap;
            }
        }
        /// <summary>
        /// Only surfaces with an adjoin get an entry. MirrorSector is found by following the
        /// adjoin's MirrorAdjoinId to the adjoin on the far side, then taking its SectorId.
        /// </summary>
        public PrecachedAdjoin[] PrecachedAdjoins { get {
                if (_PrecachedAdjoins == null)
                {
                    var list = new List<PrecachedAdjoin>();
                    for (int s = 0; s < NumSurfaces; s++)
                    {
                        var srf = jkl.Surfaces[SurfaceStart + s];
                        if (srf.AdjoinId == -1)
                            continue;
                        PrecachedAdjoin pa = new PrecachedAdjoin();
                        pa.Surface = srf;
                        pa.Adjoin = jkl.Adjoins[srf.AdjoinId];
                        pa.Normal = srf.Normal;
                        pa.Vertex = jkl.Vertices[srf.Vertices[0].VertexId];
                        pa.Polygon = srf.CollisionSurface.Polygon;
                        pa.MirrorSector = jkl.Sectors[jkl.Adjoins[pa.Adjoin.MirrorAdjoinId].SectorId];
                        list.Add(pa);
                    }
                    _PrecachedAdjoins = list.ToArray();
                }
                return _PrecachedAdjoins;
            } }
        public static Color4 MixTints(Color4 tintA, Color4 tintB)
        {
            return (tintA.MultComps(tintB));
        }
        /// <summary>
        /// The colormap tint, or white when there is no colormap, is mixed with the world
        /// renderer's camera tint.
        /// </summary>
        public Color4 CurrentTintColor { get {
                Color4 a = Color4.white();
                Color4 b = Color4.white();
                Colormap c = Colormap;
                if (c != null)
                    a = c.Tint;
                b = Game.WorldRenderer.CameraTint;
                return (MixTints(a, b));
            } }
        /// <summary>
        /// The caller passes back the channel this returned last time. A previous channel is
        /// stopped if this sector has no sound or a different one. A channel still playing the same
        /// sound is reused rather than restarted. Volume and position are applied again in every
        /// case.
        /// </summary>
        public Audio.Channel PlaySound(Audio.Channel lastSectorSound)
        {
            Audio.Sound snd = null;
            if (!string.IsNullOrEmpty(SoundName))
            {
                snd = Audio.GetSound(SoundName, Audio.DimensionMode._3DRelative, true);
            }
            if (lastSectorSound != null)
            {
                if (snd == null || lastSectorSound.Sound != snd)
                {
                    lastSectorSound.Stop();
                }
            }
            if (snd == null)
            {
                // Returning null tells the caller no sector sound is active now.
                return null;
            }
            Audio.Channel channel;
            if (lastSectorSound != null && lastSectorSound.IsPlaying &&
                lastSectorSound.Sound == snd)
            {
                channel = lastSectorSound;
            }
            else
            {
                channel = Audio.PlaySound(snd, true, -1);
            }
            if (channel != null)
            {
                channel.Volume = SoundVolume;
                channel.SetPosition(Vec3.Zero, Vec3.Zero);
                channel.Play();
            }
            return channel;
        }
        public Thing[] SectorThings {
            get {
                // Scans every thing in the level, skipping destroyed ones and those whose Sector
                // is another sector.
                if (_SectorThings == null)
                {
                    var outList = new List<Thing>();
                    foreach (var thing in jkl.Things)
                    {
                        if (thing.Destroyed)
                            continue;
                        if (thing.Sector != this)
                            continue;
                        outList.Add(thing);
                    }
                    _SectorThings = outList.ToArray();
                }
                return _SectorThings;
            }
        }
        public void Process(Renderer r, double dt)
        {
            // Drops the cache so that things that moved or were destroyed last frame are found
            // again on the next read.
            _SectorThings = null;
            // Fades are frozen while a recording plays back.
            if (!Game.IsPlayingRecording && TargetLightDuration > 0)
            {
                TargetLightTimer += dt;
                // The ratio is the fraction done. With StartLight 0, TargetLight 1 and duration 2,
                // a timer of 0.5 passes 0.25 to the interpolation.
                if ((TargetLightTimer / TargetLightDuration) >= 1.0f)
                {
                    // On completion the light snaps to the target and the duration goes back to 0,
                    // which stops further updates.
                    ExtraLight = TargetLight;
                    TargetLight = 0;
                    TargetLightTimer = 0;
                    TargetLightDuration = 0;
                }
                else
                {
                    ExtraLight = MathLib.InterpolateLinear(StartLight, TargetLight, TargetLightTimer / TargetLightDuration);
                }
            }
            for (int s = 0; s < NumSurfaces; s++)
            {
                jkl.Surfaces[SurfaceStart + s].Process(r, jkl, dt);
            }
        }
        /// <summary>
        /// A time of 0 or less sets the light at once. Otherwise the fade starts from the current
        /// ExtraLight and Process carries it out.
        /// </summary>
        public void SetLight(double light, double time)
        {
            if (time <= 0)
            {
                ExtraLight = light;
                return;
            }
            StartLight = ExtraLight;
            TargetLight = light;
            TargetLightTimer = 0;
            TargetLightDuration = time;
        }
        /// <summary>
        /// Outlines the collision polygon of each surface that has geometry. A sector with no
        /// surfaces draws its bounding box instead, if that box has area.
        /// </summary>
        public void RenderL33tHax(Renderer r, double dt, Color4 clr)
        {
            r.BeginDebugDraw();
            if (NumSurfaces > 0)
            {
                for (int s = 0; s < NumSurfaces; s++)
                {
                    var srf = jkl.Surfaces[SurfaceStart + s];
                    if (srf.GeoMode == Surface.GeoModeType.NoGeometry)
                        continue;
                    r.DebugDrawPolygon(srf.CollisionSurface.Polygon, clr);
                }
            }
            else
            {
                if (BoundBox.HasArea)
                    r.DebugDrawBox(BoundBox, clr);
            }
            r.EndDebugDraw();
        }
        public void RenderDebug(Renderer r, double dt, WorldRenderer.RenderPassInfo rpi)
        {
        }
        public void Render(Renderer r, double dt, WorldRenderer.RenderPassInfo rpi)
        {
            // Turns texturing off for the whole pass. The matching pop comes after the surface
            // loop.
            if (!rpi.Textures)
            {
                r.PushTextureEnable(false);
            }
            for (int s = 0; s < NumSurfaces; s++)
            {
                var srf = jkl.Surfaces[SurfaceStart + s];
                if (srf.GeoMode == Surface.GeoModeType.NoGeometry)
                    continue;
                // Opaque surfaces draw only outside the transparent pass, and transparent surfaces
                // only inside it.
                if (srf.IsTransparent != (rpi.Pass == WorldRenderer.RenderPass.TransparentGeometry))
                    continue;
                bool isHorizon = (srf.Flags & Surface.Flag.Horizon) != 0;
                bool isCeiling = (srf.Flags & Surface.Flag.Ceiling) != 0;
                // Sky surfaces are drawn only in the BaseGeometry pass.
                if ((isHorizon || isCeiling) && rpi.Pass != WorldRenderer.RenderPass.BaseGeometry)
                    continue;
                // The SpecialEffect pass draws none of this sector's surfaces.
                if (rpi.Pass == WorldRenderer.RenderPass.SpecialEffect)
                    continue;
                srf.VBOShit(Game.WorldRenderer.levelVBO, true, rpi.GeoLightVertex, rpi.GeoLightVertexColored);
                // The vertex data is prepared and the base light is computed before the VBO-range
                // check below. A surface without a range (vboStartVert -1) is then skipped.
                var lvl = srf.GetBaseLight(rpi.GeoLightExtraSector, rpi.GeoLightExtraSurface, r.IRMode);
                if (srf.vboStartVert == -1)
                    continue;
                var tea = srf.Texture;
                if (tea == null)
                    continue;
                r.BindTexture(tea.ID);
                // Emissive-only passes draw in black. Otherwise transparent surfaces get alpha
                // 0.5, except in the IJIF game type.
                gl.Color(rpi.EmissiveOnly ? Color4.black() : Color4.white(srf.IsTransparent && JK.GameType != GameType.IJIF ? 0.5 : 1.0));
                if (isCeiling || isHorizon)
                {
                    // Sky surfaces draw only in a textured, non-emissive pass that has no
                    // per-light source.
                    if (rpi.EmissiveOnly)
                        continue;
                    if (srf.GeoMode != Surface.GeoModeType.Textured || rpi.Light != null)
                        continue;
                    if (isCeiling)
                    {
                        var csh = r.ceiling;
                        csh.ceiling_sky_offset = new Vec3(jkl.CeilingSkyOffset.x, jkl.CeilingSkyOffset.y, jkl.CeilingSky);
                        r.PushShader(csh, rpi);
                    }
                    else
                    {
                        var csh = r.horizon;
                        // The yaw fraction x is atan2 over a full turn. A camera facing +X gives
                        // atan2(1,0)/2π = 0.25, and with HorizonPixelsPerRev 768 (ppr 3) that adds
                        // 0.75 to off.x.
                        Vec2 off = jkl.HorizonSkyOffset / 256.0;
                        double ppr = Math.Ceiling(jkl.HorizonPixelsPerRev / 256.0);
                        double mult = (128.0 / jkl.HorizonDistance);
                        Vec3 gocam = rpi.Camera.Orientation.Forward;
                        double x = Math.Atan2(gocam.x, gocam.y) / 6.28318;
                        off.x += x * ppr;

                        // Acos of the forward vector's dot with +Z gives the pitch angle. Looking
                        // level gives π/2, so z ≈ 1.785 is subtracted from off.y.
                        double z = Math.Acos(gocam * Vec3.PosZ) * 0.5 + 1.0;
                        off.y -= z;
                        // The z component carries the 128 / HorizonDistance scale, not a position.
                        csh.horizon_sky_offset = new Vec3(off.x, off.y, mult);
                        csh.screen_size = new Vec2(rpi.Camera.ViewportWidth, rpi.Camera.ViewportHeight);
                        r.PushShader(csh, rpi);
                    }
                    gl.DrawArrays(GL_TRIANGLES, srf.vboStartVert, srf.vboNumVert);
                    r.PopShader(rpi);
                }
                else
                {
                    // Bump mapping needs all of these: the global switch, a pass that is neither
                    // emissive nor depth-only, a bump texture, a bump-capable shader and a
                    // textured surface.
                    bool enableBump = WorldRenderer.EnableBumpmaps;
                    if (enableBump) enableBump = !rpi.EmissiveOnly && !rpi.DepthOnly;
                    if (enableBump) enableBump = tea.BumpMapID != 0;
                    if (enableBump) enableBump = r.CurrentShader is Renderer.BumpmappableShader;
                    if (enableBump) enableBump = srf.GeoMode == Surface.GeoModeType.Textured;
                    var bumpable = r.CurrentShader as Renderer.BumpmappableShader;
                    // Set on every draw so one surface's bump setting does not carry over to the
                    // next.
                    if (bumpable != null)
                        bumpable.UseBumpMap = enableBump ? WorldRenderer.BumpmapStrength : 0;
                    if (enableBump)
                    {
                        // The bump map uses texture unit 2. It is unbound after the draw so later
                        // surfaces do not sample it.
                        gl.ActiveTexture(GL_TEXTURE2);
                        gl.BindTexture(GL_TEXTURE_2D, tea.BumpMapID);
                        gl.ActiveTexture(GL_TEXTURE0);
                    }
                    if (bumpable != null)
                        bumpable.UpdateBumpMapParams();
                    Renderer.BaseGeoShader baseShader = r.CurrentShader as Renderer.BaseGeoShader;
                    if (baseShader != null)
                    {
                        Color4 cameraTint = CurrentTintColor;
                        // An all-black tint is treated as white, so a zero camera tint does not
                        // black out the geometry.
                        if (cameraTint.r == 0 && cameraTint.g == 0 && cameraTint.b == 0)
                            cameraTint = Color4.white();
                        baseShader.SetTintColor(cameraTint);
                        baseShader.SetBaseLight(lvl);
                    }
                    gl.DrawArrays(GL_TRIANGLES, srf.vboStartVert, srf.vboNumVert);
                    if (enableBump)
                    {
                        gl.ActiveTexture(GL_TEXTURE2);
                        gl.BindTexture(GL_TEXTURE_2D, 0);
                        gl.ActiveTexture(GL_TEXTURE0);
                    }
                    // The emissive layer is drawn again over the same vertices with additive
                    // blending (SRC_ALPHA, ONE), using texture unit 3. The normal alpha blend is
                    // restored afterwards.
                    if (rpi.EmissiveOnly && tea.EmissiveID != 0 && rpi.GeoLightSurfaceEmissive && WorldRenderer.ColorExtensions)
                    {
                        gl.BlendFunc(GL_SRC_ALPHA, GL_ONE);
                        gl.ActiveTexture(GL_TEXTURE3);
                        gl.BindTexture(GL_TEXTURE_2D, tea.EmissiveID);
                        gl.ActiveTexture(GL_TEXTURE0);
                        // A colormap's tint wins. Without one, white is used, at half alpha on
                        // transparent surfaces.
                        Color4 emissiveClr = Colormap != null ? Colormap.Tint : Color4.white(srf.IsTransparent ? 0.5 : 1.0);
                        gl.Color(emissiveClr);
                        var emissiveShader = r.CurrentShader as Renderer.EmissiveShader;
                        if (emissiveShader != null)
                        {
                            emissiveShader.SetTintColor(emissiveClr);
                        }
                        gl.DrawArrays(GL_TRIANGLES, srf.vboStartVert, srf.vboNumVert);
                        gl.ActiveTexture(GL_TEXTURE3);
                        gl.BindTexture(GL_TEXTURE_2D, 0);
                        gl.ActiveTexture(GL_TEXTURE0);
                        gl.BlendFunc(GL_SRC_ALPHA, GL_ONE_MINUS_SRC_ALPHA);
                    }
                }
            }
            if (!rpi.Textures)
            {
                r.PopTextureEnable();
            }
            // Scorch decals draw only in the transparent colour pass, with no per-light source and
            // with no shader pushed.
            if (WorldRenderer.ColorExtensions && rpi.Pass == WorldRenderer.RenderPass.TransparentGeometry && !rpi.DepthOnly && rpi.Light == null)
            {
                r.PushShader(null, rpi);
                for (int s = 0; s < NumSurfaces; s++)
                {
                    var sp = jkl.Surfaces[SurfaceStart + s];
                    for (int i = 0; i < sp.Scorches.Count; i++)
                    {
                        Surface.Scorch scorch = sp.Scorches[i];
                        Poly3 pp = scorch.poly;
                        if (pp == null)
                            continue;
                        gl.Normal(pp.Plane.Value.n);
                        Renderer.TextureEntry tea = Game.Renderer.GetTexture("blaster_scorchburn.bmp", "blaster_scorch.bmp", false);
                        if (tea == null)
                        {
                            Log.Error("CANT FIND OUR SCORCH STUFF");
                            continue;
                        }
                        if (rpi.EmissiveOnly)
                        {
                            if (tea.EmissiveID == 0)
                                continue;
                            r.BindTexture(tea.EmissiveID);
                            // Heat scales alpha, so HeatAmount 1 gives 0.55.
                            gl.Color(scorch.ScorchColor.alphad(0.55 * scorch.HeatAmount));
                        }
                        else
                        {
                            if (tea.ID == 0)
                                continue;
                            r.BindTexture(tea.ID);
                            double burnTime = 2.08;
                            // The expression reduces to time / 2.08, clamped to 0..1. At time 1.04
                            // it gives 0.5, and the 0.56 cap is reached at about 1.165.
                            double alpha = MathLib.Clamp(1 - ((burnTime - scorch.time) / burnTime), 0, 1);
                            alpha = Math.Min(0.56, alpha);
                            gl.Color(scorch.StaticLightColor.alphad(alpha));
                        }
                        if (tea != null)
                        {
                            // The four corners are sent in reverse order, 3 down to 0, each with a
                            // corner texture coordinate, so scorch.poly must have at least four
                            // vertices.
                            gl.Begin(GL_POLYGON);
                            gl.TexCoord2d(0, 0);
                            gl.Vertex(pp[3]);
                            gl.TexCoord2d(1, 0);
                            gl.Vertex(pp[2]);
                            gl.TexCoord2d(1, 1);
                            gl.Vertex(pp[1]);
                            gl.TexCoord2d(0, 1);
                            gl.Vertex(pp[0]);
                            gl.End();
                        }
                    }
                }
                r.PopShader(rpi);
            }
        }
        /// <summary>
        /// Adds the sector's dynamic light when allowed, then lets each of its surfaces add its own
        /// lights to the same list.
        /// </summary>
        public void AccumulateSpecialLights(List<WorldRenderer.LightInstance> lights, bool addIndyLights)
        {
            if (addIndyLights && DynamicLight != null)
            {
                WorldRenderer.LightInstance li = new WorldRenderer.LightInstance();
                li.Position = DynamicLight.pos;
                li.Color = DynamicLight.clr;
                li.Value = DynamicLight.value;
                li.CastShadows = true;
                lights.Add(li);
            }
            for (int s = 0; s < NumSurfaces; s++)
            {
                var srf = jkl.Surfaces[SurfaceStart + s];
                srf.AccumulateSpecialLights(lights);
            }
        }
    }
}
