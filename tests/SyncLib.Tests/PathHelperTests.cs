using System.IO;
using SyncLib.Utilities;
using Xunit;

namespace SyncLib.Tests
{
    public class PathHelperTests
    {
        /// <summary>
        /// joined with the platform separator, so the expected values hold on Windows and Unix
        /// alike
        /// </summary>
        internal static string Rel(params string[] pParts) => string.Join(Path.DirectorySeparatorChar, pParts);

        /// <summary>
        /// either separator, doubled separators and a leading or trailing separator all come out as
        /// the same path
        /// </summary>
        [Theory]
        [InlineData(@"dir\sub\file.txt")]
        [InlineData("dir/sub/file.txt")]
        [InlineData(@"/dir//sub\file.txt/")]
        [InlineData(@"\dir\sub\file.txt\")]
        public void RelativePathsHaveOneCanonicalForm(string pPath)
        {
            Assert.Equal(Rel("dir", "sub", "file.txt"), PathHelper.NormalizeRelativePath(pPath));
        }

        [Theory]
        [InlineData("")]
        [InlineData("/")]
        [InlineData(@"\")]
        [InlineData(null)]
        public void TheRootIsEmpty(string pPath)
        {
            Assert.Equal("", PathHelper.NormalizeRelativePath(pPath));
        }

        [Fact]
        public void AbsolutePathsKeepTheirLeadingSeparator()
        {
            string root = Path.DirectorySeparatorChar.ToString();
            Assert.Equal(root + Rel("data", "ws"), PathHelper.NormalizeAbsolutePath(@"/data\ws" + Path.DirectorySeparatorChar));
            Assert.Equal(root, PathHelper.NormalizeAbsolutePath("/"));
            // with no leading separator the path stays relative
            Assert.Equal(Rel("dir", "sub"), PathHelper.NormalizeAbsolutePath(@"dir\sub"));
        }

        [Fact]
        public void ParentOfARelativePath()
        {
            Assert.Equal(Rel("a", "b"), PathHelper.GetParent(@"a\b/c"));
            // a top-level name has the root, "", as its parent, and so has the root itself
            Assert.Equal("", PathHelper.GetParent("c"));
            Assert.Equal("", PathHelper.GetParent(""));
        }
    }
}
