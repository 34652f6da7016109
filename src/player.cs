/*
 * Defines the player actor and the settings loaded from a profile folder. Player keeps an
 * InventoryBinSet, and its inventory methods look up a bin and either warn and return a default or
 * read and write that bin. Weapon selection and firing send "selected", "deselected", "activated",
 * "deactivated" and "fire" messages to the COG of the current weapon's bin. ActivateWeapon(rate,
 * mode) sets the shared firing, secondaryfire and firetime fields, which Process reads each frame
 * until DeactivateWeapon clears firing. PlayerConfig reads the first .plr file it finds for
 * general settings and binds, and reads every .mpc file as a multiplayer class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvilio
{
    public class Player : Actor
    {
        public Player(JKL _jkl, int _ID, int _UniqueID) : base(_jkl, _ID, _UniqueID)
        {
        }

        /// <summary>
        /// The clone still receives everything the base copies, but it gets an empty
        /// InventoryBinSet in place of this player's.
        /// </summary>
        protected override void _CloneForSlomo(Thing _r, bool allowPuppet = false)
        {
            base._CloneForSlomo(_r, allowPuppet);
            //don't clone inventory! bad!
            //create new inventory
            ((Player)_r).Inventory = new InventoryBinSet();
        }

        public Player(Thing parent, JKL jkl, int _ID, int _SectorId, Vec3 pos, Orient orient, bool ignoreTemplateOrient, Template t, Renderer r) : base(parent, jkl, _ID, _SectorId, pos, orient, ignoreTemplateOrient, t, r)
        {
            // Each new player starts with its own set built from the level's StandardInventory.
            Inventory = new InventoryBinSet(jkl.StandardInventory);
        }



        /// <summary>
        /// Checked on every read by scanning all network peers for one whose PlayerThingId equals
        /// this thing's ID.
        /// </summary>
        public bool IsActualPlayer
        {
            get
            {
                foreach (var peer in Net.Peers)
                {
                    if (peer.PlayerThingId == this.ID) return true;
                }
                return false;
            }
        }

        public InventoryBinSet Inventory;
        public Model POVModel = null;
        public ModelState POVModelState = null;
        /// <summary>
        /// Keyed by goal number. A goal that has no entry counts as having no flags set.
        /// </summary>
        public Dictionary<int, GoalFlag> goalFlags = new Dictionary<int, GoalFlag>();
        [Flags]
        public enum GoalFlag : UInt32
        {
            Visible = 0x00000001,
            Completed = 0x00000002,
        };

        /// <summary>
        /// ORs flag into the goal's current flags. For example, a goal holding Visible (1) that is
        /// given Completed (2) ends up holding 3.
        /// </summary>
        public void SetGoalFlags(int goal, GoalFlag flag)
        {
            GoalFlag flags = 0x00000000;
            if (goalFlags.ContainsKey(goal)) flags = goalFlags[goal];
            flags |= flag;
            goalFlags[goal] = flags;
        }

        /// <summary>
        /// Clears only the given bits. A goal holding 3 that has Completed cleared ends up holding
        /// Visible (1). A goal that had no entry gets one with value 0.
        /// </summary>
        public void ClearGoalFlags(int goal, GoalFlag flag)
        {
            GoalFlag flags = 0x00000000;
            if (goalFlags.ContainsKey(goal)) flags = goalFlags[goal];
            flags &= ~flag;
            goalFlags[goal] = flags;
        }

        public override void Process(double dt, double truedt)
        {
            base.Process(dt, truedt);
            // In simulation mode only the base Actor processing runs, so inventory, the POV model
            // and auto-fire do not advance.
            if (jkl.Simulation) return;

            Inventory.Process(dt, truedt);

            if (POVModelState != null)
            {
                POVModelState.Process(this, dt, Velocity.Magnitude);
            }

            // firetime counts down by frame time while firing is on. A FireRate of zero or less
            // turns automatic firing off.
            if (firing && FireRate.AsDouble > 0)
            {
                firetime -= dt;
                if (firetime <= 0)
                {
                    // The timer is reset to the full rate and any overshoot is dropped. With rate
                    // 0.25 and dt 0.1, the first frame fires (0 - 0.1 <= 0), and the next shot
                    // comes three frames later (0.25 → 0.15 → 0.05 → -0.05).
                    firetime = FireRate.AsDouble;
                    var bin = Inventory[JK.WeaponToBin(CurrentWeapon)];
                    if (bin == null) return;
                    var cog = bin.COG;
                    if (cog == null) return;
                    // The message parameter is 1 for secondary fire and 0 for primary.
                    cog.Message("fire", this, Flex.From(secondaryfire ? 1 : 0));
                }
            }
        }

        /// <summary>
        /// Returns the transform of one POV model node with its whole parent chain applied, or null
        /// when there is no POV model or the index is out of range.
        /// </summary>
        public Mat4? GetPOVMatrix(int nodeIndex)
        {
            if (POVModel == null) return null;
            if (nodeIndex < 0 || nodeIndex >= POVModel.Nodes.Count) return null;
            List<Model.Node> nodes = new List<Model.Node>();
            List<ModelState.NodeState> nodestates = new List<ModelState.NodeState>();
            nodes.Add(POVModel.Nodes[nodeIndex]);
            nodestates.Add(POVModelState.NodeStates[nodeIndex]);
            // Walks ParentIndex up to the root (-1) and inserts each parent at the front, so the
            // lists run from root to target. For node 3 with parent 1 and root 0, the order is [0,
            // 1, 3].
            while(nodes[0].ParentIndex != -1)
            {
                nodestates.Insert(0, POVModelState.NodeStates[nodes[0].ParentIndex]);
                nodes.Insert(0, POVModel.Nodes[nodes[0].ParentIndex]);
            }

            Mat4 r = Mat4.Identity;
            for (int i= 0; i<nodes.Count; i++)
            {
                var node = nodes[i];
                var nodestate = nodestates[i];
                // Each node's orientation and position go to the left of the running product. The
                // pivot translation is added only for the final, requested node.
                r = nodestate.FinalOrientation.Matrix * Mat4.Translation(nodestate.Position) * ((i < nodes.Count - 1) ? Mat4.Identity : Mat4.Translation(node.PivotPosition)) * r;
            }
            return r;
        }

        /// <summary>
        /// Holds a weapon number. DeselectWeapon sets it to -1, meaning no weapon.
        /// </summary>
        public Flex CurrentWeapon = Flex.From((int)JK.InventoryBin.Fists);
        public string CurrentHealthText
        {
            get
            {
                // Health is rounded and zero-padded to three digits, so 7.6 shows as "008".
                return ((int)Math.Round(Health)).ToString("000");
            }
        }
        public string CurrentArmorText
        {
            get
            {
                // Shows the amount held in inventory bin 60 as three zero-padded digits.
                return GetInventory(Flex.From(60)).AsInt.ToString("000");
            }
        }
        public string CurrentAmmoText
        {
            get
            {
                var current = CurrentWeapon.AsInt;
                int bin = -1;
                // Maps the current weapon number to the inventory bin whose amount is shown.
                // Weapons 0, 1 and 10, and any number not listed, keep -1 and show no count.
                switch (current)
                {
                    case 0:
                        bin = -1;
                        break;
                    case 1:
                        bin = -1;
                        break;
                    case 2:
                        bin = 11;
                        break;
                    case 3:
                        bin = 11;
                        break;
                    case 4:
                        // Weapon 4 reads a different bin depending on the game type.
                        if (JK.GameType == GameType.MOTS)
                        {
                            bin = 124;
                        }
                        else
                        {
                            bin = (int)JK.InventoryBin.ThermalDetonator;
                        }
                        break;
                    case 5:
                        bin = 12;
                        break;
                    case 6:
                        bin = 12;
                        break;
                    case 7:
                        bin = 15;
                        break;
                    case 8:
                        bin = (int)JK.InventoryBin.ConcussionCharge;
                        break;
                    case 9:
                        bin = 12;
                        break;
                    case 10:
                        bin = -1;
                        break;
                }
                if (bin == -1) return ":::";
                // For example, weapon 5 maps to bin 12, and an amount of 37 in that bin shows as
                // "037".
                return GetInventory(Flex.From(bin)).AsInt.ToString("000");
            }
        }

        /// <summary>
        /// Only marks the bin as activated and sends no COG message. It returns False when the bin
        /// does not exist.
        /// </summary>
        public Flex ActivateBin(Flex bin, Flex delay)
        {
            var item = Inventory[bin];
            if (item == null) return Flex.False;
            item.Activated = Flex.True;
            return Flex.True;
        }

        public Flex DeactivateBin(Flex bin)
        {
            var item = Inventory[bin];
            if (item == null) return Flex.False;
            item.Activated = Flex.False;
            return Flex.True;
        }

        /// <summary>
        /// Unlike ActivateBin, this forwards the press to the bin's COG as an "activated" message
        /// and returns False if the bin or its COG is missing.
        /// </summary>
        public Flex ActivateBin_Hotkey(Flex bin, Flex delay)
        {
            var item = Inventory[bin];
            if (item == null) return Flex.False;
            var cog = item.COG;
            if (cog == null) return Flex.False;
            // Bins 1 to 10 receive the player's CurrentMode as the parameter, and every other bin
            // receives its own bin number. For example, bin 3 gets the mode and bin 20 gets 20.
            var modeflex = (bin.AsInt >= 1 && bin.AsInt <= 10) ? Flex.From((int)CurrentMode) : bin;
            cog.Message("activated", this, modeflex);
            return Flex.True;
        }

        public Flex DeactivateBin_Hotkey(Flex bin)
        {
            var item = Inventory[bin];
            if (item == null) return Flex.False;
            var cog = item.COG;
            if (cog == null) return Flex.False;
            var modeflex = (bin.AsInt >= 1 && bin.AsInt <= 10) ? Flex.From((int)CurrentMode) : bin;
            cog.Message("deactivated", this, modeflex);
            return Flex.True;
        }

        /// <summary>
        /// A missing bin logs a warning and reads as a maximum of 0.
        /// </summary>
        public override Flex GetInventoryMax(Flex bin)
        {
            var item = Inventory[bin];
            if (item == null)
            {
                Log.Warning("invalid inventory bin " + bin);
                return Flex.From(0.0);
            }
            return Flex.From(item.Max);
        }

        /// <summary>
        /// Stores the value as given with no range check. Missing bins log a warning and return
        /// False.
        /// </summary>
        public override Flex SetInventoryAvailable(Flex bin, Flex available)
        {
            var item = Inventory[bin];
            if (item == null)
            {
                Log.Warning("invalid inventory bin " + bin);
                return Flex.False;
            }
            item.Available = available;
            return Flex.True;
        }

        public override Flex SetInventoryActivated(Flex bin, Flex available)
        {
            var item = Inventory[bin];
            if (item == null)
            {
                Log.Warning("invalid inventory bin " + bin);
                return Flex.False;
            }
            item.Activated = available;
            return Flex.True;
        }

        /// <summary>
        /// Clamps the new amount to the bin's [Min, Max] range and returns the value actually
        /// stored. With Min 0 and Max 200, a request of 250 stores and returns 200. A missing bin
        /// logs a warning and returns 0.
        /// </summary>
        public override Flex SetInventory(Flex bin, Flex flex)
        {
            var item = Inventory[bin];
            if (item == null)
            {
                Log.Warning("invalid inventory bin " + bin);
                return Flex.From(0.0);
            }

            if (flex.AsDouble < item.Min) flex = Flex.From(item.Min);
            if (flex.AsDouble > item.Max) flex = Flex.From(item.Max);
            item.Amount = flex;
            return flex;
        }

        public string GetInventoryName(Flex bin)
        {
            var item = Inventory[bin];
            if (item == null) return string.Empty;
            return item.Name;
        }

        /// <summary>
        /// A missing bin reads as 0 without a warning, so unknown bins look empty.
        /// </summary>
        public override Flex GetInventory(Flex bin)
        {
            var item = Inventory[bin];
            if (item == null) return Flex.From(0.0);
            return item.Amount;
        }

        /// <summary>
        /// CurrentWeapon is set to -1 before the COG is looked up, so the player holds no weapon
        /// even when this returns False.
        /// </summary>
        public Flex DeselectWeapon()
        {
            var oldWep = CurrentWeapon;
            CurrentWeapon = Flex.From(-1);
            var bin = Inventory[JK.WeaponToBin(oldWep)];
            if (bin == null) return Flex.False;
            var cog = bin.COG;
            if (cog == null) return Flex.False;
            cog.Message("deselected", this, Flex.From(0));
            return Flex.True;
        }

        /// <summary>
        /// Returns whatever the bin's COG returns for the "deselected" message, or False if the bin
        /// or its COG is missing.
        /// </summary>
        public Flex DeselectBin(Flex bin)
        {
            var item = Inventory[bin];
            if (item == null) return Flex.False;
            if (item.COG == null) return Flex.False;
            return item.COG.Message("deselected", this, Flex.From(0));
        }

        /// <summary>
        /// Returns the result of the bin's COG "selected" message, or False if the bin or its COG
        /// is missing.
        /// </summary>
        public Flex SelectBin(Flex bin)
        {
            var item = Inventory[bin];
            if (item == null) return Flex.False;
            if (item.COG == null) return Flex.False;
            return item.COG.Message("selected", this, Flex.From(0));
        }

        public Flex SelectWeapon(Flex weapon)
        {
            // Reselecting the current weapon succeeds at once and sends no deselect or select
            // messages.
            if (weapon.AsInt == CurrentWeapon.AsInt) return Flex.True;
            var bin = Inventory[JK.WeaponToBin(weapon)];
            if (bin == null) return Flex.False;
            // A weapon whose bin holds no positive amount cannot be selected.
            if (bin.Amount.AsDouble <= 0) return Flex.False;

            // The old weapon's COG is told "deselected" before the new weapon becomes current.
            // CurrentWeapon changes even if the new bin has no COG and the method then returns
            // False.
            DeselectWeapon();
            CurrentWeapon = weapon;
            var cog = bin.COG;
            if (cog == null) return Flex.False;
            cog.Message("selected", this, Flex.From(0));
            return Flex.True;
        }
        /// <summary>
        /// Sends "activated" to the current weapon's COG with 1 for secondary fire and 0 for
        /// primary. It does not start the auto-fire timer.
        /// </summary>
        public void ActivateWeapon()
        {
            var bin = Inventory[JK.WeaponToBin(CurrentWeapon)];
            if (bin == null) return;
            var cog = bin.COG;
            if (cog == null) return;
            cog.Message("activated", this, Flex.From(secondaryfire ? 1 : 0));
        }
        public void DeactivateWeapon()
        {
            var bin = Inventory[JK.WeaponToBin(CurrentWeapon)];
            if (bin == null) return;
            var cog = bin.COG;
            if (cog == null) return;
            cog.Message("deactivated", this, Flex.From(secondaryfire ? 1 : 0));
        }

        /// <summary>
        /// Auto-fire state shared by ActivateWeapon(Flex, Flex), DeactivateWeapon(Flex) and
        /// Process.
        /// </summary>
        public bool firing = false;
        public bool secondaryfire = false;
        public Flex FireRate = Flex.From(0.0);
        private double firetime = 0;

        /// <summary>
        /// Recorded when firing starts so DeactivateWeapon can report how long the trigger was
        /// held.
        /// </summary>
        private DateTime WeaponActivatedTime;

        public Flex ActivateWeapon(Flex _firerate, Flex _mode)
        {
            // While firing is already on, a repeated call leaves the rate and mode unchanged.
            if (firing) return Flex.True;
            FireRate = _firerate;
            firing = true;
            secondaryfire = _mode.AsBool;
            // Setting firetime to zero makes the next Process call fire at once.
            firetime = 0;

            WeaponActivatedTime = DateTime.UtcNow;

            return Flex.True;
        }

        /// <summary>
        /// Stops auto-fire and returns the seconds since firing started, or 0 when firing was not
        /// on.
        /// </summary>
        public Flex DeactivateWeapon(Flex _mode)
        {
            if (!firing) return Flex.From(0.0);
            var intMode = _mode.AsInt;
            firing = false;
            return Flex.From(DateTime.UtcNow.Subtract(WeaponActivatedTime).TotalSeconds);
        }

        public override Flex ChangeInv(Flex bin, Flex val)
        {
            // Adds val to the current amount and stores it through SetInventory, so the result is
            // clamped to the bin's range. A missing bin leaves result at 0.
            var result = SetInventory(bin, GetInventory(bin) + val);

            // When the main form's transformPowerups box is checked, a weapon bin's candidate
            // template names are collected here. Other bins leave the list empty.
            if (Program.MainForm.transformPowerups.Checked)
            {
                var newWeaps = new List<string>();
                switch (bin.AsInt)
                {
                    case (int)JK.InventoryBin.Fists: //1
                        Log.Info("Fists");
                        newWeaps.Add("+punch");
                        newWeaps.Add("+gamaxe");
                        break;
                    case (int)JK.InventoryBin.Blaster: //2
                        Log.Info("Bryar");
                        newWeaps.Add("+bryarbolt");
                        break;
                    case (int)JK.InventoryBin.StormtrooperRifle: //3
                        Log.Info("Stormtrooper Rifle");
                        newWeaps.Add("+stlaser");
                        break;
                    case (int)JK.InventoryBin.ThermalDetonator: //4
                        Log.Info("Thermal Detonator");
                        newWeaps.Add("+grenade2");
                        break;
                    case (int)JK.InventoryBin.Crossbow: //5
                        Log.Info("Bowcaster");
                        newWeaps.Add("+crossbowbolt");
                        break;
                    case (int)JK.InventoryBin.Repeater: //6
                        Log.Info("Repeater");
                        newWeaps.Add("+repeaterball");
                        break;
                    case (int)JK.InventoryBin.RailDetonator: //7
                        Log.Info("Rail Detonator");
                        newWeaps.Add("+raildet2");
                        break;
                    case (int)JK.InventoryBin.ConcussionCharge: //8
                        Log.Info("Sequencer Charge");
                        newWeaps.Add("+seqchrg");
                        break;
                    case (int)JK.InventoryBin.ConcussionRifle: //9
                        Log.Info("Concussion Rifle");
                        newWeaps.Add("+concbullet");
                        break;
                    case (int)JK.InventoryBin.Lightsaber: //10
                        Log.Info("Lightsaber");
                        newWeaps.Add("+force_saber");
                        break;
                }

                // Only the local player changes form, and only when a weapon bin from 1 to 10 is
                // gaining an amount. Losing ammo never triggers a change.
                if (this == Game.LocalPlayer && val.AsDouble > 0 && bin.AsInt >= 1 && bin.AsInt <= 10)
                {
                    // Becomes a random actor template chosen from the candidate names collected
                    // above.
                    this.TransformInto(JK.GetRandomActorTemplate(newWeaps.ToArray()).Name);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Player settings read from a profile folder. Fields keep their defaults when a file omits the
    /// matching keyword or when no file exists.
    /// </summary>
    public class PlayerConfig
    {
        public class Bind
        {
            public JK.ControlFunction Function;
            public Input.JKKey Key;
            public JK.ControlFlags Flags;
            /// <summary>
            /// Null when the bind carries no numeric parameter.
            /// </summary>
            public double? Param;
            public override string ToString()
            {
                return Function.ToString() + "->" + Key.ToString();
            }
        }
        public class MultiplayerClass
        {
            public string Name;
            public double SpendableStars = 0;
            public string Model = "ky.3do";
            public string SoundClass = "ky.snd";
            public string SideMat = "saberred1.mat";
            public string TipMat = "saberred0.mat";
            /// <summary>
            /// Maps bin numbers to the amounts read from "bin:" entries.
            /// </summary>
            public Dictionary<int, double> ForcePowers = new Dictionary<int, double>();
            public MultiplayerClass(string _Name)
            {
                Name = _Name;
            }
            public override string ToString()
            {
                return Name;
            }
        }
        public PlayerConfig(string _Name)
        {
            Name = _Name;
        }
        public PlayerConfig(string _Name, string _Root)
        {
            Name = _Name;
            // Only the first .plr file that Directory.GetFiles returns is read.
            var files = System.IO.Directory.GetFiles(_Root, "*.plr");
            if (files.Length > 0)
            {
                Tokenizer tok = new Tokenizer(System.IO.File.OpenRead(files[0]));

                string token;
                // Reads keyword by keyword until the stream ends, an empty token appears, or "end"
                // or "end." is reached. Any token that is not a known keyword is skipped on its
                // own.
                while (!tok.EndOfStream)
                {
                    token = tok.ReadToken();
                    if (string.IsNullOrEmpty(token)) break;

                    if (token.Equals("end", StringComparison.InvariantCultureIgnoreCase) ||
                        token.Equals("end.", StringComparison.InvariantCultureIgnoreCase))
                    {
                        break;
                    }
                    else if (token.Equals("version", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The version number is read only to move past it.
                        int version = tok.ReadInt();
                    }
                    else if (token.Equals("diff", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.Difficulty = (Game.DifficultyType)tok.ReadInt();
                    }
                    else if (token.Equals("fullsubtitles", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.FullSubtitles = tok.ReadInt() != 0;
                    }
                    else if (token.Equals("disablecutscenes", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.DisableCutscenes = tok.ReadInt() != 0;
                    }
                    else if (token.Equals("rotateoverlaymap", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.RotateOverlayMap = tok.ReadInt() != 0;
                    }
                    else if (token.Equals("drawstatus", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.DrawStatus = tok.ReadInt() != 0;
                    }
                    else if (token.Equals("crosshair", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.Crosshair = tok.ReadInt() != 0;
                    }
                    else if (token.Equals("sabercam", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.SaberCam = tok.ReadInt() != 0;
                    }
                    else if (token.Equals("autoPickup", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.AutoPickup = (Game.AutoPickupFlag)tok.ReadInt();
                    }
                    else if (token.Equals("autoSwitch", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.AutoSwitch = (Game.AutoSwitchFlag)tok.ReadInt();
                    }
                    else if (token.Equals("autoReload", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.AutoReload = (Game.AutoReloadFlag)tok.ReadInt();
                    }
                    else if (token.Equals("multiAutoPickup", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.MultiAutoPickup = (Game.AutoPickupFlag)tok.ReadInt();
                    }
                    else if (token.Equals("multiAutoSwitch", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.MultiAutoSwitch = (Game.AutoSwitchFlag)tok.ReadInt();
                    }
                    else if (token.Equals("multiAutoReload", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.MultiAutoReload = (Game.AutoReloadFlag)tok.ReadInt();
                    }
                    else if (token.Equals("autoAim", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.AutoAim = tok.ReadInt() != 0;
                    }
                    else if (token.Equals("flags", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Parsed as hexadecimal, so "2A" gives 42.
                        this.Flags = UInt32.Parse(tok.ReadToken(), System.Globalization.NumberStyles.HexNumber);
                    }
                    else if (token.Equals("bind", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var b = new Bind();
                        b.Function = (JK.ControlFunction)tok.ReadInt();
                        b.Key = (Input.JKKey)tok.ReadInt();
                        bool hasParam;
                        b.Flags = (JK.ControlFlags)tok.ReadFlags(out hasParam);
                        if (hasParam)
                        {
                            b.Param = null;
                        }
                        else
                        {
                            b.Param = tok.ReadDouble();
                        }
                        this.Binds.Add(b);
                    }
                    else if (token.Equals("numCutscenes", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Consumes n pairs of a token and an integer without storing them.
                        var n = tok.ReadInt();
                        for (int i = 0; i < n; i++)
                        {
                            tok.ReadToken();
                            tok.ReadInt();
                        }
                    }
                }
            }

            // Every .mpc file becomes one class, named after its file name without the extension.
            var files2 = System.IO.Directory.GetFiles(_Root, "*.mpc");
            foreach (var f in files2)
            {
                var c = new MultiplayerClass(System.IO.Path.GetFileNameWithoutExtension(f));
                Tokenizer tok = new Tokenizer(System.IO.File.OpenRead(f));
                string token;
                while (!tok.EndOfStream)
                {
                    token = tok.ReadToken();
                    if (string.IsNullOrEmpty(token)) break;

                    if (token.Equals("version", StringComparison.InvariantCultureIgnoreCase))
                    {
                        int version = tok.ReadInt();
                    }
                    else if (token.Equals("model:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        c.Model = tok.ReadToken();
                    }
                    else if (token.Equals("soundclass:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        c.SoundClass = tok.ReadToken();
                    }
                    else if (token.Equals("sidemat:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        c.SideMat = tok.ReadToken();
                    }
                    else if (token.Equals("tipmat:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        c.TipMat = tok.ReadToken();
                    }
                    else if (token.Equals("forcepowers:", StringComparison.InvariantCultureIgnoreCase))
                    {
                    }
                    else if (token.Equals("bin:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Reads the bin number, skips one token and then reads the amount. The
                        // tokens "bin:", "21", any separator and "2" store ForcePowers[21] = 2.
                        var binnum = tok.ReadInt();
                        tok.EatToken(1);
                        var binamount = tok.ReadDouble();
                        c.ForcePowers[binnum] = binamount;
                    }
                    else if (token.Equals("spendable", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // One token between the keyword and the number is skipped.
                        tok.EatToken(1);
                        c.SpendableStars = tok.ReadDouble();
                    }
                }
                // The class is added even when its file held no recognized keywords, in which case
                // it keeps its default model, sounds and materials.
                this.MultiplayerClasses.Add(c);
            }
        }
        public string Name;
        public Game.DifficultyType Difficulty = Game.DifficultyType.Medium;
        public bool FullSubtitles = false;
        public bool DisableCutscenes = false;
        public bool RotateOverlayMap = true;
        public bool DrawStatus = true;
        /// <summary>
        /// Has no initializer, so it stays false unless the file sets it.
        /// </summary>
        public bool Crosshair;
        public bool SaberCam = true;
        public Game.AutoPickupFlag AutoPickup = Game.AutoPickupFlag.AutoPickup;
        public Game.AutoSwitchFlag AutoSwitch = Game.AutoSwitchFlag.AutoSwitch | Game.AutoSwitchFlag.NoDangerousWeapons;
        public Game.AutoReloadFlag AutoReload = Game.AutoReloadFlag.AutoReload;
        public Game.AutoPickupFlag MultiAutoPickup = Game.AutoPickupFlag.AutoPickup | Game.AutoPickupFlag.NoDangerousWeapons | Game.AutoPickupFlag.NoWeakerWeapons | Game.AutoPickupFlag.KeepLightsaber;
        public Game.AutoSwitchFlag MultiAutoSwitch = Game.AutoSwitchFlag.AutoSwitch | Game.AutoSwitchFlag.NoDangerousWeapons;
        public Game.AutoReloadFlag MultiAutoReload = Game.AutoReloadFlag.AutoReload | Game.AutoReloadFlag.KeepLightsaber;
        public bool AutoAim = true;
        public UInt32 Flags = 36;
        public List<Bind> Binds = new List<Bind>();
        public List<MultiplayerClass> MultiplayerClasses = new List<MultiplayerClass>();

        public override string ToString()
        {
            // For example, a profile named "Kyle" with two classes shows as "Kyle (2 classes)".
            return this.Name + " (" + this.MultiplayerClasses.Count + " classes)";
        }
    }
}
