/*******************************************************************************
 *
 * :: S.M.I.T.H ::
 *
 * Net.cs
 *
 ******************************************************************************/
using System;
using System.Collections.Generic;

namespace Valvilio
{
    /// <summary>
    /// Keeps the shared list of peers and carries game messages between them. A Msg subclass writes
    /// a one-byte type tag and its fields through ZipUtil. The result is cut into checksummed
    /// Packet fragments that share one transaction id. On the receiving Peer the fragments are
    /// collected, put back together in index order, turned into a Msg again and run. Each Peer
    /// handles its packet queue and then its message queue in its own Process call, and the static
    /// Process drives every peer once per tick before sending the local player's state to the other
    /// peers. Initialize must run first so the list holds the local peer.
    /// </summary>
    public static class Net
    {
        /// <summary>
        /// Shared by all peers and messages; HostPeer is whatever sits at index 0, and
        /// MsgPeerList.Process replaces the whole contents, so order here decides who the host is.
        /// </summary>
        public static List<Peer> Peers = new List<Peer>();

        /// <summary>
        /// One fragment of a serialized Msg; fragments of the same message share TransactionID and
        /// are reassembled by PacketIndex once TotalPackets distinct indexes have arrived.
        /// </summary>
        public class Packet
        {
            public uint TransactionID;
            public int TotalPackets;
            public int PacketIndex;
            public uint Checksum;
            public byte[] Buffer;

            /// <summary>
            /// Adds the buffer length to every 32nd byte, starting at index 0, with uint
            /// wrap-around. For a 70-byte buffer it is 70 + buf[0] + buf[32] + buf[64]; an empty
            /// buffer gives 0. Bytes between the sampled positions do not affect the result.
            /// </summary>
            public static uint GenerateChecksum(byte[] buf)
            {
                uint checksum = (uint)buf.Length;
                for (int i = 0; i < buf.Length; i += 32)
                {
                    checksum += (uint)buf[i];
                }
                return checksum;
            }

            /// <summary>
            /// Writes the header fields and payload in the exact order RecoverPacket reads them
            /// back, so the two must change together.
            /// </summary>
            public byte[] GeneratePacketBuffer()
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                ZipUtil zip = new ZipUtil_Stream(stream);

                zip.WriteUInt(TransactionID);
                zip.WriteInt(TotalPackets);
                zip.WriteInt(PacketIndex);
                zip.WriteUInt(Checksum);
                zip.WriteBuffer(Buffer);

                zip.Close();
                // The copy is trimmed to stream.Length because MemoryStream.GetBuffer returns the
                // whole internal array, which can be longer than the data written.
                byte[] buf = new byte[stream.Length];
                Array.Copy(stream.GetBuffer(), buf, buf.Length);
                return buf;
            }

            /// <summary>
            /// Returns null when the stored checksum does not match one recomputed over the
            /// received payload; Peer.Process skips null entries in its packet queue.
            /// </summary>
            public static Packet RecoverPacket(byte[] buf)
            {
                Packet p = new Packet();

                System.IO.MemoryStream stream = new System.IO.MemoryStream(buf);
                ZipUtil zip = new ZipUtil_Stream(stream);
                p.TransactionID = zip.ReadUInt();
                p.TotalPackets = zip.ReadInt();
                p.PacketIndex = zip.ReadInt();
                p.Checksum = zip.ReadUInt();
                p.Buffer = zip.ReadBuffer();

                zip.Close();

                if (Packet.GenerateChecksum(p.Buffer) != p.Checksum)
                {
                    Log.Warning("Packet checksum mismatched");
                    return null;
                }

                return p;
            }
        }

        /// <summary>
        /// The numeric value of each member is written as a single byte by Msg.ToBuffer and decoded
        /// by Construct, so reordering or inserting members changes the wire values, and values
        /// above 255 would not fit.
        /// </summary>
        public enum MessageID
        {
            LoadLevel,
            Join,
            PeerList,
            Syscall,
            CreateThing,
            SyncPlayer,
            SyncThingPos,
            COGMessage,
        }

