/*
 * Models an explosion in the level. Template arguments set damage, force, range, blast time,
 * damage class and debris templates through _ParseArg. Each Process call advances Time. While
 * HasBlastPhase is set and Timer is at most BlastTime, PerformExplosion runs once and the flag is
 * then cleared. That call notifies COGs on solid surfaces in the blast box, pushes and damages
 * things in line of sight, and spawns every debris template. Render draws the first sprite entry
 * as a quad oriented by the camera, with its material cel advancing with Time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Valvilio
{
    public class ExplosionThing : Thing
    {
        public Color4 Color = Color4.white();
        public double BlastTime;
        public double Force;
        public double Range;
        public double Damage;
        public DamageInfo.TypeFlag DamageClass;
        public double Time;

        /// <summary>
        /// Each "debris" argument appends one template name, so a template can list several.
        /// </summary>
        public List<string> DebrisTemplates = new List<string>();

        public ExplosionThing(JKL _jkl, int _ID, int _UniqueID) :
            base(_jkl, _ID, _UniqueID)
        {
        }

        protected override void _CloneForSlomo(Thing _r, bool allowPuppet)
        {
            base._CloneForSlomo(_r, allowPuppet);
            ExplosionThing r = (ExplosionThing)_r;

            r.BlastTime = BlastTime;
            r.Color = Color;
            r.Damage = Damage;
            r.DamageClass = DamageClass;
            // The clone receives this same list object, not a copy, so later additions to either
            // appear in both.
            r.DebrisTemplates = DebrisTemplates;
            r.Force = Force;
            r.Range = Range;
            r.Time = Time;
        }

        public ExplosionThing(Thing parent, JKL jkl, int _ID, int _SectorId,
            Vec3 pos, Orient orient, bool ignoreTemplateOrient,
            Template t, Renderer r) :
            base(parent, jkl, _ID, _SectorId, pos, orient, ignoreTemplateOrient, t, r)
        {
            // Collision is a sphere whose Size is the larger of the base Radius and Range. For
            // example, Range 1.5 with Radius 0.1 gives 1.5.
            CollideType = Collide.Sphere;
            Size = Math.Max(Radius, Range);
        }

        public override Color4 DetermineFinalLightColor()
        {
            // Without color extensions, or with no owner, the base lighting is used unchanged.
            if (!WorldRenderer.ColorExtensions || Owner == null)
                return base.DetermineFinalLightColor();

            Color4 ret = Owner.DetermineFinalLightColor();

            // When the owner is a WeaponThing, 0.35 is added to each RGB channel of the owner's
            // light and the result is clamped.
            if (Owner is WeaponThing) ret = ret.AddedRGB(.35).clamped();

            return ret;
        }

        [Flags]
        public enum ExplosionFlag : uint
        {
            AnimatedSprite = (1 << 0),// JK_EXPL_FLAG_ANIMATED_SPRITE	0x0001	Animated sprite.
            HasBlastPhase = (1 << 1),// JK_EXPL_FLAG_HAS_BLAST_PHASE	0x0002	Explosion causes blast damage.
            DamageInBlastRadius = (1 << 2),// JK_EXPL_FLAG_DMG_IN_BLAST_RADIUS	0x0004	Unused feature. Explosion damages things in Size radius, not Range (could be something to do with checking line of sight first, since line of sight check is done on Range radius).
            HasChildExplosions = (1 << 3),// JK_EXPL_FLAG_HAS_CHILD	0x0008	Uses a sub explosion template. Spawns second explosion (e.g. 3DO explosion). Blast damage explosions must have this flag, or splash damage does not occur. (It is done with third explosion below.).
            VariableLight = (1 << 4),// JK_EXPL_FLAG_VARIABLE_LIGHT	0x0010	Uses a sub explosion template. Unused to flicker explosion light. Very dim light used. Perhaps invisible light.
            NoDamageToShooter = (1 << 6),// JK_EXPL_FLAG_NO_DMG_SHOOTER	0x0040	Explosion does not cause blast damage to the thing that fired the projectile that caused the explosion.
            RandomDebris = (1 << 7),// JK_EXPL_FLAG_RANDOM_DEBRIS	0x0080	Uses a sub explosion template. Possible random debris explosion armed, unused. Sub explosions are spawned in blast radius?
            FlashBlindsThings = (1 << 8),// JK_EXPL_FLAG_FLASH	0x0100	Counts as a flash for the screen flashing effect that blinds someone for a second, otherwise explosion light has no effect.
        }

        /// <summary>
        /// Reinterprets the base TypeFlags bits as explosion flags. Clearing HasBlastPhase here, as
        /// Process does, changes TypeFlags itself.
        /// </summary>
        public ExplosionFlag ExplosionFlags
        {
            get { return (ExplosionFlag)TypeFlags; }
            set { TypeFlags = (uint)value; }
        }

        public override void _SerializeTo(ZipUtil zip, bool frameRecord)
        {
            base._SerializeTo(zip, frameRecord);
            // Time is written after the base data, and _SerializeFrom reads it back at the same
            // point.
            zip.WriteDouble(Time);
        }

        public override void _SerializeFrom(ZipUtil zip, bool frameRecord)
        {
            base._SerializeFrom(zip, frameRecord);
            Time = zip.ReadDouble();
        }

        public override bool CanCastShadows { get { return false; } }
        public override bool AllowBumpMap { get { return false; } }

        protected override bool _ParseArg(string name, Flex param)
        {
            // Base arguments take priority; only names the base rejects reach the switch, and
            // unknown names return false.
            if (base._ParseArg(name, param)) return true;

            switch (name)
            {
                case "damage": Damage = param.AsDouble; return true;
                case "blasttime": BlastTime = param.AsDouble; return true;
                case "force": Force = param.AsDouble; return true;
                case "range": Range = param.AsDouble; return true;
                // The integer is cast straight to the flag type, so bits with no named flag are
                // kept as well.
                case "damageclass": DamageClass = (DamageInfo.TypeFlag)param.AsInt; return true;
                case "debris": DebrisTemplates.Add(param.Text); return true;
            }

            return false;
        }

        private void PerformExplosion()
        {
            double RangePadding = 0.0f;

            // Nothing is damaged or pushed unless Range is positive and Damage or Force is
            // positive; debris spawns either way.
            if (Range > 0.0f && (Damage > 0 || Force > 0))
            {

                // The box query is rough and can return surfaces and things beyond Range, which
                // then get the 0.25 power floor.
                Box3 b = DynamicCollideBox(RangePadding);

                // Do damage to surfaces (cybernet explode door damaging)
                foreach (Surface s in jkl.GetRoughSurfacesByBox(b))
                {
                    // Only surfaces with no valid adjoin, or whose adjoin lacks the Passable flag,
                    // are treated as solid and notified.
                    if (s.AdjoinId < 0 || s.AdjoinId >= jkl.Adjoins.Count ||
                        (jkl.Adjoins[s.AdjoinId].Flags & Adjoin.Flag.Passable) == 0)
                    {
                        Vec3 d = s.Center - Position;
                        double dComp = d.Magnitude / Range;
                        // Power falls with the square of relative distance and is clamped to
                        // [0.25, 1]. At half Range it is 1 - 0.25 = 0.75; at or beyond Range it is
                        // 0.25.
                        double PowerComp = MathLib.Clamp(1.0 - (dComp * dComp), 0.25, 1.0);
                        var damage = new DamageInfo(this, PowerComp * Damage,
                            DamageClass, jkl.TotalTime);

                        // Each COG captured by the surface gets a "damaged" message with the
                        // scaled amount and the class as an int. There is no Damage check here, so
                        // a force-only blast sends an amount of 0.
                        foreach (COG COG in s.CapturedCOGs)
                        {
                            Log.Info("EXPLOSION TRIGGER SURFACE DAMAGE");
                            COG.Message("damaged", this, s,
                                Flex.From(damage.Amount),
                                Flex.From((int)damage.TypeFlags));
                        }
                    }
                }

                // Holds every thing already handled, so no thing is pushed or damaged twice across
                // passes.
                List<Thing> affectedThings = new List<Thing>();
                bool anyAdded;
                // The box is queried again after every pass, so things that appear in it while
                // others are processed are handled too. The loop ends after a pass that adds
                // nothing new.
                do
                {
                    Thing[] ths = jkl.GetRoughThingsByBox(b, RangePadding, true, true, false, this);

                    anyAdded = false;

                    foreach (Thing th in ths)
                    {
                        // Only do damage once.
                        if (affectedThings.Contains(th) == false)
                        {
                            affectedThings.Add(th);
                            anyAdded = true;

                            // The shooter, matched by reference or by equal ID, is already
                            // recorded in affectedThings when skipped, so later passes ignore it
                            // as well.
                            if ((this.ExplosionFlags & ExplosionFlag.NoDamageToShooter) != 0 && this.Owner != null)
                            {
                                if (this.Owner == th || this.Owner.ID == th.ID)
                                {
                                    Log.Info("EXPLOSION IGNORE SHOOTER");
                                    continue;
                                }
                            }

                            // Things out of line of sight are still marked as handled but get
                            // neither force nor damage.
                            if (HasLOS(th, false))
                            {
                                // Get power for score from distance
                                Vec3 d = th.Position - Position;
                                double dComp = d.Magnitude / Range;
                                double PowerComp = MathLib.Clamp(1.0 - (dComp * dComp), 0.25, 1.0);

                                // Apply the blast force
                                if (Force != 0.0 &&
                                    th.Move == MoveType.Physics &&
                                    (th.PhysicsFlags & PhysicsFlag.AffectedByBlastForce) != 0)
                                {
                                    double forceComp = 1.0;
                                    // Giblets take a tenth of the force: Force 100 at half Range
                                    // pushes with 100 * 0.75 * 0.1 = 7.5.
                                    if (th.IsGiblet)
                                    {
                                        forceComp = 0.1;
                                    }

                                    d = th.Position - Position;
                                    // The push points from the explosion centre toward the thing.
                                    Vec3 force = d.Unit * (PowerComp * Force * forceComp);
                                    th.ApplyForce(force);
                                }

                                // Damage stuff
                                if (Damage != 0.0)
                                {
                                    // Damage uses the same power factor, so Damage 40 at half
                                    // Range deals 30.
                                    var damage = new DamageInfo(this, PowerComp * Damage,
                                        DamageClass, jkl.TotalTime);

                                    th.Damage(damage);
                                }
                            }
                        }
                    }
                } while (anyAdded);


            }


            for (int i = 0; i < DebrisTemplates.Count; ++i)
            {
                string templ = DebrisTemplates[i];
                // Each debris thing gets three independent random angles in [0, 360).
                Orient o = new Orient(Program.random.NextDouble() * 360.0, Program.random.NextDouble() * 360.0, Program.random.NextDouble() * 360.0);

                Thing.Create(this, this.jkl, this.SectorId, this.Position, o, templ, Game.Renderer, false, false, false, false);
            }
        }

        public override void Process(double dt, double truedt)
        {
            base.Process(dt, truedt);

            // Perform explosion
            if ((ExplosionFlags & ExplosionFlag.HasBlastPhase) != 0 && this.Timer <= this.BlastTime)
            {
                // Clearing the flag right after the call means PerformExplosion runs at most once.
                // The check happens before Time advances.
                PerformExplosion();
                ExplosionFlags &= ~ExplosionFlag.HasBlastPhase;
            }

            // Time selects the sprite frame in Render and is the only value this class serializes.
            Time += dt;
        }

        public override void Render(Renderer r, WorldRenderer.RenderPassInfo rpi)
        {
            if (rpi.Pass == WorldRenderer.RenderPass.SpecialEffect)
            {
                if (Sector == null) return;

                var sprite = Sprite; // Retrieved just once.
                if (sprite == null || sprite.Entries.Count == 0)
                    return;

                Sprite.Entry e = this.Sprite.Entries[0];
                Material m = Resource.GetMaterial(e.Material);
                if (m == null) return;

                // Frames advance at 10 per second of Time and hold at the last cel. Time 0.34
                // gives round(3.4) = 3, and with 8 cels Time 2.0 gives 20, capped to 7.
                double framePS = 10;
                int frame = (int)Math.Round(Time * framePS);
                if (frame >= m.NumCels)
                    frame = m.NumCels - 1;

                var tex = r.GetTexture(e.Material, Sector.ColormapName, frame);
                if (tex == null) return;

                Vec3 v = rpi.Camera.Orientation.Forward;

                Vec3 right = Vec3.PosZ ^ v;

                // The sprite entry's offset is rotated by the camera orientation, so it stays
                // fixed relative to the view.
                Vec3 pos = Position + e.Offset.Transformed(rpi.Camera.Orientation.Matrix);

                // These attribute groups cover the blending, culling and lighting state changed
                // below, and PopAttrib restores them.
                const uint flags = gl.COLOR_BUFFER_BIT | gl.ENABLE_BIT | gl.LIGHTING_BIT | gl.POLYGON_BIT;
                gl.PushAttrib(flags);

                r.BindTexture(tex.ID);
                // Culling is off so the quad is visible whichever way its winding faces the
                // camera.
                gl.Disable(gl.CULL_FACE);

                if (WorldRenderer.ColorExtensions)
                {
                    // With color extensions the sprite is added to the scene; otherwise ordinary
                    // alpha blending is used.
                    gl.BlendFunc(gl.ONE, gl.ONE);
                }
                else
                {
                    gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
                }
                r.PushModelMatrix();
                // The model matrix combines the camera orientation with a translation to pos. The
                // vertices below lie in the local X-Z plane at Y = 0, centred on the origin, Width
                // wide and Height tall.
                r.MultModelMatrix(rpi.Camera.Orientation.Matrix * Mat4.Translation(pos));

                gl.Color(Color4.white());
                gl.Begin(gl.POLYGON);

                // Texture (0,0) maps to the top-left corner at +Z and (1,1) to the bottom-right at
                // -Z. Every normal points opposite the camera's forward vector.
                gl.TexCoord(new Vec2(0, 0));
                gl.Normal(-v);
                gl.Vertex(new Vec3(-e.Width / 2, 0, e.Height / 2));

                gl.TexCoord(new Vec2(1, 0));
                gl.Normal(-v);
                gl.Vertex(new Vec3(e.Width / 2, 0, e.Height / 2));

                gl.TexCoord(new Vec2(1, 1));
                gl.Normal(-v);
                gl.Vertex(new Vec3(e.Width / 2, 0, -e.Height / 2));

                gl.TexCoord(new Vec2(0, 1));
                gl.Normal(-v);
                gl.Vertex(new Vec3(-e.Width / 2, 0, -e.Height / 2));

                gl.End();

                r.PopModelMatrix();

                // Blending and culling are set back explicitly before PopAttrib restores the saved
                // attributes.
                gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);
                gl.Enable(gl.CULL_FACE);

                gl.PopAttrib();
            }
        }
    }
}
