// Stand-in for the camera maker's image SDK, which cannot be had here. Written from its callers in
// src/ and ../shared/STANDIN.md §1: handles and streams, image references, the three image
// sources, the property table and progress callbacks. System.Drawing decodes the pixels;
// TiffReader reads the TIFF/EXIF structure.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using EDSDK;

/// <summary>
/// Keeps every object it hands out in one static table, keyed by a made-up handle, with a reference
/// count. EdsRelease lowers that count and, at zero, removes the entry and runs its Free. A stream
/// is either a FileStream wrapper or a growable unmanaged buffer. An image ref reads its stream's
/// whole content once into a TiffReader. Each image source is decoded through System.Drawing on
/// first use and kept until release when decoding succeeds, and property calls map their numeric
/// IDs onto tags of the parsed TIFF directories.
/// </summary>
public class EDSDKOriginal
{
    public const uint ErrInvalidHandle = 0x61;
    public const uint ErrFileOpen = 0x22;
    public const uint ErrInvalidImage = 0x41;
    public const uint ErrPropertyMissing = 0x50;
    public const uint ErrNotSupported = 0x07;
    public const uint ErrCancelled = 0x05;

    public enum EdsFileCreateDisposition : uint { CreateNew = 0, CreateAlways, OpenExisting, OpenAlways, TruncateExsisting }
    public enum EdsAccess : uint { Read = 0, Write, ReadWrite }
    public enum EdsSeekOrigin : uint { Cur = 0, Begin, End }
    public enum EdsImageSource : uint { FullView = 0, Thumbnail, Preview }
    public enum EdsTargetImageType : uint { Unknown = 0, Jpeg = 1, RGB = 9 }
    public enum EdsProgressOption : uint { NoReport = 0, Done, Periodically }
    public enum EdsDataType : uint { Unknown = 0, String = 2, UInt8 = 6, UInt16 = 7, UInt32 = 8, ByteBlock = 13, Rational = 20 }
    public enum EdsFileAttribute : uint { Normal = 0, ReadOnly = 1, Hidden = 2, System = 4, Archive = 0x20 }

    public delegate uint EdsProgressCallback(uint inPercent, IntPtr inContext, ref bool outCancel);

    public struct EdsPoint { public int x; public int y; }
    public struct EdsSize { public int width; public int height; }
    public struct EdsRect { public EdsPoint point; public EdsSize size; }
    public struct EdsImageInfo
    {
        public uint Width;
        public uint Height;
        public uint NumOfComponents;
        public uint ComponentDepth;
        public EdsRect EffectiveRect;
    }
    public struct EdsTime { public int Year, Month, Day, Hour, Minute, Second, Milliseconds; }
    public struct EdsRational { public int Numerator; public uint Denominator; }
    public struct EdsRational3
    {
        public uint Numerator1, Denominator1, Numerator2, Denominator2, Numerator3, Denominator3;
    }
    public struct EdsPictureStyleDesc
    {
        public int contrast; public uint sharpness; public int saturation; public int colorTone;
        public uint filterEffect; public uint toningEffect;
    }

    // ---- handles --------------------------------------------------------------------------

    private abstract class Ref
    {
        public int Count = 1;
        public virtual void Free() { }
    }

    private static readonly Dictionary<IntPtr, Ref> s_refs = new Dictionary<IntPtr, Ref>();
    private static long s_next = 0x1000;

    private static IntPtr Add(Ref r)
    {
        lock (s_refs)
        {
            IntPtr h = new IntPtr(s_next += 0x10);
            s_refs[h] = r;
            return h;
        }
    }

    private static T Get<T>(IntPtr h) where T : Ref
    {
        lock (s_refs)
        {
            Ref r;
            return s_refs.TryGetValue(h, out r) ? r as T : null;
        }
    }

    /// <summary>
    /// These do nothing, and no other call here checks for them, whereas the real library has to be
    /// initialized before its other calls and terminated after them.
    /// </summary>
    public static uint EdsInitializeSDK() { return 0; }
    public static uint EdsTerminateSDK() { return 0; }

    public static uint EdsRetain(IntPtr inRef)
    {
        Ref r = Get<Ref>(inRef);
        if (r == null) return ErrInvalidHandle;
        lock (s_refs) r.Count++;
        return 0;
    }

