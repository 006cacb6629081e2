/*
 * xUnit tests that drive the shared EDSSecCardDevice and MainController through card and image
 * files written into fresh folders by TestSupport helpers. Every test calls Reset, directly or
 * through LoggedIn, before it touches the device. CheckDeviceConnection comes before any login or
 * image call, because the card status, XMCID and serial it fills in decide later results. The
 * tests cover connection and change events, login and password change, verification of signed
 * files and tampered copies, decryption of thumbnails and previews, backup, the thumbnail view
 * filters, and the progress callbacks. Event handlers added to the singleton are removed in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static WeldaVia.Tests.TestSupport;

namespace WeldaVia.Tests
{
    public class CardTests
    {
        /// <summary>
        /// The device is one static instance shared by all tests, so its connection, login and
        /// event subscribers carry over from one test to the next.
        /// </summary>
        private static EDSSecCardDevice Device { get { return EDSSecCardDevice.Instance; } }

        [Fact]
        public void ConnectingGivesTheCardStatusOfEachCard()
        {
            // The folder is reused across three scenarios: each Card call rewrites the card there,
            // and Reset comes between them.
            Reset();
            string dir = NewFolder();
            Card(dir);
            Assert.Equal(0u, Device.CheckDeviceConnection());
            Assert.Equal(EDSSecCardDevice.EnumCardStatus.kEnumCardStatus_CanVerifyAndDecrypto, Device.CardStatus);
            Assert.Equal(Xmcid, Device.XMCID);
            Assert.Equal(12345u, Device.CardSerial);

            Reset();
            // An "OSK" card created with 0 connects without error but reports NoActivatedOSCard,
            // so a successful connection does not mean the card is usable.
            Card(dir, "OSK", 0);
            Assert.Equal(0u, Device.CheckDeviceConnection());
            Assert.Equal(EDSSecCardDevice.EnumCardStatus.kEnumCardStatus_NoActivatedOSCard, Device.CardStatus);

            Reset();
            // A "DVK" card connects with CanVerify status, and its XMCID reads 0.
            Card(dir, "DVK");
            Assert.Equal(0u, Device.CheckDeviceConnection());
            Assert.Equal(EDSSecCardDevice.EnumCardStatus.kEnumCardStatus_CanVerify, Device.CardStatus);
            Assert.Equal(0u, Device.XMCID);
        }

        [Fact]
        public void NoReaderNoCardOrAnotherCardGiveNoConnection()
        {
            Reset();
            // Right after Reset no card file exists yet, so the connection check fails with
            // DeviceNotFound.
            Assert.Equal(ErrorCode.kErr_DeviceNotFound, Device.CheckDeviceConnection());
            Assert.False(Device.ValidConnection);

            string card = Card(NewFolder());
            // With the card file present but carrying inserted=no, the check reports NoDisk
            // instead of NotFound.
            File.AppendAllText(card, "inserted=no\n");
            Assert.Equal(ErrorCode.kErr_DeviceNoDisk, Device.CheckDeviceConnection());
            Assert.False(Device.ValidConnection);

            // Rewriting the card as kind "none" gives UnsupportedCard. The second check shows the
            // result stays the same on repeat.
            Card(Path.GetDirectoryName(card), "none");
            Assert.Equal(ErrorCode.kErr_UnsupportedCard, Device.CheckDeviceConnection());
            Assert.False(Device.ValidConnection);
            Assert.Equal(ErrorCode.kErr_UnsupportedCard, Device.CheckDeviceConnection());
            Assert.False(Device.ValidConnection);
            // A default card written back at the same place reconnects without a Reset.
            Card(Path.GetDirectoryName(card));
            Assert.Equal(0u, Device.CheckDeviceConnection());
        }

        [Fact]
        public void PullingAndPuttingBackTheCardIsNoticedOnce()
        {
            Reset();
            string card = Card(NewFolder());
            int changes = 0;
            // The counter counts deviceConnectStateChanged events. Stepping through the count 1,
            // 2, 3, 4 shows one event per real change of state.
            EventHandler counter = delegate { changes++; };
            Device.deviceConnectStateChanged += counter;
            try
            {
                // The first successful check after Reset counts as one change, from disconnected
                // to connected.
                Device.CheckDeviceConnection();
                Assert.Equal(1, changes);
                string text = File.ReadAllText(card);
                File.Delete(card);
                Assert.NotEqual(0u, Device.CheckDeviceConnection());
                // The second failed check raises no further event, so the count stays 2.
                Device.CheckDeviceConnection();
                Assert.Equal(2, changes);
                Assert.False(Device.ValidConnection);
                // Writing back the saved text restores the card, and the reconnection is the third
                // change.
                File.WriteAllText(card, text);
                Assert.Equal(0u, Device.CheckDeviceConnection());
                Assert.Equal(3, changes);
                Assert.True(Device.ValidConnection);

                // two calls that lose the card before the next check still count as one change
                File.Delete(card);
                // UserLogin notices the missing card itself and returns DeviceNotFound.
                Assert.Equal(ErrorCode.kErr_DeviceNotFound, Device.UserLogin("operator", "1234"));
                Assert.Equal(ErrorCode.kErr_DeviceNotFound, Device.UserLogin("operator", "1234"));
                Device.CheckDeviceConnection();
                Assert.Equal(4, changes);
            }
            finally
            {
                Device.deviceConnectStateChanged -= counter;
            }
        }

        [Fact]
        public void CardInfoFormShowsTheCardOrTheErrorAndCloses()
        {
            Reset();
            Card(NewFolder());
            Device.CheckDeviceConnection();
            // The form takes the card serial: 12345 is shown padded to ten digits as 0000012345.
            using (CardInfoForm form = new CardInfoForm(Device.CardSerial))
            {
                form.Show();
                Assert.Equal("0000012345", form.Controls.Find("textCardSerial", true)[0].Text);
                // The first applet row holds the applet ID and version as hex text, and the
                // function list has two rows.
                ListViewItem applet = ((ListView)form.Controls.Find("listAppletIDVersion", true)[0]).Items[0];
                Assert.Equal("A000000001020304", applet.SubItems[0].Text);
                Assert.Equal("00000102", applet.SubItems[1].Text);
                Assert.Equal(2, ((ListView)form.Controls.Find("listAppletFunction", true)[0]).Items.Count);
            }

            Reset();
            // With no card connected, showing the form shows exactly one error message and leaves
            // the form disposed or hidden.
            CardInfoForm none = new CardInfoForm(0);
            List<string> messages = Messages(() => none.Show());
            Assert.Equal(new[] { "Device cannot be found" }, messages);
            Assert.True(none.IsDisposed || !none.Visible);
        }

        /// <summary>
        /// XOR with 0x55 always changes the byte, for example 0x00 becomes 0x55. The array is
        /// changed in place, so callers pass a clone to keep the signed bytes intact.
        /// </summary>
        private static byte[] Change(byte[] data, int at)
        {
            data[at] ^= 0x55;
            return data;
        }

        /// <summary>
        /// The whole file is decoded as ASCII and searched with ordinal comparison. No match gives
        /// -1, and Change would then fail with an index error.
        /// </summary>
        private static int Find(byte[] data, string text)
        {
            return Encoding.ASCII.GetString(data).IndexOf(text, StringComparison.Ordinal);
        }

        [Fact]
        public void VerifyingFindsEachChangeAndTheFiltersListEachResult()
        {
            MainController mc = Reset();
            string dir = NewFolder();
            Card(dir, "DVK");
            Device.CheckDeviceConnection();
            string ok = Shoot(dir, "ok.JPG", Signed);
            byte[] signed = File.ReadAllBytes(ok);
            string picture = Path.Combine(dir, "picture.JPG"), exif = Path.Combine(dir, "exif.JPG"), appended = Path.Combine(dir, "appended.JPG");
            // This copy has the byte at Length minus 172 changed. The assertions below expect it
            // to be reported as a MainImage failure.
            File.WriteAllBytes(picture, Change((byte[])signed.Clone(), signed.Length - 72 - 100));
            // This copy changes the first byte of a marker text found in the file. It is expected
            // to be reported under WholeProperty.
            File.WriteAllBytes(exif, Change((byte[])signed.Clone(), Find(signed, "Stand-in")));
            // This copy is the full signed file plus one trailing byte, expected to be reported as
            // FileFooter.
            using (FileStream f = File.Create(appended)) { f.Write(signed, 0, signed.Length); f.WriteByte(1); }
            // Signing with key ID 2 makes verification finish with result 0xB004, which the view
            // filter treats as outside.
            string outside = Shoot(dir, "outside.JPG", c => { Signed(c); c.SignKeyId = 2; });
            string unsigned = Shoot(dir, "unsigned.JPG");
            // The signed CR2 is never verified, so it is the only file listed under OnlyNoVerify.
            string later = Shoot(dir, "later.CR2", Signed);
            foreach (string f in new[] { ok, picture, exif, appended, outside, unsigned, later }) mc.AddFile(f);
            mc.CreateDispThumbList();

            // VerifyImage returns 0 even for tampered copies. The tampering shows up only in the
            // per-file result description read below.
            foreach (string f in new[] { ok, picture, exif, appended, outside }) Assert.Equal(0u, mc.VerifyImage(f));
            Assert.Equal(0xB003u, mc.VerifyImage(unsigned));
            // Error 0xB003, returned for the unsigned file, produces no message box.
            Assert.Empty(Messages(() => MyErrorMessage.ShowSDKErrorMessage(0xB003)));

            // The helper selects the file through Current and collects the objectID of each of the
            // first resultCount results.
            Func<string, uint[]> failed = path =>
            {
                Current(mc, path);
                EDSDK.EdsSecVerifyResultDesc desc = mc.VerifyResultDesc;
                uint[] ids = new uint[desc.resultCount];
                for (int i = 0; i < ids.Length; i++) ids[i] = desc.result[i].objectID;
                return ids;
            };
            Assert.Empty(failed(ok));
            Assert.Equal(new[] { (uint)EDSDK.EdsSecObject.kEdsSecObject_MainImage }, failed(picture));
            Assert.Equal(new[] { (uint)EDSDK.EdsSecObject.kEdsSecObject_WholeProperty }, failed(exif));
            Assert.Equal(new[] { (uint)EDSDK.EdsSecObject.kEdsSecObject_FileFooter }, failed(appended));
            Current(mc, outside);
            Assert.Equal(0xB004u, mc.VerifyResult);
            Current(mc, unsigned);
            Assert.False(mc.IsVerified);

            Current(mc, picture);
            Assert.Equal("The hash values did not match at the time of shooting due to the image was tampered with.",
                MyVerifyResultMessage.VerifyResultStr(mc.VerifyResultDesc.result[0]));
            Current(mc, exif);
            Assert.StartsWith("It shows the difference between whole properties", MyVerifyResultMessage.VerifyResultStr(mc.VerifyResultDesc.result[0]));
            Current(mc, appended);
            Assert.StartsWith("Since the end of the file has been changed", MyVerifyResultMessage.VerifyResultStr(mc.VerifyResultDesc.result[0]));

            // Each filter keeps the order in which files were added. The unsigned file appears in
            // none of these four lists.
            mc.ImageViewMode = MainController.EnumImgViewMode.kEnumImgViewMode_OnlyVerifyOK;
            Assert.Equal(new[] { ok }, mc.DispThumbnailList());
            mc.ImageViewMode = MainController.EnumImgViewMode.kEnumImgViewMode_OnlyVerifyNG;
            Assert.Equal(new[] { picture, exif, appended }, mc.DispThumbnailList());
            mc.ImageViewMode = MainController.EnumImgViewMode.kEnumImgViewMode_OnlyVerifyOutside;
            Assert.Equal(new[] { outside }, mc.DispThumbnailList());
            mc.ImageViewMode = MainController.EnumImgViewMode.kEnumImgViewMode_OnlyNoVerify;
            Assert.Equal(new[] { later }, mc.DispThumbnailList());
        }

        [Fact]
        public void LoginNeedsTheRightNumberOnAnActivatedDecryptingCard()
        {
            Reset();
            string dir = NewFolder();
            Card(dir);
            Device.CheckDeviceConnection();
            // A wrong number and an unknown user both give IncorrectUserPW. Only operator with
            // 1234 succeeds on the default card.
            Assert.Equal(ErrorCode.kErr_IncorrectUserPW, Device.UserLogin("operator", "9999"));
            Assert.Equal(ErrorCode.kErr_IncorrectUserPW, Device.UserLogin("nobody", "1234"));
            Assert.Equal(0u, Device.UserLogin("operator", "1234"));

            Reset();
            Card(dir, "OSK", 0);
            Device.CheckDeviceConnection();
            Assert.Equal(ErrorCode.kErr_NoActivatedOSCard, Device.UserLogin("operator", "1234"));

            Reset();
            Card(dir, "DVK");
            Device.CheckDeviceConnection();
            // A DVK card can verify but not log in, so login returns UnsupportedCard.
            Assert.Equal(ErrorCode.kErr_UnsupportedCard, Device.UserLogin("operator", "1234"));
        }

        /// <summary>
        /// Returns a fresh controller with the default card in dir and the operator logged in.
        /// LoginStatus on the controller is set separately from the device login.
        /// </summary>
        private static MainController LoggedIn(string dir)
        {
            MainController mc = Reset();
            Card(dir);
            Device.CheckDeviceConnection();
            Assert.Equal(0u, Device.UserLogin("operator", "1234"));
            mc.LoginStatus = true;
            return mc;
        }

        [Fact]
        public void DecryptingAfterLoginGivesTheRealThumbnailPreviewAndVerification()
        {
            string dir = NewFolder();
            MainController mc = LoggedIn(dir);
            string enc = Shoot(dir, "enc.JPG", c => { Signed(c); Encrypted(c); });
            // Encrypted with XMCID 7 instead of the card's own, so this card cannot decrypt it.
            string other = Shoot(dir, "other.JPG", c => { Encrypted(c); c.Xmcid = 7; });
            string plain = Shoot(dir, "plain.JPG");
            foreach (string f in new[] { enc, other, plain }) mc.AddFile(f);
            mc.CreateDispThumbList();

            Assert.True(mc.CheckDecryptable(enc));
            Assert.False(mc.CheckDecryptable(other));
            Assert.False(mc.CheckDecryptable(plain));
            Assert.False(mc.IsNeedDecryptoThumbnail(other));

            // Verifying before decryption returns 0, but the file is not yet marked verified.
            Assert.Equal(0u, mc.VerifyImage(enc));
            Current(mc, enc);
            Assert.False(mc.IsVerified);

            Assert.True(mc.IsNeedDecryptoThumbnail(enc));
            // After decryption the thumbnail is 160 by 106 with a red top-left area, and no
            // further thumbnail decryption is needed.
            Assert.Equal(0u, mc.DecryptoThumbnail(enc));
            Current(mc, enc);
            Assert.True(mc.IsDecrypted);
            Assert.Equal(160, mc.ThumbnailBitmap.Width);
            Assert.Equal(106, mc.ThumbnailBitmap.Height);
            Assert.True(mc.ThumbnailBitmap.GetPixel(20, 2).R > 200);
            Assert.False(mc.IsNeedDecryptoThumbnail(enc));

            mc.ImageViewMode = MainController.EnumImgViewMode.kEnumImgViewMode_OnlyEncrypto;
            // OnlyEncrypto lists both encrypted files whether or not this card can decrypt them.
            // OnlyDecryptoOK lists only the decrypted one.
            Assert.Equal(new[] { enc, other }, mc.DispThumbnailList());
            mc.ImageViewMode = MainController.EnumImgViewMode.kEnumImgViewMode_OnlyDecryptoOK;
            Assert.Equal(new[] { enc }, mc.DispThumbnailList());

            Current(mc, enc);
            System.Drawing.Bitmap preview = mc.DecryptoPreview(enc);
            // The decrypted preview is 600 by 400, reddish at the left edge and bluish at the
            // right.
            Assert.Equal(new System.Drawing.Size(600, 400), preview.Size);
            Assert.True(preview.GetPixel(10, 200).R > 200 && preview.GetPixel(590, 200).B > 200);

            // Once decrypted, the same verification now marks the file verified with result 0.
            Assert.Equal(0u, mc.VerifyImage(enc));
            Current(mc, enc);
            Assert.True(mc.IsVerified);
            Assert.Equal(0u, mc.VerifyResult);

            // Logging out clears the decrypted state and the image bitmap when the file is
            // selected again.
            mc.LoginStatus = false;
            Current(mc, enc);
            Assert.False(mc.IsDecrypted);
            Assert.Null(mc.Image.Bitmap);
        }

        [Fact]
        public void DecryptingNeedsALoginAndTheCardsOwnData()
        {
            string dir = NewFolder();
            MainController mc = Reset();
            Card(dir);
            Device.CheckDeviceConnection();
            string enc = Shoot(dir, "enc.JPG", Encrypted);
            mc.AddFile(enc);
            mc.CreateDispThumbList();
            // Without a login, decryption is refused even though the card owns the data.
            Assert.Equal(ErrorCode.kErr_NeedToLoginDeviceKey, mc.DecryptoThumbnail(enc));

            mc = LoggedIn(dir);
            string other = Shoot(dir, "other.JPG", c => { Encrypted(c); c.Xmcid = 7; });
            mc.AddFile(other);
            mc.CreateDispThumbList();
            // Logged in, a file with another XMCID fails with 0xB01A.
            Assert.Equal(0xB01Au, mc.DecryptoThumbnail(other));
        }

        [Fact]
        public void ChangingThePasswordWritesTheCardFile()
        {
            string dir = NewFolder();
            LoggedIn(dir);
            Assert.Equal(ErrorCode.kErr_IncorrectUserPW, Device.ChangeUserPW("operator", "1111", "5678"));
            // A successful change is written into card.txt, so the old number stops working and
            // the new one logs in.
            Assert.Equal(0u, Device.ChangeUserPW("operator", "1234", "5678"));
            Assert.Contains("user.operator=5678", File.ReadAllText(Path.Combine(dir, "card.txt")));
            Assert.Equal(ErrorCode.kErr_IncorrectUserPW, Device.UserLogin("operator", "1234"));
            Assert.Equal(0u, Device.UserLogin("operator", "5678"));
        }

        [Fact]
        public void BackupNeedsALogin()
        {
            string dir = NewFolder();
            Reset();
            Card(dir);
            Device.CheckDeviceConnection();
            string file = Path.Combine(dir, "backup.bin");
            IntPtr stream;
            // BackupXMC writes into an SDK file stream. The first call, made before login, must
            // fail, and the same stream is then reused.
            LibraryCom.EdsCreateFileStream(file, EDSDKOriginal.EdsFileCreateDisposition.CreateAlways, EDSDKOriginal.EdsAccess.Write, out stream);
            Assert.Equal(ErrorCode.kErr_NeedToLoginDeviceKey, Device.BackupXMC("secret", stream));
            Assert.Equal(0u, Device.UserLogin("operator", "1234"));
            Assert.Equal(0u, Device.BackupXMC("secret", stream));
            // The stream is released before the file is read back. The backup starts with XMCB,
            // followed at offset 4 by the card's XMCID as a 32-bit value.
            LibraryCom.EdsRelease(stream);
            byte[] backup = File.ReadAllBytes(file);
            Assert.Equal("XMCB", Encoding.ASCII.GetString(backup, 0, 4));
            Assert.Equal(Xmcid, BitConverter.ToUInt32(backup, 4));
        }

        [Fact]
        public void ProgressReachesTheCallbacksAndFalseCancels()
        {
            string dir = NewFolder();
            MainController mc = LoggedIn(dir);
            string enc = Shoot(dir, "enc.JPG", c => { Signed(c); Encrypted(c); });
            mc.AddFile(enc);
            mc.CreateDispThumbList();
            List<uint> verify = new List<uint>(), decrypt = new List<uint>();
            // Both handlers record each percent and return answer. The lambdas capture the
            // variable, so setting it to false changes their later replies.
            bool answer = true;
            DllCallBackEventHandler onVerify = (s, e) => { verify.Add(e.Percent); return answer; };
            DllCallBackEventHandler onDecrypt = (s, e) => { decrypt.Add(e.Percent); return answer; };
            Device.currentVerifyProgressCallBack += onVerify;
            Device.currentDecryptoProgressCallBack += onDecrypt;
            try
            {
                Assert.Equal(0u, mc.DecryptoThumbnail(enc));
                // Each operation reports exactly 0 and then 100.
                Assert.Equal(new uint[] { 0, 100 }, decrypt);
                Assert.Equal(0u, mc.VerifyImage(enc));
                Assert.Equal(new uint[] { 0, 100 }, verify);

                answer = false;
                // A handler returning false cancels the work with code 5, both through the
                // controller and through Device.VerifyImage on a raw source stream.
                Assert.Equal(5u, mc.DecryptoThumbnail(enc));
                IntPtr stream = mc.Image.CreateSrcStream();
                uint result;
                EDSDK.EdsSecVerifyResultDesc desc;
                Assert.Equal(5u, Device.VerifyImage(stream, out result, out desc));
                mc.Image.ReleaseSrcStream(stream);
            }
            finally
            {
                // The handlers are removed so the shared device does not call them during other
                // tests.
                Device.currentVerifyProgressCallBack -= onVerify;
                Device.currentDecryptoProgressCallBack -= onDecrypt;
            }
        }
    }
}
