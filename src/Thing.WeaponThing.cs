/*
 * A weapon Thing that reads its damage, damage class, flesh-hit template and range from template
 * arguments and copies them into slomo clones. On each Process call where the InstantImpact flag
 * is set and Range is positive, it casts a ray forward and damages any thing it hits. It then
 * spawns an impact effect and destroys itself. WeaponFlags reads and writes the same bits as the
 * base TypeFlags.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Valvilio
{
	//	Weapon Thing
	public class WeaponThing : Thing
	{
		[Flags]
		public enum FireProjectileFlag : uint
		{
			ScaleVelocityFromFlex = (1 << 0),
			ScaleDamageFromFlex = (1 << 1),
			ScaleForceFromFlex = (1 << 2),
			DeferToKeyMarker = (1 << 3),
			Unknown0 = (1 << 4),
			AutoAim = (1 << 5),
			AutoAimMultiplayer = (1 << 6)
		}

		[Flags]
		public enum WeaponFlag : uint
		{
			NoDamageToShooter = (1 << 0),
			Unknown1 = (1 << 1),
			ExplodesWhenHitSurfaceOrMaybeDebris = (1 << 2),
			ExplodesWhenHitsThingOrMaybeDebris = (1 << 3),
			Unknown2 = (1 << 4),
			Unknown3 = (1 << 5),
			Unknown4 = (1 << 6),
			SticksToWalls = (1 << 7),
			ExplodesAfterTimer = (1 << 8),
			ExplodesFromExplosions = (1 << 9),
			ReflectsOnMagsealed = (1 << 10),
			SticksToThings = (1 << 11),
			CloseProximityTrigger = (1 << 12),
			InstantImpact = (1 << 13),
			DamageDecay = (1 << 14),
			Trail = (1 << 15),
			ShortThrow = (1 << 16),
			Unknown9 = (1 << 17),
			Unknown10 = (1 << 18),
			ReflectsOnSurfaces = (1 << 19),
			Unknown12 = (1 << 20),
			Unknown13 = (1 << 21),
			ExplodesWhenFloorHit = (1 << 22),
			Unknown14 = (1 << 23),
		}

		/// <summary>
		/// This is a typed view over TypeFlags, so setting it replaces every bit at once.
		/// </summary>
		public WeaponFlag WeaponFlags
		{
			get { return (WeaponFlag)TypeFlags; }
			set { TypeFlags = (uint)value; }
		}

		/// <summary>
		/// The base class gets the first chance at each argument, and only names it rejects are
		/// checked here. It returns false when neither the base nor this switch knows the name.
		/// </summary>
		protected override bool _ParseArg(string name, Flex param)
		{
			if (base._ParseArg(name, param))
				return true;

			switch (name)
			{
				case "damage":
					Damage = param.AsDouble;
					break;

				case "damageclass":
					DamageClass = (DamageInfo.TypeFlag)param.AsInt;
					break;

				case "fleshhit":
					FleshHitTemplate = param.Text;
					break;

				case "range":
					Range = param.AsDouble;
					break;

				default:
					return false;
			}

			return true;
		}

		public double Damage;
		public DamageInfo.TypeFlag DamageClass;
		public string FleshHitTemplate = String.Empty;
		public double Range;
		/// <summary>
		/// A weapon with Light above zero never casts shadows, whatever the base class allows.
		/// </summary>
		public override bool CanCastShadows { get { return Light > 0 ? false : base.CanCastShadows; } }
		public override double RenderL33tHaxDetailDist { get { return 3; } }
		public override bool AllowBumpMap { get { return false; } }

		public WeaponThing(JKL _jkl, int _ID, int _UniqueID)
			: base(_jkl, _ID, _UniqueID)
		{
		}

		protected override
			void _CloneForSlomo(Thing _r, bool allowPuppet)
		{
			base._CloneForSlomo(_r, allowPuppet);

			// The cast requires the clone target to be a WeaponThing. The weapon fields are copied
			// after the base copy has run.
			WeaponThing r = (WeaponThing)_r;
			r.Damage = Damage;
			r.DamageClass = DamageClass;
			r.FleshHitTemplate = FleshHitTemplate;
			r.Range = Range;
		}

		public WeaponThing(Thing parent, JKL jkl, int _ID, int _SectorId,
			Vec3 pos, Orient orient, bool ignoreTemplateOrient, Template t, Renderer r)
			: base(parent, jkl, _ID, _SectorId, pos, orient, ignoreTemplateOrient, t, r)
		{
		}

		public override void Process(double dt, double truedt)
		{
			// Base processing runs first each frame, before any instant-impact ray is cast.
			base.Process(dt, truedt);

			if ((WeaponFlags & WeaponThing.WeaponFlag.InstantImpact) != 0)
			{
				// If Range is zero or negative, an InstantImpact weapon casts no ray and is not
				// destroyed here.
				if (Range > 0)
				{
					//Cast ray
					JKL.RaycastResult hit = jkl.CastLineClosest(this.Sector, Position, Position + (Orientation.Forward * Range),
						false, false, false, false, true, true, true, false, true, true, this);

					if (hit != null)
					{
						bool fleshHit = false;
						if (hit.Thing != null)
						{
							// A thing that is not an Actor is never a flesh hit through the Droid
							// default; an Actor counts only when its Droid flag is clear.
							fleshHit = (((hit.Thing as Actor)?.ActorFlags ?? Actor.ActorFlag.Droid) & Actor.ActorFlag.Droid) == (Actor.ActorFlag)0;
							// The damage is credited to Owner and stamped with the level's total
							// time. This happens even when the hit is not flesh.
							hit.Thing.Damage(new DamageInfo(Owner, Damage, DamageClass, Game.Level.TotalTime));
						}

						// A flesh hit uses FleshHitTemplate and anything else uses
						// ExplodeThingTemplate; an empty template spawns no effect. It is made at the
						// hit point, in the sector of the surface or thing hit.
						string templ = fleshHit ? FleshHitTemplate : ExplodeThingTemplate;
						if (!String.IsNullOrEmpty(templ))
							explosionThing = Create(Owner, jkl, hit.Surface != null ? hit.Surface.Sector.ID : hit.Thing.SectorId, hit.IntersectionPoint, Orientation, JK.GetTemplate(templ), Game.Renderer, false, false, false, false);
					}

					// This runs whenever Range is positive, whether or not the ray hit anything.
					// An instant-impact weapon with a positive range therefore lasts a single
					// Process call.
					Destroy();
				}
			}
		}
	}
}
