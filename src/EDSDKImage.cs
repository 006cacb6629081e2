/*
 * Loads a camera image file through the LibraryCom and EDSDKOriginal native calls, reads its
 * shooting metadata and GPS fields, and turns decoded RGB data into GDI+ bitmaps. Initialize opens
 * a file stream and image ref, fills the metadata fields, records orientation and color space,
 * builds a thumbnail bitmap unless the image carries encrypted data, then releases every native
 * handle it opened. ViewImage and GetThumbnailValidRect reopen the file on each call and close it
 * again, while ImageFromStream and ImageFromStreamWithEffectiveRect decode from a stream the
 * caller owns. All three decoders copy packed RGB into 4-byte-aligned BGR rows and then apply the
 * orientation and color space that Initialize stored, so Initialize should run first. DisposeAll,
 * also called by the finalizer, frees whatever handles and bitmap remain.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Globalization;

namespace WeldaVia
{
    class EDSDKImage
    {
        /// <summary>
        /// Property IDs passed to LibraryCom.GetProperty by Initialize; each read is optional, and
        /// a nonzero result leaves the matching field at its default.
        /// </summary>
        private const UInt32 kPropID_ProductName = 2;
        private const UInt32 kPropID_BodyID = 3;
        private const UInt32 kPropID_MakerName = 5;
        private const UInt32 kPropID_DateTime = 6;
        private const UInt32 kPropID_Orientation = 258;
        private const UInt32 kPropID_ColorSpace = 269;
        private const UInt32 kPropID_GPSVersionID = 2048;
        private const UInt32 kPropID_GPSLatitudeRef = 2049;
        private const UInt32 kPropID_GPSLatitude = 2050;
        private const UInt32 kPropID_GPSLongitudeRef = 2051;
        private const UInt32 kPropID_GPSLongitude = 2052;
        private const UInt32 kPropID_GPSAltitudeRef = 2053;
        private const UInt32 kPropID_GPSAltitude = 2054;
        private const UInt32 kPropID_GPSTimeStamp = 2055;
        private const UInt32 kPropID_GPSStatus = 2057;
        private const UInt32 kPropID_GPSMapDatum = 2066;
        private const UInt32 kPropID_GPSDateStamp = 2077;

        /// <summary>
        /// Orientation property values that Initialize maps to RotateFlipType; any other value, or
        /// a failed read, leaves m_orientation at its default of RotateNoneFlipNone.
        /// </summary>
        private const UInt32 kOrientation_Normal = 1;
        private const UInt32 kOrientation_Rotate180 = 3;
        private const UInt32 kOrientation_Rotate90 = 6;
        private const UInt32 kOrientation_Rotate270 = 8;

        /// <summary>
        /// Native handles shared by Initialize, ViewImage and GetThumbnailValidRect; each of those
        /// methods releases them and sets them back to IntPtr.Zero before returning, so they are
        /// only non-zero during a call.
        /// </summary>
        private IntPtr m_imageRef = IntPtr.Zero;
        private IntPtr m_srcStream = IntPtr.Zero;

        /// <summary>
        /// Set by Initialize and applied by every decoder after the pixels are copied, so bitmaps
        /// made before Initialize runs are not rotated.
        /// </summary>
        private RotateFlipType m_orientation;

        private String m_fullPath;

        private Bitmap m_bitmap;

        /// <summary>
        /// For EOS with encrypted thumbnail
        /// </summary>
        private IntPtr m_hImage = IntPtr.Zero;

        /// <summary>
        /// Size of the thumbnail Initialize built, taken before RotateFlip, so for a 90 or 270
        /// degree orientation these are swapped relative to m_bitmap's own Width and Height.
        /// </summary>
        private Int32 m_width, m_height;
        /// <summary>
        /// Opens a separate read-only stream on the same file for callers such as ImageFromStream;
        /// the caller owns it and must release it with ReleaseSrcStream, since DisposeAll only
        /// releases m_srcStream.
        /// </summary>
        public IntPtr CreateSrcStream()
        {
            IntPtr srcStream = IntPtr.Zero;
            LibraryCom.EdsCreateFileStream(m_fullPath, EDSDKOriginal.EdsFileCreateDisposition.OpenExisting, EDSDKOriginal.EdsAccess.Read, out srcStream);
            return srcStream;
        }

        public void ReleaseSrcStream(IntPtr inSrcStream)
        {
            LibraryCom.EdsRelease(inSrcStream);
        }

        public Bitmap Bitmap
        {
            get { return m_bitmap; }
            // Stores a clone, so the caller keeps ownership of the bitmap it passed in and may
            // dispose it; the previous bitmap is disposed first, and a null value throws on Clone.
            set
            {
                if (m_bitmap != null)
                    m_bitmap.Dispose();
                m_bitmap = (Bitmap)value.Clone();
            }
        }
        /// <summary>
        /// For disposing the bitmap.
        /// </summary>
        public void DisposeThumbnail()
        {
            // Frees only the managed thumbnail; native handles and metadata fields are left as
            // they are.
            if (m_bitmap != null)
                m_bitmap.Dispose();
            m_bitmap = null;
        }

        public int Width { get { return m_width; } }
        public int Height { get { return m_height; } }


        private String m_makerName;

        public String MakerName { get { return m_makerName; } }


        /// <summary>
        /// The IsValid flags stay false unless the matching GetProperty call returned 0, so callers
        /// should check them before reading the value properties.
        /// </summary>
        private bool m_IsValidModelName = false;
        private String m_modelName;
        public bool IsValidModelName { get { return m_IsValidModelName; } }
        public String ModelName { get { return m_modelName; } }

        private String m_dateTime;
        public String DateTime { get { return m_dateTime; } }

        private bool m_IsValidBodyID = false;
        private UInt32 m_bodyID;
        public bool IsValidBodyID { get { return m_IsValidBodyID; } }
        public UInt32 BodyID { get { return m_bodyID; } }

        private UInt32 m_XMCID;

        public UInt32 XMCID { get { return m_XMCID; } }


        /// <summary>
        /// When the GPS version property is readable, every GPS string starts as "-" and is
        /// replaced only by a subfield that reads successfully; without it they stay null.
        /// </summary>
        private bool m_IsValidGPS = false;
        private String m_GPSLatitude;
        private String m_GPSLongitude;
        private String m_GPSAltitude;
        private String m_GPSMapDatNum;
        private String m_GPSTime;
        private String m_GPSStatus;

        public bool IsValidGPS { get { return m_IsValidGPS; } }
        public String GPSLatitude { get { return m_GPSLatitude; } }
        public String GPSLongitude { get { return m_GPSLongitude; } }
        public String GPSAltitude { get { return m_GPSAltitude; } }
        public String GPSMapDatNum { get { return m_GPSMapDatNum; } }
        public String GPSTime { get { return m_GPSTime; } }
        public String GPSStatus { get { return m_GPSStatus; } }

        /// <summary>
        /// Both flags are true only when the offset call succeeded and returned a nonzero offset;
        /// m_hasEncData also decides whether Initialize decodes a thumbnail at all.
        /// </summary>
        private bool m_hasMacData = false;
        private bool m_hasEncData = false;

        public bool MacData { get { return m_hasMacData; } }
        public bool EncData { get { return m_hasEncData; } }
        private bool m_IsMultipleExposure = false;
        public bool IsMultipleExposure { get { return m_IsMultipleExposure; } }

        private bool m_isJPEG = false;
        public bool IsJPEG { get { return m_isJPEG; } }

        /// <summary>
        /// Stays sRGB unless Initialize reads a color space value of 2, and is passed to
        /// ColorManagement.ApplyProfile for every decoded bitmap.
        /// </summary>
        private ColorManagement.EnumColorSpace m_ColorSpace = ColorManagement.EnumColorSpace.kEnumColorSpace_sRGB;

        public EDSDKImage(String inFullPath)
        {
            m_fullPath = inFullPath;
            // The comparison ignores case, so ".jpg", ".JPG" and ".jpeg" all set m_isJPEG; a path
            // with no extension yields an empty string and leaves it false.
            String ex = Path.GetExtension(m_fullPath);
            if (String.Compare(ex, ".JPG", true) == 0 || String.Compare(ex, ".JPEG", true) == 0)
                m_isJPEG = true;
		}

        public void DisposeAll()
        {
            // Each handle is zeroed after release so that a second call, such as the finalizer
            // running after an explicit DisposeAll, does not release it again.
            if (m_imageRef != IntPtr.Zero)
                LibraryCom.EdsRelease(m_imageRef);
            m_imageRef = IntPtr.Zero;

            if (m_srcStream != IntPtr.Zero)
                LibraryCom.EdsRelease(m_srcStream);
            m_srcStream = IntPtr.Zero;

            if (m_hImage != IntPtr.Zero)
                Marshal.FreeHGlobal(m_hImage);
            m_hImage = IntPtr.Zero;

            if (m_bitmap != null)
                m_bitmap.Dispose();
            m_bitmap = null;
        }

        ~EDSDKImage()
        {
            DisposeAll();
        }

        /// <summary>
        /// Integer division truncates, so the product equals value only when it is divisible by 4:
        /// 12 gives 3*4 = 12 and true, while 14 gives 3*4 = 12 and false.
        /// </summary>
        private bool IsMultiple4(Int32 value)
        {
            if (value == ((value / 4) * 4))
                return true;
            return false;
        }

        /// <summary>
        /// Formats a three-part rational as degrees, minutes and seconds. Denominator2 1 means whole
        /// minutes with seconds of their own (e.g. 4500/100 gives 45"), 0 gives "-", and any other
        /// value, or seconds with denominator 0, means fractional minutes.
        /// </summary>
        private String GetDMSStrFromRational(EDSDKOriginal.EdsRational3 inRational)
        {
            // The localized degree label plus a space goes between the degrees and minutes in
            // every formatted branch.
            string strDegree = WeldaVia.Strings.LocalizeString.String_GPSDegree + " ";
            string strAngle = "";
            double tempsec;
            long dSec;
            if (inRational.Denominator2 == 1 && inRational.Denominator3 != 0)
            {
                strAngle = String.Format("{0:D2}", inRational.Numerator1) + strDegree
                    + String.Format("{0:D2}", inRational.Numerator2) + "' "
                    + String.Format("{0:D2}", inRational.Numerator3 / inRational.Denominator3) + "\" ";

            }
            else if (inRational.Denominator2 == 0)
            {
                strAngle = "-";
            }
            else
            {
                // This is the remainder of Numerator2 over Denominator2, the part of a minute left
                // after whole minutes, kept in units of 1/Denominator2.
                tempsec = inRational.Numerator2 - ((inRational.Numerator2 / (Int64)inRational.Denominator2) * (Int64)inRational.Denominator2);
                // The remainder is scaled to seconds and rounded to the nearest: Numerator2 4530
                // over 100 gives 45 minutes, remainder 30, and 30*60/100 + 0.5 = 18.5, truncated
                // to 18 seconds.
                dSec = (Int64)(tempsec * 60 / (Int64)inRational.Denominator2 + 0.5);

                strAngle=String.Format("{0:D2}", inRational.Numerator1) + strDegree
                + String.Format("{0:D2}", inRational.Numerator2 / (Int64)inRational.Denominator2)
                + "' " + String.Format("{0:D2}", dSec) + "\" ";
            }
            return strAngle;
        }

        /// <summary>
        /// Opens the file if no stream or image ref is open yet, reads every metadata field, then
        /// decodes the thumbnail into m_bitmap, and finally releases all native handles. Each
        /// metadata read checks its own result, so one missing property does not stop the others;
        /// only a failure to open the stream or create the image ref skips the metadata block.
        /// </summary>
        public Boolean Initialize()
        {
            EDSDKOriginal.EdsImageInfo imageInfo = new EDSDKOriginal.EdsImageInfo();
            imageInfo.EffectiveRect.point.x = 0;
            imageInfo.EffectiveRect.point.y = 0;
            imageInfo.EffectiveRect.size.width = 0;
            imageInfo.EffectiveRect.size.height = 0;

            UInt32 lErr = 0;
            IntPtr lMemStream = IntPtr.Zero;
            EDSDKOriginal.EdsRect srcRect;
            EDSDKOriginal.EdsSize dstSize;
            dstSize.width = 0;
            dstSize.height = 0;

            // Existing handles are reused, and the image ref is created only after the stream
            // opened; lErr carries the first failure forward and gates every later step.
            if (m_srcStream == IntPtr.Zero)
                lErr = LibraryCom.EdsCreateFileStream(m_fullPath, EDSDKOriginal.EdsFileCreateDisposition.OpenExisting, EDSDKOriginal.EdsAccess.Read, out m_srcStream);
            if (m_imageRef == IntPtr.Zero && lErr == 0)
                lErr = LibraryCom.EdsCreateImageRef(m_srcStream, out m_imageRef);

            // Initialize always decodes from the thumbnail source, whatever the image's full size.
            EDSDKOriginal.EdsImageSource imageSource = EDSDKOriginal.EdsImageSource.Thumbnail;

            if (lErr == 0)
            {
                String strCamModelName;
                UInt32 dID = 0, dOrientation;

                // The same string variable is reused for maker and model; each value is copied to
                // its field only when its own call returns 0.
                UInt32 dwError = LibraryCom.GetProperty(m_imageRef, kPropID_MakerName, 0, out strCamModelName);
                if (dwError == 0)
                    m_makerName = strCamModelName;

                dwError = LibraryCom.GetProperty(m_imageRef, kPropID_ProductName, 0, out strCamModelName);
                if (dwError == 0)
                {
                    m_IsValidModelName = true;
                    m_modelName = strCamModelName;
                }

                EDSDKOriginal.EdsTime tTime;
                dwError = LibraryCom.GetProperty(m_imageRef, kPropID_DateTime, 0, out tTime);
                if (dwError == 0)
                {
                    // Parts are joined as month/day/year hour:minute:second with no zero padding,
                    // so single-digit values stay one digit wide.
                    m_dateTime = System.Convert.ToString(tTime.Month) + "/" + System.Convert.ToString(tTime.Day) + "/" + System.Convert.ToString(tTime.Year)
                        + " " + System.Convert.ToString(tTime.Hour) + ":" + System.Convert.ToString(tTime.Minute) + ":" + System.Convert.ToString(tTime.Second);
                }

                dwError = LibraryCom.GetProperty(m_imageRef, kPropID_BodyID, 0, out dID);
                if (dwError == 0)
                {
                    m_IsValidBodyID = true;
                    m_bodyID = dID;
                }

                UInt32 colorSpace;
                dwError = LibraryCom.GetProperty(m_imageRef, kPropID_ColorSpace, 0, out colorSpace);

                // Only the value 2 switches to AdobeRGB; every other value keeps the sRGB default.
                if (colorSpace == 2)
                {
                    m_ColorSpace = ColorManagement.EnumColorSpace.kEnumColorSpace_AdobeRGB;
                }

                m_XMCID = 0;
                // The XMCID is read from the source stream rather than from the image ref.
                dwError = LibraryCom.GetXMCID(m_srcStream, out m_XMCID);

                UInt32 lMacOffset = 0;
                UInt32 lEncDataOffset = 0;

                dwError = LibraryCom.GetMacOffset(m_imageRef, out lMacOffset);
                if (dwError == 0 && lMacOffset != 0)
                    m_hasMacData = true;

                dwError = LibraryCom.GetEncDataOffset(m_imageRef, out lEncDataOffset);
                if (dwError == 0 && lEncDataOffset != 0)
                    m_hasEncData = true;

                //GPS data
                EDSDKOriginal.EdsRational3 rationalLatitude = new EDSDKOriginal.EdsRational3();
                EDSDKOriginal.EdsRational3 rationalLongitude = new EDSDKOriginal.EdsRational3();
                EDSDKOriginal.EdsRational rationalAltitude = new EDSDKOriginal.EdsRational();
                EDSDKOriginal.EdsRational3 rationalTime = new EDSDKOriginal.EdsRational3();
                String strVersion;

                // Readability of the GPS version property alone decides IsValidGPS; its value is
                // not otherwise used.
                dwError = LibraryCom.GetProperty(m_imageRef, kPropID_GPSVersionID, 0, out strVersion);
                if (dwError == 0)
                {
                    m_IsValidGPS = true;
                    m_GPSStatus = "-";
                    m_GPSTime = "-";
                    m_GPSLatitude = "-";
                    m_GPSLongitude = "-";
                    m_GPSAltitude = "-";
                    m_GPSMapDatNum = "-";

                    String strData;
                    // The reference string is read first and the coordinate only if that
                    // succeeded, so dwError after this pair is nonzero when either read failed;
                    // the reference text is appended after the degrees, minutes and seconds.
                    dwError = LibraryCom.GetProperty(m_imageRef, kPropID_GPSLatitudeRef, 0, out strData);
                    if (dwError == 0)
                    {
                        dwError = LibraryCom.GetProperty(m_imageRef, kPropID_GPSLatitude, 0,
                            ref rationalLatitude);
                    }
                    if (dwError == 0)
                    {
                        m_GPSLatitude = GetDMSStrFromRational(rationalLatitude) + strData;

                    }

                    dwError = LibraryCom.GetProperty(m_imageRef, kPropID_GPSLongitudeRef, 0, out strData);
                    if (dwError == 0)
                    {
                        dwError = LibraryCom.GetProperty(m_imageRef, kPropID_GPSLongitude, 0,
                            ref rationalLongitude);
                    }
                    if (dwError == 0)
                    {
                        m_GPSLongitude = GetDMSStrFromRational(rationalLongitude) + strData;
                    }


                    String strFlag;
                    dwError = LibraryCom.GetProperty(m_imageRef, kPropID_GPSAltitudeRef, 0, out strFlag);
                    if (dwError == 0)
                    {
                        dwError = LibraryCom.GetProperty(m_imageRef, kPropID_GPSAltitude, 0,
                            ref rationalAltitude);
                    }
                    if (dwError == 0)
                    {
                        string strAltitudeFlag = "";
                        // The first character is compared with the code value 1, not the digit
                        // '1', and only that value adds a leading minus sign.
                        if (strFlag.Length > 0)
                        {
                            if (strFlag[0] == 1)
                                strAltitudeFlag = "-";
                        }
                        // A zero denominator would divide by zero, so it shows "-"; otherwise
                        // 12345/100 formats as "123.45m", with the decimal separator of the
                        // current culture.
                        if (rationalAltitude.Denominator == 0)
                        {
                            m_GPSAltitude = "-";
                        }
                        else
                        {
                            m_GPSAltitude = strAltitudeFlag + String.Format("{0:F2}", (double)(UInt32)rationalAltitude.Numerator / rationalAltitude.Denominator) + "m";
                        }
                    }

                    String strStr;
                    dwError = LibraryCom.GetProperty(m_imageRef, kPropID_GPSMapDatum, 0, out strStr);
                    if (dwError == 0)
                    {
                        m_GPSMapDatNum = strStr;
                    }

                    // The date stamp read gates the time stamp read, and strStr keeps the date
                    // text for parsing below.
                    dwError = LibraryCom.GetProperty(m_imageRef, kPropID_GPSDateStamp, 0, out strStr);
                    if (dwError == 0)
                    {
                        dwError = LibraryCom.GetProperty(m_imageRef, kPropID_GPSTimeStamp, 0,
                            ref rationalTime);
                    }
                    if (dwError == 0)
                    {
                        if ((rationalTime.Denominator1 == 0) || (rationalTime.Denominator2 == 0)
                            || (rationalTime.Denominator3 == 0))
                        {
                            m_GPSTime = "-";
                        }
                        else
                        {
                            // Each part is divided as doubles and truncated toward zero, so 9/1,
                            // 5/1 and 4550/100 give 9, 5 and 45, shown as 09:05:45 after the date.
                            Int64 hour = (Int64)((double)rationalTime.Numerator1 / (double)(rationalTime.Denominator1));
                            Int64 minute = (Int64)((double)rationalTime.Numerator2 / (double)(rationalTime.Denominator2));
                            Int64 second = (Int64)((double)(rationalTime.Numerator3) / (double)(rationalTime.Denominator3));
                            // Expects "yyyy:MM:dd". A date stamp in any other form, or an empty
                            // one, leaves the time at "-".
                            System.DateTime dt;
                            if ((hour >= 0) && (minute >= 0) && (second >= 0)
                                && System.DateTime.TryParseExact(strStr, "yyyy':'MM':'dd", System.Globalization.DateTimeFormatInfo.InvariantInfo,
                                    System.Globalization.DateTimeStyles.None, out dt))
                            {
                                // The short date pattern of the current culture is used, so the
                                // displayed date order follows the user's settings.
                                m_GPSTime = dt.Date.ToShortDateString();

                                m_GPSTime = m_GPSTime +" "+ String.Format("{0:D2}", hour)
                                    +":"+String.Format("{0:D2}", minute) +":"+ String.Format("{0:D2}", second);
                            }
                        }
                    }

                    dwError = LibraryCom.GetProperty(m_imageRef, kPropID_GPSStatus, 0, out strStr);
                    if (dwError == 0)
                    {
                        // "A" in either case maps to the localized OK text; any other readable
                        // status maps to NG.
                        if (String.Compare(strStr, "A", true) == 0)
                        {
                            m_GPSStatus = WeldaVia.Strings.LocalizeString.String_OK;
                        }
                        else
                        {
                            m_GPSStatus = WeldaVia.Strings.LocalizeString.String_NG;
                        }
                    }
                }


                // Only the four known orientation values change m_orientation; mirrored or unknown
                // values leave it as it was.
                dwError = LibraryCom.GetProperty(m_imageRef, kPropID_Orientation, 0, out dOrientation);
                if (dwError == 0)
                {
                    if (dOrientation == kOrientation_Normal)
                    {
                        m_orientation = RotateFlipType.RotateNoneFlipNone;
                    }
                    else if (dOrientation == kOrientation_Rotate90)
                    {
                        m_orientation = RotateFlipType.Rotate90FlipNone;
                    }
                    else if (dOrientation == kOrientation_Rotate270)
                    {
                        m_orientation = RotateFlipType.Rotate270FlipNone;
                    }
                    else if (dOrientation == kOrientation_Rotate180)
                    {
                        m_orientation = RotateFlipType.Rotate180FlipNone;
                    }
                }

                // The flag is recomputed on each call, so a failed query leaves it false rather
                // than keeping an older value.
                bool isMultiple = false;
                LibraryCom.EdsSecMultipleExposure multiple = new LibraryCom.EdsSecMultipleExposure();
                lErr = LibraryCom.GetMultipleExposure(m_imageRef, ref multiple);
                if (lErr == 0 && multiple.MultipleExposure != 0)
                    isMultiple = true;
                m_IsMultipleExposure = isMultiple;

                // For the EOS images with encrypted thumbnail (5DMarkII, 50D, 500D)
                if (m_hasEncData)
                {
                    // For encrypted data the thumbnail is not queried: a fixed 160x120 frame with
                    // a 160x106 effective area is recorded, swapped to 120x160 and 106x160 for 90
                    // and 270 degree orientations. In this branch no bitmap is decoded, because
                    // the decode block below runs only when m_hasEncData is false.
                    imageInfo.ComponentDepth = 8;
                    imageInfo.EffectiveRect.point.x = 0;
                    imageInfo.EffectiveRect.point.y = 0;
                    imageInfo.EffectiveRect.size.width = 160;
                    imageInfo.EffectiveRect.size.height = 106;
                    
                    imageInfo.Width = 160;
                    imageInfo.Height = 120;

                    if (m_orientation == RotateFlipType.Rotate90FlipNone || m_orientation == RotateFlipType.Rotate270FlipNone)
                    {
                        // invert width and height
                        UInt32 tmp = imageInfo.Width;
                        imageInfo.Width = imageInfo.Height;
                        imageInfo.Height = tmp;

                        Int32 tmp2 = imageInfo.EffectiveRect.size.width;
                        imageInfo.EffectiveRect.size.width = imageInfo.EffectiveRect.size.height;
                        imageInfo.EffectiveRect.size.height = tmp2;
                    }
                }
                else
                {
                    // The thumbnail's own info supplies the effective rectangle used as both
                    // source rect and output size below.
                    lErr = LibraryCom.EdsGetImageInfo(m_imageRef, EDSDKOriginal.EdsImageSource.Thumbnail, out imageInfo);
                }
            }

            // For the EOS images with encrypted thumbnail (5DMarkII, 50D, 500D)
            if (!m_hasEncData)
            {
                if (lErr == 0)
                {
                    // A memory stream of initial size 0 receives the decoded RGB data; it is
                    // released at the end of this method whatever happens.
                    lErr = LibraryCom.EdsCreateMemoryStream(0, out lMemStream);
				}

                if (lErr == 0)
                {
                    // Source rect and destination size are both the effective rectangle, so the
                    // thumbnail is decoded at its native size without scaling.
                    srcRect = imageInfo.EffectiveRect;
                    dstSize = imageInfo.EffectiveRect.size;

                    lErr = LibraryCom.EdsGetImage(m_imageRef, imageSource, EDSDKOriginal.EdsTargetImageType.RGB, srcRect, dstSize, lMemStream);
				}

                Int32 startPosX = 0;
                Int32 startPosY = 0;
                Int32 endPosX = dstSize.width;
                Int32 endPosY = dstSize.height;

                // For model names starting with "EOS" in any case, a decoded size of exactly
                // 160x120 keeps 106 rows from row 7 onward, and 120x160 keeps 106 columns from
                // column 7; other sizes and a null or short model name are copied whole.
                if (m_modelName != null && m_modelName.Length >= 3 && String.Compare(m_modelName.Substring(0, 3), "EOS", true) == 0)
                {
                    if (dstSize.width > dstSize.height)
                    {
                        if (dstSize.width == 160 && dstSize.height == 120)
                        {
                            startPosY = 7;
                            endPosY = 106;
                            dstSize.height = 106;
                        }
                    }
                    else
                    {
                        if (dstSize.height == 160 && dstSize.width == 120)
                        {
                            startPosX = 7;
                            endPosX = 106;
                            dstSize.width = 106;
                        }
                    }
                }

                if (lErr == 0)
                {
                    IntPtr lAddr = IntPtr.Zero;
                    lErr = LibraryCom.EdsGetPointer(lMemStream, out lAddr);

                    // Each output row is padded up to a multiple of 4 bytes, the stride GDI+ uses
                    // for 24-bit bitmaps: width 106 gives 318 bytes rounded to 320, while width
                    // 160 gives 480 with no padding.
                    int nRowThumbSize = (dstSize.width * 3 + 3) / 4 * 4;
                    int nTotalThumbSize = nRowThumbSize * dstSize.height;

                    // Only nTotalThumbSize bytes are copied into the bitmap; the extra 1024 bytes
                    // are never written to by the loop.
                    byte[] bits = new byte[nTotalThumbSize + 1024];

                    int i = 0;

                    int xIn = 0, yIn = 0, xOut = 0, yOut = 0;

                    yIn = startPosY;
                    // endPosY and endPosX act as counts, not end positions, so with startPosY 7
                    // and endPosY 106 the rows read are 7 through 112.
                    while (yIn < endPosY + startPosY)
                    {
                        xOut = 0;

                        for (i = startPosX; i < endPosX + startPosX; i++)
                        {
                            // calc memory offset
                            xIn = i;

                            // The source is packed RGB with no row padding, so the input index uses
                            // the full source width even where dstSize.width was reduced to 106
                            // above.
                            int nIndexIn = (xIn + yIn * imageInfo.EffectiveRect.size.width) * 3;
                            // This reduces to xOut*3 + yOut*nRowThumbSize, so each output row
                            // starts on its padded stride; for width 106, row 2 starts at byte
                            // 640.
                            int nIndexOut = (xOut + yOut * endPosX) * 3 + (nRowThumbSize - endPosX * 3) * yOut;

                            // Format24bppRgb keeps bytes in blue, green, red order in memory, so
                            // the source RGB triple is written reversed.
                            bits[nIndexOut + 0] = Marshal.ReadByte(lAddr, nIndexIn + 2);
                            bits[nIndexOut + 1] = Marshal.ReadByte(lAddr, nIndexIn + 1);
                            bits[nIndexOut + 2] = Marshal.ReadByte(lAddr, nIndexIn + 0);

                            xOut++;
                        }
                        yIn++;
                        yOut++;
                    }

                    // BITMAP
                    m_bitmap = new Bitmap(dstSize.width, dstSize.height);

                    Rectangle rect = new Rectangle(0, 0, m_bitmap.Width, m_bitmap.Height);

                    BitmapData data = m_bitmap.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    IntPtr b = data.Scan0;

                    Marshal.Copy(bits, 0, b, nTotalThumbSize);

                    m_bitmap.UnlockBits(data);

                    if (m_bitmap != null)
                    {
                        // Rotation and the color profile are applied only after the pixels are in
                        // place, so the copy loop always works in the decoded, unrotated layout.
                        m_bitmap.RotateFlip(m_orientation);
                        
                        ColorManagement cm = ColorManagement.Instance;
                        cm.ApplyProfile(m_bitmap, m_ColorSpace);
                    }
                    

                    m_width = dstSize.width;
                    m_height = dstSize.height;
                }
            }

            // Every native handle is released here on all paths, so after Initialize no stream or
            // image ref stays open and later calls reopen the file.
            if (lMemStream != IntPtr.Zero)
                EDSDKOriginal.EdsRelease(lMemStream);

            if (m_imageRef != IntPtr.Zero)
                EDSDKOriginal.EdsRelease(m_imageRef);
            m_imageRef = IntPtr.Zero;

            if (m_srcStream != IntPtr.Zero)
                EDSDKOriginal.EdsRelease(m_srcStream);
            m_srcStream = IntPtr.Zero;

            return true;
        }

        /// <summary>
        /// Get valid rect of thumbnail 
        /// </summary>
        /// <param name="outRect"></param>
        /// <returns></returns>
        public UInt32 GetThumbnailValidRect(ref LibraryCom.EdsSecThumbnailValidRect outRect)
        {
            // Any handles left open are dropped first so the file is opened fresh; the method
            // closes them again before returning and returns the result code of the valid-rect
            // query.
            if (m_imageRef != IntPtr.Zero)
                LibraryCom.EdsRelease(m_imageRef);
            m_imageRef = IntPtr.Zero;

            if (m_srcStream != IntPtr.Zero)
                LibraryCom.EdsRelease(m_srcStream);
            m_srcStream = IntPtr.Zero;

            UInt32 lErr = 0;

            lErr = LibraryCom.EdsCreateFileStream(m_fullPath, EDSDKOriginal.EdsFileCreateDisposition.OpenExisting, EDSDKOriginal.EdsAccess.Read, out m_srcStream);
            if (lErr == 0)
                lErr = LibraryCom.EdsCreateImageRef(m_srcStream, out m_imageRef);

            lErr = LibraryCom.GetThumbnailValidRect(m_imageRef, ref outRect);

            if (m_imageRef != IntPtr.Zero)
                LibraryCom.EdsRelease(m_imageRef);
            m_imageRef = IntPtr.Zero;

            if (m_srcStream != IntPtr.Zero)
                LibraryCom.EdsRelease(m_srcStream);
            m_srcStream = IntPtr.Zero;

            return lErr;
        }

        /// <summary>
        /// Reopens the file, decodes inImageSource at full size or scaled to fit viewW by viewH,
        /// falls back to the Preview source if that fails, and returns a new bitmap the caller
        /// owns. The result is rotated and color-managed using the orientation and color space
        /// Initialize stored.
        /// </summary>
        public Bitmap ViewImage(EDSDKOriginal.EdsImageSource inImageSource, bool bOrgSize, Int32 viewW, Int32 viewH)
        {
            UInt32 lErr = 0;
            EDSDKOriginal.EdsImageInfo imageInfo;
            IntPtr lMemStream = IntPtr.Zero;
            EDSDKOriginal.EdsRect srcRect;
            EDSDKOriginal.EdsSize dstSize;
            dstSize.width = 0;
            dstSize.height = 0;
            Bitmap bitmap = null;

            if (m_imageRef != IntPtr.Zero)
            {
                LibraryCom.EdsRelease(m_imageRef);
            }
            m_imageRef = IntPtr.Zero;

            if (m_srcStream != IntPtr.Zero)
            {
                LibraryCom.EdsRelease(m_srcStream);
            }
            m_srcStream = IntPtr.Zero;

            lErr = LibraryCom.EdsCreateFileStream(m_fullPath, EDSDKOriginal.EdsFileCreateDisposition.OpenExisting, EDSDKOriginal.EdsAccess.Read, out m_srcStream);
            if (lErr == 0)
                lErr = LibraryCom.EdsCreateImageRef(m_srcStream, out m_imageRef);

            if (lErr == 0)
                lErr = LibraryCom.EdsCreateMemoryStream(0, out lMemStream);

            if (lErr == 0)
            {
                // change not to thumbnail
                lErr = LibraryCom.EdsGetImageInfo(m_imageRef, inImageSource, out imageInfo);

                if (lErr == 0)
                {
                    imageInfo.EffectiveRect.point.x = 0;
                    imageInfo.EffectiveRect.point.y = 0;
                    imageInfo.EffectiveRect.size.width = (Int32)imageInfo.Width;
                    imageInfo.EffectiveRect.size.height = (Int32)imageInfo.Height;

                    srcRect = imageInfo.EffectiveRect;
                    dstSize = imageInfo.EffectiveRect.size;

                    // view size conversion
                    if (!bOrgSize)
                    {
                        double Rate_X, Rate_Y;
                        // The larger ratio is used, so the image fills one view dimension and fits
                        // inside the other. For example 6000x4000 into 600x600 gives ratios 10
                        // and 6.67, and the result is 600x400.
                        Rate_X = (double)dstSize.width / (double)viewW;
                        Rate_Y = (double)dstSize.height / (double)viewH;

                        double Rate = Rate_X;
                        if (Rate_X >= Rate_Y)
                            ;
                        else
                            Rate = Rate_Y;

                        dstSize.width = (Int32)(dstSize.width / Rate);
                        dstSize.height = (Int32)(dstSize.height / Rate);
                    }

                    lErr = LibraryCom.EdsGetImage(m_imageRef, inImageSource, EDSDKOriginal.EdsTargetImageType.RGB, srcRect, dstSize, lMemStream);
                }

                // if JPEG, thumbnail not possible, and change to qvga
                if (lErr != 0)
                {
                    // Any failure in reading the info or decoding the requested source retries
                    // with the Preview source at its full size, ignoring bOrgSize and the view
                    // size.
                    lErr = LibraryCom.EdsGetImageInfo(m_imageRef, EDSDKOriginal.EdsImageSource.Preview, out imageInfo);

                    if (lErr == 0)
                    {
                        imageInfo.EffectiveRect.point.x = 0;
                        imageInfo.EffectiveRect.point.y = 0;
                        imageInfo.EffectiveRect.size.width = (Int32)imageInfo.Width;
                        imageInfo.EffectiveRect.size.height = (Int32)imageInfo.Height;

                        srcRect = imageInfo.EffectiveRect;
                        dstSize = imageInfo.EffectiveRect.size;

                        lErr = LibraryCom.EdsGetImage(m_imageRef, EDSDKOriginal.EdsImageSource.Preview, EDSDKOriginal.EdsTargetImageType.RGB, srcRect, dstSize, lMemStream);
                    }
                }
            }

            if (lErr == 0)
            {
                if (dstSize.width <= 0 || dstSize.height <= 0)
                {
                    return null;
                }

                IntPtr lAddr = IntPtr.Zero;
                lErr = EDSDKOriginal.EdsGetPointer(lMemStream, out lAddr);

                // Rows are padded to 4 bytes as in Initialize; for width 101, 303 bytes become
                // 304, one padding byte per row.
                int nRowThumbSize = (dstSize.width * 3 + 3) / 4 * 4;
                int nTotalThumbSize = nRowThumbSize * dstSize.height;

                byte[] bits = new byte[nTotalThumbSize];

                int i = 0;

                int yOut = 0;

                for (yOut = 0; yOut < dstSize.height; yOut++)
                {
                    for (i = 0; i < dstSize.width; i++)
                    {
                        int nIndexIn = (i + yOut * dstSize.width) * 3;
                        // Adding the padding once per earlier row gives i*3 + yOut*nRowThumbSize,
                        // the padded position of the same pixel.
                        int nIndexOut = nIndexIn + (nRowThumbSize - dstSize.width * 3) * yOut;

                        // Bytes are reversed from RGB to the blue, green, red order that
                        // Format24bppRgb uses.
                        bits[nIndexOut + 0] = Marshal.ReadByte(lAddr, nIndexIn + 2);
                        bits[nIndexOut + 1] = Marshal.ReadByte(lAddr, nIndexIn + 1);
                        bits[nIndexOut + 2] = Marshal.ReadByte(lAddr, nIndexIn + 0);
                    }
                }
                // BITMAP
                bitmap = new Bitmap(dstSize.width, dstSize.height);

                Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

                BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                IntPtr b = data.Scan0;

                Marshal.Copy(bits, 0, b, nTotalThumbSize);

                bitmap.UnlockBits(data);
            }

            if (lMemStream != IntPtr.Zero)
            {
                LibraryCom.EdsRelease(lMemStream);
            }

            // Native handles are released before rotation, since the bitmap already holds its own
            // copy of the pixels.
            if (m_imageRef != IntPtr.Zero)
            {
                LibraryCom.EdsRelease(m_imageRef);
            }
            m_imageRef = IntPtr.Zero;

            if (m_srcStream != IntPtr.Zero)
            {
                LibraryCom.EdsRelease(m_srcStream);
            }
            m_srcStream = IntPtr.Zero;

            if (bitmap != null)
            {
                bitmap.RotateFlip(m_orientation);

                ColorManagement cm = ColorManagement.Instance;

                cm.ApplyProfile(bitmap, m_ColorSpace);
            }

            return bitmap;
        }

        /// <summary>
        /// For trimming image
        /// </summary>
        /// <param name="inSrcStream"></param>
        /// <param name="inImageSource"></param>
        /// <returns></returns>
        public Bitmap ImageFromStream(IntPtr inSrcStream, EDSDKOriginal.EdsImageSource inImageSource)
        {
            // An empty rectangle means the whole decoded image is copied without cropping.
            return ImageFromStreamWithEffectiveRect(inSrcStream, inImageSource, new Rectangle(0, 0, 0, 0));
        }

        /// <summary>
        /// Decodes inImageSource from a stream the caller owns and optionally crops it to inRect;
        /// the image ref and memory stream made here are released before returning, while
        /// inSrcStream is left open for the caller to release.
        /// </summary>
        public Bitmap ImageFromStreamWithEffectiveRect(IntPtr inSrcStream, EDSDKOriginal.EdsImageSource inImageSource, Rectangle inRect)
        {
            UInt32 lErr = 0;
            EDSDKOriginal.EdsImageInfo imageInfo;

            IntPtr lImageRef = IntPtr.Zero;
            IntPtr lMemStream = IntPtr.Zero;
            EDSDKOriginal.EdsRect srcRect;
            EDSDKOriginal.EdsSize dstSize;
            dstSize.width = 0;
            dstSize.height = 0;
            Bitmap bitmap = null;
            
            lErr = LibraryCom.EdsCreateImageRef(inSrcStream, out lImageRef);



            if (lErr == 0)
                lErr = LibraryCom.EdsCreateMemoryStream(0, out lMemStream);

            if (lErr == 0)
            {
                // change not to thumbnail
                lErr = LibraryCom.EdsGetImageInfo(lImageRef, inImageSource, out imageInfo);

                if (lErr == 0)
                {
                    imageInfo.EffectiveRect.point.x = 0;
                    imageInfo.EffectiveRect.point.y = 0;
                    // The full Width by Height frame is decoded, so inRect is measured in the
                    // unscaled, unrotated coordinates of that source.
                    imageInfo.EffectiveRect.size.width = (Int32)imageInfo.Width;
                    imageInfo.EffectiveRect.size.height = (Int32)imageInfo.Height;

                    srcRect = imageInfo.EffectiveRect;
                    dstSize = imageInfo.EffectiveRect.size;

                    lErr = LibraryCom.EdsGetImage(lImageRef, inImageSource, EDSDKOriginal.EdsTargetImageType.RGB, srcRect, dstSize, lMemStream);
                }
            }

            // This check also catches a failed decode, since the size stays 0x0 when GetImageInfo
            // fails. The memory stream and image ref made here are released on this return too.
            if (dstSize.width <= 0 || dstSize.height <= 0)
            {
                if (lMemStream != IntPtr.Zero)
                    LibraryCom.EdsRelease(lMemStream);
                if (lImageRef != IntPtr.Zero)
                    LibraryCom.EdsRelease(lImageRef);
                return null;
            }

            int startPosX, startPosY, endPosX, endPosY;
            startPosX = 0;
            startPosY = 0;
            endPosX = dstSize.width;
            endPosY = dstSize.height;
            // Cropping applies only when both inRect.Width and inRect.Height are nonzero; X and Y
            // are offsets and Width and Height are counts, so rect (100, 50, 200, 150) copies
            // columns 100 to 299 and rows 50 to 199 into a 200x150 bitmap, and that range must lie
            // inside the decoded image.
            if ((inRect.Width != 0) && (inRect.Height != 0))
            {
                startPosX = inRect.X;
                startPosY = inRect.Y;
                endPosX = inRect.Width;
                endPosY = inRect.Height;
            }

            if (lErr == 0)
            {
                IntPtr lAddr = IntPtr.Zero;
                lErr = EDSDKOriginal.EdsGetPointer(lMemStream, out lAddr);

                // The stride is based on the crop width, not the source width, since the output
                // bitmap has the cropped size.
                int nRowThumbSize = (endPosX * 3 + 3) / 4 * 4;
                int nTotalThumbSize = nRowThumbSize * endPosY;

                byte[] bits = new byte[nTotalThumbSize];

                int i = 0;

                int xIn = 0, yIn = 0, xOut = 0, yOut = 0;

                yIn = startPosY;
                while (yIn < endPosY + startPosY)
                {
                    xOut = 0;

                    for (i = startPosX; i < endPosX + startPosX; i++)
                    {
                        // calc memory offset
                        xIn = i;

                        // The input index uses the full decoded width because the source buffer
                        // holds packed RGB rows with no padding.
                        int nIndexIn = (xIn + yIn * dstSize.width) * 3;
                        int nIndexOut = (xOut + yOut * endPosX) * 3 + (nRowThumbSize - endPosX * 3) * yOut;

                        bits[nIndexOut + 0] = Marshal.ReadByte(lAddr, nIndexIn + 2);
                        bits[nIndexOut + 1] = Marshal.ReadByte(lAddr, nIndexIn + 1);
                        bits[nIndexOut + 2] = Marshal.ReadByte(lAddr, nIndexIn + 0);

                        xOut++;
                    }
                    yIn++;
                    yOut++;
                }

                // BITMAP
                bitmap = new Bitmap(endPosX, endPosY);

                Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

                BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                IntPtr b = data.Scan0;

                Marshal.Copy(bits, 0, b, nTotalThumbSize);

                bitmap.UnlockBits(data);
            }

            if (lMemStream != IntPtr.Zero)
                LibraryCom.EdsRelease(lMemStream);

            if (lImageRef != IntPtr.Zero)
                LibraryCom.EdsRelease(lImageRef);
            lImageRef = IntPtr.Zero;

            if (bitmap != null)
            {
                // Rotation happens after cropping, so the crop rectangle refers to the image
                // before the stored orientation is applied.
                bitmap.RotateFlip(m_orientation);

                ColorManagement cm = ColorManagement.Instance;

                cm.ApplyProfile(bitmap, m_ColorSpace);
            }

            return bitmap;
        }
	}


}
