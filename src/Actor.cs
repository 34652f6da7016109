/*
 * Models a self-moving game character: its armed mode, flag sets, aiming, faction hostility,
 * movement thrust, lightsabers, saber scorch marks, serialization and template transformation.
 * Process runs once per tick. It lets the Brain act, builds Thrust from MovementFlags, pushes head
 * and turret angles into the model's hierarchy rotations, and animates saber length. It then casts
 * each blade into the world to feed the per-saber SaberScorchSystem, record trail entries, and
 * apply saber hits. The two scorch systems keep the scorch polylines that AccumulateSpecialLights
 * and RenderWorld read later. _SerializeTo and _SerializeFrom must write and read the same fields
 * in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Valvilio
{
	/// <summary>
	/// Represents an object that is capable of more intelligent behavior. Moves under its own power. Players, NPCs, and animals are actors.
	/// </summary>
	public class Actor : Thing
	{
		/// <summary>
		/// The numeric values matter: the Armed setter passes them to the puppet as int, and the
		/// serializer stores them as int.
		/// </summary>
		public enum ArmedMode
		{
			/// <summary>
			/// The actor has a holstered pistol.
			/// </summary>
			Gun = 1,

			/// <summary>
			/// The actor has a holstered lightsaber.
			/// </summary>
			Saber = 2,

			/// <summary>
			/// The actor has no holstered weaponry.
			/// </summary>
			Unarmed = 0,
		}

		/// <summary>
		/// Bits held in SuperFlags, which are serialized and changed by scripts through
		/// SetSuperFlags and ClearSuperFlags.
		/// </summary>
		[Flags]
		public enum SuperFlag : uint
		{
			/// <summary>
			/// Bits are combined with OR, so several supercharges can be active at once.
			/// </summary>
			WeaponSupercharge		= 1u << 0,
			ShieldSupercharge		= 1u << 1,
			ForceBoost				= 1u << 2,
		};

		/// <summary>
		/// Input bits that Process turns into a model-relative Thrust each tick; opposite pairs
		/// cancel when both are set.
		/// </summary>
		[Flags]
		public enum MovementFlag : uint
		{
			/// <summary>
			/// No bits set, so Process produces zero thrust apart from the Killed reset.
			/// </summary>
			None			= 0u,
			/// <summary>
			/// Forward and Backward are tested as a pair: with both set, neither branch in Process
			/// adds thrust.
			/// </summary>
			Forward			= 1u << 0,
			Backward		= 1u << 1,
			/// <summary>
			/// StrafeLeft and StrafeRight cancel the same way as Forward and Backward.
			/// </summary>
			StrafeLeft		= 1u << 2,
			StrafeRight		= 1u << 3,
			/// <summary>
			/// Crouch halves grounded thrust, and it takes precedence over Run when both are set.
			/// </summary>
			Crouch			= 1u << 4,
			/// <summary>
			/// Doubles grounded thrust only when Crouch is not set.
			/// </summary>
			Run				= 1u << 5,
			/// <summary>
			/// Up and Down only apply when the actor can fly or is unattached in an underwater
			/// sector.
			/// </summary>
			Up				= 1u << 6,
			Down			= 1u << 7,
		};

		/// <summary>
		/// Backing field; writing it directly, as _CloneForSlomo does, skips the puppet update that
		/// the Armed setter performs.
		/// </summary>
		private ArmedMode _Armed = ArmedMode.Gun;

		/// <summary>
		/// What is the armed-ness of the actor?
		/// </summary>
		public ArmedMode Armed
		{
			get
			{
				// Plain read; the value is not recomputed from the weapon templates here.
				return this._Armed;
			}
			set
			{
				// The field is stored first, so the value is kept even when no puppet exists yet.
				this._Armed = value;
				// With a puppet, the puppet's armed mode follows the new value at once, so
				// animation sets switch without an extra call.
				if (this.SithPuppet != null)
				{
					this.SithPuppet.SetArmedMode((int)value);
				}
			}
		}

		/// <summary>
		/// Strength of extra speed modifier given by the actor.
		/// </summary>
		public double ExtraSpeed;

		/// <summary>
		/// Read by Process to build Thrust; the flags are copied into slow-motion clones.
		/// </summary>
		public MovementFlag MovementFlags;

		/// <summary>
		/// When non-null after template parsing, the constructors and TransformInto build a Brain
		/// from it.
		/// </summary>
		public AIClass AIClass;

		/// <summary>
		/// Runs in Process for non-local actors; TransformIntoPlayer sets it to null so the
		/// player's own input drives the actor.
		/// </summary>
		public Brain Brain;

		/// <summary>
		/// Written and restored by the serializer and copied into slow-motion clones.
		/// </summary>
		public SuperFlag SuperFlags;

		public double LightIntensity;

		/// <summary>
		/// Added to body pitch by AimOrientation when UseHeadPitch is set, and written into the
		/// IndyHip joint by Process.
		/// </summary>
		public double HeadPitch;
		/// <summary>
		/// Used only when the AnimClass has a TurretYaw joint; otherwise aim yaw comes from body
		/// orientation.
		/// </summary>
		public double TurretYaw;
		public double TurretPitch;

		/// <summary>
		/// Cached blade colour sampled from the side material; null means it must be sampled again.
		/// </summary>
		private Color4? saberColor;
		/// <summary>
		/// The material name the cached colour came from, compared against SaberMaterialSide to
		/// detect a change.
		/// </summary>
		private string saberColorSaberMaterialSide;

        public override double RenderL33tHaxDetailDist { get { return 8.5; } }

		public override bool AllowBumpMap { get { return true; } }

		/// <summary>
		/// Stored in the inherited TypeFlags through the ActorFlags property, so both names share
		/// the same bits.
		/// </summary>
		[Flags]
		public enum ActorFlag : uint
		{
			/// <summary>
			/// Actor should use head pitch to turn their head.
			/// </summary>
			UseHeadPitch = (1u << 0), // ALWAYSTHINK

			/// <summary>
			/// The actor shines too!
			/// </summary>
			Fieldlight = (1u << 2), // GLOWING

			/// <summary>
			/// Nothing can hurt this actor.
			/// </summary>
			Invulnerability = (1u << 3), // INVULNERABLE

			/// <summary>
			/// Head is pointing straight ahead by default
			/// </summary>
			HeadCentered = (1u << 4), // UPRIGHT

			/// <summary>
			/// Explodes when killed!!
			/// </summary>
			ExplodeWhenKilled = (1u << 5), // EXPLODEONDEATH

			/// <summary>
			/// Self-explanatory
			/// </summary>
			CannotDrown = (1u << 6), // UNDERWATERIMMUNITY

			/// <summary>
			/// Can't be seen by the player.
			/// </summary>
			Invisibility = (1u << 7), // NODRAW

			/// <summary>
			/// Puts "(disabled)" in the name and makes this actor harder to upset.
			/// </summary>
			Droid = (1u << 8), // TAGGABLE

			/// <summary>
			/// Plays themes !!
			/// </summary>
			Boss = (1u << 9), // NODAMAGE

			/// <summary>
			/// Can't hear stuff
			/// </summary>
			Deaf = (1u << 10), // ISDEAF

			/// <summary>
			/// Can't see at all.
			/// </summary>
			Blind = (1u << 11), // ISBLIND

			/// <summary>
			/// Yellow fire things for invincible stuff.
			/// </summary>
			BlockingAttacks = (1u << 13), // BLOCKINGATTACKS

			/// <summary>
			/// Part of the same bit set stored in TypeFlags.
			/// </summary>
			CanSeeInvisible = (1u << 15),

			/// <summary>
			/// Part of the same bit set stored in TypeFlags.
			/// </summary>
			Screaming = (1u << 16), // SCREAMING

			/// <summary>
			/// when FireProjectile method is called, it then prepares to fire the projectile
			/// at a keyframe instead of instantly. This flag must be set!
			/// </summary>
			DeferFireProjectileToKeyframe = (1u << 17), // FIREPROJECTILEDEFERRED

			/// <summary>
			/// Part of the same bit set stored in TypeFlags.
			/// </summary>
			PartiallyImmobilized = (1u << 18), // PARTIALRIGIDBODY

			/// <summary>
			/// This actor can't shoot underwater
			/// </summary>
			CannotShootUnderwater = (1u << 19), // CANNOTSHOOTINWATER

			/// <summary>
			/// This actor can't be autotargeted.
			/// </summary>
			CannotBeAutotargeted = (1u << 20), // CANNOTBEAUTOTARGETED

			/// <summary>
			/// This actor cannot move at all anymore.
			/// </summary>
			TotallyImmobilized = (1u << 21), // TOTALLYRIGIDBODY

			/// <summary>
			/// Part of the same bit set stored in TypeFlags.
			/// </summary>
			FallingToDeath = (1u << 22), // STASIS

			/// <summary>
			/// This actor does not act in retribution of attacks!!!
			/// 
			/// Only works for friendlies!!!
			/// </summary>
			NoHud = (1u << 23), // NORIPOSTE

			/// <summary>
			/// Part of the same bit set stored in TypeFlags.
			/// </summary>
			DamageOtherFullRate = (1u << 24), // DAMAGEOTHERFULLRATE

			/// <summary>
			/// Part of the same bit set stored in TypeFlags.
			/// </summary>
			CanSeeInDark = (1u << 25), // SEEINDARK

			/// <summary>
			/// Bit 31 is the top bit of the uint, so the serializer's (int)(uint) cast turns a
			/// value with it set into a negative int.
			/// </summary>
			CauseVisibleCornerBrackets = (1u << 31), // GIVEPROXIMITYALERT
		};

		/// <summary>
		/// Typed view of TypeFlags: reads cast the uint to ActorFlag and writes cast it back, so
		/// nothing is stored separately.
		/// </summary>
		public ActorFlag ActorFlags
		{
			get { return (ActorFlag)this.TypeFlags; }
			set { this.TypeFlags = (uint)value; }
		}

		/// <summary>
		/// JK (not JO nor MSS) specific flags.
		/// </summary>
		[Flags]
		public enum JKFlag : ushort
		{
			/// <summary>
			/// The ushort base keeps every bit within the 16 bits that the serializer and the Flex
			/// flag helpers mask to.
			/// </summary>
			HasSaber				= (1 << 0),
			SaberCollision			= (1 << 1),
			/// <summary>
			/// Process grows CurSaberLen while this bit is set and clears it once the blade reaches
			/// SaberLength.
			/// </summary>
			SaberIgniting			= (1 << 2),
			/// <summary>
			/// Process shrinks CurSaberLen only while HasSaber is clear and this bit is set, and
			/// clears it at zero.
			/// </summary>
			SaberExtinguishing		= (1 << 3),
			/// <summary>
			/// Without this bit, Process handles only saber index 0 and skips the secondary blade.
			/// </summary>
			TwoSabers				= (1 << 4),
            /// <summary>
            /// RenderDebug draws a cyan highlight around the actor while this bit is set.
            /// </summary>
            PersuasionTwinkling     = (1 << 5),
		};

		/// <summary>
		/// Backing store for JKFlags; the accessor adds no side effects.
		/// </summary>
		private JKFlag _JKFlags;

		public JKFlag JKFlags
		{
			get { return this._JKFlags; }
			set { this._JKFlags = value; }
		}

        /// <summary>
        /// Chooses the animation mode from the armed state and whether the current sector is
        /// underwater.
        /// </summary>
        public AnimClass.ModeType CurrentMode
        {
            get
            {
                // Reads Sector once; a null sector falls through to the dry-land modes.
                Sector sect = this.Sector;
                if (sect != null)
                {
                    // Underwater sectors map each armed mode to its swimming variant, for example
                    // Saber to SaberSwimming.
                    if ((sect.Flags & Sector.Flag.Underwater) != 0)
                    {
                        if (this.Armed == ArmedMode.Gun)
                        {
                            return AnimClass.ModeType.GunSwimming;
                        }
                        if (this.Armed == ArmedMode.Saber)
                        {
                            return AnimClass.ModeType.SaberSwimming;
                        }
                        return AnimClass.ModeType.UnarmedSwimming;
                    }
                }
                // On land or with no sector, Gun and Saber pick their drawn modes, and Unarmed
                // gets Default.
                if (this.Armed == ArmedMode.Gun)
                {
                    return AnimClass.ModeType.GunDrawn;
                }
                if (this.Armed == ArmedMode.Saber)
                {
                    return AnimClass.ModeType.SaberDrawn;
                }
                return AnimClass.ModeType.Default;
            }
        }

        /// <summary>
        /// Writes the actor's fields after the base Thing data; _SerializeFrom must read them in
        /// exactly this order and with the same types.
        /// </summary>
        public override void _SerializeTo( ZipUtil zip , bool frameRecord )
		{
            base._SerializeTo( zip , frameRecord );
			zip.WriteDouble( this.ExtraSpeed );
			// The double cast keeps the bit pattern, so a flag in bit 31 is stored as a negative
			// int and restored unchanged.
			zip.WriteInt( (int)(uint)this.ActorFlags );
			// JKFlags are widened from ushort to int, so only the low 16 bits are ever stored.
			zip.WriteInt( (ushort)this.JKFlags );
			zip.WriteInt( (int)(uint)this.SuperFlags );
			// Armed goes out as its numeric enum value: 0, 1 or 2.
			zip.WriteInt( (int)this.Armed );
			zip.WriteDouble( this.MinHeadPitch );
			zip.WriteDouble( this.MaxHeadPitch );
			zip.WriteDouble( this.HeadPitch );
			zip.WriteDouble( this.TurretYaw );
			zip.WriteDouble( this.TurretPitch );
			zip.WriteBool( this.SaberEnable );
		}

		/// <summary>
		/// Mirror of _SerializeTo; any change to one method must be made to the other, or every
		/// later field is read from the wrong offset.
		/// </summary>
		public override void _SerializeFrom( ZipUtil zip , bool frameRecord )
		{
            base._SerializeFrom( zip , frameRecord );
			this.ExtraSpeed = zip.ReadDouble();
			this.ActorFlags = (Actor.ActorFlag)zip.ReadInt();
			this.JKFlags = (Actor.JKFlag)zip.ReadInt();
			this.SuperFlags = (Actor.SuperFlag)zip.ReadInt();
			// Assigning through the Armed setter also updates the puppet's armed mode when a
			// puppet is present.
			this.Armed = (Actor.ArmedMode)zip.ReadInt();
			this.MinHeadPitch = zip.ReadDouble();
			this.MaxHeadPitch = zip.ReadDouble();
			this.HeadPitch = zip.ReadDouble();
			this.TurretYaw = zip.ReadDouble();
			this.TurretPitch = zip.ReadDouble();
			this.SaberEnable = zip.ReadBool();
		}

		/// <summary>
		/// Get aim orientation of this actor, if any.
		/// 
		/// If actor has HeadPitch flag, then their head center orientation is factored in here.
		/// Otherwise if their AnimClass has a turret, then they have a truly independent aim orient
		/// and this factors in that information.
		/// </summary>
		public Orient AimOrientation
		{
			// Starts from body orientation, adds head pitch when UseHeadPitch is set, then applies
			// turret joint angles as a further rotation.
			get
			{
				Orient o;

				o = this.Orientation;
				if( (this.ActorFlags & ActorFlag.UseHeadPitch) != 0 )
				{
					// Head pitch is a plain offset on the body pitch; for example, body pitch 10
					// and HeadPitch 15 give 25.
					o.pitch += HeadPitch;
				}

				// Turret angles are taken only for joints the AnimClass actually has, so actors
				// without a turret keep zero offsets.
				Orient turretAngles = Orient.Zero;
				if( this.AnimClass != null && this.AnimClass.Joints.ContainsKey( AnimClass.JointType.TurretPitch ) )
				{
					turretAngles.pitch = this.TurretPitch;
				}
				if( this.AnimClass != null && this.AnimClass.Joints.ContainsKey( AnimClass.JointType.TurretYaw ) )
				{
					turretAngles.yaw = this.TurretYaw;
				}
				// Skipped when both turret angles are zero, which avoids a quaternion round trip;
				// otherwise body then turret rotations are multiplied so the turret turns relative
				// to the body.
				if( turretAngles != Orient.Zero )
				{
					Quat a = Quat.FromOrient( o );
					Quat b = Quat.FromOrient( turretAngles );
					o = (a * b).Orient;
				}

				return o;
			}
		}

		/// <summary>
		/// Gets aim pitch (not body pitch) of the actor.
		/// </summary>
		/// <returns></returns>
		public double GetAimPitch()
		{
			// Priority order is head pitch, then turret pitch, then body pitch, the same order
			// SetAimPitch uses for its first two cases.
			if( (this.ActorFlags & ActorFlag.UseHeadPitch) != 0 )
			{
				return this.HeadPitch;
			}
			if( this.AnimClass != null && this.AnimClass.Joints.ContainsKey( AnimClass.JointType.TurretPitch ) )
			{
				return this.TurretPitch;
			}
			return this.Orientation.pitch;
		}

		/// <summary>
		/// Sets aim pitch (not body pitch) of the actor.
		/// </summary>
		/// <param name="deg"></param>
		public void SetAimPitch( double deg )
		{
			// Head pitch is clamped to [MinHeadPitch, MaxHeadPitch]; with the defaults, a request
			// of 95 becomes 80 and a request of -100 becomes -80.
			if( (this.ActorFlags & ActorFlag.UseHeadPitch) != 0 )
			{
				// clamp to max offset
				this.HeadPitch = Math.Min( this.MaxHeadPitch , Math.Max( this.MinHeadPitch , deg ) );
			}
			else if( this.AnimClass != null && this.AnimClass.Joints.ContainsKey( AnimClass.JointType.TurretPitch ) )
			{
				// Turret pitch is stored without clamping. If the actor has neither head pitch nor
				// a turret pitch joint, the call changes nothing.
				this.TurretPitch = deg;
			}
		}

		/// <summary>
		/// Groups of templates used by CheckFactionEnemies; Undefined is never hostile.
		/// </summary>
		public enum Faction
		{
			Undefined,
			Player,
			Civilian,
			Empire,
			Reeyee,
			Tuskan,
			Animal,
		};

		/// <summary>
		/// Maps a template name to its faction, ignoring case; any name not listed returns
		/// Undefined.
		/// </summary>
		static public Faction GetFaction( string templateName )
		{
			// ToLower makes the lookup case-insensitive, so "Stormtroop" and "STORMTROOP" both
			// match "stormtroop".
			switch( templateName.ToLower() )
			{
				case "walkplayer": return Faction.Player;
				case "jan": return Faction.Player;
				case "weegee": return Faction.Player;

				case "max": return Faction.Animal;
				case "mynok": return Faction.Animal;
				case "octopus": return Faction.Animal;
				case "kelldragon": return Faction.Animal;
				case "sucker": return Faction.Animal;

				case "ugsit": return Faction.Civilian;
				case "ug": return Faction.Civilian;
				case "u2": return Faction.Civilian;
				case "nman1": return Faction.Civilian;
				case "woman2": return Faction.Civilian;
				case "gwoman2": return Faction.Civilian;
				case "nwoman1": return Faction.Civilian;
				case "woman1": return Faction.Civilian;
				case "mwoman1": return Faction.Civilian;
				case "nwoman2": return Faction.Civilian;
				case "mwoman2": return Faction.Civilian;
				case "man2": return Faction.Civilian;
				case "mman1": return Faction.Civilian;
				case "man1": return Faction.Civilian;
				case "nbartender": return Faction.Civilian;
				case "nman2": return Faction.Civilian;
				case "seethreepio": return Faction.Civilian;
				case "seetoopio": return Faction.Civilian;
				case "powerdroid": return Faction.Civilian;
				case "powerdroid45": return Faction.Civilian;
				case "r2": return Faction.Civilian;
				case "r5": return Faction.Civilian;

				case "tuskan": return Faction.Tuskan;
				case "tuskanbh": return Faction.Tuskan;
				case "tuskangun": return Faction.Tuskan;
				case "tuskanbhgun": return Faction.Tuskan;

				case "greedo": return Faction.Reeyee;
				case "gammorean": return Faction.Reeyee;
				case "reeyeesfist": return Faction.Reeyee;
				case "reeyeesbhgun": return Faction.Reeyee;
				case "reeyeescw": return Faction.Reeyee;
				case "reeyeesbhs": return Faction.Reeyee;
				case "reeyeesgun": return Faction.Reeyee;
				case "reeyees": return Faction.Reeyee;
				case "reeyeesbh": return Faction.Reeyee;
				case "reeyeesbhfist": return Faction.Reeyee;
				case "reeyeess": return Faction.Reeyee;

				case "bosskrld": return Faction.Empire;
				case "bossk": return Faction.Empire;
				case "sariss": return Faction.Empire;
				case "maw": return Faction.Empire;
				case "yun": return Faction.Empire;
				case "yun2": return Faction.Empire;
				case "pic": return Faction.Empire;
				case "boc": return Faction.Empire;
				case "gorc": return Faction.Empire;
				case "jerec": return Faction.Empire;
				case "8t88": return Faction.Empire;
				case "roundturret": return Faction.Empire;
				case "boxturret": return Faction.Empire;
				case "boxturret4": return Faction.Empire;
				case "probedroid": return Faction.Empire;
				case "remote": return Faction.Empire;
				case "robotsentry": return Faction.Empire;
				case "mousebot": return Faction.Empire;
				case "iofficer": return Faction.Empire;
				case "iofficer2": return Faction.Empire;
				case "atst": return Faction.Empire;
				case "iatst": return Faction.Empire;
				case "jatst": return Faction.Empire;
				case "jake": return Faction.Empire;
				case "20storm": return Faction.Empire;
				case "rstorm": return Faction.Empire;
				case "stormtroop": return Faction.Empire;
				case "stormtroop2": return Faction.Empire;
				case "stormtroop3": return Faction.Empire;
				case "stormtroop4": return Faction.Empire;
				case "icommando": return Faction.Empire;
				case "icommandorpt": return Faction.Empire;


				// Unknown templates get Undefined, which CheckFactionEnemies treats as friendly to
				// everyone.
				default: return Faction.Undefined;
			}
		}
		/// <summary>
		/// Looks up the faction from the current TemplateName, so it changes when TransformInto
		/// switches templates.
		/// </summary>
		public Faction GetFaction()
		{
			return GetFaction( this.TemplateName );
		}

		/// <summary>
		/// Returns the other faction of the pair when f is one of a or b and they differ; for
		/// example (Empire, Civilian, Empire) gives Civilian, and (Empire, Player, Animal) gives
		/// null.
		/// </summary>
		static public Faction? IsolateOtherFaction( Faction f , Faction a , Faction b )
		{
			if( a == b ) { return null; }
			if( f == a ) { return b; }
			if( f == b ) { return a; }
			return null;
		}
		/// <summary>
		/// Rules are checked in order: Animal, Empire, Tuskan, Reeyee. The first rule whose faction
		/// is in the pair decides the result.
		/// </summary>
		static public bool CheckFactionEnemies( Faction a , Faction b )
		{
			// Undefined on either side, or the same faction on both sides, is never hostile.
			if( a == Faction.Undefined || b == Faction.Undefined ) { return false; }
			if( a == b ) { return false; }

			Faction? x;
			
			// Animals are hostile to every faction except Tuskan; for example, Animal against
			// Empire gives true.
			x = IsolateOtherFaction( Faction.Animal , a , b );
			if( x != null )
			{
				if( x.Value == Faction.Tuskan ) return false;
				return true;
			}

			// Empire is at peace with Civilian and Reeyee and hostile to the rest, such as Player
			// and Tuskan.
			x = IsolateOtherFaction( Faction.Empire , a , b );
			if( x != null )
			{
				if( x.Value == Faction.Civilian ) return false;
				if( x.Value == Faction.Reeyee ) return false;
				return true;
			}

			// Tuskan-Animal pairs were already decided by the Animal rule, so this rule makes
			// Tuskans hostile to everything else that reaches it.
			x = IsolateOtherFaction( Faction.Tuskan , a , b );
			if( x != null )
			{
				if( x.Value == Faction.Animal ) return false;
				return true;
			}

			// Any pair that reaches this rule and contains Reeyee is hostile, because Empire and
			// Animal pairs were settled earlier.
			x = IsolateOtherFaction( Faction.Reeyee , a , b );
			if( x != null )
			{
				if( x.Value == Faction.Civilian ) return true;
				if( x.Value == Faction.Empire ) return false;
				return true;
			}

			// Only Player-Civilian pairs reach this line, and they count as hostile.
			return true;
		}
		/// <summary>
		/// Returns false for null or non-Actor targets; the local player is hostile to every actor,
		/// and every actor to it. Other pairs are decided by faction.
		/// </summary>
		public bool IsEnemiesWith( Thing o )
		{
			if( o == null ) { return false; }
			Actor a = o as Actor;
			if( a == null ) { return false; }

			// Checked before factions, so the local player's own Player faction never makes it
			// friendly with anyone.
			if( this == Game.LocalPlayer || o == Game.LocalPlayer)
			{
				return true;
			}

			return CheckFactionEnemies( this.GetFaction() , a.GetFaction() );
		}

		/// <summary>
		/// Puts the spectator camera back to no offset, no rotation and zoom 1.
		/// </summary>
		public void ResetSpectator()
		{
			this.SpectatorOffset = Vec3.Zero;
			this.SpectatorOrient = Orient.Zero;
			this.SpectatorZoom = 1.0d;
		}

		/// <summary>
		/// The spectator changes add to the current values rather than setting them, so repeated
		/// calls accumulate.
		/// </summary>
		public void ChangeSpectatorX( double f )
		{
			this.SpectatorOffset.x += f;
		}

		public void ChangeSpectatorZ( double f )
		{
			this.SpectatorOffset.z += f;
		}

		public void ChangeSpectatorPitch( double pitchdiff )
		{
			this.SpectatorOrient.pitch += pitchdiff;
		}

		public void ChangeSpectatorYaw( double yawdiff )
		{
			this.SpectatorOrient.yaw += yawdiff;
		}

		/// <summary>
		/// Relative version of SetAimPitch, so it inherits the same clamping and the same no-op
		/// when there is no head pitch or turret.
		/// </summary>
		public void ChangeAimPitch( double deg )
		{
			this.SetAimPitch( this.GetAimPitch() + deg );
		}

		/// <summary>
		/// Gets aim yaw (turret yaw if any, otherwise body yaw) of the actor.
		/// </summary>
		public double GetAimYaw()
		{
			// A turret yaw joint wins; otherwise aim yaw is the body yaw.
			if( this.AnimClass != null && this.AnimClass.Joints.ContainsKey( AnimClass.JointType.TurretYaw ) )
			{
				return this.TurretYaw;
			}
			return this.Orientation.yaw;
		}

		/// <summary>
		/// Sets aim yaw (turret yaw if any, otherwise body yaw) of the actor.
		/// </summary>
		public void SetAimYaw( double deg )
		{
			// With a turret, only the turret turns and the body keeps its heading.
			if( this.AnimClass != null && this.AnimClass.Joints.ContainsKey( AnimClass.JointType.TurretYaw ) )
			{
				this.TurretYaw = deg;
				return;
			}
			// Orientation is copied, edited and assigned back, so the property setter sees the new
			// yaw.
			Orient o = this.Orientation;
			o.yaw = deg;
			this.Orientation = o;
		}

		/// <summary>
		/// Relative version of SetAimYaw; a body-yaw actor turns its whole body.
		/// </summary>
		public void ChangeAimYaw( double deg )
		{
			this.SetAimYaw( this.GetAimYaw() + deg );
		}

		/// <summary>
		/// Gets the color of the saber blade, sampled from the side material and cached.
		/// </summary>
		public Color4 GetSaberColor()
		{
			// Returns white without sampling when color extensions are off, and leaves the cache
			// untouched.
			if( !WorldRenderer.ColorExtensions )
			{
				return Color4.white();
			}

			//material changed since the color was cached
			if( this.saberColor.HasValue && !String.IsNullOrEmpty( this.saberColorSaberMaterialSide ) && !this.SaberMaterialSide.Equals( this.saberColorSaberMaterialSide ) )
			{
				// Drops the cache when SaberMaterialSide now names a different material, so the
				// next block samples it again.
				this.saberColor = null;
				this.saberColorSaberMaterialSide = null;
			}

			// Samples only when nothing is cached; if the material cannot be loaded, nothing is
			// cached and the method returns white.
			if( !this.saberColor.HasValue )
			{
				// The cache key is recorded only after the material loads, so a failed load is
				// retried on the next call.
				Material mat = Resource.GetMaterial( this.SaberMaterialSide );
				if( mat != null )
				{
					this.saberColorSaberMaterialSide = this.SaberMaterialSide;
					System.Drawing.Bitmap bmp;
					System.Drawing.Bitmap emissiveBmp;
					// Renders the material through the actor's sector colormap, or "dflt.cmp" when
					// the actor has no sector.
					mat.GenerateBitmap( out bmp , out emissiveBmp , Resource.GetColormap( this.Sector != null ? this.Sector.ColormapName : "dflt.cmp" ) , 0 );
					// Takes one pixel from row 0 at x = 11*Width/32; for a 64-pixel-wide bitmap
					// that is x = 22.
					this.saberColor = new Color4( bmp.GetPixel( 11 * bmp.Width / 32 , 0 ) );
					// Both generated bitmaps are disposed right after sampling; only the colour is
					// kept.
					bmp.Dispose();
					if( emissiveBmp != null )
					{
						emissiveBmp.Dispose();
					}
				}
			}

			// Reads the cache once more, since it may still be empty after a failed load.
			Color4? c = this.saberColor;
			if( !c.HasValue )
			{
				return Color4.white();
			}
			return c.Value;
		}

		/// <summary>
		/// Gets the world coordinates of a saber blade's start and end.
		/// </summary>
		public bool GetSaberCoords( bool primary , out Vec3 start , out Vec3 end , double? lengthOverride = null , bool firstPerson = false )
		{
			// Outputs start as zero vectors, so callers get defined values even when the method
			// returns false.
			start = Vec3.Zero;
			end = Vec3.Zero;

			Mat4? m = null;
			// In first person, the blade is placed from the local player's POV matrix combined
			// with the camera's POV matrix instead of the model joint.
			if( firstPerson )
			{
				// Uses Game.LocalPlayer rather than this actor, so it only makes sense when called
				// for the local player, as Process does.
				m = Game.LocalPlayer.GetPOVMatrix( 5 );
				if( m.HasValue )
				{
					m = m.Value * Game.WorldRenderer.povmat( Game.WorldRenderer.Camera );
				}
			}
			else
			{
				// When this actor is the one shown in the animation timeline, the joint matrix is
				// taken from the timeline pose.
				bool fromTimeline = (this == Program.MainForm.animTimeline1.Thing);
				// The primary blade comes from the PrimaryWeaponFire joint and the secondary blade
				// from SecondaryWeaponFire.
				m = this.GetJointMatrix( primary ? AnimClass.JointType.PrimaryWeaponFire : AnimClass.JointType.SecondaryWeaponFire , fromTimeline );
			}

			// Without a matrix, for example a missing joint, no coordinates are produced and
			// callers skip this blade.
			if( !m.HasValue )
			{
				return false;
			}

			start = Vec3.Zero;
			// The blade runs along local +Y from the hilt. Its length is the override when given,
			// otherwise CurSaberLen; with 0.12, end is (0, 0.12, 0) before transforming.
			end = start + new Vec3( 0.0d , 1.0d , 0.0d ) * (lengthOverride.HasValue ? lengthOverride.Value : this.CurSaberLen);
			// Both points are moved from joint space into world space by the same matrix.
			start.Transform( m.Value );
			end.Transform( m.Value );
			return true;
		}

		/// <summary>
		/// Material of the blade's side.
		/// </summary>
		public String SaberMaterialSide = String.Empty;

		/// <summary>
		/// Tippy top of the Saber, color...
		/// </summary>
		public String SaberMaterialTip = String.Empty;

		/// <summary>
		/// Descriptor of the saber blade transform
		/// </summary>
		public double SaberBaseRadius = 0.003;
		/// <summary>
		/// Radius at the blade tip; together with SaberBaseRadius it sets how wide scorch marks are
		/// at each hit distance.
		/// </summary>
		public double SaberTipRadius = 0.001;
		/// <summary>
		/// Full blade length; CurSaberLen grows toward it while igniting and scorch width is scaled
		/// by hit distance over it.
		/// </summary>
		public double SaberLength = 0.12;



		/// <summary>
		/// Template names spawned at saber hit points: wall hits, flesh hits and blocked clashes.
		/// </summary>
		public string SaberTemplateWallHit = "+ssparks_wall";
		public string SaberTemplateFleshHit = "+ssparks_blood";
		public string SaberTemplateClash = "+ssparks_saber";

		//SABER SYSTEM
		/// <summary>
		/// Represents an entry of a saber's blade coords
		/// </summary>
		public class SaberCoordEntry
		{
			/// <summary>
			/// Seconds since the entry was recorded; Process adds dt each tick and removes the
			/// entry once it reaches decaytime.
			/// </summary>
			public double time;
			public double decaytime;
			public Vec3 saberStart;
			public Vec3 saberEnd;
			/// <summary>
			/// Fades linearly from 1 to 0 over the entry's life; for example time 0.05 with
			/// decaytime 0.1 gives 0.5.
			/// </summary>
			public double alphaScalar
			{
				get
				{
					double a = this.time / this.decaytime;
					a = 1.0 - a;
					return a;
				}
			}

			/// <summary>
			/// time starts at 0, so a new entry has full alpha.
			/// </summary>
			public SaberCoordEntry( Vec3 _saberStart , Vec3 _saberEnd , double _decaytime )
			{
				this.saberStart = _saberStart;
				this.saberEnd = _saberEnd;
				this.decaytime = _decaytime;
			}
		}

		/// <summary>
		/// Limits applied by SetAimPitch when UseHeadPitch is set; templates can change them
		/// through minheadpitch and maxheadpitch.
		/// </summary>
		public double MinHeadPitch = -80.0d;
		public double MaxHeadPitch = 80.0d;

		/// <summary>
		/// Spectator camera adjustments; ResetSpectator restores these starting values.
		/// </summary>
		public Vec3 SpectatorOffset = Vec3.Zero;
		public Orient SpectatorOrient = Orient.Zero;
		public double SpectatorZoom = 1.0d;

		

		/// <summary>
		/// One trail history per blade: index 0 for the primary saber and index 1 for the
		/// secondary.
		/// </summary>
		public List<SaberCoordEntry>[] SaberCoordsHistory = new List<SaberCoordEntry>[ 2 ]
		{
			new List<SaberCoordEntry>() ,
			new List<SaberCoordEntry>() ,
		};

		//these last saber hits
		public List<object> SaberHitStuff = new List<object>();

		/// <summary>
		/// Does actor have saber out
		/// </summary>
		public bool SaberEnable;

		
		/// <summary>
		/// Base saber normal damage.
		/// </summary>
		public double SaberDamage;

		/// <summary>
		/// Blade length used for saber collision.
		/// </summary>
		public double SaberEnableLength;

		/// <summary>
		/// Current blade length.
		/// </summary>
		public double CurSaberLen = 0.0d;

		/// <summary>
		/// Besides being a trail alpha, this 0.2 is used as the minimum seconds between saber spark
		/// effects, as the persuasion highlight alpha, and as the IJIF player light value.
		/// </summary>
		public const double SaberTrailAlpha = 0.2;

        /// <summary>
        /// Orange used for scorch glow lights and for the emissive scorch pass.
        /// </summary>
        public Color4 scorchColor = new Color4(1.0d, 0.45d, 0.08d);

		/// <summary>
		/// Represents a polyline of connected polygons that form a nice visible line for the saber
		/// scorch
		/// </summary>
		public class SaberScorchPolyline
		{
			/// <summary>
			/// Normal of the surface plane the polyline lies on; it is used to offset the glow
			/// light and as the GL normal when drawing.
			/// </summary>
			public Vec3 normal;
			/// <summary>
			/// Lighting at the scorch site, sampled once when the polyline starts, used to tint the
			/// non-emissive pass.
			/// </summary>
			public Color4 StaticLightColor;
			/// <summary>
			/// Counts down from MaxScorchTime; ProcessSaberScorch removes the polyline at zero or
			/// below.
			/// </summary>
			public double time; // seconds till it gets deleted
			/// <summary>
			/// Quads of the scorch strip, each with vertices 0 and 1 at the earlier hit and
			/// vertices 2 and 3 at the later hit.
			/// </summary>
			public List<Poly3> polys = new List<Poly3>();
			/// <summary>
			/// Stays 1 for the first 2.84 s, then falls linearly to 0 over 4 s. With time 10, 6 s
			/// have passed, 3.16 s after the hot period, giving 0.21.
			/// </summary>
			public double HeatAmount
			{
				get
				{
					double timeExpended = MaxScorchTime - this.time;
					const double stayHotTime = 4.0d * 0.71d;
					timeExpended = Math.Max( 0.0d , timeExpended - stayHotTime );
					return MathLib.Clamp( (4.0d - timeExpended) / 4.0d , 0.0d , 1.0d );
				}
			}
		}

		/// <summary>
		/// Saber hit position kept for debug display; Process removes it after 1.5 s.
		/// </summary>
		public class SaberHitDebugPoint
		{
			public Vec3 Position;
			public DateTime Timestamp;
		}

		/// <summary>
		/// One saber-surface contact with the blade radius at the hit distance; timestamps group
		/// contacts into strips.
		/// </summary>
		public class SaberScorchPoint
		{
			public JKL.RaycastResult result;
			public double hitSaberRadius;
			public DateTime timestamp;
		}

		/// <summary>
		/// Scorch state for one blade: pending hit points, the drawn polylines, and the looping
		/// sound, light and sparks shown while scorching. AddScorchPoint feeds it and
		/// ProcessSaberScorch ages it each tick.
		/// </summary>
		public class SaberScorchSystem
		{
			/// <summary>
			/// Level time of the last spark spawn, used to decide whether to move the current
			/// sparks or create new ones.
			/// </summary>
			private double scorchBzzt_lastSparkTime = 0.0d;

			/// <summary>
			/// The time accepted scorch started at (and is, potentially, the timeslope as polylines are removed for expending their time)
			/// </summary>
			public DateTime scorchBzzt_startedTimestamp;

			/// <summary>
			/// Scorch sound loop channel
			/// </summary>
			private Audio.Channel scorchBzztChannel = null;

			/// <summary>
			/// Scorch sound light
			/// </summary>
			private WorldRenderer.LightInstance scorchBzztLight = null;

			/// <summary>
			/// Pointer to the spark thing thats burning
			/// </summary>
			private Thing scorchBzztSparks = null;

			/// <summary>
			/// Represents the saber's scorch system
			/// </summary>
			public List<SaberScorchPoint> SaberScorchHistory = new List<SaberScorchPoint>();

			/// <summary>
			/// Represents visible saber scorch that will be actually drawn
			/// If there's no surface-bound collision caused by the saber, then nothing is added to this list.
			/// </summary>
			public List<SaberScorchPolyline> SaberScorchLines = new List<SaberScorchPolyline>();

			/// <summary>
			/// Polyline being extended by the current stroke; null means the next qualifying
			/// segment starts a new one.
			/// </summary>
			public SaberScorchPolyline curPolyline = null;

			/// <summary>
			/// Creates and registers the spark particle template the first time it is read, then
			/// returns its fixed name; later reads find it already registered.
			/// </summary>
			public string SparkTemplateName
			{
				get
				{
					if( JK.GetTemplate( "+scorchspark_internal" ) == null )
					{
						// Built in code with parent "none", so none of its properties come from
						// another template.
						Template particletemp = new Template
						{
							Name = "+scorchspark_internal" ,
							ParentName = "none" ,
						};

						// modify it.
						particletemp.AddProperty( "type" , "particle" );
						particletemp.AddProperty( "move" , "physics" );
						particletemp.AddProperty( "timer" , 0.13d );
						particletemp.AddProperty( "mass" , 0.05d );
						particletemp.AddProperty( "physflags" , 0x400200 );
						particletemp.AddProperty( "typeflags" , 49 );
						particletemp.AddProperty( "material" , "embers.mat" );
						particletemp.AddProperty( "range" , 0.005d );
						particletemp.AddProperty( "rate" , 4.0d );
						particletemp.AddProperty( "maxthrust" , 9.0d );
						particletemp.AddProperty( "elementsize" , 0.0013d );
						particletemp.AddProperty( "count" , 30 );

						// inject it into the templates library.
						JK.AddTemplate( particletemp );
					}

					// Same name that was registered, so Thing.Create can resolve it.
					return "+scorchspark_internal";
				}
			}

			/// <summary>
			/// Scales saber radii into scorch half-widths in Process.
			/// </summary>
			public const double SizeScale = 1.88;

			/// <summary>
			/// Only stores the owning actor; all lists start empty.
			/// </summary>
			public SaberScorchSystem( Actor _actor )
			{
				this.actor = _actor;
			}

			/// <summary>
			/// Accumulates lights for the saber scorch
			/// </summary>
			/// <param name="lights"></param>
			public void AccumulateSpecialLights( List<WorldRenderer.LightInstance> lights )
			{
				// The scorch light exists only while a scorch is active, because
				// ProcessSaberScorch sets it to null after 50 ms without a new point.
				if( scorchBzztLight != null )
				{
					lights.Add( scorchBzztLight );
				}

				// Adds one glow light per non-empty polyline, dimming as it cools.
				foreach( Actor.SaberScorchPolyline poly in this.SaberScorchLines )
				{
					if( poly.polys.Count == 0 ) { continue; }

					// Averages the quad centroids; for two quads with centroids at x = 0 and x =
					// 0.1, the light sits at x = 0.05 before the normal offset.
					Vec3 centroid = Vec3.Zero;
					foreach( Poly3 p in poly.polys )
					{
						centroid += p.Centroid;
					}
					centroid /= (double)(poly.polys.Count);
					// Lifts the light 0.05 along the surface normal so it sits in front of the
					// wall.
					centroid += poly.normal * 0.05d;

					WorldRenderer.LightInstance inst = new WorldRenderer.LightInstance();

					lights.Add( inst );

					inst.Position = centroid;
					inst.Color = this.actor.scorchColor;
					// Brightness is 0.16 at full heat and falls to 0 as HeatAmount cools.
					inst.Value = 0.16d * poly.HeatAmount;
					inst.CastShadows = false;
				}
			}

			/// <summary>
			/// Owning actor, used for its scorchColor.
			/// </summary>
			public readonly Actor actor;

			/// <summary>
			/// Increases time on scorch points
			/// </summary>
			/// <param name="dt"></param>
			public void ProcessSaberScorch( double dt )
			{
				//age scorch lines and delete old ones
				for( int i = 0 ; i < this.SaberScorchLines.Count ; i++ )
				{
					// Counts each polyline down by dt; the index is stepped back after a removal
					// so the next element is not skipped.
					this.SaberScorchLines[ i ].time -= dt;
					if( this.SaberScorchLines[ i ].time <= 0.0d )
					{
						// Clears curPolyline when its polyline expires, so AddScorchPoint does not
						// extend a list entry that was removed.
						if( this.curPolyline == this.SaberScorchLines[ i ] )
						{
							curPolyline = null;
						}
						this.SaberScorchLines.RemoveAt( i );
						i--;
					}
				}

				//sound stuff
				if( !WorldRenderer.ColorExtensions || DateTime.Now.Subtract( this.scorchBzzt_startedTimestamp ).TotalMilliseconds > 50 )
				{
					// Sound, light and sparks stop once 50 ms pass without AddScorchPoint
					// refreshing the timestamp, or at once when color extensions are off.
					if( scorchBzztChannel != null )
					{
						this.scorchBzztChannel.Stop();
						this.scorchBzztChannel = null;
					}
					this.scorchBzztLight = null;

					if( this.scorchBzztSparks != null )
					{
						// The spark thing is destroyed rather than just dropped, so it leaves the
						// world too.
						this.scorchBzztSparks.Destroy();
						this.scorchBzztSparks = null;
					}
				}
			}

			/// <summary>
			/// Accumulates a scorch point to be drawn (e.g. a saber sweeping along some wall makes multiple)
			/// </summary>
			/// <param name="actor"></param>
			/// <param name="point"></param>
			public void AddScorchPoint( Actor actor , SaberScorchPoint point )
			{
                // Without color extensions, no scorch is recorded at all.
                if (!WorldRenderer.ColorExtensions)
                { return; }

				//same-surface scorch check
				Thing t = point.result.Thing;
				// Hits on physics-driven things and on path-moving things with frames make no
				// scorch, since the mark would not move with them.
				if( t != null )
				{
					if( t.Move == Thing.MoveType.Physics || (t.Move == Thing.MoveType.Path && t.Frames.Count > 0) )
					{
						//forced to ignore physics and mover paths
						return;
					}
				}

				//scorch point consolidation
				SaberScorchPoint prevPoint = null;
				// Only the most recent history point is compared, since the history is trimmed to
				// one point at the end of each call.
				if( this.SaberScorchHistory.Count > 0 )
				{
					prevPoint = this.SaberScorchHistory[ this.SaberScorchHistory.Count - 1 ];
				}
				bool ignoreThisOne = false;
				if( prevPoint != null )
				{
					//is the previous point basically the exact same as this new point
					Vec3 test = point.result.IntersectionPoint - prevPoint.result.IntersectionPoint;
					// Points closer than 0.00001 are merged into the previous point at their
					// midpoint instead of creating a zero-length segment.
					if( test.Magnitude < (1.0d / 100000.0d) )
					{
						//dont add a seperate point, just update the midpoint
						Vec3 midpoint = (point.result.IntersectionPoint + prevPoint.result.IntersectionPoint) * 0.5;
						this.SaberScorchHistory[ this.SaberScorchHistory.Count - 1 ].result.IntersectionPoint = midpoint;
						ignoreThisOne = true;
					}
				}

				// With a merge, the history is unchanged in length and the loop below finds no new
				// pair.
				if( !ignoreThisOne )	
				{
					this.SaberScorchHistory.Add( point );
				}

				//update saber scorch polylines
				//this comes after the new point was added to the history, so that these operations can take advantage of having the newest info
				for( int i = 1 ; i < this.SaberScorchHistory.Count ; i++ )
				{
					// Walks consecutive pairs a, b; after the earlier trimming there is at most
					// one pair, made of the previous point and the new one.
					SaberScorchPoint a = this.SaberScorchHistory[ i - 1 ];
					SaberScorchPoint b = this.SaberScorchHistory[ i ];

					Color4 dot1color = new Color4( 1.0d , 1.0d , 1.0d );
					Color4 dot2color = new Color4( 1.0d , 0.7d , 0.1d );

					//check how "hot" this is (time)
					double ascans = a.timestamp.Subtract( DateTime.Now ).TotalSeconds;
					double heatAmount = 1.0d - MathLib.Clamp( (Actor.MaxScorchTime / ascans) , 0.0d , 1.0d );
					Color4 trailColor = MathLib.InterpolateLinear( dot1color , dot2color , heatAmount );

					// Segment endpoints on the surface.
					Vec3 i1 = a.result.IntersectionPoint;
					Vec3 i2 = b.result.IntersectionPoint;

					CollisionSurface s1 = a.result.CollisionSurface;
					CollisionSurface s2 = b.result.CollisionSurface;

					// A segment joins the strip only if the two hits are at most 0.1 s apart and
					// their planes have equal normals; otherwise the strip is broken.
					if( (b.timestamp.Subtract( a.timestamp ).TotalSeconds <= 0.1d) && s1.Plane.n == s2.Plane.n )
					{
						//must be same surface to be considered in the same line/strip
						//must be within time limit such that concurrent scorches weren't too far away

						Vec3 planeNormal = s2.Plane.n; //doesnt matter of s1 or s2

						// A current polyline with less than 0.1 s left is abandoned, so new quads
						// are not added to a strip that is about to be removed.
						if( this.curPolyline != null && this.curPolyline.time < 0.1d )
						{
							this.curPolyline = null;
						}

						// A new polyline lives for MaxScorchTime (16 s) and is registered at once
						// so it is drawn and aged.
						if( this.curPolyline == null )
						{
							//make new polyline!
							this.curPolyline = new Actor.SaberScorchPolyline();
							this.curPolyline.time = Actor.MaxScorchTime;
							this.SaberScorchLines.Add( this.curPolyline );

							this.curPolyline.normal = planeNormal;

							//impacted thing?
							if( a.result.Thing != null )
							{
								// For a thing hit, brightness is its sector's ambient plus extra
								// light plus the thing's own light, applied to white and clamped.
								Sector s = a.result.Thing.Sector;
								double ambientAvg = 0.0d;
								if( s != null )
								{
									ambientAvg += s.AmbientLight + s.ExtraLight;
								}
								ambientAvg += a.result.Thing.Light;

								this.curPolyline.StaticLightColor = Color4.white().ScaledRGB( ambientAvg ).clamped();
							}
							else if( a.result.Surface != null )
							{
								// For a surface hit, brightness is sector extra light plus surface
								// extra light plus sector ambient. With neither a thing nor a
								// surface, StaticLightColor keeps its default.
								double res = 0.0d;
								Sector s = a.result.Surface.Sector;
								if( s != null )
								{
									res += s.ExtraLight;
								}
								res += a.result.Surface.ExtraLight;
								if( s != null)
								{
									res += s.AmbientLight;
								}

								this.curPolyline.StaticLightColor = Color4.white().ScaledRGB( res ).clamped();
							}
						}

						// Stroke direction from the older hit to the newer one.
						Vec3 delta = i2 - i1;

						Vec3 d = delta.Unit;
						// Side direction across the stroke, built from the plane normal and the
						// stroke direction, then normalised to give the quad width.
						Vec3 sideVec = planeNormal ^ d;
						Vec3 sideVecUnit = sideVec.Unit;

						//the trick is to write over linePolyPrevious's [2] and [3] vertex positions and then assign them to linePoly[0] and [1] respectively
						//the real trick is just doing -2 on the count when we get [Count-2]

						Vec3 normalOffset = planeNormal * 0.001d;
						// Quad lifted 0.001 along the normal to stay in front of the surface,
						// half-width a's radius at i1 and b's radius at i2.
						Poly3 linePoly = new Poly3();
						double ascans2 = a.hitSaberRadius;
						double bcrap1 = b.hitSaberRadius;
						linePoly.Add( normalOffset + i1 - sideVecUnit * ascans2 );
						linePoly.Add( normalOffset + i1 + sideVecUnit * ascans2 );
						linePoly.Add( normalOffset + i2 + sideVecUnit * bcrap1 );
						linePoly.Add( normalOffset + i2 - sideVecUnit * bcrap1 );
						this.curPolyline.polys.Add( linePoly );

						// From the second quad on, the shared edge between the previous and
						// current quad is rebuilt so the strip has no gaps or overlaps at the
						// joint.
						if( this.curPolyline.polys.Count >= 2 )
						{
							//asimilate previous polygon to align well
							Poly3 linePolyPrevious = this.curPolyline.polys[ this.curPolyline.polys.Count - 2 ];
							Poly3 currentPoly = this.curPolyline.polys[ this.curPolyline.polys.Count - 1 ];

							//poly dir determination
							Vec3 diff = linePolyPrevious[ 3 ] - linePolyPrevious[ 2 ];
							// Half-lengths of the two edges being joined; their average becomes
							// the half-length of the merged edge.
							double prevLength = diff.Magnitude / 2.0d;

							diff = currentPoly[ 0 ] - currentPoly[ 1 ];
							double nextLength = diff.Magnitude / 2.0d;

							double averageLength = (prevLength + nextLength) * 0.5d;

							// Averages the two quads' vertices on each side of the joint, then
							// centres the new edge between those averages.
							Vec3 oldMidpoint = (linePolyPrevious[ 2 ] + currentPoly[ 1 ]) * 0.5d;
							Vec3 nextMidpoint = (linePolyPrevious[ 3 ] + currentPoly[ 0 ]) * 0.5d;
							Vec3 tentativeCenter = (oldMidpoint + nextMidpoint) * 0.5d;

							diff = nextMidpoint - oldMidpoint;
							Vec3 newDirection = diff.Unit;

							// Rebuilds the edge symmetrically about the centre; for half-lengths
							// 0.004 and 0.006, each end lies 0.005 from the centre.
							oldMidpoint = tentativeCenter - (newDirection * averageLength);
							nextMidpoint = tentativeCenter + (newDirection * averageLength);

							// Both quads receive the same two points, so the previous quad's far
							// edge and the current quad's near edge coincide.
							linePolyPrevious[ 2 ] = oldMidpoint;
							currentPoly[ 1 ] = oldMidpoint;

							linePolyPrevious[ 3 ] = nextMidpoint;
							currentPoly[ 0 ] = nextMidpoint;
						}

						//remove the older point from history, since newer points are more important;
						//the newer one stays to start the next segment.
						this.SaberScorchHistory.RemoveAt( i - 1 );

						// After removing the older point, the index steps back so the loop ends
						// with only the newer point left as the start of the next segment.
						i -= 1;
					}
					else
					{
						// A broken segment ends the strip, so the next accepted segment starts a
						// new polyline.
						this.curPolyline = null;
					}
				}

				//remove older points in history because they made new scorch
				while( this.SaberScorchHistory.Count > 1 )
				{
					// Keeps only the newest point, so the history never grows beyond one entry
					// between calls.
					Log.Warning( "remaining scorch point but we deletin" );
					this.SaberScorchHistory.RemoveAt( 0 );
				}

				// The loop sound, light and sparks run only while SaberCollision is clear; each
				// accepted call also refreshes the timestamp that keeps them alive.
				if( (actor.JKFlags & Actor.JKFlag.SaberCollision) == 0 )
				{
					//special light source
					{
						//play a sound
						if( this.scorchBzztChannel != null )
						{
							//already going... move it around.
							this.scorchBzztChannel.SetPosition( point.result.IntersectionPoint , Vec3.Zero );
						}
						else
						{
							// Starts a looped 3D sound at the hit point at volume 0.3; if no
							// channel is returned, the next call tries again.
							this.scorchBzztChannel = Audio.PlaySound( "saberscorchloop.ogg" , Audio.DimensionMode._3DPositional , true , true , -1 );
							if( this.scorchBzztChannel != null )
							{
								this.scorchBzztChannel.SetPosition( point.result.IntersectionPoint , Vec3.Zero );
								this.scorchBzztChannel.Volume = 0.3;
								this.scorchBzztChannel.Play();
							}
						}

						//render a light at scorch position
						if( this.scorchBzztLight != null )
						{
							this.scorchBzztLight.Position = point.result.IntersectionPoint;
						}
						else
						{
							// Yellow-green light of strength 0.225 that follows the hit point
							// until ProcessSaberScorch drops it.
							this.scorchBzztLight = new WorldRenderer.LightInstance();
							this.scorchBzztLight.Position = point.result.IntersectionPoint;
							this.scorchBzztLight.Color = new Color4( 0.9d , 1.0d , 0.35d );
							this.scorchBzztLight.Value = 0.225d;
							this.scorchBzztLight.CastShadows = false;
						}

						// The current sparks are moved only if they still exist and were spawned
						// less than 0.04 s of level time ago; otherwise a new spark thing is
						// created at the hit.
						if( this.scorchBzztSparks != null && !this.scorchBzztSparks.Destroyed && Game.Level.TotalTime - this.scorchBzzt_lastSparkTime < 0.04 )
						{
							//set position of sparks
							this.scorchBzztSparks.Position = point.result.IntersectionPoint;
						}
						else
						{
							//spark particles
							this.scorchBzztSparks = Thing.Create( actor , Game.Level , -1 , point.result.IntersectionPoint , Orient.Zero , this.SparkTemplateName , Game.Renderer , true , false , false , false );
							// The spawn time is recorded so the 0.04 s window above starts over.
							this.scorchBzztSparks.SetAlpha( 0.0d , this.scorchBzztSparks.Timer );
							this.scorchBzzt_lastSparkTime = Game.Level.TotalTime;
						}
					}

					//refresh bzzt time
					this.scorchBzzt_startedTimestamp = DateTime.Now;
				}
			}
		}
		
		/// <summary>
		/// Lifetime in seconds given to each new scorch polyline, and the starting point of the
		/// HeatAmount curve.
		/// </summary>
		public const double MaxScorchTime = 16.0d;

		/// <summary>
		/// Level time of the last saber wall or flesh spark, shared by both blades.
		/// </summary>
		double lastSaberSparkTime = 0.0d;
		/// <summary>
		/// One scorch system per blade, index 0 primary and 1 secondary; both constructors create
		/// both.
		/// </summary>
		public SaberScorchSystem[] scorchSystem;

		/// <summary>
		/// Copied into slow-motion clones along with playingMovementSubMode.
		/// </summary>
		public int playingMovementAnimId = -1;
		public String playingMovementSubMode = "invalid";

		/// <summary>
		/// Value to multiply the actor's max thrust by to get jump velocity.
		/// </summary>
		public double JumpSpeed = 0.0d;

		/// <summary>
		/// Copied into slow-motion clones.
		/// </summary>
		public double AITalkTimer = 0.0d;

		/// <summary>
		/// Filename of primary weapon template.
		/// </summary>
		public String WeaponTemplate = String.Empty;

		/// <summary>
		/// Filename of secondary weapon template.
		/// </summary>
		public String Weapon2Template = String.Empty;

		/// <summary>
		/// Saved by Fire when firing is deferred to a keyframe: error, slot and flags. The stored
		/// flags include DeferToKeyMarker so the later call fires at once.
		/// </summary>
		public double attackAnim_error = 0.0d;
		public bool attackAnim_secondary = false;
		public WeaponThing.FireProjectileFlag attackAnim_flags;

		/// <summary>
		/// Creates both scorch systems; all other state keeps its field initialisers.
		/// </summary>
		public Actor( JKL _jkl , int _ID , int _UniqueID )
			: base( _jkl , _ID , _UniqueID )
		{
			this.scorchSystem = new SaberScorchSystem[ 2 ]
			{
				new SaberScorchSystem( this ) ,
				new SaberScorchSystem( this ) ,
			};
		}
		/// <summary>
		/// Copies actor state into a slow-motion clone after the base copy. Brain, scorch systems,
		/// saber trail histories and hit lists are not copied here.
		/// </summary>
		protected override void _CloneForSlomo( Thing _r , bool allowPuppet )
		{
			base._CloneForSlomo( _r , allowPuppet );

			// The cast relies on the clone being an Actor.
			Actor r = (Actor)_r;
			r.ActorFlags = this.ActorFlags;
			// Copies the backing field directly, so the clone's puppet armed mode is not changed.
			r._Armed = this._Armed;
			r.JKFlags = this.JKFlags;
			r.AIClass = this.AIClass;
			r.AITalkTimer = this.AITalkTimer;
			r.attackAnim_error = this.attackAnim_error;
			r.attackAnim_flags = this.attackAnim_flags;
			r.attackAnim_secondary = this.attackAnim_secondary;
			r.CurSaberLen = this.CurSaberLen;
			r.ExtraSpeed = this.ExtraSpeed;
			r.HeadPitch = this.HeadPitch;
			r.JumpSpeed = this.JumpSpeed;
			r.LightIntensity = this.LightIntensity;
			r.MaxHeadPitch = this.MaxHeadPitch;
			r.MinHeadPitch = this.MinHeadPitch;
			r.MovementFlags = this.MovementFlags;
			r.playingMovementAnimId = this.playingMovementAnimId;
			r.playingMovementSubMode = this.playingMovementSubMode;
			r.SaberBaseRadius = this.SaberBaseRadius;
			r.saberColor = this.saberColor;
			r.saberColorSaberMaterialSide = this.saberColorSaberMaterialSide;
			r.SaberDamage = this.SaberDamage;
			r.SaberEnable = this.SaberEnable;
			r.SaberEnableLength = this.SaberEnableLength;
			r.SaberLength = this.SaberLength;
			r.SaberMaterialSide = this.SaberMaterialSide;
			r.SaberMaterialTip = this.SaberMaterialTip;
			r.SaberTemplateClash = this.SaberTemplateClash;
			r.SaberTemplateFleshHit = this.SaberTemplateFleshHit;
			r.SaberTemplateWallHit = this.SaberTemplateWallHit;
			r.SaberTipRadius = this.SaberTipRadius;
			r.SuperFlags = this.SuperFlags;
			r.TurretPitch = this.TurretPitch;
			r.TurretYaw = this.TurretYaw;
			r.Weapon2Template = this.Weapon2Template;
			r.WeaponTemplate = this.WeaponTemplate;
		}
		/// <summary>
		/// Builds an actor from a template; the base constructor runs first, so template-driven
		/// fields such as AIClass are read after it.
		/// </summary>
		public Actor( Thing parent , JKL jkl , int _ID , int _SectorId , Vec3 pos , Orient orient , bool ignoreTemplateOrient , Template t , Renderer r )
			: base( parent , jkl , _ID , _SectorId , pos , orient , ignoreTemplateOrient , t , r )
		{
			// Both scorch systems are created before anything else can call Process.
			this.scorchSystem = new SaberScorchSystem[ 2 ]
			{
				new SaberScorchSystem( this ) ,
				new SaberScorchSystem( this ) ,
			};

			// A Brain exists only when an AI class was resolved.
			if( this.AIClass != null )
			{
				this.Brain = new Brain( this , AIClass );
			}

			// Starts with the gun out when the template gives a non-empty weapon or weapon2;
			// otherwise the actor is unarmed.
			if( (this.Template.GetFinalProperty( "weapon" ) != null && !String.IsNullOrEmpty( this.Template.GetFinalProperty( "weapon" ).Text )) || (this.Template.GetFinalProperty( "weapon2" ) != null && !String.IsNullOrEmpty( this.Template.GetFinalProperty( "weapon2" ).Text )) )
			{
				this.Armed = Actor.ArmedMode.Gun;
			}
			else
			{
				this.Armed = Actor.ArmedMode.Unarmed;
			}
		}

		/// <summary>
		/// Per-tick update after the base Thing update: AI, thrust, joint angles, saber length,
		/// saber scorch, trails and collision, then scorch aging.
		/// </summary>
		public override void Process( double dt , double truedt )
		{
			base.Process( dt , truedt );
			
			// Destroyed or killed actors do not think.
			if( !this.Destroyed && !this.Killed )
			{
				//the brain also runs for the player if player AI is enabled
				bool iHateJediAcademy = (this != Game.LocalPlayer) || (Program.MainForm?.enablePlayerAI.Checked == true && !Game.LocalPlayer.Neo);
				// The Brain runs for every actor but the local player, and for the local player
				// only when player AI is checked and the player is not Neo.
				if( iHateJediAcademy )
				{
					if( this.Brain != null )
					{
						this.Brain.Process( dt , truedt );
					}
				}
			}

			// A killed actor loses head pitch and all thrust.
			if( Killed )
			{
				this.HeadPitch = 0.0f;
				this.Thrust = Vec3.Zero;
			}
			else
			{
				//compute thrust from movement flags
				//thrust is relative to model, so x is left/right, y is forwards/backwards, z is down/up
				Vec3 thrust = Vec3.Zero;
				// Forward gives full thrust plus ExtraSpeed; with MaxThrust 2 and ExtraSpeed 0, y
				// = 2.
				if( ((this.MovementFlags & (MovementFlag.Forward | MovementFlag.Backward)) == MovementFlag.Forward) )
				{
					thrust.y += base.MaxThrust + this.ExtraSpeed;
				}
				// Backward is half speed: with MaxThrust 2, y = -1.
				if( ((this.MovementFlags & (MovementFlag.Forward | MovementFlag.Backward)) == MovementFlag.Backward) )
				{
					thrust.y -= (base.MaxThrust * 0.5d) + this.ExtraSpeed;
				}
				// Strafing uses 70% of MaxThrust: with MaxThrust 2, x = 1.4.
				if( ((this.MovementFlags & (MovementFlag.StrafeLeft | MovementFlag.StrafeRight)) == MovementFlag.StrafeRight) )
				{
					thrust.x += (base.MaxThrust * 0.7d) + this.ExtraSpeed;
				}
				if( ((this.MovementFlags & (MovementFlag.StrafeLeft | MovementFlag.StrafeRight)) == MovementFlag.StrafeLeft) )
				{
					thrust.x -= (base.MaxThrust * 0.7d) + this.ExtraSpeed;
				}
				// Vertical thrust is allowed for fliers, or for unattached actors in an underwater
				// sector (swimming).
				if( ((this.PhysicsFlags & PhysicsFlag.CanFly) != 0) || (this.AttachedTo == null && this.Sector != null && ((this.Sector.Flags & Sector.Flag.Underwater) != 0)) )
				{
					if( (this.MovementFlags & MovementFlag.Up) != 0 )
					{
						thrust.z += (base.MaxThrust * 0.7d) + this.ExtraSpeed;
					}
					if( (this.MovementFlags & MovementFlag.Down) != 0 )
					{
						thrust.z -= (base.MaxThrust * 0.7d) + this.ExtraSpeed;
					}
				}
				//apply a thrust penalty if not standing on a surface
				if( this.AttachedTo == null )
				{
					// Unattached non-fliers keep only 30% of thrust, which limits air control: 2
					// becomes 0.6.
					if( (this.PhysicsFlags & PhysicsFlag.CanFly) == 0 )
					{
						thrust *= 0.3d;
					}
				}
				else
				{
					// Standing on deep or very deep water halves thrust, and this stacks with the
					// crouch or run factor below.
					if( this.AttachedTo is Surface && ((this.AttachedTo as Surface).Flags & (Surface.Flag.DeepWater | Surface.Flag.VeryDeepWater)) != 0 )
					{
						thrust *= 0.5d;
					}
					// Crouch halves thrust and Run doubles it; forward 2 with Run becomes 4.
					if( (this.MovementFlags & MovementFlag.Crouch) != 0 )
					{
						thrust *= 0.5d;
					}
					else if( (this.MovementFlags & MovementFlag.Run) != 0 )
					{
						thrust *= 2.0d;
					}
				}
				// Thrust is model-relative: x is sideways, y is forward and z is vertical.
				this.Thrust = thrust;
			}

			//update head pitch from hip in model state
			if( this.ModelState != null && this.AnimClass != null && (this.ActorFlags & ActorFlag.UseHeadPitch) != 0 && this.AnimClass.Joints.ContainsKey( AnimClass.JointType.IndyHip ) )
			{
				// Head pitch is written as the IndyHip joint's pitch, but only when UseHeadPitch
				// is set and the joint exists.
				int mi = this.AnimClass.Joints[ AnimClass.JointType.IndyHip ];
				// The joint index is range-checked against the model's node count so a mismatched
				// AnimClass cannot index out of bounds.
				if( mi >= 0 && mi < this.ModelState.NodeStates.Length )
				{
					this.hierarchyRotations[ mi ].pitch = this.HeadPitch;
				}
			}

			// Turret pitch and yaw are written into their joints every tick, so the model follows
			// TurretPitch and TurretYaw.
			if( this.ModelState != null && this.AnimClass != null && this.AnimClass.Joints.ContainsKey( AnimClass.JointType.TurretPitch ) )
			{
				int index = this.AnimClass.Joints[ AnimClass.JointType.TurretPitch ];
				if( index >= 0 && index < this.ModelState.NodeStates.Length )
				{
					this.hierarchyRotations[ index ].pitch = this.TurretPitch;
				}
			}
			if( this.ModelState != null && this.AnimClass != null && this.AnimClass.Joints.ContainsKey( AnimClass.JointType.TurretYaw ) )
			{
				int index = this.AnimClass.Joints[ AnimClass.JointType.TurretYaw ];
				if (index >= 0 && index < this.ModelState.NodeStates.Length)
				{
					this.hierarchyRotations[ index ].yaw = this.TurretYaw;
				}
			}

			//saber stuff
			if( (this.JKFlags & JKFlag.HasSaber) != 0 )
			{
				// Ignition grows the blade by 0.35 per second; with SaberLength 0.12 it reaches
				// full length after about 0.34 s and the igniting bit is cleared.
				if( (this.JKFlags & JKFlag.SaberIgniting) != 0 )
				{
					this.CurSaberLen += 0.35d * dt;
					if( this.CurSaberLen >= this.SaberLength )
					{
						this.CurSaberLen = this.SaberLength;
						this.JKFlags &= ~(JKFlag.SaberIgniting);
					}
				}
				else
				{
					// A held saber that is not igniting always has full length.
					this.CurSaberLen = this.SaberLength;
				}
			}
			else if( (this.JKFlags & JKFlag.SaberExtinguishing) != 0 )
			{
				// With no saber held, extinguishing shrinks the blade at the same 0.35 per second
				// until it reaches zero.
				this.CurSaberLen -= 0.35d * dt;
				if( this.CurSaberLen <= 0.0d )
				{
					this.CurSaberLen = 0.0d;
					this.JKFlags &= ~(JKFlag.SaberExtinguishing);
				}
			}
			else
			{
				// With no saber held and no extinguish in progress, the blade has zero length.
				this.CurSaberLen = 0.0d;
			}

			// First-person blade placement applies only to the local player in first-person camera
			// mode.
			bool firstPerson = this == Game.LocalPlayer && Game.WorldRenderer?.CameraMode == WorldRenderer.CameraModeType.FirstPerson;

			// Ages trail entries for both blades and removes each one whose time reaches its
			// decaytime; the index steps back after each removal.
			for( int i = 0 ; i < 2 ; i++ )
			{
				List<SaberCoordEntry> t = this.SaberCoordsHistory[ i ];
				for( int p = 0 ; p < t.Count ; p++ )
				{
					SaberCoordEntry e = t[ p ];
					e.time += dt;
					if( e.time >= e.decaytime )
					{
						t.RemoveAt( p );
						p--;
					}
				}
			}

			// Blade work runs only while the actor holds a saber.
			if( (this.JKFlags & JKFlag.HasSaber) != 0 )
			{
				for( int index = 0 ; index < 2 ; index++ )
				{
					// The second blade is handled only with TwoSabers set; otherwise the loop ends
					// after the primary.
					if( index == 1 )
					{
						if( (this.JKFlags & JKFlag.TwoSabers) == 0 )
						{
							break;
						}
					}

					Vec3 saberStart;
					Vec3 saberEnd;

					//ok, time for scorch
					bool primary = (index == 0);
					// Scorch casting needs color extensions and is skipped during simulation.
					if( WorldRenderer.ColorExtensions && !jkl.Simulation )
					{
						// Casts along SaberEnableLength while SaberCollision is set, otherwise
						// along the current visible length; a blade with no placement is skipped
						// entirely, including its trail and collision.
						if( !this.GetSaberCoords( primary , out saberStart , out saberEnd , ((this.JKFlags & JKFlag.SaberCollision) != 0) ? this.SaberEnableLength : default( double? ) , firstPerson ) )
						{
							continue;
						}
						// Casts the blade segment through the world, ignoring this actor.
						List<JKL.RaycastResult> sres = jkl.CastLine( this.Sector , saberStart , saberEnd , false , false , false , false , true , true , true , false , true , true , this );
						foreach( JKL.RaycastResult p in sres )
						{
							// Projectiles, particles, explosions and items never take scorch
							// marks.
							if( p.Thing is WeaponThing || p.Thing is ParticleThing || p.Thing is ExplosionThing || p.Thing is ItemThing )
							{
								continue;
							}
							// Adjoin surfaces that are undrawn or carry COGs are skipped, so
							// scorch stays on solid walls.
							if( p.Surface != null && (p.Surface.AdjoinId != -1) && ( (p.Surface.GeoMode == Surface.GeoModeType.None) || (p.Surface.CapturedCOGs.Count > 0) ) )
							{
								//no scorch on adjoins
								continue;
							}
							// A hit without a collision surface has no plane to draw the scorch
							// on.
							if( p.CollisionSurface == null )
							{
								continue;
							}

							SaberScorchPoint newpoint = new SaberScorchPoint();

							newpoint.result = p;
							newpoint.timestamp = DateTime.UtcNow;

							// Scorch half-width runs from base to tip radius by hit distance,
							// scaled by 1.88. With the defaults and a hit 0.06 along a 0.12 blade:
							// 0.00564 - 0.00188 = 0.00376.
							newpoint.hitSaberRadius = this.SaberBaseRadius*SaberScorchSystem.SizeScale + ( this.SaberTipRadius - this.SaberBaseRadius ) * SaberScorchSystem.SizeScale * p.Distance / this.SaberLength;

							this.scorchSystem[ index ].AddScorchPoint( this , newpoint );
							// Only the first usable hit per blade per tick becomes a scorch point.
							break;
						}
					}

					// Trails and damage need the saber to be out, independent of the scorch
					// casting above.
					if( this.SaberEnable )
					{
						//rendering trail
						if( WorldRenderer.ColorExtensions )
						{
							// Trail entries last 0.1 s, and are recorded only while SaberCollision
							// is set; otherwise decay is 0 and nothing is added.
							double saberDecayTime = 0.1d;
							if( (this.JKFlags & JKFlag.SaberCollision) == 0 )
							{
								saberDecayTime = 0.0d;
							}

							if( saberDecayTime > 0.0d )
							{
								// A failed placement skips the rest of this blade, including
								// collision, for this tick.
								if( !this.GetSaberCoords( primary , out saberStart , out saberEnd , default( double? ) , firstPerson ) )
								{
									continue;
								}
								this.SaberCoordsHistory[ index ].Add( new SaberCoordEntry( saberStart , saberEnd , saberDecayTime ) );
							}
						}

						//saber collision
						if( (this.JKFlags & JKFlag.SaberCollision) != 0 )
						{
							// Collision always uses the model joint and SaberEnableLength, even in
							// first person.
							if( this.GetSaberCoords( index == 0 , out saberStart , out saberEnd , this.SaberEnableLength , false ) )
							{
								List<JKL.RaycastResult> sres = jkl.CastLine( this.Sector , saberStart , saberEnd , false , false , false , false , true , true , true , false , true , true , this );
								foreach( JKL.RaycastResult t in sres )
								{
									if( t.Thing is WeaponThing || t.Thing is ParticleThing || t.Thing is ExplosionThing || t.Thing is ItemThing )
									{
										continue;
									}
									// SaberHitStuff makes each thing or surface take at most one
									// hit while it stays in the list.
									if( t.Thing != null && SaberHitStuff.Contains( t.Thing ) )
									{
										continue;
									}
									if( SaberHitStuff.Contains( t.Surface ) )
									{
										continue;
									}

									// Every accepted hit is logged as a debug point, including
									// ones that are later blocked.
									SaberHitDebugPoint p = new SaberHitDebugPoint();
									p.Position = t.IntersectionPoint;
									p.Timestamp = DateTime.UtcNow;
									this.SaberHitDebugPoints.Add( p );
									// Stores the thing when present, otherwise the surface, which
									// is the same key the checks above look for.
									SaberHitStuff.Add( ( t.Thing == null ) ? t.Surface : (object)t.Thing );

									if( t.Thing is Actor )
									{
										// Already-killed actors take neither sparks nor damage.
										if( t.Thing.Killed )
										{
											continue;
										}
										else
										{
											Actor victimActor = t.Thing as Actor;

											// A saber-wielding victim blocks half the time,
											// playing a block animation, a deflect sound and a
											// clash effect; a blocked hit does no damage.
											if( victimActor != null && ((victimActor.JKFlags & Actor.JKFlag.HasSaber) != 0) )
											{
												Log.Info( "Saber combat logic is dumb right now" );
												if( Program.random.NextDouble() < 0.5d )
												{
													victimActor.PlayAnyOfMode( new string[]{ "block" , "block2" } , true );
													victimActor.PlayAnyOfSound( new SoundClass.Mode[] { SoundClass.Mode.Deflected } );
													Thing.Create( this , jkl , -1 , t.IntersectionPoint , Orient.Zero , this.SaberTemplateClash , Game.Renderer , false , false , false , false );
													continue;
												}
											}

											//saber sparks
											if( Game.Level.TotalTime - this.lastSaberSparkTime >= SaberTrailAlpha )
											{
												// Flesh sparks share the spark timer with wall hits,
												// so at most one spark appears every 0.2 s of level
												// time across both blades.
												Thing.Create( this , jkl , -1 , t.IntersectionPoint , Orient.Zero , this.SaberTemplateFleshHit , Game.Renderer , false , false , false , false );
												this.lastSaberSparkTime = Game.Level.TotalTime;
											}
										}
									}
									else
									{
										// Wall sparks use the same 0.2 s throttle as flesh hits.
										if( Game.Level.TotalTime - this.lastSaberSparkTime >= SaberTrailAlpha )
										{
											Thing.Create( this , jkl , -1 , t.IntersectionPoint , Orient.Zero , this.SaberTemplateWallHit , Game.Renderer , false , false , false , false );
											this.lastSaberSparkTime = Game.Level.TotalTime;
										}
									}

									//damage thing
									if( t.Thing != null )
									{
										// Things take saber-typed damage of SaberDamage,
										// timestamped with the level time.
										t.Thing.Damage( new DamageInfo( this , this.SaberDamage , DamageInfo.TypeFlag.Saber , jkl.TotalTime ) );
									}
									else
									{
										//saber hit a surface, send damaged message
										foreach( COG c in t.Surface.CapturedCOGs.ToArray() )
										{
											// Surfaces get a "damaged" message sent to each
											// captured COG; iterating a ToArray snapshot keeps the
											// loop valid if a handler changes CapturedCOGs.
											c.Message( "damaged" , this , t.Surface , Flex.From( this.SaberDamage ) , Flex.From( 16 ) , null , null );
										}
									}
								}
							}
						}
					}
				}
			}

			// Debug points older than 1.5 s are removed; the index steps back after each removal.
			for( int i = 0 ; i < this.SaberHitDebugPoints.Count ; i++ )
			{
				if( DateTime.UtcNow.Subtract( this.SaberHitDebugPoints[ i ].Timestamp ).TotalMilliseconds > 1500.0d )
				{
					this.SaberHitDebugPoints.RemoveAt( i );
					i--;
				}
			}

			//actor saber scorch (for both sabers, if any)
			for( int i = 0 ; i < 2 ; i++ )
			{
				// Both scorch systems age every tick, even without a saber, so marks left before
				// the saber was put away still fade.
				this.scorchSystem[ i ].ProcessSaberScorch( dt );
			}
		}

		/// <summary>
		/// Filled by saber collision and pruned by Process after 1.5 s.
		/// </summary>
		public List<SaberHitDebugPoint> SaberHitDebugPoints = new List<SaberHitDebugPoint>();

		/// <summary>
		/// Accumulates lights that surround the player
		/// </summary>
		/// <param name="lights"></param>
		public void AccumulateSpecialLights( List<WorldRenderer.LightInstance> lights )
		{
			//accumulate from the scorch systems of both sabers
			for( int i = 0 ; i < 2 ; i++ )
			{
				// Collects both blades' scorch lights: the active contact light plus one glow per
				// polyline.
				this.scorchSystem[ i ].AccumulateSpecialLights( lights );
			}
		}

		/// <summary>
		/// Adds debug visuals in the SpecialEffect pass only: the persuasion highlight and the
		/// Brain's debug drawing.
		/// </summary>
		public override void RenderDebug( Renderer r , WorldRenderer.RenderPassInfo rpi )
		{
			base.RenderDebug( r , rpi );
			{
				switch( rpi.Pass )
				{
					case WorldRenderer.RenderPass.SpecialEffect:
					{
						// Draws the highlight in cyan at alpha 0.2 while PersuasionTwinkling is
						// set.
						if( (this.JKFlags & JKFlag.PersuasionTwinkling) != 0 )
						{
							RenderL33tHax( rpi.Camera , r , Color4.cyan( SaberTrailAlpha ) );
						}

						if( this.Brain != null )
						{
							this.Brain.RenderDebug( r );
						}
						break;
					}
					default:
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Adds nothing beyond the base rendering.
		/// </summary>
		public override void Render( Renderer r , WorldRenderer.RenderPassInfo rpi )
		{
			base.Render( r , rpi );
		}
		/// <summary>
		/// After the base world render, draws scorch strips for both blades in the transparent
		/// pass, outside depth-only and per-light passes.
		/// </summary>
		public override void RenderWorld( Renderer r , WorldRenderer.RenderPassInfo rpi )
		{
			base.RenderWorld( r , rpi );

            // The condition keeps scorch to one colour pass per frame, which needs color
            // extensions.
            if (WorldRenderer.ColorExtensions && rpi.Pass == WorldRenderer.RenderPass.TransparentGeometry && !rpi.DepthOnly && rpi.Light == null)
            {
                // Pushes the default shader for the whole scorch block; it is popped once after
                // both blades.
                r.PushShader( null , rpi );
                //draw saber scorch
                for( int side = 0 ; side < 2 ; side++ )
                {
                    foreach( Actor.SaberScorchPolyline p in this.scorchSystem[ side ].SaberScorchLines )
                    {
                        // A polyline that is drawn pushes the current attributes (its colour and
                        // texture coordinates) and pops them when drawn, so the stack stays balanced.
                        gl.Normal( p.normal );

                        // Looks up the burn texture together with its hot emissive partner; if
                        // either ID is zero, that polyline is skipped in the matching pass.
                        Renderer.TextureEntry sst = Game.Renderer.GetTexture( "saber_burn_v1.bmp" , "saber_burn_glow_hot_v1.bmp" , false );
                        if( sst == null )
                        {
                            Log.Error( "CANT FIND OUR SCORCH STUFF" );
                        }
                        else
                        {
                            //hot/not
                            if( rpi.EmissiveOnly )
                            {
                                // The emissive pass draws the hot glow in scorchColor, with alpha
                                // 0.7 × HeatAmount, so the glow cools from 0.7 to 0.
                                if( sst.EmissiveID == 0 )
                                {
                                    continue;
                                }
                                r.BindTexture( sst.EmissiveID );
                                // Sets the colour before the attribute push below, so PopAttrib
                                // does not restore over it within this polyline.
                                gl.Color( this.scorchColor.alphad( 0.7 * p.HeatAmount ) );
                            }
                            else
                            {
                                // The regular pass uses the burn texture tinted by the lighting
                                // sampled when the polyline started.
                                if( sst.ID == 0 )
                                {
                                    continue;
                                }
                                r.BindTexture( sst.ID );

                                const double saberScorchCoolOffMultiplier = 2.08d;
                                // Simplifies to time / 2.08 clamped to [0, 1]: the mark is opaque
                                // until 2.08 s remain, then fades out; 1.04 s left gives alpha
                                // 0.5.
                                double alpha = MathLib.Clamp( 1.0d - ((saberScorchCoolOffMultiplier - p.time) / saberScorchCoolOffMultiplier) , 0.0d , 1.0d );
                                gl.Color( p.StaticLightColor.alphad( alpha ) );
                            }

                            // Current colour and texture coordinates are saved per polyline and
                            // restored after its quads.
                            gl.PushAttrib( gl.CURRENT_BIT );
                            if( sst != null )
                            {
                                const uint polygonMode = 9u; // GL_POLYGON
                                double vec = 0.0d;
                                foreach( Poly3 p2 in p.polys )
                                {
                                    gl.Begin( polygonMode );

                                    // One texture repeat covers 0.03 world units along the stroke.
                                    double scale = 0.03d;

                                    //find midpoints on left and right side
                                    Vec3 leftmid = (p2[ 0 ] + p2[ 1 ]) * 0.5d;
                                    Vec3 rightmid = (p2[ 2 ] + p2[ 3 ]) * 0.5d;
                                    Vec3 diffs = rightmid - leftmid;
                                    // U advances by the distance between the quad's end-edge
                                    // midpoints, so the texture runs on without seams; a 0.06-long
                                    // quad spans two repeats.
                                    double newv = vec + (diffs.Magnitude / scale);

                                    // U runs along the stroke and V runs across it, from 0 to 1.
                                    gl.TexCoord2d( vec , 0.0d );
                                    gl.Vertex( p2[ 0 ] );

                                    gl.TexCoord2d( vec , 1.0d );
                                    gl.Vertex( p2[ 1 ] );

                                    gl.TexCoord2d( newv , 1.0d );
                                    gl.Vertex( p2[ 2 ] );

                                    gl.TexCoord2d( newv , 0.0d );
                                    gl.Vertex( p2[ 3 ] );

                                    // The next quad starts its U where this one ended.
                                    vec = newv;

                                    gl.End();
                                }
                            }
                            gl.PopAttrib();
                        }
                    }
                }
                // Balances the PushShader above, after both blades are drawn.
                r.PopShader( rpi );
            }
		}

		/// <summary>
		/// Script entry point: takes the submode number from the Flex and returns the result
		/// wrapped as a Flex.
		/// </summary>
		public Flex PlayMode( Flex flex , bool suppressNet , int trackID = -1 )
		{
			return this.PlayMode( flex.AsInt , suppressNet , trackID );
		}

		/// <summary>
		/// Turns the number into a submode name, then plays it through the string overload.
		/// </summary>
		public Flex PlayMode( int submode , bool suppressNet , int trackID = -1 )
		{
			return Flex.From( this.PlayMode( AnimClass.SubModeFromInt( submode ) , suppressNet , trackID ) );
		}

		/// <summary>
		/// Plays one of the listed submodes, chosen at random.
		/// </summary>
		public int PlayAnyOfMode( String[] subModes , bool suppressNet , int trackID = -1 )
		{
			// Null or empty lists play nothing and return -1.
			if( subModes == null || subModes.Length == 0 )
			{
				return -1;
			}
			// Picks uniformly from the list; for example {"block", "block2"} gives each a
			// one-in-two chance.
			return this.PlayMode( subModes[ Program.random.Next( subModes.Length ) ] , suppressNet , trackID );
		}

		/// <summary>
		/// Handles the actor's template arguments after the base class; returns true only when one
		/// of the two consumes the name.
		/// </summary>
		protected override bool _ParseArg( string name , Flex param )
		{
			// The base class is tried first, so its handling wins for any name it also knows.
			if( base._ParseArg( name , param ) )
			{
				return true;
			}
			switch( name )
			{
				case "jumpspeed":
					{
						this.JumpSpeed = param.AsDouble;
						return true;
					}
				case "weapon":
					{
						this.WeaponTemplate = param.Text;
						return true;
					}
				case "weapon2":
					{
						this.Weapon2Template = param.Text;
						return true;
					}
				case "aiclass":
					{
						// Resolves the AI class by name; the Brain itself is built later by the
						// constructor or TransformInto.
						this.AIClass = Resource.GetAIClass( param.Text , null );
						return true;
					}
				case "minheadpitch":
					{
						this.MinHeadPitch = param.AsDouble;
						return true;
					}
				case "maxheadpitch":
					{
						this.MaxHeadPitch = param.AsDouble;
						return true;
					}
				case "lightintensity":
					{
						this.LightIntensity = param.AsDouble;
						return true;
					}
			}
			// An unknown name is left for other handlers.
			return false;
		}

		/// <summary>
		/// Launches the actor upward from whatever it stands on and plays a jump sound based on
		/// that surface or thing.
		/// </summary>
		public void Jump()
		{
			// A JumpSpeed of zero means the actor cannot jump.
			if( this.JumpSpeed == 0.0d )
			{
				return;
			}
			// Only an actor attached to something can jump, which rules out mid-air jumps.
			if( this.AttachedTo == null )
			{
				return;
			}

            // Keeps the attachment before Detach, so its material flags can still choose the
            // sound.
            object attachment = this.AttachedTo;

			this.Detach();
			// Adds JumpSpeed straight to vertical velocity; 1.5 adds 1.5 upward on top of the
			// current velocity.
			this.Velocity += new Vec3( 0.0d , 0.0d , this.JumpSpeed );

			bool skipSnd = false;
			bool isMetal = false;
			bool isEarthy = false;

            // Surfaces choose metal, then dirt.
            Surface fsurf = attachment as Surface;
            if( fsurf != null )
			{

                if( (fsurf.Flags & Valvilio.Surface.Flag.Metal) != 0 )
				{
					isMetal = true;
				}
                else if( (fsurf.Flags & Valvilio.Surface.Flag.Dirt) != 0 )
				{
					isEarthy = true;
				}
			}

            // Things can suppress the sound entirely with NoSound; otherwise metal is checked
            // before earth.
            Thing fsob = attachment as Thing;
            if( fsob != null )
            {
                if( (fsob.Flags & Valvilio.Thing.Flag.NoSound) != 0 )
                {
                    skipSnd = true;
                }
                else if( (fsob.Flags & Valvilio.Thing.Flag.Metal) != 0 )
                {
                    isMetal = true;
                }
                else if( (fsob.Flags & Valvilio.Thing.Flag.Earth) != 0 )
                {
                    isEarthy = true;
                }
            }

            // Metal sounds win over earthy ones; the plain jump sound plays unless NoSound was
            // found.
            if( isMetal )
            {
                this.PlaySound( SoundClass.Mode.JumpMetal );
            }
            else if( isEarthy )
            {
                this.PlaySound( SoundClass.Mode.JumpEarth );
            }
            else if (!skipSnd)
            {
                this.PlaySound(SoundClass.Mode.Jump);
            }
		}

		/// <summary>
		/// Plays an animation in this thing's active SPUP .
		/// </summary>
		public int PlayMode( string subMode , bool suppressNet , int trackID = -1 )
		{
			// Without a puppet, nothing plays and -1 is returned.
			if( this.SithPuppet == null ) { return -1; }
			int index = AnimClass.FindSubModeIndex( subMode );
			// Returns whatever the puppet's PlayMode returns for the resolved submode index.
			return this.SithPuppet.PlayMode( this , index , null );
		}

		/// <summary>
		/// Fires the primary or secondary weapon immediately, or, for actors that defer firing,
		/// saves the request and plays the attack animation.
		/// </summary>
		public void Fire( double error , bool secondary , WeaponThing.FireProjectileFlag flags = 0 )
		{
			// The attack submode is 8 for primary and 18 for secondary; it is passed to
			// FireProjectile and played when deferring.
			int subModeIndex = secondary ? 17 + 1 : 7 + 1;

			// A call carrying DeferToKeyMarker is the deferred replay: it clears the flag, uses
			// submode 0 and fires now without deferring again.
			if( (flags & WeaponThing.FireProjectileFlag.DeferToKeyMarker) != 0 )
			{
				subModeIndex = 0;
				flags &= ~WeaponThing.FireProjectileFlag.DeferToKeyMarker;
			}
			else if( (this.ActorFlags & ActorFlag.DeferFireProjectileToKeyframe) != 0 )
			{
				//if this actor uses defered firing, it will wait to deploy projectiles until a keyframe marker is reached
				//in actor's current anim.
				this.attackAnim_error = error;
				// The stored flags gain DeferToKeyMarker, so replaying them takes the immediate
				// branch above.
				this.attackAnim_secondary = secondary;
				this.attackAnim_flags = flags | WeaponThing.FireProjectileFlag.DeferToKeyMarker;
				// Plays the attack animation without network sync; firing waits for its keyframe.
				this.PlayMode( AnimClass.SubModeFromInt( subModeIndex ) , true );
				return;
			}

			// An empty template in the chosen slot means the actor has no weapon there, so nothing
			// fires.
			string templateName = secondary ? this.Weapon2Template : this.WeaponTemplate;
			if( String.IsNullOrEmpty( templateName ) )
			{
				//doesnt have a weapon in this slot
				return;
			}

			// Spawns from the actor's FireOffset with zero extra orientation.
			Vec3 offset = this.FireOffset;
			Orient orient = Orient.Zero;
			this.FireProjectile( templateName , null , secondary , subModeIndex , offset , orient , 0 , flags , 0 , 0 , false , false );
		}

		/// <summary>
		/// Default primary attack: no aim error and no flags.
		/// </summary>
		public virtual void FirePrimary()
		{
			this.Fire( 0.0f , false , 0 );
		}

		/// <summary>
		/// Whether the actor's template is of type "player".
		/// </summary>
		public bool IsRealPlayerType
		{
			// Reads the template's final "type" property; no template means false.
			get
			{
				if( this.Template == null ) { return false; }
				Flex ftype = this.Template.GetFinalProperty( "type" );

				// Matches "player" ignoring case and culture.
				if( ftype != null && ftype.Text.Equals( "player" , StringComparison.InvariantCultureIgnoreCase ) )
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Default secondary attack: no aim error and no flags.
		/// </summary>
		public virtual void FireSecondary()
		{
			this.Fire( 0.0f , true , 0 );
		}

		/// <summary>
		/// Clears the given bits within 16 bits and returns the new value; 0x15 with 0x04 gives
		/// 0x11 (17).
		/// </summary>
		public Flex ClearJKFlags( Flex flags )
		{
			// Both sides are cast to ushort, so bits above 15 in the argument are dropped.
			this.JKFlags = (JKFlag)( (ushort)this.JKFlags & ~(ushort)( flags.AsInt ) );
			return Flex.From( (int)(ushort)this.JKFlags );
		}

		/// <summary>
		/// Sets the given bits and returns the result; 0x11 with 0x04 gives 0x15 (21).
		/// </summary>
		public Flex SetJKFlags( Flex flags )
		{
			this.JKFlags = (JKFlag)( (ushort)this.JKFlags | (ushort)( flags.AsInt ) );
			return Flex.From( (int)(ushort)this.JKFlags );
		}

		/// <summary>
		/// Returns the flags as a non-negative int between 0 and 65535.
		/// </summary>
		public Flex GetJKFlags()
		{
			return Flex.From( (int)(ushort)this.JKFlags );
		}

		/// <summary>
		/// Clears the given SuperFlag bits; 7 with 2 gives 5.
		/// </summary>
		public Flex ClearSuperFlags( Flex flags )
		{
			this.SuperFlags = (SuperFlag)( (uint)this.SuperFlags & ~( flags.AsInt ) );
			return Flex.From( (int)(uint)this.SuperFlags );
		}

		/// <summary>
		/// Sets the given SuperFlag bits and returns the new value as an int.
		/// </summary>
		public Flex SetSuperFlags( Flex flags )
		{
			this.SuperFlags = (SuperFlag)( (uint)this.SuperFlags | ( flags.AsInt ) );
			return Flex.From( (int)(uint)this.SuperFlags );
		}

		public Flex GetSuperFlags()
		{
			return Flex.From( (int)(uint)this.SuperFlags );
		}

		/// <summary>
		/// Turns this actor into a player-controlled actor.
		/// </summary>
		/// <param name="forcelol"></param>
		public void TransformIntoPlayer( bool forcelol )
		{
			// Logs the request together with its force argument.
			Log.Info( string.Format( "TransformIntoPlayer({0})" , forcelol ) );

			// Actors that are not already of type "player" are first turned into the "walkplayer"
			// template.
			if( !this.IsRealPlayerType )
			{
				this.TransformInto( "walkplayer" );
			}

			// For JKDF and MOTS, when forced or in multiplayer, the model, "ky.pup" anim class and
			// sound class come from the game's player settings instead of the template.
			if( JK.GameType == GameType.JKDF || JK.GameType == GameType.MOTS )
			{
                if (forcelol || Game.IsMultiplayer)
				{
					//players aren't template actors
					this.Model = Resource.GetModel( Game.PlayerModel );
					if( this.Model != null )
					{
						// A missing player model leaves ModelState null, so later joint updates in
						// Process are skipped.
						this.ModelState = new ModelState( this.Model );
					}
					else
					{
						this.ModelState = null;
					}
					this.AnimClass = Resource.GetAnimClass( "ky.pup" );
					this.SoundClass = Resource.GetSoundClass( Game.PlayerSoundClass );
				}
			}

			// Removes AI control, so Process never runs a Brain for this actor.
			this.AIClass = null;
			this.Brain = null;

			//also gravity for player! always.
			this.PhysicsFlags |= Thing.PhysicsFlag.Gravity;
			
			//jump
			if(JK.GameType == GameType.IJIF)
			{
				// IJIF players get jump speed 1.5, full health of 100 and a white light of
				// strength 0.2.
				JumpSpeed = 1.5d;
			
				MaxHealth = 100;
				Health = 100;
			
				SetLight( SaberTrailAlpha , Color4.white() , 0d );
			}

			//saber colors
			SaberMaterialSide = "saberdred1.mat";
			// The side and tip materials are set every time; a different side material also makes
			// GetSaberColor sample again.
			SaberMaterialTip = "saberdred0.mat";
		}

		/// <summary>
		/// Transforms this actor into another template, optionally attaching a level COG.
		/// </summary>
		/// <param name="templateName"></param>
		public void TransformInto( string templateName , string levelCOGName = null )
		{
			// Switches to a named template, reapplies its arguments, recomputes the armed state
			// and Brain, and can attach a level COG.
			Log.Info( "TransformInto " + templateName );

			// An unknown template logs a warning and returns before any field changes.
			Template newTemplate = JK.GetTemplate( templateName );
			if( newTemplate == null )
			{
				Log.Warning( "Invalid template " + templateName );
				return; // fail :(
			}

			//reset
			this.TriedToGetTemplate = false;

			// Template name and template object are swapped together so GetFaction and property
			// lookups match.
			this.TemplateName = templateName;
			this._Template = newTemplate;
			this.Killed = false;
			this.HeadPitch = 0.0f; //no head pitch looking
			this.TurretPitch = 0.0f; //no turret pitch looking
			this.TurretYaw = 0.0f; //no turret yaw looking
			// Height, size and move size are zeroed, so the new template's values start from zero.
			this.Height = this.Size = this.MoveSize = 0.0f;

			//assemble arguments to inject into object, and ordered by name
			Dictionary<string , List<Flex>> args = new Dictionary<string , List<Flex>>( StringComparer.InvariantCultureIgnoreCase );
			// Gathers the template's arguments into a case-insensitive dictionary keyed by name.
			newTemplate.CollectArgs( ref args );

			//process args in order
			foreach( string s in args.Keys )
			{
				// Every value of a key is applied in order, so a later value overwrites an earlier
				// one for the same name.
				foreach( Flex f in args[ s ] )
				{
					this.ParseArg( s , f );
				}
			}

			//verify arms again
			if( !String.IsNullOrEmpty( newTemplate.GetFinalProperty( "weapon" )?.Text ) || !String.IsNullOrEmpty( newTemplate.GetFinalProperty( "weapon2" )?.Text ) )
			{
				// Same weapon rule as the template constructor: gun out when a weapon slot is
				// filled, otherwise unarmed, with the puppet updated through the setter.
				this.Armed = Actor.ArmedMode.Gun;
			}
			else
			{
				//no weapon, so he can't have them out...
				this.Armed = Actor.ArmedMode.Unarmed;
			}

			//reset brain
			if( this.AIClass != null )
			{
				// The new Brain uses the AIClass just parsed from the new template.
				this.Brain = new Brain( this , AIClass );
			}

			Log.Info( "Forcing actor headpitch for player-controlled NPC LOL" );
			// UseHeadPitch is forced on whatever the template says, so aim pitch always moves the
			// head afterward.
			this.ActorFlags |= ActorFlag.UseHeadPitch;

			//load level cog
			Stream fs;

			// The level COG is attached only when a file with that name opens.
			fs = Resource.GetFile( levelCOGName );
			if( fs != null )
			{
				// Creates a local COG with no arguments from the opened stream.
				COG cog = new COG( levelCOGName , fs , Valvilio.COG.Flag.Local , new Flex[ 0 ] );
				if( cog != null )
				{
					this.CapturedCOGs.Add( cog );
					// Binds the COG's "darkjedi" symbol to this actor before "startup" runs, so
					// startup code can use it.
					cog.GetOrCreateIdentifierSymbol( "darkjedi" ).Value = Flex.From( this );

					//exec
					cog.Message( "startup" );
				}
			}
		}
	}
}
