/*
 * Shared helpers for the tests: unique temp folders, a 600x400 picture shot by Camera into JPEG,
 * CR2 or other files with optional signing or encryption, a card file chosen through the CARD_FILE
 * variable, a Reset that empties the shared MainController, and message-pump helpers that wait for
 * a condition or close message boxes while an action runs. Tests call Reset and Card before
 * touching the shared instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CameraStandIn;
using Xunit;

// MainController and EDSSecCardDevice are single shared instances: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeldaVia.Tests
{
    static class TestSupport
    {
        /// <summary>
        /// Given to signed shots and written to the card as verify key 1, so the card can check
        /// their signatures.
        /// </summary>
        public const string VerifyKey = "000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f";
        /// <summary>
        /// Used to encrypt shots and written to the card, so a logged-in card can decrypt them.
        /// </summary>
        public const string XmcKey = "1f1e1d1c1b1a191817161514131211100f0e0d0c0b0a09080706050403020100";
        /// <summary>
        /// Given to encrypted shots and to the default card; a card with another id is refused at
        /// login.
        /// </summary>
        public const uint Xmcid = 305419896;

        public static string NewFolder()
        {
            // A GUID in the name keeps each folder unique; folders are never removed.
            string dir = Path.Combine(Path.GetTempPath(), "weldavia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A 3:2 picture: red on the left half, blue on the right.</summary>
        public static string Picture(string dir)
        {
            string path = Path.Combine(dir, "picture.png");
            using (Bitmap b = new Bitmap(600, 400))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    // Blue background first, then the left 300 of 600 columns in red, so any
                    // scaled copy keeps red left and blue right.
                    g.Clear(Color.Blue);
                    g.FillRectangle(Brushes.Red, 0, 0, 300, 400);
                }
                b.Save(path, ImageFormat.Png);
            }
            return path;
        }

        public static string Shoot(string dir, string name, Action<Camera> options = null)
        {
            Camera camera = new Camera();
            // Options adjust a new camera before it shoots, so every call starts from default
            // settings.
            if (options != null) options(camera);
            string path = Path.Combine(dir, name);
            // Every shot rewrites picture.png in the same folder and leaves it there.
            camera.Shoot(Picture(dir), path);
            return path;
        }

        public static void Signed(Camera c)
        {
            c.SignKeyId = 1;
            c.SignKey = Camera.Hex(VerifyKey);
        }

        public static void Encrypted(Camera c)
        {
            c.Xmcid = Xmcid;
            c.XmcKey = Camera.Hex(XmcKey);
        }

        /// <summary>Writes a card file and points CARD_FILE at it.</summary>
        public static string Card(string dir, string applet = "OSK", uint xmcid = Xmcid)
        {
            string path = Path.Combine(dir, "card.txt");
            // The card is a key=value text file; serial 12345 shows as 0000012345 in the window,
            // and user.operator holds the password that a password change rewrites.
            File.WriteAllText(path, "inserted=yes\nserial=12345\napplet=" + applet + "\nappletid=A000000001020304\n"
                + "appletversion=00000102\nxmcid=" + xmcid + "\nxmckey=" + XmcKey + "\nverifykey.1=" + VerifyKey
                + "\nuser.operator=1234\n");
            // The variable is read when the connection is checked, so it must be set before that.
            Environment.SetEnvironmentVariable("CARD_FILE", path);
            return path;
        }

        /// <summary>An empty list, no login and no card connection.</summary>
        public static MainController Reset()
        {
            MainController mc = MainController.Instance;
            // Dropping the applet connection first lets the missing card path below read as no
            // card.
            EDSSecCardDevice.Instance.DisconnectApplet();
            Environment.SetEnvironmentVariable("CARD_FILE", "/nonexistent/card.txt");
            mc.LoginStatus = false;
            mc.ThumbSortMode = MainController.EnumThumbSortMode.kEnumThumbSortMode_Open;
            mc.ImageViewMode = MainController.EnumImgViewMode.kEnumImgViewMode_All;
            // Selecting everything and deleting it empties the list, and rebuilding the display
            // list empties that too.
            mc.SelectAllThumbnail();
            mc.DeleteSelectedThumbnail();
            mc.CreateDispThumbList();
            return mc;
        }

        public static void Current(MainController mc, string path)
        {
            mc.Index = mc.DispIndexFromFilePath(path);
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Each wait may last 30 seconds before the assertion fails.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                // Pumping messages lets timers, posted calls and form events run while waiting.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Runs the action, closing and collecting every message box it shows; another open form
        /// whose type is named is handed once to onForm.
        /// </summary>
        public static List<string> Messages(Action action, string formType = null, Action<Form> onForm = null)
        {
            List<Form> handled = new List<Form>();
            List<string> texts = new List<string>();
            // A WinForms timer ticks on the UI thread, so it only fires while the action pumps
            // messages, as a modal message box does.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                // The open forms are copied first because closing one changes
                // Application.OpenForms.
                foreach (Form form in new List<Form>(OpenForms()))
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        // The message box text is read from a private field of its form.
                        texts.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        form.Close();
                    }
                    else if (form.GetType().Name == formType && form.Visible && !handled.Contains(form))
                    {
                        // Each matching visible form goes to onForm once; the handled list makes
                        // later ticks skip it.
                        handled.Add(form);
                        onForm(form);
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Disposing the timer stops it, even when the action throws.
                timer.Dispose();
            }
            return texts;
        }

        private static IEnumerable<Form> OpenForms()
        {
            foreach (Form form in Application.OpenForms) yield return form;
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Only non-public instance methods are found; args must match the method's parameters.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }
    }
}
