using CK.Core;
using System.Windows.Forms;

namespace JALDATIX.Model
{
    /// <summary>
    /// Event raised by zone for each Zone event.
    /// </summary>
    public class ZoneEventArgs : KeyboardEventArgs
    {
        /// <summary>
        /// Gets the zone.
        /// </summary>
        public IZone Zone { get; private set; }

        public ZoneEventArgs( IZone zone )
            : base( zone.Keyboard )
        {
            Zone = zone;
        }
    }
}
