using System;
using System.Windows.Forms;
using System.Drawing; // .NET (not Threading)
using System.Drawing.Imaging;

namespace Libs
{
    /// <summary>
    /// Simple class for monochrome 8-bits and polychrome 24-bit RGB images.
    /// </summary>
    public class Image : IDisposable
    {
        /// <summary>
        /// Image size and bit count
        /// </summary>
        public ImageFormat format;

        /// <summary>
        /// Pixel memory
        /// </summary>
        public byte[] pixels;

        /// <summary>
        /// Count of bytes per row of image
        /// </summary>
        public int rowStride;

        /// <summary>
        /// True once the image has been disposed
        /// </summary>
        public bool disposed;

        /// <summary>
        /// Allocate pixel memory. If the new size equals to the old one the same memory is returned.
        /// </summary>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <param name="bitCount">Bits per pixel</param>
        /// <param name="rowStrideOut">bytes per pack of pixels under single Y-coordinate: (Returned) length of X-vector keeping pixels under single Y-coordinate, in bytes</param>
        /// <param name="oldMem">If the new size equals the old one, return this memory pointer</param>
        /// <returns>Pixel memory</returns>
        public static byte[] AllocMem(int width, int height, int bitCount, out int rowStrideOut, byte[] oldMem)
        {
            // Rows are packed without padding, unlike bitmap rows: a 5-pixel 24-bit row is 15
            // bytes.
            rowStrideOut = width * bitCount / 8;
            int length = rowStrideOut * height;
            // The old buffer is reused whenever the total byte count matches, so 4x6 and 6x4 8-bit
            // images share one buffer. Reused memory keeps its old contents. Create clears it
            // afterwards, and Crop overwrites every byte.
            if (oldMem == null || oldMem.Length != length)
            {
                return new byte[length];
            }
            return oldMem;
        }

        /// <summary>
        /// Just create empty image
        /// </summary>
        public Image()
        {
            // An empty image has no buffer, so Clear returns false until Create succeeds.
            format = new ImageFormat();
            format.width = 0;
            format.height = 0;
            format.bitCount = 0;
            rowStride = 0;
            pixels = null;
        }

        /// <summary>
        /// Create image of specified format. All pixels are set to 0.
        /// </summary>
        /// <param name="format">Image format (width, height, bit count)</param>
        /// <returns>Operation result</returns>
        public bool Create(ImageFormat format)
        {
            return Create(format.width, format.height, format.bitCount);
        }

