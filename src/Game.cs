using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvilio
{
    using System.IO;

    /// <summary> Main game class that hosts all game functionality. </summary>
    public static class Game
    {
        /// <summary> Game type, singleplayer by default. </summary>
        public static Episode.EpisodeType GameType = Episode.EpisodeType.Singleplayer;

        public static bool IsMultiplayer { get { return GameType != Episode.EpisodeType.Singleplayer; } }

        /// <summary> Autopickup setting from controls window, replaces the version stored in VBIN files. </summary>
        public static AutoPickupFlag AutoPickup
        {
            get
            {
                // Without a player config, plain autopickup is used, as are autoswitch,
                // autoreload, medium difficulty and saber cam below. In multiplayer, the separate
                // multiplayer settings are read.
                if (JK.ActivePlayerConfig == null) return AutoPickupFlag.AutoPickup;
                return IsMultiplayer ? JK.ActivePlayerConfig.MultiAutoPickup : JK.ActivePlayerConfig.AutoPickup;
            }
        }

        /// <summary> Autoswitch setting from controls window, replaces the version stored in VBIN files. </summary>
        public static AutoSwitchFlag AutoSwitch
        {
            get
            {
                if (JK.ActivePlayerConfig == null) return AutoSwitchFlag.AutoSwitch;
                return IsMultiplayer ? JK.ActivePlayerConfig.MultiAutoSwitch : JK.ActivePlayerConfig.AutoSwitch;
            }
        }

        /// <summary> Autoreload setting from controls window, replaces the version stored in VBIN files. </summary>
        public static AutoReloadFlag AutoReload
        {
            get
            {
                if (JK.ActivePlayerConfig == null) return AutoReloadFlag.AutoReload;
                return IsMultiplayer ? JK.ActivePlayerConfig.MultiAutoReload : JK.ActivePlayerConfig.AutoReload;
            }
        }

        public static DifficultyType Difficulty
        {
            get
            {
                if (JK.ActivePlayerConfig == null) return DifficultyType.Medium;
                return JK.ActivePlayerConfig.Difficulty;
            }
        }

        public static bool AlwaysRun
        {
            get
            {
                // Always on; no config is read.
                return true;
            }
        }

        public static bool SaberCam
        {
            get
            {
                if (JK.ActivePlayerConfig == null) return true;
                else
                {
                    return JK.ActivePlayerConfig.SaberCam;
                }
            }
        }


        public static JKL Level
        {
            get
            {
                // Precedence runs loading override, then simulation override, then the renderer's
                // level. Returns null only when all three are absent.
                JKL jkl = LoadingOverrideJKL;
                if (jkl == null) jkl = SimulationOverrideJKL;
                if (jkl == null)
                {
                    var world = WorldRenderer;
                    if (world == null) return null;
                    jkl = world.jkl;
                }
                return jkl;
            }
        }

        /// <summary> This JKL is used for simulation. Typically this Level, but may be a recorded level for playback. </summary>
        public static JKL SimulationOverrideJKL = null;

        /// <summary> This JKL will be displayed by the various game views. For dual view, this will often be derived from a VBIN instead of a JKL. </summary>
        public static JKL LoadingOverrideJKL = null;

        public static string PlayerName = "SMITHPLAYER";
        public static string PlayerModel = "ky.3do";
        public static string PlayerSoundClass = "ky.snd";
        public static string PlayerSaber0side = "dark.mat";
        public static string PlayerSaber1tip = "dark.mat";
      

        /// <summary>
        /// thingIndex -1 marks a slot with no thing bound to it.
        /// </summary>
        public class PLAYERSLOT
        {
            public bool HasData = false;
            public bool IsConnected = false;

            public int thingIndex = -1;
        }

        /// <summary>
        /// Starts empty, so slot lookups return null until slots are set up.
        /// </summary>
        public static PLAYERSLOT[] PlayerSlots = new PLAYERSLOT[0];
        /// <summary>
        /// -1 means no local slot. Any out-of-range value also yields a null LocalPlayerSlot.
        /// </summary>
        public static int LocalSlotIndex = -1;

        public static bool SillyStuff = true;

        public static void SendTrigger(COG.MessageStruct ms)
        {
            // Collects the COGs that already got this trigger, so a COG captured by a thing or
            // held in inventory is not queued a second time. Each receiver gets its own clone of
            // the message.
            List<COG> uniqueCOGsFound = new List<COG>();

            // send to autoexec separately
            if (Program.MainForm.autoexec != null)
            {
                var ex = Program.MainForm.autoexec;
                if (ex.HasMessage("trigger"))
                {
                    var trigger = ms.Clone();

                    ex.Triggers.Add(trigger);
                    uniqueCOGsFound.Add(ex);
                }
            }

            // send to local cogs second
            foreach (var cog in Game.Level.COGs)
            {
                if (cog.HasMessage("trigger"))
                {
                    var trigger = ms.Clone();

                    cog.Triggers.Add(trigger);
                    uniqueCOGsFound.Add(cog);
                }
            }

            foreach (var t in Game.Level.Things)
            {
                // Disabled or destroyed things pass nothing on, including their players' inventory
                // COGs.
                if (t.Disabled || t.Destroyed) continue;

                // Iterates over a copy, so the captured list can be changed while triggers are
                // queued.
                foreach (var cog in t.CapturedCOGs.ToArray())
                {
                    if (cog == null) continue;
                    if (!cog.HasMessage("trigger")) continue;
                    // COGs found in this pass are added to the found list, so a COG captured
                    // by several things is queued once.
                    if (uniqueCOGsFound.Contains(cog)) continue;
                    var trigger = ms.Clone();
                    Log.Info("Adding NEW THING trigger  to cog ID " + cog.ID.ToString());
                    cog.Triggers.Add(trigger);
                    uniqueCOGsFound.Add(cog);
                }

                // do the same for COGs in Inventory

                var p = t as Player;
                if (p != null)
                {
                    foreach (var bin in p.Inventory)
                    {
                        var inv = bin.COG;
                        if (inv != null)
                        {
                            if (inv.HasMessage("trigger") && !uniqueCOGsFound.Contains(inv))
                            {
                                var trigger = ms.Clone();
                                Log.Info("Adding NEW INV trigger  to cog ID " + inv.ID.ToString());

                                inv.Triggers.Add(trigger);
                                uniqueCOGsFound.Add(inv);
                            }
                        }
                    }
                }
            }
        }

        /// <summary> Searches for a slot that matches index. </summary>
        /// <param name="index"></param>
        public static PLAYERSLOT FindPlayerSlotFromThing(int index, bool mustBeConnected = true)
        {
            // Returns the first match in slot order. With mustBeConnected false, slots without
            // data still match by thingIndex, including the default -1.
            foreach (var slot in PlayerSlots)
            {
                if (mustBeConnected)
                {
                    if (!slot.HasData || !slot.IsConnected) continue;
                }

                if (slot.thingIndex == index)
                {
                    return slot;
                }
            }
            return null;
        }

        /// <summary> Searches for a slot that matches index. </summary>
        /// <param name="slotIndex"></param>
        public static PLAYERSLOT FindPlayerSlotFromIndex(int slotIndex, bool mustBeConnected)
        {
            // Out-of-range indices return null instead of throwing.
            if (slotIndex < 0) return null;
            if (slotIndex >= PlayerSlots.Length) return null;

            var slot = PlayerSlots[slotIndex];

            if (mustBeConnected)
            {
                // A slot counts as connected only if it has data and its connection flag is set.
                if (!slot.HasData || !slot.IsConnected) return null;
            }

            return slot;
        }

        /// <summary> Returns Game.PlayerSlots[Game.LocalSlotIndex] object or null. </summary>
        public static PLAYERSLOT LocalPlayerSlot
        {
            get
            {
                if (LocalSlotIndex < 0) return null;
                if (LocalSlotIndex >= PlayerSlots.Length) return null;

                return PlayerSlots[LocalSlotIndex];
            }
        }

        /// <summary> Returns Game.Level.GetThingByIndex(Game.PlayerSlots[Game.LocalSlotIndex].thingIndex) or null. </summary>
        public static Player LocalPlayer
        {
            get
            {
                if (Level == null) return null;

                var slot = LocalPlayerSlot;
                if (slot == null) return null;

                int index = slot.thingIndex;

                // Yields null when the thing at that index is missing or is not a Player.
                return Level.GetThingByIndex(index) as Player;
            }
        }

        /// <summary> Multiplayer flags that are send in VWSINFO packet. </summary>
        [Flags]
        public enum MultiplayerModeFlag : uint
        {
            /// <summary> Multiplayer team play. </summary>
            TeamPlay = 0x00000001,

            /// <summary> Multiplayer friendly fire is off. </summary>
            NoDamageToTeammates = 0x00000002,

            /// <summary> Multiplayer CTF scoring mode. </summary>
            CTFComputeOwnScore = 0x00000004,

            /// <summary> Multiplayer time limit. </summary>
            TimeLimit = 0x00000008,

            /// <summary> Multiplayer score limit. </summary>
            ScoreLimit = 0x00000010,

            /// <summary> Multiplayer custom skins are disabled. </summary>
            NoCustomCostumes = 0x00000020,

            /// <summary> Multiplayer force all players to be evenly classified into the 4 teams. </summary>
            AutoAssignTeams = 0x00000100,
        }

        /// <summary> Multiplayer team indices. </summary>
        public enum Team
        {
            /// <summary> Default not determined. </summary>
            None = 0,

            /// <summary> Red team index. </summary>
            Red = 0x00000001,

            /// <summary> Yellow team index. </summary>
            Yellow = 0x00000002,

            /// <summary> Blue team index. </summary>
            Blue = 0x00000003,

            /// <summary> Green team index. </summary>
            Green = 0x00000004,
        }

        /// <summary> Autopickup flags as stored in VBIN files. </summary>
        [Flags]
        public enum AutoPickupFlag : uint
        {
            /// <summary> Autopickup. </summary>
            AutoPickup = 0x1,

            /// <summary> No dangerous weapons, i.e. instapick. </summary>
            NoDangerousWeapons = 0x2,

            /// <summary> No weaker weapons, only replace pistol and repeater with better ones. </summary>
            NoWeakerWeapons = 0x4,

            /// <summary> Keep lightsaber, lightsaber is ignored by autopickup. </summary>
            KeepLightsaber = 0x8,
        }

        /// <summary> Autoswitch flags as stored in VBIN files. </summary>
        [Flags]
        public enum AutoSwitchFlag : uint
        {
            /// <summary> Autoswitch. </summary>
            AutoSwitch = 1u,

            /// <summary> No dangerous weapons, i.e. instapick switch. </summary>
            NoDangerousWeapons = 2u,
        }

        /// <summary> Autoreload flags as stored in VBIN files. </summary>
        [Flags]
        public enum AutoReloadFlag : uint
        {
            /// <summary> Autoreload. </summary>
            AutoReload = 1u,

            /// <summary> Keep lightsaber, loading is skipped. </summary>
            KeepLightsaber = 2u,
        }

        /// <summary> Game difficulties as stored in VBIN files. </summary>
        public enum DifficultyType
        {
            /// <summary> Easy. </summary>
            Easy = 0,

            /// <summary> Medium. </summary>
            Medium = 1,

            /// <summary> Hard. </summary>
            Hard = 2,
        }

        class RecordedFrame
        {
            /// <summary>
            /// dt and truedt are stored as passed in and returned unchanged by RestoreFrame.
            /// </summary>
            public double Timestamp,dt,truedt;
            public byte[] Buffer;
        }

        static List<RecordedFrame> RecordedFrames = new List<RecordedFrame>();
        static bool Recording = false;
        public static bool IsAutoPlaying = false;

        public static void RecordFrame(double timestamp, double dt,double truedt)
        {
            var rf = new RecordedFrame();

            rf.Timestamp = timestamp;
            rf.dt = dt;
            rf.truedt = truedt;
            // Each frame holds a full compressed snapshot of the level, so memory grows with every
            // recorded frame. RecordedBytes reports the total.
            rf.Buffer = SerializeTo(true);

            RecordedFrames.Add(rf);
        }

        public static void RestoreFrame(out double timestamp, out double dt,out double truedt)
        {
            // Replays the frame chosen by the main form's recording slider.
            RestoreFrame(Program.MainForm.recordTrackBar.Value,out timestamp, out dt, out truedt);
        }

        public static void RestoreFrame(int frameIndex, out double timestamp, out double dt, out double truedt)
        {
            // With nothing recorded, all outputs are zero and the level state is left untouched.
            if (RecordedFrames.Count == 0)
            {
                timestamp = 0.0;
                dt = 0.0;
                truedt = 0.0;
                return;
            }

            // Clamps the index into the recorded range, so a slider value past either end replays
            // the first or last frame. For example, index 7 with 5 frames restores frame 4, and
            // index -1 restores frame 0.
            var frame = (RecordedFrames[Math.Max(0, Math.Min(RecordedFrames.Count - 1, frameIndex))]);

            SerializeFrom(frame.Buffer, true);

            timestamp = frame.Timestamp;
            dt = frame.dt;
            truedt = frame.truedt;
        }

        public static void StartRecording()
        {
            // Starting a recording discards earlier frames and stops autoplay.
            ClearRecording();
            Recording = true;
        }

        public static void StopRecording()
        {
            Recording = false;
        }

        public static void ClearRecording()
        {
            IsAutoPlaying = false;
            RecordedFrames.Clear();
        }

        public static bool IsRecording
        {
            get
            {
                return Recording;
            }
        }

        public static bool IsPlayingRecording
        {
            get
            {
                // Playback is any state with frames present while not recording, so stopping a
                // recording switches straight into playback mode.
                if (IsRecording) return false;
                if (RecordedFrames.Count <= 0) return false;
                return true;
            }
        }

        public static int NumRecordedFrames
        {
            get
            {
                return RecordedFrames.Count;
            }
        }

        public static UInt64 RecordedBytes
        {
            get
            {
                UInt64 num = 0;
                foreach (var rf in RecordedFrames)
                {
                    num += (UInt64)rf.Buffer.LongLength;
                }
                return num;
            }
        }

        public static double RecordedTime
        {
            get
            {
                // Fewer than two frames give no time span.
                if (RecordedFrames.Count < 2) return 0.0;
                return RecordedFrames[RecordedFrames.Count - 1].Timestamp - RecordedFrames[0].Timestamp;
            }
        }

        public static byte[] SerializeTo(bool frameRecord)
        {
            var ms = new MemoryStream();
            var zip = new ZipUtil_Stream(ms);
            {
                SerializeTo(zip, frameRecord);
            }
            // The zip stream is closed before the length is read, so that everything written is
            // counted in ms.Position. The copy is cut to Position because GetBuffer returns the
            // whole backing array, including unused capacity.
            zip.Close();
            var result = new byte[ms.Position];
            Array.Copy(ms.GetBuffer(), result, ms.Position);

            return result;
        }

        public static void SerializeTo(ZipUtil zip, bool frameRecord)
        {
            // A single false bool stands for "no level", so SerializeFrom can skip the rest.
            if (Game.Level == null)
            {
                zip.WriteBool(false);
                return;
            }
            else
            {
                zip.WriteBool(true);

                Game.Level.SerializeTo(zip, frameRecord);
               
                if(Program.VR)
                {
                if (frameRecord && VRSys.Valid)
                {
                    zip.WriteBool(true);
                    VRSys.SerializeTo(zip);
                }
                else
                {
                    zip.WriteBool(false);
                }
                }
            }
        }

        public static void SerializeFrom(byte[] buf, bool frameRecord)
        {
            var zip = new ZipUtil_Stream(new MemoryStream(buf));
            SerializeFrom(zip, frameRecord);
            zip.Close();
        }

        public static void SerializeFrom(ZipUtil zip, bool frameRecord)
        {
            // The leading bool mirrors the one SerializeTo writes. When it is false, the stream
            // holds nothing more and no state is changed.
            if (zip.ReadBool())
            {
                // Reads into the current Game.Level, so a level must already be loaded with a
                // layout matching the one that wrote the buffer.
                Game.Level.SerializeFrom(zip, frameRecord);

                if (Program.VR)
                {
                if (zip.ReadBool())
                {
                    VRSys.SerializeFrom(zip);
                }
                }
            }
        }

        /// <summary> Accessor for MainForm.worldRenderer1 object or null. </summary>
        public static WorldRenderer WorldRenderer
        {
            get
            {
                if (Program.MainForm == null) return null;
                return Program.MainForm.worldRenderer1;
            }
        }

        /// <summary> Accessor for MainForm.worldRenderer1.renderer object or null. </summary>
        public static Renderer Renderer
        {
            get
            {
                var world = WorldRenderer;
                if (world == null) return null;
                return world.renderer;
            }
        }
    }
}
