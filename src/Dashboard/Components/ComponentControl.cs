using System;
using System.Drawing;
using System.Windows.Forms;
using QuaviLor.Dashboard.Components.Attributes;

namespace QuaviLor.Dashboard.Components
{
    /// <summary>
    /// Base of a dashboard component. It takes its first height from its InitialHeight attribute
    /// and paints its ComponentTitle in the theme's text colour in the strip above top 21.
    /// </summary>
    public class ComponentControl : UserControl
    {
        /// <summary>
        /// The theme's text colour: the component's ForeColor, inherited from the dashboard window.
        /// </summary>
        protected Color v2colTextColor;
        private string strTitle = "";

        public ComponentControl()
        {
            InitialHeightAttribute initialHeight = (InitialHeightAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(InitialHeightAttribute));
            ComponentTitleAttribute title = (ComponentTitleAttribute)Attribute.GetCustomAttribute(this.GetType(), typeof(ComponentTitleAttribute));

            if (initialHeight != null)
                this.Height = initialHeight.Height;
            if (title != null)
                strTitle = title.Title;
        }

        /// <summary>
        /// Called by the dashboard once the component is placed.
        /// </summary>
        public virtual void InitializeControl()
        {
            v2colTextColor = this.ForeColor;
        }

        /// <summary>
        /// Called by the dashboard when its theme changes.
        /// </summary>
        public virtual void CheckThemeElements()
        {
            v2colTextColor = this.ForeColor;
            this.Invalidate();
        }

        protected void ResizeComponentToNoAnim(int iHeight)
        {
            this.Height = iHeight;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (SolidBrush brush = new SolidBrush(v2colTextColor))
            {
                e.Graphics.DrawString(strTitle, this.Font, brush, 4, 4);
            }
        }
    }
}