        /// <summary>
        /// Base of every network message; Origin is the peer the message is attributed to, and
        /// Process applies the message's effect to the local game state.
        /// </summary>
        public abstract class Msg
        {
            public readonly Peer Origin;
            public abstract MessageID ID { get; }
            public abstract void Process(double dt, double truedt);

            public abstract void SerializeTo(ZipUtil zip);
            public abstract void SerializeFrom(ZipUtil zip);

            public Msg(Peer _Origin)
            {
                Origin = _Origin;
            }

            /// <summary>
            /// Splits ToBuffer output into chunks of at most 1408 bytes (1500 minus 92), all tagged
            /// with one random transaction id. A 3000-byte message becomes chunks of 1408, 1408 and
            /// 184 with indexes 0, 1 and 2. TotalPackets is filled in afterwards because the count
            /// is only known once the loop ends. An empty buffer yields no packets.
            /// </summary>
            public Packet[] GeneratePackets()
            {
                byte[] msgbuf = ToBuffer();
                List<Packet> packets = new List<Packet>();
                // Random.Next returns a non-negative int, so after the cast ids fall in the lower
                // half of the uint range.
                uint transactionId = (uint)Program.random.Next();

                int offset = 0;
                while (offset < msgbuf.Length)
                {
                    int size = Math.Min(msgbuf.Length - offset, 1500/*max UDP packet size*/ - 92/*packet headers*/);
                    Packet p = new Packet();
                    p.TransactionID = transactionId;
                    p.PacketIndex = packets.Count;
                    p.Buffer = new byte[size];
                    Array.Copy(msgbuf, offset, p.Buffer, 0, size);
                    p.Checksum = Net.Packet.GenerateChecksum(p.Buffer);
                    packets.Add(p);
                    offset += size;
                }
                foreach (Packet p in packets)
                {
                    p.TotalPackets = packets.Count;
                }

                return packets.ToArray();
            }
            
            public byte[] ToBuffer()
            {
                System.IO.MemoryStream memstream = new System.IO.MemoryStream();
                ZipUtil zip = new ZipUtil_Stream(memstream);
                // The type tag goes first so FromBuffer can pick the subclass before reading the
                // subclass fields.
                zip.WriteByte((byte)ID);
                SerializeTo(zip);
                zip.Close();
                // Trimmed to the written length for the same reason as in GeneratePacketBuffer.
                byte[] buf = new byte[memstream.Length];
                Array.Copy(memstream.GetBuffer(), buf, memstream.Length);
                return buf;
            }

            /// <summary>
            /// Reads the one-byte tag, builds an empty message of that type, then lets it read its
            /// own fields; an unknown tag returns null and the caller drops the message.
            /// </summary>
            public static Msg FromBuffer(Peer origin, byte[] buf)
            {
                ZipUtil zip = new ZipUtil_Stream(new System.IO.MemoryStream(buf));
                Msg msg = Construct((MessageID)zip.ReadByte(), origin);
                if (msg == null)
                {
                    return null;
                }
                msg.SerializeFrom(zip);
                return msg;
            }

            /// <summary>
            /// Every MessageID needs a case here; an id without one falls to default, and messages
            /// carrying it are silently discarded on receipt.
            /// </summary>
            public static Msg Construct(MessageID id, Peer origin)
            {
                switch (id)
                {
                    case MessageID.LoadLevel: { return new MsgLoadLevel(origin); }
                    case MessageID.Join: { return new MsgJoin(origin); }
                    case MessageID.PeerList: { return new MsgPeerList(origin); }
                    case MessageID.Syscall: { return new MsgSyscall(origin); }
                    case MessageID.CreateThing: { return new MsgCreateThing(origin); }
                    case MessageID.SyncPlayer: { return new MsgSyncPlayer(origin); }
                    case MessageID.SyncThingPos: { return new MsgSyncThingPos(origin); }
                    case MessageID.COGMessage: { return new MsgCOGMessage(origin); }
                    default: { return null; }
                }
            }
        }

        /// <summary>
        /// Asks the receiver to load a level from a GOB archive and a JKL file within it.
        /// </summary>
        public class MsgLoadLevel : Msg
        {
            public string GOB = string.Empty;
            public string JKLFile = string.Empty;
            public Episode.EpisodeType EpisodeType = Episode.EpisodeType.JediTraining;

