/*
 * Mouse events set a state of 0, 1 or 2, and each change triggers a repaint. Painting fills the
 * whole client area with ExtraBackColor in any state but 0, then draws that state's icon scaled to
 * the client area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuaviLor.Dashboard.Components.Controls
{
    /// <summary>
    /// An icon button. Icons holds one icon per state: 0 normal, 1 mouse over, 2 pressed. While
    /// the mouse is over it or presses it, its background is filled with ExtraBackColor.
    /// </summary>
    public class ComponentButton : Control
    {
        public Icon[] Icons { get; set; }
        public Color ExtraBackColor { get; set; }
        private int iState = 0;

        /// <summary>
        /// Each change invalidates the control, so OnPaint, the only reader of iState, runs again
        /// with the new value.
        /// </summary>
        private void SetState(int iNewState)
        {
            iState = iNewState;
            this.Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            SetState(1);
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            SetState(0);
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            SetState(2);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // A release inside the bounds, say at (5,5), returns to hover (1); a release at
            // (-3,5), after dragging off, returns to normal (0).
            SetState(this.ClientRectangle.Contains(e.Location) ? 1 : 0);
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (iState != 0)
            {
                using (SolidBrush brush = new SolidBrush(ExtraBackColor))
                {
                    e.Graphics.FillRectangle(brush, this.ClientRectangle);
                }
            }

            // Icons is indexed by state, so it needs entries at 0 to 2; a null entry only leaves
            // the icon out.
            if (Icons != null && Icons[iState] != null)
                e.Graphics.DrawIcon(Icons[iState], this.ClientRectangle);
        }
    }
}
