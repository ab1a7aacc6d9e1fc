/* Stand-in for the PDF SDK's PDFXCoreAPI.x86.dll, built as libPDFXCoreAPI.x86.so: PXC_GetInstance
   hands out COM-shaped objects for LIBNAME's IPXC_Inst, IPXC_Document, IPXC_Pages and IPXC_Page
   (vtable first, in the member order of TlbExport.cs), and the PDF work is handed on to
   poppler-glib and cairo. It holds no licence key: every key is taken as unlicensed, so every page
   it draws carries an evaluation mark. */
#include <stdint.h>
#include <stdlib.h>
#include <math.h>
#include <poppler.h>
#include <cairo.h>

#define S_OK 0
#define E_NOTIMPL ((int)0x80004001)
#define E_FAIL ((int)0x80004005)
#define E_INVALIDARG ((int)0x80070057)

typedef struct Object
{
    void **vtable;
    int refs;
    gpointer data; /* PopplerDocument for a document or its pages, PopplerPage for a page */
} Object;

static Object *New(void **vtable, gpointer data)
{
    Object *object = malloc(sizeof *object);
    object->vtable = vtable;
    object->refs = 1;
    object->data = data;
    return object;
}

static int QueryInterface(Object *object, const void *iid, Object **result)
{
    __sync_add_and_fetch(&object->refs, 1);
    *result = object;
    return S_OK;
}

static unsigned AddRef(Object *object)
{
    return __sync_add_and_fetch(&object->refs, 1);
}

static unsigned Release(Object *object)
{
    int refs = __sync_sub_and_fetch(&object->refs, 1);
    if (refs == 0)
    {
        if (object->data)
            g_object_unref(object->data);
        free(object);
    }
    return refs;
}

static int NotImplemented(void)
{
    return E_NOTIMPL;
}

/* IPXC_Inst */
static int Init(Object *inst, const gunichar2 *key)
{
    return S_OK;
}

static void *DocumentVtable[];

static int OpenDocumentFromFile(Object *inst, const gunichar2 *fileName, void *authCallback,
    void *progress, unsigned flags, unsigned openFlags, Object **document)
{
    gchar *path = g_utf16_to_utf8(fileName, -1, NULL, NULL, NULL);
    gchar *fullPath = g_canonicalize_filename(path, NULL);
    gchar *uri = g_filename_to_uri(fullPath, NULL, NULL);
    PopplerDocument *pdf = poppler_document_new_from_file(uri, NULL, NULL);
    g_free(uri);
    g_free(fullPath);
    g_free(path);
    if (!pdf)
        return E_FAIL;
    *document = New(DocumentVtable, pdf);
    return S_OK;
}

static void *InstVtable[] = { QueryInterface, AddRef, Release, Init, OpenDocumentFromFile };

/* IPXC_Document, a dual interface: IDispatch's four slots come before its own members, of which
   Pages is the third and Close the forty-eighth; the SDK's other members are not implemented here */
static void *PagesVtable[];

static int GetPages(Object *document, Object **pages)
{
    if (!document->data)
        return E_FAIL;
    *pages = New(PagesVtable, g_object_ref(document->data));
    return S_OK;
}

static int Close(Object *document, unsigned flags)
{
    g_clear_object(&document->data);
    return S_OK;
}

static void *DocumentVtable[] = { [0 ... 53] = NotImplemented,
    [0] = QueryInterface, [1] = AddRef, [2] = Release, [7 + 2] = GetPages, [7 + 47] = Close };

/* IPXC_Pages */
static void *PageVtable[];

static int GetCount(Object *pages, unsigned *count)
{
    *count = poppler_document_get_n_pages(pages->data);
    return S_OK;
}

static int GetItem(Object *pages, unsigned index, Object **page)
{
    PopplerPage *pdfPage = poppler_document_get_page(pages->data, index);
    if (!pdfPage)
        return E_INVALIDARG;
    *page = New(PageVtable, pdfPage);
    return S_OK;
}

static void *PagesVtable[] = { QueryInterface, AddRef, Release, GetCount, GetItem };

/* IPXC_Page: the box is the crop box in the page's own coordinates (left, bottom, right, top);
   the matrix (a cairo_matrix_t has PXC_Matrix's layout) maps that box onto the displayed page,
   0..width by 0..height with y upward, turned a quarter when the page's rotation swaps its sides */
static int GetBox(Object *page, int boxType, double *box)
{
    PopplerRectangle crop;
    poppler_page_get_crop_box(page->data, &crop);
    box[0] = crop.x1;
    box[1] = crop.y1;
    box[2] = crop.x2;
    box[3] = crop.y2;
    return S_OK;
}

static int GetMatrix(Object *page, cairo_matrix_t *matrix)
{
    PopplerRectangle crop;
    double width, height;
    poppler_page_get_crop_box(page->data, &crop);
    poppler_page_get_size(page->data, &width, &height);
    if (fabs(width - (crop.x2 - crop.x1)) < 0.01)
        cairo_matrix_init(matrix, 1, 0, 0, 1, -crop.x1, -crop.y1);
    else
        cairo_matrix_init(matrix, 0, -1, 1, 0, -crop.y1, crop.x2);
    return S_OK;
}

/* Draws the page through the given matrix (page coordinates to pixels) into a BGRA buffer:
   poppler renders the displayed page, top-left origin and y downward, so its space is first
   flipped into the displayed page, then taken back to page coordinates by the inverse page matrix. */
static int DrawToMemory(Object *page, unsigned char *data, int stride, int format, int *rect,
    cairo_matrix_t *matrix, void *params, void *cancel, void *progress)
{
    int width = rect[2] - rect[0], height = rect[3] - rect[1];
    double pageWidth, pageHeight;
    cairo_matrix_t pageMatrix, transform;
    if (format != 5)
        return E_INVALIDARG;
    poppler_page_get_size(page->data, &pageWidth, &pageHeight);
    GetMatrix(page, &pageMatrix);
    cairo_matrix_invert(&pageMatrix);
    cairo_matrix_init(&transform, 1, 0, 0, -1, 0, pageHeight);
    cairo_matrix_multiply(&transform, &transform, &pageMatrix);
    cairo_matrix_multiply(&transform, &transform, matrix);

    cairo_surface_t *surface = cairo_image_surface_create_for_data(data, CAIRO_FORMAT_ARGB32,
        width, height, stride);
    cairo_t *cairo = cairo_create(surface);
    cairo_set_source_rgb(cairo, 1, 1, 1);
    cairo_paint(cairo);
    cairo_translate(cairo, -rect[0], -rect[1]);
    cairo_transform(cairo, &transform);
    poppler_page_render(page->data, cairo);

    cairo_identity_matrix(cairo);
    cairo_set_source_rgba(cairo, 1, 0, 0, 0.5);
    cairo_set_font_size(cairo, width / 8.0);
    cairo_move_to(cairo, width / 10.0, height / 2.0);
    cairo_show_text(cairo, "EVALUATION");
    cairo_destroy(cairo);
    cairo_surface_flush(surface);
    cairo_surface_destroy(surface);
    return S_OK;
}

static void *PageVtable[] = { QueryInterface, AddRef, Release, GetBox, GetMatrix, DrawToMemory };

intptr_t PXC_GetInstance(Object **inst)
{
    *inst = New(InstVtable, NULL);
    return S_OK;
}
