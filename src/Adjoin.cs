/*
 * Holds an adjoin's flags, linked ids and distance; only the flag bits are written to and read
 * back from a ZipUtil stream.
 */
namespace Valvilio
{
    public class Adjoin
    {
        [System.Flags]
        public enum Flag:uint
        {
            RenderPastAdjoin = 1u,
            Passable = 2u,
            AllowsSound = 4u,
            ImpassibleForAI = 8u,
            ImpassibleForPlayer = 16u,
            Mirror = 0x40000000u,
            BlocksLight = 2147483648u,
        }

        public Flag Flags;
        public int MirrorAdjoinId = -1;
        public int SectorId = -1;
        public double Distance;

        public void SerializeTo(ZipUtil zip)
        {
            // The uint flags travel as an int bit for bit, so BlocksLight (0x80000000) is written
            // as a negative int and restored unchanged.
            zip.WriteInt((int) this.Flags);
        }

        public void SerializeFrom(ZipUtil zip)
        {
            this.Flags = (Flag) zip.ReadInt();
        }
    }
}