    public static uint EdsRelease(IntPtr inRef)
    {
        Ref r = Get<Ref>(inRef);
        if (r == null) return ErrInvalidHandle;
        lock (s_refs)
        {
            if (--r.Count > 0) return 0;
            s_refs.Remove(inRef);
        }
        r.Free();
        return 0;
    }

    // ---- streams --------------------------------------------------------------------------

    private abstract class StreamRef : Ref
    {
        public EdsProgressCallback Progress;
        public IntPtr Context;
        public abstract long Position { get; set; }
        public abstract long Length { get; }
        public abstract int Read(byte[] buffer, int count);
        public abstract void Write(byte[] buffer, int count);

        public byte[] Content()
        {
            long keep = Position;
            Position = 0;
            byte[] all = new byte[Length];
            int got = 0;
            while (got < all.Length)
            {
                byte[] chunk = new byte[all.Length - got];
                int n = Read(chunk, chunk.Length);
                if (n <= 0) break;
                Array.Copy(chunk, 0, all, got, n);
                got += n;
            }
            Position = keep;
            return all;
        }
    }

    private class FileRef : StreamRef
    {
        public FileStream File;
        public override long Position { get { return File.Position; } set { File.Position = value; } }
        public override long Length { get { return File.Length; } }
        public override int Read(byte[] buffer, int count) { return File.Read(buffer, 0, count); }
        public override void Write(byte[] buffer, int count) { File.Write(buffer, 0, count); }
        public override void Free() { File.Dispose(); }
    }

    private class MemoryRef : StreamRef
    {
        public IntPtr Buffer = Marshal.AllocHGlobal(1024);
        public long Capacity = 1024, Used, Pos;
        public override long Position { get { return Pos; } set { Pos = value; } }
        public override long Length { get { return Used; } }

        public override int Read(byte[] buffer, int count)
        {
            int n = (int)Math.Max(0, Math.Min(count, Used - Pos));
            Marshal.Copy(new IntPtr(Buffer.ToInt64() + Pos), buffer, 0, n);
            Pos += n;
            return n;
        }

        public override void Write(byte[] buffer, int count)
        {
            if (Pos + count > Capacity)
            {
                Capacity = Math.Max(Capacity * 2, Pos + count);
                Buffer = Marshal.ReAllocHGlobal(Buffer, new IntPtr(Capacity));
            }
            Marshal.Copy(buffer, 0, new IntPtr(Buffer.ToInt64() + Pos), count);
            Pos += count;
            Used = Math.Max(Used, Pos);
        }

        public override void Free() { Marshal.FreeHGlobal(Buffer); }
    }

    public static uint EdsCreateFileStream(string inFileName, EdsFileCreateDisposition inCreateDisposition, EdsAccess inDesiredAccess, out IntPtr outStream)
    {
        outStream = IntPtr.Zero;
        FileMode mode;
        switch (inCreateDisposition)
        {
            case EdsFileCreateDisposition.CreateNew: mode = FileMode.CreateNew; break;
            case EdsFileCreateDisposition.CreateAlways: mode = FileMode.Create; break;
            case EdsFileCreateDisposition.OpenAlways: mode = FileMode.OpenOrCreate; break;
            case EdsFileCreateDisposition.TruncateExsisting: mode = FileMode.Truncate; break;
            default: mode = FileMode.Open; break;
        }
        FileAccess access = inDesiredAccess == EdsAccess.Read ? FileAccess.Read
            : inDesiredAccess == EdsAccess.Write ? FileAccess.Write : FileAccess.ReadWrite;
        try
        {
            FileRef r = new FileRef();
            r.File = new FileStream(inFileName, mode, access, access == FileAccess.Read ? FileShare.ReadWrite : FileShare.Read);
            outStream = Add(r);
            return 0;
        }
        catch (Exception)
        {
            return ErrFileOpen;
        }
    }

    /// <summary>
    /// inBufferSize is ignored here: the buffer always starts at 1024 bytes with length zero and
    /// grows as it is written, whereas the real library allocates the size it is asked for.
    /// </summary>
    public static uint EdsCreateMemoryStream(uint inBufferSize, out IntPtr outStream)
    {
        outStream = Add(new MemoryRef());
        return 0;
    }

