using System.Drawing;

namespace SideCARMultiChannel.Properties
{
    internal static class Resources
    {
        // A blank placeholder image for the product logo.
        internal static Bitmap summit_mts_text_square =>
            new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("SideCARMultiChannel.Resources.summit_mts_text_square.png"));
    }
}
