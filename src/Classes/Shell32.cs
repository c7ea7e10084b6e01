/*
 * Wraps the Windows shell API to copy, move and delete files and to fetch file icons. A file list
 * is joined into a multi-string where each path ends in a null and the list ends in an extra null.
 * That string is copied into unmanaged memory as ANSI bytes, passed through SHFILEOPSTRUCT to
 * SHFileOperation, and freed as soon as the call returns. Each file wrapper returns true only when
 * the call returns 0 and the user did not cancel. ExtractIcon calls SHGetFileInfo and wraps the
 * icon handle it returns in an Icon.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace QuaviLor.Classes
{
    /// <summary>
    /// Chooses the icon size for ExtractIcon: Large maps to SHGFI_LARGEICON, and any other value
    /// maps to SHGFI_SMALLICON.
    /// </summary>
    public enum IconSize
    {
        Large = 0,
        Small = 1,
    }

    public class Shell32
    {
        /// <summary>
        /// NAMESIZE and MAX_PATH set the character lengths of the inline string buffers in
        /// SHFILEINFO, which fix the marshaled size passed as cbFileInfo.
        /// </summary>
        public const int NAMESIZE = 80;
        public const int MAX_PATH = 256;
        /// <summary>
        /// SHGFI_ flags are ORed into uFlags for SHGetFileInfo; SHGFI_LARGEICON (0) and
        /// SHGFI_SMALLICON (1) pick the size alongside SHGFI_ICON.
        /// </summary>
        public const uint SHGFI_ICON = 0x100;
        public const uint SHGFI_DISPLAYNAME = 0x200;
        public const uint SHGFI_TYPENAME = 0x400;
        public const uint SHGFI_ATTRIBUTES = 0x800;
        public const uint SHGFI_ICONLOCATION = 0x1000;
        public const uint SHGFI_EXETYPE = 0x2000;
        public const uint SHGFI_SYSICONINDEX = 0x4000;
        public const uint SHGFI_LINKOVERLAY = 0x8000;
        public const uint SHGFI_SELECTED = 0x10000;
        public const uint SHGFI_ATTR_SPECIFIED = 0x20000;
        public const uint SHGFI_LARGEICON = 0x0;
        public const uint SHGFI_SMALLICON = 0x1;
        public const uint SHGFI_OPENICON = 0x2;
        public const uint SHGFI_SHELLICONSIZE = 0x4;
        public const uint SHGFI_PIDL = 0x8;
        public const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        public const uint SHGFI_ADDOVERLAYS = 0x20;
        public const uint SHGFI_OVERLAYINDEX = 0x40;

        public const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        public const IconSize IconTypeLarge = IconSize.Large;
        public const IconSize IconTypeSmall = IconSize.Small;

        /// <summary>
        /// wFunc values that choose which operation SHFileOperation performs.
        /// </summary>
        public const uint FO_MOVE      =       0x0001;
        public const uint FO_COPY      =       0x0002;
        public const uint FO_DELETE    =       0x0003;
        public const uint FO_RENAME    =       0x0004;

        /// <summary>
        /// FOF_ bit flags for fFlags; fFlags is a ushort, so each value is cast down when it is
        /// assigned.
        /// </summary>
        public const uint FOF_MULTIDESTFILES         =   0x0001;
        public const uint FOF_CONFIRMMOUSE           =   0x0002;
        public const uint FOF_SILENT                 =   0x0004;
        public const uint FOF_RENAMEONCOLLISION      =   0x0008;
        public const uint FOF_NOCONFIRMATION         =   0x0010;
        public const uint FOF_WANTMAPPINGHANDLE      =   0X0020;
        public const uint FOF_ALLOWUNDO              =   0x0040;
        public const uint FOF_FILESONLY              =   0x0080;
        public const uint FOF_SIMPLEPROGRESS         =   0x0100;
        public const uint FOF_NOCONFIRMMKDIR         =   0x0200;
        public const uint FOF_NOERRORUI     	     =   0x0400;
        public const uint FOF_NOCOPYSECURITYATTRIBS  =   0x0800;
        public const uint FOF_NORECURSION            =   0x1000;
        public const uint FOF_NO_CONNECTED_ELEMENTS  =   0x2000;
        public const uint FOF_WANTNUKEWARNING        =   0x4000;
        public const uint FOF_NORECURSEREPARSE       =   0x8000;

        /// <summary>
        /// Fills psfi with data about pszPath; dwFileAttributes is consulted only when uFlags
        /// includes SHGFI_USEFILEATTRIBUTES.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);
		
		/// <summary>
		/// A return of 0 means success, and the wrappers below treat any other value as failure.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "SHFileOperation")]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);
        
        /// <summary>
        /// Out-buffer of SHGetFileInfo; this code reads only hIcon from it.
        /// </summary>
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// ByValTStr embeds a fixed-size character buffer in the struct rather than a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NAMESIZE)]
            public string szTypeName;
        };

        /// <summary>
        /// pFrom and pTo are raw pointers rather than strings, so lists with embedded nulls can be
        /// passed unchanged.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public IntPtr pFrom;
            public IntPtr pTo;
            public ushort fFlags;
            /// <summary>
            /// The shell sets this to nonzero when the user cancels, and the wrappers check it
            /// after the call.
            /// </summary>
            public int fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        /// <summary>
        /// Copies every path in strFiles into strDestination; for example, {"C:\a.txt","C:\b.txt"}
        /// becomes "C:\a.txt\0C:\b.txt\0\0" before the call.
        /// </summary>
        public static bool CopyFiles(IntPtr hOwnerWnd, string[] strFiles, string strDestination)
        {
            // Configure the file operation structure
            SHFILEOPSTRUCT fileOpInfo = new SHFILEOPSTRUCT();
            fileOpInfo.hwnd = hOwnerWnd;
            fileOpInfo.wFunc = FO_COPY;
            string strFrom = StringArrayToMultiString(strFiles);
            // The destination list also needs the double-null end; with a single folder, that is
            // the path followed by "\0\0".
            string strTo = strDestination + "\0\0";
            // The strings are allocated with the ANSI encoder and freed after the call.
            fileOpInfo.pFrom = MultiStringToHGlobalAnsi(strFrom);
            fileOpInfo.pTo = Marshal.StringToHGlobalAnsi(strTo);
            fileOpInfo.lpszProgressTitle = "Copying Files...";
            // FOF_NOCONFIRMMKDIR lets the shell create a missing destination folder without asking
            // the user.
            fileOpInfo.fFlags = (ushort)FOF_NOCONFIRMMKDIR;
            fileOpInfo.fAnyOperationsAborted = 0;
            fileOpInfo.hNameMappings = IntPtr.Zero;

            // Call the actual copy operation
            int returnVal = SHFileOperation(ref fileOpInfo);
            // The buffers are freed only after SHFileOperation returns, since the shell reads them
            // during the call, and they are freed before the result is tested so both outcomes
            // release them.
            Marshal.FreeHGlobal(fileOpInfo.pFrom);
            Marshal.FreeHGlobal(fileOpInfo.pTo);

            if (returnVal != 0 || fileOpInfo.fAnyOperationsAborted != 0)
                return false;
            
            return true;
        }

        /// <summary>
        /// Same steps as CopyFiles, but with FO_MOVE, so the sources are removed once they are in
        /// strDestination.
        /// </summary>
        public static bool MoveFiles(IntPtr hOwnerWnd, string[] strFiles, string strDestination)
        {
            // Configure the file operation structure
            SHFILEOPSTRUCT fileOpInfo = new SHFILEOPSTRUCT();
            fileOpInfo.hwnd = hOwnerWnd;
            fileOpInfo.wFunc = FO_MOVE;
            string strFrom = StringArrayToMultiString(strFiles);
            string strTo = strDestination + "\0\0";
            fileOpInfo.pFrom = MultiStringToHGlobalAnsi(strFrom);
            fileOpInfo.pTo = Marshal.StringToHGlobalAnsi(strTo);
            fileOpInfo.lpszProgressTitle = "Moving Files...";
            fileOpInfo.fFlags = (ushort)FOF_NOCONFIRMMKDIR;
            fileOpInfo.fAnyOperationsAborted = 0;
            fileOpInfo.hNameMappings = IntPtr.Zero;

            // Call the actual move operation
            int returnVal = SHFileOperation(ref fileOpInfo);
            Marshal.FreeHGlobal(fileOpInfo.pFrom);
            Marshal.FreeHGlobal(fileOpInfo.pTo);

            if (returnVal != 0 || fileOpInfo.fAnyOperationsAborted != 0)
                return false;
            
            return true;
        }

        /// <summary>
        /// pTo is not used for a delete; an empty string is allocated anyway so the pointer can be
        /// freed the same way as in the other wrappers.
        /// </summary>
        public static bool DeleteFiles(IntPtr hOwnerWnd, string[] strFiles)
        {
            // Configure the file operation structure
            SHFILEOPSTRUCT fileOpInfo = new SHFILEOPSTRUCT();
            fileOpInfo.hwnd = hOwnerWnd;
            fileOpInfo.wFunc = FO_DELETE;
            string strFrom = StringArrayToMultiString(strFiles);
            fileOpInfo.pFrom = MultiStringToHGlobalAnsi(strFrom);
            fileOpInfo.pTo = Marshal.StringToHGlobalAnsi("");
            fileOpInfo.lpszProgressTitle = "Deleting Files...";
            fileOpInfo.fAnyOperationsAborted = 0;
            fileOpInfo.hNameMappings = IntPtr.Zero;
            // FOF_ALLOWUNDO sends deleted files to the Recycle Bin where the shell can, instead of
            // removing them outright.
            fileOpInfo.fFlags = (ushort)FOF_ALLOWUNDO;

            // Call the actual delete operation
            int returnVal = SHFileOperation(ref fileOpInfo);
            Marshal.FreeHGlobal(fileOpInfo.pFrom);
            Marshal.FreeHGlobal(fileOpInfo.pTo);

            if (returnVal != 0 || fileOpInfo.fAnyOperationsAborted != 0)
                return false;
            
            return true;
        }
        
        /// <summary>
        /// An existing file gets its own icon, so a program or a shortcut shows its own. For a
        /// missing path, SHGFI_USEFILEATTRIBUTES with FILE_ATTRIBUTE_NORMAL makes the shell pick
        /// the icon from the name and attributes given here, so it still gets an icon.
        /// </summary>
        public static Icon ExtractIcon(string strFileName, IconSize iSize)
        {
            Icon newIcon;
            SHFILEINFO fileInfo = new SHFILEINFO();
            // cbFileInfo tells the shell how large the buffer behind psfi is.
            uint fileInfoSize = (uint)Marshal.SizeOf(fileInfo);
            uint fFlags;
            if (iSize == IconSize.Large)
                fFlags = SHGFI_ICON | SHGFI_LARGEICON;
            else
                fFlags = SHGFI_ICON | SHGFI_SMALLICON;
            // File.Exists returns false for directories as well, so a folder path also goes
            // through the attribute route with FILE_ATTRIBUTE_NORMAL.
            if (!File.Exists(strFileName))
                fFlags |= SHGFI_USEFILEATTRIBUTES;
            SHGetFileInfo(strFileName, FILE_ATTRIBUTE_NORMAL, ref fileInfo, fileInfoSize, fFlags);

            try
            {
                // If the shell returns no icon, hIcon stays zero, FromHandle throws
                // ArgumentException, and the caller receives null.
                newIcon = Icon.FromHandle(fileInfo.hIcon);
            }
            catch (ArgumentException)
            {
                newIcon = null;
            }

            return newIcon;
        }

        /// <summary>
        /// A null array gives "" with no terminator at all, while an empty array gives a single
        /// "\0".
        /// </summary>
        private static string StringArrayToMultiString(string[] stringArray)
        {
            string multiString = "";

            if (stringArray == null)
                return "";

            for (int i = 0; i < stringArray.Length; i++)
                multiString += stringArray[i] + '\0';

            multiString += '\0';

            return multiString;
        }
        
        /// <summary>
        /// Copies a multi-string into unmanaged memory as ANSI bytes, its inner nulls included:
        /// under Mono, Marshal.StringToHGlobalAnsi stops at the first null.
        /// </summary>
        private static IntPtr MultiStringToHGlobalAnsi(string multiString)
        {
            // Encoding.Default is the system ANSI code page on .NET Framework; the buffer is sized
            // to the exact byte count and ends with the string's own trailing nulls.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(multiString);
            IntPtr pMultiString = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, pMultiString, bytes.Length);
            return pMultiString;
        }

        /// <summary>
        /// Builds one destination per source by concatenating strDestination with the file name,
        /// e.g. "D:\out\" + "a.txt"; strDestination is used as given, so it must already end with a
        /// separator.
        /// </summary>
        private static string DestinationToMultiString(string[] strFiles, string strDestination)
        {
            string multiString = "";

            if (strFiles == null)
                return "";

            for (int i = 0; i < strFiles.Length; i++)
            {
                multiString += strDestination + Path.GetFileName(strFiles[i]) + '\0';
            }

            multiString += '\0';

            return multiString;
        }
    }
}
