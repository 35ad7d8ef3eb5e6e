using System.Drawing;

namespace JalviRia.options
{
    /// <summary>The state images of the option pages: blank placeholders.</summary>
    static class pics
    {
        internal static Image button_ok { get { return new Bitmap(16, 16); } }
        internal static Image button_cancel { get { return new Bitmap(16, 16); } }
    }
}
