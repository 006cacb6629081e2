// Stand-in: part of the image SDK stand-in (see EDSDKOriginal.cs). A small reader of the
// TIFF/EXIF structure of a camera file: IFD0, EXIF IFD, GPS IFD, maker-note IFD and IFD1.
using System;
using System.Collections.Generic;
using System.Text;

namespace EDSDK
{
    /// <summary>One IFD entry: its type, count and raw value bytes.</summary>
    public class TiffTag
    {
        public ushort Type;
        public uint Count;
        public byte[] Value;

        public uint UInt(int i)
        {
            switch (Type)
            {
                case 1: case 2: case 6: case 7: return Value[i];
                case 3: case 8: return BitConverter.ToUInt16(Value, i * 2);
                default: return BitConverter.ToUInt32(Value, i * 4);
            }
        }

        public string Text()
        {
            // BYTE and ASCII values alike come as one char per byte, without the closing NUL.
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Value)
            {
                if (Type == 2 && b == 0) break;
                sb.Append((char)b);
            }
            return sb.ToString();
        }
    }

    /// <summary>Reads a JPEG's APP1 EXIF or a TIFF file into dictionaries of tags per IFD.</summary>
    public class TiffReader
    {
        public readonly byte[] Data;
        public bool IsJpeg, IsTiff, IsRaw;
        /// <summary>File offset of the TIFF header (0 for a TIFF, inside APP1 for a JPEG).</summary>
        public int Base = -1;
        /// <summary>For a JPEG: the APP1 EXIF segment from its FFE1 marker to its end.</summary>
        public int App1Start = -1, App1Length;
        public Dictionary<ushort, TiffTag> Ifd0 = new Dictionary<ushort, TiffTag>();
        public Dictionary<ushort, TiffTag> Exif = new Dictionary<ushort, TiffTag>();
        public Dictionary<ushort, TiffTag> Gps = new Dictionary<ushort, TiffTag>();
        public Dictionary<ushort, TiffTag> MakerNote = new Dictionary<ushort, TiffTag>();
        public Dictionary<ushort, TiffTag> Ifd1 = new Dictionary<ushort, TiffTag>();

        private static readonly int[] TypeSize = { 0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };

        public TiffReader(byte[] data)
        {
            Data = data;
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                IsJpeg = true;
                FindExif();
            }
            else if (data.Length >= 8 && data[0] == 'I' && data[1] == 'I' && data[2] == 42 && data[3] == 0)
            {
                IsTiff = true;
                IsRaw = data.Length >= 10 && data[8] == 'C' && data[9] == 'R';
                Base = 0;
            }
            if (Base < 0) return;
            try
            {
                int next = ReadIfd((int)U32(Base + 4), Ifd0);
                if (next != 0) ReadIfd(next, Ifd1);
                TiffTag t;
                if (Ifd0.TryGetValue(0x8769, out t)) ReadIfd((int)t.UInt(0), Exif);
                if (Ifd0.TryGetValue(0x8825, out t)) ReadIfd((int)t.UInt(0), Gps);
                // The maker note is read as a plain IFD whatever the Make.
                if (Exif.TryGetValue(0x927C, out t)) ReadIfd((int)m_makerOffset, MakerNote);
            }
            catch (ArgumentException) { }
            catch (IndexOutOfRangeException) { }
        }

        public bool Valid { get { return IsJpeg || IsTiff; } }

        private uint m_makerOffset;

        private void FindExif()
        {
            int pos = 2;
            while (pos + 4 <= Data.Length && Data[pos] == 0xFF)
            {
                byte marker = Data[pos + 1];
                if (marker == 0xDA || marker == 0xD9) break;
                int len = (Data[pos + 2] << 8) | Data[pos + 3];
                if (marker == 0xE1 && pos + 10 <= Data.Length && Encoding.ASCII.GetString(Data, pos + 4, 4) == "Exif")
                {
                    App1Start = pos;
                    App1Length = len + 2;
                    Base = pos + 10;
                    return;
                }
                pos += 2 + len;
            }
        }

        private uint U32(int pos) { return BitConverter.ToUInt32(Data, pos); }

        private int ReadIfd(int offset, Dictionary<ushort, TiffTag> into)
        {
            int pos = Base + offset;
            int n = BitConverter.ToUInt16(Data, pos);
            for (int i = 0; i < n; i++)
            {
                int e = pos + 2 + i * 12;
                TiffTag tag = new TiffTag();
                ushort id = BitConverter.ToUInt16(Data, e);
                tag.Type = BitConverter.ToUInt16(Data, e + 2);
                tag.Count = U32(e + 4);
                int size = (tag.Type < TypeSize.Length ? TypeSize[tag.Type] : 1) * (int)tag.Count;
                int at = size > 4 ? Base + (int)U32(e + 8) : e + 8;
                if (id == 0x927C) m_makerOffset = U32(e + 8);
                tag.Value = new byte[size];
                Array.Copy(Data, at, tag.Value, 0, size);
                into[id] = tag;
            }
            return (int)U32(pos + 2 + n * 12);
        }

        /// <summary>Bytes of a JPEG that IFD tags point at (offset tag, length tag).</summary>
        public byte[] Slice(Dictionary<ushort, TiffTag> ifd, ushort offsetTag, ushort lengthTag)
        {
            TiffTag o, l;
            if (!ifd.TryGetValue(offsetTag, out o) || !ifd.TryGetValue(lengthTag, out l)) return null;
            byte[] b = new byte[l.UInt(0)];
            Array.Copy(Data, Base + (int)o.UInt(0), b, 0, b.Length);
            return b;
        }
    }
}
