/*
 * Extension methods that drive the Mugen install wizard from code, one page at a time, starting
 * from the state machine's current node. Most methods fill in a page's view model, check it,
 * advance with GoNext or Navigate, and cast the returned node to the page type the next call
 * expects. This lets a caller chain Start, NavigateToLocalOrMegaZarfOption, ChooseLocal or
 * ChooseMegaZarf, the form steps and InstallPackages. Problems surface as plain Exception messages
 * that refer to command-line options such as -force, -version and -family. Popup answers are
 * supplied through interceptors registered on the IMessageDispatcher.
 */
using System;
using System.Collections.Generic;
using Cyletec.Mugen.Extensions;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI.Dialogs;
using Unity;

namespace Cyletec.Mugen.Extensions
{
    public static class StateMachineExtensions
    {
        /// <summary>
        /// The `as` cast gives null when the current node is not the main window, instead of
        /// throwing.
        /// </summary>
        public static MainWindowViewModel Start(this IMugenStateMachine stateMachine)
        {
            return stateMachine.CurrentNode as MainWindowViewModel;
        }

        public static async Task<LocalOrMegaZarfEnvironmentViewModel> NavigateToLocalOrMegaZarfOption(this IMugenStateMachine stateMachine)
        {
            // From the environment selection page, adding an environment leads to the install
            // options page. Otherwise the current node must already be InstallOptionsViewModel, or
            // the direct cast throws InvalidCastException.
            var viewModel = stateMachine.CurrentNode is SelectEnvironmentControlViewModel svm ?
                (InstallOptionsViewModel)await svm.AddEnvironment() :
                (InstallOptionsViewModel)stateMachine.CurrentNode;

            // The "Internet" key leads to the local-or-MegaZarf choice, so the result is cast to
            // that page type.
            return (LocalOrMegaZarfEnvironmentViewModel)await viewModel.Navigate("Internet");
        }

        public static async Task<NewEnvironmentControlViewModel> ChooseLocal(this LocalOrMegaZarfEnvironmentViewModel viewModel)
        {
            // ChooseLocal and ChooseMegaZarf both refuse to navigate without a server connection,
            // and the message points to the global-state options.
            if (!viewModel.AppContext.Services.Resolve<IAuthenticationService>().IsConnected)
            {
                throw new Exception("Not connected to a server.  Ensure the global state is set with -gs, -loadgs or -setgs and your user credentials are correct.");
            }
            return (NewEnvironmentControlViewModel)await viewModel.Navigate("Local");
        }

        public static async Task<FileExportViewModel> ChooseMegaZarf(this LocalOrMegaZarfEnvironmentViewModel viewModel)
        {
            if (!viewModel.AppContext.Services.Resolve<IAuthenticationService>().IsConnected)
            {
                throw new Exception("Not connected to a server.  Ensure the global state is set with -gs, -loadgs or -setgs and your user credentials are correct.");
            }
            return (FileExportViewModel)await viewModel.Navigate("MegaZarf");
        }

