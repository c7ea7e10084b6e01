/*
 * Dashboard component that shows one 16x16 icon button for each file in the Quicklaunch Programs
 * folder under the user's Personal folder. InitializeControl creates that folder, builds the
 * buttons, turns on drag-and-drop and starts a FileSystemWatcher, and every watcher event rebuilds
 * the buttons on the UI thread. Dropping files saves .lnk shortcuts into the folder, which the
 * watcher then picks up. A left click launches a button's file, and the button's context menu
 * deletes that file, which again triggers a rebuild. buttons, launchMenu and launchTips are
 * parallel arrays with one entry per file, and all three are replaced together on each rebuild.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using QuaviLor.Dashboard.Components;
using QuaviLor.Dashboard.Components.Attributes;
using QuaviLor.Dashboard.Components.Controls;
using QuaviLor.Classes;
using IWshRuntimeLibrary;

namespace QuaviLor.Dashboard.Quicklaunch2
{
    [ComponentIcon("quicklaunch.bmp")]
    [InitialHeight(21)]
    [ComponentTitle("Quicklaunch")]
    [InstallCategory("Helper Components")]
    public class QuicklaunchControl : ComponentControl
    {
        private ToolTip[] launchTips;
        private ContextMenu[] launchMenu;
        /// <summary>
        /// Set when a watcher event starts a rebuild and cleared at the end of InitializeButtons,
        /// so watcher events that arrive while a rebuild is running are ignored.
        /// </summary>
        private bool bLooping = false;
        private FileSystemWatcher fsWatcher = null;
        private ComponentButton[] buttons = null;
        private System.ComponentModel.Container components = null;

        public QuicklaunchControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Removes the handlers added in InitializeControl and InitializeButtons before disposing
        /// the objects this control created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.DragEnter -= new DragEventHandler(QuicklaunchControl_DragEnter);
                this.DragDrop -= new DragEventHandler(QuicklaunchControl_DragDrop);

                if (buttons != null)
                {
                    foreach (ComponentButton button in buttons)
                    {
                        button.MouseDown -= new MouseEventHandler(QuicklaunchControl_MouseDown);
                        button.Dispose();
                    }
                }

                if (launchMenu != null)
                {
                    foreach (ContextMenu menu in launchMenu)
                    {
                        // Item 0 is the single STMenuItem that InitializeButtons adds to each
                        // menu.
                        menu.MenuItems[0].Click -= new EventHandler(DeleteShortcutClick);
                        menu.Dispose();
                    }
                }

                if (launchTips != null)
                {
                    foreach (ToolTip tip in launchTips)
                    {
                        tip.Dispose();
                    }
                }

                if (fsWatcher != null)
                    fsWatcher.Dispose();

                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        public override void InitializeControl()
        {
            base.InitializeControl();

            // The folder is created first because Directory.GetFiles and the watcher's Path setter
            // both throw when the directory is missing.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Dashboard\ComponentPrefs\Quicklaunch\Programs"))
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Dashboard\ComponentPrefs\Quicklaunch\Programs");

            InitializeButtons(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Dashboard\ComponentPrefs\Quicklaunch\Programs");

            this.AllowDrop = true;
            this.DragEnter += new DragEventHandler(QuicklaunchControl_DragEnter);
            this.DragDrop += new DragEventHandler(QuicklaunchControl_DragDrop);

            fsWatcher = new FileSystemWatcher();
            fsWatcher.Path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Dashboard\ComponentPrefs\Quicklaunch\Programs";
            // Created, Changed and Deleted are hooked, so a file that arrives without a later
            // write (a linked shortcut, a moved file) shows up too.
            fsWatcher.Created += new FileSystemEventHandler(OnDirChanged);
            fsWatcher.Changed += new FileSystemEventHandler(OnDirChanged);
            fsWatcher.Deleted += new FileSystemEventHandler(OnDirChanged);
            // Raising is enabled last, after all three handlers are attached.
            fsWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Rebuilds the buttons so each one takes the current v2colTextColor as its ExtraBackColor.
        /// </summary>
        public override void CheckThemeElements()
        {
            base.CheckThemeElements();

            InitializeButtons(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Dashboard\ComponentPrefs\Quicklaunch\Programs");
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// The old buttons, menus and tips are disposed before the arrays are replaced, so no
        /// control from an earlier build stays on screen.
        /// </summary>
        private void InitializeButtons(string strFolder)
        {
            if (buttons != null)
            {
                foreach (ComponentButton button in buttons)
                {
                    button.MouseDown -= new MouseEventHandler(QuicklaunchControl_MouseDown);
                    button.Hide();
                    button.Dispose();
                }
            }

            if (launchMenu != null)
            {
                foreach (ContextMenu menu in launchMenu)
                    menu.Dispose();
            }

            if (launchTips != null)
            {
                foreach (ToolTip tip in launchTips)
                {
                    tip.Dispose();
                }
            }

            System.GC.Collect();

            // "*.*" lists only files, so subfolders of strFolder get no button.
            string[] sFiles = Directory.GetFiles(strFolder, "*.*");

            if (sFiles == null) return;

            buttons = new ComponentButton[sFiles.Length];
            launchMenu = new ContextMenu[sFiles.Length];
            launchTips = new ToolTip[sFiles.Length];

            for (int i = 0; i < sFiles.Length; i++)
            {
                launchMenu[i] = new ContextMenu();
                launchMenu[i].MenuItems.Add(new STMenuItem("Delete Shortcut", new EventHandler(DeleteShortcutClick), sFiles[i]));

                // If no icon is found this is null, and all three button states share the same
                // icon.
                Icon icon = Shell32.ExtractIcon(sFiles[i], IconSize.Small);

                buttons[i] = new ComponentButton();
                buttons[i].Icons = new Icon[] { icon, icon, icon };
                buttons[i].Parent = this;
                buttons[i].Width = 16;
                buttons[i].Height = 16;
                // Tag holds the full path; MouseDown launches it, and the tooltip shows only its
                // file name.
                buttons[i].Tag = sFiles[i];
                buttons[i].MouseDown += new MouseEventHandler(QuicklaunchControl_MouseDown);
                buttons[i].Cursor = Cursors.Hand;
                buttons[i].ContextMenu = launchMenu[i];
                buttons[i].ExtraBackColor = v2colTextColor;
                launchTips[i] = new ToolTip();
                launchTips[i].SetToolTip(buttons[i], Path.GetFileName(buttons[i].Tag.ToString()));
                launchTips[i].ShowAlways = true;
                launchTips[i].Active = true;
            }
            // Clearing the flag here lets the next watcher event trigger a rebuild.
            bLooping = false;
            ArrangeButtons();
        }

        /// <summary>
        /// Lays the buttons out in a grid that starts at (10, 21) and steps 23 px, wrapping when
        /// iLeft + 26 exceeds Width; at Width 80, buttons sit at 10 and 33, and the third wraps to
        /// top 44. The height becomes last top + 25, so one row gives 46.
        /// </summary>
        private void ArrangeButtons()
        {
            int iTop = 21;
            int iLeft = 10;

            if (buttons == null)
                base.ResizeComponentToNoAnim(21);

            for (int i = 0; i < buttons.Length; i++)
            {
                if (iLeft + 26 > base.Width)
                {
                    iTop += 23;
                    iLeft = 10;
                }
                buttons[i].Left = iLeft;
                buttons[i].Top = iTop;
                buttons[i].Show();
                iLeft += 23;
            }

            base.ResizeComponentToNoAnim(iTop + 25);
        }

        private delegate void InitializeButtonsDelegate(string strFolder);

        private void OnDirChanged(object sender, FileSystemEventArgs e)
        {
            if (bLooping) return;
            bLooping = true;
            // Watcher events arrive on a worker thread; Invoke runs the rebuild on the control's
            // UI thread and blocks until it finishes.
            this.Invoke(new InitializeButtonsDelegate(InitializeButtons), new object[] { this.fsWatcher.Path });
        }

        private void QuicklaunchControl_DragEnter(object sender, DragEventArgs e)
        {
            // The FileDrop format carries the dropped file paths. Link is the only effect offered,
            // so the drop never moves or copies the file.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Link;
        }

        private void QuicklaunchControl_DragDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            string strDestination = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Dashboard\ComponentPrefs\Quicklaunch\Programs";

            // Uses the Windows Script Host COM object to write .lnk files.
            WshShell shell = new WshShellClass();

            foreach (string file in files)
            {
                // The shortcut is named after the dropped file without its extension
                // (C:\Tools\app.exe becomes app.lnk), so files with the same base name target the
                // same .lnk path.
                string strFile = Path.GetFileNameWithoutExtension(file) + ".lnk";

                try
                {
                    var shortcut = (IWshShortcut)shell.CreateShortcut(strDestination + @"\" + strFile);
                    shortcut.TargetPath = file;
                    shortcut.Save();
                }
                catch (Exception ex)
                {
                    // An error for one file is shown, and the loop goes on with the remaining
                    // files.
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Deletes the path stored in the item's Tag; the watcher's Deleted event then rebuilds the
        /// buttons.
        /// </summary>
        private void DeleteShortcutClick(object sender, EventArgs e)
        {
            var item = (STMenuItem)sender;
            string file = item.Tag;
            if (File.Exists(file))
                File.Delete(file);
        }

        private void QuicklaunchControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            try
            {
                // Process.Start with a file path opens it through the shell, so a .lnk opens its
                // target.
                System.Diagnostics.Process.Start(((ComponentButton)sender).Tag.ToString());
            }
            catch (System.ComponentModel.Win32Exception)
            {
                MessageBox.Show("The Quicklaunch component was unable to launch the shortcut.", "Win32 Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void newTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ArrangeButtons();
        }
    }
}
