/*
 * Shows the WPF wait cursor while a WaitCursor instance is alive, and puts back the earlier
 * override cursor when it is disposed.
 */
using System;
using System.Windows.Input;

namespace PlannerLib.UI
{
    public class UIUtil
    {
        #region WaitCursor
        public class WaitCursor : IDisposable
        {
            private Cursor _previousCursor;

            public WaitCursor()
            {
                // Saved so that a nested scope restores the outer override instead of clearing it.
                _previousCursor = Mouse.OverrideCursor;

                Mouse.OverrideCursor = Cursors.Wait;
            }

            #region IDisposable Members

            public void Dispose()
            {
                Mouse.OverrideCursor = _previousCursor;
            }

            #endregion
        }
        #endregion
    }
}