    public static uint EdsGetPointer(IntPtr inStream, out IntPtr outPointer)
    {
        outPointer = IntPtr.Zero;
        if (Get<StreamRef>(inStream) == null) return ErrInvalidHandle;
        MemoryRef m = Get<MemoryRef>(inStream);
        if (m == null) return ErrNotSupported;
        outPointer = m.Buffer;
        return 0;
    }

    public static uint EdsGetLength(IntPtr inStream, out uint outLength)
    {
        outLength = 0;
        StreamRef s = Get<StreamRef>(inStream);
        if (s == null) return ErrInvalidHandle;
        outLength = (uint)s.Length;
        return 0;
    }

    public static uint EdsSeek(IntPtr inStream, int inSeekOffset, EdsSeekOrigin inSeekOrigin)
    {
        StreamRef s = Get<StreamRef>(inStream);
        if (s == null) return ErrInvalidHandle;
        long from = inSeekOrigin == EdsSeekOrigin.Begin ? 0 : inSeekOrigin == EdsSeekOrigin.End ? s.Length : s.Position;
        s.Position = from + inSeekOffset;
        return 0;
    }

    public static uint EdsWrite(IntPtr inStream, uint inWriteSize, IntPtr inBuffer, out uint outWrittenSize)
    {
        outWrittenSize = 0;
        StreamRef s = Get<StreamRef>(inStream);
        if (s == null) return ErrInvalidHandle;
        byte[] data = new byte[inWriteSize];
        Marshal.Copy(inBuffer, data, 0, data.Length);
        s.Write(data, data.Length);
        outWrittenSize = inWriteSize;
        return 0;
    }

    public static uint EdsCopyData(IntPtr inStream, uint inWriteSize, IntPtr outStream)
    {
        StreamRef src = Get<StreamRef>(inStream), dst = Get<StreamRef>(outStream);
        if (src == null || dst == null) return ErrInvalidHandle;
        byte[] data = new byte[inWriteSize];
        int n = src.Read(data, data.Length);
        dst.Write(data, n);
        return 0;
    }

    /// <summary>
    /// inProgressOption is ignored here, and no stream or image call here invokes the callback; it
    /// runs only through ReportProgress. The real library reports progress as the option asks.
    /// </summary>
    public static uint EdsSetProgressCallback(IntPtr inRef, EdsProgressCallback inProgressFunc, EdsProgressOption inProgressOption, IntPtr inContext)
    {
        StreamRef s = Get<StreamRef>(inRef);
        if (s == null) return ErrInvalidHandle;
        s.Progress = inProgressFunc;
        s.Context = inContext;
        return 0;
    }

    // ---- what the card SDK stand-in shares ----------------------------------------------

    /// <summary>The whole content of a stream, or null for an unknown handle.</summary>
    internal static byte[] StreamContent(IntPtr inStream)
    {
        StreamRef s = Get<StreamRef>(inStream);
        return s == null ? null : s.Content();
    }

    internal static bool StreamWrite(IntPtr inStream, byte[] data)
    {
        StreamRef s = Get<StreamRef>(inStream);
        if (s == null) return false;
        s.Write(data, data.Length);
        return true;
    }

    /// <summary>Calls the stream's progress callback; false when it asked to cancel.</summary>
    internal static bool ReportProgress(IntPtr inStream, uint percent)
    {
        StreamRef s = Get<StreamRef>(inStream);
        if (s == null || s.Progress == null) return true;
        bool cancel = false;
        s.Progress(percent, s.Context, ref cancel);
        return !cancel;
    }

    // ---- image references -----------------------------------------------------------------

    private class ImageRef : Ref
    {
        public TiffReader Tiff;
        public Dictionary<EdsImageSource, Bitmap> Decoded = new Dictionary<EdsImageSource, Bitmap>();
        public override void Free()
        {
            foreach (Bitmap b in Decoded.Values) b.Dispose();
        }
    }

    public static uint EdsCreateImageRef(IntPtr inStream, out IntPtr outImageRef)
    {
        outImageRef = IntPtr.Zero;
        byte[] data = StreamContent(inStream);
        if (data == null) return ErrInvalidHandle;
        TiffReader tiff = new TiffReader(data);
        if (!tiff.Valid) return ErrInvalidImage;
        ImageRef r = new ImageRef();
        r.Tiff = tiff;
        outImageRef = Add(r);
        return 0;
    }

