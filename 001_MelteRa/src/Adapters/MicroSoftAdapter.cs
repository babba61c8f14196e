/*
 * Adapter whose GetAdView always returns null, so it supplies no view.
 */
using System.Windows;

namespace MelteRa.Adapters
{
    class MicroSoftAdapter : BaseAdapter
    {
        internal override UIElement GetAdView()
        {
            return null;
        }
    }
}