            public override MessageID ID { get { return MessageID.LoadLevel; } }

            public MsgLoadLevel(Peer _Origin) : base(_Origin)
            {
            }

            public MsgLoadLevel(Peer _Origin, string _GOB, string _JKLFile, Episode.EpisodeType _EpisodeType) : base(_Origin)
            {
                GOB = _GOB;
                JKLFile = _JKLFile;
                EpisodeType = _EpisodeType;
            }

            /// <summary>
            /// The existing world renderer is shut down before the new level is loaded, so loading
            /// starts without the old renderer still active.
            /// </summary>
            public override void Process(double dt, double truedt)
            {
                if (Game.WorldRenderer != null)
                {
                    Game.WorldRenderer.Shutdown();
                }
                Log.Info("Net.MsgLoadLevel gob " + GOB);
                GOB gob = Resource.GetGOB(GOB, true, "Net.MsgLoadLevel");
                Program.MainForm.LoadLevel(gob, JKLFile, EpisodeType);
            }

            /// <summary>
            /// The field order must match SerializeFrom exactly; the episode type travels as its
            /// int value.
            /// </summary>
            public override void SerializeTo(ZipUtil zip)
            {
                zip.WriteString(GOB);
                zip.WriteString(JKLFile);
                zip.WriteInt((int)EpisodeType);
            }

            public override void SerializeFrom(ZipUtil zip)
            {
                GOB = zip.ReadString();
                JKLFile = zip.ReadString();
                EpisodeType = (Episode.EpisodeType)zip.ReadInt();
            }
        }

        /// <summary>
        /// When processed, answers by sending the current peer list to every peer except the local
        /// one.
        /// </summary>
        public class MsgJoin : Msg
        {
            public string PlayerName = string.Empty;

            public override MessageID ID { get { return MessageID.Join; } }

            public MsgJoin(Peer _Origin) : base(_Origin)
            {
            }

            public MsgJoin(Peer _Origin, string _PlayerName) : base(_Origin)
            {
                PlayerName = _PlayerName;
            }

            public override void Process(double dt, double truedt)
            {
                // The list is built from Net.Peers as it stands when the join is handled, with the
                // local peer as origin.
                Msg msgpeerlist = new MsgPeerList(Net.LocalPeer, Net.Peers.ToArray());
                foreach (Peer peer in Net.Peers)
                {
                    if (peer.IsUs == false)
                    {
                        peer.Send(msgpeerlist);
                    }
                }
            }

            public override void SerializeTo(ZipUtil zip)
            {
                zip.WriteString(PlayerName);
            }

            public override void SerializeFrom(ZipUtil zip)
            {
                PlayerName = zip.ReadString();
            }
        }

        /// <summary>
        /// Carries the player thing of each peer as a level-wide unique id, since thing indexes can
        /// differ between machines.
        /// </summary>
        public class MsgPeerList : Msg
        {
            public class PeerEntry
            {
                /// <summary>
                /// Unique id of the peer's player thing, or -1 when it could not be resolved.
                /// </summary>
                public int PlayerThingUniqueId;
            }

            public List<PeerEntry> Peers = new List<PeerEntry>();

            public override MessageID ID { get { return MessageID.PeerList; } }

            public MsgPeerList(Peer _Origin) : base(_Origin)
            {
            }

            /// <summary>
            /// Converts each peer's PlayerThingId (a thing index) into that thing's UniqueID; it
            /// stays -1 when there is no level or no thing at that index. Entries keep the order of
            /// the peers array.
            /// </summary>
            public MsgPeerList(Peer _Origin, Peer[] peers) : base(_Origin)
            {
                foreach (Peer peer in peers)
                {
                    PeerEntry pe = new PeerEntry();
                    pe.PlayerThingUniqueId = -1;
                    if (Game.Level != null)
                    {
                        Thing t = Game.Level.GetThingByIndex(peer.PlayerThingId);
                        if (t != null)
                        {
                            pe.PlayerThingUniqueId = t.UniqueID;
                        }
                    }
                    Peers.Add(pe);
                }
            }

