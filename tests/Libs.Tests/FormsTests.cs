/*
 * Checks how Libs.Image renders into WinForms targets, creating bitmaps or reusing them. It also
 * checks how UtilsImg maps control coordinates back to image pixels in Zoom and StretchImage
 * modes, and that GlobalConst labels and user edit rights come out as expected.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Libs;
using Xunit;

namespace Libs.Tests
{
    public class FormsTests
    {
        /// <summary>
        /// Each byte holds its own index, so a pixel's value shows where it came from; for example,
        /// 3 is the end of the first row of a 4-wide image.
        /// </summary>
        private static Libs.Image Gray(int width, int height)
        {
            Libs.Image img = new Libs.Image();
            img.Create(width, height, 8);
            for (int i = 0; i < img.pixels.Length; i++)
                img.pixels[i] = (byte)i;
            return img;
        }

        private static PictureBox BoxWith(Bitmap bmp, int width, int height, PictureBoxSizeMode mode)
        {
            return new PictureBox { Width = width, Height = height, SizeMode = mode, Image = bmp };
        }

        [Fact]
        public void WriteToPictureBoxMakesThenReusesTheBitmap()
        {
            PictureBox box = new PictureBox { Width = 50, Height = 50 };
            Libs.Image img = Gray(4, 3);

            // Rotating the 4x3 image by 90 gives a 3x4 bitmap whose top-left pixel is source index
            // 3, with the gray value copied into all three channels.
            Assert.True(img.WriteToPictureBox(box, false, 1, -1, 90));
            Bitmap first = (Bitmap)box.Image;
            Assert.Equal(PixelFormat.Format24bppRgb, first.PixelFormat);
            Assert.Equal(new Size(3, 4), first.Size);
            Assert.Equal(Color.FromArgb(3, 3, 3), first.GetPixel(0, 0));

            img.pixels[3] = 200;
            Assert.True(img.WriteToPictureBox(box, false, 1, -1, 90));
            // Once the box holds a bitmap of the right size and format, the next call writes into
            // that same object.
            Assert.Same(first, box.Image);
            Assert.Equal(Color.FromArgb(200, 200, 200), first.GetPixel(0, 0));

            // Passing 8 instead of -1 yields an 8-bit indexed bitmap; a null box is refused.
            Assert.True(img.WriteToPictureBox(box, false, 1, 8));
            Assert.Equal(PixelFormat.Format8bppIndexed, box.Image.PixelFormat);
            Assert.False(img.WriteToPictureBox(null, false, 1, -1));

            // multiLine 2 writes every output row twice, so 270 degrees gives 3x8 and both first
            // rows read column 0 from bottom to top (8, 4, 0). Flipped with rotation 0, the rows
            // run 2,2,1,1,0,0, so row 3 starts with 4.
            Assert.True(img.WriteToPictureBox(box, false, 2, -1, 270));
            Assert.Equal(new Size(3, 8), box.Image.Size);
            Assert.Equal(Color.FromArgb(8, 8, 8), ((Bitmap)box.Image).GetPixel(0, 1));
            Assert.True(img.WriteToPictureBox(box, true, 2, -1, 0));
            Assert.Equal(new Size(4, 6), box.Image.Size);
            Assert.Equal(Color.FromArgb(4, 4, 4), ((Bitmap)box.Image).GetPixel(0, 3));
        }

        [Fact]
        public void WriteToPictureImageBoxFillsOrReplacesTheBitmap()
        {
            System.Drawing.Image target = new Bitmap(4, 3, PixelFormat.Format24bppRgb);
            System.Drawing.Image same = target, small = new Bitmap(2, 2, PixelFormat.Format24bppRgb), none = null;

            // A target of matching size and format is filled in place and keeps its reference, and
            // pixel (1,1) is index 5. A target of the wrong size is replaced by a new 4x3 bitmap.
            Assert.True(Gray(4, 3).WriteToPictureImageBox(ref target, false, 1, -1));
            Assert.Same(same, target);
            Assert.Equal(Color.FromArgb(5, 5, 5), ((Bitmap)target).GetPixel(1, 1));
            Assert.True(Gray(4, 3).WriteToPictureImageBox(ref small, false, 1, -1));
            Assert.Equal(new Size(4, 3), small.Size);
            Assert.Equal(Color.FromArgb(5, 5, 5), ((Bitmap)small).GetPixel(1, 1));
            Assert.False(Gray(4, 3).WriteToPictureImageBox(ref none, false, 1, -1));
        }

        [Fact]
        public void TranslateCoordsInZoomWithBarsLeftAndRight()
        {
            // Zoom fits 100x100 into 400x200 at scale 2, showing it 200x200 with 100-pixel bars
            // left and right, so (200,100) maps to ((200-100)/2, 100/2) = (50,50).
            Bitmap bmp = new Bitmap(100, 100);
            bmp.SetPixel(50, 50, Color.Red);
            PictureBox box = BoxWith(bmp, 400, 200, PictureBoxSizeMode.Zoom);
            Libs.Point p;
            Color c;

            Assert.True(UtilsImg.TranslateCoordsPictureBox(box, new System.Drawing.Point(200, 100), out p, out c));
            Assert.Equal(new Libs.Point(50, 50), p);
            Assert.Equal(Color.Red.ToArgb(), c.ToArgb());
            // x=50 falls in the left bar, so the strict call fails with (-1,-1) and Color.Empty,
            // while passing false clamps x to 0.
            Assert.False(UtilsImg.TranslateCoordsPictureBox(box, new System.Drawing.Point(50, 100), out p, out c));
            Assert.Equal(new Libs.Point(-1, -1), p);
            Assert.Equal(Color.Empty, c);
            Assert.True(UtilsImg.TranslateCoordsPictureBox(box, new System.Drawing.Point(50, 100), out p, out c, false));
            Assert.Equal(new Libs.Point(0, 50), p);
        }

        [Fact]
        public void TranslateCoordsInZoomWithBarsAboveAndBelowAndInOtherModes()
        {
            Libs.Point p;
            Color c;
            PictureBox tall = BoxWith(new Bitmap(100, 100), 100, 300, PictureBoxSizeMode.Zoom);

            // Scale 1 leaves 100-pixel bars above and below, so (30,150) maps to (30,50), y=10
            // hits the bar, and clamping turns (30,299) into (30,99).
            Assert.True(UtilsImg.TranslateCoordsPictureBox(tall, new System.Drawing.Point(30, 150), out p, out c));
            Assert.Equal(new Libs.Point(30, 50), p);
            Assert.False(UtilsImg.TranslateCoordsPictureBox(tall, new System.Drawing.Point(30, 10), out p, out c));
            Assert.True(UtilsImg.TranslateCoordsPictureBox(tall, new System.Drawing.Point(30, 299), out p, out c, false));
            Assert.Equal(new Libs.Point(30, 99), p);

            PictureBox stretched = BoxWith(new Bitmap(100, 100), 200, 400, PictureBoxSizeMode.StretchImage);
            // StretchImage scales each axis on its own, by 2 and 4 here, so (100,100) maps to
            // (50,25).
            Assert.True(UtilsImg.TranslateCoordsPictureBox(stretched, new System.Drawing.Point(100, 100), out p, out c));
            Assert.Equal(new Libs.Point(50, 25), p);
            Assert.False(UtilsImg.TranslateCoordsPictureBox(BoxWith(null, 10, 10, PictureBoxSizeMode.Zoom), new System.Drawing.Point(1, 1), out p, out c));

            // y is flipped within the height: 480 - 1 - 0 = 479.
            Assert.Equal(new Libs.Point(7, 479), UtilsImg.InvertCoordinates(new Libs.Point(7, 0), 480));
        }

        [Fact]
        public void LabelsComeFromTheResourcesAndPermissionIsChecked()
        {
            Assert.Equal("Atenção", GlobalConst.LBL_WARNING);
            Assert.Equal("Informação", GlobalConst.LBL_INFORMATION);
            Assert.Equal("Erro", GlobalConst.LBL_ERROR);
            Assert.Equal("Sucesso", GlobalConst.LBL_SUCCESS);
            Assert.Equal("Sim", GlobalConst.BTN_YES);
            Assert.Equal("Não", GlobalConst.BTN_NO);
            Assert.Equal("Cancelar", GlobalConst.BTN_CANCEL);

            User admin = new User(1, "admin", "x", new UserType(1, "Admin", 1, 1, 1, true), System.DateTime.Now, true, false);
            User viewer = new User(2, "view", "x", new UserType(2, "Viewer", 0, 0, 0, false), System.DateTime.Now, true, false);
            // The two user types differ in their numeric flags and final boolean; edit rights are
            // granted for the first type and refused for the second.
            Assert.True(User.ValidateEditConfigsUser(false, admin));
            Assert.False(User.ValidateEditConfigsUser(false, viewer));
        }
    }
}
