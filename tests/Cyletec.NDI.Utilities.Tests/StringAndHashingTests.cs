/*
 * Pins down the edge behaviour of the path, string-parsing and hashing helpers by checking fixed
 * inputs against expected outputs. Only the IsSubPathOf test touches the file system: it builds
 * real folders under a unique temp root and deletes them in finally. The other tests are pure
 * calls on literals.
 */
using System;
using System.IO;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using Xunit;

namespace Cyletec.NDI.Utilities.Tests
{
    public class StringAndHashingTests
    {
        [Fact]
        public void IsSubPathOf_ComparesWholeFolderNamesIgnoringCase()
        {
            // The GUID keeps runs from colliding, and the folders A and AB share a text prefix so
            // the test can tell whole-folder matching from plain string prefixes.
            string root = Path.Combine(Path.GetTempPath(), "ndi-env-" + Guid.NewGuid().ToString("N"));
            string a = Directory.CreateDirectory(Path.Combine(root, "A")).FullName;
            string tools = Directory.CreateDirectory(Path.Combine(a, "tools")).FullName;
            string ab = Directory.CreateDirectory(Path.Combine(root, "AB")).FullName;
            try
            {
                Assert.True(tools.IsSubPathOf(a));
                // Upper-casing the parent and adding a trailing separator must not change the
                // answer.
                Assert.True(tools.IsSubPathOf(a.ToUpperInvariant() + Path.DirectorySeparatorChar));
                Assert.True(a.IsSubPathOf(a));
                // AB begins with the text of A but is a sibling folder, so it is not inside A; a
                // parent is never inside its child either.
                Assert.False(ab.IsSubPathOf(a));
                Assert.False(root.IsSubPathOf(a));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void WithEnding_AndRight_AddOnlyWhatIsMissing()
        {
            Assert.Equal(@"C:\dir\", @"C:\dir".WithEnding(@"\"));
            Assert.Equal(@"C:\dir\", @"C:\dir\".WithEnding(@"\"));
            // Only the missing part of the ending is added: "ab" already ends with the "b" of
            // "bc", so just "c" is appended.
            Assert.Equal("abc", "ab".WithEnding("bc"));
            // A null string yields the ending by itself.
            Assert.Equal("x", ((string)null).WithEnding("x"));
            // Right returns at most n characters: asking for 10 from a 3-character string returns
            // it whole, while a negative count throws.
            Assert.Equal("abc", "abc".Right(10));
            Assert.Equal("bc", "abc".Right(2));
            Assert.Throws<ArgumentOutOfRangeException>(() => "abc".Right(-1));
        }

        [Fact]
        public void TrimTrailingDirectorySeparator_KeepsShortRoots()
        {
            char s = Path.DirectorySeparatorChar;
            // Every trailing separator is removed, not just one, but a drive root keeps its
            // separator.
            Assert.Equal("envs" + s + "a", ("envs" + s + "a" + s + s).TrimTrailingDirectorySeparator());
            Assert.Equal("C:" + s, ("C:" + s).TrimTrailingDirectorySeparator());
            Assert.Equal("ab", ("a" + s + "b").ToSafeFileName());
        }

        [Fact]
        public void ValueParsing_FollowsItsEdgeRules()
        {
            Assert.False(((string)null).AsBool());
            Assert.False("No".AsBool());
            Assert.False("0".AsBool());
            Assert.True("off".AsBool());
            // Each pair of hex digits, in either case, becomes one byte: "0a" gives 0x0A and "FF"
            // gives 0xFF.
            Assert.Equal(new byte[] { 0x0A, 0xFF }, "0aFF".AsBytes());
            Assert.Equal(42, "42".AsNullableInt());
            // A number beyond int's range gives null rather than throwing, just as non-numeric
            // text does.
            Assert.Null("99999999999".AsNullableInt());
            Assert.Null("x".AsNullableInt());
            // Only leading digits and the space after them are dropped; digits later in the text
            // stay.
            Assert.Equal("Setup Tool", "12 Setup Tool".RemoveLeadingNumbers());
            Assert.Equal("Tool 12", "Tool 12".RemoveLeadingNumbers());
            Assert.Equal(string.Empty, ((string)null).RemoveLeadingNumbers());
            // An empty suffix matches any string, so this holds whatever the default comparison
            // does with ".ZARF".
            Assert.True("a.zarf".EndsWithAny(new[] { ".ZARF", "" }));
            Assert.False("a.zarf".EndsWithAny(new[] { ".ZARF" }, StringComparison.Ordinal));
            Assert.True("a.zarf".EndsWithAny(new[] { ".ZARF" }, StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void Hashing_GivesTheFnvValuesOfKnownInput()
        {
            // The expected numbers are fixed outputs, so any change to how FNVHash mixes its
            // inputs shows up here.
            Assert.Equal(276207160, Hashing.FNVHash(1, 2));
            Assert.Equal(-84696352, Hashing.FNVHash(-1));
            Assert.Equal(-2128831035, Hashing.FNVHashList(new int[0]));
            // The list form over {1, 2} equals the two-argument form, so both mix the same values
            // in the same order.
            Assert.Equal(Hashing.FNVHash(1, 2), Hashing.FNVHashList(new[] { 1, 2 }));
            // A null list gives 0, which differs from the value of an empty list.
            Assert.Equal(0, Hashing.FNVHashList<int>(null));
            Assert.True(((object)null).EqualsNullable(null));
            Assert.False("a".EqualsNullable(null));
        }
    }
}
