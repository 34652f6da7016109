/*
 * Reads and writes a text keyframe animation made of a header, an optional list of markers and a
 * list of per-joint keyframe nodes. The constructor tokenizes a stream and looks for each of the
 * three sections in turn. The header's joint count fills Nodes with empty placeholders indexed by
 * id, which the keyframe section then replaces by id. Save writes the same sections back. It
 * recomputes each entry's flags from its deltas and writes any NaN or infinite delta component as
 * zero.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio
{
    public class Animation
    {
        public string Name;
        public Flag Flags;
        public Model.NodeType Type;
        public int NumFrames;
        public double FPS;
        /// <summary>
        /// Duration in seconds, for example 30 frames at 15 FPS gives 2.0; an FPS of zero yields 0
        /// rather than a division result.
        /// </summary>
        public double Length => FPS != 0 ? ((double)NumFrames) / FPS : 0;

        public List<Node> Nodes = new List<Node>();
        public List<Marker> Markers = new List<Marker>();

        [Flags]
        public enum Flag : ushort
        {
            Looping = 0,
            SpeedFromVelocity = (1 << 0),
            NotLooping = (1 << 1),
            PauseLastFrame = (1 << 2),
            RestartIfPlaying = (1 << 3),
            AllowFinishWhenStopped = (1 << 4),
            EndSmoothly = (1 << 5),
        }


        public class Node
        {
            /// <summary>
            /// The constructor also uses this as the node's index in Nodes.
            /// </summary>
            public int ModelNodeId;
            public string Name = string.Empty;
            public List<Entry> Entries = new List<Entry>();
        }

        /// <summary>
        /// File values are cast straight to this enum and written back as (int), so member order
        /// fixes each number; the Unknown members keep later numbers in place.
        /// </summary>
        public enum MarkerType
        {
            None,
            LeftWalkFootstep,
            RightWalkFootstep,
            FireProjectile,
            SaberEnable,
            SaberDisable,
            Unknown6,
            Unknown7,
            LeftRunFootstep,
            RightRunFootstep,
            CorpseHit,
            Unknown11,
            Unknown12,
            Unknown13,
            COGMarker0,
            COGMarker1,
        };

        public class Marker
        {
            /// <summary>
            /// Written back with six decimal places.
            /// </summary>
            public double Frame;
            public MarkerType Type;
        }

        public class Entry
        {
            public double Frame;
            /// <summary>
            /// Read from the file but not used by Save, which derives the written flags from the
            /// deltas.
            /// </summary>
            public Flag Flags;
            public Vec3   Position      = Vec3.Zero;
            public Orient Orientation   = Orient.Zero;
            public Vec3   DeltaPosition    = Vec3.Zero;
            public Orient DeltaOrientation = Orient.Zero;

            [Flags] public enum Flag : uint
            {
                PositionChanges    = (1 << 0),
                OrientationChanges = (1 << 1),
            }
        }

        /// <summary>
        /// Only Name is set; lists stay empty and numbers zero, so Length is 0.
        /// </summary>
        public Animation()
        {
            Name = "dummy";
        }

        /// <summary>
        /// A missing header logs a warning and leaves the joint count at 0, but parsing continues
        /// with the other sections.
        /// </summary>
        public Animation( string Name, Stream s )
        {
            this.Name = Name;
            var tok = new Tokenizer(s);
            var nodecount = 0;

            if (tok.SeekToLine("section: header"))
            {
                // Each EatToken skips the keyword label that precedes the value read next.
                tok.EatToken();   // FLAGS
                Flags    = (Flag)             tok.ReadFlags();
                tok.EatToken();   // TYPE
                Type     = (Model.NodeType)   tok.ReadFlags();
                tok.EatToken();   // FRAMES
                NumFrames    =                tok.ReadInt();
                tok.EatToken();   // FPS
                FPS      =                    tok.ReadDouble();
                tok.EatToken();   // JOINTS
                nodecount    =                tok.ReadInt();
            }
            else
            {
                Log.Warning("Could not find section: header");
            }
            // Placeholders with ids 0 to count-1 and no entries keep every joint present by index
            // even if it has no keyframes.
            for (var i = 0; i < nodecount; ++i)
                Nodes.Add(new Node { ModelNodeId = i });


            // Unlike the other two sections, a missing markers section logs nothing.
            if (tok.SeekToLine("section: markers"))
            {
                tok.EatToken(); // MARKERS
                var markercount = tok.ReadInt();
                // Each marker is a frame value followed by an integer type.
                for (var i = 0; i < markercount; ++i)
                {
                    var m    = new Marker();
                    m.Frame  =               tok.ReadDouble();
                    m.Type   = (MarkerType) (tok.ReadInt());
                    Markers.Add(m);

                }
            }

//################
//SECTION: KEYFRAME NODES
//
//NODES 91

//NODE    0
//MESH NAME PELVIS   # currently from animation node names;  uncertain if need xref back to original 3do mesh name
//ENTRIES 3

// num:   frame:   flags:           x:           y:           z:           p:           y:           r:
//                                dx:          dy:          dz:          dp:          dy:          dr:
//   0:        1   0x0003      0.2303       0.2780       0.8255       0.0000       0.0000       0.0000
//                          -0.0013       0.0026       0.0354       0.0000       0.0000       0.0000
//   1:        2   0x0000      0.2290       0.3102       0.8609       0.0000       0.0000       0.0000
//                           0.0000       0.0000       0.0000       0.0000       0.0000       0.0000
//   2:        3   0x0002      0.2390       0.4020       0.7004       0.0000       0.0000       0.0000
//                           0.0016      -0.0032      -0.0455       0.0000       0.0000       0.0000

            if (tok.SeekToLine("section: keyframe nodes"))
            {
                // Skips the NODES keyword before its count.
                tok.EatToken(); // SKIP
                var nodecount2 = tok.ReadInt();
                for (var i = 0; i < nodecount2; ++i)
                {
                    // Skips the NODE keyword before the id.
                    tok.EatToken(); // SKIP
                    var nodeid         = tok.ReadInt();
                    var node           = new Node();
                    node.ModelNodeId   = nodeid;
                    // Skips MESH and NAME, and the remainder of the line, trimmed of whitespace,
                    // becomes the node name.
                    tok.EatToken(2); var y = tok.ReadLine();
                    node.Name          = y.Trim();
                    // Skips the ENTRIES keyword.
                    tok.EatToken();
                    var entrycount     = tok.ReadInt();
                    for (var j = 0; j < entrycount; ++j)
                    {
                        var e        = new Entry();
                        // Skips the entry's own number; entries are stored in file order instead.
                        tok.EatToken();
                        e.Frame      =  tok.ReadInt();
                        e.Flags      = (Entry.Flag)tok.ReadFlags();
                        e.Position   =  tok.ReadVec3();
                        e.Orientation=  tok.ReadPYR();
                        e.DeltaPosition = tok.ReadVec3();
                        bool parseOK;
                        // When the last orientation does not parse, an extra ReadLine call moves
                        // past that line before the next entry.
                        e.DeltaOrientation = tok.ReadPYR(out parseOK);
                        if (!parseOK) tok.ReadLine(false, true);
                        node.Entries.Add(e);
                    }
                    // Grows the list to reach the id, for example JOINTS 2 gives nodes 0 and 1,
                    // and an id of 4 adds placeholders 2, 3 and 4 before index 4 is replaced.
                    while (nodeid > Nodes.Count - 1)
                        Nodes.Add(new Node { ModelNodeId = Nodes.Count });
                    Nodes[nodeid] = node;
                }
            }
            else
            {
                Log.Warning("Could not find section: keyframe nodes");
            }
        }

        /// <summary>
        /// A puppet changes only the JOINTS count and its comment; the NODES section always comes
        /// from Nodes.
        /// </summary>
        public void Save(string filename, Model mdl, AnimClass pup)
        {
            using (var fil = File.CreateText(filename))
            {

                fil.WriteLine("# KEYFRAME '"+Path.GetFileName(filename)+"' regenerated from Valvilio " + DateTime.UtcNow.ToString());
                var nodecount2 = 0;
                string comment2;
                if (pup != null) {
                    nodecount2 = pup.Joints.Count;
                    comment2 = "# from puppet \"" + pup.Name + "\"";
                } else {
                    nodecount2 = Nodes.Count;
                    comment2 = "# puppet not available; default to animation nodes";
                }
                fil.WriteLine();
                fil.WriteLine("###############");
                fil.WriteLine("SECTION: HEADER");
                fil.WriteLine();
                // Printed as four hex digits, for example NotLooping with PauseLastFrame gives
                // 0x0006.
                fil.WriteLine("FLAGS  " + "0x" + ((uint)(ushort)(Flags)).ToString("X4"));
                fil.WriteLine("TYPE   " + "0x" + (((uint)(Type))).ToString("X4"));
                fil.WriteLine("FRAMES " + NumFrames.ToString());
                // Three decimals, so 15 becomes 15.000.
                fil.WriteLine("FPS    " + FPS.ToString("#0.000"));
                fil.WriteLine("JOINTS " + nodecount2.ToString() + "   " + comment2);
                fil.WriteLine();
                fil.WriteLine();
                // The section is left out when there are no markers, which the reader accepts.
                if (Markers.Count > 0)
                {
                    fil.WriteLine("###############");
                    fil.WriteLine("SECTION: MARKERS");
                    fil.WriteLine();
                    fil.WriteLine("MARKERS "+Markers.Count.ToString());
                    fil.WriteLine();
                    foreach (var m in Markers) {
                        // For example frame 12.5 with FireProjectile writes "12.500000 3".
                        fil.WriteLine((m.Frame).ToString("#0.000000")+" "+((int)m.Type).ToString());
                    }
                    fil.WriteLine();
                    fil.WriteLine();
                }

                fil.WriteLine("###############");
                fil.WriteLine("SECTION: KEYFRAME NODES");
                fil.WriteLine();
                // The count includes placeholder nodes, so each of them is written with ENTRIES 0.
                fil.WriteLine("NODES " + Nodes.Count.ToString());
                fil.WriteLine();
                for (var i = 0; i < Nodes.Count; ++i)
                {
                    var node = Nodes[i];
                    fil.WriteLine("NODE    " + node.ModelNodeId.ToString());
                    fil.WriteLine("MESH NAME " + node.Name + "   # currently from animation node names;  uncertain if need xref back to original 3do mesh name");
                    fil.WriteLine("ENTRIES " + node.Entries.Count.ToString());
                    fil.WriteLine();
                    fil.WriteLine("# num:   frame:   flags:           x:           y:           z:           p:           y:           r:");
                    fil.WriteLine("#                                 dx:          dy:          dz:          dp:          dy:          dr:");

                    for (var j = 0; j < node.Entries.Count; ++j)
                    {
                        var e = node.Entries[j];

                        // Flags are rebuilt, for example a nonzero position delta with a zero
                        // orientation delta writes 0x0001.
                        var flag = (Entry.Flag)0;
                        if (e.DeltaPosition    != Vec3.Zero) flag |= Entry.Flag.PositionChanges;
                        if (e.DeltaOrientation != Orient.Zero) flag |= Entry.Flag.OrientationChanges;

                        var deltapos    = e.DeltaPosition;
                        var deltaorient = e.DeltaOrientation;

                        // these are here to stop NaN and Infinity strings
                        // getting written to the animation files, due
                        // to division by zero halts in the vector math.

                        var bad = false;

                        // Each non-finite component is written as 0, and the entry is marked so
                        // that a single warning is logged for it.
                        if (Double.IsInfinity(deltapos.x) || Double.IsNaN(deltapos.x)) { bad = true; deltapos.x = 0; }
                        if (Double.IsInfinity(deltapos.y) || Double.IsNaN(deltapos.y)) { bad = true; deltapos.y = 0; }
                        if (Double.IsInfinity(deltapos.z) || Double.IsNaN(deltapos.z)) { bad = true; deltapos.z = 0; }

                        if (Double.IsInfinity(deltaorient.pitch) || Double.IsNaN(deltaorient.pitch)) { bad = true; deltaorient.pitch = 0; }
                        if (Double.IsInfinity(deltaorient.yaw  ) || Double.IsNaN(deltaorient.yaw  )) { bad = true; deltaorient.yaw   = 0; }
                        if (Double.IsInfinity(deltaorient.roll ) || Double.IsNaN(deltaorient.roll )) { bad = true; deltaorient.roll  = 0; }

                        // The warning gives the node's list index and the entry's index, not the
                        // model node id.
                        if (bad) Log.Warning(String.Format("Valvilio.Animation export to KEY encountered bad delta for node:{0}, key:{1}", i, j));

                        // The entry index is right-aligned in 4 characters and the frame in 9,
                        // followed by hex flags, position and orientation; the index is the list
                        // position, not the number read from the file.
                        fil.WriteLine(j.ToString().PadLeft(4)+":"+e.Frame.ToString().PadLeft(9)+"   "+"0x"+((int)flag).ToString("X4")+ValvilioMain.paddeddoublestring(e.Position.x)+ValvilioMain.paddeddoublestring(e.Position.y)+ValvilioMain.paddeddoublestring(e.Position.z)+ValvilioMain.paddeddoublestring(e.Orientation.pitch)+ValvilioMain.paddeddoublestring(e.Orientation.yaw)+ValvilioMain.paddeddoublestring(e.Orientation.roll));
                        // The leading spaces line the deltas up under the columns above, using the
                        // values after their NaN and infinity components were zeroed.
                        fil.WriteLine("                       "+                                                                                                             ValvilioMain.paddeddoublestring(deltapos.x  )+ValvilioMain.paddeddoublestring(deltapos.y  )+ValvilioMain.paddeddoublestring(deltapos.z  )+ValvilioMain.paddeddoublestring(deltaorient.pitch  )+ValvilioMain.paddeddoublestring(deltaorient.yaw  )+ValvilioMain.paddeddoublestring(deltaorient.roll)  );


                    }
                    // A blank line separates each node from the next.
                    fil.WriteLine();
                }
            }
        }
    }
}
