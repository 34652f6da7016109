/*
 * Keeps ordered selections of integer ids stored as boxed ints, with one list class per kind of
 * item. Kinds with a single id store it directly, while kinds needing two or three ids have them
 * combined into one int by JKLevel conversion helpers and split back on read. AddIntUnique returns
 * the new index, or the existing index with the sign bit set when the value is already present,
 * and DeleteN rejects such flagged indexes.
 */
using System.Collections.Generic;

namespace Valvilio.NED
{
    public class MultiSel : List<object>
    {
        public const int NMask = -1;
        /// <summary>
        /// Sign bit, set on an index returned by AddIntUnique to mean the value was already in the
        /// list.
        /// </summary>
        public const int NBit = unchecked((int)0x80000000);

        public void DeleteN(int n)
        {
            // Any negative n has NBit set, so this skips negative indexes, flagged duplicates and
            // indexes past the end instead of throwing. For example, a duplicate found at index 2
            // gives n = int.MinValue + 2, which is ignored.
            if ((n & NBit) == 0 && n < Count)
                RemoveAt(n);
        }

        public void Sort()
        {
            // Orders elements ascending by numeric value, so every element must be a boxed int or
            // the cast throws. Indexes returned earlier no longer point to the same values
            // afterwards.
            Sort((x, y) =>
            {
                var dx = (int)x;
                var dy = (int)y;
                if (dx < dy) return -1;
                if (dx > dy) return 1;
                return 0;
            });
        }

        protected int GetInt(int n)
        {
            return (int)base[n];
        }
        void SetInt(int n, int i)
        {
            base[n] = i;
        }
        int AddInt(int i)
        {
            // The count before adding equals the index the new element lands at.
            var r = Count;
            Add(i);
            return r;
        }
        void InsertInt(int n, int i)
        {
            Insert(n, i);
        }

        public int this[int n]
        {
            get { return GetInt(n); }
            set { SetInt(n, value); }
        }

        public int FindInt(int v)
        {
            // IndexOf compares boxed ints by value, so a match is found even though v is boxed
            // anew, and it returns -1 when the value is absent.
            return IndexOf(v);
        }

        protected int AddIntUnique(int v)
        {
            var nn = FindInt(v);
            if (nn == -1)
                return AddInt(v);
            // For example, with 5 already at index 3 the result is 3 | NBit, which is negative, so
            // callers can tell it apart from a fresh index.
            return nn | NBit;
        }
    }

    public class SCMultiSel : MultiSel
    {
        public int FindSC(int sc)
        {
            return FindInt(sc);
        }
        public int AddSC(int sc)
        {
            return AddIntUnique(sc);
        }
        public int GetSC(int n)
        {
            return GetInt(n);
        }
    }

    public class SFMultiSel : MultiSel
    {
        public int FindSF(int sc, int sf)
        {
            // The sc and sf pair is looked up as the single int JKLevel.SFtoInt builds, so adding
            // and reading back must use the matching JKLevel conversions.
            return FindInt(JKLevel.SFtoInt(sc, sf));
        }
        public int AddSF(int sc, int sf)
        {
            return AddIntUnique(JKLevel.SFtoInt(sc, sf));
        }
        public void GetSCSF(int n, out int sc, out int sf)
        {
            var nn = GetInt(n);
            sc = JKLevel.GetsfSC(nn);
            sf = JKLevel.GetsfSF(nn);
        }
    }

    public class THMultiSel : MultiSel
    {
        public int FindTH(int th)
        {
            return FindInt(th);
        }
        public int AddTH(int th)
        {
            return AddIntUnique(th);
        }
        public int GetTH(int n)
        {
            return GetInt(n);
        }
    }

    public class LTMultiSel : MultiSel
    {
        public int FindLT(int lt)
        {
            return FindInt(lt);
        }
        public int AddLT(int lt)
        {
            return AddIntUnique(lt);
        }
        public int GetLT(int n)
        {
            return GetInt(n);
        }
    }

    public class EDMultiSel : MultiSel
    {
        public int FindED(int sc, int sf, int ed)
        {
            return FindInt(JKLevel.EDtoInt(sc, sf, ed));
        }
        public int AddED(int sc, int sf, int ed)
        {
            return AddIntUnique(JKLevel.EDtoInt(sc, sf, ed));
        }
        public void GetSCSFED(int n, out int sc, out int sf, out int ed)
        {
            var nn = GetInt(n);
            sc = JKLevel.GetedSC(nn);
            sf = JKLevel.GetedSF(nn);
            ed = JKLevel.GetedED(nn);
        }
    }

    public class VXMultiSel : MultiSel
    {
        public int FindVX(int sc, int vx)
        {
            return FindInt(JKLevel.VXtoInt(sc, vx));
        }
        public int AddVX(int sc, int vx)
        {
            return AddIntUnique(JKLevel.VXtoInt(sc, vx));
        }
        public void GetSCVX(int n, out int sc, out int vx)
        {
            var nn = GetInt(n);
            sc = JKLevel.GetvxSC(nn);
            vx = JKLevel.GetvxVX(nn);
        }
    }

    public class FRMultiSel : MultiSel
    {
        public int FindFR(int th, int fr)
        {
            return FindInt(JKLevel.FRtoInt(th, fr));
        }
        public int AddFR(int th, int fr)
        {
            return AddIntUnique(JKLevel.FRtoInt(th, fr));
        }
        public void GetTHFR(int n, out int th, out int fr)
        {
            var nn = GetInt(n);
            th = JKLevel.GetfrTH(nn);
            fr = JKLevel.GetfrFR(nn);
        }
    }
}
