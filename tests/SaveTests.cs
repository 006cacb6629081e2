/*
 * Drives SaveForm end to end: a card file is written, the operator logs in, encrypted shots are
 * added to the shared list, and the dialog's controls are set by name before its private save
 * handler is invoked. Each test then compares the written files with the plain bytes the camera
 * produced before encrypting, or compares the collected message box texts with the expected
 * refusals. The dialog's choices persist through Properties.Settings, so Dialog sets the stored
 * ones it depends on before each form reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static WeldaVia.Tests.TestSupport;

namespace WeldaVia.Tests
{
    public class SaveTests
    {
        /// <summary>A card that decrypts, logged in, with the files in the list.</summary>
        private static MainController LoggedIn(string dir, params string[] files)
        {
            MainController mc = Reset();
            // Card points CARD_FILE at a new card file; CheckDeviceConnection then reads it, and
            // the login must use the user and password written there.
            Card(dir);
            EDSSecCardDevice.Instance.CheckDeviceConnection();
            Assert.Equal(0u, EDSSecCardDevice.Instance.UserLogin("operator", "1234"));
            // The controller's own login flag is set separately from the device login.
            mc.LoginStatus = true;
            foreach (string f in files) mc.AddFile(f);
            // The display list is built so Current can find the added files.
            mc.CreateDispThumbList();
            return mc;
        }

        /// <summary>
        /// Builds and shows a SaveForm, then applies each choice to the control of that name.
        /// </summary>
        private static SaveForm Dialog(params string[] choices)
        {
            // These stored choices are written back when a dialog is disposed, so they are set
            // again before each new SaveForm reads them; otherwise an earlier test's choices would
            // carry over.
            Properties.Settings.Default.dbgTxtImageSave = "1";
            Properties.Settings.Default.txtDbgDestFolder = "1";
            Properties.Settings.Default.dbgFileName = "2";
            Properties.Settings.Default.ChkIfOverwrite = false;
            SaveForm form = new SaveForm();
            form.Show();
            foreach (string choice in choices)
            {
                // Splitting at the first '=' only lets a value such as a folder path hold further
                // '=' signs.
                string[] nameValue = choice.Split(new[] { '=' }, 2);
                // The first control of that name anywhere in the form is used; an unknown name
                // throws.
                Control control = form.Controls.Find(nameValue[0], true)[0];
                // Radio buttons and check boxes are only ever switched on; a combo takes the value
                // as an index, and any other control takes it as its text.
                if (control is RadioButton) ((RadioButton)control).Checked = true;
                else if (control is CheckBox) ((CheckBox)control).Checked = true;
                else if (control is ComboBox) ((ComboBox)control).SelectedIndex = int.Parse(nameValue[1]);
                else control.Text = nameValue[1];
            }
            return form;
        }

        private static List<string> Save(SaveForm form)
        {
            // The save handler is private, so it is invoked by reflection while Messages closes
            // and collects every message box it raises.
            List<string> messages = Messages(() => Call(form, "buttonSave_Click", null, EventArgs.Empty));
            // Pumps messages for about 200 ms so pending window messages from the save are handled
            // before the form is disposed.
            for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
            form.Dispose();
            return messages;
        }

        /// <summary>An encrypted, signed image and the plain file the camera made before encrypting.</summary>
        private static string Encrypted(string dir, string name, out byte[] plain)
        {
            // The shot is both signed and encrypted; TestSupport.Encrypted is named in full
            // because this method hides it.
            string path = Shoot(dir, name, c => { Signed(c); TestSupport.Encrypted(c); });
            // The same picture, signed but not encrypted, is shot in a separate folder so the
            // names do not collide; its bytes are what decryption must give back.
            plain = File.ReadAllBytes(Shoot(NewFolder(), name, Signed));
            return path;
        }

        [Fact]
        public void SelectedImagesAreSavedBesideThemWithAPrefixAsThePlainFiles()
        {
            string dir = NewFolder();
            byte[] plainA, plainB;
            string a = Encrypted(dir, "a.JPG", out plainA), b = Encrypted(dir, "b.CR2", out plainB);
            byte[] unused;
            string plain = Shoot(dir, "plain.JPG"), notSelected = Encrypted(dir, "n.JPG", out unused);
            MainController mc = LoggedIn(dir, a, b, plain, notSelected);
            // Three of the four files are selected; n.JPG is left out.
            foreach (string f in new[] { a, b, plain }) { Current(mc, f); mc.Select = true; }

            // comboAddLocation index 0 puts the added string in front of the name, so a.JPG
            // becomes x_a.JPG.
            SaveForm form = Dialog("radioTgtSelected", "radioDstOrgFolder", "radioFileAddStrings", "textAddString=x_", "comboAddLocation=0");
            // The progress form is private to SaveForm and read by reflection so its page label
            // can be checked after the save.
            ProgressForm progress = (ProgressForm)form.GetType().GetField("m_hProgressForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            Assert.Empty(Save(form));
            Assert.Equal(plainA, File.ReadAllBytes(Path.Combine(dir, "x_a.JPG")));
            Assert.Equal(plainB, File.ReadAllBytes(Path.Combine(dir, "x_b.CR2")));
            // The plain shot was selected but has nothing to decrypt, so no copy is written for
            // it; the unselected file is skipped as well.
            Assert.False(File.Exists(Path.Combine(dir, "x_plain.JPG")));
            Assert.False(File.Exists(Path.Combine(dir, "x_n.JPG")));
            // The progress counted only the two encrypted files.
            Assert.StartsWith("2/2", progress.Controls.Find("labelPage", true)[0].Text);
        }

        [Fact]
        public void AllOpenedImagesGoToTheChosenFolderWithASuffixNumberedOrOverwritten()
        {
            string dir = NewFolder(), dst = NewFolder();
            byte[] plain;
            string a = Encrypted(dir, "a.JPG", out plain);
            LoggedIn(dir, a);
            // An unrelated file already holds the name the first save would take.
            File.WriteAllText(Path.Combine(dst, "a_c.JPG"), "old");
            // Index 1 puts the string after the name and before the extension, so a.JPG becomes
            // a_c.JPG.
            Assert.Empty(Save(Dialog("radioTgtOpened", "radioDstSpecFolder", "textDst=" + dst, "radioFileAddStrings", "textAddString=_c", "comboAddLocation=1")));
            Assert.Empty(Save(Dialog("radioTgtOpened", "radioDstSpecFolder", "textDst=" + dst, "radioFileAddStrings", "textAddString=_c", "comboAddLocation=1")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(dst, "a_c.JPG")));
            // Without overwrite each save takes the next free numbered name, so two saves give (1)
            // and (2) and leave the old file alone.
            Assert.Equal(plain, File.ReadAllBytes(Path.Combine(dst, "a_c(1).JPG")));
            Assert.Equal(plain, File.ReadAllBytes(Path.Combine(dst, "a_c(2).JPG")));

            // With checkOverWrite the existing a_c.JPG is replaced and no (3) is made.
            Assert.Empty(Save(Dialog("radioTgtOpened", "radioDstSpecFolder", "textDst=" + dst, "radioFileAddStrings", "textAddString=_c", "comboAddLocation=1", "checkOverWrite")));
            Assert.Equal(plain, File.ReadAllBytes(Path.Combine(dst, "a_c.JPG")));
            Assert.False(File.Exists(Path.Combine(dst, "a_c(3).JPG")));
        }

        [Fact]
        public void AFolderGivesItsJpgAndCr2FilesAndASaveOverTheSourceShowsAgain()
        {
            string dir = NewFolder(), dst = NewFolder();
            byte[] plainA, plainB;
            string a = Encrypted(dir, "a.JPG", out plainA);
            Encrypted(dir, "b.CR2", out plainB);
            // A subfolder copy and a .jpeg copy show which files a folder target picks up.
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.Copy(a, Path.Combine(dir, "sub", "c.JPG"));
            File.Copy(a, Path.Combine(dir, "d.jpeg"));
            MainController mc = LoggedIn(dir, a);

            Assert.Empty(Save(Dialog("radioTgtSpecFolder", "textTarget=" + dir, "radioDstSpecFolder", "textDst=" + dst, "radioFileNoModify")));
            string[] saved = Array.ConvertAll(Directory.GetFiles(dst), Path.GetFileName);
            Array.Sort(saved, StringComparer.Ordinal);
            // Only the top-level .JPG and .CR2 files are saved: not the subfolder file, not d.jpeg
            // and not the picture.png that Shoot leaves in the folder.
            Assert.Equal(new[] { "a.JPG", "b.CR2" }, saved);

            Current(mc, a);
            mc.Select = true;
            // Saving the selected file into its own folder with overwrite replaces the encrypted
            // source with its plain bytes.
            Assert.Empty(Save(Dialog("radioTgtSelected", "radioDstOrgFolder", "radioFileNoModify", "checkOverWrite")));
            Assert.Equal(plainA, File.ReadAllBytes(a));
            mc.CreateDispThumbList();
            Current(mc, a);
            // Rebuilding the display list rereads the file, which now has no encrypted data and a
            // 160-wide thumbnail.
            Assert.False(mc.HasEncData);
            Assert.Equal(160, mc.ThumbnailBitmap.Width);
        }

        [Fact]
        public void BadNamesFoldersAndTargetsAreRefused()
        {
            string dir = NewFolder();
            byte[] plain;
            string a = Encrypted(dir, "a.JPG", out plain), p = Shoot(dir, "p.JPG");
            MainController mc = LoggedIn(dir, a, p);
            // A colon in the added string is refused as an illegal file name character.
            Assert.StartsWith("Illegal character was contained in the file name",
                Save(Dialog("radioTgtOpened", "radioFileAddStrings", "textAddString=a:b"))[0]);
            // A leading dot is refused only when the string goes in front; after the name it is
            // accepted.
            Assert.Equal(new[] { "A character which cannot be use at the top of the file name has been contained." },
                Save(Dialog("radioTgtOpened", "radioFileAddStrings", "textAddString=.x", "comboAddLocation=0")));
            Assert.Empty(Save(Dialog("radioTgtOpened", "radioFileAddStrings", "textAddString=.x", "comboAddLocation=1")));
            // A destination folder that does not exist is refused.
            Assert.Equal(new[] { "please select folder of output " },
                Save(Dialog("radioTgtOpened", "radioDstSpecFolder", "textDst=" + Path.Combine(dir, "missing"))));
            // A target folder that does not exist is refused with this message.
            Assert.Equal(new[] { "Please specify destination folder" },
                Save(Dialog("radioTgtSpecFolder", "textTarget=" + Path.Combine(dir, "missing"))));
            Current(mc, p);
            mc.Select = true;
            // A selection holding only a plain image is refused with the same text.
            Assert.Equal(new[] { "Please specify destination folder" }, Save(Dialog("radioTgtSelected", "radioFileAddStrings", "textAddString=y")));
        }

        [Fact]
        public void CancelStopsTheDecryptionUnderWay()
        {
            string dir = NewFolder(), dst = NewFolder();
            byte[] plain;
            LoggedIn(dir, Encrypted(dir, "a.JPG", out plain), Encrypted(dir, "b.JPG", out plain));
            SaveForm form = Dialog("radioTgtOpened", "radioDstSpecFolder", "textDst=" + dst, "radioFileNoModify");
            // Cancel is raised before the save; the save then writes nothing and shows no message.
            Call(form, "onCancelProgress", null, EventArgs.Empty);
            Assert.Empty(Save(form));
            Assert.Empty(Directory.GetFiles(dst));
        }

        [Fact]
        public void TheChoicesComeBackNextTime()
        {
            // The choices are made on a shown form and stored when it is disposed, the destination
            // path kept as typed.
            SaveForm first = Dialog("radioTgtOpened", "radioDstSpecFolder", "textDst=/tmp", "radioFileAddStrings", "comboAddLocation=1", "checkOverWrite");
            first.Dispose();
            // The stored image-target setting changes from the "1" Dialog wrote to "2" once the
            // opened-images radio is chosen.
            Assert.Equal("2", Properties.Settings.Default.dbgTxtImageSave);
            Assert.Equal("/tmp", Properties.Settings.Default.TextDestFolder);
            // A new form, never shown, already reflects the stored choices.
            SaveForm second = new SaveForm();
            Assert.True(((RadioButton)second.Controls.Find("radioTgtOpened", true)[0]).Checked);
            Assert.True(((RadioButton)second.Controls.Find("radioDstSpecFolder", true)[0]).Checked);
            Assert.True(((RadioButton)second.Controls.Find("radioFileAddStrings", true)[0]).Checked);
            Assert.Equal(1, ((ComboBox)second.Controls.Find("comboAddLocation", true)[0]).SelectedIndex);
            Assert.True(((CheckBox)second.Controls.Find("checkOverWrite", true)[0]).Checked);
            Assert.Equal("/tmp", second.Controls.Find("textDst", true)[0].Text);
            second.Dispose();
        }

        [Fact]
        public void FolderCheckTakesAWritableFolderOnly()
        {
            string dir = NewFolder();
            // A writable folder passes, and the check leaves no file behind in it.
            Assert.True(SaveForm.IsFolderCanBeSet(dir));
            Assert.Empty(Directory.GetFiles(dir));
            Assert.False(SaveForm.IsFolderCanBeSet(Path.Combine(dir, "missing")));
            // deep is exactly 223 characters long: dir, one slash and 222 - dir.Length letters.
            string deep = dir + "/" + new string('d', 222 - dir.Length);
            Directory.CreateDirectory(deep);
            // 223 characters are accepted; one more letter, 224, is refused below even though that
            // folder exists.
            Assert.True(SaveForm.IsFolderCanBeSet(deep));
            Directory.CreateDirectory(deep + "e");
            Assert.False(SaveForm.IsFolderCanBeSet(deep + "e"));
        }

        [Fact]
        public void DialogsLoadTheirResources()
        {
            Reset();
            using (SaveForm save = new SaveForm())
            {
                Assert.Equal("Save decrypted images", save.Text);
                // The debug-only radio button exists but is hidden.
                Assert.False(save.Controls.Find("dbgRadioImageSave", true)[0].Visible);
            }
            using (CardInfoForm info = new CardInfoForm(1))
            {
                Assert.Equal("Card information", info.Text);
            }
            using (ThumbnailItem item = new ThumbnailItem())
            {
                // The tile's private image list is read by reflection; it holds seven images.
                ImageList images = (ImageList)typeof(ThumbnailItem).GetField("imageList1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(item);
                Assert.Equal(7, images.Images.Count);
            }
        }
    }
}
