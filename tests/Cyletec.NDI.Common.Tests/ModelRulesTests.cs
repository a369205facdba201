/*
 * Checks two model rules from Cyletec.NDI.Common.Models on the in-memory test models: the
 * recursive walk over a release's build and runtime dependencies, and the FamilyAttributes checks,
 * including the extension methods that read the same bits.
 */
using System;
using System.Linq;
using Cyletec.NDI.Common.Models;
using Xunit;

namespace Cyletec.NDI.Common.Tests
{
    public class ModelRulesTests
    {
        [Fact]
        public void AllDependenciesRecursive_JoinsBothListsOnceEach_AndStopsAtCycles()
        {
            var a = new TestRelease("a");
            var b = new TestRelease("b");
            var c = new TestRelease("c");
            var d = new TestRelease("d");
            a.Dependencies.Add(b);
            a.RuntimeDependencies.Add(b);   // same release in both lists
            a.RuntimeDependencies.Add(c);
            b.Dependencies.Add(d);
            c.Dependencies.Add(d);          // d reachable by two paths
            d.RuntimeDependencies.Add(a);   // cycle back to the start

            // The start release is not yielded on its own: the empty result for "alone" shows
            // this. Here a appears only because d's runtime dependency leads back to it.
            var all = a.GetAllDependenciesRecursive().ToList();

            // Four results: b counts once although it sits in both of a's lists, and d counts once
            // although both b and c reach it.
            Assert.Equal(4, all.Count);
            Assert.Equal(new[] { a, b, c, d }.Select(r => r.Guid).OrderBy(g => g), all.Select(r => r.Guid).OrderBy(g => g));
            Assert.Empty(new TestRelease("alone").GetAllDependenciesRecursive());
        }

        [Fact]
        public void FamilyAttributes_AllBitsMustBeSet_AndCallerSpellingsMeetTheSameBits()
        {
            var family = new TestFamily { Attributes = FamilyAttributes.AddOn | FamilyAttributes.NDIOptionalComponent };

            // None has no bits, so requiring all of its bits passes for any family.
            Assert.True(family.HasAttribute(FamilyAttributes.None));
            // AddOn is set but NDIRequiredComponent is not, and a combined flag needs every bit.
            Assert.False(family.HasAttribute(FamilyAttributes.AddOn | FamilyAttributes.NDIRequiredComponent));
            Assert.True(family.IsAddOn());
            // The optional-component bit alone is enough for IsNDIComponent.
            Assert.True(family.IsNDIComponent());
            Assert.True(family.IsNDIOptionalComponent());
            Assert.False(family.IsNDIRequiredComponent());

            // Spellings used by callers (012 ManifestService, 012 LocalManifestGenerator) land on
            // the bits that 009's own checks read.
            var required = new TestFamily { Attributes = FamilyAttributes.SelfUpdate };
            Assert.True(required.IsNDIRequiredComponent() && required.HasAttribute(FamilyAttributes.Required));
            Assert.True(new TestFamily { Attributes = FamilyAttributes.Hidden }.IsAddOn());
            // A family left at its default attributes is not a component.
            Assert.False(new TestFamily().IsNDIComponent());
        }
    }
}
