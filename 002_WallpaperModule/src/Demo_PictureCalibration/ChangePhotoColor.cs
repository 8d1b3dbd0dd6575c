/*
 * Recolours a decoded wallpaper image. GetPicturePixel copies the image into a flat pixel array
 * and rebuilds an internal WriteableBitmap. One of the filter methods then changes those bytes and
 * writes them into a bitmap that it returns. RedFilter and Brightnessplus edit the array directly.
 * GamutMapping and ColorEnhancement repack it into 3-byte pixels, pass that buffer to a native
 * library by reference, read the result back from the same array and expand it to 4 bytes per
 * pixel. The private converters read the input as 4 bytes per pixel, so GamutMapping and
 * ColorEnhancement need an earlier GetPicturePixel call on the same image.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;

namespace Demo_PictureCalibration
{
    class ChangePhotoColor
    {
        /// <summary>
        /// Target that GamutMapping and ColorEnhancement write into. GetPicturePixel sets it, and
        /// RedFilter or Brightnessplus replace it with the bitmap they receive. It is null before
        /// any of these calls, and then WritePixels throws.
        /// </summary>
        private WriteableBitmap writeableBitmap = null;

        //for GamutMapping
        [DllImportAttribute("ImageGMA.dll", EntryPoint = "DoGamutMapping", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 DoGamutMapping(StringBuilder cSrcProf, StringBuilder cDestProf, ref byte rgbInBuffer, ref byte rgbOutBuffer, UInt32 iHeight, UInt32 iWidth);

        //for colorEnhancement
        [DllImportAttribute("ColorEnhanceMod.dll", EntryPoint = "ColorEnhance_IPS")]
        public static extern void ColorEnhance_IPS(ref byte rgbInBuffer, Int32 imagerow, Int32 imagecolum, Int32 lDataLen);
        /// <summary>
        /// Both enhancement entries receive the address of the first byte of a packed
        /// 3-byte-per-pixel buffer, plus row and column counts. ColorEnhancement passes 0 as the
        /// last argument and reads the changed pixels back from the same array.
        /// </summary>
        [DllImportAttribute("ColorEnhanceMod.dll", EntryPoint = "ColorEnhance_TN")]
        public static extern void ColorEnhance_TN(ref byte rgbInBuffer, Int32 imagerow, Int32 imagecolum, Int32 lDataLen);


        /// <summary>
        /// Returns through its ref parameters the pixel size, a tightly packed stride and a copy of
        /// every pixel, stored row after row with no padding.
        /// </summary>
        public void GetPicturePixel(BitmapImage p_bitmapImage, ref Int32 p_height, ref Int32 p_stride, ref Int32 p_width, ref byte[] p_pixel)
        {
            WriteableBitmap tempImageFor = new WriteableBitmap(p_bitmapImage);
            p_width = p_bitmapImage.PixelWidth;
            p_height = p_bitmapImage.PixelHeight;
            // Bytes per pixel round the bit depth up to whole bytes. For example, 32 bits gives
            // (32 + 7) / 8 = 4, so a 1920-pixel row has a stride of 7680; 24 bits gives 3.
            p_stride = p_width * ((p_bitmapImage.Format.BitsPerPixel + 7) / 8);
            p_pixel = new byte[p_height * p_stride];
            // Copies the whole image from offset 0, so the array must hold height × stride bytes.
            tempImageFor.CopyPixels(p_pixel, p_stride, 0);
            // The internal writeableBitmap, which GamutMapping and ColorEnhancement write into, is
            // rebuilt from every newly read image.
            Init_writeableBitmap(p_bitmapImage);
        }

        /// <summary>
        /// Builds the bitmap from the decoded image, not from the pixel copy, so edits to the array
        /// reach it only through a later WritePixels call.
        /// </summary>
        private void Init_writeableBitmap(BitmapImage p_bitmapImage)
        {
            writeableBitmap = new WriteableBitmap(p_bitmapImage);
        }

        //Red Calibration
        public WriteableBitmap RedFilter(WriteableBitmap p_bitmapImage, byte[] p_Pixel, Int32 p_height, Int32 p_stride, Int32 p_width)
        {
            writeableBitmap = p_bitmapImage;
            // Rows run in parallel. Each iteration touches only the bytes of its own row y, so no
            // two threads write the same element.
            Parallel.For(0, p_height, delegate(Int32 y)
            {
                for (var x = 0; x < p_stride; x++)
                {
                    // The test uses the flat index modulo 4. With 4-byte pixels and a stride that
                    // is a multiple of 4, it zeroes bytes 0 and 1 of each pixel and keeps bytes 2
                    // and 3. For example, index 8 gives 0 and is cleared, while index 10 gives 2
                    // and is kept.
                    if ((x + y * p_stride) % 4 == 0 || (x + y * p_stride) % 4 == 1)
                        p_Pixel[x + y * p_stride] = 0;
                }
            });

            // The edited array covers the whole rectangle of the caller's bitmap, which is also
            // the object returned.
            writeableBitmap.WritePixels(new Int32Rect(0, 0, p_width, p_height), p_Pixel, p_stride, 0);
            return writeableBitmap;
        }

        //Brightness plus 
        public WriteableBitmap Brightnessplus(WriteableBitmap p_bitmapImage, byte[] p_Pixel, Int32 p_height, Int32 p_stride, Int32 p_width)
        {
            writeableBitmap = p_bitmapImage;
            Parallel.For(0, p_height, delegate(Int32 y)
            {
                for (var x = 0; x < p_stride; x++)
                {
                    // Integer maths scales each byte, including the fourth byte of each pixel, by
                    // 1.3. For example, 100 becomes 130 and 196 becomes 254, while 197 gives 256
                    // and is clamped to 255. The int product cannot overflow, since a byte times
                    // 130 is at most 33150.
                    if (p_Pixel[x + y * p_stride] * 130 / 100 < 255)
                        p_Pixel[x + y * p_stride] = (byte)(p_Pixel[x + y * p_stride] * 130 / 100);
                    else
                        p_Pixel[x + y * p_stride] = 255;

                }
            });
            writeableBitmap.WritePixels(new Int32Rect(0, 0, p_width, p_height), p_Pixel, p_stride, 0);
            return writeableBitmap;
        }


        //GamutMapping
        public WriteableBitmap GamutMapping(WriteableBitmap p_bitmapImage, byte[] p_Pixel, Int32 p_height, Int32 p_stride, Int32 p_width, StringBuilder p_Photofilepath, StringBuilder p_iccFilePath)
        {
            try
            {
                // Repacks the pixels into width × height × 3 bytes, swapping the first and third
                // byte of each pixel.
                byte[] inRGBBuffer = Pixel_ConvertToRGB(p_Pixel, p_height, p_width);

                // If either path is empty, the method returns null and leaves the bitmap
                // unchanged; in SetWallPaper, SaveWallpaper then encodes the unmapped decoded
                // image.
                if(p_Photofilepath.ToString() == "" || p_iccFilePath.ToString() == "")
                {
                    System.Diagnostics.Debug.WriteLine("WallpaperModule error : You haven't Load the Profile File!\nCan't apply Gamut Mapping!");
                    return null;
                }

                try
                {
                    string TempString = p_Photofilepath.ToString();
                    System.Diagnostics.Debug.WriteLine("before GamutMapping");
                    System.Diagnostics.Debug.WriteLine("p_height : " + p_height.ToString());
                    System.Diagnostics.Debug.WriteLine("p_width : " + p_width.ToString());
                    System.Diagnostics.Debug.WriteLine(p_iccFilePath.ToString());
                    System.Diagnostics.Debug.WriteLine((inRGBBuffer.Length).ToString() + "      " + (p_height * p_width).ToString());
                    // The ordinal test is case-sensitive, so the photo path is passed only when it
                    // ends in lowercase ".jpg". Any other path, including one ending ".JPG", is
                    // replaced by the text NULL.
                    if (TempString.EndsWith(".jpg", StringComparison.Ordinal))
                        DoGamutMapping(p_Photofilepath, p_iccFilePath, ref inRGBBuffer[0], ref inRGBBuffer[0], Convert.ToUInt32(p_height), Convert.ToUInt32(p_width));
                    else
                    {
                        StringBuilder temp = new StringBuilder();
                        temp.Append("NULL");
                        // The same array is passed as both input and output, so the mapped pixels
                        // are read back from inRGBBuffer.
                        DoGamutMapping(temp, p_iccFilePath, ref inRGBBuffer[0], ref inRGBBuffer[0], Convert.ToUInt32(p_height), Convert.ToUInt32(p_width));
                    }

                }
                catch (System.Exception e)
                {
                    // Any exception from the native call ends the run with null, before the bitmap
                    // is touched.
                    System.Diagnostics.Debug.WriteLine("DoGamutMapping Error : " + e.Message);
                    return null;
                }

                // Expands back to 4 bytes per pixel, swapping bytes 0 and 2 again and setting the
                // fourth byte to 255 whatever it was before.
                p_Pixel = Pixel_ConvertRGBToBGRA(inRGBBuffer, p_height, p_width);
                // Writes into the field built by GetPicturePixel, not into p_bitmapImage. p_stride
                // must equal width × 4 to match the converted array.
                writeableBitmap.WritePixels(new Int32Rect(0, 0, p_width, p_height), p_Pixel, p_stride, 0);
            }
            catch (System.Exception e)
            {
                // The outer handler also catches failures in the conversions and in WritePixels,
                // such as a null field.
                System.Diagnostics.Debug.WriteLine("Error :" + e);
                return null;
            }
            return writeableBitmap;
        }

        /// <summary>
        /// Mode 1 runs the TN routine and mode 2 runs the IPS routine. Any other value still
        /// round-trips the pixels, leaving them unchanged except that the fourth byte becomes 255.
        /// This method has no handler, so exceptions reach the caller.
        /// </summary>
        public WriteableBitmap ColorEnhancement(WriteableBitmap p_bitmapImage, byte[] p_Pixel, Int32 p_height, Int32 p_stride, Int32 p_width, Int32 p_mode = 0x01)
        {
            // Unlike the gamut path, this keeps the byte order: the first three bytes of each
            // pixel are copied as they are.
            byte[] inBGRBuffer = Pixel_ConvertToBGR(p_Pixel, p_height, p_width);
            if (p_mode == 1)
                ColorEnhance_TN(ref inBGRBuffer[0], p_height, p_width, 0);
            else if (p_mode == 2)
                ColorEnhance_IPS(ref inBGRBuffer[0], p_height, p_width, 0);
            p_Pixel = Pixel_ConvertBGRToBGRA(inBGRBuffer, p_height, p_width);
            writeableBitmap.WritePixels(new Int32Rect(0, 0, p_width, p_height), p_Pixel, p_stride, 0);

            return writeableBitmap;
        }

        //Pixelconvert
        private byte[] Pixel_ConvertRGBToBGRA(byte[] p_inPixel, int p_height, int p_width)
        {
            byte[] outPixel = new byte[p_height * p_width * 4];
            Int32 p = 0x00;
            // Output advances in 4-byte steps and input in 3-byte steps. For example, for pixel 1,
            // x = 4 and p = 3, so out[4..6] = in[5], in[4], in[3] and out[7] = 255.
            for (int x = 0; x <= (p_height * p_width * 4) - 4; x = x + 4)
            {
                outPixel[x] = p_inPixel[p + 2];
                outPixel[x + 1] = p_inPixel[p + 1];
                outPixel[x + 2] = p_inPixel[p];
                outPixel[x + 3] = 255;
                if (p <= (p_height * p_width * 3) - 3)
                    p = p + 3;

            }
            return outPixel;
        }

        /// <summary>
        /// Drops the fourth byte of each pixel and reverses the other three. The output is exactly
        /// width × height × 3 bytes, so the input must hold at least width × height × 4.
        /// </summary>
        private byte[] Pixel_ConvertToRGB(byte[] p_inPixel, int p_height, int p_width)
        {
            byte[] outPixel = new byte[p_height * p_width * 3];
            Int32 p = 0x00;
            for (int x = 0; x <= (p_height * p_width * 4) - 4; x = x + 4)
            {
                outPixel[p] = p_inPixel[x + 2];
                outPixel[p + 1] = p_inPixel[x + 1];
                outPixel[p + 2] = p_inPixel[x];
                if (p <= (p_height * p_width * 3) - 3)
                    p = p + 3;
            }
            return outPixel;
        }

        /// <summary>
        /// Keeps the first three bytes of each pixel in order and drops the fourth. For example,
        /// input bytes 4, 5 and 6 land at output 3, 4 and 5.
        /// </summary>
        private byte[] Pixel_ConvertToBGR(byte[] p_inPixel, int p_height, int p_width)
        {
            byte[] outPixel = new byte[p_height * p_width * 3];
            Int32 p = 0x00;
            for (int x = 0; x <= (p_height * p_width * 4) - 4; x = x + 4)
            {
                outPixel[p] = p_inPixel[x];
                outPixel[p + 1] = p_inPixel[x + 1];
                outPixel[p + 2] = p_inPixel[x + 2];
                if (p <= (p_height * p_width * 3) - 3)
                    p = p + 3;
            }
            return outPixel;
        }

        /// <summary>
        /// Reverses Pixel_ConvertToBGR, except that the dropped fourth byte comes back as 255.
        /// </summary>
        private byte[] Pixel_ConvertBGRToBGRA(byte[] p_inPixel, int p_height, int p_width)
        {
            byte[] outPixel = new byte[p_height * p_width * 4];

            Int32 p = 0x00;

            for (int x = 0; x <= (p_height * p_width * 4) - 4; x = x + 4)
            {
                outPixel[x] = p_inPixel[p];
                outPixel[x + 1] = p_inPixel[p + 1];
                outPixel[x + 2] = p_inPixel[p + 2];
                outPixel[x + 3] = 255;

                if (p <= (p_height * p_width * 3) - 3)
                    p = p + 3;
            }
            return outPixel;
        }
    }
}