            /// <summary>
            /// Rebuilds Net.Peers from the entries, keeping their order. Each entry becomes a fresh
            /// remote Peer whose thing index is resolved from the unique id. The entry whose thing
            /// is the local player is replaced by the existing local Peer object, so its IsUs flag
            /// and queues survive. For entries [7, 9] where unique id 9 is the local player, the
            /// list becomes [new peer, local peer].
            /// </summary>
            public override void Process(double dt, double truedt)
            {
                // Taken before Clear, because LocalPeer searches Net.Peers and would find nothing
                // afterwards.
                Peer localpeer = Net.LocalPeer;
                Net.Peers.Clear();
                foreach (PeerEntry pe in Peers)
                {
                    Peer peer = new Peer();
                    peer.IsUs = false;
                    peer.PlayerThingId = -1;
                    if (Game.Level != null)
                    {
                        Thing t = Game.Level.GetThingByUniqueID(pe.PlayerThingUniqueId);
                        if (t != null)
                        {
                            peer.PlayerThingId = t.ID;
                        }
                    }
                    if (localpeer != null && peer.PlayerThingId != -1 && Game.LocalPlayer != null && peer.PlayerThingId == Game.LocalPlayer.ID)
                    {
                        peer = localpeer;
                    }
                    Net.Peers.Add(peer);
                }
                // If no entry matched the local player, the local peer is appended at the end so
                // it stays in the list; it can then never be the host unless the list was empty.
                if (localpeer != null && !Net.Peers.Contains(localpeer))
                {
                    Net.Peers.Add(localpeer);
                }
            }

            /// <summary>
            /// Writes the entry count followed by one int per entry; SerializeFrom reads the same
            /// layout and appends to the existing list.
            /// </summary>
            public override void SerializeTo(ZipUtil zip)
            {
                zip.WriteInt(Peers.Count);
                for (int i = 0; i < Peers.Count; i++)
                {
                    PeerEntry pe = Peers[i];
                    zip.WriteInt(pe.PlayerThingUniqueId);
                }
            }

            public override void SerializeFrom(ZipUtil zip)
            {
                int cnt = zip.ReadInt();
                for (int i = 0; i < cnt; i++)
                {
                    PeerEntry pe = new PeerEntry();
                    pe.PlayerThingUniqueId = zip.ReadInt();
                    Peers.Add(pe);
                }
            }
        }

        /// <summary>
        /// Sends a COG syscall by name with its arguments as text, to be executed on the receiving
        /// side.
        /// </summary>
        public class MsgSyscall : Msg
        {
            public COG.SyscallStruct Syscall;

            public override MessageID ID { get { return MessageID.Syscall; } }

            public MsgSyscall(Peer _Origin) : base(_Origin)
            {
            }

            public MsgSyscall(Peer _Origin, COG.SyscallStruct _Syscall) : base(_Origin)
            {
                Syscall = _Syscall;
            }

            public override void SerializeTo(ZipUtil zip)
            {
                // A null syscall is encoded as an empty name, and SerializeFrom turns an empty or
                // null name back into null, so a syscall with an empty name also arrives as null.
                if (Syscall == null)
                {
                    zip.WriteString(String.Empty);
                }
                else
                {
                    zip.WriteString(Syscall.syscall);
                    zip.WriteInt(Syscall.args.Length);
                    foreach (Flex f in Syscall.args)
                    {
                        // Arguments travel only as their Text form; the receiver parses them again
                        // with NativeType.Auto, so their native type is inferred anew from the
                        // text.
                        zip.WriteString(f.Text);
                    }
                }
            }

            public override void SerializeFrom(ZipUtil zip)
            {
                string syscall = zip.ReadString();
                if (String.IsNullOrEmpty(syscall))
                {
                    Syscall = null;
                    return;
                }
                // The received syscall has no expression attached; only the name and the argument
                // list are restored.
                Syscall = new COG.SyscallStruct(null);
                Syscall.syscall = syscall;
                Syscall.expression = null;
                int argc = zip.ReadInt();
                List<Flex> args = new List<Flex>();
                for (int i = 0; i < argc; i++)
                {
                    args.Add(Flex.From(zip.ReadString(), Flex.NativeType.Auto));
                }
                Syscall.args = args.ToArray();
            }

