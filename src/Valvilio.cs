/*
 * Poses a model instance by running keyframe animations in numbered slots and merging them into
 * per-node states each tick; it also reads a particle definition from a token stream. PlayKey puts
 * an instance into a slot. ModelState.Process then advances every instance, fires markers crossed
 * during the tick, clears stopped slots and rebuilds NodeStates, keeping amputation flags. It then
 * applies animations in a lower-body pass and then an upper-body pass, highest priority first.
 * GetNodeMatrix composes a node's transform along its parent chain. The SerializeTo and
 * SerializeFrom methods must read fields in exactly the order they write them.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;

namespace Valvilio
{
    public class ModelState
    {
        /// <summary>
        /// Indexed by model node index. Process replaces this array on every call, so a reference
        /// kept from before a tick no longer sees later poses.
        /// </summary>
        public NodeState[] NodeStates;
        public readonly Model Model;
        /// <summary>
        /// Keyed by node index. SerializeTo writes both the keys and the entry count as single
        /// bytes.
        /// </summary>
        public Dictionary<int, Model> ModelNodeOverrides = new Dictionary<int, Model>();

        /// <summary>
        /// Pose of one node for the current tick. Updated means an animation has already claimed
        /// the node in this pass, so later animations leave it alone.
        /// </summary>
        public class NodeState
        {
            public Vec3 Position = Vec3.Zero;
            public Orient Orientation = Orient.Zero;
            public bool Amputated = false;
            public double AddPitch = 0;
            public double AddYaw = 0;
            public bool Updated = false;
            public Mat4? FinalMatrixOverride;
            /// <summary>
            /// Adds AddPitch and AddYaw to the base orientation; roll is untouched. For example,
            /// pitch 10 with AddPitch 5 gives 15. GetNodeMatrix builds node rotations from this
            /// value.
            /// </summary>
            public Orient FinalOrientation
            {
                get
                {
                    var f = Orientation;
                    f.pitch += AddPitch;
                    f.yaw += AddYaw;
                    return f;
                }
            }
            /// <summary>
            /// Doubles are narrowed to float on write. Updated and FinalMatrixOverride are not
            /// written, and SerializeFrom reads the same fields in the same order.
            /// </summary>
            public void SerializeTo(ZipUtil zip)
            {
                zip.WriteVec3Float(Position);
                zip.WriteOrientFloat(Orientation);
                zip.WriteBool(Amputated);
                zip.WriteFloat((float)AddPitch);
                zip.WriteFloat((float)AddYaw);
            }
            public void SerializeFrom(ZipUtil zip)
            {
                Position = zip.ReadVec3Float();
                Orientation = zip.ReadOrientFloat();
                Amputated = zip.ReadBool();
                AddPitch = zip.ReadFloat();
                AddYaw = zip.ReadFloat();
            }
        }

        /// <summary>
        /// One animation playing in one slot. Time is in the units of Animation.Length, and
        /// multiplying it by Animation.FPS gives the current frame.
        /// </summary>
        public class AnimationInstance
        {
            public readonly Model Model;
            public readonly Animation Animation;
            public double Time = 0;
            public int LowPriority = 0;
            public int HighPriority = 0;
            public Animation.Flag Flags;
            public DateTime StartTimestamp;
            public bool Stopped = false;
            public override string ToString()
            {
                return Animation.Name + (Stopped ? " stopped" : String.Empty) + " " + Time.ToString("#0.0") + "/" + Animation.Length.ToString("#0.0") + ", " + LowPriority.ToString() + "|" + HighPriority.ToString() + ", " + Flags.ToString();
            }
            /// <summary>
            /// The name goes first so the static SerializeFrom can resolve the Animation before
            /// this instance reads the rest. Priorities are cut to bytes and flags to ushort, and
            /// StartTimestamp is not saved.
            /// </summary>
            public void SerializeTo(ZipUtil zip)
            {
                zip.WriteString(Animation.Name);
                zip.WriteFloat((float)Time);
                zip.WriteByte((byte)LowPriority);
                zip.WriteByte((byte)HighPriority);
                zip.WriteInt((ushort)Flags);
                zip.WriteBool(Stopped);
            }
            public void SerializeFrom(ZipUtil zip)
            {
                Time = zip.ReadFloat();
                LowPriority = zip.ReadByte();
                HighPriority = zip.ReadByte();
                Flags = (Animation.Flag)(ushort)zip.ReadInt();
                Stopped = zip.ReadBool();
            }
            /// <summary>
            /// Reads the presence flag written by ModelState.SerializeTo. False stands for an empty
            /// slot and yields null; otherwise the animation is looked up by name.
            /// </summary>
            public static AnimationInstance SerializeFrom(Model _Model, ZipUtil zip)
            {
                if (!zip.ReadBool())
                {
                    return null;
                }
                var a = new AnimationInstance(_Model, Resource.GetAnimation(zip.ReadString()));
                a.SerializeFrom(zip);
                return a;
            }
            public AnimationInstance(Model _Model, Animation _Animation)
            {
                Model = _Model;
                Animation = _Animation;
            }
            /// <summary>
            /// Becomes true only once Stopped is set, either by StopAnimation or by Process
            /// reaching the end of an animation that does not pause on its last frame.
            /// </summary>
            public bool Expired
            {
                get
                {
                    if (Stopped)
                    {
                        return true;
                    }
                    return false;
                }
            }
            /// <summary>
            /// Only nodes not yet claimed are written, so the caller decides which animation wins
            /// each node through the order of its calls. Within a node, the entry whose frame span
            /// holds the current frame supplies the pose. Example: FPS 30 and Time 0.5 give frame
            /// 15; an entry at frame 10 followed by one at 20 matches, so fPerc is 5 and Position
            /// becomes the entry position plus DeltaPosition times 5.
            /// </summary>
            public void UpdateNodeStates(NodeState[] nodeStates, Model.NodeType mask)
            {
				var frame = Time * Animation.FPS;
                foreach (var anode in Animation.Nodes)
                {
                    // Animation nodes whose id lies outside the state array are skipped.
                    if (anode.ModelNodeId >= 0 && anode.ModelNodeId < nodeStates.Length)
                    {
                        var nodeState = nodeStates[anode.ModelNodeId];
                        if (nodeState.Updated)
                        {
                            continue;
                        }
                        var modelNode = Model.Nodes[anode.ModelNodeId];
                        {
                            // An Unknown node type passes both tests. Any other node must share a
                            // bit with the animation's type and with the pass mask.
                            if (modelNode.Type == Model.NodeType.Unknown || ((modelNode.Type & Animation.Type) != Model.NodeType.Unknown))
                            {
                                if (modelNode.Type == Model.NodeType.Unknown || ((modelNode.Type & mask) != Model.NodeType.Unknown))
                                {
                                    // The node is claimed before any entry is matched. If the
                                    // frame lies before the first entry, the node keeps its fresh
                                    // state but is still blocked for later animations.
                                    nodeState.Updated = true;
                                    for (var i = 0; i < anode.Entries.Count; i++)
                                    {
                                        var ae = anode.Entries[i];
                                        var aeNext = (i == anode.Entries.Count - 1) ? null : anode.Entries[i + 1];
                                        // The last entry has no upper bound, so it covers every
                                        // frame after it.
                                        if (frame >= ae.Frame && (aeNext == null || frame < aeNext.Frame))
                                        {
                                            var fPerc = ((Time * Animation.FPS) - ae.Frame);
                                            nodeState.Position = ae.Position;
                                            nodeState.Orientation = ae.Orientation;
                                            if ((ae.Flags & Animation.Entry.Flag.PositionChanges) != 0)
                                            {
                                                nodeState.Position += ae.DeltaPosition * fPerc;
                                            }
                                            // Without OrientationChanges the entry's orientation
                                            // is used as is, with no delta added.
                                            if ((ae.Flags & Animation.Entry.Flag.OrientationChanges) == 0)
                                            {
                                                break;
                                            }
                                            nodeState.Orientation += ae.DeltaOrientation * fPerc;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// With SpeedFromVelocity, Time moves by dt times velocity times FPS, with an extra
            /// factor under the IJIF game type; a velocity that compares equal to zero freezes the
            /// clock. Otherwise Time moves by dt.
            /// </summary>
            public void Process(Thing thing, double dt, double velocity)
            {
                var currentTime = Time;
                if ((Flags & Animation.Flag.SpeedFromVelocity) != 0)
                {
                    if (MathLib.CompareScalar(velocity, 0) != 0)
                    {
                        Time += dt * velocity * (JK.GameType == GameType.IJIF ? 0.1 : 1) * Animation.FPS;
                    }
                }
                else
                {
                    Time += dt;
                }
                // Any of these three flags clamps Time at Length. Example: Length 2, Time 1.9 and
                // dt 0.2 give 2.1, clamped to 2. With PauseLastFrame the last pose holds;
                // otherwise Stopped is set and ModelState.Process clears the slot in the same
                // call.
                if ((Flags & Animation.Flag.PauseLastFrame) != 0 || (Flags & Animation.Flag.EndSmoothly) != 0 || (Flags & Animation.Flag.NotLooping) != 0)
                {
                    if (Time > Animation.Length)
                    {
                        Time = Animation.Length;
                        if ((Flags & Animation.Flag.PauseLastFrame) == 0)
                        {
                            Stopped = true;
                        }
                    }
                }
                else if ((Flags & Animation.Flag.NotLooping) == 0)
                {
                    // Every other animation has its Time passed to MathLib.Wrap with bounds 0 and
                    // Length, so it keeps cycling.
                    Time = MathLib.Wrap(Time, 0, Animation.Length);
                }
                // A marker fires when its frame lies at or after the old frame and before the new
                // one. Example: frames 28 to 31 fire a marker at 30. On a tick where Time wraps,
                // frame1 is below frame0, so no marker fires.
                foreach (var marker in Animation.Markers)
                {
					var frame0 = currentTime * Animation.FPS;
					var frame1 = Time * Animation.FPS;
                    if (frame0 <= marker.Frame && frame1 > marker.Frame)
                    {
                        TriggerMarker(thing, marker.Type);
                    }
                }
            }
        }

        /// <summary>
        /// Node states come first and carry no count, because the reader's array is sized from the
        /// model. Override pairs follow, then every slot with a presence flag. Empty slots are kept
        /// so track indices survive a round trip. MPTrackIDMap is not written.
        /// </summary>
        public void SerializeTo(ZipUtil zip)
        {
            foreach (var nodeState in NodeStates)
            {
                nodeState.SerializeTo(zip);
            }
            zip.WriteByte((byte)ModelNodeOverrides.Keys.Count);
            foreach (var key in ModelNodeOverrides.Keys)
            {
                zip.WriteByte((byte)key);
                zip.WriteString(ModelNodeOverrides[key].Name);
            }
            zip.WriteByte((byte)Animations.Count);
            foreach (var animation in Animations)
            {
                if (animation == null)
                {
                    zip.WriteBool(false);
                }
                else
                {
                    zip.WriteBool(true);
                    animation.SerializeTo(zip);
                }
            }
        }
        /// <summary>
        /// NodeStates must already be as long as when the data was written, which the constructor
        /// gives for the same model. Overrides are cleared before reading, and Animations is
        /// cleared after its count is read.
        /// </summary>
        public void SerializeFrom(ZipUtil zip)
        {
            foreach (var nodeState in NodeStates)
            {
                nodeState.SerializeFrom(zip);
            }
            ModelNodeOverrides.Clear();
            {
                var count = zip.ReadByte();
                for (var i = 0; i < count; i++)
                {
                    var id = zip.ReadByte();
                    ModelNodeOverrides.Add(id, Resource.GetModel(zip.ReadString()));
                }
            }
            {
                var count = zip.ReadByte();
                Animations.Clear();
                for (var i = 0; i < count; i++)
                {
                    Animations.Add(AnimationInstance.SerializeFrom(Model, zip));
                }
            }
        }

        /// <summary>
        /// Counts slots, empty ones included.
        /// </summary>
        public int NumActiveAnimations
        {
            get
            {
                return Animations.Count;
            }
        }

        public override string ToString()
        {
            string s = Model.Name + " " + Animations.Count.ToString() + " anims { ";
            for (var i = 0; i < Animations.Count; i++)
            {
                if (Animations[i] == null)
                {
                    s += "null";
                }
                else
                {
                    s += Animations[i].ToString();
                }
                if (i < Animations.Count - 1)
                {
                    s += " | ";
                }
            }
            s += " }";
            return s;
        }

        public ModelState(Model model)
        {
            Model = model;
            NodeStates = model.GenerateNodeStates();
        }

        /// <summary>
        /// Returns null for an index outside NodeStates. The walk inserts each ParentIndex at the
        /// front until it meets -1, so the lists run from the root down to the requested node. Each
        /// step puts the node's pivot, rotation and translation to the left of the accumulated
        /// parent matrix. Only the requested node, the last in the list, gets its PivotPosition
        /// translation.
        /// </summary>
        public Mat4? GetNodeMatrix(int nodeIndex)
        {
            if (nodeIndex < 0 || nodeIndex >= NodeStates.Length)
            {
                return null;
            }
            var stackNodes = new List<Model.Node>();
            var stackNodeStates = new List<NodeState>();
            stackNodes.Add(Model.Nodes[nodeIndex]);
            stackNodeStates.Add(NodeStates[nodeIndex]);
            while (stackNodes[0].ParentIndex != -1)
            {
                stackNodeStates.Insert(0, NodeStates[stackNodes[0].ParentIndex]);
                stackNodes.Insert(0, Model.Nodes[stackNodes[0].ParentIndex]);
            }
            var m = Mat4.Identity;
            for (var i = 0; i < stackNodes.Count; i++)
            {
                var node = stackNodes[i];
                var ns = stackNodeStates[i];
                Mat4 pivot;
                if (i < stackNodes.Count - 1)
                {
                    pivot = Mat4.Identity;
                }
                else
                {
                    pivot = Mat4.Translation(node.PivotPosition);
                }
                m = pivot * (ns.FinalOrientation.Matrix * Mat4.Translation(ns.Position)) * m;
            }
            return m;
        }

        /// <summary>
        /// The sound marker plays unless thing.Neo is set. COG markers send "keymarker" with index
        /// 0 or 1 to every captured COG. Saber and fire markers apply only when the thing is an
        /// Actor.
        /// </summary>
        public static void TriggerMarker(Thing thing, Animation.MarkerType marker)
        {
            if (!thing.Neo)
            {
                thing.PlaySoundMarker(marker);
            }
            if (marker == Animation.MarkerType.COGMarker0 || marker == Animation.MarkerType.COGMarker1)
            {
                var markerIndex = marker == Animation.MarkerType.COGMarker0 ? 0 : 1;
                // Loops over a copy, so a COG that changes CapturedCOGs while handling the message
                // does not disturb the loop.
                foreach (var cog in thing.CapturedCOGs.ToArray())
                {
                    cog.Message("keymarker", Flex.From(thing), COG.MessageParamType.Thing, Flex.From(markerIndex), COG.MessageParamType.System, null, null, null, null, false);
                }
            }
            var actor = thing as Actor;
            if (actor == null)
            {
                return;
            }
            {
                if (marker == Animation.MarkerType.SaberEnable)
                {
                    actor.JKFlags |= Actor.JKFlag.SaberCollision;
                    return;
                }
                if (marker == Animation.MarkerType.SaberDisable)
                {
                    actor.JKFlags &= ~Actor.JKFlag.SaberCollision;
                    return;
                }
                if (marker == Animation.MarkerType.FireProjectile)
                {
                    // Fires only for actors flagged to defer projectile firing to the keyframe,
                    // using the attack values stored on the actor.
                    if ((actor.ActorFlags & Actor.ActorFlag.DeferFireProjectileToKeyframe) != 0)
                    {
                        actor.Fire(actor.attackAnim_error, actor.attackAnim_secondary, actor.attackAnim_flags);
                    }
                }
            }
        }

        /// <summary>
        /// Maps track ids of 65535 or more to the slot PlayKey actually used. StopAnimation reads
        /// it.
        /// </summary>
        Dictionary<int, int> MPTrackIDMap = new Dictionary<int, int>();

        /// <summary>
        /// Slot list indexed by track id; null marks a free slot.
        /// </summary>
        List<AnimationInstance> Animations = new List<AnimationInstance>();
        /// <summary>
        /// Returns the first slot whose animation name matches, ignoring case, or null.
        /// </summary>
        AnimationInstance GetAnimation(Animation anim)
        {
            if (anim == null)
            {
                return null;
            }
            foreach (var animation in this.Animations)
            {
                if (animation != null && animation.Animation.Name.Equals(anim.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return animation;
                }
            }
            return null;
        }
        /// <summary>
        /// Large ids go through MPTrackIDMap when an entry exists, and out-of-range ids are
        /// ignored. This only sets Stopped; the next Process call clears the slot.
        /// </summary>
        public void StopAnimation(int animId, double delay)
        {
            int idTemp;
            if(animId>=65535 && MPTrackIDMap.TryGetValue(animId, out idTemp)){
                animId = idTemp;
            }
            if (animId < 0 || animId >= Animations.Count)
            {
                return;
            }
            var animation = Animations[animId];
            if (animation != null)
            {
                animation.Stopped = true;
            }
        }
        public void ClearAllAnimations()
        {
            Animations.Clear();
        }
        public int PlayAnimation(Animation anim, int lowPriority, int highPriority, Animation.Flag flags, int trackID)
        {
            return PlayKey(anim, lowPriority, highPriority, flags, trackID);
        }
        /// <summary>
        /// A trackID of -1 appends after the last slot, and an id of 65535 or more gets the next
        /// free index plus a map entry. The list is padded with nulls up to the id. Example: with
        /// two slots and trackID 5, nulls fill slots 2 to 5 and the instance lands in slot 5. The
        /// return value is the slot index used.
        /// </summary>
        public int PlayKey(Animation anim, int lowPriority, int highPriority, Animation.Flag flags, int trackID = -1)
        {
            if(trackID == -1)
            {
                trackID = Animations.Count;
            }
            else if(trackID>=65535)
            {
                int packedTrackID = Animations.Count;
                MPTrackIDMap[trackID] = packedTrackID;
                trackID = packedTrackID;
            }
            while (Animations.Count <= trackID)
            {
                Animations.Add(null);
            }
            var anim_inst = Animations[trackID];
            // An existing instance of the same animation in this slot is reused. Only its flags,
            // priorities and start time are refreshed.
            if (anim_inst == null || anim_inst.Animation != anim)
            {
                anim_inst = new AnimationInstance(Model, anim);
            }
            // StartTimestamp breaks priority ties in Process, where the newer instance is ordered
            // first.
            anim_inst.StartTimestamp = DateTime.Now;
            anim_inst.Flags = flags;
            anim_inst.LowPriority = lowPriority;
            anim_inst.HighPriority = highPriority;
            // Without RestartIfPlaying, a reused instance carries on from its current Time.
            if ((flags & Animation.Flag.RestartIfPlaying) != 0)
            {
                anim_inst.Time = 0;
            }
            Animations[trackID] = anim_inst;
            return trackID;
        }

        public void Process(Thing thing, double dt, double velocity)
        {
            // Loops over a copy, because marker handlers can play or stop animations and change
            // the list while it runs.
            foreach (var animation in Animations.ToArray())
            {
                if (animation != null)
                {
                    animation.Process(thing, dt, velocity);
                }
            }
            // Expired slots are set to null rather than removed, so the other track indices stay
            // valid.
            for (var i = 0; i < Animations.Count; i++)
            {
                var animation = Animations[i];
                if (animation != null)
                {
                    if (animation.Expired)
                    {
                        Animations[i] = null;
                    }
                }
            }
            var curAnims = new List<AnimationInstance>();
            foreach (var a in Animations)
            {
                if (a != null)
                {
                    curAnims.Add(a);
                }
            }
            var sortedAnimsLow = new List<AnimationInstance>(curAnims);
            // Sorts by priority, highest first, with newer instances first on ties. Because the
            // first animation to claim a node wins in UpdateNodeStates, the top entry drives each
            // node it covers.
            sortedAnimsLow.Sort((a, b) =>
            {
                if (a.LowPriority < b.LowPriority) { return 1; }
                if (a.LowPriority > b.LowPriority) { return -1; }
                return b.StartTimestamp.CompareTo(a.StartTimestamp);
            });
            var sortedAnimsHigh = new List<AnimationInstance>(curAnims);
            sortedAnimsHigh.Sort((a, b) =>
            {
                if (a.HighPriority < b.HighPriority) { return 1; }
                if (a.HighPriority > b.HighPriority) { return -1; }
                return b.StartTimestamp.CompareTo(a.StartTimestamp);
            });
            // NodeStates is rebuilt below, so amputation flags are copied out here. They are
            // restored only if the node count is unchanged.
            bool[] amputations = null;
            if(NodeStates != null)
            {
                amputations = new bool[NodeStates.Length];
                for (var i = 0; i < NodeStates.Length; i++)
                {
                    amputations[i] = NodeStates[i].Amputated;
                }
            }
            // The fresh states have Updated cleared, so each node is claimed again this tick; a
            // node no animation claims keeps what GenerateNodeStates produced.
            NodeStates = Model.GenerateNodeStates();
            if(amputations != null && amputations.Length == NodeStates.Length)
            {
                for (var i = 0; i < NodeStates.Length; i++)
                {
                    NodeStates[i].Amputated = amputations[i];
                }
            }
            // The lower pass runs first, and Updated carries over into the upper pass. A node
            // matching both masks, or of Unknown type, is therefore posed by the lower-priority
            // ordering.
            for (var i = 0; i < sortedAnimsLow.Count; i++)
            {
                sortedAnimsLow[i].UpdateNodeStates(NodeStates, Model.NodeType.LowerBodyMask);
            }
            for (var i = 0; i < sortedAnimsHigh.Count; i++)
            {
                sortedAnimsHigh[i].UpdateNodeStates(NodeStates, Model.NodeType.UpperBodyMask);
            }
        }
    }

    /// <summary>
    /// Particle definition read from a sectioned text stream.
    /// </summary>
    public class Particle
    {
        public double ParticleSize = 0;
        public string MaterialName = String.Empty;
        public int LightingMode = 0;
        public double Radius = 0;
        public Vec3 InsertOffset = Vec3.Zero;

        public class Entry
        {
            public string Material;
            public int Type;
            public double Width;
            public double Height;
            public int Geo;
            public int Light;
            public int Tex;
            public double ExtraLight;
            public Vec3 Offset;
        }
        public List<Entry> Entries = new List<Entry>();
        public Vec3[] Vertices = new Vec3[] { };

        /// <summary>
        /// EatToken calls skip the tokens in front of each value. A missing header is logged and
        /// parsing goes on to the geometry section; a missing geometrydef is logged and leaves
        /// Radius, InsertOffset and Vertices at their defaults.
        /// </summary>
        public Particle(string n, Stream s)
        {
            var tok = new Tokenizer(s);
            if (!tok.SeekToLine("section: header"))
            {
                Log.Error("Couldn't find header in " + n);
            }
            else
            {
                tok.EatToken(2);
                tok.EatToken(1);
                ParticleSize = tok.ReadDouble();
                tok.EatToken(1);
                MaterialName = tok.ReadToken();
                tok.EatToken(1);
                LightingMode = tok.ReadInt();
            }
            if (!tok.SeekToLine("section: geometrydef"))
            {
                Log.Error("Couldn't find geometrydef in " + n);
                return;
            }
            tok.EatToken(1);
            Radius = tok.ReadDouble();
            tok.EatToken(2);
            InsertOffset = tok.ReadVec3();
            tok.EatToken(1);
            // The count read from the stream sizes the array. Around each vector one token is
            // skipped before it and one after.
            int numVertices = tok.ReadInt();
            Vertices = new Vec3[numVertices];
            for (int v = 0; v < numVertices; v++)
            {
                tok.EatToken(1);
                Vertices[v] = tok.ReadVec3();
                tok.EatToken(1);
            }
        }
    }
}
