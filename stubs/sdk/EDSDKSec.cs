// Stand-in for the security card SDK, whose card reader and card are a device that cannot be had
// here. Written from its callers in src/ and ../shared/STANDIN.md §3: the reader exists while the
// file named by CARD_FILE exists, and that file is read on every call, so editing or deleting it
// inserts, changes or pulls the card. Verification and decryption are done for real with .NET's
// HMAC-SHA256 and AES on the data the camera stand-in writes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EDSDK
{
    public enum EdsSecAppletType : uint
    {
        kEdsSecAppletType_Unknown = 0,
        kEdsSecAppletType_OSKApplet,
        kEdsSecAppletType_DVKVerification,
    }

    public enum EdsSecObject : uint
    {
        kEdsSecObject_All = 0,
        kEdsSecObject_MainImage,
        kEdsSecObject_DCFThumbnail,
        kEdsSecObject_EmbeddedJPEG,
        kEdsSecObject_RAWThumbnail,
        kEdsSecObject_Orientation,
        kEdsSecObject_UserComment,
        kEdsSecObject_CheckMark,
        kEdsSecObject_WholeProperty,
        kEdsSecObject_FileFooter,
    }

    public struct EdsSecCardInfo { public uint cardSerialNumber; }
    public struct EdsSecXMCInfo { public uint XMCID; }
    public struct EdsSecAppletInfo { public byte[] appletID; public uint appletVersion; }
    public struct EdsSecObjectIDError { public uint objectID; public uint error; }
    public struct EdsSecVerifyResultDesc { public uint resultCount; public EdsSecObjectIDError[] result; }

    public class EDSDK
    {
        public const uint kErr_DeviceInternalError = 0xB011;
        public const uint kErr_DeviceBadParameter = 0xB012;
        public const uint kErr_DeviceNotFound = 0xB013;
        public const uint kErr_DeviceNoDisk = 0xB014;
        public const uint kErr_NoActivatedOSCard = 0xB015;
        public const uint kErr_TargetFileNotSupported = 0xB016;
        public const uint kErr_UnsupportedCard = 0xB017;
        public const uint kErr_NeedToLoginDeviceKey = 0xB018;
        public const uint kErr_WrongUserOrPassword = 0xB019;
        public const uint kErr_OtherXMC = 0xB01A;
        public const uint kErr_NoVerifyData = 0xB003;
        public const uint kResult_Outside = 0xB004;
        public const uint kResult_NG = 0xB006;

        private class Device
        {
            public bool Connected;
            public EdsSecAppletType Applet;
            public string User;
        }

        private static readonly Dictionary<IntPtr, Device> s_devices = new Dictionary<IntPtr, Device>();
        private static long s_next = 0x5000;

        // ---- the card file ------------------------------------------------------------------

        private static string CardPath { get { return Environment.GetEnvironmentVariable("CARD_FILE"); } }

        private static Dictionary<string, string> ReadCard()
        {
            string path = CardPath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            Dictionary<string, string> card = new Dictionary<string, string>();
            try
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string l = line;
                    int hash = l.IndexOf('#');
                    if (hash >= 0) l = l.Substring(0, hash);
                    int eq = l.IndexOf('=');
                    if (eq > 0) card[l.Substring(0, eq).Trim()] = l.Substring(eq + 1).Trim();
                }
            }
            catch (IOException)
            {
                return null;
            }
            return card;
        }

        private static string Value(Dictionary<string, string> card, string key)
        {
            string v;
            return card.TryGetValue(key, out v) ? v : "";
        }

        private static uint Number(Dictionary<string, string> card, string key)
        {
            uint v;
            return uint.TryParse(Value(card, key), out v) ? v : 0;
        }

        private static byte[] Hex(string hex)
        {
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return b;
        }

        /// <summary>The card, checked as far as a call needs: reader, card in, connected device.</summary>
        private static uint Card(IntPtr dev, bool needConnection, out Dictionary<string, string> card, out Device device)
        {
            device = null;
            card = ReadCard();
            if (card == null) return kErr_DeviceNotFound;
            lock (s_devices)
            {
                if (!s_devices.TryGetValue(dev, out device)) return kErr_DeviceBadParameter;
            }
            if (Value(card, "inserted") == "no")
            {
                device.Connected = false;
                device.User = null;
                return kErr_DeviceNoDisk;
            }
            if (needConnection && !device.Connected) return kErr_DeviceInternalError;
            return 0;
        }

        // ---- the reader and the card ---------------------------------------------------------

        public static uint EdsSecInitialize() { return 0; }
        public static uint EdsSecTerminate() { return 0; }

        public static uint EdsSecGetDeviceCount(out uint outCount)
        {
            outCount = ReadCard() == null ? 0u : 1u;
            return 0;
        }

        public static uint EdsSecCreateDevice(uint inIndex, out IntPtr outDevice)
        {
            outDevice = IntPtr.Zero;
            if (ReadCard() == null || inIndex != 0) return kErr_DeviceNotFound;
            lock (s_devices)
            {
                outDevice = new IntPtr(s_next += 0x10);
                s_devices[outDevice] = new Device();
            }
            return 0;
        }

        public static uint EdsSecReleaseDevice(IntPtr inDevice)
        {
            lock (s_devices)
            {
                return s_devices.Remove(inDevice) ? 0 : kErr_DeviceBadParameter;
            }
        }

        public static uint EdsSecConnect(IntPtr inDevice)
        {
            Dictionary<string, string> card;
            Device device;
            uint err = Card(inDevice, false, out card, out device);
            if (err == 0) device.Connected = true;
            return err;
        }

        public static uint EdsSecDisconnect(IntPtr inDevice)
        {
            Device device;
            lock (s_devices)
            {
                if (!s_devices.TryGetValue(inDevice, out device)) return kErr_DeviceBadParameter;
            }
            device.Connected = false;
            device.User = null;
            device.Applet = EdsSecAppletType.kEdsSecAppletType_Unknown;
            return 0;
        }

        public static uint EdsSecConnectionCheck(IntPtr inDevice)
        {
            Dictionary<string, string> card;
            Device device;
            return Card(inDevice, true, out card, out device);
        }

        public static uint EdsSecGetCardInfo(IntPtr inDevice, out EdsSecCardInfo outInfo)
        {
            outInfo = new EdsSecCardInfo();
            Dictionary<string, string> card;
            Device device;
            uint err = Card(inDevice, true, out card, out device);
            if (err == 0) outInfo.cardSerialNumber = Number(card, "serial");
            return err;
        }

        public static uint EdsSecSelectApplet(IntPtr inDevice, EdsSecAppletType inApplet)
        {
            Dictionary<string, string> card;
            Device device;
            uint err = Card(inDevice, true, out card, out device);
            if (err != 0) return err;
            string applet = Value(card, "applet");
            if ((inApplet == EdsSecAppletType.kEdsSecAppletType_OSKApplet && applet == "OSK")
                || (inApplet == EdsSecAppletType.kEdsSecAppletType_DVKVerification && applet == "DVK"))
            {
                device.Applet = inApplet;
                return 0;
            }
            return kErr_UnsupportedCard;
        }

        public static uint EdsSecAuthentication(IntPtr inDevice, byte[] inData, int inSize)
        {
            Dictionary<string, string> card;
            Device device;
            uint err = Card(inDevice, true, out card, out device);
            if (err == 0 && device.Applet == EdsSecAppletType.kEdsSecAppletType_Unknown) err = kErr_UnsupportedCard;
            return err;
        }

        public static uint EdsSecGetAppletInfo(IntPtr inDevice, out EdsSecAppletInfo outInfo)
        {
            outInfo = new EdsSecAppletInfo();
            Dictionary<string, string> card;
            Device device;
            uint err = Card(inDevice, true, out card, out device);
            if (err != 0) return err;
            outInfo.appletID = Hex(Value(card, "appletid"));
            outInfo.appletVersion = Convert.ToUInt32(Value(card, "appletversion") == "" ? "0" : Value(card, "appletversion"), 16);
            return 0;
        }

        public static uint EdsSecGetXMCInfo(IntPtr inDevice, uint inIndex, out EdsSecXMCInfo outInfo)
        {
            outInfo = new EdsSecXMCInfo();
            Dictionary<string, string> card;
            Device device;
            uint err = Card(inDevice, true, out card, out device);
            if (err == 0) outInfo.XMCID = Number(card, "xmcid");
            return err;
        }

        // ---- users --------------------------------------------------------------------------

        private static uint CheckUser(Dictionary<string, string> card, string user, string password)
        {
            string stored;
            if (string.IsNullOrEmpty(user) || !card.TryGetValue("user." + user, out stored) || stored != password)
            {
                return kErr_WrongUserOrPassword;
            }
            return 0;
        }

        public static uint EdsSecUserLogin(IntPtr inDevice, string inUserName, string inPassWord, out uint outRetryCount)
        {
            outRetryCount = 0;
            Dictionary<string, string> card;
            Device device;
            uint err = Card(inDevice, true, out card, out device);
            if (err != 0) return err;
            if (Value(card, "applet") != "OSK") return kErr_UnsupportedCard;
            if (Number(card, "xmcid") == 0) return kErr_NoActivatedOSCard;
            err = CheckUser(card, inUserName, inPassWord);
            if (err != 0)
            {
                outRetryCount = 3;
                return err;
            }
            device.User = inUserName;
            return 0;
        }

        public static uint EdsSecUserLogout(IntPtr inDevice)
        {
            Device device;
            lock (s_devices)
            {
                if (!s_devices.TryGetValue(inDevice, out device)) return kErr_DeviceBadParameter;
            }
            device.User = null;
            return 0;
        }

        public static uint EdsSecChangeRegisteredUserPassWord(IntPtr inDevice, string inUserName, string inOldPassWord, string inNewPassWord)
        {
            Dictionary<string, string> card;
            Device device;
            uint err = Card(inDevice, true, out card, out device);
            if (err == 0) err = CheckUser(card, inUserName, inOldPassWord);
            if (err != 0) return err;
            List<string> lines = new List<string>();
            foreach (string line in File.ReadAllLines(CardPath))
            {
                lines.Add(line.Trim().StartsWith("user." + inUserName + "=") ? "user." + inUserName + "=" + inNewPassWord : line);
            }
            File.WriteAllLines(CardPath, lines.ToArray());
            return 0;
        }

        // ---- the data the camera wrote -------------------------------------------------------

        private static uint MakerLong(TiffReader tiff, ushort tag, int index)
        {
            TiffTag t;
            return tiff.MakerNote.TryGetValue(tag, out t) && t.Count > index ? t.UInt(index) : 0;
        }

        public static uint EdsSecGetPropertyData(IntPtr inStream, uint inPropertyID, int inParam, out uint outData)
        {
            outData = 0;
            byte[] data = EDSDKOriginal.StreamContent(inStream);
            if (data == null) return EDSDKOriginal.ErrInvalidHandle;
            TiffReader tiff = new TiffReader(data);
            uint offset = MakerLong(tiff, 0x4014, 0);
            if (inPropertyID != 0x0001 || offset == 0 || offset + 4 > data.Length) return EDSDKOriginal.ErrPropertyMissing;
            outData = BitConverter.ToUInt32(data, (int)offset);
            return 0;
        }

        private static byte[] Hmac(byte[] key, byte[] data, int start, int length)
        {
            using (HMACSHA256 h = new HMACSHA256(key))
            {
                return h.ComputeHash(data, start, length);
            }
        }

        private static bool Same(byte[] a, byte[] data, int at)
        {
            for (int i = 0; i < a.Length; i++) if (data[at + i] != a[i]) return false;
            return true;
        }

        public static uint EdsSecVerifyImage(IntPtr inDevice, IntPtr inStream, out uint outResult, out EdsSecVerifyResultDesc outDesc)
        {
            outResult = 0;
            outDesc = new EdsSecVerifyResultDesc();
            outDesc.result = new EdsSecObjectIDError[0];
            Dictionary<string, string> card;
            Device device;
            uint err = Card(inDevice, true, out card, out device);
            if (err != 0) return err;
            byte[] data = EDSDKOriginal.StreamContent(inStream);
            if (data == null) return EDSDKOriginal.ErrInvalidHandle;
            if (!EDSDKOriginal.ReportProgress(inStream, 0)) return EDSDKOriginal.ErrCancelled;
            TiffReader tiff = new TiffReader(data);
            TiffTag tag;
            if (!tiff.MakerNote.TryGetValue(0x0083, out tag)) return kErr_NoVerifyData;
            int block = (int)tag.UInt(0);

            List<EdsSecObjectIDError> failed = new List<EdsSecObjectIDError>();
            bool validBlock = block >= 0 && block + 72 <= data.Length && Encoding.ASCII.GetString(data, block, 4) == "VRFY";
            if (validBlock)
            {
                string key = Value(card, "verifykey." + BitConverter.ToUInt32(data, block + 4));
                if (key == "")
                {
                    outResult = kResult_Outside;
                    return EDSDKOriginal.ReportProgress(inStream, 100) ? 0 : EDSDKOriginal.ErrCancelled;
                }
                byte[] k = Hex(key);
                int propStart = tiff.IsJpeg ? tiff.App1Start : 0;
                int propLength = tiff.IsJpeg ? tiff.App1Length : 0;
                if (!Same(Hmac(k, data, propStart, propLength), data, block + 8))
                {
                    failed.Add(new EdsSecObjectIDError { objectID = (uint)EdsSecObject.kEdsSecObject_WholeProperty, error = kResult_NG });
                }
                byte[] image = new byte[block - propLength];
                Array.Copy(data, 0, image, 0, propStart);
                Array.Copy(data, propStart + propLength, image, propStart, block - propStart - propLength);
                if (!Same(Hmac(k, image, 0, image.Length), data, block + 40))
                {
                    failed.Add(new EdsSecObjectIDError { objectID = (uint)EdsSecObject.kEdsSecObject_MainImage, error = kResult_NG });
                }
            }
            if (!validBlock || block + 72 != data.Length)
            {
                failed.Add(new EdsSecObjectIDError { objectID = (uint)EdsSecObject.kEdsSecObject_FileFooter, error = kResult_NG });
            }
            outDesc.result = failed.ToArray();
            outDesc.resultCount = (uint)failed.Count;
            outResult = failed.Count == 0 ? 0 : kResult_NG;
            return EDSDKOriginal.ReportProgress(inStream, 100) ? 0 : EDSDKOriginal.ErrCancelled;
        }

        private static byte[] Aes(byte[] key, byte[] iv, byte[] data, int start, int length, bool encrypt)
        {
            using (Aes aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                using (ICryptoTransform t = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return t.TransformFinalBlock(data, start, length);
                }
            }
        }

        public static uint EdsSecDecription(IntPtr inDevice, IntPtr inStream, EdsSecObject inObject, IntPtr outStream, out uint outImageInfo)
        {
            outImageInfo = 0;
            Dictionary<string, string> card;
            Device device;
            uint err = Card(inDevice, true, out card, out device);
            if (err != 0) return err;
            if (device.User == null) return kErr_NeedToLoginDeviceKey;
            byte[] data = EDSDKOriginal.StreamContent(inStream);
            if (data == null) return EDSDKOriginal.ErrInvalidHandle;
            TiffReader tiff = new TiffReader(data);
            uint offset = MakerLong(tiff, 0x4014, 0), length = MakerLong(tiff, 0x4014, 1);
            if (offset == 0 || length < 20 || offset + length > data.Length) return kErr_TargetFileNotSupported;
            if (BitConverter.ToUInt32(data, (int)offset) != Number(card, "xmcid")) return kErr_OtherXMC;
            if (!EDSDKOriginal.ReportProgress(inStream, 0)) return EDSDKOriginal.ErrCancelled;
            byte[] iv = new byte[16];
            Array.Copy(data, offset + 4, iv, 0, 16);
            byte[] plain;
            try
            {
                plain = Aes(Hex(Value(card, "xmckey")), iv, data, (int)offset + 20, (int)length - 20, false);
            }
            catch (CryptographicException)
            {
                return kErr_OtherXMC;
            }
            if (inObject == EdsSecObject.kEdsSecObject_DCFThumbnail)
            {
                TiffReader inner = new TiffReader(plain);
                plain = inner.Slice(inner.Ifd1, 0x201, 0x202);
                if (plain == null) return kErr_TargetFileNotSupported;
            }
            if (!EDSDKOriginal.ReportProgress(inStream, 100)) return EDSDKOriginal.ErrCancelled;
            return EDSDKOriginal.StreamWrite(outStream, plain) ? 0 : EDSDKOriginal.ErrInvalidHandle;
        }

        public static uint EdsSecBackupLogicalXMC(IntPtr inDevice, uint inIndex, string inPassWord, IntPtr outStream)
        {
            Dictionary<string, string> card;
            Device device;
            uint err = Card(inDevice, true, out card, out device);
            if (err != 0) return err;
            if (device.User == null) return kErr_NeedToLoginDeviceKey;
            byte[] salt = new byte[16], iv = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
                rng.GetBytes(iv);
            }
            byte[] key = new Rfc2898DeriveBytes(inPassWord ?? "", salt, 10000).GetBytes(32);
            byte[] xmcKey = Hex(Value(card, "xmckey"));
            MemoryStream ms = new MemoryStream();
            ms.Write(Encoding.ASCII.GetBytes("XMCB"), 0, 4);
            ms.Write(BitConverter.GetBytes(Number(card, "xmcid")), 0, 4);
            ms.Write(salt, 0, 16);
            ms.Write(iv, 0, 16);
            byte[] sealedKey = Aes(key, iv, xmcKey, 0, xmcKey.Length, true);
            ms.Write(sealedKey, 0, sealedKey.Length);
            return EDSDKOriginal.StreamWrite(outStream, ms.ToArray()) ? 0 : EDSDKOriginal.ErrInvalidHandle;
        }
    }
}
