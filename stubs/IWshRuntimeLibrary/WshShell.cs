// Stand-in for the Windows Script Host object model (the IWshRuntimeLibrary COM library), which
// exists only on Windows. It holds just the members the dashboard calls. A shortcut here is a
// symbolic link to its target, so starting the shortcut starts the target.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The shell object that creates shortcuts.
    /// </summary>
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public class WshShellClass : WshShell
    {
        /// <summary>
        /// Returns a shortcut object for the path; nothing is written until Save. As with a COM
        /// object, callers reach it through the IWshShortcut interface, not through its class.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        void Save();
    }

    internal class WshShortcut : IWshShortcut
    {
        private string strFullName;

        public string TargetPath { get; set; }

        public WshShortcut(string FullName)
        {
            strFullName = FullName;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string strTarget, string strLinkPath);

        /// <summary>
        /// Writes the shortcut as a symbolic link at its path, replacing one already there. The
        /// path goes to native code, which maps no backslashes, so they become slashes here.
        /// </summary>
        public void Save()
        {
            string strLinkPath = strFullName.Replace('\\', '/');
            File.Delete(strLinkPath);
            if (symlink(TargetPath, strLinkPath) != 0)
                throw new IOException("Unable to save the shortcut " + strLinkPath + " (errno " + Marshal.GetLastWin32Error() + ").");
        }
    }
}
