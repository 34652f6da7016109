/*
 * A dialog that edits the current level's header values, its pixel-per-unit value and its master
 * CMP name. On load, each text box is filled from GlobalVars.Level. When the form closes with OK,
 * the boxes are parsed back into the header fields and the level, and NeedPreviewReload records
 * whether the CMP name changed. Any other close result leaves the level untouched.
 */
using System;
using System.Windows.Forms;


namespace Valvilio.NED
{
    public partial class LevelHeaderEditor : Valvilio.GUI.BaseForm
    {
        /// <summary>
        /// Set only when the dialog closes with OK. It is true when the master CMP name changed
        /// beyond letter case: "a.cmp" to "b.cmp" sets it, but "A.CMP" to "a.cmp" does not.
        /// </summary>
        public bool NeedPreviewReload = false;

        public LevelHeaderEditor ()
        {
            InitializeComponent ();
        }

        private void LevelHeaderEditor_Load(object sender, EventArgs e)
        {
            // The four mip-map and LOD boxes map to indices 0 to 3 of their arrays, so each array
            // needs at least four entries.
            JKLHeader header = GlobalVars.Level.header;

            EBGravity.Text = header.gravity.ToString();
            EBSkyZ.Text = header.ceilingskyZ.ToString();
            EBSkyOffsX.Text = header.ceilingSkyOff.x.ToString();
            EBSkyOffsY.Text = header.ceilingSkyOff.y.ToString();
            EBHorDist.Text = header.horDistance.ToString();
            EBHorPPRev.Text = header.horPixelsPerRev.ToString();
            EBHorSkyX.Text = header.horSkyOff.x.ToString();
            EBHorSkyY.Text = header.horSkyOff.y.ToString();
            EBMip1.Text = header.mipMapDist[0].ToString();
            EBMip2.Text = header.mipMapDist[1].ToString();
            EBMip3.Text = header.mipMapDist[2].ToString();
            EBMip4.Text = header.mipMapDist[3].ToString();
            EBLOD1.Text = header.LODDist[0].ToString();
            EBLOD2.Text = header.LODDist[1].ToString();
            EBLOD3.Text = header.LODDist[2].ToString();
            EBLOD4.Text = header.LODDist[3].ToString();
            EBGouraud.Text = header.gouraudDist.ToString();
            EBPerspective.Text = header.perspDist.ToString();
            EBPPU.Text = GlobalVars.Level.ppUnit.ToString();
            EBCMP.Text = GlobalVars.Level.masterCMP;
        }

        private void LevelHeaderEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Any dialog result other than OK skips the whole write-back, so edits are dropped.
            if (DialogResult == DialogResult.OK)
            {
                JKLHeader header = GlobalVars.Level.header;

                // On failure, TryParse sets its out value to 0. An empty or malformed box
                // therefore zeroes that field instead of keeping its old value. Parsing uses the
                // current culture.
                Double.TryParse(EBGravity.Text, out header.gravity);
                Double.TryParse(EBSkyZ.Text, out header.ceilingskyZ);
                Double.TryParse(EBSkyOffsX.Text, out header.ceilingSkyOff.x);
                Double.TryParse(EBSkyOffsY.Text, out header.ceilingSkyOff.y);
                Double.TryParse(EBHorDist.Text, out header.horDistance);
                Double.TryParse(EBHorPPRev.Text, out header.horPixelsPerRev);
                Double.TryParse(EBHorSkyX.Text, out header.horSkyOff.x);
                Double.TryParse(EBHorSkyY.Text, out header.horSkyOff.y);
                Double.TryParse(EBMip1.Text, out header.mipMapDist[0]);
                Double.TryParse(EBMip2.Text, out header.mipMapDist[1]);
                Double.TryParse(EBMip3.Text, out header.mipMapDist[2]);
                Double.TryParse(EBMip4.Text, out header.mipMapDist[3]);
                Double.TryParse(EBLOD1.Text, out header.LODDist[0]);
                Double.TryParse(EBLOD2.Text, out header.LODDist[1]);
                Double.TryParse(EBLOD3.Text, out header.LODDist[2]);
                Double.TryParse(EBLOD4.Text, out header.LODDist[3]);
                Double.TryParse(EBGouraud.Text, out header.gouraudDist);
                Double.TryParse(EBPPU.Text, out GlobalVars.Level.ppUnit);
                Double.TryParse(EBPerspective.Text, out header.perspDist);

                // The comparison must run before masterCMP is overwritten on the next line.
                // Swapping the two lines would always yield false.
                NeedPreviewReload = !GlobalVars.Level.masterCMP.Equals(EBCMP.Text, StringComparison.InvariantCultureIgnoreCase);
                GlobalVars.Level.masterCMP = EBCMP.Text;
            }
        }

        private void BNCmp_Click(object sender, EventArgs e)
        {
            string file = EBCMP.Text;
            // The current text is passed by reference, and the box then shows whatever value file
            // holds after the call.
            ResPicker.PickCMP(ref file);
            EBCMP.Text = file;
        }
    }
}
