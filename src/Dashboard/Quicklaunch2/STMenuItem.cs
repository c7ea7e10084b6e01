/*
 * Menu item whose new string Tag hides MenuItem.Tag and that attaches the given click handler at
 * construction; QuicklaunchControl stores each shortcut path in that Tag.
 */
using System;
using System.Windows.Forms;

namespace QuaviLor.Dashboard.Quicklaunch2
{
    public class STMenuItem : MenuItem
    {
        private string strTag = "";
        public new string Tag
        {
            get { return strTag; }
            set { strTag = value; }
        }

        private EventHandler myHandler;

        public STMenuItem(string Text, EventHandler handler, string ItemTag)
        {
            strTag = ItemTag;
            myHandler = handler;
            this.Click += handler;
            this.Text = Text;
        }
    }
}