        /// <summary>
        /// Create image of specified size and format
        /// </summary>
        /// <param name="width">Image width (pixels)</param>
        /// <param name="height">Image height (pixels)</param>
        /// <param name="bitCount">Image bit count: 8 (monochrome), 24 (3-channel RGB)</param>
        /// <returns>Operation result</returns>
        public bool Create(int width, int height, int bitCount)
        {
            if (width <= 0 || height <= 0)
            {
                return false;
            }

            switch (bitCount)
            {
                case 8:
                case 24:
                case 32:
                    // The format changes only after the bit count is accepted, so a rejected call
                    // leaves the image as it was.
                    pixels = AllocMem(width, height, bitCount, out this.rowStride, pixels);
                    format.width = width;
                    format.height = height;
                    format.bitCount = bitCount;
                    // Clearing is needed because AllocMem may return the previous buffer with its
                    // old pixels.
                    Clear();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Delete image data
        /// </summary>
        public void Destroy()
        {
            // disposed is not set, so the image can be created again after Destroy.
            pixels = null;
            format = new ImageFormat();
        }

        /// <summary>
        /// Destructor: release all unmanaged data
        /// </summary>
        ~Image()
        {
            Dispose(false);
        }

        /// <summary>
        /// Destroys objects created by this class
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Only an explicit Dispose drops the buffer reference. A finalizer run only sets
                // the flag.
                if (disposing && pixels != null)
                {
                    pixels = null;
                }

                // Note disposing has been done.
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Set pixels to 0
        /// </summary>
        /// <returns>Operation result</returns>
        public bool Clear()
        {
            // This fails only on an image without pixels. Nothing else makes Clear return false.
            if (pixels == null || pixels.Length == 0)
            {
                return false;
            }

            Array.Clear(pixels, 0, pixels.Length);
            return true;
        }

        /// <summary>
        /// Perform deep copy of the master image.
        /// </summary>
        /// <returns>Operation result</returns>
        public bool Clone(Image imageIn)
        {
            if (imageIn == null)
            {
                // A null source keeps the current format and zeroes the pixels, if there are any.
                Clear();
                return false;
            }

            if (!Create(imageIn.format.width, imageIn.format.height, imageIn.format.bitCount))
            {
                this.Clear();
                return false;
            }

            // Create gave this image the same dimensions; the source buffer may be longer (it only
            // grows in LoadFromBitmapOld), so only the image's size is copied.
            Array.Copy(imageIn.pixels, this.pixels, this.pixels.Length);
            return true;
        }

        /// <summary>
        /// Perform deep copy of a part of the master image.
        /// </summary>
        /// <param name="roi">Region of interest specifying a part of image to be cropped</param>
        /// <returns>Operation result</returns>
        public bool Crop(Image imageIn, Rect roi)
        {
            if (imageIn == null || imageIn.pixels == null)
            {
                return false;
            }

            // The ROI is not checked against the source. If it reaches outside, Array.Copy throws
            // after the format and buffer have already been changed.
            format.width = roi.GetWidth();
            format.height = roi.getHeight();
            format.bitCount = imageIn.format.bitCount;
            pixels = AllocMem(format.width, format.height, imageIn.format.bitCount, out rowStride, pixels);

            int bytesPerPixel = imageIn.format.bitCount / 8;
            for (int y = 0; y < format.height; y++)
            {
                // For a 24-bit source 10 pixels wide (rowStride 30) with roi.left 2 and roi.top 1,
                // row y starts at (1 + y) * 30 + 6.
                int srcOffset = (roi.top + y) * imageIn.rowStride + roi.left * bytesPerPixel;
                int dstOffset = y * this.rowStride;
                // One destination row is exactly the ROI width in bytes, since the destination is
                // unpadded.
                Array.Copy(imageIn.pixels, srcOffset, this.pixels, dstOffset, this.rowStride);
            }

            return true;
        }

        // GrayPallete can be shared by all Image instances
        private static ColorPalette GrayPallete = Image.monoPalette();

        /// <summary>
        /// Produce a palette for gray component of format RGB (255 levels 0...0xff)
        /// </summary>
        /// <returns>Monochrome palette</returns>
        public static ColorPalette monoPalette()
        {
            // ColorPalette has no public constructor, so a 1x1 indexed bitmap is created only to
            // obtain a 256-entry palette.
            Bitmap bmp = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
            ColorPalette pal = bmp.Palette;
            for (int i = 0; i < 256; i++)
            {
                pal.Entries[i] = Color.FromArgb(i, i, i);
            }

            return pal;
        }

        /// <summary>
        /// Check if Bitmap bitness corresponds to Image bitness
        /// </summary>
        /// <param name="bitmap">Bitmap to be checked</param>
        /// <returns>true if and only if the bitmap is compatible with this image (bit count)</returns>
        public bool IsBitmapExportCompatible(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return false;
            }

            if (this.format.width != bitmap.Width)
            {
                return false;
            }

            if (this.format.height != bitmap.Height)
            {
                return false;
            }

            // Only 8- and 24-bit images are checked against the pixel format. Any other bit count
            // passes once the size matches.
            if (this.format.bitCount == 8 && bitmap.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                return false;
            }

            if (this.format.bitCount == 24 && bitmap.PixelFormat != PixelFormat.Format24bppRgb)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Convert file extension to enumerated constant
        /// </summary>
        /// <param name="extension">Extension without leading dot</param>
        /// <returns>Image format constant</returns>
        private static System.Drawing.Imaging.ImageFormat DrawingImageFormatFromString(string extension)
        {
            // Unknown extensions fall back to BMP, and a null extension throws.
            switch (extension.ToLower())
            {
                case "bmp":
                    return System.Drawing.Imaging.ImageFormat.Bmp;
                case "png":
                    return System.Drawing.Imaging.ImageFormat.Png;
                case "jpg":
                case "jpeg":
                    return System.Drawing.Imaging.ImageFormat.Jpeg;
                default:
                    return System.Drawing.Imaging.ImageFormat.Bmp;
            }
        }

        /// <summary>
        /// Convert bit count of images used in this library to pixel format used in .NET library
        /// </summary>
        /// <param name="bitcount">bit count: 8 or 24</param>
        /// <returns>.NET pixel format</returns>
        public static PixelFormat BitCountToPixelFormat(int bitcount)
        {
            switch (bitcount)
            {
                case 8:
                    return PixelFormat.Format8bppIndexed;
                case 24:
                    return PixelFormat.Format24bppRgb;
                case 32:
                    return PixelFormat.Format32bppRgb;
                // Unrecognised bit counts fall back to 24-bit RGB.
                default:
                    return PixelFormat.Format24bppRgb;
            }
        }

        /// <summary>
        /// Convert .NET PixelFormat enumeration to bitcount parameter
        /// </summary>
        /// <param name="pf">Pixel format constant</param>
        /// <returns>Image bit count, 8 or 24</returns>
        public static int PixelFormatToBitCount(System.Drawing.Imaging.PixelFormat pf)
        {
            switch (pf)
            {
                case PixelFormat.Format8bppIndexed:
                    return 8;
                case PixelFormat.Format24bppRgb:
                    return 24;
                case PixelFormat.Format32bppRgb:
                    return 32;
                case PixelFormat.Format32bppArgb:
                    return 32;
                // -1 marks any format this class cannot hold.
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Send pixels to Bitmap. When method finish all pixels in the Bitmap will contain the same vales as
        /// this image.
        /// </summary>
        /// <param name="bitmap">Reference to Bitmap which will keep pixel data were saved</param>
        /// <returns>Operation result</returns>
        public unsafe bool Export(
            ref Bitmap bitmap,
            bool flipY = false, // flip vertically
            int multiLine = 1, // Export several lines concatenated in X-direction (for multi-lin-scans)
            int rotate = 0, // Rotate counter-clockwise: only 0, 90, 180 and 270 are allowed
            bool bgrInput = false) // The input bitmap has BGR format for 24-bit color images
        {
            // Only one wrap is applied: -90 becomes 270, while values such as -450 or 45 fall to
            // the default case and fail.
            if (rotate < 0) // -90 -> 270
            {
                rotate += 360;
            }

            if (multiLine <= 0)
            {
                return false;
            }

            ImageFormat fmt = new ImageFormat();

            int xStride = format.bitCount / 8, dstXStride = 0, dstYStride = 0, s0 = 0;
            // Each case sets the destination size, the source byte step per destination pixel
            // (dstXStride), the step per destination row (dstYStride) and the source offset of the
            // first destination pixel (s0). The examples below use an 8-bit 4x2 image: rowStride
            // 4, xStride 1.
            switch (rotate)
            {
                case 0:
                    fmt.width = format.width;
                    fmt.height = format.height * multiLine;
                    dstXStride = xStride;
                    dstYStride = rowStride; // 0, 1, ...
                    s0 = 0;
                    break;
                // Destination rows are source columns taken from the right. s0 is the last pixel
                // of source row 0, and each destination row moves one pixel left. In the 4x2
                // example s0 is 3: destination row 0 reads offsets 3 and 7, and row 1 reads 2 and
                // 6.
                case 90:
                    fmt.width = format.height;
                    fmt.height = format.width * multiLine;
                    dstXStride = rowStride;
                    dstYStride = -xStride;
                    s0 = rowStride - xStride;
                    break;
                // s0 is the last pixel of the last row and both steps are negative, so the buffer
                // is read backwards. In the 4x2 example s0 is 1*4 + 4 - 1 = 7.
                case 180:
                    fmt.width = format.width;
                    fmt.height = format.height * multiLine;
                    dstXStride = -xStride;
                    dstYStride = -rowStride;
                    s0 = (format.height - 1) * rowStride + rowStride - xStride;
                    break;
                // s0 is the start of the last source row. Each destination pixel moves one source
                // row up, and each destination row moves one pixel right. In the 4x2 example s0 is
                // 4 and destination row 0 reads offsets 4 and 0.
                case 270:
                    fmt.width = format.height;
                    fmt.height = format.width * multiLine;
                    dstXStride = -rowStride;
                    dstYStride = xStride;
                    s0 = (format.height - 1) * rowStride;
                    break;
                default:
                    return false;
            }

            // The start moves to where the last destination row would begin and the row step
            // changes sign, so rows come out in reverse order. With rotate 0, multiLine 1 and
            // height 2, s0 becomes rowStride and dstYStride becomes -rowStride. Rows are read at
            // (y / multiLine), so the start is the last source row, not the last destination row.
            if (flipY)
            {
                s0 = (fmt.height / multiLine - 1) * dstYStride + s0;
                dstYStride = -dstYStride;
            }

            // The caller's bitmap must already have the transformed size, including the multiLine
            // factor. Export never resizes it.
            if (fmt.width != bitmap.Width)
            {
                return false;
            }

            if (fmt.height != bitmap.Height)
            {
                return false;
            }

            PixelFormat fmtCustom = BitCountToPixelFormat(format.bitCount);
            // Only 8- and 24-bit sources are exported. 32-bit images return false here even though
            // Create accepts them.
            if (fmtCustom != PixelFormat.Format8bppIndexed && fmtCustom != PixelFormat.Format24bppRgb)
            {
                return false;
            }

            PixelFormat fmtDotNet = bitmap.PixelFormat;
            if (fmtDotNet != PixelFormat.Format8bppIndexed && fmtDotNet != PixelFormat.Format24bppRgb)
            {
                return false;
            }

            if (fmtDotNet == PixelFormat.Format8bppIndexed)
            {
                if (bitmap.Palette == null)
                {
                    return false;
                }

                // The Palette property returns a copy, so the gray entries only take effect once
                // the copy is assigned back to the bitmap.
                ColorPalette palette = bitmap.Palette;
                for (int i = 0; i < palette.Entries.Length; i++)
                {
                    palette.Entries[i] = Color.FromArgb(0xff, i, i, i);
                }

                bitmap.Palette = palette;
            }

            Rectangle rect = new Rectangle(0, 0, fmt.width, fmt.height);
            BitmapData bmdest = bitmap.LockBits(rect, ImageLockMode.ReadWrite, fmtDotNet);
            bool success = true;
            try
            {
                if (fmtCustom == PixelFormat.Format8bppIndexed) // Custom source image is a monochrome image
                {
                    if (fmtDotNet == PixelFormat.Format8bppIndexed)
                    {
                        byte* pDest = (byte*)bmdest.Scan0;
                        for (int y = 0; y < fmt.height; y++) // .Net destination Y-loop
                        {
                            // Integer division repeats each source row multiLine times in a row.
                            // With multiLine 3, destination rows 0, 1 and 2 all read source row 0.
                            int xSrc = (y / multiLine) * dstYStride + s0;
                            // Bitmap rows are padded to a multiple of 4 bytes, so the row start
                            // must come from Stride, not from the width. A 5-pixel 24-bit row uses
                            // 15 bytes but has a Stride of 16.
                            int xDst = y * bmdest.Stride;
                            for (int x = 0; x < fmt.width; x++) // .Net destination X-Loop
                            {
                                pDest[xDst] = pixels[xSrc];
                                xSrc += dstXStride;
                                xDst++;
                            }
                        }
                    }
                    else if (fmtDotNet == PixelFormat.Format24bppRgb)
                    {
                        byte* pDest = (byte*)bmdest.Scan0;
                        for (int y = 0; y < fmt.height; y++)
                        {
                            int xSrc = (y / multiLine) * dstYStride + s0;
                            int xDst = y * bmdest.Stride;
                            for (int xNET = 0; xNET < fmt.width; xNET++)
                            {
                                pDest[xDst] = pixels[xSrc];
                                pDest[xDst + 1] = pixels[xSrc];
                                pDest[xDst + 2] = pixels[xSrc];
                                xSrc += dstXStride;
                                xDst += 3;
                            }
                        }
                    }
                }
                else if (fmtCustom == PixelFormat.Format24bppRgb) // Source color image
                {
                    if (fmtDotNet == PixelFormat.Format8bppIndexed)
                    {
                        byte* pDest = (byte*)bmdest.Scan0;

                        for (int y = 0; y < fmt.height; y++)
                        {
                            byte gray;
                            int xSrc = (y / multiLine) * dstYStride + s0;
                            int xDst = y * bmdest.Stride;

                            for (int xNET = 0; xNET < fmt.width; xNET++)
                            {
                                // This is a plain average of the three bytes with integer
                                // truncation: (10, 20, 31) gives 61 / 3 = 20.
                                gray = (byte)((pixels[xSrc] + pixels[xSrc + 1] + pixels[xSrc + 2]) / 3);
                                pDest[xDst] = gray;
                                xSrc += dstXStride;
                                xDst++;
                            }
                        }
                    }
                    else if (fmtDotNet == PixelFormat.Format24bppRgb)
                    {
                        byte* pDest = (byte*)bmdest.Scan0;
                        for (int y = 0; y < fmt.height; y++)
                        {
                            int xSrc = (y / multiLine) * dstYStride + s0;
                            int xDst = y * bmdest.Stride;
                            for (int xNET = 0; xNET < 3 * fmt.width; xNET += 3)
                            {
                                // Bitmap bytes are stored in blue, green, red order. With bgrInput
                                // the first and third source bytes change places. The middle byte
                                // always goes to the middle.
                                pDest[xDst + (bgrInput ? 2 : 0)] = pixels[xSrc];
                                pDest[xDst + 1] = pixels[xSrc + 1];
                                pDest[xDst + (bgrInput ? 0 : 2)] = pixels[xSrc + 2];
                                xSrc += dstXStride;
                                xDst += 3;
                            }
                        }
                    }
                }
            }
            catch
            {
                success = false;
            }

            // This line is reached on both paths because the catch swallows the exception, so the
            // bitmap is always unlocked before returning.
            bitmap.UnlockBits(bmdest);
            if (!success)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Show current image in GUI. This operation leads to cast down ring dependance between
        /// assemblies I/O libraries and GUI.
        /// </summary>
        /// <param name="picturebox">Handle of a picture box on form in GUI</param>
        /// <returns>Operation result</returns>
        public bool WriteToPictureBox(
            PictureBox picturebox,
            bool flipY,
            int multiLine,
            int bitCount,
            int rotate = 0 /* 0, 90, 180, 270 */)
        {
            if (picturebox == null)
            {
                return false;
            }

            // The control holds no image while the bitmap is rewritten. If Export fails, it stays
            // empty.
            Bitmap bitmap = (Bitmap)picturebox.Image;
            picturebox.Image = null;

            ImageFormat fmt = this.format.Transform(multiLine, rotate);

            // A negative bitCount means the bit count is chosen here. A previous bitmap in an
            // unsupported format gives -1, which BitCountToPixelFormat later maps to 24-bit.
            if (bitCount < 0)
            {
                if (bitmap != null)
                {
                    // Keep the same bitness as the previous bitmap (if any)
                    bitCount = PixelFormatToBitCount(bitmap.PixelFormat);
                }
                else
                {
                    // Use 24 bits, which works fine in all cases
                    bitCount = 24;
                }
            }

            fmt.bitCount = bitCount;

            // The previous bitmap is reused only when its size and bit count equal the transformed
            // format. Otherwise a new one is allocated.
            if (bitmap == null ||
                !ImageFormat.ImportFromBitmap(bitmap).Compare(fmt))
            {
                bitmap = new Bitmap(fmt.width, fmt.height, Image.BitCountToPixelFormat(fmt.bitCount));
            }

            if (!this.Export(ref bitmap, flipY, multiLine, rotate))
            {
                return false;
            }

            picturebox.Image = bitmap;

            return true;
        }

        public bool WriteToPictureImageBox(
            ref System.Drawing.Image pictureboxImg,
            bool flipY,
            int multiLine,
            int bitCount,
            int rotate = 0 /* 0, 90, 180, 270 */)
        {
            if (pictureboxImg == null)
            {
                return false;
            }

            // The caller's reference holds no image while the bitmap is rewritten. If Export fails,
            // it stays empty.
            Bitmap bitmap = (Bitmap)pictureboxImg;
            pictureboxImg = null;

            ImageFormat fmt = this.format.Transform(multiLine, rotate);

            if (bitCount < 0)
            {
                if (bitmap != null)
                {
                    // Keep the same bitness as the previous bitmap (if any)
                    bitCount = PixelFormatToBitCount(bitmap.PixelFormat);
                }
                else
                {
                    // Use 24 bits, which works fine in all cases
                    bitCount = 24;
                }
            }

            fmt.bitCount = bitCount;

            // The passed bitmap is reused only when it matches fmt. Otherwise a new one is
            // allocated and handed back through the reference.
            if (bitmap == null ||
                !ImageFormat.ImportFromBitmap(bitmap).Compare(fmt))
            {
                bitmap = new Bitmap(fmt.width, fmt.height, Image.BitCountToPixelFormat(fmt.bitCount));
            }

            if (!this.Export(ref bitmap, flipY, multiLine, rotate))
            {
                return false;
            }

            pictureboxImg = bitmap;

            return true;
        }

        /// <summary>
        /// Get a copy of the current image with vertical mirroring
        /// </summary>
        /// <returns>Mirroring image</returns>
        public Image MirrorY()
        {
            Image imageOut = new Image();
            imageOut.Create(format.width, format.height, format.bitCount);

            for (int y = 0; y < format.height; y++)
            {
                // Copy contents of y-th raw of the current image to (N-1-y)-th row of imageOut
                int srcoffset = y * this.rowStride;
                // Row y goes to row height-1-y, so for a 4-row image, row 0 lands in row 3.
                int destoffset = (imageOut.format.height - y - 1) * imageOut.rowStride;
                Array.Copy(pixels, srcoffset, imageOut.pixels, destoffset, rowStride);
            }

            return imageOut;
        }

        /// <summary>
        /// Swap BGR channels for 24-pit color images
        /// </summary>
        public void FixBgr()
        {
            if (this.format.bitCount != 24)
            {
                throw new Exception("Method FixBgr() is only applicable to 3-channels images (24 bits per pixel)");
            }
            else
            {
                // This equals the buffer length because rows are unpadded. Running the method
                // twice restores the original order.
                int nBytes = 3 * this.format.height * this.format.width;
                for (int i = 0; i < nBytes; i += 3)
                {
                    byte b = pixels[i];
                    pixels[i] = pixels[i + 2];
                    pixels[i + 2] = b;
                }
            }
        }

        /// <summary>
        /// Import image from .NET bitmap
        /// </summary>
        /// <param name="bitmap">Image to be imported as source image</param>
        /// <param name="mirror">Vertical rotation to set Y-axis pointing UP</param>
        /// <returns>Operation result</returns>
        public unsafe bool LoadFromBitmapOld(Bitmap bitmap, bool mirror = false)
        {
            try
            {

                PixelFormat fmt = bitmap.PixelFormat;

                if (fmt == System.Drawing.Imaging.PixelFormat.Format32bppRgb)
                {
                    this.format.bitCount = 32;
                }
                else if (fmt == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                {
                    this.format.bitCount = 24;
                }
                else if (fmt == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                {
                    this.format.bitCount = 8;
                }
                else
                {
                    return false;
                }

                this.format.width = bitmap.Width;
                this.format.height = bitmap.Height;

                this.rowStride = (this.format.bitCount / 8) * this.format.width;
                int imgSize = this.rowStride * this.format.height;
                // The buffer only grows. A larger existing buffer is kept and its tail is left
                // untouched.
                if (this.pixels == null || this.pixels.Length < imgSize)
                {
                    this.pixels = new byte[imgSize];
                }

                Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                BitmapData srcData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);

                int minY = mirror ? this.format.height - 1 : 0;
                int maxY = mirror ? -1 : this.format.height;
                int incY = mirror ? -1 : +1;

                byte* pSource = (byte*)srcData.Scan0;
                for (int y = minY; y != maxY; y += incY)
                {
                    for (int x = 0; x < this.rowStride; x++)
                    {
                        byte b = pSource[y * srcData.Stride + x];
                        this.pixels[(mirror ? this.format.height - 1 - y : y) * this.rowStride + x] = b;
                    }
                }

                bitmap.UnlockBits(srcData);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fill image with pixels from the specified memory area. Pixels are packed with a specified rowStride
        /// </summary>
        /// <param name="pixels">Pixel memory pointer to be read from</param>
        /// <param name="format">Source image format, may be different from this image: this must match with the
        /// size of memory to be read
        /// </param>
        /// <param name="rowStride">Count of bytes per row of image: x-length aligned to multiple of 4 bytes</param>
        /// <param name="mirrorY">Mirror vertically: Top-down: true means Bottom-Up and vice versus</param>
        /// <returns>Operation result</returns>
        public unsafe bool LoadFromMemory(byte[] pixels, ImageFormat format, int rowStride, bool mirrorY)
        {
            // The target must already be created with exactly the source's size and bit count.
            // Nothing is reallocated here.
            if (this.pixels == null)
            {
                return false;
            }
            if (this.format.bitCount != format.bitCount ||
                this.format.width != format.width ||
                this.format.height != format.height)
            {
                return false;
            }

            // Pinning keeps the garbage collector from moving the array while the raw pointer is
            // in use.
            fixed (byte* p = pixels)
            {
                LoadFromMemoryNToN(p, rowStride, mirrorY);
            }
            return true;
        }

        /// <summary>
        /// Load data into image from memory
        /// </summary>
        /// <param name="pixels">Pixel memory pointer to be read from</param>
        /// <param name="rowStride">Count of bytes per row of image: x-length aligned to multiple of 4 bytes</param>
        /// <param name="mirrorY">Mirror vertically: Top-down: true means Bottom-Up and vice versus</param>
        private unsafe void LoadFromMemoryNToN(byte* pixels, int rowStride, bool mirrorY)
        {
            for (int y = 0; y < format.height; y++)
            {
                // When mirroring, source row y lands in row height-1-y: with 3 rows, source row 0
                // goes to row 2.
                int destOffset = (mirrorY ? format.height - y - 1 : y) * this.rowStride;
                // The source stride may exceed this.rowStride. Recomputing the offset for each row
                // skips the padding, and only this.rowStride bytes are copied.
                int srcOffset = y * rowStride;
                for (int x = 0; x < this.rowStride; x++)
                {
                    this.pixels[destOffset] = pixels[srcOffset];
                    destOffset++;
                    srcOffset++;
                }
            }
        }

        /// <summary>
        /// Copy data from an existing bitmap when they have the same formats (x- and y-size, bit count)
        /// </summary>
        /// <param name="bmData">Source .Net Bitmap data</param>
        /// <param name="mirrorY">Should the image being rotated vertically</param>
        private unsafe void LoadFromBitmapNToN(BitmapData bmData, bool mirrorY)
        {
            byte* bytes = (byte*)bmData.Scan0;
            LoadFromMemoryNToN(bytes, bmData.Stride, mirrorY);
        }

        /// <summary>
        /// Convert 24-bit color image to grayscale using method of luminance average
        /// </summary>
        /// <param name="bmData">Source bitmap</param>
        /// <param name="mirrorY">Vertical rotation</param>
        /// <param name="bitCountBitmap">Source image file bit count: 24 or 32</param>
        private unsafe void LoadFromBitmapNTo8(BitmapData bmData, bool mirrorY, int bitCountBitmap)
        {
            // Luminance is a weighted sum of its color components
            int[] channels = new int[] { 1, 1, 1, 0 };
            // This is 3 for 24-bit and 4 for 32-bit sources. The fourth weight is 0, so that byte
            // is read but adds nothing.
            int channelCount = bitCountBitmap / 8;

            byte* bytes = (byte*)(bmData.Scan0);
            for (int yVect = 0; yVect < this.format.height; yVect++)
            {
                // Destination gray value raster 
                int offsetGray = (mirrorY ? this.format.height - yVect - 1 : yVect) * this.rowStride;
                // Restarting from Stride on each row skips the bitmap's padding bytes.
                int ySrc = yVect * bmData.Stride;
                for (int x = 0; x < this.format.width; x++)
                {
                    int grayLevel = 0;
                    for (int c = 0; c < channelCount; c++)
                    {
                        grayLevel += channels[c] * bytes[ySrc];
                        ySrc++;
                    }

                    // The sum is always divided by 3, so a 24-bit (30, 60, 90) becomes 60.
                    this.pixels[offsetGray] = (byte)(grayLevel / 3);
                    offsetGray += 1; // monochrome image
                }
            }
        }

        /// <summary>
        /// Convert 8-bit monochrome image to this image format by repeating the gray level in each channel
        /// </summary>
        /// <param name="bmData">Source bitmap</param>
        /// <param name="mirrorY">Vertical rotation</param>
        private unsafe void LoadFromBitmap8ToN(BitmapData bmData, bool mirrorY)
        {
            // Each gray byte is written once per destination channel: gray 7 becomes 7, 7, 7 for
            // 24-bit and 7, 7, 7, 7 for 32-bit.
            int colorComponentsInDestination = this.format.bitCount / 8;

            byte* bytes = (byte*)(bmData.Scan0);
            for (int yVect = 0; yVect < this.format.height; yVect++)
            {
                int offsetDestIn8UC1 = (mirrorY ? this.format.height - yVect - 1 : yVect) * this.rowStride;
                int offsetSrc = yVect * bmData.Stride;
                for (int xVect = 0; xVect < this.format.width; xVect++)
                {
                    for (int k = 0; k < colorComponentsInDestination; k++)
                    {
                        this.pixels[offsetDestIn8UC1] = bytes[offsetSrc];
                        offsetDestIn8UC1++;
                    }
                    offsetSrc++;
                }
            }
        }

        private unsafe void LoadFromBitmap32To24(BitmapData bmData, bool mirrorY)
        {
            byte* bytes = (byte*)(bmData.Scan0);
            {
                for (int yVect = 0; yVect < this.format.height; yVect++)
                {
                    int offset24 = (mirrorY ? this.format.height - yVect - 1 : yVect) * this.rowStride;
                    // The source offset restarts from Stride on each row, so padding is skipped.
                    // Each 4-byte pixel yields its first three bytes.
                    int offset32 = yVect * bmData.Stride;
                    for (int xVect = 0; xVect < this.format.width; xVect++)
                    {
                        // Copy 3 color channels
                        for (int k = 0; k < 3; k++)
                        {
                            this.pixels[offset24] = bytes[offset32];
                            offset24++;
                            offset32++;
                        }
                        // Drop 4-th (alpha) channel
                        offset32++;
                    }
                }
            }
        }
    }
}
