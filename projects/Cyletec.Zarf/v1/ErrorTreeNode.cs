/*
 * Builds a tree of error nodes that mirrors an archive's structure, with each problem attached to
 * the node where it was found, and summarizes how severe the problems are at each level and below
 * it. Nodes are created through AddChild, which links each child to its parent, files it as named
 * (keyed by name) or anonymous, and builds a readable full path from the parent's path. AddProblem
 * records a problem and marks this node's own severity cache stale, and also the child-severity
 * cache of every ancestor. The two Worst properties then recompute lazily, by OR-ing flags, only
 * when read after a change. Reporting (ToString, Log, ErrorMessages) walks the tree depth-first
 * and skips any subtree whose combined severity is None.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cyletec.Zarf.v1.Resources;

namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// Tree structure in which <see cref="ErrorTreeNode"/>s represent the structure of an archive with errors and whose leaves contain the error messages.
    /// </summary>
    public class ErrorTreeNode : IErrorNode
    {
        // Cache these values for quicker operation checking.
        private ImpedimentKind m_myCachedImpediment = ImpedimentKind._reserved1; // initialize as "I'm stale"
        /// <summary>
        /// Both caches hold an OR of impediment flags. The _reserved1 bit is borrowed as a
        /// staleness marker, so a new node computes its values on first read, and a recompute
        /// overwrites the field, which clears the marker.
        /// </summary>
        private ImpedimentKind m_cachedSubImpediments = ImpedimentKind._reserved1; // initialize as "I'm stale"
        // fields
        private Zarf1NodeKind m_kind;
        private string m_name;
        private string m_full_path;
        /// <summary>
        /// Problems in the order they were added; the log and the message list keep this order.
        /// </summary>
        private List<Problem> m_issues = new List<Problem>();
        /// <summary>
        /// Named children keyed by name; adding a second child with the same name under one parent
        /// throws from Dictionary.Add.
        /// </summary>
        private Dictionary<string, IErrorNode> m_named_subnodes = new Dictionary<string, IErrorNode>();
        /// <summary>
        /// Children of kind EntryInCollection, which carry no distinguishing name and are kept in
        /// insertion order.
        /// </summary>
        private List<IErrorNode> m_anon_subnodes = new List<IErrorNode>();
        /// <summary>
        /// Null only for a root; staleness notices travel up this link.
        /// </summary>
        private ErrorTreeNode m_parent;

        // If cached values are stale, we want to query the child values to reflect an update.
        private void NotifyThatChildDataIsStale()
        {
            // Only the child-severity cache is invalidated here; this node's own problems did not
            // change, so its own cache stays valid.
            _mark_as_stale(ref m_cachedSubImpediments);
            if(m_parent != null)
            {
                // The recursion runs all the way to the root on every call, so each ancestor
                // recomputes its child summary on its next read.
                m_parent.NotifyThatChildDataIsStale();
            }
        }

        private static bool _impediment_is_stale(ImpedimentKind k)
        {
            const ImpedimentKind stale = ImpedimentKind._reserved1;
            // Tests only the marker bit and ignores any other flags the field holds.
            return (k & stale) == stale;
        }

        private static void _mark_as_stale(ref ImpedimentKind k)
        {
            const ImpedimentKind stale = ImpedimentKind._reserved1;
            // Sets the marker without clearing the other bits; the getters replace the whole value
            // when they recompute.
            k |= stale;
        }

        ///<summary>Collects all the <see cref="Problem"/>s that have occurred on this leaf and all its children.</summary>
        public IEnumerable<string> ErrorMessages
        {
            get
            {
               var rc = new List<string>();
               // The list is filled depth-first: this node's descriptions first, then those of
               // anonymous children, then those of named children.
               AggregateErrorMessages(rc);
               return rc;
            }
        }

        #region Public-by-way-of-interface

        Zarf1NodeKind IErrorNode.NodeKind
        {
            get { return m_kind; }
        }

        string IErrorNode.NodeName
        {
            get { return m_name; }
        }

        IErrorNode IErrorNode.Parent
        {
            get { return m_parent; }
        }

        ImpedimentKind IErrorNode.WorstFailureAtThisLevel
        {
            get
            {
                // Recomputed only on first read or after AddProblem marked this cache stale. For
                // example, two problems flagged UnrecoverableViolation and CurrentComponentProblem
                // combine into one value that carries both bits.
                if(_impediment_is_stale(m_myCachedImpediment))
                {
                    ImpedimentKind accumulated = ImpedimentKind.None;
                    foreach (Problem p in m_issues)
                    {
                        accumulated = accumulated | p.ImpedimentKind;
                    }
                    m_myCachedImpediment = accumulated;
                }
                return m_myCachedImpediment;
            }
        }

        IReadOnlyList<Problem> IErrorNode.ProblemsAtThisLevel
        {
            get
            {
                // The live list is handed out through a read-only interface, so problems added
                // later appear in it.
                return m_issues;
            }
        }

        IReadOnlyDictionary<string, IErrorNode> IErrorNode.NamedChildren
        {
            get { return m_named_subnodes; }
        }

         IReadOnlyList<IErrorNode> IErrorNode.AnonymousChildren
        {
            get { return m_anon_subnodes; }
        }

        ImpedimentKind IErrorNode.WorstFailureInChildren
        {
            get {
                // Each child contributes both its own severity and its descendants' severity, so
                // the result covers the whole subtree. Each child answers from its own cache, so
                // only stale branches are walked again.
                if(_impediment_is_stale(m_cachedSubImpediments))
                {
                    ImpedimentKind accumulated = ImpedimentKind.None;
                    foreach(IErrorNode n in m_named_subnodes.Values)
                    {
                        accumulated |= n.WorstFailureAtThisLevel;
                        accumulated |= n.WorstFailureInChildren;
                    }
                    foreach (IErrorNode n in m_anon_subnodes)
                    {
                        accumulated |= n.WorstFailureAtThisLevel;
                        accumulated |= n.WorstFailureInChildren;
                    }
                    m_cachedSubImpediments = accumulated;
                }
                return m_cachedSubImpediments;
            }
        }

        void IErrorNode.Log(System.IO.TextWriter tw)
        {
            // Log writes the same text that ToString returns.
            _log(tw, 0);
        }
        public override string ToString()
        {
            return GenerateErrorLog();
        }

        private void _log(System.IO.TextWriter tw, int indent)
        {
            tw.Write(GenerateErrorLog());
        }

        private string GenerateErrorLog()
        {
            StringBuilder strBldr = new StringBuilder();
            GenerateErrorLog(strBldr);
            return strBldr.ToString();
        }

        private void GenerateErrorLog(StringBuilder strBldr)
        {
            ErrorTreeNode eNode = this;
            // A node with no severity at its own level or below writes nothing, either for itself
            // or for its subtree.
            bool thisLevelHasSomething = ((IErrorNode)eNode).WorstFailureAtThisLevel > ImpedimentKind.None;
            bool childLevelHasSomething = ((IErrorNode)eNode).WorstFailureInChildren > ImpedimentKind.None;

            bool processHere = thisLevelHasSomething || childLevelHasSomething;
            if (!processHere)
            {
                return;  // Leaf is empty.
            }

            if (thisLevelHasSomething)
            {
                // The header line is the node's full path, for example "pkg.zarf ->
                // manifest.json", followed by its problems.
                strBldr.Append(this.m_full_path + "\n");

                foreach (var issue in this.m_issues)
                {
                    // AdditionalInfo entries print as indented continuation lines under the
                    // problem before them, instead of starting a new "Problem:" block.
                    if (issue.ErrorCode != ErrorCode.AdditionalInfo)
                    {
                        strBldr.Append("|\n");
                        strBldr.Append("|-Problem: " + issue.ErrorCode.ToString() + "\n");
                        strBldr.Append("|    |\n");
                        strBldr.Append("|    |- " + issue.Description + "\n");
                    }
                    else
                    {
                        strBldr.Append("|    |  " + issue.Description + "\n");
                    }
                }
                strBldr.Append("\n");
            }

            if (childLevelHasSomething)
            {
                // Anonymous children print before named ones. The foreach casts each child to
                // ErrorTreeNode, so every child must be of this class.
                foreach(ErrorTreeNode sub in m_anon_subnodes)
                {
                    sub.GenerateErrorLog(strBldr);
                }

                foreach(ErrorTreeNode sub in m_named_subnodes.Values)
                {
                    sub.GenerateErrorLog(strBldr);
                }
            }
        }

        private void AggregateErrorMessages(List<string> messages)
        {
            ErrorTreeNode eNode = this;
            bool thisLevelHasSomething = ((IErrorNode)eNode).WorstFailureAtThisLevel > ImpedimentKind.None;
            bool childLevelHasSomething = ((IErrorNode)eNode).WorstFailureInChildren > ImpedimentKind.None;

            bool processHere = thisLevelHasSomething || childLevelHasSomething;
            if (!processHere)
            {
                return;  // Leaf is empty.
            }

            if (thisLevelHasSomething)
            {
                // Takes every description, AdditionalInfo entries included, without the layout
                // that the log applies.
                messages.AddRange(this.m_issues.Select(p => p.Description));
            }

            if (childLevelHasSomething)
            {
                foreach (ErrorTreeNode sub in m_anon_subnodes)
                {
                    sub.AggregateErrorMessages(messages);
                }

                foreach (ErrorTreeNode sub in m_named_subnodes.Values)
                {
                    sub.AggregateErrorMessages(messages);
                }
            }
        }
        #endregion

        /// <summary>
        /// Create a <see cref="ErrorTreeNode"/>. Default constructor to permit deserialization, but should probably not be constructed outside of assembly.
        /// </summary>
        public ErrorTreeNode()
        {
            // EntryInCollection is not a file kind, so _override_kind throws on a node built by
            // this constructor.
            m_kind = Zarf1NodeKind.EntryInCollection; // Even for deserialization, this value will probably be overridden.
        }

        internal ErrorTreeNode(Zarf1NodeKind kind, string path_to_file)
        {
            m_kind = kind;
            // The name is the last path segment, while the full path keeps the whole argument and
            // becomes the prefix of every descendant's path.
            m_name = System.IO.Path.GetFileName(path_to_file);
            m_full_path = path_to_file;
        }

        /// <summary>Construct an anonymous leaf.</summary>
        private ErrorTreeNode(ErrorTreeNode parent)
        {
            m_kind = Zarf1NodeKind.EntryInCollection;
            m_name = "(entry)";
            // Every anonymous entry gets the same name and suffix, so siblings share one full
            // path, for example "a.json - (entry)".
            m_full_path = parent.FullPath + " - " + "(entry)";
            m_parent = parent;
            // Adding itself to the parent's list is what links the node into the tree. A new child
            // has no problems yet, so the parent's caches need no update here.
            parent.m_anon_subnodes.Add(this);
        }

        /// <summary>Construct a named leaf.</summary>
        private ErrorTreeNode(Zarf1NodeKind kind, string name, ErrorTreeNode parent)
        {
            m_kind = kind;
            m_name = name;
            string join = ".";
            var parentKind = parent.m_kind;
            // The separator depends on how the kinds relate. A child of the same kind as its
            // parent joins with "."; under a parent of kind EntryInCollection it joins with " : ";
            // under any other parent with " -> ". For example, a Zarf parent "pkg.zarf" with a
            // child "manifest.json" of another kind gives "pkg.zarf -> manifest.json".
            if(kind != parentKind)
            {
                if(parentKind == Zarf1NodeKind.EntryInCollection)
                {
                    join = " : ";
                }
                else // all other collections have multiple named subfiles, so "->"
                {
                    join = " -> ";
                }
            }
            m_full_path = parent.m_full_path + join + name;
            m_parent = parent;
            // Throws if the parent already has a named child with this name.
            parent.m_named_subnodes.Add(name, this);
        }

        ///<summary>Retrieve a hierarchical representation of the path from <see cref="ZarfTree"/> to this leaf.</summary>
        internal string FullPath
        {
            get { return m_full_path; }
        }

        ///<summary>Append <see cref="Problem"/> to this leaf.</summary>
        internal void AddProblem(Problem issue)
        {
            m_issues.Add(issue);
            // Marking the cache instead of recomputing it keeps AddProblem cheap; the cost moves
            // to the next read of WorstFailureAtThisLevel.
            _mark_as_stale(ref m_myCachedImpediment);
            if(m_parent != null)
            {
                m_parent.NotifyThatChildDataIsStale();
            }
        }

        ///<summary>Create a subleaf of this leaf.</summary>
        internal ErrorTreeNode AddChild(Zarf1NodeKind kind, string name)
        {
            // Add a child to this node's subnode collection, return what was created.
            if (kind == Zarf1NodeKind.EntryInCollection)
            {
                // For EntryInCollection the name argument is ignored and an anonymous child is
                // created.
                return new ErrorTreeNode(this);
            }
            else
            {
                return new ErrorTreeNode(kind, name, this);
            }
        }

        internal bool Empty
        {
            get {
                // Empty when it has neither named subnodes nor problems.
                bool hasSomething = m_named_subnodes.Count == 0;
                bool hasImpediment = m_issues.Count == 0;
                return hasSomething && hasImpediment;
            }
        }

        private bool _is_file_kind(Zarf1NodeKind k)
        {
            // Only UnknownFile, MegaZarf and Zarf count as file kinds.
            if(Zarf1NodeKind.UnknownFile == k)
            {
                return true;
            }
            if(Zarf1NodeKind.MegaZarf == k)
            {
                return true;
            }
            if(Zarf1NodeKind.Zarf == k)
            {
                return true;
            }
            return false;
        }

        internal void _override_kind(Zarf1NodeKind k)
        {
            bool proposed_is_file = _is_file_kind(k);
            bool original_is_file = _is_file_kind(m_kind);
            // The kind may change only from one file kind to another, for example a root built as
            // UnknownFile becoming Zarf once its spec is read; any other change throws
            // NotSupportedException.
            if(proposed_is_file && original_is_file)
            {
                m_kind = k;
            }
            else
            {
                throw new NotSupportedException(Messages.CannotChangeErrorTreeNodeKind);
            }
        }
    }
}
