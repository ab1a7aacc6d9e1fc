/*
 * Pairs a GDI+ bitmap with the unmanaged pixel buffer it may be built on, so both are released
 * together.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace VelreLia
{
    public class SdkBitmap:IDisposable
    {
        internal Bitmap Bitmap {get; private set;}
        private IntPtr m_BitmapData;

        internal Size Size => Bitmap.Size;
        internal int Width => Bitmap.Width;
        internal int Height => Bitmap.Height;
        internal float Resolution => Bitmap.HorizontalResolution;

        /// <summary>
        /// With no buffer, Dispose releases only the bitmap.
        /// </summary>
        public SdkBitmap(Bitmap bitmap):this(bitmap, IntPtr.Zero)
        {
        }

        internal SdkBitmap(Bitmap bitmap, IntPtr bitmapData)
        {
            Bitmap = bitmap;
            m_BitmapData = bitmapData;
        }

        public void Dispose()
        {
            if (Bitmap != null)
            {
                // The bitmap is disposed before the buffer is freed because it reads its pixels
                // from that memory; resetting both fields makes a second Dispose do nothing.
                Bitmap.Dispose();
                Bitmap = null;
            }

            if (IntPtr.Zero != m_BitmapData)
            {
                Marshal.FreeHGlobal(m_BitmapData);
                m_BitmapData = IntPtr.Zero;
            }
        }
    }
}
