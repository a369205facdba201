/*
 * Describes a tree of error nodes: each has a kind, name and parent, its own problems and worst
 * failure, children reached by name or by position, and a separate worst failure for those
 * children.
 */
using System.Collections.Generic;
using System.IO;

namespace Cyletec.Zarf.v1
{
    public interface IErrorNode
    {
        Zarf1NodeKind NodeKind { get; }
        string NodeName { get; }
        IErrorNode Parent { get; }

        ImpedimentKind WorstFailureAtThisLevel { get; }

        IReadOnlyList<Problem> ProblemsAtThisLevel { get; }

        IReadOnlyDictionary<string, IErrorNode> NamedChildren { get; }

        IReadOnlyList<IErrorNode> AnonymousChildren { get; }

        ImpedimentKind WorstFailureInChildren { get; }

        IEnumerable<string> ErrorMessages { get; }

        void Log(TextWriter tw);
    }

    public enum Zarf1NodeKind
    {
        UnknownFile,
        MegaZarf,
        Zarf,
        FileInZarf,
        JsonPath,
        EntryInCollection
    }

    /// <summary>
    /// Named flags use only the top byte; the two aliases below share values, so HasFlag cannot
    /// tell them from the violations they equal.
    /// </summary>
    [System.Flags]
    public enum ImpedimentKind : uint
    {
        None = 0,
        _reserved1 = 0x0100_0000,
        _reserved2 = 0x0200_0000,
        _reserved3 = 0x0400_0000,
        _reserved4 = 0x0800_0000,
        RecoverableViolation = 0x1000_0000,
        UnrecoverableViolation = 0x2000_0000,
        CurrentComponentProblem = 0x4000_0000,
        /// <summary>
        /// 0x8000_0000 exceeds the int maximum, which is why the enum is backed by uint.
        /// </summary>
        MultipleComponentProblem = 0x8000_0000,
        // Names Series1Zarf tests: a structural problem fails every load, a content problem only a thorough one.
        StructuralInvalidationIssue = UnrecoverableViolation,
        ContentViolation = RecoverableViolation
    }
}
