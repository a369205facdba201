/*
 * Builds the content of an OK popup that shows the mastering submission windows for a release. The
 * constructor checks and stores its inputs, then fills Roms with one row per ROM category in
 * RomTypes. It then fills Packages with one row per compatible non-SDK release of a masterable
 * family. Each row's text and expiration come from GetDetailsFromMasterable and
 * GetExpirationFromMasterable applied to one IMasterable. A missing entry shows as not accepted
 * and Expired.
 */
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using IFamily = Cyletec.Mugen.IFamily;
using IMugenContext = Cyletec.Mugen.IMugenContext;
using IPlatform = Cyletec.Mugen.IPlatform;
using IRelease = Cyletec.Mugen.IRelease;

namespace Cyletec.Mugen
{
    public class MasterablePopup :
        OKPopup
    {
        private readonly IRelease _release;
        private readonly IMugenContext _context;

        public MasterablePopup(IRelease release, IMugenContext context)
        {
            Argument.ValidateNotNull(() => release);
            Argument.ValidateNotNull(() => context);

            Title = Cyletec.Mugen.Localization.Titles_MasterSubmissionInformation;
            _release = release;
            _context = context;

            AddRomDetails();
            AddPackageDetails();
        }

        public void AddRomDetails()
        {
            var roms = new List<MasterableItem>();

            foreach (var romType in RomTypes)
            {
                var item = new MasterableItem()
                {
                    Icon = romType.Item3,
                    Header = romType.Item2,
                };

                // The first entry in list order wins, and an entry with RomType.None matches every
                // category. So if a None entry comes before a Gamecard entry, the Gamecard row
                // shows the None entry's window.
                var masterable = _release.Masterable.FirstOrDefault(f => f.RomType == romType.Item1 || f.RomType == RomType.None);
                item.Description = GetDetailsFromMasterable(masterable);
                item.Expiration = GetExpirationFromMasterable(masterable);
                roms.Add(item);
            }

            Roms = roms;
        }

        public void AddPackageDetails()
        {
            // find compatible SDKs, should only be one
            var sdk = GetCompatibleSdk();
            // SDKs and the SDK's own add-ons are left out, and each remaining release uses its
            // first masterable entry, or not-accepted text when it has none.
            Packages = _context.Releases.Where(r => r.Family.IsMasterable() &&
                                                    r.IsCompatibleWith(sdk) && !sdk.AddOns.Contains(r) && !r.IsSDK)
                .Select(r => new MasterableItem
                {
                    Icon = "Briefcase",
                    Header = r.Family.Name,
                    Description = GetDetailsFromMasterable(r.Masterable.FirstOrDefault()),
                    Expiration = GetExpirationFromMasterable(r.Masterable.FirstOrDefault()),
                }).ToList();
        }

        public string GetDetailsFromMasterable(IMasterable masterable)
        {
            if (masterable == null)
            {
                return Cyletec.Mugen.Localization.Labels_SubmissionsNotAccepted;
            }

            // A window with no End reads as "from Start"; otherwise it reads as "Start to End",
            // both as culture-dependent short dates.
            if (!masterable.End.HasValue)
            {
                return string.Format(Cyletec.Mugen.Localization.Labels_FromX, masterable.Start.ToShortDateString());
            }
            return string.Format(Cyletec.Mugen.Localization.Labels_XtoY, masterable.Start.ToShortDateString(), masterable.End?.ToShortDateString());
        }

        public MasterableExpiration GetExpirationFromMasterable(IMasterable masterable)
        {
            // A window that has not started yet counts as Expired, not Pending.
            if (masterable == null || masterable.Start > DateTime.Now)
            {
                return MasterableExpiration.Expired;
            }

            if (masterable.End == null)
            {
                return MasterableExpiration.Current;
            }

            // End is advanced with AddDaysIfPossible(1) before the comparison with now, and a
            // started window whose advanced End has not yet passed is Pending.
            if (masterable.End.AddDaysIfPossible(1) < DateTime.Now)
            {
                return MasterableExpiration.Expired;
            }

            return MasterableExpiration.Pending;
        }

        public IRelease GetCompatibleSdk()
        {
            // Throws InvalidOperationException when the release has no compatible releases, and
            // AddPackageDetails treats the first one as the SDK.
            return _release.CompatibleReleases.First();
        }

        /// <summary>
        /// Each tuple holds the ROM type to match, the row header and the icon name, in display
        /// order.
        /// </summary>
        private static readonly Tuple<RomType, string, string>[] RomTypes =
        {
            Tuple.Create(RomType.Gamecard, Cyletec.Mugen.Localization.Labels_GameCard, "File"),
            Tuple.Create(RomType.Download, Cyletec.Mugen.Localization.Labels_DualDistributionTitles, "Copy"),
            Tuple.Create(RomType.DownloadOnly, Cyletec.Mugen.Localization.Labels_DownloadOnlyTitles, "Download"),
            Tuple.Create(RomType.Addon, Cyletec.Mugen.Localization.Labels_AddOnContent, "Cube"),
            Tuple.Create(RomType.Patch, Cyletec.Mugen.Localization.Labels_Patches, "Diamond"),
        };

        public IEnumerable<MasterableItem> Roms { get; private set; }

        public IEnumerable<MasterableItem> Packages { get; private set; }

        public IRelease Release => _release;

        /// <summary>
        /// A null or empty note displays as "-".
        /// </summary>
        public string MasterableNote => !string.IsNullOrEmpty(_release.MasterableNote) ? _release.MasterableNote : "-";
    }

    /// <summary>
    /// One display row holds an icon name, a header, the text of a date window and its expiration
    /// state.
    /// </summary>
    public class MasterableItem
    {
        public string Icon { get; set; }

        public string Header { get; set; }

        public string Description { get; set; }

        public MasterableExpiration Expiration { get; set; }
    }
}
