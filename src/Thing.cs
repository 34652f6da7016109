/*
 * Thing is the base object of a loaded level: the static Create methods pick a subclass from the
 * template's "type" property, and the constructor merges the template's properties and applies
 * each one through ParseArg before the puppets are built. Each tick, callers run PrepareForUpdate
 * to record LastPosition, then Process for timers, light and alpha fades, path-frame motion,
 * physics, floor following and timer expiry, then FinalizeUpdate to walk the movement line and
 * send sector and surface messages to COGs. The Position and Velocity setters put the thing on the
 * level's thingBVH dirty list, while FinalizeUpdate and _SerializeFrom set puppetDirty so that
 * GetHierarchyNodeMatrices rebuilds joint matrices only once per change. The rest covers damage
 * and death, attachment, sounds, rendering (models and lightsabers), the slomo projectile
 * simulation and binary serialization.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.IO;

namespace Valvilio
{
	/// <summary>
	/// The subclass is chosen in two places: _Create switches on the template's type string, and
	/// CloneForSlomo switches on the runtime type. A new subclass has to appear in both chains, or
	/// slomo clones and template spawns will fall back to a plain Thing.
	/// </summary>
	public class Thing
	{
		public readonly JKL jkl;
		public bool CurrentlyRendered = false;
		public readonly int ID;
		/// <summary>
		/// A value of 0 means no multiplayer id has been assigned, and the MPID getter then returns
		/// ID instead.
		/// </summary>
		int _MPID = 0;
		/// <summary>
		/// The template constructor takes this value from the static UniqueIDGen counter, which
		/// goes up once for each thing it builds. The slomo clone constructor copies the source's
		/// value, so a clone and its source share a UniqueID.
		/// </summary>
		public readonly int UniqueID;
		static int UniqueIDGen = 0;

		public Particle Particle;
		public Collide CollideType;
		/// <summary>
		/// When set, Process skips drag, gravity, sector thrust and own thrust, and detaches the
		/// thing every physics tick. FinalizeUpdate lets it cross surfaces that have no adjoined
		/// sector, and Damage returns 0 for an Actor that has it.
		/// </summary>
		public bool Neo; // ethereal and dont care about sectorId
		public GeoMode Geo = GeoMode.Textured;
		public Surface.LightModeType LightMode = Surface.LightModeType.Gouraud;

		public uint TypeFlags;

		public double AliveTime;

		/// <summary>
		/// Create reads this after the thing is built: any non-empty value other than "none" spawns
		/// a second thing at the same sector, position and orientation, and gives it the same
		/// Owner.
		/// </summary>
		string CreateThingTemplate = "";
		public string ExplodeThingTemplate = "";
		/// <summary>
		/// Static re-entry guard for Create. It is set only around id generation and _Create, and
		/// cleared in a finally block so that a throwing constructor cannot leave it set. While it
		/// is set, another Create call logs an error and returns null.
		/// </summary>
		static bool oneatatimeplz;
		public COG COG;

		public Vec3 EyeOffset = Vec3.Zero;
		public Vec3 LightOffset = Vec3.Zero;
		public Vec3 FireOffset = Vec3.Zero;

		/// <summary>
		/// Filled elsewhere and stored only in frame-record serialization. Each Source is written
		/// as type code 1 (Thing, by ID) or 2 (Surface, by ID).
		/// </summary>
		public List<OverlapResolution> OverlapResolutions = new List<OverlapResolution>();

		/// <summary>
		/// Written by StorePrecollisionState. SwapPrecollisionState treats a Vec3.Zero position
		/// here as nothing stored.
		/// </summary>
		public Vec3 PrecollisionPosition = Vec3.Zero;
		public Vec3 PrecollisionVelocity = Vec3.Zero;
		public Orient PrecollisionOrientation = Orient.Zero;
		public Orient PrecollisionAngularVelocity = Orient.Zero;


		/// <summary>
		/// -1 means no model node. Process only uses this on things whose AttachFlags include
		/// ModelNode, and only when the index is inside the parent's node-matrix array.
		/// </summary>
		public int AttachNode = -1;
		public Vec3 AttachOffset = Vec3.Zero;
		public Orient AttachOrient = Orient.Zero;

		/// <summary>
		/// When ThingPulseRate &gt; 0, Process adds dt here and sends "pulse" to captured COGs once
		/// the timer reaches the rate. It then resets to 0 rather than subtracting, so any
		/// overshoot is dropped: with rate 1 and dt 0.3, the pulse fires at 1.2 and the spare 0.2
		/// is lost.
		/// </summary>
		double ThingPulseTimer;
		public double ThingPulseRate;


		public string TemplateName = "";
		public string Name = "";

		public double Mass;
		public double SurfaceDrag;
		public double AirDrag;
		public double StaticDrag;
		public double MaxThrust;
		public double Buoyancy;


		public PhysicsFlag PhysicsFlags;
		public Flag Flags;
		public AttachFlag AttachFlags;
		public Vec3 OriginalPosition = Vec3.Zero;
		/// <summary>
		/// Set by PrepareForUpdate; FinalizeUpdate casts a line from here to Position to find the
		/// sector surfaces crossed this tick.
		/// </summary>
		Vec3 LastPosition = Vec3.Zero;
		/// <summary>
		/// Starts true so that the first GetHierarchyNodeMatrices call builds joints.
		/// GetHierarchyNodeMatrices clears it after one rebuild, and FinalizeUpdate and
		/// _SerializeFrom set it again.
		/// </summary>
		bool puppetDirty = true;
		Vec3 _Position = Vec3.Zero;
		Vec3 _Velocity = Vec3.Zero;
		public Vec3 Thrust = Vec3.Zero;
		public Orient OriginalOrientation = Orient.Zero;
		Orient _Orientation = Orient.Zero;
		public Orient AdditionalOrientation = Orient.Zero;
		public Orient AngularVelocity = Orient.Zero;
		/// <summary>
		/// -1 means not yet resolved; the Sector getter then looks up a sector by position and
		/// stores its index back here.
		/// </summary>
		public int SectorId = -1;
		protected Template _Template = null;
		/// <summary>
		/// Lets the Template getter try the lookup once, so a failing template name does not repeat
		/// the lookup and warning on every access.
		/// </summary>
		protected bool TriedToGetTemplate = false;
		public int ArchIntensities = -1;

		public bool InThingBVH = false;
		bool Teleported;
		public static int jointRebuilds;
		public static double jointRebuildTime;

		Model _Model;
		ModelState _ModelState;
		double _Alpha = 1;
		double _Light;
		/// <summary>
		/// Light colour sampled from a weapon model's material by DetermineFinalLightColor.
		/// lightColorSourceMaterial records which material it came from, so the cache is thrown
		/// away when the model's first material changes.
		/// </summary>
		Color4? lightColor;
		string lightColorSourceMaterial;

		Color4 _LightColor = Color4.white();


		/// <summary>
		/// Start and target values for the light fade that SetLight begins. Process blends from
		/// Start to Target by TargetLightTimer / TargetLightDuration, and a duration of 0 means no
		/// fade is running.
		/// </summary>
		double StartLight;
		Color4 StartLightColor = Color4.black();

		double TargetLight;
		Color4 TargetLightColor = Color4.black();

		double TargetLightTimer;
		double TargetLightDuration;


		/// <summary>
		/// The same fade scheme for alpha, started by SetAlpha and advanced by Process.
		/// </summary>
		double StartAlpha;
		double TargetAlpha;
		double TargetAlphaTimer;
		double TargetAlphaDuration;


		double _Timer;
		public double COGTimer;

		public List<Frame> Frames = new List<Frame>();
		public List<COG> CapturedCOGs = new List<COG>();


		public MoveType Move;
		public double Size;
		public double MoveSize;
		public double Height;

		/// <summary>
		/// The owner is stored by UniqueID rather than by reference, and the Owner getter resolves
		/// it through jkl.GetThingByUniqueID on each read. -1 means no owner.
		/// </summary>
		int OwnerUniqueID = -1;
		public List<ThingAudioChannel> AudioChannels = new List<ThingAudioChannel>();

		/// <summary>
		/// One interpolator per thing, so light smoothing in Render keeps its own last value and
		/// last time for this thing only.
		/// </summary>
		FinalLightInterpolator lightInterpolator = new FinalLightInterpolator();

		public AnimClass AnimClass;
		public SoundClass SoundClass;
		public SithPuppet SithPuppet;
		public RdPuppet RdPuppet;

		/// <summary>
		/// Per-node caches sized to Model.Nodes.Count by the hierarchyNodeMatrices,
		/// hierarchyRotations and amputatedJoints getters. The Model setter sets all three to null.
		/// </summary>
		Mat4[] _hierarchyNodeMatrices;
		Orient[] _hierarchyRotations;
		bool[] _amputatedJoints;
		public Sprite Sprite;

		/// <summary>
		/// Indices into Frames for path movement. Process steps CurrentFrame one index at a time
		/// toward TargetFrame, and the thing is still while the two are equal.
		/// </summary>
		int CurrentFrame;
		int TargetFrame;

		/// <summary>
		/// Scales path motion in Process: each tick moves FrameMoveSpeed*dt/10 units and turns up
		/// to FrameMoveSpeed*dt*22.5 on each axis. MoveToFrame replaces it.
		/// </summary>
		double FrameMoveSpeed = 4;
		Audio.Channel MovingSound;

		public double MaxHealth;
		public double Health;
		public double KilledTime;
		public Flex UserData = Valvilio.Flex.From(0);
		public List<Thing> AttachedThings = new List<Thing>();
		public bool IsGiblet;
		public bool IsDKGiblet;

		public object AttachedTo;

		public Thing explosionThing = null;

		/// <summary>
		/// Both start large so a new thing reads as long unrendered. Render sets
		/// timeSinceLastRender to 0 and Process adds dt.
		/// </summary>
		public double timeSinceLastRender = 9999;
		public double timeSinceAnimProcess = 9999;

		/// <summary>
		/// WouldBeFalling needs vel.z strictly below this and the Gravity physics flag. For
		/// example, vel.z of -2.5 is not falling while -3.1 is.
		/// </summary>
		public const double FallVelocityThreshold = (-3);


		/// <summary>
		/// Player is tested before Actor because a Player also passes the Actor test (Damage
		/// handles Player inside its Actor branch). Each branch uses the three-argument
		/// constructor, which keeps ID and UniqueID, does not advance UniqueIDGen and parses no
		/// template.
		/// </summary>
		public Thing CloneForSlomo(JKL newJKL, bool allowPuppet)
		{
			Thing ret;

			if (this is Player) {
				ret = new Player(newJKL, ID, UniqueID);
			}
			else if (this is Actor) {
				ret = new Actor(newJKL, ID, UniqueID);
			}
			else if (this is COGThing) {
				ret = new COGThing(newJKL, ID, UniqueID);
			}
			else if (this is DebrisThing) {
				ret = new DebrisThing(newJKL, ID, UniqueID);
			}
			else if (this is ExplosionThing) {
				ret = new ExplosionThing(newJKL, ID, UniqueID);
			}
			else if (this is GhostThing) {
				ret = new GhostThing(newJKL, ID, UniqueID);
			}
			else if (this is ItemThing) {
				ret = new ItemThing(newJKL, ID, UniqueID);
			}
			else if (this is ParticleThing) {
				ret = new ParticleThing(newJKL, ID, UniqueID);

			}
			else if (this is WeaponThing) {
				ret = new WeaponThing(newJKL, ID, UniqueID);
			}
			else {
				ret = new Thing(newJKL, ID, UniqueID);
			}

			_CloneForSlomo(ret, allowPuppet);


			return ret;
		}



		/// <summary>
		/// Copies state onto a clone that belongs to another JKL. Frames and Model are reference
		/// assignments, so both things share the same list and model. Attachments to a Thing are
		/// not carried over, only to a Surface. Light, alpha, COGs, captured COGs, attached things
		/// and audio channels stay at the clone's defaults. With allowPuppet false, AnimClass,
		/// RdPuppet and SithPuppet are null.
		/// </summary>
		protected virtual void _CloneForSlomo(Thing _r, bool allowPuppet)
		{

			Thing r = _r;

			r.AdditionalOrientation = this.AdditionalOrientation;
			r.AirDrag = this.AirDrag;
			r.AliveTime = this.AliveTime;
			r.AngularVelocity = this.AngularVelocity;
			r.AnimClass = allowPuppet ? AnimClass : null;
			if (this.AttachedTo is Surface) {
				r.AttachedTo = this.AttachedTo;
			}
			r.AttachFlags = this.AttachFlags;
			r.AttachNode = this.AttachNode;
			r.AttachOffset = this.AttachOffset;
			r.AttachOrient = this.AttachOrient;
			r.Buoyancy = this.Buoyancy;
			r.CollideType = this.CollideType;
			r.CreateThingTemplate = this.CreateThingTemplate;
			r.CurrentFrame = this.CurrentFrame;
			r.CurrentlyRendered = this.CurrentlyRendered;
			r.ExplodeThingTemplate = this.ExplodeThingTemplate;
			r.EyeOffset = this.EyeOffset;
			r.FireOffset = this.FireOffset;
			r.Flags = this.Flags;
			r.FrameMoveSpeed = this.FrameMoveSpeed;
			r.Frames = this.Frames;
			r.Geo = this.Geo;
			r.Health = this.Health;
			r.IsDKGiblet = this.IsDKGiblet;
			r.IsGiblet = this.IsGiblet;
			r.KilledTime = this.KilledTime;
			r.LastPosition = this.LastPosition;
			r.Mass = this.Mass;
			r.MaxHealth = this.MaxHealth;
			r.MaxThrust = this.MaxThrust;
			r.Model = this.Model;
			r.Move = this.Move;
			r.MoveSize = this.MoveSize;
			r.Height = this.Height;
			r.MPID = this.MPID;
			r.Name = this.Name;
			r.Neo = this.Neo;
			// These assignments go through the property setters, so the clone is put on its own
			// jkl's BVH dirty list (r.jkl is the new level).
			r.Orientation = this.Orientation;
			r.OriginalOrientation = this.OriginalOrientation;
			r.OriginalPosition = this.OriginalPosition;
			r.OwnerUniqueID = this.OwnerUniqueID;
			r.PhysicsFlags = this.PhysicsFlags;
			r.Position = this.Position;
			// RdPuppet.CloneForSlomo receives the new thing r, so the cloned puppet is tied to the
			// clone rather than to this thing.
			r.RdPuppet = allowPuppet ? RdPuppet.CloneForSlomo(r) : null;
			r.SectorId = this.SectorId;
			r.Sighted = this.Sighted;
			r.SithPuppet = allowPuppet ? SithPuppet.CloneForSlomo() : null;
			r.Size = this.Size;
			r.StaticDrag = this.StaticDrag;
			r.SurfaceDrag = this.SurfaceDrag;
			r.TargetFrame = this.TargetFrame;
			r._Template = this._Template;
			r.TemplateName = this.TemplateName;
			r.ThingPulseRate = this.ThingPulseRate;
			r.ThingPulseTimer = this.ThingPulseTimer;
			r.Thrust = this.Thrust;
			r.Timer = this.Timer;
			r.TypeFlags = this.TypeFlags;
			r.UserData = this.UserData;
			r.Velocity = this.Velocity;
		}

		/// <summary>
		/// Used only by CloneForSlomo; no template is parsed and every field not set by
		/// _CloneForSlomo keeps its initializer.
		/// </summary>
		protected Thing(JKL _jkl, int _ID, int _UniqueID)
		{
			jkl = _jkl;
			ID = _ID;
			UniqueID = _UniqueID;
		}

		public bool IsPlayer
		{
			get
			{
				// The comparison is by UniqueID, not by reference, so a slomo clone of the local
				// player, which shares its UniqueID, also reports true.
				if (Game.LocalPlayer == null)
					return false;

				if (UniqueID != Game.LocalPlayer.UniqueID)
					return false;

				return true;
			}
		}

		public Flex Flex
		{
			get
			{
				return Valvilio.Flex.From(this);
			}
		}

		/// <summary>
		/// sets or clears our "sighted" thing flag
		/// </summary>
		public bool Sighted
		{
			get
			{
				return (this.Flags & Flag.Sighted) != 0;
			}
			set
			{
				if (value)
					Flags |= Flag.Sighted;
				else
					Flags &= (Flag)~(uint)Flag.Sighted;
			}
		}


		public int MPID
		{
			get
			{
				if (_MPID == 0)
					return ID;

				return _MPID;
			}
			set
			{
				_MPID = value;
			}
		}


		/// <summary>
		/// Lookup order: a destroyed thing gives null; a valid SectorId is indexed directly; an
		/// out-of-range id logs a warning and falls through to a point lookup. The point lookup is
		/// skipped while a level is loading.
		/// </summary>
		public Sector Sector
		{
			get
			{
				if (Destroyed)
					return null;

				Sector ret = null;

				if (SectorId != -1) {

					if (SectorId < 0 || SectorId >= jkl.Sectors.Count) {
						Log.Warning("Thing sector id is invalid " + SectorId);
					}
					else {


						ret = jkl.Sectors[SectorId];
					}
				}

				// No sector from the id: a point lookup at Position follows, and its index is
				// stored into SectorId. Outside loading, a thing that ends up in no sector is
				// destroyed here, unless it is the local player, so reading Sector can have that
				// side effect.
				if (ret == null) {


					if (!JKL.LoadingJKL)
						ret = jkl.GetSectorByPoint(Position, 0);

					if (ret == null) {

						if (JKL.LoadingJKL)
							Log.Error("THING " + ID + "'s  sector is invalid during level load,  sectorid " + SectorId);
						else {
							if (Game.LocalPlayer != this) {
								this.Destroy();
							}
						}
					}
					else {

						SectorId = jkl.Sectors.IndexOf(ret);
					}
				}


				return ret;
			}
		}


		/// <summary>
		/// The template name is looked up first. A null template is logged but still passed on, and
		/// _Create then builds a plain Thing whose TemplateName is "NULLTEMPLATE".
		/// </summary>
		public static Thing Create(Thing parent, JKL jkl, int sectorId, Vec3 pos, Orient orient, string templateName, Renderer r, bool blockNetwork = false, bool blockCreated = false, bool isPlayer = false, bool ignoreTemplateOrient = false)
		{

			var templ = JK.GetTemplate(templateName);
			if (templ == null)
				Log.Error("Crappy ass template " +(templateName  ==null?"nutsack" : templateName));

			return Create(parent, jkl, sectorId, pos, orient, templ, r, blockNetwork, blockCreated, isPlayer, ignoreTemplateOrient);
		}

		/// <summary>
		/// Order matters: the id is generated, _Create builds the thing and FulfillThingId
		/// registers it, all under the re-entry guard. After the guard is cleared come the network
		/// broadcast, the creatething child, Created (COG and sound notification) and last the IJIF
		/// collide switch. That last change happens after Created, so COGs notified in Created
		/// still see Face collision.
		/// </summary>
		public static Thing Create(Thing parent, JKL jkl, int sectorId, Vec3 pos, Orient orient, Template t, Renderer r, bool blockNetwork, bool blockCreated, bool isPlayer, bool ignoreTemplateOrient)
		{
			if (oneatatimeplz) {
				Log.Error("Thing.Create within a Thing.Create isn't supported right now.  This would actually be pretty easy to fix but im curious under what conditions we have this happen");
				return null;
			}

			oneatatimeplz = true;
			Thing ret;

			try {
				int id = jkl.GenerateThingId();
				ret = _Create(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);
				// A null from _Create returns null here; the finally block still clears the guard,
				// and no id is fulfilled.
				if (ret == null)
					return null;

				jkl.FulfillThingId(ret);


			} finally {
				oneatatimeplz = false;
			}

			if (!blockNetwork)
				Net.Broadcast(new Net.MsgCreateThing(Net.LocalPeer, isPlayer, ret), false);

			if (!string.IsNullOrEmpty(ret.CreateThingTemplate) && !ret.CreateThingTemplate.Equals("none", System.StringComparison.InvariantCultureIgnoreCase)) {
				// This nested Create is allowed because the guard was cleared above. The child is
				// first created with ret as parent, so its Owner starts as ret, and is then
				// replaced by ret's own Owner.
				Thing subc = Thing.Create(ret, jkl, sectorId, pos, orient, ret.CreateThingTemplate, r, blockNetwork, blockCreated, false, false);
				if (subc != null)
					subc.Owner = ret.Owner;
			}

			if (!blockCreated) {
				ret.Created();
			}

			if (JK.GameType == GameType.IJIF && ret.Move == MoveType.Physics && ret.CollideType == Collide.Face) {
				Log.Warning("TEMPLATE " + ret.TemplateName + " MOVETYPE PHYSICS AND COLLIDE FACE NOT SUPPORTED RIGHT NOW;  SWITCHING TO SPHERE");
				ret.CollideType = Collide.Sphere;

			}

			return ret;
		}


		/// <summary>
		/// A linear scan over Net.Peers matching PlayerThingId to this thing's ID; it gives null
		/// for things no peer controls.
		/// </summary>
		public Net.Peer Peer
		{
			get
			{
				foreach (var p in Net.Peers)
					if (p.PlayerThingId == this.ID)
						return p;

				return null;
			}
		}

		/// <summary>
		/// The name arrives already trimmed and lower-cased by ParseArg. The method returns true
		/// when the property was handled and false for unknown names, a bad move type or a model3d
		/// line with no renderer; overrides can build on this.
		/// </summary>
		protected virtual bool _ParseArg(string name, Flex param)
		{
			switch (name) {
			case "model3d":
				if (Game.Renderer == null) {
					Log.Error("Couldn't parse model3d, renderer is invalid");
					return false;
				}
				Model = Resource.GetModel(param.Text);
				return true;
			case "collide":
				CollideType = (Collide)param.AsInt;
				return true;
			case "physflags":
				PhysicsFlags = (PhysicsFlag)(uint)param.AsInt;
				return true;
			case "typeflags":
				TypeFlags = (uint)param.AsInt;
				return true;
			case "fireoffset":
				FireOffset = param.AsVec3;
				return true;
			case "thingflags":
				Flags = (Flag)(uint)param.AsInt;
				return true;
			case "angvel":
				AngularVelocity = param.AsOrient;
				return true;
			case "move":
				switch (param.Text.Trim().ToLowerInvariant()) {
				case "none":
					Move = MoveType.None;
					return true;
				case "physics":
					Move = MoveType.Physics;
					return true;
				case "path":
					Move = MoveType.Path;
					return true;
				default:
					Log.Error("Invalid move type " + param.Text);
					return false;
				}
			case "size":
				Size = param.AsDouble;
				return true;
			case "movesize":
				MoveSize = param.AsDouble;
				return true;
			case "height":
				Height = param.AsDouble;
				return true;
			case "mass":
				Mass = param.AsDouble;
				return true;
			case "surfdrag":
				SurfaceDrag = param.AsDouble;
				return true;
			case "airdrag":
				AirDrag = param.AsDouble;
				return true;
			case "staticdrag":
				StaticDrag = param.AsDouble;
				return true;
			case "maxthrust":
				MaxThrust = param.AsDouble;
				return true;
			case "buoyancy":
				Buoyancy = param.AsDouble;
				return true;
			case "maxhealth":
				MaxHealth = param.AsDouble;
				return true;
			case "health":
				Health = param.AsDouble;
				return true;
			case "timer":
				Timer = param.AsDouble;
				return true;
			case "light":
				SetLight(param.AsDouble, Color4.white(), 0);
				return true;
			case "vel":
				Vec3 vel = param.AsVec3;
				// "vel" is given in the thing's local frame and rotated by the current
				// Orientation. The constructor sets Orientation before parsing for this reason; a
				// later orientation change does not rotate it again.
				Velocity = vel.Transformed(Orientation.Matrix);
				return true;
			case "particle":
				Particle = new Particle(param.Text, Resource.GetFile(param.Text));
				return true;
			case "sprite":
				Sprite = Resource.GetSprite(param.Text);
				return true;
			case "cog": {
					// A thing keeps at most one template COG: earlier captures are cleared, and
					// "-1" leaves the thing with no COG. A COG whose name matches (ignoring case)
					// in jkl.COGs is reused; otherwise the file is loaded as a local COG and added
					// to the level's list.
					if (CapturedCOGs.Count > 0) {
						CapturedCOGs.Clear();
						Log.Warning("ParseArg cog on thing that already has capture cog.. clearing");
					}
					this.COG = null;
					if (param.Text == "-1")
						return true;

					COG found = null;
					foreach (COG c in jkl.COGs) {
						if (c.Name.Equals(param.Text, StringComparison.InvariantCultureIgnoreCase)) {
							found = c;
							break;
						}
					}
					if (found == null) {
						Stream s = Resource.GetFile(param.Text);
						if (s == null)
							Log.Error("Couldn't find thing cog " + param.Text);
						else {
							found = new COG(param.Text, s, COG.Flag.Local, new Flex[0]);
							jkl.COGs.Add(found);
						}
					}
					if (found != null) {
						this.COG = found;
						CapturedCOGs.Add(found);
					}
					return true;
				}
			case "creatething":
				CreateThingTemplate = param.Text;
				return true;
			case "puppet":
				AnimClass = Resource.GetAnimClass(param.Text);
				Valvilio.RdPuppet.New(this);
				return true;
			case "soundclass":
				SoundClass = Resource.GetSoundClass(param.Text);
				return true;
			case "explode":
				ExplodeThingTemplate = param.Text;
				return true;
			case "eyeoffset":
				EyeOffset = param.AsVec3;
				return true;
			case "lightoffset":
				LightOffset = param.AsVec3;
				return true;
			// Accepted only so it counts as handled; the frame count comes from the number of
			// "frame" entries appended to Frames.
			case "numframes":
				return true;
			case "frame": {
					Frame frame = new Frame();
					// The frame starts from the current Orientation, and JK.ParseFrame receives it
					// by ref.
					frame.Orientation = Orientation;
					JK.ParseFrame(param.Text, out frame.Position, ref frame.Orientation);
					Frames.Add(frame);
					return true;
				}
			default:
				return false;
			}
		}

		public bool ParseArg(string name, Flex param)
		{
			// Normalizing here lets every _ParseArg override match on lower-case names only; "
			// Size " and "SIZE" both reach the "size" case.
			return _ParseArg(name.Trim().ToLowerInvariant(), param);
		}

		public bool ParseArg(string name, string param)
		{
			return ParseArg(name, Valvilio.Flex.From(param, Valvilio.Flex.NativeType.Auto));
		}

		/// <summary>
		/// Each COG in CapturedCOGs gets this thing added to its ThingsCreated. The Create sound
		/// then plays, and an Actor also sends "entered" to the COGs of the sector it starts in.
		/// The loops walk array copies, so a handler that edits the list does not break the
		/// iteration.
		/// </summary>
		public void Created()
		{
			foreach (COG cog in CapturedCOGs.ToArray()) {
				if (cog != null)
					cog.ThingsCreated.Add(this);
			}

			PlaySound(SoundClass.Mode.Create);

			if (this is Actor) {
				Sector sec = Sector;
				if (sec != null) {
					foreach (COG cog in sec.CapturedCOGs) {
						if (cog != null)
							cog.Message("entered", this, sec, null, null, null, null);
					}
				}
			}
		}

		/// <summary>
		/// The template's final "type" property picks the subclass, compared ignoring case.
		/// "corpse" becomes a COGThing, a template with no type gives "none" and a plain Thing, and
		/// an unrecognised non-empty type logs a warning and also gives a plain Thing.
		/// </summary>
		public static Thing _Create(Thing parent, JKL jkl, int id, int sectorId, Vec3 pos, Orient orient, bool ignoreTemplateOrient, Template t, Renderer r)
		{
			string type = "none";
			if (t != null) {
				Flex typeProp = t.GetFinalProperty("type");
				if (typeProp != null)
					type = typeProp.Text;
			}

			if (type.Equals("corpse", StringComparison.InvariantCultureIgnoreCase))
				type = "cog";

			if (type.Equals("none", StringComparison.InvariantCultureIgnoreCase))
				return new Thing(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);
			if (type.Equals("actor", StringComparison.InvariantCultureIgnoreCase))
				return new Actor(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);
			if (type.Equals("player", StringComparison.InvariantCultureIgnoreCase))
				return new Player(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);
			if (type.Equals("cog", StringComparison.InvariantCultureIgnoreCase))
				return new COGThing(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);
			if (type.Equals("item", StringComparison.InvariantCultureIgnoreCase))
				return new ItemThing(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);
			if (type.Equals("ghost", StringComparison.InvariantCultureIgnoreCase))
				return new GhostThing(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);
			if (type.Equals("debris", StringComparison.InvariantCultureIgnoreCase))
				return new DebrisThing(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);
			if (type.Equals("weapon", StringComparison.InvariantCultureIgnoreCase))
				return new WeaponThing(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);
			if (type.Equals("explosion", StringComparison.InvariantCultureIgnoreCase))
				return new ExplosionThing(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);
			if (type.Equals("particle", StringComparison.InvariantCultureIgnoreCase))
				return new ParticleThing(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);

			if (!string.IsNullOrEmpty(type))
				Log.Warning("Thing type " + type + " not supported");

			return new Thing(parent, jkl, id, sectorId, pos, orient, ignoreTemplateOrient, t, r);
		}

		/// <summary>
		/// A Mass below 1 is raised to 1: Mass 0.2 gives 1, Mass 15 gives 15.
		/// </summary>
		public double EffectiveMass
		{
			get
			{
				return Math.Max(1, Mass);
			}
		}

		public void StorePrecollisionState()
		{
			PrecollisionPosition = Position;
			PrecollisionVelocity = Velocity;
			PrecollisionOrientation = Orientation;
			PrecollisionAngularVelocity = AngularVelocity;
		}

		/// <summary>
		/// Swaps the live and stored values of all four fields, so calling it twice restores the
		/// start state. A stored position equal to Vec3.Zero is read as nothing stored, and then no
		/// field is swapped.
		/// </summary>
		public void SwapPrecollisionState()
		{
			if (PrecollisionPosition == Vec3.Zero)
				return;

			Vec3 tmpVec = Position;
			Position = PrecollisionPosition;
			PrecollisionPosition = tmpVec;

			tmpVec = Velocity;
			Velocity = PrecollisionVelocity;
			PrecollisionVelocity = tmpVec;

			Orient tmpOrient = Orientation;
			Orientation = PrecollisionOrientation;
			PrecollisionOrientation = tmpOrient;

			tmpOrient = AngularVelocity;
			AngularVelocity = PrecollisionAngularVelocity;
			PrecollisionAngularVelocity = tmpOrient;
		}

		/// <summary>
		/// Template constructor. Property lists are collected into a dictionary that ignores case.
		/// Then the pose is set, and each property is passed through ParseArg. Puppets are created
		/// last so they see the Model and AnimClass set by parsing. A null template returns early
		/// with default fields and no puppets.
		/// </summary>
		protected Thing(Thing parent, JKL _jkl, int _ID, int _SectorId, Vec3 pos, Orient orient, bool ignoreTemplateOrient, Template t, Renderer r)
		{
			jkl = _jkl;
			ID = _ID;
			SectorId = _SectorId;
			UniqueID = UniqueIDGen++;
			_Template = t;
			Owner = parent;
			TemplateName = t == null ? "NULLTEMPLATE" : t.Name;

			if (t == null)
				return;

			Dictionary<string, List<Flex>> args = new Dictionary<string, List<Flex>>(StringComparer.InvariantCultureIgnoreCase);
			Template templ = Template;
			if (templ != null)
				templ.CollectArgs(ref args);

			foreach (string key in args.Keys) {
				List<Flex> vals = args[key];
				if (vals.Count == 0)
					Log.Error("Have property with no values");

				// For every key except "frame" and "debris", only the last value is kept, removed
				// from the front. Three "size" entries in a template chain leave only the last one
				// to be parsed.
				if (vals.Count > 0 && key != "frame" && key != "debris") {
					while (vals.Count > 1)
						vals.RemoveAt(0);
				}
			}

			// The template's orient is added to the caller's orientation unless
			// ignoreTemplateOrient is set. Kill sets that flag for gibs so they keep the node's
			// direction.
			if (args.ContainsKey("orient") && !ignoreTemplateOrient)
				orient += args["orient"][0].AsOrient;

			// The pose is set before the parse loop so that "vel" and "frame" are read against the
			// final orientation. OriginalPosition and OriginalOrientation are what JumpToFrame
			// falls back to.
			Position = pos;
			Orientation = orient;
			OriginalPosition = pos;
			OriginalOrientation = orient;

			foreach (string key in args.Keys) {
				foreach (Flex val in args[key])
					ParseArg(key, val);
			}

			SithPuppet = Valvilio.SithPuppet.New(this);
			RdPuppet = Valvilio.RdPuppet.New(this);
		}

		public void SetProperties(string prop, Flex[] vals)
		{
			foreach (Flex val in vals)
				ParseArg(prop, val);
		}

		public void SetProperty(string prop, string val)
		{
			ParseArg(prop, val);
		}

		public virtual bool CanCastShadows
		{
			get
			{
				// Giblets cast no shadows unless WorldRenderer.AllThingsCastShadows is set; every
				// other thing returns true.
				if (!WorldRenderer.AllThingsCastShadows && IsGiblet)
					return false;

				return true;
			}
		}

		public bool Disabled
		{
			get
			{
				return (this.Flags & Flag.Disabled) != 0;
			}
			set
			{
				if (value)
					Flags |= Flag.Disabled;
				else
					Flags &= (Flag)~(uint)Flag.Disabled;
			}
		}

		public int TypeBit
		{
			get
			{
				// Bit index of the single type flag, found as log2 of its value: Player (0x400)
				// gives 10, Actor (0x4) gives 2, Item (0x20) gives 5.
				return (int)(Math.Log((int)ThingTypeFlags) / Math.Log(2));
			}
		}

		public ThingTypeFlag ThingTypeFlags
		{
			get
			{

				// Player comes before Actor, and the more specific types come before Actor,
				// because the first match wins. Types not listed, such as debris or COG things,
				// return 0.
				if (this is Player)
					return ThingTypeFlag.Player;
				if (this is ExplosionThing)
					return ThingTypeFlag.Explosion;
				if (this is ItemThing)
					return ThingTypeFlag.Item;
				if (this is WeaponThing)
					return ThingTypeFlag.Weapon;
				if (this is Actor)
					return ThingTypeFlag.Actor;

				return 0;
			}
		}


		/// <summary>
		/// ORs the given bits into Flags and returns the resulting whole flag word as an int Flex;
		/// ClearThingFlags below does the same with AND NOT.
		/// </summary>
		public Flex SetThingFlags(Flex flags)
		{
			this.Flags = (Flag)((int)this.Flags | flags.AsInt);
			return Flex.From(((int)Flags));
		}


		public Flex ClearThingFlags(Flex flags)
		{
			this.Flags = (Flag)((int)this.Flags & ~flags.AsInt);
			return Flex.From((int)Flags);
		}


		public Flex GetThingFlags()
		{
			return Flex.From((int)Flags);
		}



		/// <summary>
		/// The inventory methods on the base class only log and return 0.0, so COG calls on
		/// non-actors get a zero instead of failing.
		/// </summary>
		public virtual Flex SetInventory(Flex bin, Flex flex)
		{
			Log.Info("Trying to set inventory on non-actor");

			return Flex.From(0d);
		}

		public virtual Flex GetInventory(Flex bin)
		{
			Log.Info("Trying to get inventory on non-actor");

			return Flex.From(0d);
		}



		public virtual Flex ChangeInv(Flex bin, Flex val)
		{
			Log.Info("Trying to change inventory on non-actor");

			return Flex.From(0d);}

		public virtual Flex GetInventoryMax(Flex bin)
		{
			Log.Info("Trying to get inventory max on non-actor");

			return Flex.From(0d);}

		public virtual Flex SetInventoryAvailable(Flex bin, Flex available)
		{
			Log.Info("Trying to set inventory available on non-actor");

			return Flex.From(0d);
		}

		public virtual Flex SetInventoryActivated(Flex bin, Flex available)
		{
			Log.Info("Trying to set inventory activated on non-actor");

			return Flex.From(0d);
		}



		/// <summary>
		/// Applies damage and returns the amount dealt, which armor COGs may have changed. If the
		/// thing belongs to another player's slot, it returns 0 with no change. Actors with Neo,
		/// Invulnerability, or CannotDrown against drowning damage take nothing. Things already
		/// killed or at 0 health take nothing, though captured COGs still hear "damaged" before the
		/// health check.
		/// </summary>
		public double Damage(DamageInfo di)
		{

			bool killed = false;
			var psldst = Game.FindPlayerSlotFromThing(ID, true);
			if (psldst != null && Game.LocalPlayerSlot != psldst) {
				Log.Info("DEFERRING DAMAGE FOR PLAYERSLOT");
				return 0;
			}




			if (this is Actor) {
				Actor a = this as Actor;

				if (a.Neo)
					return 0;

				// can't be damaged!
				if ((a.ActorFlags & Actor.ActorFlag.Invulnerability) != 0)
					return 0;

				if ((a.ActorFlags & Actor.ActorFlag.CannotDrown) != 0 && di.TypeFlags == DamageInfo.TypeFlag.Drowning)
					return 0;

				if (this is Player) {
					Player p = this as Player;
					// Each armored inventory bin with a COG is asked in turn. A returned value
					// replaces the amount, so bins chain: 50 cut to 30 by the first bin reaches
					// the second as 30. A result of 0 or less ends the call with no damage. A null
					// return is only logged.
					for (int i = 0; i < p.Inventory.Length; i++) {
						InventoryBin ib = p.Inventory[i];

						if ((ib.Flags & InventoryBin.Flag.Armored) != 0) {
							COG ic = ib.COG;

							if (ic != null) {

								Flex ret = ic.Message("damaged", di.Source, this, Valvilio.Flex.From(di.Amount), Flex.From((int)di.TypeFlags), null, null);

								if (ret == null)
									Log.Warning("armor cog " + ic.Name + " didnt return a value, ignoring");
								else {

									di.Amount = ret.AsDouble;

									if (di.Amount <= 0) {
										Log.Info("Shield cog prevented health damage");
										return 0;
									}
								}
							}
						}
					}
				}

				
			}
			if (Killed)
				return 0;

			// Captured COGs are told about the damage, but their return values are ignored. This
			// happens after the Killed check, so a dead thing's COGs hear nothing.
			foreach (var cog in CapturedCOGs.ToArray()) {
				if (cog != null) {
					cog.Message("damaged", di.Source, this, Valvilio.Flex.From(di.Amount), Valvilio.Flex.From((int)di.TypeFlags), null, null);
				}
			}

			if (Health <= 0)
				return 0;

			// Health is clamped at 0, and the full amount is still returned: with Health 30 and
			// Amount 50, Health becomes 0, Kill runs and 50 is returned. A surviving thing plays a
			// hurt sound chosen by damage type, and an Actor also plays its "hit" mode.
			Health -= di.Amount;

			if (Health <= 0) {
				Health = 0;
				Kill(di.Source);

				killed = true;
			}
			else {

				switch (di.TypeFlags) {
				case DamageInfo.TypeFlag.Impact:
					PlaySound(SoundClass.Mode.HurtImpact);
					break;
				case DamageInfo.TypeFlag.Energy:
					PlaySound(SoundClass.Mode.HurtEnergy);
					break;
				case DamageInfo.TypeFlag.Explosion:
					PlaySound(SoundClass.Mode.HurtFire);
					break;
				case DamageInfo.TypeFlag.Force:
					PlaySound(SoundClass.Mode.HurtMagic);
					break;
				case DamageInfo.TypeFlag.Saber:
					PlaySound(SoundClass.Mode.HurtSpecial);
					break;
				case DamageInfo.TypeFlag.Drowning:
					PlaySound(SoundClass.Mode.Drowning);
					break;
				}

				if (this is Actor) {
					(this as Actor).PlayMode("hit", true, -1);
				}
			}

			// In a simulated level, each killing hit is recorded; FireProjectile reads the first
			// entry to time slow motion.
			if (killed && jkl.Simulation) {
				jkl.SimulatedDamages.Add(di);
			}

			return di.Amount;
		}

		public bool Killed
		{
			get
			{
				return (this.Flags & Flag.Killed) != 0;
			}
			set
			{
				if (value)
					this.Flags |= Flag.Killed;
				else
					this.Flags &= (Flag)~(uint)Flag.Killed;
			}
		}

		public bool WouldBeFalling(Vec3 vel)
		{
			return (this.PhysicsFlags & PhysicsFlag.Gravity) != 0 && vel.z < FallVelocityThreshold;
		}
		public bool IsFalling
		{
			get
			{
				return WouldBeFalling(this.Velocity);
			}
		}

		public void Heal(double amt)
		{
			if (Destroyed || Killed)
				return;

			// A negative amount is ignored, and the result is capped at MaxHealth: Health 80,
			// MaxHealth 100 and amt 50 give 100.
			if (amt < 0)
				return;

			Health = Math.Min(MaxHealth, Health + amt);
		}

		/// <summary>
		/// Invulnerable actors and already killed things return at once. The puppet is cleared and
		/// an Actor plays "death" when Health is at least -10 and "death2" below that. COGs hear
		/// "killed" before the Killed flag is set, so their handlers still see the thing alive.
		/// Timer is then set to 600, so Process handles expiry after that long. The thing gets
		/// sphere collision and gravity, floor attachment and blast-force physics flags.
		/// </summary>
		public void Kill(Thing source)
		{
			if (this is Actor) {
				if (((this as Actor).ActorFlags & Actor.ActorFlag.Invulnerability) != 0)
					return;
			}
			if (Killed)
				return;


			if (this.SithPuppet != null) {
				this.SithPuppet.ClearAll(this);

				if (this is Actor) {
					Actor kt = this as Actor;

					if (Health >= -10)
						this.SithPuppet.deathTrack = (int)kt.PlayMode(AnimClass.FindSubModeIndex("death"), true, -1);
					else
						this.SithPuppet.deathTrack = (int)kt.PlayMode(AnimClass.FindSubModeIndex("death2"), true, -1);
				}

			}


			PlayAnyOfSound(new SoundClass.Mode[] { SoundClass.Mode.Death1, SoundClass.Mode.Death2 });

			foreach (var cog in CapturedCOGs.ToArray()) {
				if (cog != null) {
					cog.Message("killed", source, this, null, null, null, null);
				}
			}

			Killed = true;
			Timer = 600;

			CollideType = Collide.Sphere;
			PhysicsFlags |= PhysicsFlag.Gravity;
			PhysicsFlags |= PhysicsFlag.AttachesToFloor;
			PhysicsFlags |= PhysicsFlag.AffectedByBlastForce;


			// With the gibbing cheat on, every mesh node that is not already amputated and is not
			// an IndyFire joint becomes its own giblet at that node's current matrix. The whole
			// thing is then made invisible.
			if (Program.MainForm.cheatGibbing.Checked && Model != null && SithPuppet != null) {

				for (int i = 0; i < Model.Nodes.Count; i++) {
					if (Model.Nodes[i].MeshIndex == -1)
						continue;

					// dont create giblets on already amputated limbs
					if (ModelState != null && ModelState.NodeStates[i].Amputated)
						continue;

					int f;
					if (AnimClass != null && ((AnimClass.Joints.TryGetValue(AnimClass.JointType.IndyFire1, out f) && f == i)
						|| (AnimClass.Joints.TryGetValue(AnimClass.JointType.IndyFire2, out f) && f == i)))
						continue;


					Mat4 restmat = GetHierarchyNodeMatrices()[i];
					// CustomGibTemplate is evaluated before Create runs, so the gib template and
					// its COG are registered by the time the template's "cog" property is parsed.
					// ParseArg then finds the COG by name in jkl.COGs instead of loading a file.
					Thing gib = Create(null, jkl, SectorId, restmat.Position, Orient.FromVec(restmat.Forward, Vec3.PosZ), CustomGibTemplate, Game.Renderer, true, false, false, true);

					gib.IsGiblet = true;
					gib.IsDKGiblet = Program.MainForm.cheatDKMode.Checked && Model.Nodes[i].AffectedByDKMode;

					gib.Model = Model.GenerateModelFromNode(i);
					gib.ModelState = new ModelState(gib.Model);

					// Gibs move outward from the centre: velocity is the body's velocity plus the
					// offset times 16 to 25. A node 0.1 units from the centre gets 1.6 to 2.5
					// extra speed.
					gib.Velocity = Velocity + (gib.Position - this.Position) * (16 + Program.random.NextDouble() * 9);
					gib.AngularVelocity = Orient.Random * 3;

				}

				this.Flags |= Flag.Invisible;
			}
		}


		/// <summary>
		/// On first use this registers "+smithgib" (type "corpse", so _Create builds a COGThing),
		/// "+smithblood", and an inline COG compiled from a UTF-8 memory stream that, on "created",
		/// creates a +smithblood thing and attaches it to the gib. Later reads only return the
		/// name.
		/// </summary>
		public string CustomGibTemplate
		{
			get
			{


				if (JK.GetTemplate("+smithgib") == null) {
					Template t = new Template();
					t.Name = "+smithgib";
					t.ParentName = "none";

					string cogname = "smithgib.cog";
					t.AddProperty("cog", cogname);
					t.AddProperty("size", "0.05");
					t.AddProperty("movesize", "0.01");
					t.AddProperty("orient", "(0/0/0)");
					t.AddProperty("type", "corpse");
					t.AddProperty("collide", "1");
					t.AddProperty("move", "physics");
					t.AddProperty("thingflags", "0x400");
					t.AddProperty("timer", "30");
					t.AddProperty("model3d", "stlimb.3do");
					t.AddProperty("surfdrag", "1");
					t.AddProperty("airdrag", "4");
					t.AddProperty("mass", "15");
					t.AddProperty("physflags", "0x44261");
					t.AddProperty("buoyancy", "0.5");

					JK.AddTemplate(t);

					Template t2 = new Template();
					t2.Name = "+smithblood";
					t2.ParentName = "none";
					t2.AddProperty("orient", "(0/0/0)");
					t2.AddProperty("type", "particle");
					t2.AddProperty("move", "physics");
					t2.AddProperty("timer", "0.5");
					t2.AddProperty("physflags", "0x200");
					t2.AddProperty("typeflags", "0x27");
					t2.AddProperty("material", "00gsmoke.mat");
					t2.AddProperty("range", "0.04");
					t2.AddProperty("rate", "48");
					t2.AddProperty("maxthrust", "1.7");
					t2.AddProperty("elementsize", "0.005");
					t2.AddProperty("count", "24");


					JK.AddTemplate(t2);


					string cog = "flags=0x240\nsymbols\ntemplate    blood=+smithblood                local\nmessage     created\nend\ncode\ncreated:\nAttachThingToThing(CreateThing(blood, GetSenderRef()), GetSenderRef());\nreturn;\nend\n";
					using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(cog))) {
						COG _cog = new COG(cogname, ms, 0, new Flex[0]);
						jkl.COGs.Add(_cog);
					}

				
				}

				return "+smithgib";
			}


		}

		/// <summary>
		/// Marks the model node behind an AnimClass joint as amputated. AccumulateMatrices then
		/// skips that node and its whole subtree, and the render calls receive the array. Nothing
		/// happens without a model, model state or AnimClass, or for a joint index outside 0 to
		/// Joints.Count-1.
		/// </summary>
		public void AmputateJoint(Flex joint)
		{

			if (Model == null || ModelState == null)
			{ 
				return;
			}

			if (AnimClass == null)
				return;

			int ji = joint.AsInt;

			if (ji < 0 || ji >= AnimClass.Joints.Count)
				return;

			amputatedJoints[AnimClass.Joints[(AnimClass.JointType)ji]] = true;
				
		}


		/// <summary>
		/// Only Destroy sets this bit; nothing in this class clears it.
		/// </summary>
		public bool Destroyed
		{
			get
			{
				return (this.Flags & Flag.Destroyed) != 0;
			}
		}

		/// <summary>
		/// A second call does nothing. Only looping sounds are stopped (one-shot sounds finish).
		/// Marking the BVH entry dirty lets the level's tree notice the change.
		/// </summary>
		public virtual void Destroy()
		{
			if (JKL.LoadingJKL)
				Log.Error("CALLING THING.DESTROY  DURING LEVLE LOAD  WTF  THIS IS WRONG");

			if (Destroyed)
				return;


			Flags |= Flag.Destroyed;
			StopAllSounds(true);

			BVHEntryDirty();
		}

		/// <summary>
		/// Leaving a Thing removes this thing from the parent's AttachedThings list. Leaving a
		/// Surface adds the surface's SlideVec to Velocity, so the thing keeps the sliding motion
		/// it had. Either way the target's COGs hear "exited", and AttachFlags is cleared.
		/// </summary>
		public void Detach()
		{
			if (AttachedTo is Thing) {
				Thing ur = AttachedTo as Thing;
				ur.AttachedThings.Remove(this);

				foreach (var cog in ur.CapturedCOGs.ToArray()) {
					cog.Message("exited", this, ur, null, null, null, null);
				}
			}

			if (AttachedTo is Surface) {
				Surface sg = AttachedTo as Surface;
				this.Velocity += sg.SlideVec;
				foreach (var cog in sg.CapturedCOGs.ToArray()) {
					cog.Message("exited", this, sg, null, null, null, null);
				}
			}

			this.AttachedTo = null;
			this.AttachFlags = 0;
		}

		/// <summary>
		/// Returns false when the target is already the current attachment, or when it is null
		/// (which only detaches). Without explicit flags, a Surface gets the Surface flag and a
		/// Thing gets InheritLookVector and InheritMovement; these are ORed onto flags Detach just
		/// cleared. A surface attach with the Surface flag zeroes pitch and roll, keeping only yaw.
		/// The target's COGs then hear "entered".
		/// </summary>
		public bool Attach(object target, AttachFlag? attachFlags = null, int modelNode = -1, Vec3? offset = null, Orient? orient = null)
		{
			if (target == AttachedTo) return false;

			Detach();

			if (target == null)
				return false;

			this.AttachedTo = target;
			if (attachFlags != null)
				this.AttachFlags = (AttachFlag)attachFlags;
			else {
				if (target is Surface)
					this.AttachFlags |= AttachFlag.Surface;
				if (target is Thing)
					this.AttachFlags |= AttachFlag.InheritLookVector | AttachFlag.InheritMovement;
			}

			this.AttachNode = modelNode;
			this.AttachOffset = offset ?? Vec3.Zero;
			this.AttachOrient = orient ?? Orient.Zero;
			

			// Giblets stop spinning once they attach to anything.
			if (this.IsGiblet) {
				AngularVelocity = Orient.Zero;
			}

			if (AttachedTo is Thing) { 
				Thing tg = AttachedTo as Thing;
				if (tg.AttachedThings.Contains(this) == false)
					tg.AttachedThings.Add(this);


				foreach (var cog in tg.CapturedCOGs.ToArray()) {
					cog.Message("entered", this, tg, null, null, null, null);
				}
				
			}


			if (AttachedTo is Surface) {

				Surface su = AttachedTo as Surface;

				if ((this.AttachFlags & AttachFlag.Surface) != 0) {

					if ((AttachFlags & AttachFlag.InheritLookVector) != 0) {
						Log.Info("WALK ON WALLZZ??");
					}
					Orient o = Orientation;
					o.pitch = 0;
					o.roll = 0;
					Orientation = o;
				}

				foreach (var cog in su.CapturedCOGs.ToArray()) {
					cog.Message("entered", this, su, null, null, null, null);
				}
			}

			return true;
		}

		/// <summary>
		/// Drops a falling physics thing onto the floor. It does nothing for things with no sector,
		/// no physics move, flying things, things without any gravity, or things in underwater
		/// sectors. The ray runs from one Radius above the thing to InsertOffsetZ below it.
		/// </summary>
		public void AutoAttach()
		{
			if (Sector == null)
				return;

			if (Move != MoveType.Physics)
				return;

			if ((this.PhysicsFlags & PhysicsFlag.CanFly) != 0)
				return;
			if ((PhysicsFlags & (PhysicsFlag.Gravity | PhysicsFlag.PartialGravity)) == 0)
				return;

			if ((Sector.Flags & Sector.Flag.Underwater) != 0)
				return;

			JKL.RaycastResult r = jkl.CastLineClosest(Sector, Position + Vec3.PosZ * Radius, Position + Vec3.NegZ * InsertOffsetZ, false, false, false, false, false, true, false, false, true, false, this);
			if (r != null) {
				// The thing rests InsertOffsetZ above the hit. With Radius 0.1, InsertOffsetZ 0.05
				// and z 1, the ray spans 1.1 to 0.95; a hit at 0.98 puts z at 1.03. A surface hit
				// is preferred over a thing hit.
				Position = r.IntersectionPoint + Vec3.PosZ * InsertOffsetZ;
				Attach(r.Surface != null ? (object)r.Surface : (object)r.Thing);
			}
		}

		/// <summary>
		/// Order of one tick: alive and killed clocks, light and alpha fades, pulse, puppet tick,
		/// then (unless disabled) path motion and physics. After that come path-keyframe root
		/// following, model-node attachments, COG timer, thing timer expiry and audio channel
		/// cleanup. Destroyed things are skipped entirely.
		/// </summary>
		public virtual void Process(double dt, double truedt)
		{

			if (this.Destroyed)
				return;

			this.AliveTime += dt;

			if (this.Killed)
				KilledTime += dt;
			else
				KilledTime = 0;

			timeSinceLastRender += dt;

			if (this.TargetLightDuration > 0) {
				this.TargetLightTimer += dt;

				// The fade is linear in TargetLightTimer/TargetLightDuration: with StartLight 0,
				// TargetLight 1 and duration 2, 0.5 s in gives 0.25. At or past the end, the
				// target is copied in and the fade state is zeroed, which stops the fade.
				if (TargetLightTimer / TargetLightDuration >= 1) {
					this._Light = this.TargetLight;
					this._LightColor = this.TargetLightColor;
					this.TargetLight = 0;
					this.TargetLightTimer = 0;
					this.TargetLightDuration = 0;
				}
				else {
					this._Light = MathLib.InterpolateLinear(this.StartLight, this.TargetLight, this.TargetLightTimer / this.TargetLightDuration);
					this._LightColor = MathLib.InterpolateLinear(this.StartLightColor, this.TargetLightColor, this.TargetLightTimer / this.TargetLightDuration);
				}
			}

			if (this.TargetAlphaDuration > 0) {
				this.TargetAlphaTimer += dt;

				if (TargetAlphaTimer / TargetAlphaDuration >= 1) {
					this._Alpha = this.TargetAlpha;
					this.TargetAlpha = 0;
					this.TargetAlphaTimer = 0;
					this.TargetAlphaDuration = 0;
				}
				else {
					this._Alpha = MathLib.InterpolateLinear(this.StartAlpha, this.TargetAlpha, this.TargetAlphaTimer / this.TargetAlphaDuration);
				}

			}

			if (ThingPulseRate > 0) {
				ThingPulseTimer += dt;

				if (ThingPulseTimer >= ThingPulseRate) {
					ThingPulseTimer = 0;

					foreach (COG cog in CapturedCOGs.ToArray()) {
						cog.Message("pulse", this);
					}

				}
			}

			// The thing selected in the editor's animation timeline is not ticked here, so the
			// timeline drives its pose instead.
			if (this != Program.MainForm?.animTimeline1.Thing) {

				if (this.SithPuppet != null)
					this.SithPuppet.Tick(this, dt);
			}

			if (!Disabled) {

				// Path motion moves toward the next frame index only, not straight to TargetFrame.
				// Position moves FrameMoveSpeed*dt/10 units per tick. Each axis turns by
				// FrameMoveSpeed*dt*22.5 toward the closest difference. With speed 4 and dt 0.05
				// that is 0.02 units and 4.5 per axis.
				if (Move == MoveType.Path && TargetFrame != CurrentFrame) {
					int desiredframe = (TargetFrame > CurrentFrame ? 1 : -1) + CurrentFrame;

					Frame curFrame = GetFrame(CurrentFrame);
					Frame destFrame = GetFrame(desiredframe);

					if (curFrame == null || destFrame == null) {
						Log.Error("Lol this is not good");
					}
					else {
						Vec3 expectedposvecdiff = destFrame.Position - this.Position;
						double posdist = expectedposvecdiff.Magnitude;

						double translation = ((FrameMoveSpeed * dt / 10));

						Vec3 preposition = this.Position;
						Orient preorient = this.Orientation;
						Orient fineorient = this.Orientation;

						// move

						bool posdone = false;

						if (posdist <= translation) {
							posdone = true;

							this.Position = destFrame.Position;
						}
						else {
							this.Position += (destFrame.Position - this.Position).Unit * translation;
						}

						double rotation = ((FrameMoveSpeed * dt * 22.5));

						Orient oriendiff = destFrame.Orientation.ClosesetDifferenceFrom(this.Orientation);

						bool orientdone = true;

						if (Math.Abs(oriendiff.pitch) <= rotation)
							fineorient.pitch = destFrame.Orientation.pitch;
						else {
							orientdone = false;
							fineorient.pitch += oriendiff.pitch > 0 ? rotation : -rotation;
						}

						if (Math.Abs(oriendiff.yaw) <= rotation)
							fineorient.yaw = destFrame.Orientation.yaw;
						else {
							orientdone = false;
							fineorient.yaw += oriendiff.yaw > 0 ? rotation : -rotation;
						}

						if (Math.Abs(oriendiff.roll) <= rotation)
							fineorient.roll = destFrame.Orientation.roll;
						else {
							orientdone = false;
							fineorient.roll += oriendiff.roll > 0 ? rotation : -rotation;
						}

						Orientation = fineorient;

						// Attached things are carried along: their offset from the old position is
						// rotated by this tick's orientation change and added to the new position,
						// and the same change is added to their orientation.
						foreach (Thing at in AttachedThings) {
							if (at.Destroyed == false) {
								Vec3 attach_posdiff = at.Position - preposition;
								Orient attach_orientdiff = Orientation - preorient;

								attach_posdiff.Transform(attach_orientdiff.Matrix);

								at.Position = this.Position + attach_posdiff;
								at.Orientation += attach_orientdiff;
							}
						}
						// CurrentFrame advances only when position and all three axes have
						// arrived. Reaching TargetFrame stops the moving sound, plays StopMove and
						// sends "arrived" to captured COGs.
						if (posdone && orientdone) {
							// we've reached our target
							CurrentFrame = desiredframe;

							if (CurrentFrame == TargetFrame) {
								if (MovingSound != null && MovingSound.IsPlaying) {
									MovingSound.Stop();
									MovingSound = null;
								}
								PlaySound(SoundClass.Mode.StopMove);

								foreach (var cog in CapturedCOGs.ToArray()) {
									cog.Message("arrived", this);
								}

							}
						}

					}

				}

				if (Move == MoveType.Physics) {
					// Physics movers keep attached things at their exact position, so any offset
					// is lost.
					foreach (Thing at in AttachedThings) {
						if (!at.Destroyed)
							at.Position = this.Position;
					}

				}

				if (Move == MoveType.Physics) {
					if (!Neo) {
						// Attached things use SurfaceDrag and follow the surface's SlideVec. Free
						// things in water use four times AirDrag and get no gravity. Free things
						// elsewhere use AirDrag and get gravity unless the sector has NoGravity.
						if (AttachedTo != null) {
							ApplyDrag(this.SurfaceDrag, dt);

							if (AttachedTo is Surface) {
								Surface s = AttachedTo as Surface;
								this.Position += s.SlideVec * dt;
							}
						}
						else {

							if (Sector != null && (Sector.Flags & Sector.Flag.Underwater) != 0) {
								ApplyDrag(this.AirDrag * 4, dt);
							}
							else {
								ApplyDrag(this.AirDrag, dt);

								if ((this.PhysicsFlags & PhysicsFlag.Gravity) != 0 && Sector != null && (Sector.Flags & Sector.Flag.NoGravity) == 0) {
									Velocity += new Vec3(0, 0, -jkl.Gravity) * dt;
								}
							}
						}
					}

					if (!Neo) {
						if (Sector != null && Sector.Thrust.Magnitude != 0) {
							Velocity += Sector.Thrust * dt;
						}

						// In water, Velocity.z drops by Gravity × Buoyancy × dt on top of the
						// water drag. Thrust is in local space, rotated by Orientation before it
						// is added.
						if (Sector != null && ((Sector.Flags & Sector.Flag.Underwater) != 0) && ((this.PhysicsFlags & PhysicsFlag.Gravity) != 0)) {
							// underwater buoyancy
							Velocity -= new Vec3(0, 0, jkl.Gravity * Buoyancy) * dt;
						}

						Velocity = Velocity + this.Thrust.Transformed(Orientation.Matrix) * dt;
					}

					// An attached thing with no thrust whose speed is at or below StaticDrag is
					// stopped outright; with StaticDrag 0.3, a speed of 0.25 becomes 0.
					if (!Neo && AttachedTo != null && MathLib.CompareScalar(Thrust.Magnitude, 0) == 0) {
						Vec3 vel = Velocity;
						if (vel.Magnitude <= StaticDrag) {
							Velocity = Vec3.Zero;

						}
					}

					if (Velocity != Vec3.Zero) {
						// if our attach goes disabled or destroyed
						if (AttachedTo != null && AttachedTo is Thing) {
							if ((AttachedTo as Thing).Destroyed || (AttachedTo as Thing).Disabled)
								Detach();
						}

						Position = Position + Velocity * dt;
					}

					if (Neo)
						Detach();


					if (AttachedTo != null) {

						// Floor following for attached things: the ray goes down by InsertOffsetZ
						// + max(Radius, InsertOffsetZ) + Radius. Hits on things without
						// CanStandOn, or on surfaces without the Floor flag, count as no hit.
						JKL.RaycastResult r = jkl.CastLineClosest(this.Sector, Position, this.Position + new Vec3(0, 0, -(this.InsertOffsetZ + Math.Max(this.Radius, this.InsertOffsetZ) + this.Radius)), true, false, false, false, false, true, false, false, true, false, this);


						if (r != null && r.Thing != null && (r.Thing.Flags & Thing.Flag.CanStandOn) == 0)
							r = null;

						if (r != null && r.Surface != null && (r.Surface.Flags & Surface.Flag.Floor) == 0)
							r = null;

						if (r == null) {

							// With no floor below, only a moving thing detaches; a still one keeps
							// its attachment.
							if (Velocity != Vec3.Zero)
								Detach();
						}
						else {

							object aa = (object)r.Thing ?? (object)r.Surface;

							if (aa != AttachedTo) {
								Attach(aa);
							}

							Vec3 targetpos = new Vec3(0, 0, this.InsertOffsetZ) + r.IntersectionPoint;


							Vec3 expectedvecdiff = targetpos - Position;


							// The thing eases toward the hit point plus InsertOffsetZ at 0.5 units
							// per unit of dt instead of snapping. A gap of 0.1 with dt 0.05 closes
							// by 0.025 this tick.
							double maxspeed = 0.5;


							double distancemax = maxspeed * dt;
							if (expectedvecdiff.Magnitude <= distancemax)
								Position = targetpos;
							else {
								Position += expectedvecdiff.Unit * distancemax;
							}
						}
					}

					// AngularVelocity changes only AdditionalOrientation, and only for physics
					// movers; Orientation itself stays the same.
					AdditionalOrientation += AngularVelocity * dt;
				}
			}

			// While a path keyframe is playing, the root node's matrix gives the thing's position
			// and facing, and attached things are carried along by the same offset rule as path
			// motion.
			if (IsPlayingPathKeyframe) {
				Mat4 mat = this.GetHierarchyNodeMatrices()[0];
				Vec3 preposition = this.Position;
				Orient preorientation = this.Orientation;

				this.Position = mat.Position;
				this.Orientation = Orient.FromVec(mat.Forward, Vec3.PosZ);

				foreach (Thing at in AttachedThings) {
					if (at.Destroyed == false) {
						Vec3 attach_posdiff = at.Position - preposition;
						Orient attach_orientdiff = Orientation - preorientation;

						attach_posdiff.Transform(attach_orientdiff.Matrix);

						at.Position = this.Position + attach_posdiff;
						at.Orientation += attach_orientdiff;
					}
				}
			}


			if (ModelState != null) {
				foreach (Thing at in AttachedThings) {
					if (!at.Destroyed) {
						if ((at.AttachFlags & Thing.AttachFlag.ModelNode) != 0) {

							int nodei = at.AttachNode;

							// Things attached by model node follow that node's built matrix each
							// tick, taking its position and facing.
							if (nodei >= 0 && nodei < GetHierarchyNodeMatrices().Length) {
								Mat4 mat = GetHierarchyNodeMatrices()[nodei];

								at.Position = mat.Position;
								at.Orientation = Orient.FromVec(mat.Forward, Vec3.PosZ);
							}
						}
					}
				}

			}


			// The COG timer sends "timer" once, on the tick it reaches zero, and then stays at 0
			// until set again.
			if (this.COGTimer > 0) {
				COGTimer -= dt;

				if (COGTimer <= 0) {
					COGTimer = 0;

					foreach (var cog in CapturedCOGs.ToArray()) {
						cog.Message("timer", this);
					}
				}
			}

			if (Timer > 0) {
				Timer -= dt;

				if (Timer <= 0) { Timer = 0; 
				
				
					// When the timer expires, the explode template spawns first and takes this
					// thing's Owner. Then most things are destroyed. Items in single player are
					// also destroyed. Items in multiplayer and Players are only disabled, and a
					// Player also becomes visible again with sphere collision. ParticleThing is
					// neither destroyed nor disabled here.
					if (!string.IsNullOrEmpty(ExplodeThingTemplate)) {
						explosionThing = Create(this, jkl, SectorId, Position, Orientation, JK.GetTemplate(this.ExplodeThingTemplate), Game.Renderer, false, false, false, false);
						if (explosionThing != null) {
							explosionThing.Owner = Owner;
						}
					}

					if (!(this is ItemThing) && !(this is Player) && !(this is ParticleThing))
						Destroy();
					else if (!(this is ParticleThing)) {
						if ((this is ItemThing) && Game.IsMultiplayer == false)
							Destroy();
						else {
							Flags |= Flag.Disabled;

							if (this is Player) {
								Flags &= ~Flag.Invisible;
								CollideType = Collide.Sphere;
								Log.Info("// i got to piss");
							}
						}
					}
				}
			}

			// Channels that have finished are dropped from AudioChannels here. Those still playing
			// with FollowThing move with the thing's position and velocity.
			foreach (ThingAudioChannel tac in AudioChannels.ToArray()) {
				Audio.Channel ac = tac.Channel;
				if (!ac.IsPlaying)
					AudioChannels.Remove(tac);
				else if ((tac.Flags & SoundClass.Entry.Flag.FollowThing) != 0) {
					ac.SetPosition(this.Position, this.Velocity);
				}
			}
		}


		public Thing[] GetThingsInView(double fov, double maxdist, Thing.ThingTypeFlag typeMask)
		{
			return jkl.GetThingsInView(this.Position, this.Orientation.Forward, fov, maxdist, typeMask);
		}


		/// <summary>
		/// Returns true when the closest hit is the target. If sphere things are not detected and
		/// the target uses sphere collision, no hit also counts as sight, because the ray could not
		/// have struck the target. Destroyed or disabled targets are never seen.
		/// </summary>
		public bool HasLOS(Thing target, bool detectSphereThings = false)
		{
			if (target == null || target.Destroyed || target.Disabled)
				return false;

			JKL.RaycastResult rr = jkl.CastLineClosest(Sector, Position, target.Position, false, false, false, false, detectSphereThings, true, true, false, true, true, this);

			if (rr != null && rr.Thing == target)
				return true;

			if (!detectSphereThings && target.CollideType == Collide.Sphere && rr == null)
				return true;

			if (rr == null)
				return false;

			if (rr.Thing == null)
				return false;

			if (rr.Thing != target)
				return false;

			return true;
		}

		/// <summary>
		/// Cached world-space collision faces, kept valid for StaticMeshPosition and
		/// StaticMeshOrientation.
		/// </summary>
		List<CollisionSurface> _StaticMeshCollisionSurfaces;

		public List<CollisionSurface> StaticMeshCollisionSurfaces
		{
			get
			{
				// Only Face-collide things with a model have these. The list is rebuilt whenever
				// the position or orientation differs from the cached pose, and it covers faces of
				// the first mesh of the first geoset only.
				if (CollideType != Thing.Collide.Face)
					return null;

				if (this.Model == null)
					return null;

				if (_StaticMeshCollisionSurfaces == null || StaticMeshPosition != Position || StaticMeshOrientation != Orientation) {

					_StaticMeshCollisionSurfaces = new List<CollisionSurface>();
					StaticMeshPosition = Position;
					StaticMeshOrientation = Orientation;

					Mat4 mat = Orientation.Matrix *
						Mat4.Translation(Position);

					foreach (var mf in this.Model.Geosets[0].Meshes[0].Faces) {

						_StaticMeshCollisionSurfaces.Add(new CollisionSurface(this, mat, mf));
					}
				}

				return _StaticMeshCollisionSurfaces;
			}
		}
		Vec3 StaticMeshPosition = Vec3.Zero;
		Orient StaticMeshOrientation = Orient.Zero;


		public class OverlapResolution
		{
			/// <summary>
			/// Source is a Thing or a Surface; serialization writes code 1 with a Thing ID or code
			/// 2 with a Surface ID.
			/// </summary>
			public object Source;
			public Vec3 Offset;

			public OverlapResolution(object _Source, Vec3 _Offset)
			{
				Source = _Source;
				Offset = _Offset;
			}
		}


		public class Frame
		{
			public Vec3 Position = Vec3.Zero;
			public Orient Orientation = Orient.Zero;
			public Flex AsFlex
			{
				get
				{
					// Formats the frame as "(x/y/z:pitch/yaw/roll)", for example "(1/2/0:0/90/0)".
					return Flex.From("(" + Position.x + "/" + Position.y + "/" + Position.z + ":" + Orientation.pitch + "/" + Orientation.yaw + "/" + Orientation.roll + ")", Flex.NativeType.String);
				}

			}
		}

		public Frame GetFrame(int index)
		{
			Frame[] frames = Frames.ToArray();
			// An index outside Frames logs a warning and gives null: with 3 frames, index 3 or -1
			// returns null.
			if (frames == null || frames.Length == 0 || index < 0 || index >= frames.Length) {
				Log.Warning("Tried to get object frame " + index + " but it's invalid (" + (frames == null ? "null" : frames.Length.ToString()) + ")");
				return null;
			}

			return frames[index];
		}

		/// <summary>
		/// An invalid index puts the thing back at OriginalPosition and OriginalOrientation,
		/// leaving CurrentFrame and TargetFrame unchanged.
		/// </summary>
		public void JumpToFrame(int index)
		{
			Frame frame = GetFrame(index);
			if (frame == null) {
				Position = OriginalPosition;
				Orientation = OriginalOrientation;
				return;
			}

			CurrentFrame = index;
			TargetFrame = index;
			Position = frame.Position;
			Orientation = frame.Orientation;
		}

		public bool IsMoving
		{
			get
			{
				// A physics actor whose brain is moving to a destination counts as moving even at
				// zero velocity. Path things move while TargetFrame differs from CurrentFrame.
				if (Move == MoveType.Physics) {
					if (this is Actor) {
						Brain brain = (this as Actor).Brain;
						if (brain != null && (brain.Flags & Brain.Flag.MovingToDestination) != 0)
							return true;
					}

					return Velocity.Magnitude != 0;
				}

				return Move == MoveType.Path && TargetFrame != CurrentFrame;
			}
		}

		public int CurFrame
		{
			get
			{
				return CurrentFrame;
			}
		}

		/// <summary>
		/// An invalid index or the current target changes nothing and plays no sound. Only
		/// TargetFrame is set; Process then steps through each frame in between, so going from 0 to
		/// 3 passes 1 and 2. Any moving sound still playing is stopped first, so at most one moving
		/// sound belongs to the thing.
		/// </summary>
		public void MoveToFrame(int index, double frameMoveSpeed)
		{
			if (GetFrame(index) == null)
				return;

			if (index == TargetFrame)
				return;

			TargetFrame = index;
			FrameMoveSpeed = frameMoveSpeed;

			if (MovingSound != null && MovingSound.IsPlaying) {
				MovingSound.Stop();
				MovingSound = null;
			}

			PlaySound(SoundClass.Mode.StartMove);
			MovingSound = PlaySound(SoundClass.Mode.Moving);
		}


		#region GetSet
		public Model Model
		{
			get
			{
				return _Model;
			}
			set
			{
				// Assigning the same model keeps the model state and caches. A different model
				// drops them, so they are rebuilt at the new node count.
				if (_Model != value) {
					_Model = value;
					_ModelState = null;

					_hierarchyNodeMatrices = null;
					_hierarchyRotations = null;
					_amputatedJoints = null;
				}
			}
		}
		public ModelState ModelState
		{
			get
			{
				// Created lazily from the current Model; null while there is no Model.
				if (_ModelState == null && Model != null)
					_ModelState = new ModelState(Model);
				return _ModelState;
			}
			set
			{
				_ModelState = value;
			}
		}


		public double Light
		{
			get
			{
				return _Light;
			}
		}
		public double Alpha
		{
			get
			{
				return _Alpha;
			}
		}

		public Color4 LightColor
		{
			get
			{
				return _LightColor;
			}
		}


		public int PlayKey(Animation anim, int lowPriority, int highPriority, Animation.Flag flags, int trackID = -1)
		{
			// Without a SithPuppet, -1 is returned and no key starts.
			if (SithPuppet == null)
				return -1;

			return SithPuppet.StartKey(RdPuppet, anim, lowPriority, highPriority, flags, null);

		}


		public void StopAnimation(int animId, double delay)
		{
			if (SithPuppet != null)
				SithPuppet.StopKey(RdPuppet, animId, delay);
		}

		public Thing Owner
		{
			get
			{
				return jkl.GetThingByUniqueID(OwnerUniqueID);
			}
			set
			{
				// Refuses an owner that is this thing, or whose own owner is this thing. For
				// example, with A owned by B, setting B's owner to A is refused. Only these two
				// cases are checked.
				if (value != null && value.UniqueID == UniqueID) {
					Log.Error(string.Format("Thing:{0} {1}   trying to set OwnerID to itself. ignoring", UniqueID, TemplateName));
					return;
				}

				if (value != null && value.Owner != null && value.Owner.UniqueID == UniqueID) {
					Log.Error(string.Format("Thing:{0} {1}   trying to set OwnerID to object whose owner is ourselves. ignoring", UniqueID, TemplateName));
					return;
				}

				OwnerUniqueID = value == null ? -1 : value.UniqueID;
			}
		}
		#endregion



		#region Using

		public Template Template
		{
			get
			{
				// The lookup happens at most once per thing unless _Template was set already. A
				// thing with no jkl returns null without using up that one try.
				if (_Template == null && !this.TriedToGetTemplate) {
					if (jkl == null)
						return null;

					TriedToGetTemplate = true;
					_Template = _GetTemplate(jkl);
					if (_Template == null)
						Log.Warning("Failed to get thing template");
				}
				return _Template;
			}
		}

		Template _GetTemplate(JKL jkl)
		{
			if (jkl == null)
				return null;

			return JK.GetTemplate(TemplateName);
		}

		public void BVHEntryDirty()
		{
			// A linear Contains check keeps each thing on the dirty list only once.
			if (!jkl.thingBVH.DirtyThings.Contains(this))
				this.jkl.thingBVH.DirtyThings.Add(this);
		}

		/// <summary>
		/// set position directly,  not clobbered by normal things moving
		/// </summary>
		/// <param name="pos">Position.</param>
		public void Teleport(Vec3 pos)
		{
			this.Position = pos;
			// The flag makes the next FinalizeUpdate find the sector by point instead of tracing
			// the move through adjoins, and that call clears it.
			this.Teleported = true;
		}

		public void PrepareForUpdate()
		{
			// Must be called before this tick's movement; FinalizeUpdate compares against this
			// value to find the path moved.
			LastPosition = Position;
		}

		/// <summary>
		/// Does nothing for destroyed or unmoved things. A teleport finds the new sector by point,
		/// sends "exited" and "entered" when the sector differs, and returns. Otherwise a line from
		/// LastPosition to Position is cast. Each surface crossed against its normal (dot product
		/// at most 0) moves the thing into the sector behind the mirror adjoin.
		/// </summary>
		public void FinalizeUpdate()
		{


			if (Destroyed)
				return;

			// Sector tracking
			if (this.Position != this.LastPosition) {

				// TELEPORT
				if (Teleported) {
					Sector sc = Sector;
					Sector newsec = jkl.GetSectorByPoint(this.Position, 0);

					if (sc != newsec) {
						if (sc != null) {
							foreach (var cog in sc.CapturedCOGs.ToArray()) {
								cog.Message("exited", this, sc, null, null, null, null);
							}
						}

						SectorId = newsec == null ? -1 : newsec.ID;
						
						if (newsec != null) {


							foreach (var cog in newsec.CapturedCOGs.ToArray()) {

								cog.Message("entered", this, newsec, null, null, null, null);
							}
						}
					}

					Teleported = false;
					return;
				}




				foreach (JKL.RaycastResult rr in jkl.CastLine(Sector, LastPosition, Position, false, false, false, false, false, false, false, true, false, false, this)) {
					if (rr.Surface != null) {
						if ((Position - LastPosition).Unit * rr.Surface.Normal <= 0) {
							Sector tosec = null;

							if (rr.Surface.AdjoinId != -1) {
								Adjoin surfadj = jkl.Adjoins[rr.Surface.AdjoinId];
								Adjoin mirroradj = jkl.Adjoins[surfadj.MirrorAdjoinId];
								tosec = jkl.GetSectorByIndex(mirroradj.SectorId);
							}
							// A crossed surface with no sector behind it sends a non-Neo thing
							// back to LastPosition, and checking stops there.
							if (tosec == null && !Neo) {
								Position = LastPosition;
								break;
							}

							Sector fromsec = Sector;

							if (fromsec != null) {
								foreach (var cog in fromsec.CapturedCOGs.ToArray()) {
									cog.Message("exited", this, fromsec, null, null, null, null);
								}
							}

							SectorId = tosec.ID;

							foreach (var cog in tosec.CapturedCOGs.ToArray()) {
								cog.Message("entered", this, tosec, null, null, null, null);
							}


							// Leaving water plays ExitWater and tells the puppet. Entering water
							// plays EnterWater. Things with GeneratesSplash also send "splash" to
							// the local player's COGs, with 0 on exit and 1 on entry.
							bool fromunder = fromsec == null ? false : (fromsec.Flags & Sector.Flag.Underwater) != 0;
							bool tounder = tosec == null ? false : (tosec.Flags & Sector.Flag.Underwater) != 0;

							if (fromunder && !tounder) {
								// exiting water
								PlaySound(SoundClass.Mode.ExitWater);
								if (SithPuppet != null)
									SithPuppet.SetInWater(false);

								if ((Flags & Flag.GeneratesSplash) != 0 && Game.LocalPlayer != null) {

									foreach (var c in Game.LocalPlayer.CapturedCOGs.ToArray())
										c.Message("splash", Valvilio.Flex.From(0), COG.MessageParamType.None, Flex.From(this), COG.MessageParamType.Thing, null, null, null, null, false); 
								}
							}
							else if (!fromunder & tounder) {
								PlaySound(SoundClass.Mode.EnterWater);

								if (SithPuppet != null)
									SithPuppet.SetInWater(true);
								if ((Flags & Flag.GeneratesSplash) != 0 && Game.LocalPlayer != null) {

									foreach (var c in Game.LocalPlayer.CapturedCOGs.ToArray())
										c.Message("splash", Valvilio.Flex.From(1), COG.MessageParamType.None, Flex.From(this), COG.MessageParamType.Thing, null, null, null, null, false);
								}
							}

							foreach (var cog in rr.Surface.CapturedCOGs.ToArray()) {
								cog.Message("crossed", this, rr.Surface, null, null, null, null);
							}
						}
					}
				}

				// Unless the editor option is checked, a point lookup corrects SectorId whenever
				// it differs from the tracked sector. The warning is skipped for particles,
				// weapons, explosions and ghosts.
				if (Program.MainForm?.engineRaycastStartingSector.Checked != true) {
					Sector sc = jkl.GetSectorByPoint(this.Position, 0);
					if (sc != this.Sector && sc!=null) {

						if (!(this is ParticleThing) && !(this is WeaponThing) && !(this is ExplosionThing) && !(this is GhostThing)) {
							Log.Warning("Dummy, we didn't track the sector.. fixing");
						}
						SectorId = sc.ID;
					}
				}
			}


			// Set even when the thing did not move, so joint matrices are rebuilt at most once per
			// tick, on first demand.
			puppetDirty = true;
		}

		public bool IsPlayingPathKeyframe
		{
			get
			{
				// The timeline-selected thing never counts, matching Process, which leaves that
				// thing to the editor. Otherwise the answer is true only for path movers whose
				// puppet track 0 is playing.
				if (Program.MainForm?.animTimeline1.Thing == this)
					return false;
	
				if (RdPuppet == null)
					return false;
				if (RdPuppet.tracks[0].CurrentlyPlaying && Move == MoveType.Path)
					return true;

				return false;
			}


		}
		public Vec3 Position
		{
			get
			{
				return _Position;
			}
			set
			{
				// Setting the same value returns early, so the thing is not marked dirty in the
				// BVH.
				if (_Position == value)
					return;

				_Position = value;


				this.BVHEntryDirty();

			}
		}

		public Vec3 Velocity
		{
			get
			{
				return _Velocity;
			}
			set
			{
				if (_Velocity == value)
					return;

				_Velocity = value;

				this.BVHEntryDirty();
			}
		}

		public void ApplyDrag(double drag, double dt)
		{
			// Removes a fraction min(1, drag*dt) of the velocity: drag 4 at dt 0.05 removes 20%,
			// and drag*dt of 1 or more stops the thing. Speeds at or below 0.00001 are zeroed.
			this.Velocity -= (Velocity * Math.Min(1, (drag) * dt));
			if (this.Velocity.Magnitude <= 0.00001)
				Velocity = Vec3.Zero;
		}

		public void ApplyForce(Vec3 f)
		{
			// Only physics movers with positive mass react. Acceleration is force over mass. An
			// upward part above 0.5 detaches first: mass 10 with f.z 6 gives 0.6, so the thing
			// lets go. The Unknown4 physics flag is set after each applied force.
			if (Move != MoveType.Physics || this.Mass <= 0)
				return;

			double masspercent = 1 / this.Mass;

			if (f.z * masspercent > 0.5)
				Detach();

			Velocity += (f * masspercent);
			PhysicsFlags |= PhysicsFlag.Unknown4;
		}



		public Orient Orientation
		{
			get
			{
				return _Orientation;
			}
			set
			{
				// Unlike Position and Velocity, setting orientation does not mark the BVH entry
				// dirty.
				_Orientation = value;
			}
		}

		/// <summary>
		/// Returns null in a simulated level, with an empty name, or with an unknown template. The
		/// spawn point is the offset rotated by the fire orientation; an Actor uses its
		/// AimOrientation. If anything lies between the thing and that point, the spawn is pulled
		/// back from the hit toward the thing by the template's vel.y × 0.05 (0.005 when no vel). A
		/// vel.y of 5 gives 0.25.
		/// </summary>
		public Thing FireProjectile(string weaponTemplate, string fireSound, bool altFire, int subMode, Vec3 offset, Orient error, double flex, WeaponThing.FireProjectileFlag flags = 0, double autoAim0 = 0, double autoAim1 = 0, bool suppressNetSend = false, bool treatOffsetAsCreatePos = false)
		{
			if (jkl.Simulation)
				return null;

			if (string.IsNullOrEmpty(weaponTemplate))
				return null;

			Template templ = JK.GetTemplate(weaponTemplate);
			if (templ == null)
				return null;

			Orient fireOrient = Orientation;
			if (this is Actor)
				fireOrient = (this as Actor).AimOrientation;

			Vec3 firePos = Position + Flex.From(offset).AsVec3.Transformed(fireOrient.Matrix);

			// pull the spawn point back if something is in the way
			JKL.RaycastResult rr = jkl.CastLineClosest(Sector, Position, firePos, false, false, false, false, false, true, true, false, true, true, this);
			if (rr != null) {
				double pushBack = 0.005;
				Flex velProp = templ.GetFinalProperty("vel");
				if (velProp != null)
					pushBack = velProp.AsVec3.y * 0.05;

				firePos = rr.IntersectionPoint + (Position - firePos).Unit * pushBack;
			}

			// This replaces the computed and pulled-back point entirely, so the blocking check
			// above has no effect in this mode.
			if (treatOffsetAsCreatePos)
				firePos = offset;

			Thing proj = Create(this, jkl, SectorId, firePos, fireOrient + error, weaponTemplate, Game.Renderer, false, false, false, false);
			if (proj == null)
				return null;

			if ((flags & WeaponThing.FireProjectileFlag.ScaleVelocityFromFlex) != 0)
				proj.Velocity *= flex;

			// The returned projectile has already had any flex velocity scaling applied. A submode
			// other than "invalid" plays on an Actor, then Fire1 or Fire2 and an optional named
			// sound follow. A fireSound of "-1" plays nothing.
			string subModeName = AnimClass.SubModeFromInt(subMode);
			if (!subModeName.Equals("invalid", StringComparison.InvariantCultureIgnoreCase) && this is Actor)
				(this as Actor).PlayMode(subModeName, true, -1);

			PlaySound(altFire ? SoundClass.Mode.Fire2 : SoundClass.Mode.Fire1);

			if (!string.IsNullOrEmpty(fireSound) && fireSound != "-1")
				PlaySound(fireSound, 1, -1, -1, SoundClass.Entry.Flag.FollowThing, -1);

			// Slomo preview for the local player: the level is cloned, and the clone is run with a
			// fixed step until the projectile and then each explosion that follows it is
			// destroyed. The level time of the first recorded damage is registered, so slow motion
			// can start at impact.
			if (this == Game.LocalPlayer && Game.WorldRenderer.slomo != null && Program.MainForm.cheatSlomoCam.Checked && !jkl.Simulation) {
				PerfTimer cloneTimer = new PerfTimer();
				cloneTimer.Start();
				JKL simJKL = jkl.CloneForSlomo(proj, false);
				Game.SimulationOverrideJKL = simJKL;
				cloneTimer.Stop();

				double simDT = Game.WorldRenderer.currentDT;
				simDT = MathLib.Clamp(simDT, 0.1, 0.005);

				Thing simThing = simJKL.GetThingByIndex(proj.ID);
				int numFrames = 0;

				PerfTimer simTimer = new PerfTimer();
				simTimer.Start();
				while (true) {
					if (simThing.Destroyed) {
						simThing = simThing.explosionThing;
						if (simThing == null)
							break;
					}

					simJKL.Process(Game.WorldRenderer.renderer, simDT, simDT);
					numFrames++;
				}
				simTimer.Stop();

				Game.SimulationOverrideJKL = null;

				double cloneTime = cloneTimer.Duration;
				double simTime = simTimer.Duration;
				Log.Info(string.Format("PROJ SIM:  {0}damages  {1}frames   cloneTime:{2}msec   simulateTime:{3}msec", simJKL.SimulatedDamages.Count, numFrames, (cloneTime * 1000).ToString("0.00"), (simTime * 1000).ToString("0.00")));

				if (simJKL.SimulatedDamages.Count > 0)
					Game.WorldRenderer.slomo.RegisterProjectile(new SlomoEngine.ProjectileInstance(proj, jkl.TotalTime, simJKL.SimulatedDamages[0].LevelTime));
			}

			return proj;
		}
		#endregion

		#region Sounds

		/// <summary>
		/// With stopOnlyLooping true, one-shot sounds keep playing; with false, every playing
		/// channel is stopped. Stopped channels leave the list at once, and finished ones are
		/// removed later by Process.
		/// </summary>
		public void StopAllSounds(bool stopOnlyLooping)
		{
			foreach (ThingAudioChannel tac in AudioChannels.ToArray()) {
				Audio.Channel ac = tac.Channel;
				if (ac.IsPlaying) {
					if (!stopOnlyLooping || ac.Looping) {
						ac.Stop();
						AudioChannels.Remove(tac);
					}
				}
			}
		}

		/// <summary>
		/// Plays nothing in a simulated level. Negative distances default to 0.5 (min) and 2.5
		/// (max). Each channel is kept in AudioChannels with its flags so Process can keep it
		/// following the thing.
		/// </summary>
		public Audio.Channel PlaySound(string name, double volume, double mindist, double maxdist, SoundClass.Entry.Flag flags, int channelID = -1)
		{
			if (jkl.Simulation)
				return null;

			if (mindist < 0)
				mindist = 0.5;
			if (maxdist < 0)
				maxdist = 2.5;

			Audio.Channel ac = Audio.PlaySound(name, Audio.DimensionMode._3DPositional, (flags & SoundClass.Entry.Flag.Looping) != 0, true, channelID);
			if (ac == null)
				return null;

			AudioChannels.Add(new ThingAudioChannel(ac, flags));
			ac.SetPosition(Position, Velocity);
			ac.Volume = volume;
			ac.SetMinMaxDistance(mindist, maxdist);
			ac.Play();

			// let nearby actors hear it
			foreach (Thing t in jkl.GetRoughThingsByBox(Box3.Around(Position, Vec3.One * maxdist), 0.05, true, false, false, this)) {
				Actor listener = t as Actor;
				if (listener != null && listener.AIClass != null && listener.Brain != null)
					listener.Brain.ListenEvent(this);
			}

			return ac;
		}

		public Audio.Channel PlaySound(SoundClass.Entry[] entries)
		{
			if (entries.Length == 0)
				return null;

			// A random entry is picked from the mode's entries. Class sounds follow the thing
			// unless the entry has ClassSoundNoFollow. An empty array gives null.
			SoundClass.Entry entry = entries[Program.random.Next(entries.Length)];
			SoundClass.Entry.Flag flags = entry.PlayFlags;
			if ((flags & SoundClass.Entry.Flag.ClassSoundNoFollow) == 0)
				flags |= SoundClass.Entry.Flag.FollowThing;

			return PlaySound(entry.Filename, entry.MaxVolume, entry.MinRadius, entry.MaxRadius, flags, -1);
		}

		public Audio.Channel PlayAnyOfSound(SoundClass.Mode[] modes)
		{
			if (SoundClass == null)
				return null;

			return PlaySound(SoundClass.GetAnyOfEntries(modes));
		}

		public void StopAnyOfSound(SoundClass.Mode[] modes)
		{
			if (SoundClass == null)
				return;

			StopSound(SoundClass.GetAnyOfEntries(modes));
		}

		public void StopSound(SoundClass.Entry[] entries)
		{
			foreach (SoundClass.Entry entry in entries)
				StopSound(entry.Filename);
		}

		public void StopSound(SoundClass.Mode mode)
		{
			StopAnyOfSound(new SoundClass.Mode[] { mode });
		}

		/// <summary>
		/// Only stops matching channels, compared by name ignoring case; they stay in AudioChannels
		/// until Process sees they have stopped.
		/// </summary>
		public void StopSound(string name)
		{
			foreach (ThingAudioChannel tac in AudioChannels) {
				Audio.Channel ac = tac.Channel;
				if (ac != null && ac.Sound != null && ac.Sound.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
					ac.Stop();
			}
		}

		public Audio.Channel PlaySound(SoundClass.Mode mode)
		{
			return PlayAnyOfSound(new SoundClass.Mode[] { mode });
		}

		public Audio.Channel PlaySoundMarker(Animation.MarkerType type)
		{
			bool noSound = false;
			bool metal = false;
			bool earth = false;
			bool water = false;

			// Surface checks go metal, then dirt, then any water depth; thing checks go NoSound,
			// then Metal, then Earth. Each footstep type falls back to its Hard sound, and
			// standing on a thing never gives the puddle sounds.
			Surface surf = AttachedTo as Surface;
			if (surf != null) {
				if ((surf.Flags & Surface.Flag.Metal) != 0)
					metal = true;
				else if ((surf.Flags & Surface.Flag.Dirt) != 0)
					earth = true;
				else if ((surf.Flags & (Surface.Flag.DeepWater | Surface.Flag.ShallowWater | Surface.Flag.VeryDeepWater)) != 0)
					water = true;
			}

			Thing thing = AttachedTo as Thing;
			if (thing != null) {
				if ((thing.Flags & Flag.NoSound) != 0)
					noSound = true;
				else if ((thing.Flags & Flag.Metal) != 0)
					metal = true;
				else if ((thing.Flags & Flag.Earth) != 0)
					earth = true;
			}

			if (noSound)
				return null;

			if (type == Animation.MarkerType.RightWalkFootstep) {
				if (earth)
					return PlaySound(SoundClass.Mode.RWalkEarth);
				if (metal)
					return PlaySound(SoundClass.Mode.RWalkMetal);
				if (water)
					return PlaySound(SoundClass.Mode.RWalkPuddle);
				return PlaySound(SoundClass.Mode.RWalkHard);
			}

			if (type == Animation.MarkerType.LeftWalkFootstep) {
				if (earth)
					return PlaySound(SoundClass.Mode.LWalkEarth);
				if (metal)
					return PlaySound(SoundClass.Mode.LWalkMetal);
				if (water)
					return PlaySound(SoundClass.Mode.LWalkPuddle);
				return PlaySound(SoundClass.Mode.LWalkHard);
			}

			if (type == Animation.MarkerType.RightRunFootstep) {
				if (earth)
					return PlaySound(SoundClass.Mode.RRunEarth);
				if (metal)
					return PlaySound(SoundClass.Mode.RRunMetal);
				if (water)
					return PlaySound(SoundClass.Mode.RRunPuddle);
				return PlaySound(SoundClass.Mode.RRunHard);
			}

			if (type == Animation.MarkerType.LeftRunFootstep) {
				if (earth)
					return PlaySound(SoundClass.Mode.LRunEarth);
				if (metal)
					return PlaySound(SoundClass.Mode.LRunMetal);
				if (water)
					return PlaySound(SoundClass.Mode.LRunPuddle);
				return PlaySound(SoundClass.Mode.LRunHard);
			}

			if (type == Animation.MarkerType.CorpseHit)
				return PlaySound(SoundClass.Mode.CorpseHit);

			return null;
		}
		#endregion

		#region Visuals

		public virtual double RenderL33tHaxDetailDist
		{
			get
			{
				return 15;
			}
		}

		public virtual void RenderL33tHax(Camera cam, Renderer r, Color4 clr)
		{
			// Beyond RenderL33tHaxDetailDist (15 here) only a box of twice the radius is drawn.
			// Closer up, a missing model is loaded from the template's model3d property and kept
			// on the thing.
			if ((Position - cam.Position).Magnitude > RenderL33tHaxDetailDist) {
				r.DebugDrawBox(Box3.Around(Position, Vec3.One * Radius * 2), clr);
				return;
			}

			if (Model == null) {
				Template templ = Template;
				if (templ == null)
					return;

				Flex model3d = templ.GetFinalProperty("model3d");
				if (model3d == null)
					return;

				Model = Resource.GetModel(model3d.Text);
			}

			if (Model == null)
				return;

			ModelState ms = ModelState ?? new ModelState(Model);
			if (ModelState == null)
				ModelState = ms;

			r.PushModelMatrix();
			Mat4 mat = AdditionalOrientation.Matrix * Orientation.Matrix * Mat4.Translation(Position);
			r.MultModelMatrix(mat);

			bool selected = this == Program.MainForm.animTimeline1.Thing;
			Model.Node dummy = Model.DummyNode;
			if (dummy != null)
				Model.RenderNodeL33tHax(r, selected, dummy, ms, clr, jkl.DetermineLOD((Position - cam.Position).Magnitude), GetHierarchyNodeMatrices(), amputatedJoints, IsDKGiblet, -1, false);

			r.PopModelMatrix();
		}

		/// <summary>
		/// Node matrices are built in the order AdditionalOrientation, then Orientation, then
		/// translation. forceOriginal uses OriginalOrientation and OriginalPosition instead of the
		/// current pose.
		/// </summary>
		public Mat4 ThingMat(bool forceOriginal = false)
		{
			if (forceOriginal)
				return AdditionalOrientation.Matrix * OriginalOrientation.Matrix * Mat4.Translation(OriginalPosition);

			return AdditionalOrientation.Matrix * Orientation.Matrix * Mat4.Translation(Position);
		}

		/// <summary>
		/// Draws only in the SpecialEffect pass, for the thing selected in the timeline and a
		/// selected track. The selected track's node is highlighted in orange.
		/// </summary>
		public virtual void RenderDebug(Renderer r, WorldRenderer.RenderPassInfo rpi)
		{
			if (rpi.Pass != WorldRenderer.RenderPass.SpecialEffect)
				return;

			if (this != Program.MainForm.animTimeline1.Thing)
				return;

			AnimTimeline timeline = Program.MainForm.animTimeline1;
			AnimTimeline.Track track = timeline.SelectedTrack;
			if (track == null)
				return;

			int lod = jkl.DetermineLOD((Position - rpi.Camera.Position).Magnitude);

			r.PushModelMatrix();
			r.MultModelMatrix(ThingMat(false));
			Model.RenderNodeL33tHax(r, true, Model.DummyNode, ModelState, Color4.orange(), lod, GetHierarchyNodeMatrices(), amputatedJoints, IsDKGiblet, track.ModelNodeId, true);
			r.PopModelMatrix();

			// A track without a model node (Markers) has no node to preview.
			if (!Program.MainForm.animatorFramePreview.Checked || track.ModelNodeId < 0)
				return;

			// preview the selected node at every snapped time in the workspace
			r.PushModelMatrix();
			r.MultModelMatrix(ThingMat(false));
			// Steps from the snapped workspace start to the snapped end in TimeSnap steps. Times
			// with no keyframe within 0.000001 get a small cyan dot; keyframe times get a larger
			// blue dot and a faint copy of the model in that pose.
			for (double time = timeline.SnapTime(timeline.WorkspaceStartTime); time < timeline.SnapTime(timeline.WorkspaceEndTime); time += timeline.TimeSnap) {
				AnimTimeline.Keyframe key = track.Get(time, 0.000001);

				ModelState ms = new ModelState(Model);
				ms.NodeStates = timeline.GenerateNodeStates(time);
				Mat4? nodeMat = ms.GetNodeMatrix(track.ModelNodeId);

				if (key == null) {
					r.PushModelMatrix();
					r.MultModelMatrix(nodeMat.Value);
					r.DebugDrawSphere(Vec3.Zero, 0.00035, Color4.cyan(0.7));
					r.PopModelMatrix();
				}
				else {
					r.PushModelMatrix();
					r.MultModelMatrix(nodeMat.Value);
					r.DebugDrawSphere(Vec3.Zero, 0.001, Color4.blue(0.9));
					r.PopModelMatrix();

					Model.RenderNodeL33tHax(r, true, Model.DummyNode, ms, Color4.blue(0.1), lod, GetHierarchyNodeMatrices(), amputatedJoints, IsDKGiblet, track.ModelNodeId, false);
				}
			}
			r.PopModelMatrix();
		}

		public Colormap SectorColormap
		{
			get
			{
				// The sector's colormap is used when there is one; otherwise the level's first
				// colormap name is loaded, and a level with no names gives null.
				Colormap cmp = null;
				if (Sector != null)
					cmp = Sector.Colormap;

				if (cmp == null) {
					if (jkl.ColormapNames.Count == 0)
						return null;

					cmp = Resource.GetColormap(jkl.ColormapNames[0]);
				}

				return cmp;
			}
		}

		public string ColormapName
		{
			get
			{
				// This is the level's first colormap name, whatever the sector.
				return jkl.ColormapNames[0];
			}
		}

		public Color4 CurrentTintColor
		{
			get
			{
				Color4 sectorTint = Color4.white();
				Color4 cameraTint = Color4.white();

				Colormap cmp = SectorColormap;

				if (cmp != null)
					sectorTint = cmp.Tint;

				// The camera tint takes part only while the thing has a sector; the sector tint
				// comes from SectorColormap and defaults to white.
				if (Sector != null)
					cameraTint = Game.WorldRenderer.CameraTint;

				return Sector.MixTints(sectorTint, cameraTint);


			}
		}

		public virtual bool AllowBumpMap
		{
			get
			{
				return true;
			}
		}

		public virtual void RenderWorld(Renderer r, WorldRenderer.RenderPassInfo rpi)
		{
		}

		/// <summary>
		/// A light pass that lists this thing skips the call unless the thing's flag matches the
		/// pass: CastShadow for depth-only passes, Illuminate for lit ones.
		/// </summary>
		public virtual void Render(Renderer r, WorldRenderer.RenderPassInfo rpi)
		{
			timeSinceLastRender = 0;

			if (rpi.Light != null && rpi.Light.SourceIlluminateMap.ContainsKey(this)) {
				if (rpi.DepthOnly && (rpi.Light.SourceIlluminateMap[this] & WorldRenderer.SourceIlluminateFlag.CastShadow) == 0)
					return;
				if (!rpi.DepthOnly && (rpi.Light.SourceIlluminateMap[this] & WorldRenderer.SourceIlluminateFlag.Illuminate) == 0)
					return;
			}

			string cmpName = ColormapName;
			int lod = jkl.DetermineLOD((Position - rpi.Camera.Position).Magnitude);

			if (rpi.Pass == WorldRenderer.RenderPass.BaseGeometry && Geo != GeoMode.DontDraw) {
				if (Model == null) {
					Template templ = Template;
					if (templ == null)
						return;

					Flex model3d = templ.GetFinalProperty("model3d");
					if (model3d == null)
						return;

					Model = Resource.GetModel(model3d.Text);
				}

				if (Model == null)
					return;

				ModelState ms = ModelState ?? new ModelState(Model);
				if (ModelState == null)
					ModelState = ms;

				double light = 0;

				Renderer.BaseGeoShader shader = r.CurrentShader as Renderer.BaseGeoShader;
				if (shader != null) {
					Color4 tint = CurrentTintColor;
					// An all-black tint is replaced with white so the model is not drawn black.
					if (tint.r == 0 && tint.g == 0 && tint.b == 0)
						tint = Color4.white();
					shader.SetTintColor(tint);
				}

				// Light adds sector ambient, sector extra and self light as the pass flags allow.
				// It is then smoothed, forced to 1 in IR mode or for FullyLit, forced to 0 for
				// NotLit, and clamped. For example 0.6 + 0.3 + 0.4 = 1.3 becomes 1.
				if (!rpi.EmissiveOnly && Sector != null) {
					if (rpi.ThingLightAmbientSector)
						light += Sector.AmbientLight;
					if (rpi.ThingLightExtraSector)
						light += Sector.ExtraLight;
				}

				if (rpi.ThingLightSelf)
					light += Light;

				if (!rpi.EmissiveOnly && WorldRenderer.ColorExtensions)
					light = lightInterpolator.ProcessFinalLight(light);

				if (!rpi.EmissiveOnly && r.IRMode)
					light = 1;

				if (!rpi.EmissiveOnly && LightMode == Surface.LightModeType.FullyLit)
					light = 1;

				if (!rpi.EmissiveOnly && LightMode == Surface.LightModeType.NotLit)
					light = 0;

				light = MathLib.Clamp(light, 0, 1);

				r.PushModelMatrix();
				r.MultModelMatrix(ThingMat(false));

				bool selected = this == Program.MainForm.animTimeline1.Thing;
				Model.Node dummy = Model.DummyNode;
				if (dummy != null)
					Model.RenderNode(r, selected, AllowBumpMap, light, Geo, Alpha, cmpName, dummy, ms, GetHierarchyNodeMatrices(), amputatedJoints, IsDKGiblet, rpi, lod);

				r.PopModelMatrix();
			}

			if (this is Actor && rpi.Pass == WorldRenderer.RenderPass.SpecialEffect) {
				Actor actor = this as Actor;
				if ((actor.JKFlags & Actor.JKFlag.HasSaber) != 0) {
					// Sabers are drawn for other actors always, and for the local player only in
					// third person or with a first-person focus override. The second blade is
					// drawn only with TwoSabers.
					if (actor != Game.LocalPlayer || Game.WorldRenderer.CameraMode == WorldRenderer.CameraModeType.ThirdPerson || Game.WorldRenderer.CameraFocusOverride_FirstPerson != null) {
						for (int saber = 0; saber < 2; saber++) {
							if (saber != 0 && (actor.JKFlags & Actor.JKFlag.TwoSabers) == 0)
								continue;

							Vec3 saberStart, saberEnd;
							if (!actor.GetSaberCoords(saber == 0, out saberStart, out saberEnd, null, false))
								continue;

							if (WorldRenderer.ColorExtensions) {
								// motion trail
								r.PushShader(null, rpi);
								gl.PushAttrib(0x4000);
								gl.BlendFunc(1, 1);

								// The trail draws one quad between each pair of stored blade
								// positions, with alpha 0.2 times each entry's scalar.
								List<Actor.SaberCoordEntry> history = new List<Actor.SaberCoordEntry>(actor.SaberCoordsHistory[saber]);
								for (int i = 1; i < history.Count; i++) {
									Actor.SaberCoordEntry prev = history[i - 1];
									Actor.SaberCoordEntry cur = history[i];
									r.FillPolygonClrs(new Poly3(new Vec3[] { prev.saberStart, prev.saberEnd, cur.saberEnd, cur.saberStart }),
										new Color4[] {
											actor.GetSaberColor().alphad(0.2 * prev.alphaScalar),
											actor.GetSaberColor().alphad(0.2 * prev.alphaScalar),
											actor.GetSaberColor().alphad(0.2 * cur.alphaScalar),
											actor.GetSaberColor().alphad(0.2 * cur.alphaScalar)
										});
								}

								gl.PopAttrib();
								r.PopShader(rpi);
							}

							RenderLightsaber(r, rpi, saberStart, saberEnd, actor.SaberBaseRadius, actor.SaberTipRadius, actor.SaberMaterialSide, actor.SaberMaterialTip, ColormapName, Program.MainForm.cheatDKMode.Checked);
						}
					}
				}
			}
		}

		/// <summary>
		/// DK mode doubles both radii. The blade is a flat quad that faces the camera; its side
		/// axis is the cross product of the view direction and the blade direction. A square tip
		/// sprite of twice the tip radius is drawn at the end in the camera's orientation. The
		/// attribute and texture-enable state pushed here is popped at the end.
		/// </summary>
		public static void RenderLightsaber(Renderer r, WorldRenderer.RenderPassInfo rpi, Vec3 saberStart, Vec3 saberEnd, double saberBaseRadius, double saberTipRadius, string saberMaterialSide, string saberMaterialTip, string colormapName, bool dkMode)
		{
			if (dkMode) {
				saberBaseRadius *= 2;
				saberTipRadius *= 2;
			}

			gl.PushAttrib(0x6048);
			gl.Disable(0x0B44);
			if (WorldRenderer.ColorExtensions)
				gl.BlendFunc(1, 1);
			else
				gl.BlendFunc(0x0302, 0x0303);

			if (!rpi.Textures)
				r.PushTextureEnable(false);

			Renderer.TextureEntry sideTex = r.GetTexture(saberMaterialSide, colormapName, 0, false, true);
			if (sideTex != null) {
				Vec3 dir = (saberEnd - saberStart).Unit;
				Vec3 toCam = (rpi.Camera.Position - (saberStart + saberEnd) * 0.5).Unit;
				Vec3 side = (toCam ^ dir).Unit;

				Vec3 baseLeft = saberStart - side * saberBaseRadius;
				Vec3 baseRight = saberStart + side * saberBaseRadius;
				Vec3 tipLeft = saberEnd - side * saberTipRadius;
				Vec3 tipRight = saberEnd + side * saberTipRadius;

				r.BindTexture(sideTex.ID);
				gl.Color(Color4.white());
				gl.Normal(toCam);

				// projective texture coordinates so the tapered quad doesnt distort
				Vec3 center;
				// Projective texture coordinates keep the tapered quad from warping. Each corner's
				// (s,t,1) is scaled by (its distance to the diagonal crossing + the opposite
				// corner's distance) / the opposite distance. With base radius twice the tip
				// radius, the base corners get q = 3 and the tip corners get q = 1.5.
				MathLib.IntersectLineSegments(baseLeft, tipRight, baseRight, tipLeft, out center);

				Vec3 tcBaseLeft = new Vec3(0, 0, 1);
				Vec3 tcBaseRight = new Vec3(1, 0, 1);
				Vec3 tcTipRight = new Vec3(1, 1, 1);
				Vec3 tcTipLeft = new Vec3(0, 1, 1);

				double distBaseLeft = (baseLeft - center).Magnitude;
				double distBaseRight = (baseRight - center).Magnitude;
				double distTipRight = (tipRight - center).Magnitude;
				double distTipLeft = (tipLeft - center).Magnitude;

				tcBaseLeft *= (distBaseLeft + distTipRight) / distTipRight;
				tcBaseRight *= (distBaseRight + distTipLeft) / distTipLeft;
				tcTipRight *= (distTipRight + distBaseLeft) / distBaseLeft;
				tcTipLeft *= (distTipLeft + distBaseRight) / distBaseRight;

				// A fresh random offset in t on each draw makes the blade texture flicker from
				// frame to frame.
				double scroll = Program.random.NextDouble();
				tcBaseLeft.y += scroll;
				tcBaseRight.y += scroll;
				tcTipLeft.y += scroll;
				tcTipRight.y += scroll;

				gl.Begin(9);
				gl.TexCoord4d(tcBaseLeft.x, tcBaseLeft.y, 0, tcBaseLeft.z);
				gl.Vertex(baseLeft);
				gl.TexCoord4d(tcBaseRight.x, tcBaseRight.y, 0, tcBaseRight.z);
				gl.Vertex(baseRight);
				gl.TexCoord4d(tcTipRight.x, tcTipRight.y, 0, tcTipRight.z);
				gl.Vertex(tipRight);
				gl.TexCoord4d(tcTipLeft.x, tcTipLeft.y, 0, tcTipLeft.z);
				gl.Vertex(tipLeft);
				gl.End();
			}

			Renderer.TextureEntry tipTex = r.GetTexture(saberMaterialTip, colormapName, 0, false, true);
			if (tipTex != null) {
				Orient camOrient = rpi.Camera.Orientation;
				Vec3 camForward = camOrient.Forward;
				double size = saberTipRadius * 2;

				r.BindTexture(tipTex.ID);
				r.PushModelMatrix();
				r.MultModelMatrix(rpi.Camera.Orientation.Matrix * Mat4.Translation(saberEnd));

				gl.Color(Color4.white());
				gl.Begin(9);
				gl.TexCoord(new Vec2(0, 0));
				gl.Normal(-camForward);
				gl.Vertex(new Vec3(-size / 2, 0, size / 2));
				gl.TexCoord(new Vec2(1, 0));
				gl.Normal(-camForward);
				gl.Vertex(new Vec3(size / 2, 0, size / 2));
				gl.TexCoord(new Vec2(1, 1));
				gl.Normal(-camForward);
				gl.Vertex(new Vec3(size / 2, 0, -size / 2));
				gl.TexCoord(new Vec2(0, 1));
				gl.Normal(-camForward);
				gl.Vertex(new Vec3(-size / 2, 0, -size / 2));
				gl.End();

				r.PopModelMatrix();
			}

			gl.BlendFunc(0x0302, 0x0303);
			gl.Enable(0x0B44);
			gl.PopAttrib();

			if (!rpi.Textures)
				r.PopTextureEnable();
		}

		/// <summary>
		/// Returns null without an AnimClass or for a joint outside its range. The normal path
		/// reads the built node matrix. forceOldAnimation instead multiplies the ModelState node
		/// matrix by a matrix from Orientation and Position only, without AdditionalOrientation.
		/// </summary>
		public Mat4? GetJointMatrix(AnimClass.JointType joint, bool forceOldAnimation)
		{
			if (AnimClass == null || (int)joint < 0 || (int)joint >= AnimClass.Joints.Count)
				return null;

			int node = AnimClass.Joints[joint];

			if (!forceOldAnimation) {
				if (node < 0 || node >= GetHierarchyNodeMatrices().Length)
					return null;

				return GetHierarchyNodeMatrices()[node];
			}

			Mat4 thingMat = Orientation.Matrix * Mat4.Translation(Position);
			Mat4? nodeMat = ModelState.GetNodeMatrix(node);
			if (!nodeMat.HasValue)
				return null;

			return nodeMat.Value * thingMat;
		}


		/// <summary>
		/// Without colour extensions, the plain LightColor is returned. Otherwise some model names
		/// map to fixed colours, and models whose names start with "ky" keep LightColor. Weapons
		/// take a colour sampled from the first face material of the model. The sampled colour is
		/// cached and kept until that material name changes.
		/// </summary>
		public virtual Color4 DetermineFinalLightColor()
		{
			if (WorldRenderer.ColorExtensions == false) {
				return this.LightColor;
			}

			string mname = string.Empty;

			if (this.Model != null && !string.IsNullOrEmpty(Model.Name)) {
				switch (Model.Name.ToLowerInvariant()) {
					default:
						break;

					case "crow.3do":	
						return Color4.cyan();
					case "stlamp.3do":
						return Color4.cyan();
					case "lfix.3do":
						return Color4.cyan();
					case "l4x4.3do":
						return Color4.cyan();
					case "l4x4_2.3do":
						return Color4.cyan();
					
					case "bry0.3do":
						return new Color4(1, 0.45, 0.25);
					case "bry1.3do":
						return new Color4(1, 0.45, 0.25);
					case "str0.3do":
						return new Color4(1, 0.45, 0.25);
					case "rpt0.3do":
						return new Color4(1, 1, 0.45);
					case "bow0.3do":
						return new Color4(0.25, 1, 0.45);
					case "bow1.3do":
						return new Color4(0.25, 1, 0.45);
					case "con0.3do":
						return new Color4(0.25, 0.45, 1);
					case "glow_white.3do":
						return Color4.white();
					case "tieb.3do":
						return Color4.yellow();
				}

				// dont mess with colored keys
				if (Model.Name.StartsWith("ky", StringComparison.InvariantCultureIgnoreCase)) {
					return LightColor;
				}

				if (this is WeaponThing) {

					// grab from the first material in the model
					if (Model != null && Model.Geosets.Count > 0) {
						foreach (Model.Mesh at in Model.Geosets[0].Meshes) {
							if (at.Faces.Length > 0) {
								mname = at.Faces[0].MaterialName;
								break;
							}
						}
					}

					// invalidate the previous color
					if (lightColor != null && !string.IsNullOrEmpty(lightColorSourceMaterial) && !mname.Equals(lightColorSourceMaterial)) {
						lightColor = null;
						lightColorSourceMaterial = null;
					}

					if (lightColor == null) {
						Valvilio.Material mat = Resource.GetMaterial(mname);

						if (mat != null) {
							Colormap cmp = Resource.GetColormap(jkl.ColormapNames[0]);
							
							lightColorSourceMaterial = mname;
							Bitmap eic;
							Bitmap nutjob;
							mat.GenerateBitmap(out eic, out nutjob, cmp, 0);

							lightColor = new Color4(eic.GetPixel(3/eic.Width, 3/eic.Height));

							eic.Dispose();
							if (nutjob != null)
								nutjob.Dispose();
						}
					}

					if (lightColor != null)
						return lightColor ?? Color4.cyan();

				}

			}


			return lightColor ?? LightColor;
		}

		/// <summary>
		/// A time of 0 or less applies the light at once and cancels any running fade. Otherwise
		/// the fade starts from the current value: light 0.2 to 1 over 2 gives 0.6 after 1 unit of
		/// Process time.
		/// </summary>
		public void SetLight(double light, Color4 clr, double time = 0)
		{
			if (time <= 0) {
				this._Light = light;
				this._LightColor = clr;
				this.TargetLightDuration = 0;
				return;
			}

			this.StartLight = this._Light;
			this.StartLightColor = this._LightColor;
			this.TargetLight = light;
			this.TargetLightColor = clr;
			this.TargetLightTimer = 0;
			this.TargetLightDuration = time;
		}

		/// <summary>
		/// Works like SetLight for alpha: no time means the change is instant, and a positive time
		/// starts a linear fade driven by Process.
		/// </summary>
		public void SetAlpha(double alpha, double time)
		{
			if (time <= 0) {
				this._Alpha = alpha;
				this.TargetAlphaDuration = 0;
				return;
			}

			this.StartAlpha = this._Alpha;
			this.TargetAlpha = alpha;
			this.TargetAlphaTimer = 0;
			this.TargetAlphaDuration = time;
		}


		/// <summary>
		/// Pairs a playing channel with the flags it was started with, so Process knows whether the
		/// channel should follow the thing.
		/// </summary>
		public class ThingAudioChannel
		{
			public Audio.Channel Channel;
			public SoundClass.Entry.Flag Flags;

			public ThingAudioChannel(Audio.Channel _Channel, SoundClass.Entry.Flag _Flags)
			{
				Channel = _Channel;
				Flags = _Flags;
			}
		}

		/// <summary>
		/// Limits how fast rendered light can change, at 2.75 per unit of level time. The first
		/// call, or a gap over 0.2, snaps straight to the input. From 0 toward 1 with 0.1 elapsed,
		/// the result is 0.275. A second call at the same level time returns the previous value.
		/// </summary>
		public class FinalLightInterpolator
		{
			double _finalLight;
			double _finalLightLastTime;

			public double ProcessFinalLight(double light)
			{
				bool first = _finalLightLastTime <= 0;
				double elapsed = Game.Level.TotalTime - _finalLightLastTime;
				_finalLightLastTime = Game.Level.TotalTime;

				// snap when starting or after a long gap
				if (first || elapsed > 0.2)
					_finalLight = light;

				if (elapsed <= 0)
					return _finalLight;

				double rate = 2.75;
				if (light >= _finalLight)
					_finalLight = Math.Min(light, _finalLight + rate * elapsed);
				else
					_finalLight = Math.Max(light, _finalLight - rate * elapsed);

				return _finalLight;
			}
		}

		public double Timer
		{
			get
			{
				return _Timer;
			}
			set
			{
				_Timer = value;
			}
		}
		#endregion


		public override string ToString()
		{
			return Name + " (" + TemplateName + ") " + ID + " " + UniqueID + " " + Position;
		}

		/// <summary>
		/// Radius is Size; collision boxes and capsules use this.
		/// </summary>
		public double Radius
		{
			get
			{
				return this.Size;
			}
		}

		/// <summary>
		/// The capsule sweeps the radius from the current position to where velocity will carry the
		/// thing after dt.
		/// </summary>
		public Cap3 DynamicCapsule(double dt)
		{
			return new Cap3(this.Position, this.Position + this.Velocity * dt, this.Radius);
		}
		public Box3 StaticCollideBox
		{
			get
			{
				return Box3.Around(this.Position, Vec3.One * this.Radius * 2);
			}
		}
		public Box3 DynamicCollideBox(double dt)
		{
			// Union of the box at the current position and the box at the position after dt, so a
			// fast mover covers its whole path.
			return this.StaticCollideBox.Expanded(Box3.Around(this.Position + this.Velocity * dt, Vec3.One * this.Radius * 2));
		}


		/// <summary>
		/// Checked in order: crouching gives 0, then a non-zero Height, then 0 for giblets, then 0
		/// with no model, and finally the model's InsertOffset.z.
		/// </summary>
		public double InsertOffsetZ
		{
			get
			{ 
				if ((this.PhysicsFlags & PhysicsFlag.IsCrouching) != 0)
					return 0;
				
				if (Height != 0)
					return Height;

				if (IsGiblet) {
					return 0;
				}

				if (Model == null)
					return 0;

				return this.Model.InsertOffset.z;

				
			}

		}


		public Mat4[] hierarchyNodeMatrices
		{
			get
			{
				// The array is cleared with no model, and reallocated as identity matrices
				// whenever the node count changes.
				if (Model == null && _hierarchyNodeMatrices != null) {
					_hierarchyNodeMatrices = null;
				}
				
				if (Model != null && (_hierarchyNodeMatrices == null || _hierarchyNodeMatrices.Length != Model.Nodes.Count)) {

					_hierarchyNodeMatrices = new Mat4[Model.Nodes.Count];
					for (int i = 0; i < Model.Nodes.Count; i++)
						_hierarchyNodeMatrices[i] = Mat4.Identity;
				}
				return _hierarchyNodeMatrices;
			}
		}

		/// <summary>
		/// Joints are rebuilt only when puppetDirty is set. During a path keyframe they are built
		/// from the OriginalPosition pose, because Process copies node 0's matrix into Position;
		/// building on the current position would feed that result back into itself.
		/// </summary>
		public Mat4[] GetHierarchyNodeMatrices()
		{
			if (puppetDirty) {
				if (RdPuppet != null) {
					var low = IsPlayingPathKeyframe;

					this.RdPuppet.BuildJointMatrices(this, ThingMat(low));
				}

				puppetDirty = false;
			}


			return this.hierarchyNodeMatrices;
		}

		public Orient[] hierarchyRotations
		{
			get
			{
				if (Model == null && _hierarchyRotations != null) {
					_hierarchyRotations = null;
				}
				
				if (Model != null && (_hierarchyRotations == null || _hierarchyRotations.Length != Model.Nodes.Count)) {

					_hierarchyRotations = new Orient[Model.Nodes.Count];
					for (int i = 0; i < Model.Nodes.Count; i++)
						_hierarchyRotations[i] = Orient.Zero;
				}
				return _hierarchyRotations;
			}
		}


		public bool[] amputatedJoints
		{
			get
			{
				if (Model == null && _amputatedJoints != null) {
					_amputatedJoints = null;
				}

				if (Model != null && (_amputatedJoints == null || _amputatedJoints.Length != Model.Nodes.Count)) {

					_amputatedJoints = new bool[Model.Nodes.Count];
					for (int i = 0; i < Model.Nodes.Count; i++)
						_amputatedJoints[i] = false;
				}
				return _amputatedJoints;
			}
		}

		/// <summary>
		/// Walks the node tree through ChildIndex and SiblingIndex links. Each node's matrix is the
		/// DK scale times T(pivot) times the local matrix times T(-parent pivot) times the parent's
		/// matrix, and the result also becomes the node state's FinalMatrixOverride. Amputated
		/// children and their subtrees are skipped, so they keep whatever matrices they had.
		/// </summary>
		public void AccumulateMatrices(List<Model.Node> nodes, int nodeIndex, Mat4 matrix)
		{
			if (nodeIndex < 0 || nodeIndex >= nodes.Count)
				return;

			Model.Node n = nodes[nodeIndex];

			bool dksource = Program.MainForm.cheatDKMode.Checked && n.AffectedByDKMode;
			bool dkintg = n.ParentIndex != -1 && Program.MainForm.cheatDKMode.Checked && nodes[n.ParentIndex].AffectedByDKMode;

			Mat4 dk_extra;
			// DK mode scales a node by 2 where scaling starts (node affected, parent not) and by
			// 0.5 where it ends (parent affected, node not). Nodes inside a scaled branch inherit
			// the parent's scale, so the factor is applied only at the edges.
			if (dksource && !dkintg)
				dk_extra = Mat4.Scaling(2);
			else if (!dksource && dkintg)
				dk_extra = Mat4.Scaling(0.5);
			else
				dk_extra = Mat4.Identity;

			Mat4 final = dk_extra * Mat4.Translation(n.PivotPosition) * hierarchyNodeMatrices[nodeIndex];
			if (n.ParentIndex != -1)
				final *= Mat4.Translation(-nodes[n.ParentIndex].PivotPosition);

			hierarchyNodeMatrices[nodeIndex] = final * matrix;


			ModelState.NodeStates[nodeIndex].FinalMatrixOverride = hierarchyNodeMatrices[nodeIndex];

			if (n.NumChildren == 0)
				return;

			int childIdx = n.ChildIndex;
			for (int child = 0; child < n.NumChildren; child++) {
				if (!amputatedJoints[childIdx])
					AccumulateMatrices(nodes, childIdx, hierarchyNodeMatrices[nodeIndex]);
				childIdx = nodes[childIdx].SiblingIndex;
			}
		}


		/// <summary>
		/// Writes the template name, ID, SectorId and OriginalPosition/OriginalOrientation, then
		/// the per-frame state. _SerializeFrom reads only the part written by _SerializeTo, so the
		/// two must keep the same field order.
		/// </summary>
		public void SerializeTo(ZipUtil zip, bool frameRecord)
		{
			zip.WriteString(TemplateName);

			zip.WriteInt(ID);
			zip.WriteInt(this.SectorId);
			zip.WriteVec3(OriginalPosition);
			zip.WriteOrient(OriginalOrientation);

			this._SerializeTo(zip, frameRecord);
		}
		public virtual void _SerializeTo(ZipUtil zip, bool frameRecord)
		{
			// Pose and motion are written as floats, so values are rounded to single precision on
			// a save and load round trip.
			zip.WriteVec3Float(this.Position);
			zip.WriteVec3Float(this.Velocity);
			zip.WriteOrientFloat(this.Orientation);
			zip.WriteOrientFloat(this.AngularVelocity);
			zip.WriteInt((int)this.Flags);
			zip.WriteInt((int)this.PhysicsFlags);
			zip.WriteInt((int)this.AttachFlags);
			zip.WriteInt((int)this.Geo);
			zip.WriteInt(this.SectorId);
			zip.WriteFloat((float)Timer);


			if (frameRecord) {
				zip.WriteVec3Float(this.PrecollisionPosition);
				zip.WriteVec3Float(this.PrecollisionVelocity);
				zip.WriteOrientFloat(this.PrecollisionOrientation);
				zip.WriteOrientFloat(this.PrecollisionAngularVelocity);
				zip.WriteInt(this.OverlapResolutions.Count);

				foreach (OverlapResolution or in OverlapResolutions) {
					zip.WriteVec3Float(or.Offset);
					if (or.Source is Thing) {
						zip.WriteInt(1);
						zip.WriteInt((or.Source as Thing).ID);
					}
					else if (or.Source is Surface) {
						zip.WriteInt(2);
						zip.WriteInt((or.Source as Surface).ID);
					}
				}
			}

			// Attachment is a type code (0 none, 1 Thing by ID, 2 Surface by ID) followed by the
			// ID when present. The model is a flag, then the name and model state.
			if (AttachedTo == null)
				zip.WriteInt(0);
			else if (AttachedTo is Thing) {
				zip.WriteInt(1);
				zip.WriteInt((AttachedTo as Thing).ID);
			}
			else if (AttachedTo is Surface) {
				zip.WriteInt(2);
				zip.WriteInt((AttachedTo as Surface).ID);
			}

			if (Model == null) {
				zip.WriteBool(false);
				return;
			}
			zip.WriteBool(true);
			zip.WriteString(Model.Name);

			this.ModelState.SerializeTo(zip);
		}
		public virtual void _SerializeFrom(ZipUtil zip, bool frameRecord)
		{
			// The restored pose needs its joint matrices built again.
			puppetDirty = true;
			// Values go through the property setters, so the restored thing is marked dirty in the
			// BVH.
			this.Position = zip.ReadVec3Float();
			this.Velocity = zip.ReadVec3Float();
			this.Orientation = zip.ReadOrientFloat();
			this.AngularVelocity = zip.ReadOrientFloat();
			this.Flags = (Flag)zip.ReadInt();
			this.PhysicsFlags = (PhysicsFlag)zip.ReadInt();
			this.AttachFlags = (AttachFlag)zip.ReadInt();
			this.Geo = (GeoMode)zip.ReadInt();
			this.SectorId = zip.ReadInt();
			this.Timer = zip.ReadFloat();
			if (frameRecord) {
				PrecollisionPosition = zip.ReadVec3Float();
				PrecollisionVelocity = zip.ReadVec3Float();
				PrecollisionOrientation = zip.ReadOrientFloat();
				PrecollisionAngularVelocity = zip.ReadOrientFloat();

				int numor = zip.ReadInt();

				OverlapResolutions.Clear();
				for (int i = 0; i < numor; i++) {
					Vec3 oroff = zip.ReadVec3Float();
					int type = zip.ReadInt();
					if (type == 1)
						OverlapResolutions.Add(new OverlapResolution(jkl.GetThingByIndex(zip.ReadInt()), oroff));
					else if (type == 2)
						OverlapResolutions.Add(new OverlapResolution(jkl.Surfaces[zip.ReadInt()], oroff));
				}
			}

			int attachtype = zip.ReadInt();
			
			if (attachtype == 0)
				AttachedTo = null;
			else if (attachtype == 1)
				AttachedTo = jkl.GetThingByIndex(zip.ReadInt());
			else if (attachtype == 2)
				AttachedTo = jkl.Surfaces[zip.ReadInt()];

			if (!zip.ReadBool()) {
				Model = null;
				return;
			}

			// Assigning the model clears the per-node caches; a fresh ModelState is then filled
			// from the stream.
			Model = Resource.GetModel(zip.ReadString());
			ModelState = new ModelState(Model);
			ModelState.SerializeFrom(zip);
		}


		#region Enums

		[Flags]
		public enum AttachFlag : uint
		{
			Surface = 0x1,
			InheritLookVector = 0x2,
			InheritMovement = 0x4,
			RelativeMovement = 0x8,
			ModelNode = 0x100,
		}

		/// <summary>
		/// The numeric values are the ones ParseArg's "collide" property casts to, so template
		/// numbers must match them: 1 is Sphere, 3 is Face.
		/// </summary>
		public enum Collide
		{
			None = 0,
			Sphere = 1,
			Face = 3,
		}

		[Flags]
		public enum Flag : uint
		{
			EmitsLight = 0x1,
			Destroyed = 0x2,
			MagneticallySealed = 0x4,
			PartOfWorldGeometry = 0x8,
			Invisible = 0x10,
			Unknown0 = 0x20,
			CanStandOn = 0x40,
			Unknown1 = 0x80,
			Invulnerable = 0x100,
			Killed = 0x200,
			CogLinked = 0x400,
			NoCrush = 0x800,
			NotInEasy = 0x1000,
			NotInMedium = 0x2000,
			NotInHard = 0x4000,
			NotInMultiplayer = 0x8000,
			NotInSingleplayer = 0x10000,
			SendingPulseMessage = 0x20000,
			WillSendTimerEvent = 0x40000,
			Disabled = 0x80000,
			Sighted = 0x100000,
			Unknown6 = 0x200000,
			Metal = 0x400000,
			Earth = 0x800000,
			NoSound = 0x1000000,
			Underwater = 0x2000000,
			IgnoreGouraudDistance = 0x4000000,
			DestroyedInWater = 0x8000000,
			DestroyedInAir = 0x10000000,
			GeneratesSplash = 0x20000000,
			// The bit Load sets on every player thing; Respawn clears it on the local player.
			PlayerThePlayer = Disabled,
		}

		public enum GeoMode
		{
			DontDraw = 0,
			Vertices = 1,
			Wireframe = 2,
			Solid = 3,
			Textured = 4,
			FullDraw = 5,
		}

		/// <summary>
		/// "move" template values map by name: none, physics and path.
		/// </summary>
		public enum MoveType
		{
			None = 0,
			Physics = 1,
			Path = 2,
		}

		[Flags]
		public enum PhysicsFlag : uint
		{
			Gravity = 0x1,
			UsesThrustToMove = 0x2,
			Unknown1 = 0x4,
			Unknown2 = 0x8,
			AlignOrientationWithSurface = 0x10,
			BounceOffSurface = 0x20,
			AttachesToFloor = 0x40,
			AttachesToWall = 0x80,
			UnknownAttachFlag = 0x100,
			UseRotationalVelocity = 0x200,
			BanksWhenTurning = 0x400,
			Unknown3 = 0x800,
			UsesAngularThrustToRotate = 0x1000,
			CanFly = 0x2000,
			AffectedByBlastForce = 0x4000,
			Unknown4 = 0x8000,
			IsCrouching = 0x10000,
			DoNotRotateVelocity = 0x20000,
			PartialGravity = 0x40000,
			Unknown5 = 0x80000,
			OnWaterSurface = 0x100000,
			Unknown6 = 0x200000,
			NotAffectedByThrust = 0x400000,
			Unknown7 = 0x800000,
		}

		[Flags]
		public enum ThingTypeFlag
		{
			Free = 0x1,
			Camera = 0x2,
			Actor = 0x4,
			Weapon = 0x8,
			Debris = 0x10,
			Item = 0x20,
			Explosion = 0x40,
			Cog = 0x80,
			Unknown = 0x100,
			Corpse = 0x200,
			Player = 0x400,
			Particle = 0x800,
			Hint = 0x1000,
			Sprite = 0x2000,
			Polyline = 0x4000,

			All = 0xEFF
		}
		#endregion
	}
}
