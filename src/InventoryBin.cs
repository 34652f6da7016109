using System;
using System.Windows.Forms;

namespace Valvilio
{
    /// <summary>
    /// One inventory entry: its items.dat definition plus runtime state (amount, availability,
    /// activation, wait).
    /// </summary>
    public class InventoryBin
    {
        [Flags]
        public enum Flag : uint
        {
            RegisteredType = (1 << 0),// JK_BIN_FLAG_REG_TYPE    0x00001  is a registered inventory type (E.g. bat, yellow fuse, remote mines, remote things, weapons, sabers, dynamite?, flechette bullet packs, gas canisters, bombs, missiles, thermal detonators, flags, supplies?)
            PartOfItemSet = (1 << 1),// JK_BIN_FLAG_ITEM_SET    0x00002  part of the Items item set
            Weapon = (1 << 2),// JK_BIN_FLAG_WEAPON    0x00004  weapon (E.g. gas canisters aren't weapon, but barrels, bags, bombs, missiles are. Weapon is required for a single player weapon to be force hotkeyable to use, or to be readied up.
            ForcePower = (1 << 3),// JK_BIN_FLAG_FORCE_POWER    0x00008  force power
            Armored = (1 << 4),// JK_BIN_FLAG_ARMORED    0x00010  armored protects against door crush damage
            AvailableByDefault = (1 << 5),// JK_BIN_FLAG_DEF_AVAIL    0x00020  available by default (otherwise only through armed activation)
            NotCarriedBetweenLevels = (1 << 6),// JK_BIN_FLAG_NOT_CARRIED_BETWEEN_LEVELS    0x00040  is not carried between levels, specifically flags and missiles
            DroppedToBackpack = (1 << 7),// JK_BIN_FLAG_BACKPACK    0x00080  dropped inventory item drops to backpack
            Hotkeyable = (1 << 8),// JK_BIN_FLAG_HOTKEY_OK    0x00100  inventory item can be used as a hot key (Force only, I believe)
        }

        /// <summary>
        /// Args and the Flex state are cloned so copies don't share them. _COG is not copied, so a
        /// clone loads its own COG on first access.
        /// </summary>
        public InventoryBin Clone()
        {
            InventoryBin ret = new InventoryBin();
            ret.Name = this.Name;
            ret.ID = ID;
            ret.Min = this.Min;
            ret.Max = this.Max;
            ret.Flags = this.Flags;

            ret.Args = new Flex[this.Args.Length];
            for (int i = 0; i < this.Args.Length; ++i) ret.Args[i] = this.Args[i].Clone();

            ret.Amount = this.Amount.Clone();
            ret.Available = this.Available.Clone();
            ret.Activated = this.Activated.Clone();
            ret.Wait = this.Wait;

            return ret;
        }

        public COG COG
        {
            get
            {
                // Loaded on first access and added to the level's COG list. If the file is
                // missing, every access logs again and returns null.
                if (_COG == null && string.IsNullOrEmpty(COGName) == false)
                {
                    var file = Resource.GetFile(COGName);
                    if (file == null)
                    {
                        Log.Error("Can't get inventory bin cog");
                    }
                    else
                    {
                        _COG = new COG(COGName, file, COG.Flag.Local | COG.Flag.Unknown);
                        Game.Level.COGs.Add(_COG);
                    }
                }
                return _COG;
            }
        }

        private COG _COG = null;

        public string COGName
        {
            get
            {
                foreach (Flex var in Args)
                {
                    // Matches an arg such as "cog=name.cog". Only exactly two parts are accepted,
                    // and the first match wins.
                    string[] parts = var.Text.Split(new char[] { '=', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2 && parts[0].Equals("cog", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return parts[1];
                    }
                }

                return null;
            }
        }

        public string Name = string.Empty;
        public int ID = -1;
        public double Min;
        public double Max;
        public Flag Flags;
        public Flex[] Args = new Flex[0];

        public Flex Amount = Flex.From(0.0);
        public Flex Available = Flex.False;
        public Flex Activated = Flex.False;
        public double Wait;

        public override string ToString()
        {
            return Name + " (" + ID.ToString() + ") "
                + (Available ? "Available" : string.Empty)
                + (Activated ? "Activated" : string.Empty)
                + " Min=" + Min.ToString()
                + ", Max=" + Max.ToString();
        }

        /// <summary>
        /// Wait counts down in real time (truedt), not scaled time, and stops at zero. With Wait
        /// 0.3 and truedt 0.5 it becomes 0.
        /// </summary>
        public void Process(double dt, double truedt)
        {
            if (Wait > 0.0)
            {
                Wait -= truedt;
                if (Wait <= 0.0)
                {
                    Wait = 0.0;
                }
            }
        }
    }
}