            /// <summary>
            /// A null syscall is logged and ignored rather than executed.
            /// </summary>
            public override void Process(double dt, double truedt)
            {
                if (Syscall == null)
                {
                    Log.Warning("Null syscall net msg");
                    return;
                }
                Log.Info(Syscall.ToString());
                COG.ExecuteSysCallFromNetworkMessage(Syscall);
            }
        }

        /// <summary>
        /// Delivers a COG message to the COG at position CogID in the current level's COG list.
        /// </summary>
        public class MsgCOGMessage : Msg
        {
            public int CogID;
            public COG.MessageStruct MessageStruct;

            public override MessageID ID { get { return MessageID.COGMessage; } }

            public MsgCOGMessage(Peer _Origin) : base(_Origin)
            {
            }

            public MsgCOGMessage(Peer _Origin, int _CogID, COG.MessageStruct _MessageStruct) : base(_Origin)
            {
                CogID = _CogID;
                MessageStruct = _MessageStruct;
            }

            public override void SerializeTo(ZipUtil zip)
            {
                zip.WriteInt(CogID);
                MessageStruct.SerializeTo(zip);
            }

            public override void SerializeFrom(ZipUtil zip)
            {
                CogID = zip.ReadInt();
                MessageStruct = COG.MessageStruct.SerializeFrom(zip);
            }

            /// <summary>
            /// Ignored when no level is loaded or CogID is outside 0 to COGs.Count - 1, so an index
            /// from a level with a different COG list is dropped instead of throwing.
            /// </summary>
            public override void Process(double dt, double truedt)
            {
                if (Game.Level == null)
                {
                    return;
                }
                if (CogID < 0 || CogID >= Game.Level.COGs.Count)
                {
                    return;
                }
                Game.Level.COGs[CogID]._Message(MessageStruct, false);
            }
        }

        /// <summary>
        /// Asks the receiver to create a thing from a template at a given sector, position and
        /// orientation, optionally as the sender's player thing.
        /// </summary>
        public class MsgCreateThing : Msg
        {
            public override MessageID ID { get { return MessageID.CreateThing; } }

            public bool IsPlayer;
            
            public string TemplateName;
            public int SectorId;
            public Vec3 Position;
            public Orient Orientation;
            public int ThingUniqueId;

            public MsgCreateThing(Peer _Origin) : base(_Origin)
            {
            }

            /// <summary>
            /// Copies the placement and the unique id from an existing thing; the receiver creates
            /// its own thing and only compares unique ids.
            /// </summary>
            public MsgCreateThing(Peer _Origin, bool isPlayer, Thing thing) : base(_Origin)
            {
                IsPlayer = isPlayer;
                TemplateName = thing.TemplateName;
                SectorId = thing.SectorId;
                Position = thing.Position;
                Orientation = thing.Orientation;
                ThingUniqueId = thing.UniqueID;
            }

            public override void SerializeTo(ZipUtil zip)
            {
                zip.WriteBool(IsPlayer);
                zip.WriteString(TemplateName);
                zip.WriteInt(SectorId);
                zip.WriteVec3Float(Position);
                zip.WriteOrientFloat(Orientation);
                zip.WriteInt(ThingUniqueId);
            }

            public override void SerializeFrom(ZipUtil zip)
            {
                IsPlayer = zip.ReadBool();
                TemplateName = zip.ReadString();
                SectorId = zip.ReadInt();
                Position = zip.ReadVec3Float();
                Orientation = zip.ReadOrientFloat();
                ThingUniqueId = zip.ReadInt();
            }

            public override void Process(double dt, double truedt)
            {
                JKL level = Game.Level;
                List<Thing> things = level._Things;

                JK.GetTemplate(TemplateName);
                Thing thing = Thing.Create(null, level, SectorId, Position, Orientation, TemplateName, Game.Renderer, true, true, IsPlayer);
                // Recording the new thing's index on the origin peer lets later MsgSyncPlayer
                // messages from that peer find the thing to update.
                if (IsPlayer)
                {
                    Log.Info("Storing " + TemplateName + " thing " + thing.ID + " as origin peer's walkplayer");
                    Origin.PlayerThingId = thing.ID;
                }

                // A mismatch is only logged, so the thing still exists, but MsgSyncThingPos
                // messages that look up the sender's unique id may reach a different thing or
                // none.
                if (thing.UniqueID != ThingUniqueId)
                {
                    Log.Warning("Network created unique thing IDs don't match");
                }

                thing.Created();
                Log.Info("Net create thing " + thing.ID);
            }
        }

