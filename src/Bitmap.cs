/*
 * Integer rectangles, packed pixel structs and an image-size descriptor for raster images. Rect
 * edges are inclusive: GetWidth and getHeight add one, but Export passes right - left as the
 * width, so a Rect from GetRect for a 10-pixel-wide image exports with width 9. ImageFormat reads
 * its size from a Bitmap, gives the full-image Rect through GetRect, and computes the size after
 * rotation and vertical stacking with Transform.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Libs
{
    public struct Rect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        /// <summary>
        /// Reflects about x = 0. Left and right are negated and swapped so left stays at or below
        /// right; left 2, right 5 becomes left -5, right -2.
        /// </summary>
        public Rect MirrorX()
        {
            Rect rect;

            rect.bottom = this.bottom;
            rect.top = this.top;
            rect.left = -this.right;
            rect.right = -this.left;

            return rect;
        }


        public Rectangle Export()
        {
            return new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Shifts all four edges by p, so width and height are unchanged; Sub shifts by -p.
        /// </summary>
        public Rect Sum(Point p)
        {
            Rect rect;

            rect.left = this.left + p.x;
            rect.right = this.right + p.x;
            rect.bottom = this.bottom + p.y;
            rect.top = this.top + p.y;

            return rect;
        }

        public Rect Sub(Point p)
        {
            Rect rect;

            rect.left = this.left - p.x;
            rect.right = this.right - p.x;
            rect.bottom = this.bottom - p.y;
            rect.top = this.top - p.y;

            return rect;
        }

        /// <summary>
        /// Inclusive count: left 0, right 9 gives 10.
        /// </summary>
        public int GetWidth()
        {
            return ((right - left) + 1);
        }

        public int getHeight()
        {
            return ((bottom - top) + 1);
        }
    }

    /// <summary>
    /// Fields are declared blue first, the in-memory byte order of 24bpp GDI+ pixel data, while the
    /// constructor takes red first.
    /// </summary>
    public struct Pix3
    {
        public byte Blue; // b
        public byte Green; // g
        public byte Red; // r

        public Pix3(byte r = 0, byte g = 0, byte b = 0)
        {
            this.Blue = b;
            this.Green = g;
            this.Red = r;
        }

        public void Set(byte val)
        {
            Blue = Green = Red = val;
        }
    }

    /// <summary>
    /// Same blue-first order with alpha last, as 32bpp ARGB pixels lie in memory.
    /// </summary>
    public struct Pix4
    {
        public byte Blue; // b
        public byte Green; // g
        public byte Red; // r
        public byte Alpha; // a

        public void Set(byte val)
        {
            Blue = Green = Red = Alpha = val;
        }
    }

    /// <summary>
    /// Inside namespace Libs this name hides System.Drawing.Imaging.ImageFormat, so the GDI+ type
    /// must be fully qualified there.
    /// </summary>
    public struct ImageFormat
    {
        public int width;	// Number of pixels per Line
        public int height;	// Total Number of Lines
        public int bitCount;

        public bool Compare(ImageFormat format)
        {
            if (this.width != format.width)
                return false;
            if (this.height != format.height)
                return false;
            if (this.bitCount != format.bitCount)
                return false;

            return true;
        }

        /// <summary>
        /// A rotation of 90 or 270 swaps width and height; adding 360 keeps the remainder
        /// non-negative for angles down to -360. For 640x480, rotate -90 and multiLine 3: (270 %
        /// 180) is 90, giving width 480 and height 1920.
        /// </summary>
        public ImageFormat Transform(int multiLine, int rotate)
        {
            ImageFormat im = this;
            if ((rotate + 360) % 180 == 90)
            {
                im.width = this.height;
                im.height = this.width * multiLine;
            }
            else
            {
                im.width = this.width;
                im.height = this.height * multiLine;
            }
            return im;
        }

        public static ImageFormat ImportFromBitmap(System.Drawing.Bitmap bitmap)
        {
            ImageFormat iFormat;
            iFormat.height = bitmap.Height;
            iFormat.width = bitmap.Width;
            iFormat.bitCount = Image.PixelFormatToBitCount(bitmap.PixelFormat);
            return iFormat;
        }

        /// <summary>
        /// For 640x480 this gives right 639 and bottom 479.
        /// </summary>
        public Rect GetRect()
        {
            return new Rect
            {
                left = 0,
                top = 0,
                bottom = height - 1,
                right = width - 1
            };
        }
    }
}