        /// <summary>
        /// Maps a single file path onto the export form. For example, "C:\out\env.megazarf" gives
        /// ExportLocation "C:\out" and ExportFileName "env".
        /// </summary>
        public static async Task<NewEnvironmentControlViewModel> FillOutFormAndGoNext(this FileExportViewModel viewModel, string filePath, string name, string root, bool force)
        {
            // Resolved first because the interceptors registered below have to be on this
            // dispatcher before the export runs.
            var dispatcher = viewModel.AppContext.Services.Resolve<IMessageDispatcher>();
            viewModel.NewEnvironmentName = name;
            viewModel.NewEnvironmentLocation = root;
            viewModel.ExportLocation = Path.GetDirectoryName(filePath);
            // A bare file name such as "env.megazarf" has no directory part, so the export goes to
            // the folder of the entry assembly.
            if (string.IsNullOrEmpty(viewModel.ExportLocation))
            {
                viewModel.ExportLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
            viewModel.ExportFileName = Path.GetFileName(filePath);
            // Replace is case-sensitive and removes every occurrence of ".megazarf" in the name,
            // not only a trailing one.
            viewModel.ExportFileName = viewModel.ExportFileName.Replace(".megazarf", "");

            // When the form rejects the name or location, the method throws with the form's naming
            // error text. If that text is empty, it first registers an interceptor that turns
            // message 125 into an exception.
            if (!viewModel.CanGoNext)
            {
                if (string.IsNullOrEmpty(viewModel.ExportFileNamingError))
                {
                    dispatcher.RegisterInterceptor(125, (m) => { throw new Exception(m); });
                }
                throw new Exception(viewModel.ExportFileNamingError);
            }

            // Message 124 is the file-exists prompt raised during export. With force, it echoes
            // "Y" to the console and answers Yes; otherwise it aborts with the full export path.
            // It must be registered before ExecuteAsync, because the prompt appears while the
            // command runs.
            dispatcher.RegisterInterceptor(124, (m) => {
                if (force)
                {
                    Console.WriteLine("Y");
                    return PopupResult.Yes;
                }
                throw new Exception("The file " + viewModel.ExportFullPath + " already exists. To overwrite the file, use the -force option.");
            });
            await viewModel.ExportEnvironmentCommand.ExecuteAsync();
            // A successful export moves the parent state machine on to the new-environment page.
            // Any other current node counts as failure.
            if (!(viewModel.ParentStateMachine.CurrentNode is NewEnvironmentControlViewModel))
            {
                throw new Exception("Unable to create megazarf.");
            }
            return viewModel.ParentStateMachine.CurrentNode as NewEnvironmentControlViewModel;
        }

        public static NewEnvironmentControlViewModel FillOutForm(this NewEnvironmentControlViewModel viewModel, string platform, string product, string toolset)
        {
            // GetByName searches the platforms' source collection, so the match ignores any view
            // filtering. A null result leads to one of the two errors below.
            viewModel.SelectedPlatform = viewModel.Platforms.SourceCollection.OfType<IPlatform>().GetByName(platform);
            if (viewModel.SelectedPlatform == null)
            {
                // A missing platform argument and an unknown platform name produce different
                // localized messages.
                if (string.IsNullOrEmpty(platform))
                {
                    throw new Exception(String.Format(Localization.Cmd2_CLP_Cmd_MissingParam_Error, "platform"));
                }
                else
                {
                    throw new Exception(String.Format(Localization.Cmd2_CLP_Cmd_BadParam_Error, "CreateEx", "platform"));
                }
            }

            // A product is optional: it is set only when both a list and a value exist. Otherwise
            // the page keeps its current selection.
            if (viewModel.Products.Any() && !string.IsNullOrEmpty(product))
            {
                // Matching tries Description, then DisplayName, then Name, each exact and
                // case-sensitive, and the first hit wins.
                var prod = viewModel.Products.OfType<Product>().FirstOrDefault(p => p.Description == product);
                if (prod == null)
                {
                    prod = viewModel.Products.OfType<Product>().FirstOrDefault(p => p.DisplayName == product);
                }
                if (prod == null)
                {
                    prod = viewModel.Products.OfType<Product>().FirstOrDefault(p => p.Name == product);
                }
                if (prod == null)
                {
                    throw new Exception(string.Format(Localization.Errors_ProductNotFound, product));
                }
                viewModel.SelectedProduct = prod;
            }

            // The toolset is matched case-insensitively. With no match, First throws
            // InvalidOperationException instead of a localized message.
            viewModel.SelectedToolset = viewModel.Toolsets.OfType<Option>().First(p => p.Name.Equals(toolset, StringComparison.OrdinalIgnoreCase));

            return viewModel;
        }

        /// <summary>
        /// GoToVersionSelection and GoToDocumentation both just call GoNext. The state machine
        /// decides which page follows, and the caller picks the method for the route it expects. A
        /// wrong guess throws InvalidCastException.
        /// </summary>
        public static async Task<SDKVersionViewModel> GoToVersionSelection(this NewEnvironmentControlViewModel viewModel)
        {
            return (SDKVersionViewModel)await viewModel.GoNext();
        }

        public static async Task<DocumentationLanguageViewModel> GoToDocumentation(this NewEnvironmentControlViewModel viewModel)
        {
            return (DocumentationLanguageViewModel)await viewModel.GoNext();
        }

        public static SDKVersionViewModel FillOutForm(this SDKVersionViewModel viewModel, string version)
        {
            // An empty version keeps the page's preselection and only checks that at least one
            // version across all families is selected.
            if (string.IsNullOrEmpty(version))
            {
                if (!viewModel.Families.SelectMany(f => f.Versions).Any(v => v.IsSelected))
                {
                    throw new Exception("No SDK version could be found.  Please try changing the locale or specifying -version.");
                }
            }
            else
            {
                // All selections are cleared first, so only the requested version ends up
                // selected.
                foreach (var family in viewModel.Families)
                {
                    foreach (var item in family.Versions)
                    {
                        item.IsSelected = false;
                    }
                }
                bool foundVersion = false;
                // In each family, the first version whose Item.Version equals the text exactly is
                // selected. A version found in several families is selected in each of them.
                foreach (var family in viewModel.Families)
                {
                    if (string.IsNullOrEmpty(version) && family.Versions.Any())
                    {
                        var selectedItem = family.Versions.FirstOrDefault(v => v.IsEnabled);
                        if (selectedItem != null)
                        {
                            selectedItem.IsSelected = true;
                            foundVersion = true;
                        }
                        else
                        {
                            //Select the first available
                            family.Versions.First().IsSelected = true;
                            foundVersion = true;
                        }
                    }
                    else
                    {
                        foreach (var item in family.Versions)
                        {
                            if (item.Item.Version == version)
                            {
                                item.IsSelected = true;
                                foundVersion = true;
                                break;
                            }
                        }
                    }
                }
                // The check passes if any family matched. For example, "2.1" found only in family
                // A selects it there and does not throw for the others. With no match, every
                // selection stays cleared.
                if (!foundVersion)
                {
                    throw new Exception($"Could not find version {version}.");
                }
            }

            return viewModel;
        }

        /// <summary>
        /// Like the documentation and version steps, the target page type is chosen by the caller
        /// and checked only by the cast.
        /// </summary>
        public static async Task<EnvironmentNameViewModel> GoToEnvironmentName(this SDKVersionViewModel viewModel)
        {
            return (EnvironmentNameViewModel)await viewModel.GoNext();
        }

        public static async Task<BundleSelectionViewModel> GoToBundles(this SDKVersionViewModel viewModel)
        {
            return (BundleSelectionViewModel)await viewModel.GoNext();
        }

        public static async Task<IMugenStateMachineNode> FillOutFormAndGoNext(this DocumentationLanguageViewModel viewModel, string locale)
        {
            // Languages come from a static list and are matched by display name, ignoring case.
            // The next page varies, so a generic node is returned.
            var lang = DocumentationLanguageViewModel.DocumentationLanguages.FirstOrDefault(l => l.DisplayName.Equals(locale, StringComparison.OrdinalIgnoreCase));
            if (lang == null)
            {
                throw new Exception($"Could not find documentation language '{locale}'.");
            }
            viewModel.SelectedLanguage = lang;

            return await viewModel.GoNext();
        }

        /// <summary>
        /// The caller names the expected next page type through TViewModelType.
        /// </summary>
        public static async Task<TViewModelType> FillOutFormAndGoNext<TViewModelType>(this EnvironmentNameViewModel viewModel, string name, string root) where TViewModelType : IMugenStateMachineNode
        {
            viewModel.NewEnvironmentName = name;
            viewModel.NewEnvironmentInstallRoot = root;

            // The indexer keyed by property name returns validation text for that property. Any
            // non-empty text aborts. The name is checked before the root, so a name error is the
            // one reported when both fail.
            if (!string.IsNullOrEmpty(viewModel[nameof(EnvironmentNameViewModel.NewEnvironmentName)]))
            {
                throw new Exception(viewModel[nameof(EnvironmentNameViewModel.NewEnvironmentName)]);
            }

            if (!string.IsNullOrEmpty(viewModel[nameof(EnvironmentNameViewModel.NewEnvironmentInstallRoot)]))
            {
                throw new Exception(viewModel[nameof(EnvironmentNameViewModel.NewEnvironmentInstallRoot)]);
            }

            return (TViewModelType)await viewModel.GoNext();
        }

        public static async Task<AdvancedSelectionViewModel> FillOutFormAndGoToHellGrid(
            this BundleSelectionViewModel viewModel, IEnumerable<string> bundles)
        {
            // Names are matched exactly. Unknown names are ignored and existing selections are
            // never cleared, unlike FillOutFormAndGoNext, which rejects unknown bundles.
            foreach (var b in viewModel.Bundles)
            {
                if (bundles.Contains(b.Item.Name))
                {
                    b.IsSelected = true;
                }
            }

            return await viewModel.GoToAdvancedPackageSelection();
        }

        public static async Task<SummaryViewModel> FillOutFormAndGoNext(
            this BundleSelectionViewModel viewModel, IEnumerable<string> bundles)
        {
            // The page's pending work is awaited before Bundles is read, so the unknown-name check
            // sees the loaded list.
            await viewModel.WaitAsync();
            // Except is set-based, so repeated names are reported once. For example, requested
            // {"A","X"} against available {"A","B"} gives {"X"}, and the method throws.
            var extraBundles = bundles.Except(viewModel.Bundles.Select((b) => b.Item.Name));
            if (extraBundles.Any())
            {
                throw new Exception("The following bundles could not be found: " + string.Join(", ", extraBundles) + ". To find available bundles, use the list bundles command.");
            }
            foreach (var b in viewModel.Bundles)
            {
                if (bundles.Contains(b.Item.Name))
                {
                    b.IsSelected = true;
                    // Waiting after each selection lets the work started by one selection finish
                    // before the next bundle is selected.
                    await viewModel.WaitAsync();
                }
            }
            await viewModel.WaitAsync();
            return (SummaryViewModel)await viewModel.GoNext();
        }

        public static async Task<SummaryViewModel> FillOutFormAndGoNext(
            this AdvancedSelectionViewModel viewModel, IEnumerable<string> releases, bool unsafeEnabled, bool installAll)
        {
            // With installAll set, an empty release list is accepted.
            if (!releases.Any() && !installAll)
            {
                throw new Exception("No packages specified to install.  To add packages, use the -family option or the -install-all.");
            }

            // Unsafe selection is switched on and its change handler awaited before any release is
            // chosen, so the families reflect that mode.
            if (unsafeEnabled)
            {
                viewModel.UnsafePackageSelectionEnabled = true;
                await viewModel.UnsafeEnableChanged();
            }

            if (installAll)
            {
                // Install-all runs before the explicit releases, so a listed "family@version"
                // overrides what it chose for that family.
                viewModel.InstallAllCommand.Execute(null);
            }

            foreach (var r in releases)
            {
                var pieces = r.Split('@');
                var f = viewModel.InstallationFamilies.FirstOrDefault(x => x.Name == pieces[0]);
                if (f != null)
                {
                    if (pieces.Length == 1)
                    {
                        if (f.Versions.Any())
                        {
                            // Without a version, the family's own best release to install is
                            // chosen.
                            f.VersionSelected = f.InstallationFamily.GetBestReleaseToInstall();
                        }
                        else
                        {
                            // An add-on without versions means its parent has not been selected
                            // yet. Entries are processed in order, so a parent must come before
                            // its add-ons.
                            if (f.InstallationFamily.IsAddOn() && f.Versions.Count == 0)
                            {
                                throw new Exception($"Addon parent {f.InstallationFamily.AddOnParent.Name} is not selected for addon {pieces[0]}.  Ensure the addon parent is specified before the addon.");
                            }
                            throw new Exception($"Could not find any available versions for family {pieces[0]}.");
                        }
                    }
                    else
                    {
                        if (f.Versions.Any(v => v.Version == pieces[1]))
                        {
                            f.VersionSelected = f.Versions.First(v => v.Version == pieces[1]);
                        }
                        else
                        {
                            if (f.InstallationFamily.IsAddOn() && f.Versions.Count == 0)
                            {
                                throw new Exception($"Addon parent {f.InstallationFamily.AddOnParent.Name} is not selected for addon {pieces[0]} {pieces[1]}.  Ensure the addon parent is specified before the addon.");
                            }
                            throw new Exception($"Could not find version {pieces[1]} for family {pieces[0]}.");
                        }
                    }
                }
                else
                {
                    throw new Exception($"Could not find family {pieces[0]}");
                }
            }

            // This final check covers any selection rules the page enforces beyond the individual
            // family lookups.
            if (!viewModel.CanGoNext)
            {
                throw new Exception("Unable to select releases.");
            }

            return (SummaryViewModel)await viewModel.GoNext();
        }

        public static async Task InstallPackages(this SummaryViewModel viewModel)
        {
            // The summary's pending work is awaited first. Then the install page's work is
            // awaited, so the task completes only after installation has finished.
            await viewModel.WaitAsync();
            var installControlViewModel = (InstallReleasesControlViewModel)await viewModel.GoNext();
            await installControlViewModel.WaitAsync();
        }
    }
}
