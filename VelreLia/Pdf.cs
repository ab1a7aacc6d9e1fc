/*
 * Opens a PDF through the SDK's COM interfaces and renders each page into a 32-bit BGRA buffer
 * wrapped as a bitmap, and ToJpg writes these out as one JPEG per page. Documents live in a
 * three-slot array: OpenDocument fills slot 1, and PageCount and Image read slot 1, or slot 2 when
 * next is set. Image works out the page's displayed size in pixels and allocates unmanaged pixel
 * memory, which it hands to an SdkBitmap whose Dispose frees it. Dispose closes every slot.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace VelreLia
{
    public class Pdf:IDisposable
    {
        #region imports
        [DllImport("PDFXCoreAPI.x86.dll", EntryPoint = "PXC_GetInstance")]
        public static extern IntPtr PXC_GetInstance86([MarshalAs(UnmanagedType.Interface)] out LIBNAME.IPXC_Inst pInst);
 
        #endregion
        #region constants
        private const string JpgCreateMask = "{0:D5}.jpg";//JPG file name creation mask

        internal const int Dpi=300;
        #endregion
        #region member vars
        private readonly LIBNAME.IPXC_Inst m_Pdf;

        private readonly LIBNAME.IPXC_Document[] m_Documents = new LIBNAME.IPXC_Document[3];
        private readonly string[] m_FileNames = new string[3];
        #endregion
        #region ctor
        public Pdf()
        {
            // The returned IntPtr is ignored and only the out interface is used; Init must run on
            // it before any document is opened.
            PXC_GetInstance86(out m_Pdf);

            m_Pdf.Init("<PDF-SDK-LICENSE-KEY>");
        }

        public Pdf(string fileName): this()
        {
            OpenDocument(fileName);
        }
        #endregion
        #region close

        public void Dispose()
        {
            Close();
        }

        public void Close()
        {
            for (var i = 0; i < m_Documents.Length; i++)
                Close(i);
        }
        #endregion
        #region PageCount
        public int PageCount(bool next = false)
        {
            var document = m_Documents[next ? 2 : 1];

            // An empty slot counts as zero pages, so ToJpg's loop does nothing when no document
            // was opened.
            return document == null ? 0 : (int)document.Pages.Count;
        }
        #endregion
        #region OpenDocument
        public void OpenDocument(string fileName)
        {
            OpenDocument(1, fileName);
        }
        private void OpenDocument(int documentIndex, string fileName)
        {
            // Closing first releases any document already in this slot, so reopening replaces it;
            // with a null or empty name the slot stays empty.
            Close(documentIndex);

            if(string.IsNullOrEmpty(fileName))
                return;

            m_Documents[documentIndex] = m_Pdf.OpenDocumentFromFile(fileName, null, null, 0u, 0u);
            m_FileNames[documentIndex] = fileName;
        }
        private void Close(int documentIndex)
        {
            if (m_Documents[documentIndex] == null)
                return;

            m_Documents[documentIndex].Close(0u);
            m_Documents[documentIndex] = null;
            m_FileNames[documentIndex] = string.Empty;
        }
        #endregion
        #region Image
        public SdkBitmap Image(int pageIndex, int dpi, bool next = false)
        {
            var document = m_Documents[next ? 2 : 1];

            if (document == null)
                return null;

            var page = document.Pages[(uint)pageIndex];

            // The page box is in the page's own coordinates. Mapping it through the page matrix
            // gives the bounding box of the page as displayed, so a page rotated by 90 degrees
            // swaps its width and height.
            var pageBox = page.get_Box(LIBNAME.PXC_BoxType.PBox_PageBox);
            TransformRect(page.Matrix, ref pageBox);

            var width = pageBox.right - pageBox.left;
            var height = pageBox.top - pageBox.bottom;


            // Points are 1/72 inch, so pixels = points / 72 * dpi, rounded half up; a 612 by 792
            // point page at 300 dpi gives 2550 by 3300 pixels.
            var widthDpi = (int)(width / 72d * dpi + .5);
            var heightDpi = (int)(height / 72d * dpi + .5);

            // Each BGRA pixel takes four bytes and rows have no padding: 2550 pixels wide gives a
            // stride of 10200 bytes and a buffer of 10200 * 3300 bytes.
            var stride = 4*widthDpi;
            var bitmapData = Marshal.AllocHGlobal(stride * heightDpi);

            var rect = new LIBNAME.tagRECT
            {
                left = 0,
                top = 0,
                right = widthDpi,
                bottom = heightDpi
            };

            // Scales points to pixels and flips y, because PDF y grows upwards while bitmap rows
            // grow downwards: with d = -300/72 and f = 3300, y = 0 maps to row 3300 and y = 792 to
            // row 0.
            var matrix1 = new LIBNAME.PXC_Matrix
            {
                a = dpi / 72f,
                b = 0,
                c = 0,
                d = -dpi / 72f,
                e = 0,
                f = heightDpi
            };

            // The page matrix is applied first to give displayed coordinates, then the scale and
            // flip.
            var matrix = Multiply(page.Matrix, matrix1);

            page.DrawToMemory(bitmapData, stride, LIBNAME.PXC_DrawFormat.kDrawFormat_BGRA, 
                ref rect, ref matrix, null, null, null);

            // The bitmap reads its pixels from the unmanaged buffer instead of copying them, so
            // the buffer must stay allocated for the bitmap's lifetime; Format32bppArgb stores
            // bytes as B, G, R, A in memory, matching kDrawFormat_BGRA.
            var bitmap = new System.Drawing.Bitmap(widthDpi, heightDpi, stride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, bitmapData);
            bitmap.SetResolution(dpi, dpi);

            // Ownership of the buffer passes to the SdkBitmap.
            return new SdkBitmap(bitmap, bitmapData);
        }

        private static void TransformRect(LIBNAME.PXC_Matrix matrix, ref LIBNAME.PXC_Rect pageBox)
        {
            //create a bounding box after rotation (and whatever is additionally applied to matrix)

            var x1 = pageBox.left;
            var y1 = pageBox.bottom;
            // All four corners are transformed because, after rotation, any corner can become the
            // minimum or maximum.
            Transform(matrix, ref x1, ref y1);

            var xMin = x1;
            var xMax = x1;
            var yMin = y1;
            var yMax = y1;

            x1 = pageBox.left;
            y1 = pageBox.top;
            Transform(matrix, ref x1, ref y1);

            UpdateMinMax(x1, ref xMin, ref xMax);
            UpdateMinMax(y1, ref yMin, ref yMax);

            x1 = pageBox.right;
            y1 = pageBox.top;
            Transform(matrix, ref x1, ref y1);

            UpdateMinMax(x1, ref xMin, ref xMax);
            UpdateMinMax(y1, ref yMin, ref yMax);

            x1 = pageBox.right;
            y1 = pageBox.bottom;
            Transform(matrix, ref x1, ref y1);

            UpdateMinMax(x1, ref xMin, ref xMax);
            UpdateMinMax(y1, ref yMin, ref yMax);

            pageBox.left = xMin;
            pageBox.right = xMax;
            pageBox.bottom = yMin;
            pageBox.top = yMax;
        }

        private static void Transform(LIBNAME.PXC_Matrix matrix, ref double x, ref double y)
        {
            var x1 = x;
            x = x1 * matrix.a + y * matrix.c + matrix.e;
            y = x1 * matrix.b + y * matrix.d + matrix.f;
        }

        private static void UpdateMinMax(double v, ref double vMin, ref double vMax)
        {
            if (vMin > v)
                vMin = v;

            if (vMax < v)
                vMax = v;
        }

        /// <summary>
        /// Composes two affine matrices into the transform that applies matrix1 first and then
        /// matrix2; a, c and e hold the new values until the old ones have been used.
        /// </summary>
        private static LIBNAME.PXC_Matrix Multiply(LIBNAME.PXC_Matrix matrix1, 
            LIBNAME.PXC_Matrix matrix2)
        {
            var a = matrix1.a * matrix2.a + matrix1.b * matrix2.c;
            var c = matrix1.c * matrix2.a + matrix1.d * matrix2.c;
            var e = matrix1.e * matrix2.a + matrix1.f * matrix2.c + matrix2.e;

            matrix1.b = matrix1.a * matrix2.b + matrix1.b * matrix2.d;
            matrix1.d = matrix1.c * matrix2.b + matrix1.d * matrix2.d;
            matrix1.f = matrix1.e * matrix2.b + matrix1.f * matrix2.d + matrix2.f;

            matrix1.a = a;
            matrix1.c = c;
            matrix1.e = e;

            return matrix1;
        }
        #endregion
        internal static int ToJpg(string fileName, int dpi, string jpgFolder)
        {
            Directory.CreateDirectory(jpgFolder);
            using (var pdf = new Pdf(fileName))
            {
                for (var i = 0; i < pdf.PageCount(false); i++)
                    using (var image = pdf.Image(i, dpi))
                        image.Bitmap.SaveAsJpg(Path.Combine(jpgFolder, string.Format(JpgCreateMask, i)));

                return pdf.PageCount(false);
            }
        }
    }
}