        /// <summary>
        /// Carries the full serialized state of a player thing as an opaque byte buffer.
        /// </summary>
        public class MsgSyncPlayer : Msg
        {
            public byte[] Buffer;

            public override MessageID ID { get { return MessageID.SyncPlayer; } }

            public MsgSyncPlayer(Peer _Origin) : base(_Origin)
            {
            }

            public override void SerializeTo(ZipUtil zip)
            {
                zip.WriteBuffer(Buffer);
            }

            public override void SerializeFrom(ZipUtil zip)
            {
                Buffer = zip.ReadBuffer();
            }

            /// <summary>
            /// Serializes the player thing into memory, then trims the copy to the written length
            /// because GetBuffer can return a longer array.
            /// </summary>
            public MsgSyncPlayer(Peer _Origin, Thing playerThing) : base(_Origin)
            {
                System.IO.MemoryStream memstream = new System.IO.MemoryStream();
                ZipUtil zip = new ZipUtil_Stream(memstream);
                playerThing._SerializeTo(zip, false);
                zip.Close();

                Buffer = new byte[memstream.Length];
                Array.Copy(memstream.GetBuffer(), Buffer, memstream.Length);
            }

            /// <summary>
            /// Applies the buffer to the thing at the origin peer's PlayerThingId; nothing happens
            /// when there is no level or when no thing exists at that index.
            /// </summary>
            public override void Process(double dt, double truedt)
            {
                JKL level = Game.Level;
                if (level == null)
                {
                    return;
                }
                Thing thing = level.GetThingByIndex(Origin.PlayerThingId);
                if (thing != null)
                {
                    System.IO.MemoryStream memstream = new System.IO.MemoryStream(Buffer);
                    ZipUtil zip = new ZipUtil_Stream(memstream);
                    thing._SerializeFrom(zip, false);
                    zip.Close();
                }
            }
        }

        /// <summary>
        /// Moves a thing, found by its unique id, to a new position on the receiver.
        /// </summary>
        public class MsgSyncThingPos : Msg
        {
            public int ThingUniqueID;
            public Vec3 Position;

            public override MessageID ID { get { return MessageID.SyncThingPos; } }
            
            public MsgSyncThingPos(Peer _Origin) : base(_Origin)
            {
            }

            public override void SerializeTo(ZipUtil zip)
            {
                zip.WriteInt(ThingUniqueID);
                zip.WriteVec3Float(Position);
            }

            public override void SerializeFrom(ZipUtil zip)
            {
                ThingUniqueID = zip.ReadInt();
                Position = zip.ReadVec3Float();
            }
            
            /// <summary>
            /// A null thing is encoded as unique id -1 at the zero vector.
            /// </summary>
            public MsgSyncThingPos(Peer _Origin, Thing thing) : base(_Origin)
            {
                if (thing == null)
                {
                    ThingUniqueID = -1;
                    Position = Vec3.Zero;
                    return;
                }
                ThingUniqueID = thing.UniqueID;
                Position = thing.Position;
            }

            /// <summary>
            /// The move is done with Teleport, and an id with no matching thing is ignored.
            /// </summary>
            public override void Process(double dt, double truedt)
            {
                JKL level = Game.Level;
                if (level == null)
                {
                    return;
                }
                Thing thing = level.GetThingByUniqueID(ThingUniqueID);
                if (thing != null)
                {
                    thing.Teleport(Position);
                }
            }
        }

        /// <summary>
        /// One participant in the session; IsUs marks the local machine, and PlayerThingId is an
        /// index into the level's things, with -1 meaning none.
        /// </summary>
        public class Peer
        {
            public bool IsUs;
            public Game.Team Team;

            public int PlayerThingId = -1;

