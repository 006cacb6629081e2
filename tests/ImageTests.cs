/*
 * Checks the image side of the program: which files the shared MainController list accepts, how
 * thumbnails are cut and turned, what EDSDKImage reads from a shot's metadata, how view images are
 * scaled, and how LibraryCom answers bad input. Each test builds its files in a fresh temp folder
 * through TestSupport.Shoot, which renders the same 600x400 red-and-blue picture. Tests that use
 * the list start from Reset so it is empty.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using static WeldaVia.Tests.TestSupport;

namespace WeldaVia.Tests
{
    public class ImageTests
    {
        [Fact]
        public void AddFileAcceptsCameraFilesAndTiffAndRefusesTheRest()
        {
            MainController mc = Reset();
            string dir = NewFolder();
            // Extensions come in mixed case, so acceptance has to ignore case: JPG, jpeg, CR2, tif
            // and TIFF all pass below.
            string jpg = Shoot(dir, "a.JPG"), jpeg = Shoot(dir, "b.jpeg"), cr2 = Shoot(dir, "c.CR2");
            string tif = Path.Combine(dir, "d.tif"), tiff = Path.Combine(dir, "e.TIFF");
            // The TIFF is the 600x400 PNG saved through GDI+, not a camera file; it is then copied
            // under an upper-case extension.
            new Bitmap(Picture(dir)).Save(tif, ImageFormat.Tiff);
            File.Copy(tif, tiff);
            string png = Picture(dir);

            foreach (string ok in new[] { jpg, jpeg, cr2, tif, tiff })
            {
                Assert.True(mc.CheckFile(ok), ok);
                mc.AddFile(ok);
            }
            // A path already in the list is refused, and so are a missing file and a PNG.
            Assert.False(mc.CheckFile(jpg));
            Assert.False(mc.CheckFile(Path.Combine(dir, "missing.JPG")));
            Assert.False(mc.CheckFile(png));
            // AddFile itself skips a duplicate without a CheckFile call, so the count stays at the
            // five distinct files.
            mc.AddFile(jpg);
            Assert.Equal(5, mc.AllThumbnailCount());
        }

        [Fact]
        public void ThumbnailIsTheEmbeddedOneCutForTheModelAndTurnedByOrientation()
        {
            MainController mc = Reset();
            string dir = NewFolder();
            string plain = Shoot(dir, "plain.JPG");
            string cut = Shoot(dir, "cut.JPG", c => c.Model = "EOS Test");
            string turned = Shoot(dir, "turned.JPG", c => { c.Model = "EOS Test"; c.Orientation = 6; });
            string tif = Path.Combine(dir, "scaled.tif");
            new Bitmap(Picture(dir)).Save(tif, ImageFormat.Tiff);
            foreach (string f in new[] { plain, cut, turned, tif }) mc.AddFile(f);
            // The display list has to be built before Current can look up display indexes.
            mc.CreateDispThumbList();

            Current(mc, plain);
            // Without a model the thumbnail keeps its 4:3 frame: the 3:2 picture fills 160x106 of
            // it (400*160/600), leaving a dark band of about seven rows at the top, which the
            // pixel in row 2 checks.
            Assert.Equal(new Size(160, 120), mc.ThumbnailBitmap.Size);
            Assert.True(mc.ThumbnailBitmap.GetPixel(80, 2).GetBrightness() < 0.1);
            Current(mc, cut);
            // With a model set the band is cut away, leaving the 160x106 picture whose left edge
            // is red.
            Assert.Equal(new Size(160, 106), mc.ThumbnailBitmap.Size);
            Assert.True(mc.ThumbnailBitmap.GetPixel(20, 2).R > 200);
            Current(mc, turned);
            // Orientation 6 gives the cut thumbnail a quarter turn, so width and height swap to
            // 106x160.
            Assert.Equal(new Size(106, 160), mc.ThumbnailBitmap.Size);
            Assert.True(mc.ThumbnailBitmap.GetPixel(50, 20).R > 200);
            Current(mc, tif);
            // For the TIFF the thumbnail is the picture scaled to 160 wide: 600x400 gives 160x106.
            Assert.Equal(new Size(160, 106), mc.ThumbnailBitmap.Size);
        }

        [Fact]
        public void ShotDetailsComeFromExifGpsAndMakerNote()
        {
            string dir = NewFolder();
            string path = Shoot(dir, "gps.JPG", c =>
            {
                c.Make = "Maker";
                c.Model = "Model X";
                c.BodySerial = 4242;
                c.Taken = new DateTime(2025, 7, 8, 9, 10, 11, DateTimeKind.Utc);
                c.HasGps = true;
                c.Latitude = 35.5125;
                c.Longitude = -139.25;
                c.Altitude = -12.5;
                c.MultipleExposureShots = 3;
                Signed(c);
            });
            EDSDKImage image = new EDSDKImage(path);
            Assert.True(image.Initialize());

            Assert.Equal("Maker", image.MakerName);
            Assert.Equal("Model X", image.ModelName);
            // The time taken comes back with unpadded month, day and hour, month first.
            Assert.Equal("7/8/2025 9:10:11", image.DateTime);
            Assert.Equal(4242u, image.BodyID);
            Assert.True(image.IsValidGPS);
            // Latitude 35.5125 splits into 35 degrees, 0.5125*60 = 30.75 minutes and 0.75*60 = 45
            // seconds, giving 30' 45" N.
            Assert.StartsWith("35", image.GPSLatitude);
            Assert.EndsWith("30' 45\" N", image.GPSLatitude);
            // Longitude -139.25 gives 0.25*60 = 15 minutes and 0 seconds, and the negative sign
            // becomes W.
            Assert.EndsWith("15' 00\" W", image.GPSLongitude);
            // Altitude keeps its sign and two decimals, with an m unit.
            Assert.Equal("-12.50m", image.GPSAltitude);
            Assert.Equal("WGS-84", image.GPSMapDatNum);
            Assert.Equal("OK", image.GPSStatus);
            Assert.EndsWith("09:10:11", image.GPSTime);
            // Three multiple-exposure shots set IsMultipleExposure; the signed shot reports
            // MacData while EncData stays false.
            Assert.True(image.IsMultipleExposure);
            Assert.True(image.MacData);
            Assert.False(image.EncData);

            // a GPS date stamp in another form leaves the time unknown and the rest read
            byte[] data = File.ReadAllBytes(path);
            // Overwrites the first separator of the ASCII GPS date stamp with a dash, so the stamp
            // no longer reads as a date.
            data[Encoding.ASCII.GetString(data).IndexOf("2025:07:08\0", StringComparison.Ordinal) + 4] = (byte)'-';
            File.WriteAllBytes(path, data);
            EDSDKImage odd = new EDSDKImage(path);
            Assert.True(odd.Initialize());
            // Only the GPS time falls back to a dash; the longitude read alongside it is
            // unchanged.
            Assert.Equal("-", odd.GPSTime);
            Assert.EndsWith("15' 00\" W", odd.GPSLongitude);

            // An encrypted, unsigned shot without GPS gives the opposite flags and carries the
            // Xmcid it was encrypted with.
            EDSDKImage plain = new EDSDKImage(Shoot(dir, "plain.JPG", c => Encrypted(c)));
            plain.Initialize();
            Assert.False(plain.IsValidGPS);
            Assert.False(plain.IsMultipleExposure);
            Assert.False(plain.MacData);
            Assert.True(plain.EncData);
            Assert.Equal(Xmcid, plain.XMCID);
        }

        [Fact]
        public void ViewImageFitsJpegAndTiffAndFallsBackToThePreviewOfARawFile()
        {
            string dir = NewFolder();
            string tif = Path.Combine(dir, "v.tif");
            new Bitmap(Picture(dir)).Save(tif, ImageFormat.Tiff);
            foreach (string path in new[] { Shoot(dir, "v.JPG"), tif })
            {
                EDSDKImage image = new EDSDKImage(path);
                image.Initialize();
                Bitmap view = image.ViewImage(EDSDKOriginal.EdsImageSource.FullView, false, 300, 300);
                // JPEG and TIFF are both fitted into the 300x300 box keeping 3:2, so 600x400
                // scales by one half to 300x200, red still left and blue right.
                Assert.Equal(new Size(300, 200), view.Size);
                Assert.True(view.GetPixel(10, 100).R > 200 && view.GetPixel(290, 100).B > 200);
            }
            EDSDKImage raw = new EDSDKImage(Shoot(dir, "v.CR2"));
            raw.Initialize();
            // For the CR2 the full view falls back to the embedded preview, returned at its own
            // 600x400 without fitting to the box.
            Assert.Equal(new Size(600, 400), raw.ViewImage(EDSDKOriginal.EdsImageSource.FullView, false, 300, 300).Size);
        }

        [Fact]
        public void LibraryStartsAndStops()
        {
            // Both calls report success as zero.
            Assert.Equal(0u, LibraryCom.InitializeLibrary());
            Assert.Equal(0u, LibraryCom.TerminateLibrary());
        }

        [Fact]
        public void ListSortsByNameRemovesSelectedAndRereadsOneFile()
        {
            MainController mc = Reset();
            string dir = NewFolder();
            string c = Shoot(dir, "c.JPG"), a = Shoot(dir, "a.JPG"), b = Shoot(dir, "b.JPG");
            foreach (string f in new[] { c, a, b }) mc.AddFile(f);
            // The name sort only takes effect once the display list is rebuilt.
            mc.ThumbSortMode = MainController.EnumThumbSortMode.kEnumThumbSortMode_FileName;
            mc.CreateDispThumbList();
            // Files were added as c, a, b; sorting by name orders them a, b, c.
            Assert.Equal(new[] { a, b, c }, mc.DispThumbnailList());
            Assert.Equal(a, mc.FilePathFromIndex(0));

            Current(mc, b);
            EDSDKImage removed = mc.Image;
            mc.Select = true;
            // Deleting drops the selected entry and releases its image, so the removed EDSDKImage
            // no longer holds a bitmap.
            mc.DeleteSelectedThumbnail();
            mc.CreateDispThumbList();
            Assert.Equal(new[] { a, c }, mc.DispThumbnailList());
            Assert.Null(removed.Bitmap);

            Current(mc, a);
            EDSDKImage before = mc.Image;
            // Overwrites a with a shot from another model, so the reread copy can be told apart by
            // ModelName.
            File.Copy(Shoot(dir, "eos.JPG", x => x.Model = "EOS New"), a, true);
            // InitializeThumbnail replaces the entry for that path with a new EDSDKImage read from
            // the file on disk.
            mc.InitializeThumbnail(a);
            mc.CreateDispThumbList();
            Current(mc, a);
            Assert.NotSame(before, mc.Image);
            Assert.Equal("EOS New", mc.Image.ModelName);
        }

        [Fact]
        public void ImageSdkRefusesOtherContentMissingPropertiesAndUnknownHandles()
        {
            string dir = NewFolder();
            string text = Path.Combine(dir, "text.JPG");
            File.WriteAllText(text, "not an image");
            IntPtr stream, image;
            // A text file opens fine as a stream; the failure comes only when an image reference
            // is made from it, with 0x41.
            Assert.Equal(0u, LibraryCom.EdsCreateFileStream(text, EDSDKOriginal.EdsFileCreateDisposition.OpenExisting, EDSDKOriginal.EdsAccess.Read, out stream));
            Assert.Equal(0x41u, LibraryCom.EdsCreateImageRef(stream, out image));
            LibraryCom.EdsRelease(stream);
            // A missing file fails at the stream stage with 0x22.
            Assert.Equal(0x22u, LibraryCom.EdsCreateFileStream(Path.Combine(dir, "none.JPG"), EDSDKOriginal.EdsFileCreateDisposition.OpenExisting, EDSDKOriginal.EdsAccess.Read, out stream));

            LibraryCom.EdsCreateFileStream(Shoot(dir, "p.JPG"), EDSDKOriginal.EdsFileCreateDisposition.OpenExisting, EDSDKOriginal.EdsAccess.Read, out stream);
            LibraryCom.EdsCreateImageRef(stream, out image);
            string value;
            // A plain unsigned shot has neither property 0x800 nor a MAC offset; both calls return
            // 0x50.
            Assert.Equal(0x50u, LibraryCom.GetProperty(image, 0x800, 0, out value));
            uint offset;
            Assert.Equal(0x50u, LibraryCom.GetMacOffset(image, out offset));
            Assert.Equal(0u, LibraryCom.EdsRelease(image));
            // A second release of the same handle, and any later use of it, return 0x61.
            Assert.Equal(0x61u, LibraryCom.EdsRelease(image));
            Assert.Equal(0x61u, LibraryCom.GetProperty(image, 2, 0, out value));
            LibraryCom.EdsRelease(stream);
        }
    }
}
