/*
 * Checks the path-keyed string store and its folder operations. Each test builds the same small
 * tree through Sample, drives StringStoreOps against it and reads the results back through Load,
 * Exists and List. Paths are slash-separated below the RingCreator root.
 */
using System.Linq;
using Assets.Scripts.Scenes.SelleRix;
using Xunit;

namespace SelleRix.Tests
{
    public class StringStoreTests
    {
        private static StringStore Sample()
        {
            var s = new StringStore();
            // EnsureProtectedRoot reports whether it created the root: true on a fresh store and
            // false on the second call, so a repeated call changes nothing.
            Assert.True(StringStoreOps.EnsureProtectedRoot(s));
            Assert.False(StringStoreOps.EnsureProtectedRoot(s));
            // Saving below a folder that does not exist yet creates the parent a as a folder.
            s.Save("RingCreator/a/g1", "one");
            s.Save("RingCreator/b", "two");
            return s;
        }

        [Fact]
        public void SaveCreatesParentsAndListGivesFoldersFirst()
        {
            var s = Sample();
            Assert.True(StringStoreOps.IsFolder(s, "RingCreator/a"));
            Assert.Equal("one", s.Load("RingCreator/a/g1"));
            Assert.Null(s.Load("RingCreator/none"));
            // Folders are listed before files; a trailing slash marks folders here, giving a/ then
            // b.
            var names = StringStoreOps.List(s, "RingCreator").Select(n => n.Name + (n.IsFolder ? "/" : "")).ToArray();
            Assert.Equal(new[] { "a/", "b" }, names);
            // Listing a file path rather than a folder gives null, not an empty list.
            Assert.Null(StringStoreOps.List(s, "RingCreator/b"));
        }

        [Fact]
        public void RenameMoveAndDeleteCarryFolderContents()
        {
            var s = Sample();
            Assert.True(StringStoreOps.Rename(s, "RingCreator/a", "c"));
            Assert.Equal("one", s.Load("RingCreator/c/g1"));
            // Renaming b to c fails because c already exists after the first rename.
            Assert.False(StringStoreOps.Rename(s, "RingCreator/b", "c"));
            Assert.False(StringStoreOps.Move(s, "RingCreator/c", "RingCreator/c"));
            // The file keeps its name inside the target folder and ends up at RingCreator/c/b.
            Assert.True(StringStoreOps.Move(s, "RingCreator/b", "RingCreator/c"));
            Assert.Equal("two", s.Load("RingCreator/c/b"));
            Assert.True(StringStoreOps.Delete(s, "RingCreator/c"));
            Assert.False(StringStoreOps.Exists(s, "RingCreator/c/g1"));
            // A second delete of the same path returns false because nothing is left there.
            Assert.False(StringStoreOps.Delete(s, "RingCreator/c"));
        }

        [Fact]
        public void RootIsProtectedAndImportFolderLiesBelowIt()
        {
            Assert.True(StringStoreOps.IsProtectedRoot("RingCreator"));
            Assert.False(StringStoreOps.IsProtectedRoot("RingCreator/a"));
            Assert.StartsWith("RingCreator/", StringStoreOps.GetImportFolderPath());
            var s = Sample();
            // A folder cannot be created below b, which is a file; this throws instead of
            // returning false.
            Assert.Throws<System.InvalidOperationException>(() => StringStoreOps.CreateFolder(s, "RingCreator/b/x"));
        }
    }
}