            /// <summary>
            /// Filled by Send for the local peer and by packet reassembly, and emptied at the end
            /// of each Process call.
            /// </summary>
            public List<Msg> IncomingMessagesQueue = new List<Msg>();
            public List<Packet> IncomingPacketsQueue = new List<Packet>();
            /// <summary>
            /// Partially received messages keyed by transaction id; each list holds at least one
            /// packet and at most one packet per index, and is removed once complete.
            /// </summary>
            private Dictionary<uint, List<Packet>> IncomingPacketsMap = new Dictionary<uint, List<Packet>>();

            /// <summary>
            /// Runs in three stages: move queued packets into the per-transaction map, reassemble
            /// every transaction that has all its fragments into a Msg, then run all queued
            /// messages. Fragments of an incomplete message stay in the map across calls until the
            /// rest arrive.
            /// </summary>
            public void Process(double dt, double truedt)
            {
                // Reconstruct all packets into Packet classes to begin with
                Packet[] packets = IncomingPacketsQueue.ToArray();
                // The queue is copied and cleared before the loop, so packets queued during this
                // pass wait for the next call.
                IncomingPacketsQueue.Clear();
                foreach (Packet p in packets)
                {
                    if (p == null)
                    {
                        Log.Info("lol NET hax????");
                        continue;
                    }

                    // Rejects fragments whose index cannot fall in 0 to TotalPackets - 1 or that
                    // carry no payload, since reassembly relies on both.
                    if (p.TotalPackets <= 0 || p.PacketIndex < 0 || p.PacketIndex >= p.TotalPackets || p.Buffer == null)
                    {
                        Log.Warning("Packet index out of range");
                        continue;
                    }

                    List<Packet> l;

                    if (IncomingPacketsMap.ContainsKey(p.TransactionID) == false)
                    {
                        l = new List<Packet>();
                        IncomingPacketsMap[p.TransactionID] = l;
                    }
                    else
                    {
                        l = IncomingPacketsMap[p.TransactionID];
                    }

                    // The first stored fragment fixes the fragment count for the whole
                    // transaction; a fragment that disagrees is dropped.
                    if (l.Count > 0 && l[0].TotalPackets != p.TotalPackets)
                    {
                        Log.Warning("Packet count mismatched");
                        continue;
                    }

                    // replace if we already received same packet
                    foreach (Packet px in l)
                    {
                        // Dropping the older copy keeps each index at most once, so the list count
                        // equals the number of distinct indexes received. The break is required
                        // because removing from a list while iterating it with foreach throws.
                        if (px.PacketIndex == p.PacketIndex)
                        {
                            l.Remove(px);
                            break;
                        }
                    }

                    l.Add(p);
                }

                if (IncomingPacketsMap.Count > 0)
                {
                    // Go through packets and see if we have all of them already in the buffer
                    uint[] transactionIdList = new uint[IncomingPacketsMap.Keys.Count];
                    // The keys are copied first because completed transactions are removed from
                    // the dictionary inside the loop, and removing while enumerating Keys would
                    // throw.
                    IncomingPacketsMap.Keys.CopyTo(transactionIdList, 0);
                    foreach (uint transactionid in transactionIdList)
                    {
                        List<Packet> l = IncomingPacketsMap[transactionid];
                        // Since the indexes are distinct and all lie within the valid range, a
                        // count of TotalPackets means every fragment is present.
                        if (l.Count < l[0].TotalPackets)
                        {
                            continue;
                        }

                        IncomingPacketsMap.Remove(transactionid);

                        // Got all packets to reconstruct a message!
                        int totalsize = 0;
                        foreach (Packet p in l)
                        {
                            totalsize += p.Buffer.Length;
                        }
                        byte[] buf = new byte[totalsize];

                        int offset = 0;
                        // Copies fragments in index order rather than arrival order. If fragments
                        // arrived as 2, 0, 1, the bytes are still joined as 0, 1, 2.
                        for (int i = 0; i < l[0].TotalPackets; i++)
                        {
                            foreach (Packet p in l)
                            {
                                if (p.PacketIndex == i)
                                {
                                    Array.Copy(p.Buffer, 0, buf, offset, p.Buffer.Length);
                                    offset += p.Buffer.Length;
                                    break;
                                }
                            }
                        }

                        // This peer becomes the Origin of the rebuilt message, which is how
                        // MsgCreateThing and MsgSyncPlayer know which peer's player thing to use.
                        Msg m = Msg.FromBuffer(this, buf);
                        if (m != null)
                        {
                            IncomingMessagesQueue.Add(m);
                        }
                    }
                }

                // Copied and cleared before running, so a message that sends to the local peer
                // during Process adds to a fresh list that runs on the next call, and the loop is
                // not disturbed.
                Msg[] msgs = IncomingMessagesQueue.ToArray();
                IncomingMessagesQueue.Clear();
                foreach (Msg m in msgs)
                {
                    m.Process(dt, truedt);
                }
            }

