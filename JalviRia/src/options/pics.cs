using System.Drawing;

namespace JalviRia.options
{
    /// <summary>The state images of the option pages: blank placeholders.</summary>
    static class pics
    {
        internal static readonly Image button_ok = new Bitmap(16, 16);
        internal static readonly Image button_cancel = new Bitmap(16, 16);
    }
}
