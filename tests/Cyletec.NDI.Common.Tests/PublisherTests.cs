/*
 * Publishes hand-built releases, families and bundles with SimpleXmlManifestPublisher and a locale
 * service that knows only en-US and ja-JP. PublishToObject filters out deprecated and unlisted
 * references, while PublishToObjectWithoutFiltering keeps them. Publish returns the XML text and
 * refuses an empty or unknown locale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.Common.Manifests;
using Cyletec.NDI.Common.Models;
using Xunit;

namespace Cyletec.NDI.Common.Tests
{
    public class PublisherTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own publisher.
        /// </summary>
        private readonly SimpleXmlManifestPublisher _publisher = new SimpleXmlManifestPublisher(new TestLocaleService());

        [Fact]
        public void Publish_WritesLocalizedXml_FilteringDropsDeprecatedAndOutsideReferences()
        {
            var family = new TestFamily();
            var app = new TestRelease("app", family);
            var old = new TestRelease("old", family) { IsDeprecated = true };
            var outside = new TestRelease("outside");
            app.Dependencies.Add(old);
            app.Dependencies.Add(outside);
            // The list holds app and old but not outside, so outside is a dependency that points
            // beyond the published set.
            var releases = new List<IRelease> { app, old };

            string xml = _publisher.Publish(releases, new List<IBundle>(), "ja-JP");
            // Names come from GetName(locale), which appends "@" and the locale, so "app@ja-JP"
            // proves the requested locale reached the XML.
            Assert.Contains("app@ja-JP", xml);
            Assert.Contains("PackagingFormat=\"1\"", xml);

            var filtered = _publisher.PublishToObject(releases, new List<IBundle>(), "ja-JP");
            Assert.Equal(2, filtered.Release.Count);   // deprecated releases themselves stay listed
            // Filtering leaves app with no installer dependencies: old is dropped because it is
            // deprecated, and outside because it is not among the published releases.
            Assert.Empty(filtered.Release.Single(r => r.Id == app.Guid).InstallerDependency);
            // The family's release references keep only app, although old stays listed as a
            // release.
            Assert.Equal(new[] { app.Guid }, filtered.Family.Single().ReleaseRef.Select(r => r.Id));

            var all = _publisher.PublishToObjectWithoutFiltering(releases, new List<IBundle>(), "ja-JP");
            var refs = all.Release.Single(r => r.Id == app.Guid).InstallerDependency.SelectMany(d => d.ReleaseRef).Select(r => r.Id);
            // Without filtering, both references survive, including the one to the unpublished
            // release.
            Assert.Equal(new[] { old.Guid, outside.Guid }.OrderBy(g => g), refs.OrderBy(g => g));
            Assert.Equal(2, all.Family.Single(f => f.Id == family.Guid).ReleaseRef.Count);
        }

        [Fact]
        public void Publish_FilteringDropsAFamilyOfOnlyDeprecatedReleasesFromBundlesToo()
        {
            var family = new TestFamily();
            var retiredFamily = new TestFamily();
            var app = new TestRelease("app", family);
            var retired = new TestRelease("retired", retiredFamily) { IsDeprecated = true };
            // Both families go in one bundle, so filtering must also prune the bundle's family
            // references.
            var bundle = new TestBundle { Families = { family, retiredFamily } };

            var filtered = _publisher.PublishToObject(new List<IRelease> { app, retired }, new List<IBundle> { bundle }, "ja-JP");
            Assert.Equal(new[] { family.Guid }, filtered.Family.Select(f => f.Id));
            // The family whose only release is deprecated disappears both from the family list and
            // from the bundle.
            Assert.Equal(new[] { family.Guid }, filtered.Bundle.Single().FamilyRef.Select(r => r.Id));
        }

        [Fact]
        public void Publish_RefusesMissingOrUnknownLocale_WithTheMessageText()
        {
            var releases = new List<IRelease> { new TestRelease("app") };

            // Both failures throw a plain Exception; xx-XX is unknown because the test locale
            // service accepts only en-US and ja-JP.
            var missing = Assert.Throws<Exception>(() => _publisher.Publish(releases, new List<IBundle>(), ""));
            Assert.Equal("A locale is required.", missing.Message);
            var unknown = Assert.Throws<Exception>(() => _publisher.Publish(releases, new List<IBundle>(), "xx-XX"));
            Assert.Equal("Locale 'xx-XX' was not found.", unknown.Message);
        }
    }
}
