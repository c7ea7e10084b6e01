/*
 * Each test wipes the Dashboard folder and a targets folder, then builds a real DashboardForm and
 * inspects its one Quicklaunch bar. Start seeds the Programs folder with empty files before the
 * window opens, so the bar finds them when it is initialized. Buttons sorts buttons by their Tag,
 * a file path, and Raise calls protected handlers by reflection to stand in for mouse and drag
 * input. Changes that reach the bar later, through the folder watcher, are polled with WaitFor.
 * The tests share these folders, which is why parallel runs are turned off.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using QuaviLor.Dashboard;
using QuaviLor.Dashboard.Components.Controls;
using QuaviLor.Dashboard.Quicklaunch2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaviLor.Tests
{
    /// <summary>
    /// The Quicklaunch component, through the dashboard window as the start builds it. HOME is the
    /// test folder that test.runsettings sets.
    /// </summary>
    public class QuicklaunchControlTests : IDisposable
    {
        /// <summary>
        /// The Programs folder is the one the bar lists and watches; the first test shows that
        /// opening the bar creates it.
        /// </summary>
        private static readonly string strPrograms = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Dashboard/ComponentPrefs/Quicklaunch/Programs";
        private static readonly string strTargets = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/targets";
        private DashboardForm frmDashboard = null;

        public QuicklaunchControlTests()
        {
            // Deleting the whole Dashboard folder leaves no Programs folder and no files from an
            // earlier test.
            if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Dashboard"))
                Directory.Delete(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Dashboard", true);
            if (Directory.Exists(strTargets))
                Directory.Delete(strTargets, true);
            Directory.CreateDirectory(strTargets);
        }

        /// <summary>
        /// xUnit calls this after each test, closing the window that Start opened; the field stays
        /// null if the test never called Start.
        /// </summary>
        public void Dispose()
        {
            if (frmDashboard != null)
                frmDashboard.Dispose();
        }

        /// <summary>
        /// Opens the dashboard window with the given files in the Programs folder.
        /// </summary>
        private QuicklaunchControl Start(int iWidth, params string[] sFiles)
        {
            // The folder is made only when files are given, so Start(300) with no files leaves its
            // creation to the bar.
            if (sFiles.Length > 0)
                Directory.CreateDirectory(strPrograms);
            foreach (string strFile in sFiles)
                File.WriteAllText(strPrograms + "/" + strFile, "");

            frmDashboard = new DashboardForm();
            frmDashboard.ClientSize = new Size(iWidth, 200);
            // Show raises Load, which runs InitializeControl. DoEvents then handles the queued
            // layout and paint messages before the bar is read.
            frmDashboard.Show();
            Application.DoEvents();
            return frmDashboard.Controls.OfType<QuicklaunchControl>().Single();
        }

        private static ComponentButton[] Buttons(QuicklaunchControl quicklaunch)
        {
            // The order of Controls does not follow file names, so sorting by the Tag path gives
            // indexes that tests can rely on.
            return quicklaunch.Controls.OfType<ComponentButton>().OrderBy(button => button.Tag.ToString()).ToArray();
        }

        /// <summary>
        /// Pumps messages while it waits, so the watcher's Invoke gets through; ten seconds at most.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            // The condition is checked again after the loop, so one met on the last pass still
            // gives true, and a timeout gives the caller's Assert false.
            return condition();
        }

        /// <summary>
        /// Raises an event the way Windows Forms does, through the control's protected On method.
        /// </summary>
        private static void Raise(Control control, string strEvent, EventArgs e)
        {
            // The method is looked up on Control, but Invoke dispatches virtually, so an override
            // in the component runs. For example, "MouseDown" finds OnMouseDown.
            MethodInfo method = typeof(Control).GetMethod("On" + strEvent, BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(control, new object[] { e });
        }

        [Fact]
        public void StartCreatesTheProgramsFolderAndAnEmptyBar()
        {
            QuicklaunchControl quicklaunch = Start(300);

            Assert.True(Directory.Exists(strPrograms));
            Assert.Empty(Buttons(quicklaunch));
            // 46 is the one-row height; the two-row bar in the next test is 69, which is 23 more,
            // the same step as between its rows.
            Assert.Equal(46, quicklaunch.Height);
        }

        [Fact]
        public void BarHasOneButtonPerFileLaidOutInWrappingRows()
        {
            // Mono keeps a window at least 102 wide; any width from 82 to 104 fits three a row.
            QuicklaunchControl quicklaunch = Start(100, "a.txt", "b.exe", "c.doc", "d");
            ComponentButton[] buttons = Buttons(quicklaunch);

            Assert.Equal(new[] { "a.txt", "b.exe", "c.doc", "d" }, buttons.Select(button => Path.GetFileName(button.Tag.ToString().Replace('\\', '/'))));
            // Every icon is the 16-pixel small size.
            Assert.All(buttons, button => Assert.Equal(16, button.Icons[0].Width));
            // Columns step by 23 (10, 33, 56) and the fourth button wraps to x 10, y 44. The key
            // Y*1000+X orders points row by row.
            Assert.Equal(new[] { new Point(10, 21), new Point(33, 21), new Point(56, 21), new Point(10, 44) }, buttons.Select(button => button.Location).OrderBy(point => point.Y * 1000 + point.X));
            Assert.Equal(69, quicklaunch.Height);
        }

        [Fact]
        public void LeftButtonLaunchesTheShortcutsTargetAndRightButtonDoesNot()
        {
            string strMark = strTargets + "/launched";
            // Running the script creates the mark file, so the mark's existence proves the target
            // was launched.
            File.WriteAllText(strTargets + "/mark.sh", "#!/bin/sh\ntouch " + strMark + "\n");
            Process.Start("chmod", "+x " + strTargets + "/mark.sh").WaitForExit();
            Directory.CreateDirectory(strPrograms);
            // CreateShortcut returns object, so the shortcut is reached through IWshShortcut; Save
            // writes it as a link to mark.sh.
            IWshShortcut shortcut = (IWshShortcut)new WshShellClass().CreateShortcut(strPrograms + "/mark.lnk");
            shortcut.TargetPath = strTargets + "/mark.sh";
            shortcut.Save();
            ComponentButton button = Buttons(Start(300)).Single();

            Raise(button, "MouseDown", new MouseEventArgs(MouseButtons.Right, 1, 8, 8, 0));
            // The pause gives a wrongly started script time to create the mark, so the file's
            // absence means something.
            Thread.Sleep(1000);
            Assert.False(File.Exists(strMark));

            Raise(button, "MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 8, 8, 0));
            // The launch runs in another process, so the mark is polled for rather than checked at
            // once.
            Assert.True(WaitFor(() => File.Exists(strMark)));
        }

        [Fact]
        public void DeleteShortcutRemovesTheFileAndThenItsButton()
        {
            QuicklaunchControl quicklaunch = Start(300, "a.txt", "b.txt");

            // After sorting, the first button is a.txt, and its first menu item is the delete
            // action.
            Buttons(quicklaunch)[0].ContextMenu.MenuItems[0].PerformClick();

            // The file is gone as soon as the click returns, but the button is removed only when
            // the watcher reports the change, hence WaitFor.
            Assert.False(File.Exists(strPrograms + "/a.txt"));
            Assert.True(WaitFor(() => Buttons(quicklaunch).Length == 1));
            Assert.EndsWith("b.txt", Buttons(quicklaunch)[0].Tag.ToString());
        }

        [Fact]
        public void DropMakesAShortcutPerFileAndTheirButtons()
        {
            File.WriteAllText(strTargets + "/one.txt", "1");
            File.WriteAllText(strTargets + "/two.txt", "2");
            QuicklaunchControl quicklaunch = Start(300);
            DataObject files = new DataObject(DataFormats.FileDrop, new[] { strTargets + "/one.txt", strTargets + "/two.txt" });

            DragEventArgs enterText = new DragEventArgs(new DataObject(DataFormats.Text, "x"), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            Raise(quicklaunch, "DragEnter", enterText);
            // Text data is refused with None, while a file list gets Link.
            Assert.Equal(DragDropEffects.None, enterText.Effect);
            DragEventArgs enterFiles = new DragEventArgs(files, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            Raise(quicklaunch, "DragEnter", enterFiles);
            Assert.Equal(DragDropEffects.Link, enterFiles.Effect);

            Raise(quicklaunch, "DragDrop", new DragEventArgs(files, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link));

            // The shortcut is a link to its target, so reading it gives the target's content. That
            // shows one.lnk points at one.txt, with the extension replaced by .lnk.
            Assert.Equal("1", File.ReadAllText(strPrograms + "/one.lnk"));
            Assert.Equal("2", File.ReadAllText(strPrograms + "/two.lnk"));
            Assert.True(WaitFor(() => Buttons(quicklaunch).Length == 2));
        }

        [Fact]
        public void FileAddedByAnotherProgramAppearsOnTheBar()
        {
            QuicklaunchControl quicklaunch = Start(300, "a.txt");

            // The file is created by another process, so only watching the folder can reveal it.
            Process.Start("touch", strPrograms + "/new.txt").WaitForExit();

            Assert.True(WaitFor(() => Buttons(quicklaunch).Length == 2));
        }

        [Fact]
        public void ThemeChangeGivesEveryButtonTheNewTextColour()
        {
            QuicklaunchControl quicklaunch = Start(300, "a.txt", "b.txt");

            // Setting ForeColor raises ForeColorChanged, which calls CheckThemeElements
            // synchronously, so no waiting is needed.
            frmDashboard.ForeColor = Color.Red;

            // The count is checked first, so Assert.All cannot pass on an empty set.
            Assert.Equal(2, Buttons(quicklaunch).Length);
            Assert.All(Buttons(quicklaunch), button => Assert.Equal(Color.Red, button.ExtraBackColor));
        }
    }
}
