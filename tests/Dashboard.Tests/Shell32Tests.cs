/*
 * Each test gets a fresh shell32 folder in HOME holding a.txt and b.txt, since xUnit builds a new
 * instance per test. The tests cover icon sizes, copying and moving into a folder that does not
 * yet exist, deleting to the trash, and a failing copy.
 */
using System;
using System.Drawing;
using System.IO;
using QuaviLor.Classes;
using Xunit;

namespace QuaviLor.Tests
{
    /// <summary>
    /// Shell32's calls through the shell32.dll stand-in, in a folder of the test HOME.
    /// </summary>
    public class Shell32Tests
    {
        private readonly string strFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/shell32";
        private readonly string strFileA;
        private readonly string strFileB;

        public Shell32Tests()
        {
            if (Directory.Exists(strFolder))
                Directory.Delete(strFolder, true);
            Directory.CreateDirectory(strFolder);
            strFileA = strFolder + "/a.txt";
            strFileB = strFolder + "/b.txt";
            File.WriteAllText(strFileA, "a");
            File.WriteAllText(strFileB, "b");
        }

        [Fact]
        public void ExtractIconGivesSmallAndLargeIconsAProgramItsOwnAndAMissingPathOne()
        {
            // Small gives 16 pixels and Large gives 32, and a path that does not exist still
            // yields an icon instead of failing.
            Assert.Equal(16, Shell32.ExtractIcon(strFileA, IconSize.Small).Width);
            Assert.Equal(32, Shell32.ExtractIcon(strFileA, IconSize.Large).Height);
            Assert.Equal(16, Shell32.ExtractIcon(strFolder + "/missing.exe", IconSize.Small).Width);

            // /bin/sh exists as a program while shell32/sh does not, so comparing one pixel, at
            // (8,2), shows that a program gets an icon other than the missing-path one.
            Bitmap program = Shell32.ExtractIcon("/bin/sh", IconSize.Small).ToBitmap();
            Bitmap missing = Shell32.ExtractIcon(strFolder + "/sh", IconSize.Small).ToBitmap();

            Assert.NotEqual(missing.GetPixel(8, 2), program.GetPixel(8, 2));
        }

        [Fact]
        public void CopyFilesCopiesIntoANewFolder()
        {
            // The target folder does not exist yet, so a true result here also covers creating it.
            Assert.True(Shell32.CopyFiles(IntPtr.Zero, new[] { strFileA, strFileB }, strFolder + "/to"));

            Assert.Equal("a", File.ReadAllText(strFolder + "/to/a.txt"));
            Assert.Equal("b", File.ReadAllText(strFolder + "/to/b.txt"));
            // The source still exists after the copy, which separates copying from the move tested
            // next.
            Assert.True(File.Exists(strFileA));
        }

        [Fact]
        public void MoveFilesMovesIntoTheFolder()
        {
            Assert.True(Shell32.MoveFiles(IntPtr.Zero, new[] { strFileA, strFileB }, strFolder + "/to"));

            Assert.Equal("a", File.ReadAllText(strFolder + "/to/a.txt"));
            Assert.Equal("b", File.ReadAllText(strFolder + "/to/b.txt"));
            Assert.False(File.Exists(strFileA) || File.Exists(strFileB));
        }

        [Fact]
        public void DeleteFilesSendsThemToTheTrash()
        {
            // This is the files folder of the freedesktop trash under HOME, where deleted files
            // are expected to land.
            string strTrash = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/.local/share/Trash/files";

            Assert.True(Shell32.DeleteFiles(IntPtr.Zero, new[] { strFileA, strFileB }));

            Assert.False(File.Exists(strFileA) || File.Exists(strFileB));
            Assert.Equal("a", File.ReadAllText(strTrash + "/a.txt"));
            Assert.Equal("b", File.ReadAllText(strTrash + "/b.txt"));
        }

        [Fact]
        public void CopyFilesOfAMissingSourceFails()
        {
            // A missing source yields false rather than an exception.
            Assert.False(Shell32.CopyFiles(IntPtr.Zero, new[] { strFolder + "/missing.txt" }, strFolder + "/to"));
        }
    }
}
