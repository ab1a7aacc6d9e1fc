using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace LIBNAME
{
    /// <summary>
    /// An IUnknown-based interface; Init takes the licence key.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("15794C42-8520-4F52-9773-1DE4B178FDEE")]
    public interface IPXC_Inst
    {
        void Init([In, MarshalAs(UnmanagedType.LPWStr)] string sKey);

        [return: MarshalAs(UnmanagedType.Interface)]
        IPXC_Document OpenDocumentFromFile([In, MarshalAs(UnmanagedType.LPWStr)] string sFileName,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pAuthCallback,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pProgress,
            [In] uint nFlags, [In] uint nOpenFlags);
    }

    /// <summary>
    /// Only the members used here are declared, with placeholders for the slots of the others. The
    /// DispIds and member order must match the SDK interface because calls go through its vtable:
    /// a DispId 0x60020000 + n sits at slot n, 2 for Pages and 47 for Close.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("43FB9200-D743-4E4F-8CDC-4D51F7502230")]
    public interface IPXC_Document
    {
        void Slot0(); void Slot1();

        IPXC_Pages Pages
        {
            [DispId(1610743810)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        void Slot3(); void Slot4(); void Slot5(); void Slot6(); void Slot7(); void Slot8();
        void Slot9(); void Slot10(); void Slot11(); void Slot12(); void Slot13(); void Slot14();
        void Slot15(); void Slot16(); void Slot17(); void Slot18(); void Slot19(); void Slot20();
        void Slot21(); void Slot22(); void Slot23(); void Slot24(); void Slot25(); void Slot26();
        void Slot27(); void Slot28(); void Slot29(); void Slot30(); void Slot31(); void Slot32();
        void Slot33(); void Slot34(); void Slot35(); void Slot36(); void Slot37(); void Slot38();
        void Slot39(); void Slot40(); void Slot41(); void Slot42(); void Slot43(); void Slot44();
        void Slot45(); void Slot46();

        [DispId(1610743855)]
        void Close([In] uint nFlags = 0);
    }

    /// <summary>
    /// An IUnknown-based interface: the member order alone fixes each slot in the vtable, so
    /// members must not be reordered.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("05403A24-06D0-4F8C-8435-30A86036B7F0")]
    public interface IPXC_Pages
    {
        uint Count { get;}
        /// <summary>
        /// Zero-based page index.
        /// </summary>
        IPXC_Page this[[In] uint nIndex] {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

    }

    /// <summary>
    /// An IUnknown-based interface: members must not be reordered.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("A6A32969-BC16-418C-BCDA-398057ACA16B")]
    public interface IPXC_Page
    {
        PXC_Rect get_Box([In] PXC_BoxType nBoxType);

        /// <summary>
        /// Maps the page's own coordinates to its displayed (rotated) coordinates, in points.
        /// </summary>
        PXC_Matrix Matrix { get; }

        void DrawToMemory([In] IntPtr pData, [In] int nStride, [In] PXC_DrawFormat nFormat,
            [In] ref tagRECT rcArea, [In] ref PXC_Matrix matrix,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pParams,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pCancel,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pProgress);
    }

    [TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "LIBNAME.PXC_BoxType")]
    public enum PXC_BoxType
    {
        PBox_PrintBox = -2,
        PBox_ViewBox = -1,
        PBox_MediaBox = 0,
        PBox_CropBox = 1,
        PBox_BleedBox = 2,
        PBox_TrimBox = 3,
        PBox_ArtBox = 4,
        PBox_BBox = 5,
        PBox_PageBox = 6,
    }

    [TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "LIBNAME.PXC_DrawFormat")]
    public enum PXC_DrawFormat
    {
        kDrawFormat_Gray = 0,
        kDrawFormat_BGR = 1,
        kDrawFormat_CMYK = 2,
        kDrawFormat_GrayAlpha = 4,
        kDrawFormat_BGRA = 5,
    }

    /// <summary>
    /// Layout must match the native struct: four doubles in the order left, bottom, right, top, in
    /// points with y increasing upward.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "LIBNAME.PXC_Rect")]
    public struct PXC_Rect
    {
        public double left;
        public double bottom;
        public double right;
        public double top;
    }

    /// <summary>
    /// Affine matrix, six doubles: x' = x * a + y * c + e, y' = x * b + y * d + f.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "LIBNAME.PXC_Matrix")]
    public struct PXC_Matrix
    {
        public double a;
        public double b;
        public double c;
        public double d;
        public double e;
        public double f;
    }

    /// <summary>
    /// Pixel rectangle in native int order left, top, right, bottom, with y increasing downward.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("5521ef47-d777-4167-811a-04c668417782", "LIBNAME.tagRECT")]
    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
