/*
 * Scales a bitmap up by handing its locked pixel data to the first loaded plugin that has a
 * texture-processing hook. The plugin search runs once and is cached, and IsAvailable and Process
 * both read that cache. Filter returns null when no such plugin exists, when the image is too
 * large, or when the plugin reports failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;

namespace Valvilio
{
    /// <summary>
    ///  If a plugin with "Process Texture" is available;  use that for rescaling;  else;  fail
    /// </summary>
    public class xBR
    {
        /// <summary>
        /// Filled on the first use of UpscalePlugins and not refreshed after that.
        /// </summary>
        static Plugin[] _UpscalePlugins;

        /// <summary>
        /// Any side of 1024 or more returns null. The n argument is replaced by 3, so the output is
        /// three times the input in each dimension, and both bitmaps are locked as 32-bit ARGB.
        /// </summary>
        public static Bitmap Filter(Bitmap inBmp, int n)
        {
            if (!IsAvailable)
                return null;

            if (inBmp.Width >= 1024 || inBmp.Height >= 1024)
            {
                return null;
            }

            // force 3x interpolation
                n = 3;

            Bitmap outBmp = new Bitmap(inBmp.Width * n, inBmp.Height * n, inBmp.PixelFormat);

            BitmapData inData = inBmp.LockBits(new Rectangle(0, 0, inBmp.Width, inBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            BitmapData outData = outBmp.LockBits(new Rectangle(0, 0, outBmp.Width, outBmp.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            bool success = Process(inData.Scan0, inBmp.Width, inBmp.Height, inData.Stride, outData.Scan0, outData.Stride);

            // Both bitmaps are unlocked before the result is checked, so a failed call still
            // releases them; on failure the new bitmap is disposed.
            outBmp.UnlockBits(outData);
            inBmp.UnlockBits(inData);

            if (!success)
            {
                outBmp.Dispose();
                return null;
            }

            return outBmp;
        }

        public static Plugin[] FindPluginsWithUpscale()
        {
            List<Plugin> results = new List<Plugin>();
            foreach (Plugin p in PluginManager.Plugins)
            {
                if (p.HasOnProcessTexture)
                    results.Add(p);
            }
            return results.ToArray();
        }

        static Plugin[] UpscalePlugins
        {
            get
            {
                if (_UpscalePlugins == null)
                    _UpscalePlugins = FindPluginsWithUpscale();

                return _UpscalePlugins;
            }
        }

        public static bool IsAvailable
        {
            get
            {
                return UpscalePlugins.Length > 0;
            }
        }

        public static bool Process(IntPtr input, int inWidth, int inHeight, int inStride, IntPtr output, int outStride)
        {
            Plugin p = null;
            // Only the first matching plugin is ever used.
            if (UpscalePlugins.Length > 0)
                p = UpscalePlugins[0];

            if (p == null)
                return false;

            return p.OnProcessTexture(input, inWidth, inHeight, inStride, output, outStride);
        }
    }
}
