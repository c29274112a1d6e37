using CK.Core;
using System.Windows.Forms;

namespace JALDATIX.Model
{
    /// <summary>
    /// Event raised by keyboard for each layout key event.
    /// </summary>
    public class LayoutKeyEventArgs : KeyEventArgs
    {
        /// <summary>
        /// Gets the layout key state.
        /// </summary>
        public ILayoutKey LayoutKey { get; private set; }

        /// <summary>
        /// Passes the key of the layout key to KeyEventArgs, so keyLayout must not be null or the
        /// base call throws before LayoutKey is set.
        /// </summary>
        public LayoutKeyEventArgs( ILayoutKey keyLayout )
            : base( keyLayout.Key )
        {
            LayoutKey = keyLayout;
        }
    }
}
