using System;
using System.Windows.Forms;
using System.Drawing;

namespace BaseData
{
    /// <summary>
    /// WindowState represents how the window is currently displayed.
    /// The overall intent of that is to save the state of the window
    /// and restore the state on the next save, so that the user doesn't
    /// have to reset them up each time.
    /// </summary>
    [Serializable]
    public class WindowState
    {
        private string name;
        private FormWindowState state;
        private Point location;
        private Size size;

        /// <summary>
        /// Get's/set's the name of the window.
        /// </summary>
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Get's/set's the window state (Normal, Maximized, or Minimized).
        /// </summary>
        public FormWindowState State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Get's/set's the location of the window.
        /// </summary>
        public Point Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Get's/set's the size of the window.
        /// </summary>
        public Size Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Default constructor to allow to of this structure from the
        /// GUI settings for an XmlPersist class.
        /// </summary>
        public WindowState()
        {
        }

        /// <summary>
        /// This constructor captures the current state of a Form.
        /// </summary>
        /// <param name="form">The form whose state is captured.</param>
        public WindowState(Form form)
        {
            Name = form.Text;
            State = form.WindowState;
            // DesktopBounds is measured relative to the working area, so the saved Location uses
            // the same coordinates that RestoreState later assigns to DesktopBounds.
            Location = form.DesktopBounds.Location;
            Size = form.DesktopBounds.Size;

            // If a window is sitting on the main form's 
            // caption bar, then when the program restarts
            // the window will be gone, since the main window
            // is not actually located at its originally
            // specified location.  You then have to restart
            // again to get the window back where it was
            // sitting.

            // The logic below should stop this from occuring.

            if (!form.IsMdiChild && (State != FormWindowState.Normal))
            {
                // Get the window size without any taskbars

                Rectangle workingRect = Screen.PrimaryScreen.WorkingArea;
                // For a maximized or minimized window, DesktopBounds describe that state, so the
                // normal-state RestoreBounds are saved instead. RestoreBounds are in screen
                // coordinates, so the primary working area's origin is subtracted to match
                // DesktopBounds. Example: with a 40-pixel taskbar on the left, the working area
                // starts at X 40, and a RestoreBounds X of 140 is saved as 100. Only the primary
                // screen is used for this offset.
                Rectangle rect = form.RestoreBounds;

                rect.X -= workingRect.X;
                rect.Y -= workingRect.Y;

                Location = rect.Location;
                Size = rect.Size;
            }
        }

        /// <summary>
        /// This restores a Form's state from a WindowState that was 
        /// previously captured.
        /// </summary>
        /// <param name="form">The Form whose state will be restored.</param>
        public void RestoreState(Form form)
        {
            form.WindowState = State;
            form.DesktopBounds = new Rectangle(Location, Size);

            if (!form.IsMdiChild)
            {
                // This logic prevents the window from being placed off 
                // of the main window.  For instance, this could happent
                // when you close MiniPacketAnalysis and then other windows
                // of the desktop have caused the main window to be at
                // a different position than when MPA was last closed.
                // The restored Mpa window could then be completely off
                // the desktop making it almost impossible to find.

                // Get screen that is closest to the form
                Rectangle screenRect = Screen.GetBounds(form.DesktopBounds.Location);

                // if the form isn't being displayed in the screen
                if (!screenRect.Contains(form.DesktopBounds.Location))
                {
                    // Only the top-left corner is tested. When that corner lies outside the chosen
                    // screen, the form is resized to fill the whole screen instead of keeping its
                    // saved size.
                    form.DesktopBounds = new Rectangle(screenRect.X, screenRect.Y, screenRect.Width, screenRect.Height);
                }
            }
        }
    }
}
