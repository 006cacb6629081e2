/*
 * Opens MainForm and drives it as a user would, through its private handlers, menu items and
 * thumbnail view, all reached by reflection, then checks the shared MainController list, the
 * status line and the message boxes shown. Adding files and verifying run on the form's TaskRunner
 * thread, so tests wait with WaitFor and Idle until item counts, the card connection or the runner
 * settle before asserting. Card tests write a card file first so the form's device check finds it,
 * and every window is disposed at the end of its using block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static WeldaVia.Tests.TestSupport;

namespace WeldaVia.Tests
{
    public class WindowTests
    {
        private static T Field<T>(object target, string name)
        {
            // Private instance fields only; a wrong name throws.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        private static MainForm Open(string[] files = null)
        {
            MainForm form = new MainForm();
            // A disposed window is closed for good: its runner stops and it leaves the card's events.
            form.Disposed += delegate { TestSupport.Call(form, "MainForm_FormClosed", form, null); };
            form.Show();
            if (files != null)
            {
                MainController mc = MainController.Instance;
                // The expected count assumes every given file is accepted; a refused file makes
                // the wait time out.
                int count = mc.AllThumbnailCount() + files.Length;
                // AddImages returns before the files are in; the view's item count shows when they
                // are.
                form.AddImages(files);
                WaitFor(() => View(form).ItemCount == count);
                // Waiting for the runner too keeps later steps from racing work still queued after
                // the add.
                Idle(form);
            }
            return form;
        }

        private static CustomControl.ThumbnailView View(MainForm form)
        {
            return Field<CustomControl.ThumbnailView>(form, "thumbnailView1");
        }

        private static void Key(MainForm form, Keys key)
        {
            CustomControl.ThumbnailView view = View(form);
            // 0x0100 is the Windows key-down message; ProcessCmdKey is called directly with it so
            // the key reaches the view without focus.
            Message msg = Message.Create(view.Handle, 0x0100, IntPtr.Zero, IntPtr.Zero);
            view.GetType().GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { msg, key });
        }

        private static void Idle(MainForm form)
        {
            // IsIdle is polled on the UI thread, then messages are pumped for about 200 ms more so
            // results posted back from the runner are applied.
            WaitFor(() => Field<TaskRunner>(form, "m_taskRunner").IsIdle);
            for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(10); }
        }

        private static string Details(MainForm form)
        {
            // The details pane is a private text box.
            return Field<TextBox>(form, "textDetails").Text;
        }

        [Fact]
        public void ProgramStartsAndKeepsRunning()
        {
            string exe = typeof(MainForm).Assembly.Location;
            // The program's file comes from the assembly that holds MainForm and is started under
            // mono.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process program = Process.Start(start))
            {
                // A program that fails or quits within four seconds fails the test; otherwise it
                // is killed.
                Assert.False(program.WaitForExit(4000));
                program.Kill();
            }
        }

        [Fact]
        public void WindowOpensEmptyAndAddsTheFilesThatTheListAccepts()
        {
            MainController mc = Reset();
            string dir = NewFolder();
            string a = Shoot(dir, "a.JPG"), b = Shoot(dir, "b.CR2");
            using (MainForm form = Open())
            {
                Assert.Equal(0, View(form).ItemCount);
                // Reset pointed CARD_FILE at a missing path, so the status starts at No card.
                Assert.Equal("No card", Field<StatusStrip>(form, "statusStrip1").Items[0].Text);
                // The PNG and the repeated a are refused, so the count settles at two.
                form.AddImages(new[] { a, b, Picture(dir), a });
                WaitFor(() => View(form).ItemCount == 2);
                Idle(form);
                Assert.Equal(new[] { a, b }, mc.AllThumbnailList());
                form.Close();
                // Closing stops the runner thread, which must end within two seconds.
                Assert.True(Field<Thread>(Field<TaskRunner>(form, "m_taskRunner"), "m_thread").Join(2000));
            }
        }

        /// <summary>
        /// Kept out of line so no reference to the view stays in the test's frame and the collector
        /// can reclaim it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static WeakReference DisposedView(List<string> seen)
        {
            CustomControl.ThumbnailView view = new CustomControl.ThumbnailView();
            // The view makes its tiles through this factory.
            view.createItem = () => new ThumbnailItem();
            view.HandleCreated += delegate { seen.Add("handle"); };
            // CreateControl makes the handle, firing HandleCreated before the item count is
            // recorded.
            view.CreateControl();
            seen.Add(view.ItemCount + " items");
            view.Dispose();
            return new WeakReference(view);
        }

        [Fact]
        public void ThumbnailViewStartsWithNoItemsAndIsLetGoWhenDisposed()
        {
            List<string> seen = new List<string>();
            WeakReference view = DisposedView(seen);
            Assert.Equal(new[] { "handle", "0 items" }, seen);
            // Several collections, with finalizers and message pumping between them, give anything
            // still holding the view the chance to let go.
            for (int i = 0; i < 3; i++) { GC.Collect(); GC.WaitForPendingFinalizers(); Application.DoEvents(); }
            Assert.False(view.IsAlive);
        }

        [Fact]
        public void ClicksAndKeysKeepTheSelectionInStepAndDeleteRemoves()
        {
            MainController mc = Reset();
            string dir = NewFolder();
            string a = Shoot(dir, "a.JPG"), b = Shoot(dir, "b.JPG"), c = Shoot(dir, "c.JPG");
            using (MainForm form = Open(new[] { a, b, c }))
            {
                Application.DoEvents();
                // A left click at (10,10) lands on the first tile and selects only a.
                View(form).GetType().GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(View(form), new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
                Assert.Equal(new[] { a }, mc.SelectedThumbnailStringList());
                // Down moves the current image to b, selects only it and shows its details.
                Key(form, Keys.Down);
                Assert.Equal(new[] { b }, mc.SelectedThumbnailStringList());
                Assert.Contains("b.JPG", Details(form));
                // Space toggles the current image's selection off and then back on.
                Key(form, Keys.Space);
                Assert.Empty(mc.SelectedThumbnailStringList());
                Key(form, Keys.Space);
                Assert.Equal(new[] { b }, mc.SelectedThumbnailStringList());
                // Ctrl+A selects every image.
                Key(form, Keys.A | Keys.Control);
                Assert.Equal(new[] { a, b, c }, mc.SelectedThumbnailStringList());
                // Up from b moves to a and narrows the selection to it alone.
                Key(form, Keys.Up);
                Assert.Equal(new[] { a }, mc.SelectedThumbnailStringList());
                // Delete removes the selected image from both the list and the view.
                Key(form, Keys.Delete);
                Assert.Equal(new[] { b, c }, mc.AllThumbnailList());
                Assert.Equal(2, View(form).ItemCount);
            }
        }

        [Fact]
        public void ViewMenusFilterSortAndChangeTheTiles()
        {
            MainController mc = Reset();
            string dir = NewFolder();
            // Encrypted is passed as the options, so only enc.JPG holds encrypted data.
            string z = Shoot(dir, "z.JPG"), enc = Shoot(dir, "enc.JPG", Encrypted), m = Shoot(dir, "m.JPG");
            using (MainForm form = Open(new[] { z, enc, m }))
            {
                ((ToolStripMenuItem)Field<ToolStripMenuItem>(form, "menuFilter").DropDownItems[5]).PerformClick();
                // Filter entry 5 leaves only the encrypted shot in view; entry 0 below shows
                // everything again.
                Assert.Equal(1, View(form).ItemCount);
                Assert.Equal(new[] { enc }, mc.DispThumbnailList());
                ((ToolStripMenuItem)Field<ToolStripMenuItem>(form, "menuFilter").DropDownItems[0]).PerformClick();
                // Name order puts enc before m before z; open order then restores z, enc, m.
                Field<ToolStripMenuItem>(form, "menuSortName").PerformClick();
                Assert.Equal(new[] { enc, m, z }, mc.DispThumbnailList());
                Field<ToolStripMenuItem>(form, "menuSortOpen").PerformClick();
                Assert.Equal(new[] { z, enc, m }, mc.DispThumbnailList());
                ((ToolStripMenuItem)Field<ToolStripMenuItem>(form, "menuTile").DropDownItems[3]).PerformClick();
                // Tile entry 3 switches to large multi-column tiles at 160 pixels; entry 0 goes
                // back to single.
                Assert.Equal(ThumbnailItem.EnumThumbColDispMode.kEnumThumbColDispMode_MultiLarge, ThumbnailItem.ThumbColDispMode);
                Assert.Equal(160, View(form).ThumbnailImageSize);
                ((ToolStripMenuItem)Field<ToolStripMenuItem>(form, "menuTile").DropDownItems[0]).PerformClick();
                Assert.Equal(ThumbnailItem.EnumThumbColDispMode.kEnumThumbColDispMode_Single, ThumbnailItem.ThumbColDispMode);
            }
        }

        [Fact]
        public void TilesAndDetailsShowTheVerificationOfEachImage()
        {
            MainController mc = Reset();
            string dir = NewFolder();
            // The DVK card holds the verify key for the signed shots.
            Card(dir, "DVK");
            string gps = Shoot(dir, "gps.JPG", c => { Signed(c); c.HasGps = true; c.Latitude = 10; c.Altitude = 5; c.BodySerial = 77; });
            byte[] data = File.ReadAllBytes(Shoot(dir, "ng.JPG", c => { Signed(c); c.MultipleExposureShots = 2; }));
            // Flips one byte near the end of the signed file, so its hash no longer matches and
            // verification fails.
            data[data.Length - 172] ^= 0x55;
            string ng = Path.Combine(dir, "ng.JPG");
            File.WriteAllBytes(ng, data);
            using (MainForm form = Open(new[] { gps, ng }))
            {
                // The form connects to the card on its own schedule; verifying before the
                // connection is valid would fail.
                WaitFor(() => EDSSecCardDevice.Instance.ValidConnection);
                Current(mc, gps);
                mc.Select = true;
                Current(mc, ng);
                mc.Select = true;
                // Verifies the two selected images; afterwards the form no longer holds a progress
                // form.
                Messages(() => TestSupport.Call(form, "menuVerify_Click", null, EventArgs.Empty));
                Assert.Null(Field<ProgressForm>(form, "m_verifyProgress"));

                // RetrieveItem is the view's callback for filling a tile; it is called here with a
                // fresh tile to read what it would show.
                CustomControl.ThumbnailView.RetrieveItemArgs args = new CustomControl.ThumbnailView.RetrieveItemArgs();
                ThumbnailItem tile = new ThumbnailItem();
                args.itemControl = tile;
                args.index = mc.DispIndexFromFilePath(gps);
                Assert.True((bool)TestSupport.Call(form, "thumbnailView1_RetrieveItem", View(form), args));
                // The untouched signed shot gets the OK icon, its file name as label and its full
                // path as tooltip.
                Assert.Equal(ThumbnailItem.EnumVerifyIcon.kVerifyIcon_VerifyOK, tile.VerifyIcon);
                Assert.Equal("gps.JPG", tile.LabelName);
                Assert.Equal(gps, args.toolTip);
                args.index = mc.DispIndexFromFilePath(ng);
                TestSupport.Call(form, "thumbnailView1_RetrieveItem", View(form), args);
                // The same tile, filled again for the flipped file, gets the NG icon.
                Assert.Equal(ThumbnailItem.EnumVerifyIcon.kVerifyIcon_VerifyNG, tile.VerifyIcon);

                Current(mc, gps);
                // ShowDetails writes the current image's serial, two-decimal altitude, map datum
                // and verdict.
                form.ShowDetails();
                Assert.Contains("Serial number: 77", Details(form));
                Assert.Contains("Altitude: 5.00m", Details(form));
                Assert.Contains("Map geodetic system: WGS-84", Details(form));
                Assert.Contains("Have not been tampered.", Details(form));
                Current(mc, ng);
                form.ShowDetails();
                Assert.Contains("Have been tampered", Details(form));
                Assert.Contains("The hash values did not match", Details(form));
                // The multiple-exposure shot adds its note to the tampered verdict.
                Assert.Contains("Since full exposure images can not be taken", Details(form));
            }
        }

        [Fact]
        public void VerifyWithoutSelectionIsRefused()
        {
            Reset();
            using (MainForm form = Open())
            {
                // With nothing selected, Verify only shows a message.
                Assert.Equal(new[] { "Image has not been selected" }, Messages(() => TestSupport.Call(form, "menuVerify_Click", null, EventArgs.Empty)));
            }
        }

        [Fact]
        public void EnterOpensOnePreviewPerImageAndAMissingFileShowsAnError()
        {
            MainController mc = Reset();
            string dir = NewFolder();
            string a = Shoot(dir, "a.JPG"), gone = Shoot(dir, "gone.JPG");
            using (MainForm form = Open(new[] { a, gone }))
            {
                // Calling OpenPreview twice for index 0 still leaves one preview window.
                TestSupport.Call(form, "OpenPreview", 0);
                TestSupport.Call(form, "OpenPreview", 0);
                List<PreviewData> previews = Field<List<PreviewData>>(form, "m_previews");
                Assert.Single(previews);
                Application.DoEvents();
                // the 600x400 picture is asked for at the 800x600 window and fits its width
                Assert.Equal(new System.Drawing.Size(800, 533), ((PictureBox)previews[0].hPreview.Controls[0]).Image.Size);

                File.Delete(gone);
                // Once the file is gone, opening its preview shows File not found and adds no
                // preview.
                Assert.Equal(new[] { "File not found" }, Messages(() => { TestSupport.Call(form, "OpenPreview", 1); Application.DoEvents(); }));
                Assert.Single(previews);
                // Closing the preview window removes it from the form's list.
                previews[0].hPreview.Close();
                Assert.Empty(previews);
            }
        }
    
        // ---- card jobs in the window -----------------------------------------------------------

        private static string Status(MainForm form)
        {
            // The first status item holds the card and login state.
            return Field<StatusStrip>(form, "statusStrip1").Items[0].Text;
        }

        [Fact]
        public void StatusLineFollowsTheCardAndAPulledCardLogsOut()
        {
            MainController mc = Reset();
            string card = Card(NewFolder());
            using (MainForm form = Open())
            {
                // Serial 12345 from the card file shows padded to ten digits.
                WaitFor(() => Status(form) == "Card 0000012345: verification and decryption");
                Assert.True(Field<ToolStripMenuItem>(form, "menuLogin").Enabled);
                Assert.False(Field<ToolStripMenuItem>(form, "menuLogout").Enabled);
                // Login adds the user to the status line and enables the backup menu.
                form.Login("operator", "1234");
                Assert.Equal("Card 0000012345: verification and decryption, logged in as operator", Status(form));
                Assert.True(Field<ToolStripMenuItem>(form, "menuBackup").Enabled);
                File.Delete(card);
                // The device check handler is called at once after the card file is removed
                // instead of waiting for its timer.
                TestSupport.Call(form, "timerDeviceCheck_Tick", null, EventArgs.Empty);
                WaitFor(() => Status(form) == "No card");
                // A pulled card logs the controller out and disables verify and save.
                Assert.False(mc.LoginStatus);
                Assert.False(Field<ToolStripMenuItem>(form, "menuVerify").Enabled);
                Assert.False(Field<ToolStripMenuItem>(form, "menuSave").Enabled);
            }
        }

        [Fact]
        public void CancelStopsTheVerifyTasksThatHaveNotRun()
        {
            MainController mc = Reset();
            string dir = NewFolder();
            Card(dir, "DVK");
            List<string> files = new List<string>();
            // Six signed shots leave queued verify tasks for the cancel to stop.
            for (int i = 0; i < 6; i++) files.Add(Shoot(dir, i + ".JPG", Signed));
            using (MainForm form = Open(files.ToArray()))
            {
                WaitFor(() => EDSSecCardDevice.Instance.ValidConnection);
                mc.SelectAllThumbnail();
                // When the progress form appears its Cancel button is pressed; message boxes are
                // closed meanwhile.
                Messages(() => TestSupport.Call(form, "menuVerify_Click", null, EventArgs.Empty), "ProgressForm",
                    progress => ((Button)progress.Controls.Find("buttonCancel", true)[0]).PerformClick());
                Idle(form);
                int verified = 0;
                foreach (string f in files)
                {
                    Current(mc, f);
                    if (mc.IsVerified) verified++;
                }
                // At most five of six verified shows the cancel stopped at least one task; zero is
                // allowed in case it came before any ran.
                Assert.InRange(verified, 0, 5);
            }
        }

        [Fact]
        public void LoginIsRefusedWithTheReasonOrDecryptsTheThumbnails()
        {
            MainController mc = Reset();
            string dir = NewFolder();
            string enc = Shoot(dir, "enc.JPG", Encrypted);
            Card(dir, "DVK");
            using (MainForm form = Open(new[] { enc }))
            {
                WaitFor(() => EDSSecCardDevice.Instance.ValidConnection);
                // A DVK card refuses login with this message.
                Assert.Equal(new[] { "Authentication of the confirmation card has not done." }, Messages(() => form.Login("operator", "1234")));
            }
            Reset();
            // An OSK card whose xmcid is 0, not the id the shot was encrypted with, is refused as
            // well.
            Card(dir, "OSK", 0);
            using (MainForm form = Open(new[] { enc }))
            {
                WaitFor(() => EDSSecCardDevice.Instance.ValidConnection);
                Assert.StartsWith("Authentication of the NORDEMEX card has not completed", Messages(() => form.Login("operator", "1234"))[0]);
            }
            Reset();
            Card(dir);
            using (MainForm form = Open(new[] { enc }))
            {
                WaitFor(() => EDSSecCardDevice.Instance.ValidConnection);
                // Letters in the password are refused with their own message; a wrong number gives
                // Incorrect and leaves the login off.
                Assert.Equal(new[] { "You can enter only numbers to the passwolrd." }, Messages(() => form.Login("operator", "12a4")));
                Assert.Equal(new[] { "Incorrect" }, Messages(() => form.Login("operator", "9999")));
                Assert.False(mc.LoginStatus);

                form.Login("operator", "1234");
                Assert.True(mc.LoginStatus);
                Assert.Equal("operator", mc.LoginUserName);
                // After login the runner decrypts the thumbnails; once it is idle the encrypted
                // shot reads as decrypted.
                Idle(form);
                Current(mc, enc);
                Assert.True(mc.IsDecrypted);

                // Logout clears both the login and the decrypted state.
                TestSupport.Call(form, "menuLogout_Click", null, EventArgs.Empty);
                Assert.False(mc.LoginStatus);
                Current(mc, enc);
                Assert.False(mc.IsDecrypted);
            }
        }

        [Fact]
        public void PasswordChangeBackupCardInformationAndSaveFromTheWindow()
        {
            Reset();
            string dir = NewFolder();
            string card = Card(dir);
            using (MainForm form = Open())
            {
                WaitFor(() => EDSSecCardDevice.Instance.ValidConnection);
                // Different new passwords are refused with this message; a wrong current one gives
                // Incorrect.
                Assert.Equal(new[] { "Failed authentication when retrieving user information." }, Messages(() => form.ChangePassword("operator", "1234", "5678", "5679")));
                Assert.Equal(new[] { "Incorrect" }, Messages(() => form.ChangePassword("operator", "1111", "5678", "5678")));
                Assert.Empty(Messages(() => form.ChangePassword("operator", "1234", "5678", "5678")));
                // The successful change is written back to the card file.
                Assert.Contains("user.operator=5678", File.ReadAllText(card));

                string backup = Path.Combine(dir, "backup.bin");
                // Backup and Save both need a login first.
                Assert.Equal(new[] { "Authentication user process has not completed" }, Messages(() => form.Backup("secret", backup)));
                Assert.Equal(new[] { "Authentication user process has not completed" }, Messages(() => TestSupport.Call(form, "menuSave_Click", null, EventArgs.Empty)));
                form.Login("operator", "5678");
                Assert.Empty(Messages(() => form.Backup("secret", backup)));
                // The backup file is expected to begin with the byte 'X'.
                Assert.Equal((byte)'X', File.ReadAllBytes(backup)[0]);

                string serial = null;
                // The card information dialog is caught when it shows, its serial read and the
                // dialog closed.
                Messages(() => TestSupport.Call(form, "menuCardInfo_Click", null, EventArgs.Empty), "CardInfoForm",
                    info => { serial = info.Controls.Find("textCardSerial", true)[0].Text; info.Close(); });
                Assert.Equal("0000012345", serial);

                bool saveShown = false;
                // After login Save opens the save dialog, closed as soon as it appears.
                Messages(() => TestSupport.Call(form, "menuSave_Click", null, EventArgs.Empty), "SaveForm",
                    save => { saveShown = true; save.Close(); });
                Assert.True(saveShown);
            }
        }
}
}
