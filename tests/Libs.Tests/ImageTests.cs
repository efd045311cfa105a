/*
 * Pins down how Libs.Image creates pixel buffers, clones, crops, mirrors and swaps channels, and
 * how it loads from memory and bitmaps. It also covers exporting with rotation, flips, repeated
 * lines and 8/24-bit conversion. The helpers move rows between unpadded byte arrays and bitmaps
 * with padded strides, so expected bytes are written row after row.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Libs;
using Xunit;

namespace Libs.Tests
{
    public class ImageTests
    {
        /// <summary>An 8-bit 3x2 image holding 1..6 row by row.</summary>
        private static Libs.Image Gray3x2()
        {
            Libs.Image img = new Libs.Image();
            img.Create(3, 2, 8);
            for (int i = 0; i < 6; i++)
                img.pixels[i] = (byte)(i + 1);
            return img;
        }

        /// <summary>The bitmap's pixel bytes, row by row without the row padding.</summary>
        private static byte[] BitmapBytes(Bitmap bmp)
        {
            // Bitmap strides are padded (for example 4 bytes for a 3-pixel 8-bit row), so each row
            // is read at Scan0 + y * Stride and only its rowBytes are kept.
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            int rowBytes = bmp.Width * Libs.Image.PixelFormatToBitCount(bmp.PixelFormat) / 8;
            byte[] result = new byte[rowBytes * bmp.Height];
            for (int y = 0; y < bmp.Height; y++)
                Marshal.Copy(data.Scan0 + y * data.Stride, result, y * rowBytes, rowBytes);
            bmp.UnlockBits(data);
            return result;
        }

        private static Bitmap FilledBitmap(int width, int height, PixelFormat pf, byte[] rows)
        {
            Bitmap bmp = new Bitmap(width, height, pf);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, pf);
            // This is the inverse of BitmapBytes: rows holds unpadded rows, so its length divided
            // by height is the row size, and each row is written at its padded stride.
            int rowBytes = rows.Length / height;
            for (int y = 0; y < height; y++)
                Marshal.Copy(rows, y * rowBytes, data.Scan0 + y * data.Stride, rowBytes);
            bmp.UnlockBits(data);
            return bmp;
        }

        private static byte[] Export(Libs.Image img, int width, int height, PixelFormat pf, bool flipY = false, int multiLine = 1, int rotate = 0)
        {
            Bitmap bmp = new Bitmap(width, height, pf);
            Assert.True(img.Export(ref bmp, flipY, multiLine, rotate));
            return BitmapBytes(bmp);
        }

        [Fact]
        public void CreateAcceptsOnlyPositiveSizesAnd8To32Bits()
        {
            Libs.Image img = new Libs.Image();
            // An image never created has nothing to clear. 24-bit rows carry no padding: 5 pixels
            // x 3 bytes = 15, times 2 rows = 30.
            Assert.False(img.Clear());
            Assert.True(img.Create(5, 2, 24));
            Assert.Equal(15, img.rowStride);
            Assert.Equal(30, img.pixels.Length);
            img.pixels[3] = 9;
            Assert.True(img.Create(new ImageFormat { width = 2, height = 15, bitCount = 8 }));
            // Creating again starts from zeroed pixels, even at the same byte count of 30.
            Assert.Equal(0, img.pixels[3]);
            Assert.True(img.Create(2, 2, 32));
            Assert.Equal(8, img.rowStride);

            // Zero or negative sizes and 16 bits are refused, and a refused call leaves the format
            // from the last good Create in place.
            Assert.False(img.Create(0, 2, 8));
            Assert.False(img.Create(2, -1, 8));
            Assert.False(img.Create(2, 2, 16));
            Assert.Equal(32, img.format.bitCount);
        }

        [Fact]
        public void CloneCropMirrorAndFixBgr()
        {
            Libs.Image src = Gray3x2();
            Libs.Image copy = new Libs.Image();
            // Clone copies the pixels instead of sharing them, and a failed Clone of null leaves
            // six zero bytes.
            Assert.True(copy.Clone(src));
            src.pixels[0] = 50;
            Assert.Equal(1, copy.pixels[0]);
            Assert.False(copy.Clone(null));
            Assert.Equal(new byte[6], copy.pixels);

            Libs.Image crop = new Libs.Image();
            // Crop treats right and bottom as inclusive: columns 1 to 2 of rows 0 to 1 give 2, 3,
            // 5, 6.
            Assert.True(crop.Crop(Gray3x2(), new Rect { left = 1, top = 0, right = 2, bottom = 1 }));
            Assert.Equal(new byte[] { 2, 3, 5, 6 }, crop.pixels);
            Assert.False(crop.Crop(new Libs.Image(), new Rect()));

            // MirrorY reverses the row order; FixBgr swaps the first and third byte of each 3-byte
            // pixel and throws on an 8-bit image.
            Assert.Equal(new byte[] { 4, 5, 6, 1, 2, 3 }, Gray3x2().MirrorY().pixels);

            Libs.Image color = new Libs.Image();
            color.Create(2, 1, 24);
            color.pixels = new byte[] { 1, 2, 3, 4, 5, 6 };
            color.FixBgr();
            Assert.Equal(new byte[] { 3, 2, 1, 6, 5, 4 }, color.pixels);
            Assert.Throws<Exception>(() => Gray3x2().FixBgr());
        }

        [Fact]
        public void LoadFromMemorySkipsPaddingAndMirrors()
        {
            byte[] padded = { 1, 2, 3, 0, 4, 5, 6, 0 };
            ImageFormat fmt = new ImageFormat { width = 3, height = 2, bitCount = 8 };
            Libs.Image img = Gray3x2();

            // A stride of 4 skips one padding byte after each 3-byte row, and true stores the rows
            // bottom first. The image must already be created with the same format, so a 2-wide
            // format or a new image fails.
            Assert.True(img.LoadFromMemory(padded, fmt, 4, true));
            Assert.Equal(new byte[] { 4, 5, 6, 1, 2, 3 }, img.pixels);
            Assert.False(img.LoadFromMemory(padded, new ImageFormat { width = 2, height = 2, bitCount = 8 }, 4, false));
            Assert.False(new Libs.Image().LoadFromMemory(padded, fmt, 4, false));
        }

        [Fact]
        public void ExportRotatesFlipsAndRepeatsLines()
        {
            PixelFormat gray = PixelFormat.Format8bppIndexed;

            // Rotating by 90 makes the last column the first output row, read top to bottom (3,
            // 6); 270 and -90 make the first column the first row, read bottom to top (4, 1).
            // multiLine then doubles every output row.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, Export(Gray3x2(), 3, 2, gray));
            Assert.Equal(new byte[] { 3, 6, 2, 5, 1, 4 }, Export(Gray3x2(), 2, 3, gray, rotate: 90));
            Assert.Equal(new byte[] { 6, 5, 4, 3, 2, 1 }, Export(Gray3x2(), 3, 2, gray, rotate: 180));
            Assert.Equal(new byte[] { 4, 1, 5, 2, 6, 3 }, Export(Gray3x2(), 2, 3, gray, rotate: 270));
            Assert.Equal(new byte[] { 4, 1, 5, 2, 6, 3 }, Export(Gray3x2(), 2, 3, gray, rotate: -90));
            Assert.Equal(new byte[] { 4, 5, 6, 1, 2, 3 }, Export(Gray3x2(), 3, 2, gray, flipY: true));
            Assert.Equal(new byte[] { 1, 2, 3, 1, 2, 3, 4, 5, 6, 4, 5, 6 }, Export(Gray3x2(), 3, 4, gray, multiLine: 2));
            Assert.Equal(new byte[] { 4, 1, 4, 1, 5, 2, 5, 2, 6, 3, 6, 3 }, Export(Gray3x2(), 2, 6, gray, multiLine: 2, rotate: 270));
            Assert.Equal(new byte[] { 4, 5, 6, 4, 5, 6, 1, 2, 3, 1, 2, 3 }, Export(Gray3x2(), 3, 4, gray, flipY: true, multiLine: 2));
        }

        [Fact]
        public void ExportConvertsBetween8And24Bits()
        {
            Libs.Image color = new Libs.Image();
            color.Create(2, 1, 24);
            color.pixels = new byte[] { 10, 20, 31, 1, 2, 3 };

            Assert.Equal(new byte[] { 10, 20, 31, 1, 2, 3 }, Export(color, 2, 1, PixelFormat.Format24bppRgb));
            // 24 to 8 bits keeps one byte per pixel (20 and 2 here); 8 to 24 copies each gray
            // value into three channels, and bgrInput swaps the first and third channel.
            Assert.Equal(new byte[] { 20, 2 }, Export(color, 2, 1, PixelFormat.Format8bppIndexed));
            Assert.Equal(new byte[] { 1, 1, 1, 2, 2, 2, 3, 3, 3, 4, 4, 4, 5, 5, 5, 6, 6, 6 }, Export(Gray3x2(), 3, 2, PixelFormat.Format24bppRgb));
            Bitmap bgr = new Bitmap(2, 1, PixelFormat.Format24bppRgb);
            Assert.True(color.Export(ref bgr, bgrInput: true));
            Assert.Equal(new byte[] { 31, 20, 10, 3, 2, 1 }, BitmapBytes(bgr));
        }

        [Fact]
        public void ExportRefusesWrongSizesFormatsAndArguments()
        {
            Bitmap wrongSize = new Bitmap(2, 3, PixelFormat.Format8bppIndexed);
            Bitmap wrongFormat = new Bitmap(3, 2, PixelFormat.Format32bppArgb);
            Bitmap right = new Bitmap(3, 2, PixelFormat.Format8bppIndexed);
            Libs.Image deep = new Libs.Image();
            deep.Create(3, 2, 32);

            // Export refuses a size that differs without rotation, a 32-bit ARGB target, a 32-bit
            // source, multiLine 0 and a 45-degree angle.
            Assert.False(Gray3x2().Export(ref wrongSize));
            Assert.False(Gray3x2().Export(ref wrongFormat));
            Assert.False(deep.Export(ref right));
            Assert.False(Gray3x2().Export(ref right, multiLine: 0));
            Assert.False(Gray3x2().Export(ref right, rotate: 45));

            Assert.True(Gray3x2().IsBitmapExportCompatible(right));
            Assert.False(Gray3x2().IsBitmapExportCompatible(wrongSize));
            // The bit depth must match here, so the 24-bit target that
            // ExportConvertsBetween8And24Bits exports into is rejected for this 8-bit image.
            Assert.False(Gray3x2().IsBitmapExportCompatible(new Bitmap(3, 2, PixelFormat.Format24bppRgb)));
            Assert.False(Gray3x2().IsBitmapExportCompatible(null));
        }

        [Fact]
        public void LoadFromBitmapOldReadsPaddedRowsAndMirrors()
        {
            // A 3-pixel 24-bit row is 9 bytes but its stride is 12, so a correct read returns
            // exactly these 18 bytes; with true the rows are stored bottom first.
            byte[] rows = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 11, 12, 13, 14, 15, 16, 17, 18, 19 };
            Bitmap color = FilledBitmap(3, 2, PixelFormat.Format24bppRgb, rows);
            Libs.Image img = new Libs.Image();

            Assert.True(img.LoadFromBitmapOld(color));
            Assert.Equal(24, img.format.bitCount);
            Assert.Equal(rows, img.pixels);

            Assert.True(img.LoadFromBitmapOld(color, true));
            Assert.Equal(new byte[] { 11, 12, 13, 14, 15, 16, 17, 18, 19, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, img.pixels);

            byte[] rows32 = { 1, 2, 3, 255, 5, 6, 7, 255 };
            Libs.Image deep = new Libs.Image();
            // A 32-bit bitmap keeps four bytes per pixel, the 255 bytes included; an 8-bit indexed
            // bitmap loads as 8 bits, and RGB565 is refused.
            Assert.True(deep.LoadFromBitmapOld(FilledBitmap(2, 1, PixelFormat.Format32bppRgb, rows32)));
            Assert.Equal(32, deep.format.bitCount);
            Assert.Equal(rows32, deep.pixels);

            Assert.True(img.LoadFromBitmapOld(FilledBitmap(3, 2, PixelFormat.Format8bppIndexed, new byte[] { 1, 2, 3, 4, 5, 6 })));
            Assert.Equal(8, img.format.bitCount);
            Libs.Image copy = new Libs.Image();
            Assert.True(copy.Clone(img));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, copy.pixels);
            Assert.False(img.LoadFromBitmapOld(new Bitmap(2, 2, PixelFormat.Format16bppRgb565)));
        }

        [Fact]
        public void FormatsRectsAndPixelFormatMapping()
        {
            ImageFormat fmt = new ImageFormat { width = 100, height = 50, bitCount = 8 };
            // Turning 100x50 by -90 with 3 lines swaps the sides and multiplies the height by 3,
            // giving 50x300; 180 keeps the orientation, giving a height of 150.
            ImageFormat turned = fmt.Transform(3, -90);
            Assert.Equal(50, turned.width);
            Assert.Equal(300, turned.height);
            Assert.Equal(150, fmt.Transform(3, 180).height);
            Assert.True(fmt.Compare(ImageFormat.ImportFromBitmap(new Bitmap(100, 50, PixelFormat.Format8bppIndexed))));
            Assert.Equal(100, fmt.GetRect().GetWidth());

            Rect r = new Rect { left = 2, top = 1, right = 5, bottom = 4 };
            // getHeight counts inclusively (4 - 1 + 1 = 4), while Export takes right - left and
            // bottom - top (3, 3); MirrorX sets left to -right, Sum adds x to right (7), and Sub
            // subtracts y from top (0).
            Assert.Equal(4, r.getHeight());
            Assert.Equal(new Rectangle(2, 1, 3, 3), r.Export());
            Assert.Equal(-5, r.MirrorX().left);
            Assert.Equal(7, r.Sum(new Libs.Point(2, 0)).right);
            Assert.Equal(0, r.Sub(new Libs.Point(0, 1)).top);

            // A bit count of 12 maps to 24-bit RGB, and an unsupported pixel format gives -1.
            Assert.Equal(PixelFormat.Format24bppRgb, Libs.Image.BitCountToPixelFormat(12));
            Assert.Equal(32, Libs.Image.PixelFormatToBitCount(PixelFormat.Format32bppArgb));
            Assert.Equal(-1, Libs.Image.PixelFormatToBitCount(PixelFormat.Format16bppRgb565));
        }
    }
}
