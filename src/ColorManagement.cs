/*
 * Converts the pixels of a 24-bit bitmap from an sRGB or AdobeRGB profile into the colour profile
 * of the screen, using the UCS colour engine. Both profile files are expected in an ICC folder
 * beside the entry assembly. A single shared instance builds those paths and probes the engine
 * once; if that probe throws, later conversions are skipped. The two ApplyProfile overloads lock
 * the bitmaps, hand their scan buffers to Apply and unlock them afterwards. Apply reads the screen
 * profile, opens both profiles, builds a perceptual transform, matches the pixels row by row and
 * then releases everything it obtained.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection;

namespace WeldaVia
{
    internal sealed class ColorManagement
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

        [DllImport("gdi32")]
        public static extern int GetICMProfile(IntPtr hDC, ref int dw, [Out] StringBuilder lpStr);

        public enum EnumColorSpace : uint
        {
            kEnumColorSpace_sRGB = 1,
            kEnumColorSpace_AdobeRGB,
        };

        /// <summary>
        /// The constructor is private, so every caller shares this instance, its profile paths and
        /// its m_canCM flag.
        /// </summary>
        public static readonly ColorManagement Instance = new ColorManagement();

        /// <summary>
        /// Set to false only when the constructor's engine probe throws. A non-zero status from
        /// UCSInitialize leaves it true, so Apply still runs and fails there instead.
        /// </summary>
        private bool  m_canCM = true;
        private string m_aPath = "";
        private string m_sPath = "";

        private ColorManagement()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            string dirPath = Path.GetDirectoryName(assembly.Location);
            // The paths are only built here. Whether the files exist is not checked until Apply
            // tries to open them.
            m_sPath = dirPath + @"\ICC\sRGB Color Space Profile.icm";
            m_aPath = dirPath + @"\ICC\AdobeRGB1998.icc";
            try
            {
                // This initialisation is only a probe for an exception, and its return status is
                // ignored. Apply initialises and terminates the engine again on every call.
                UCS.ucsInitInfo stInitInfo;

                stInitInfo.reqVersion = 0;
                stInitInfo.reserved = new int[128];
                stInitInfo.reqVersion = UCS.UCCMS_ENGINE_VERSION;
                UCS.UCSInitialize(ref stInitInfo);

            }
            catch (System.Exception)
            {
                m_canCM = false;
            }
        }
        ~ColorManagement() { }

        public void ApplyProfile(Bitmap ioBitmap, EnumColorSpace inColorSpace)
        {
            // GDI+ stores 24bpp rows as B,G,R bytes, with each row padded to a multiple of 4
            // bytes. Apply expects exactly this layout when bBmp is true.
            BitmapData bits = ioBitmap.LockBits(new Rectangle(0, 0, ioBitmap.Width, ioBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // Any colour space other than AdobeRGB uses the sRGB profile. The bitmap is unlocked
            // even when Apply throws.
            try
            {
                // The same pointer is passed as source and destination, and the source width
                // equals the width, so the conversion happens in place with matching row strides.
                // Apply's result is discarded.
                Apply((inColorSpace == EnumColorSpace.kEnumColorSpace_AdobeRGB ? m_aPath : m_sPath), (uint)ioBitmap.Width, (uint)ioBitmap.Height, bits.Scan0, bits.Scan0, true, (uint)ioBitmap.Width);
            }
            finally
            {
                ioBitmap.UnlockBits(bits);
            }
        }

        public void ApplyProfile( Bitmap inBitmap, EnumColorSpace inColorSpace, Bitmap outBitmap)
        {
            BitmapData bitsIn = inBitmap.LockBits(new Rectangle(0, 0, inBitmap.Width, inBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            BitmapData bitsOut = outBitmap.LockBits(new Rectangle(0, 0, outBitmap.Width, outBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb); 
            
            // Both buffers are walked with the output bitmap's size, each row at its own bitmap's
            // row length, so the input bitmap must be at least as large in each dimension.
            try
            {
                Apply((inColorSpace == EnumColorSpace.kEnumColorSpace_AdobeRGB ? m_aPath : m_sPath), (uint)bitsOut.Width, (uint)bitsOut.Height, bitsIn.Scan0, bitsOut.Scan0, true, (uint)bitsIn.Width);
            }
            finally
            {
                inBitmap.UnlockBits(bitsIn);
                outBitmap.UnlockBits(bitsOut);
            }
        }

        /// <summary>
        /// Returns true only if every engine step reports status 0. It returns false when colour
        /// management is disabled, when the screen has no profile, or when any engine call fails;
        /// in those cases the pixels may be unchanged or only partly converted. dwSrcWidth is used
        /// only on the bBmp path.
        /// </summary>
        private bool Apply(string pICCProfile, uint dwWidth, uint dwHeight, IntPtr pSrc, IntPtr pDst, bool bBmp, uint dwSrcWidth)
        {

            if (!m_canCM)
            {
                return false;
            }
            // The StringBuilder capacity and iLen both start at 4096, and iLen tells GetICMProfile
            // how large the buffer is.
            StringBuilder lpStr = new StringBuilder(4096);
            int iLen = 4096;
            // A DC for the null window is the screen DC. It is released straight after the profile
            // file name has been read into lpStr.
            IntPtr hScreenDC = GetDC(IntPtr.Zero);
            int iret = GetICMProfile(hScreenDC, ref iLen, lpStr);
            ReleaseDC(IntPtr.Zero, hScreenDC);
            if (iret == 0)
            {
                return false;
            }

            /*
             * Set up the source and destination profiles.
             */
            uint status = 0;

            UCS.ucsInitInfo stInitInfo;
            // The handles start at 0 so that the cleanup at the end releases only those actually
            // obtained.
            uint hSrcProfile = 0, hDstProfile = 0, hXform = 0;

            stInitInfo.reqVersion = 0;
            stInitInfo.reserved = new int[128];
            stInitInfo.reqVersion = UCS.UCCMS_ENGINE_VERSION;
            status = UCS.UCSInitialize(ref stInitInfo);

            if (status == 0)
            {
                UCS.ucsProfileDescriptor srcProf;
                UCS.ucsProfileDescriptor dstProf;

                srcProf = new UCS.ucsProfileDescriptor();
                dstProf = new UCS.ucsProfileDescriptor();

                // The source is the chosen working-space file, and the destination is the screen's
                // profile file, so the transform maps working-space colours to display colours.
                srcProf.filename = pICCProfile;
                srcProf.version = UCS.PROFILE_DESCRIPTOR_VERSION;
                srcProf.type = UCS.UCS_ONDISK;
                // ICC profile files are big-endian, so both descriptors declare that byte order.
                srcProf.byteOrder = UCS.UCS_BIG_ENDIAN;
                srcProf.reqVersion = UCS.UCCMS_ENGINE_VERSION;
                srcProf.reserved = new int[19];
                srcProf.openMode = UCS.UCS_READ;

                dstProf.filename = lpStr.ToString();
                dstProf.version = UCS.PROFILE_DESCRIPTOR_VERSION;
                dstProf.type = UCS.UCS_ONDISK;
                dstProf.byteOrder = UCS.UCS_BIG_ENDIAN;
                dstProf.reqVersion = UCS.UCCMS_ENGINE_VERSION;
                dstProf.reserved = new int[19];
                dstProf.openMode = UCS.UCS_READ;

                status = UCS.UCSOpenProfile(ref srcProf, ref hSrcProfile, UCS.UCS_READ);
                if (status == 0)
                {
                    // The destination profile is opened only after the source profile opened
                    // successfully.
                    status = UCS.UCSOpenProfile(ref dstProf, ref hDstProfile, UCS.UCS_READ);
                    if (status == 0)
                    {
                        /*
                         * Create a transform.
                         */
                        status = UCS.UCSCreateColorMatchingXform(ref srcProf, ref dstProf, 0, ref hXform, 0, 0, UCS.UCS_DEFAULT_OPTIMIZATION_HINTS, UCS.UCS_PERCEPTUAL);
                        // The transform above was requested with perceptual intent and default
                        // optimisation hints.
                        if (status == 0)
                        {
                            /*
                             * Enable caching on the transform.  If we're processing
                             * an image that has duplicated pixel values and args
                             * we could get a significant speed increase out of using
                             * Caching.
                             */
                            status = UCS.UCSEnableCache(hXform, UCS.UCS_DEFAULT_CACHE);
                            if (status == 0)
                            {
                                /*
                                 * Build pixmaps
                                 */

                                UCS.ucsPixmap inPixmap;
                                UCS.ucsPixmap outPixmap;

                                // Each pixmap gets four channel slots, but only three are used.
                                // The fourth slot gets 8 bits while its base address stays zero.
                                inPixmap = new UCS.ucsPixmap();
                                inPixmap.bits = new ushort[4];
                                inPixmap.baseAddr = new IntPtr[4];
                                inPixmap.bitOffsets = new ushort[4];
                                outPixmap = new UCS.ucsPixmap();
                                outPixmap.bits = new ushort[4];
                                outPixmap.baseAddr = new IntPtr[4];
                                outPixmap.bitOffsets = new ushort[4];

                                inPixmap.version = UCS.UCS_PIXMAP_VERSION;
                                inPixmap.numComps = 3;
                                // This whole-image pixel count and the unpadded rowBytes fit only
                                // packed rows. The bBmp path replaces the count with one row per
                                // call.
                                inPixmap.numPixels = dwWidth * dwHeight;
                                inPixmap.bits[0] = inPixmap.bits[1] = inPixmap.bits[2] = inPixmap.bits[3] = 8;
                                inPixmap.pixelDist = 3;
                                inPixmap.rowBytes = dwWidth * 3;
                                // On the non-bBmp path, channels 0, 1 and 2 are read from byte
                                // offsets 0, 1 and 2 of each pixel.
                                inPixmap.baseAddr[0] = pSrc;
                                inPixmap.baseAddr[1] = pSrc + 1;
                                inPixmap.baseAddr[2] = pSrc + 2;

                                outPixmap.version = UCS.UCS_PIXMAP_VERSION;
                                outPixmap.numComps = 3;
                                outPixmap.numPixels = dwWidth * dwHeight;
                                outPixmap.bits[0] = outPixmap.bits[1] = outPixmap.bits[2] = outPixmap.bits[3] = 8;
                                outPixmap.pixelDist = 3;
                                outPixmap.rowBytes = dwWidth * 3;
                                outPixmap.baseAddr[0] = pDst;
                                outPixmap.baseAddr[1] = pDst + 1;
                                outPixmap.baseAddr[2] = pDst + 2;

                                // Both public callers pass true, so they always take this
                                // row-by-row path.
                                if (bBmp)
                                {
                                    inPixmap.numPixels = dwWidth;
                                    outPixmap.numPixels = dwWidth;

                                    // This is the GDI+ row stride for 24bpp rows padded to 4
                                    // bytes. For a width of 5: 8*3*5 = 120, plus 31 is 151,
                                    // divided by 32 is 4, times 4 is 16 bytes, against 15 bytes of
                                    // pixel data. For a width of 4 the same steps give 12 bytes
                                    // with no padding.
                                    uint dwLineWidth = (8 * 3 * dwWidth + 31) / 32 * 4;
                                    // The source stride comes from the source bitmap's own width,
                                    // so in the two-bitmap overload the input rows may be longer
                                    // than the output rows.
                                    uint dwSrcLineWidth = (8 * 3 * dwSrcWidth + 31) / 32 * 4;
                                    uint i;
                                    for (i = 0; i < dwHeight; i++)
                                    {
                                        // The offsets are reversed (+2, +1, +0) because GDI+
                                        // stores B,G,R. Channel 0 is therefore red, as the engine
                                        // sees it.
                                        inPixmap.baseAddr[0] = new IntPtr(pSrc.ToInt64() + i * dwSrcLineWidth + 2);
                                        inPixmap.baseAddr[1] = new IntPtr(pSrc.ToInt64() + i * dwSrcLineWidth + 1);
                                        inPixmap.baseAddr[2] = new IntPtr(pSrc.ToInt64() + i * dwSrcLineWidth + 0);

                                        outPixmap.baseAddr[0] = new IntPtr(pDst.ToInt64() + i * dwLineWidth + 2);
                                        outPixmap.baseAddr[1] = new IntPtr(pDst.ToInt64() + i * dwLineWidth + 1);
                                        outPixmap.baseAddr[2] = new IntPtr(pDst.ToInt64() + i * dwLineWidth + 0);

                                        // The first failing row stops the loop. Earlier rows are
                                        // already converted, later rows stay untouched, and status
                                        // carries the failure to the return value.
                                        status = UCS.UCSMatchPixmap(hXform, ref inPixmap, ref outPixmap, IntPtr.Zero, 0);
                                        if (status != 0)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    /*
                                     * Do The Matching.
                                     */

                                    status = UCS.UCSMatchPixmap(hXform, ref inPixmap, ref outPixmap, IntPtr.Zero, 0);
                                }
                            }
                        }
                    }
                }
            }

            // Cleanup runs whichever step failed. Caching is disabled before the transform is
            // disposed.
            if (hXform != 0)
            {
                UCS.UCSDisableCache(hXform);
                UCS.UCSDisposeXform(hXform);
            }
            
            if (hSrcProfile != 0)
            {
                UCS.UCSCloseProfile(hSrcProfile);
            }
            if (hDstProfile != 0)
            {
                UCS.UCSCloseProfile(hDstProfile);
            }

            // This pairs with the UCSInitialize call made earlier in this same Apply call.
            UCS.UCSTerminate();
            return (status == 0);
        }
    }
}
