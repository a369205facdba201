// Added: the semantic version that 012/016 (Family, ReleaseExtensions, LocalManifestGenerator) and
// 024 (LocalizedValidator) use, backed by the Semver package.
using System;
using System.Collections.Generic;
using Semver;

namespace Cyletec.NDI.Utilities.SemVer
{
    /// <summary>A SemVer 2.0 version ("2.3.1", "3.0.0-rc1+build5").</summary>
    public class Version
    {
        internal Version(SemVersion value)
        {
            Value = value;
        }

        internal SemVersion Value { get; }

        /// <exception cref="UnexpectedCharacterException">The text is not a SemVer 2.0 version.</exception>
        public static Version Parse(string input)
        {
            if (!TryParse(input, out Version version))
            {
                throw new UnexpectedCharacterException(input);
            }
            return version;
        }

        /// <summary>False, with a null version, for null or text that is not a SemVer 2.0 version.</summary>
        public static bool TryParse(string input, out Version version)
        {
            version = SemVersion.TryParse(input, SemVersionStyles.Strict, out SemVersion value) ? new Version(value) : null;
            return version != null;
        }

        public int GetMajorVersion() => (int)Value.Major;

        public int GetMinorVersion() => (int)Value.Minor;

        /// <summary>The pre-release part ("rc1" of "2.0.0-rc1"); empty when there is none.</summary>
        public string GetPreReleaseVersion() => Value.Prerelease;

        /// <summary>By SemVer precedence: build metadata is ignored, a pre-release is lower than its release.</summary>
        public bool GreaterThan(Version other) => SemVersion.ComparePrecedence(Value, other.Value) > 0;

        /// <summary>Whether this version lies in the range expression (npm syntax: "1.2.3", "&gt;=1.2 &lt;2", "^1.2", "1.x || 2.x").</summary>
        /// <exception cref="UnexpectedCharacterException">The range does not parse.</exception>
        public bool Satisfies(string range, VersionCompareOptions options)
        {
            return new Expressions.ExpressionParser().Parse(range).Interpret(this, options);
        }
    }

    /// <summary>How versions are compared against a range.</summary>
    public class VersionCompareOptions
    {
        internal VersionCompareOptions(bool excludePreRelease)
        {
            ExcludePreRelease = excludePreRelease;
        }

        /// <summary>
        /// When set, a pre-release tag does not keep a version out of a range: it matches when it lies in
        /// the range by precedence ("3.0.0-1" in "3.0.0-1"), or when its release part does ("1.2.0-rc1" in "&gt;=1.2.0").
        /// </summary>
        public bool ExcludePreRelease { get; }
    }

    public class VersionCompareOptionsBuilder
    {
        private readonly bool excludePreRelease;

        private VersionCompareOptionsBuilder(bool excludePreRelease)
        {
            this.excludePreRelease = excludePreRelease;
        }

        public static VersionCompareOptionsBuilder ExcludePreReleaseMetadataBuilder => new VersionCompareOptionsBuilder(true);

        public VersionCompareOptions Build() => new VersionCompareOptions(excludePreRelease);
    }

    /// <summary>Orders version strings by SemVer precedence; text that does not parse sorts below any version, by ordinal order.</summary>
    public class VersionComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            bool hasX = Version.TryParse(x, out Version vx);
            bool hasY = Version.TryParse(y, out Version vy);
            if (hasX && hasY)
            {
                return SemVersion.ComparePrecedence(vx.Value, vy.Value);
            }
            return hasX == hasY ? string.CompareOrdinal(x, y) : (hasX ? 1 : -1);
        }
    }

    /// <summary>Thrown when a version or range text does not parse.</summary>
    public class UnexpectedCharacterException : FormatException
    {
        public UnexpectedCharacterException(string input)
            : base($"'{input}' is not a valid semantic version or version range.")
        {
        }
    }
}

namespace Cyletec.NDI.Utilities.SemVer.Expressions
{
    /// <summary>Parses version range expressions in npm syntax.</summary>
    public class ExpressionParser : IParser<IExpression>
    {
        /// <exception cref="UnexpectedCharacterException">The range does not parse.</exception>
        public IExpression Parse(string input)
        {
            if (!TryParse(input, out IExpression expression))
            {
                throw new UnexpectedCharacterException(input);
            }
            return expression;
        }

        public bool TryParse(string input, out IExpression expression)
        {
            expression = input != null && SemVersionRange.TryParseNpm(input, out SemVersionRange range)
                ? new RangeExpression(range, SemVersionRange.ParseNpm(input, includeAllPrerelease: true))
                : null;
            return expression != null;
        }

        private class RangeExpression : IExpression
        {
            private readonly SemVersionRange range;
            private readonly SemVersionRange anyPrerelease;

            public RangeExpression(SemVersionRange range, SemVersionRange anyPrerelease)
            {
                this.range = range;
                this.anyPrerelease = anyPrerelease;
            }

            public bool Interpret(Version version) => range.Contains(version.Value);

            public bool Interpret(Version version, VersionCompareOptions options)
            {
                return options != null && options.ExcludePreRelease
                    ? anyPrerelease.Contains(version.Value) || range.Contains(version.Value.WithoutPrereleaseOrMetadata())
                    : Interpret(version);
            }
        }
    }
}

namespace Cyletec.NDI.Utilities.SemVer.Utilities
{
    /// <summary>The non-generic base that IElementType&lt;T&gt; extends.</summary>
    public interface IElementType
    {
    }
}