    private static Bitmap Decode(byte[] data)
    {
        try
        {
            using (Image img = Image.FromStream(new MemoryStream(data)))
            {
                return new Bitmap(img);
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static Bitmap Source(ImageRef r, EdsImageSource source)
    {
        Bitmap bmp;
        if (r.Decoded.TryGetValue(source, out bmp)) return bmp;
        TiffReader t = r.Tiff;
        switch (source)
        {
            case EdsImageSource.FullView:
                // A RAW file has no full view here, so EdsGetImageInfo and EdsGetImage answer
                // ErrInvalidImage for it, whereas the real library develops the RAW data into a
                // full image.
                bmp = t.IsRaw ? null : Decode(t.Data);
                break;
            case EdsImageSource.Preview:
                bmp = t.IsRaw ? Decode(t.Slice(t.Ifd0, 0x111, 0x117) ?? new byte[0]) : Source(r, EdsImageSource.FullView);
                break;
            default:
                byte[] thumb = t.Slice(t.Ifd1, 0x201, 0x202);
                if (thumb != null)
                {
                    bmp = Decode(thumb);
                }
                else
                {
                    Bitmap whole = Source(r, t.IsRaw ? EdsImageSource.Preview : EdsImageSource.FullView);
                    if (whole != null)
                    {
                        double rate = Math.Min(160.0 / whole.Width, 120.0 / whole.Height);
                        bmp = Scale(whole, new Rectangle(0, 0, whole.Width, whole.Height),
                            Math.Max(1, (int)(whole.Width * rate)), Math.Max(1, (int)(whole.Height * rate)));
                    }
                }
                break;
        }
        if (bmp != null) r.Decoded[source] = bmp;
        return bmp;
    }

    private static Bitmap Scale(Bitmap src, Rectangle srcRect, int width, int height)
    {
        if (srcRect.Width == width && srcRect.Height == height)
        {
            return src.Clone(srcRect, PixelFormat.Format24bppRgb);
        }
        Bitmap dst = new Bitmap(width, height, PixelFormat.Format24bppRgb);
        using (Graphics g = Graphics.FromImage(dst))
        {
            g.InterpolationMode = InterpolationMode.HighQualityBilinear;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.DrawImage(src, new Rectangle(0, 0, width, height), srcRect, GraphicsUnit.Pixel);
        }
        return dst;
    }

    public static uint EdsGetImageInfo(IntPtr inImageRef, EdsImageSource inImageSource, out EdsImageInfo outImageInfo)
    {
        outImageInfo = new EdsImageInfo();
        ImageRef r = Get<ImageRef>(inImageRef);
        if (r == null) return ErrInvalidHandle;
        Bitmap bmp = Source(r, inImageSource);
        if (bmp == null) return ErrInvalidImage;
        outImageInfo.Width = (uint)bmp.Width;
        outImageInfo.Height = (uint)bmp.Height;
        outImageInfo.NumOfComponents = 3;
        outImageInfo.ComponentDepth = 8;
        outImageInfo.EffectiveRect.size.width = bmp.Width;
        outImageInfo.EffectiveRect.size.height = bmp.Height;
        return 0;
    }

    public static uint EdsGetImage(IntPtr inImageRef, EdsImageSource inImageSource, EdsTargetImageType inImageType, EdsRect inSrcRect, EdsSize inDstSize, IntPtr outStreamRef)
    {
        ImageRef r = Get<ImageRef>(inImageRef);
        StreamRef s = Get<StreamRef>(outStreamRef);
        if (r == null || s == null) return ErrInvalidHandle;
        Bitmap bmp = Source(r, inImageSource);
        if (bmp == null) return ErrInvalidImage;
        if (inDstSize.width <= 0 || inDstSize.height <= 0) return ErrInvalidImage;
        Rectangle src = new Rectangle(inSrcRect.point.x, inSrcRect.point.y, inSrcRect.size.width, inSrcRect.size.height);
        using (Bitmap dst = Scale(bmp, src, inDstSize.width, inDstSize.height))
        {
            BitmapData bd = dst.LockBits(new Rectangle(0, 0, dst.Width, dst.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] row = new byte[bd.Stride];
            byte[] rgb = new byte[dst.Width * 3];
            for (int y = 0; y < dst.Height; y++)
            {
                Marshal.Copy(new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), row, 0, row.Length);
                for (int x = 0; x < dst.Width; x++)
                {
                    rgb[x * 3] = row[x * 3 + 2];
                    rgb[x * 3 + 1] = row[x * 3 + 1];
                    rgb[x * 3 + 2] = row[x * 3];
                }
                s.Write(rgb, rgb.Length);
            }
            dst.UnlockBits(bd);
        }
        return 0;
    }

    // ---- properties -----------------------------------------------------------------------

    private static uint FindTag(IntPtr inRef, uint inPropertyID, out TiffTag tag)
    {
        tag = null;
        ImageRef r = Get<ImageRef>(inRef);
        if (r == null) return ErrInvalidHandle;
        TiffReader t = r.Tiff;
        Dictionary<ushort, TiffTag> ifd = null;
        ushort id = 0;
        switch (inPropertyID)
        {
            case 2: ifd = t.Ifd0; id = 0x0110; break;
            case 3: ifd = t.MakerNote; id = 0x000C; break;
            case 5: ifd = t.Ifd0; id = 0x010F; break;
            case 6:
                ifd = t.Exif.ContainsKey(0x9003) ? t.Exif : t.Ifd0;
                id = t.Exif.ContainsKey(0x9003) ? (ushort)0x9003 : (ushort)0x0132;
                break;
            case 258: ifd = t.Ifd0; id = 0x0112; break;
            case 269: ifd = t.Exif; id = 0xA001; break;
            default:
                if ((inPropertyID & 0xFFFFFF00) == 0x800)
                {
                    ifd = t.Gps; id = (ushort)(inPropertyID - 0x800);
                }
                else if ((inPropertyID & 0xF0000000) == 0x40000000)
                {
                    ifd = t.MakerNote; id = (ushort)(inPropertyID & 0xFFFF);
                }
                break;
        }
        if (ifd == null || !ifd.TryGetValue(id, out tag)) return ErrPropertyMissing;
        return 0;
    }

    public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out uint outPropertyData)
    {
        outPropertyData = 0;
        TiffTag tag;
        uint err = FindTag(inRef, inPropertyID, out tag);
        if (err != 0) return err;
        outPropertyData = tag.UInt(0);
        if (inPropertyID == 269 && outPropertyData == 0xFFFF) outPropertyData = 2;
        return 0;
    }

    public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out string outPropertyData)
    {
        outPropertyData = "";
        TiffTag tag;
        uint err = FindTag(inRef, inPropertyID, out tag);
        if (err != 0) return err;
        outPropertyData = tag.Text();
        return 0;
    }

    public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out EdsTime outPropertyData)
    {
        outPropertyData = new EdsTime();
        TiffTag tag;
        uint err = FindTag(inRef, inPropertyID, out tag);
        if (err != 0) return err;
        DateTime dt;
        if (!DateTime.TryParseExact(tag.Text(), "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
        {
            return ErrPropertyMissing;
        }
        outPropertyData.Year = dt.Year;
        outPropertyData.Month = dt.Month;
        outPropertyData.Day = dt.Day;
        outPropertyData.Hour = dt.Hour;
        outPropertyData.Minute = dt.Minute;
        outPropertyData.Second = dt.Second;
        return 0;
    }

    public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, int inPropertySize, IntPtr outPropertyData)
    {
        TiffTag tag;
        uint err = FindTag(inRef, inPropertyID, out tag);
        if (err != 0) return err;
        Marshal.Copy(tag.Value, 0, outPropertyData, Math.Min(inPropertySize, tag.Value.Length));
        return 0;
    }

    public static uint EdsGetPropertySize(IntPtr inRef, uint inPropertyID, int inParam, out EdsDataType outDataType, out int outSize)
    {
        outDataType = EdsDataType.Unknown;
        outSize = 0;
        TiffTag tag;
        uint err = FindTag(inRef, inPropertyID, out tag);
        if (err != 0) return err;
        switch (tag.Type)
        {
            case 1: outDataType = EdsDataType.UInt8; break;
            case 2: outDataType = EdsDataType.String; break;
            case 3: outDataType = EdsDataType.UInt16; break;
            case 4: outDataType = EdsDataType.UInt32; break;
            case 5: outDataType = EdsDataType.Rational; break;
            default: outDataType = EdsDataType.ByteBlock; break;
        }
        outSize = tag.Value.Length;
        return 0;
    }
}

namespace EDSDK
{
    public class EdsError
    {
        public const uint EDS_ERR_OK = 0;
    }
}
