/*
 * Maps a mouse position on a PictureBox to a pixel of the bitmap it shows and reads that pixel's
 * colour, and can also flip a point's y axis. In Zoom mode the bitmap keeps its aspect ratio and
 * is centred between empty bars, so the bar size is subtracted before scaling. Any other size mode
 * is scaled straight from control size to bitmap size. The invalidate flag chooses between
 * rejecting points that fall off the image and clamping them onto its nearest edge.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Libs
{
   public class UtilsImg
   {
      /// <summary>
      /// Rejects points outside the shown image, as the other overload does with invalidate true.
      /// </summary>
      public static bool TranslateCoordsPictureBox(PictureBox picBox, System.Drawing.Point inPoint, out Point outPoint, out Color color)
      {
         return UtilsImg.TranslateCoordsPictureBox(picBox, inPoint, out outPoint, out color, true);
      }

      /// <summary>
      /// On failure the out point stays at (-1, -1) and the colour at Color.Empty. With invalidate
      /// false, any point is clamped into the bitmap, and the call succeeds whenever a non-empty
      /// image is shown.
      /// </summary>
      public static bool TranslateCoordsPictureBox(PictureBox picBox, System.Drawing.Point inPoint, out Point outPoint, out Color color, bool invalidate)
      {
         bool result = false;
         outPoint = default(Point);
         outPoint.x = -1;
         outPoint.y = -1;
         color = Color.Empty;
         Bitmap bitmap = (Bitmap)picBox.Image;
         if (bitmap != null && picBox.Width > 0 && picBox.Height > 0 && bitmap.Width > 0 && bitmap.Height > 0)
         {
            if (picBox.SizeMode == PictureBoxSizeMode.Zoom)
            {
               // Cross-multiplied aspect comparison that is true when the control is
               // proportionally wider than the bitmap, so the bars sit left and right. Example: a
               // 200x100 box showing a 100x100 bitmap gives shownWidth 100 and leftBar 50, and a
               // click at (100, 50) maps to pixel (50, 50).
               if (picBox.Width * bitmap.Height > bitmap.Width * picBox.Height)
               {
                  int shownWidth = picBox.Height * bitmap.Width / bitmap.Height;
                  int leftBar = (picBox.Width - shownWidth) / 2;
                  // Taken as the remainder so that an odd leftover width is still fully covered by
                  // the two bars.
                  int rightBar = picBox.Width - shownWidth - leftBar;
                  if (invalidate && (inPoint.X < leftBar || inPoint.X > picBox.Width - rightBar))
                  {
                     return result;
                  }
                  double xScaled = (inPoint.X - leftBar) * bitmap.Width / shownWidth;
                  outPoint.x = (int)(xScaled + 0.5);
                  double yScaled = inPoint.Y * bitmap.Height / picBox.Height;
                  outPoint.y = (int)(yScaled + 0.5);
               }
               else
               {
                  int shownHeight = picBox.Width * bitmap.Height / bitmap.Width;
                  int topBar = (picBox.Height - shownHeight) / 2;
                  int bottomBar = picBox.Height - shownHeight - topBar;
                  if (invalidate && (inPoint.Y < topBar || inPoint.Y > picBox.Height - bottomBar))
                  {
                     return result;
                  }
                  int yInImage = inPoint.Y - topBar;
                  double xScaled = inPoint.X * bitmap.Width / picBox.Width;
                  outPoint.x = (int)(xScaled + 0.5);
                  double yScaled = yInImage * bitmap.Height / shownHeight;
                  outPoint.y = (int)(yScaled + 0.5);
               }
            }
            else
            {
               outPoint.x = inPoint.X * bitmap.Width / picBox.Width;
               outPoint.y = inPoint.Y * bitmap.Height / picBox.Height;
            }
            // A point exactly on the far edge of the shown area passes the bar check but maps to
            // the bitmap's width or height, so it is rejected here.
            if (invalidate && (outPoint.x < 0 || outPoint.x >= bitmap.Width || (outPoint.y < 0 || outPoint.y >= bitmap.Height)))
            {
               return result;
            }
            if (outPoint.x < 0)
            {
               outPoint.x = 0;
            }
            if (outPoint.x >= bitmap.Width)
            {
               outPoint.x = bitmap.Width - 1;
            }
            if (outPoint.y < 0)
            {
               outPoint.y = 0;
            }
            if (outPoint.y >= bitmap.Height)
            {
               outPoint.y = bitmap.Height - 1;
            }
            color = bitmap.GetPixel(outPoint.x, outPoint.y);
            result = true;
         }
         return result;
      }

      /// <summary>
      /// Turns a top-origin y into a bottom-origin y within maxHeight rows; for example, y 0 with
      /// maxHeight 100 becomes 99.
      /// </summary>
      public static Point InvertCoordinates(Point pt, int maxHeight)
      {
         Point result;
         result.x = pt.x;
         result.y = maxHeight - pt.y - 1;
         return result;
      }
   }
}