            public void Send(Msg msg)
            {
                // A message sent to the local peer is only queued here; it takes effect when this
                // peer's Process runs.
                if (IsUs)
                {
                    IncomingMessagesQueue.Add(msg);
                }
                return;
            }
        }

        /// <summary>
        /// The first peer flagged IsUs, or null when there is none, for example before Initialize
        /// or after Shutdown.
        /// </summary>
        public static Peer LocalPeer
        {
            get
            {
                foreach (Peer peer in Peers)
                {
                    if (peer.IsUs)
                    {
                        return peer;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The peer at index 0, or null for an empty list; after Initialize this is the local peer.
        /// </summary>
        public static Peer HostPeer
        {
            get
            {
                if (Peers.Count == 0)
                {
                    return null;
                }
                return Peers[0];
            }
        }

        /// <summary>
        /// Clears any earlier peers first, so calling it again leaves exactly one peer: the local
        /// one, with no player thing.
        /// </summary>
        public static void Initialize()
        {
            Shutdown();

            Peer p = new Peer();
            p.IsUs = true;
            p.PlayerThingId = -1;
            Peers.Add(p);
        }

        public static void Shutdown()
        {
            Peers.Clear();
        }

        private static long lastTimestamp = 0L;

        /// <summary>
        /// Does nothing while a world renderer exists and is initialized. The first call only
        /// records a timestamp. Each later call measures the time since the previous one and passes
        /// it on with dt capped at 0.05: a gap of 0.2 gives dt 0.05 and truedt 0.2.
        /// </summary>
        public static void Process()
        {
            if (Game.WorldRenderer != null)
            {
                if (Game.WorldRenderer.Initialized == true)
                {
                    return;
                }
            }

            if (lastTimestamp == 0L)
            {
                lastTimestamp = PerfTimer.Timestamp;
                return;
            }

            long timestamp = PerfTimer.Timestamp;
            double truedt = PerfTimer.TimeBetween(lastTimestamp, timestamp);
            double dt;
            if (truedt > 0.05) { dt = 0.05; } else { dt = truedt; }
            lastTimestamp = timestamp;

            Process(dt, truedt);
        }

        /// <summary>
        /// Peers are processed from a copy because a MsgPeerList handled inside a peer's Process
        /// replaces the contents of Peers.
        /// </summary>
        public static void Process(double dt, double truedt)
        {
            Peer[] peerlist = Peers.ToArray();
            foreach (Peer peer in peerlist)
            {
                peer.Process(dt, truedt);
            }

            Dictionary<Peer, Msg> per_peer_msgs = new Dictionary<Peer, Msg>();
            // Construct per peer msgs

            Thing playerthing = Game.Level != null ? Game.LocalPlayer : null;
            if (playerthing != null)
            {
                Net.Msg msgsyncplayerthing = new Net.MsgSyncPlayer(Net.LocalPeer, playerthing);
                foreach (Peer peer in Peers)
                {
                    if (peer.IsUs == false)
                    {
                        peer.Send(msgsyncplayerthing);
                    }
                }
            }
        }

        /// <summary>
        /// With includingSelf left at true, the local peer also receives the message and handles it
        /// in its next Process call.
        /// </summary>
        public static void Broadcast(Msg msg, bool includingSelf = true)
        {
            foreach (Peer peer in Peers)
            {
                if ((includingSelf == false) && (peer.IsUs))
                {
                    continue;
                }
                peer.Send(msg);
            }
        }
    } //end Net
}
