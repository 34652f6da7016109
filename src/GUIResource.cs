/*
 * Holds the loaded menu screens and HUD number fonts as static state. Initialize first resets
 * everything through Cleanup. Unless the game type is DW or IJIF, it then builds each Screen from
 * a background bitmap plus optional element bitmaps and loads five fonts from resource files.
 * Screen.Draw stretches the background into a target rectangle and places each element scaled from
 * a 640x480 layout. GetIcon builds an icon file name from a name prefix and falls back to a
 * default icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Valvilio
{
    public static class GUIResource
    {
        public class Screen
        {
            public BMImage Background;
            public List<BMImage> Elements = new List<BMImage>();
            public int Elementindex;

            public Screen(string background, IEnumerable<string> elements)
            {
                // The background loads first because its palette is used to decode every element.
                Background = new BMImage(background, Resource.GetFile(background), null, false);

                foreach (string name in elements)
                {
                    Stream file = Resource.GetFile(name);
                    // A missing element file is logged and skipped, so Elements can hold fewer
                    // images than names were given.
                    if (file == null)
                    {
                        Log.Warning("Couldn't find GUI resource " + name);
                        continue;
                    }

                    BMImage bm = new BMImage(name, file, Background.Palette, false);

                    Elements.Add(bm);
                }
            }

            public void Draw(Graphics gfx, Rectangle rc)
            {
                // Element offsets and sizes are in 640x480 units and are scaled to rc with integer
                // division.
                int resx = 640;
                int resy = 480;

                InterpolationMode mode = gfx.InterpolationMode;

                gfx.InterpolationMode = InterpolationMode.High;

                // Elements are drawn only when the background has at least one bitmap.
                if (Background.Bitmaps.Count > 0)
                {
                    gfx.DrawImage(Background.Bitmaps[0], rc);

                    foreach (BMImage elem in Elements)
                    {
                        // With rc 1280 wide, an XOffset of 100 gives xpos 200, and a 50-pixel-wide
                        // bitmap then ends at 200 + 100 = 300.
                        int xpos = (elem.XOffset * rc.Width) / resx;
                        int ypos = (elem.YOffset * rc.Height) / resy;

                        int right = xpos + (elem.Bitmaps[0].Width * rc.Width) / resx;
                        int bottom = ypos + (elem.Bitmaps[0].Height * rc.Height) / resy;

                        // Elementindex picks the frame modulo each element's own frame count, so
                        // one index serves elements with different counts.
                        gfx.DrawImage(elem.Bitmaps[Elementindex % elem.Bitmaps.Count], new Rectangle(xpos, ypos, right - xpos, bottom - ypos));
                    }
                }

                // Restores the caller's interpolation mode after drawing.
                gfx.InterpolationMode = mode;
            }
        }
        public static List<Screen> Screens = new List<Screen>();

        public static SFont FontAmmoNums = null;
        public static SFont FontAmmoNumsSuper = null;
        public static SFont FontHealthNums = null;
        public static SFont FontArmorNums = null;
        public static SFont FontArmorNumsSuper = null;

        public static void Cleanup()
        {
            Screens.Clear();

            FontAmmoNums = null;
            FontAmmoNumsSuper = null;
            FontHealthNums = null;
            FontArmorNums = null;
            FontArmorNumsSuper = null;
        }

        public static void Initialize()
        {
            // Reset values.
            Cleanup();

            // Returning here leaves Screens empty and all five fonts null.
            if (JK.GameType == GameType.DW || JK.GameType == GameType.IJIF)
                return; // Can't use these screens in Dark Wind or IJIF due to conflicting names (e.g. DW's bkfield.bm and JK's bkfieldlog.bm) and incompatible formats (2BPP jpf vs. 1BPP bm).

            // Screens are appended in this fixed order, so their list positions follow it.
            Screens.Add(new Screen("bkbuildload.bm", new string[] { }));
            Screens.Add(new Screen("bkbuildmulti.bm", new string[] { }));
            Screens.Add(new Screen("bkdialog.bm", new string[] { }));
            Screens.Add(new Screen("bkesc.bm", new string[] { }));

            Screens.Add(new Screen("bkfieldlog.bm", new string[] { "flminus.bm", "flok.bm", "flplus.bm", "flreset.bm", "flrotdow.bm", "flrotlef.bm", "flrotrig.bm", "flrotup.bm", "flspin.bm", "fltransdown.bm", "fltransleft.bm", "fltransright.bm", "fltransup.bm" }));
            Screens.Add(new Screen("bkforce.bm", new string[] { "foabsorb.bm", "foblinding.bm", "fodeadlysight.bm", "fodestruction.bm", "fogrip.bm", "fohealth.bm", "fojump.bm", "fopersuasion.bm", "foprotection.bm", "fopull.bm", "forcebrack8.bm", "forcebrack16.bm", "forcemeter.bm", "foseeing.bm", "fospeed.bm", "fostars.bm", "fothrow.bm", "fothunderbolt.bm" }));
            
            Screens.Add(new Screen("bkloading.bm", new string[] { }));
            Screens.Add(new Screen("bkmain.bm", new string[] { }));
            Screens.Add(new Screen("bkmulti.bm", new string[] { }));
            Screens.Add(new Screen("bksetup.bm", new string[] { }));
            Screens.Add(new Screen("bksingle.bm", new string[] { }));
            Screens.Add(new Screen("bktally.bm", new string[] { }));

            FontAmmoNums = new SFont("amonums16.sft", Resource.GetFile("amonums16.sft"));
            FontAmmoNumsSuper = new SFont("amonumssuper16.sft", Resource.GetFile("amonumssuper16.sft"));
            FontHealthNums = new SFont("helthnum16.sft", Resource.GetFile("helthnum16.sft"));
            FontArmorNums = new SFont("armornum16.sft", Resource.GetFile("armornum16.sft"));
            FontArmorNumsSuper = new SFont("armornumssuper16.sft", Resource.GetFile("armornumssuper16.sft"));
        }

        public static BMImage GetIcon(string name, bool mat16 = true)
        {
            // Only the first five characters of the lowercased name are used. "thermal" gives
            // "ictherm16.bm", or "ictherm8.bm" when mat16 is false.
            name = name.ToLower();
            string iname = name.ToLower().Substring(0, Math.Min(5, name.Length));

            for (int i = 0; i < 2; ++i)
            {
                iname = "ic" + iname + (mat16 ? "16" : "8") + ".bm";

                var file = Resource.GetFile(iname);
                if (file != null)
                {
                    return new BMImage(iname, file, null, false);
                }

                if (i == 0)
                    iname = "defau";
            }

            return null;
        }
    }
}
