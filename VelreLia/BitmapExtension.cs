/*
 * Saves a GDI+ bitmap as a JPEG. It looks up the installed encoder whose MIME type matches and
 * passes it a fixed quality setting.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace VelreLia
{
    public static class BitmapExtension
    {
        public static void SaveAsJpg(this Bitmap bitmap, string fileName)
        {
            var imageCodecInfo = GetImageCodecInfo("image/jpeg");
            var encoderParameters = new EncoderParameters();
            // The parameterless EncoderParameters holds exactly one slot, so quality is the only
            // setting passed, on the 0 to 100 JPEG scale.
            encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, 82L);

            bitmap.Save(fileName, imageCodecInfo, encoderParameters);
        }

        public static ImageCodecInfo GetImageCodecInfo(string mimeType)
        {
            foreach (var imageCodecInfo in ImageCodecInfo.GetImageEncoders())
                if (imageCodecInfo.MimeType == mimeType)
                    return imageCodecInfo;

            throw new Exception($"Cannot find encoder of type '{mimeType}'.");
        }
    }
}
