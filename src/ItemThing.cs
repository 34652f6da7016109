/*
 * Represents a pickup item that tells its attached scripts when the local player touches or takes
 * it. In multiplayer it hides itself and comes back after a countdown; elsewhere it is destroyed.
 * The "respawn" argument sets RespawnTimerMax, and Touched starts RespawnTimer from it in
 * multiplayer. Process counts the timer down by dt, then restores the original position and
 * orientation, zero velocity and collision, and sends "respawn". Taken disables or destroys the
 * item. Process also gives certain templates a colored light, depending on a renderer setting.
 */
using System;

namespace Valvilio
{
	public class ItemThing : Thing
	{
		/// <summary>
		/// Bit flags stored in the inherited TypeFlags word; ItemFlags casts in both directions, so
		/// assigning it overwrites the whole TypeFlags value.
		/// </summary>
		[Flags]
		public enum ItemFlag : UInt32
		{
			RespawnMultiplayer	= 0x00000001U,	// Item respawns in multiplayer
			RespawnSingleplayer	= 0x00000002U,	// Item respawns in singleplayer
			Backpack			= 0x00000004U,	// Is a backpack item
			CTFFlag				= 0x00000008U,	// Is a CTF flag
		}

		public override double	RenderL33tHaxDetailDist	{ get { return 6; } }

		public ItemFlag					ItemFlags		{ get { return (ItemFlag) TypeFlags; } set { TypeFlags = (UInt32) value; } }
		public InventoryBinSet			BackpackInventory;
		public double					RespawnTimerMax;
		public double					RespawnTimer;

		/// <summary>
		/// The base parser gets the first chance at every argument, so only names it rejects reach
		/// the "respawn" check. Returning false tells the caller the name was not recognized.
		/// </summary>
		protected override bool			_ParseArg(string name, Flex param)
		{
			if (base._ParseArg(name, param))
				return true;

			else if (name == "respawn")
			{
				RespawnTimerMax = param.AsDouble;
				return true;
			}

			return false;
		}

		public ItemThing(JKL _jkl, int _ID, int _UniqueID) : base(_jkl, _ID, _UniqueID) { }

		/// <summary>
		/// Copies the respawn countdown so the clone resumes the timer where this item left it. The
		/// cast assumes the target is an ItemThing.
		/// </summary>
		protected override void			_CloneForSlomo(Thing _r, bool allowPuppet)
		{
			base._CloneForSlomo(_r, allowPuppet);

			ItemThing						r = (ItemThing) _r;

			r.RespawnTimer					= RespawnTimer;
			r.RespawnTimerMax				= RespawnTimerMax;
		}
		
		public ItemThing(Thing parent, JKL jkl, int _ID, int _SectorId, Vec3 pos, Orient orient, bool ignoreTemplateOrient, Template t, Renderer r) : base(parent, jkl, _ID, _SectorId, pos, orient, ignoreTemplateOrient, t, r) { }
		
		/// <summary>
		/// Only the local player counts, and a null actor is ignored. Scripts get the message
		/// first, then in multiplayer the countdown starts at RespawnTimerMax. If that value is 0,
		/// Process never counts down, because it only does so while the timer is above zero.
		/// </summary>
		public void				Touched(Actor actor)
		{
			if (actor == null)
				return;

			if (actor != Game.LocalPlayer)
				return;

			// Iterates over a copy so handlers that change CapturedCOGs during messaging cannot
			// break the loop.
			foreach (var cog in CapturedCOGs.ToArray())
				if (cog != null)
					cog.Message("touched", actor, this, null, null, null, null);
					
			// Wait for respawn
			if (Game.IsMultiplayer)
				RespawnTimer				= RespawnTimerMax;
		}

		/// <summary>
		/// Maps template names, compared without regard to case, to a light color; "HealthPack"
		/// gives red, for example. Templates not listed return null, and Process leaves their light
		/// untouched.
		/// </summary>
		private Nullable<Color4>	ColorExtensionLight
		{
			get
			{
				if			(TemplateName.Equals("energycell", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("+denergycell", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("powercell", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("+dpowercell", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("+dsingle", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("disc", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.white();
				}
				else if (TemplateName.Equals("detonator", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.orange();
				}
				else if (TemplateName.Equals("singledetonator", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.orange();
				}
				else if (TemplateName.Equals("+ddetonator", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.orange();
				}
				else if (TemplateName.Equals("shieldrecharge", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.green();
				}
				else if (TemplateName.Equals("fullshield", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.green();
				}
				else if (TemplateName.Equals("greedopistol", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("+dgreedopistol", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("healthpack", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.red();
				}
				else if (TemplateName.Equals("bactatank", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.blue();
				}
				else if (TemplateName.Equals("strifle", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("+dstrifle", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("smbp", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("keyred", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.red();
				}
				else if (TemplateName.Equals("supershield", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.green();
				}
				else if (TemplateName.Equals("battery", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.blue();
				}
				else if (TemplateName.Equals("rbackpack", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("crossbow", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("+dcrossbow", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.yellow();
				}
				else if (TemplateName.Equals("revivepack", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.red();
				}
				else if (TemplateName.Equals("goggles", StringComparison.InvariantCultureIgnoreCase))
				{
					return Color4.green();
				}
				else
				{
					return null;
				}
			}
		}

		public override void Process(double dt, double truedt)
		{
			base.Process(dt, truedt);

			if (Destroyed)
				return;

			// With color extensions on, the light is set at 0.225 with the item's color brightened
			// by 0.35 and clamped; with them off, intensity 0 with white is set instead.
			if (ColorExtensionLight != null)
			{
				if (WorldRenderer.ColorExtensions)
				{
					SetLight(0.225, ((Color4) ColorExtensionLight).AddedRGB(0.35).clamped());
				}
				else
				{
					SetLight(0, Color4.white());
				}
			}

			// Respawn
			if (RespawnTimer > 0)
			{
				// Example: RespawnTimerMax 30 and dt 0.016 cross zero after about 1875 frames. The
				// clamp to 0 keeps this block from running again on later frames.
				RespawnTimer				-= dt;

				if (RespawnTimer <= 0)
				{
					RespawnTimer			= 0;
					
					// Re-enable collision
					Flags					&= ~Thing.Flag.Disabled;

					// Reset physics
					Velocity				= Vec3.Zero;
					Position				= OriginalPosition;
					Orientation				= OriginalOrientation;
					
					// Send respawn
					foreach (var cog in CapturedCOGs.ToArray())
						if (cog != null)
							cog.Message("respawn", this);
				}
			}
		}

		/// <summary>
		/// suppressCOG skips the "taken" message to scripts. The multiplayer path only disables the
		/// item; the countdown that re-enables it is the one Touched started.
		/// </summary>
		public void Taken(Actor actor, bool suppressCOG=false, bool suppressNet=false)
		{
			if (!suppressCOG)
				foreach (var cog in CapturedCOGs.ToArray())
					if (cog != null)
						cog.Message("taken", actor, this, null, null, null, null);

			if (Game.IsMultiplayer)
				Flags						|= Flag.Disabled;
			else
				Destroy();
		}
	}
}
