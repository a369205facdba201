/*
 * Drives a wizard page where the user picks a platform, then a product, then a toolset, and a
 * static helper class that opens folders in Explorer. The three choices are held in lazily built
 * ListCollectionViews whose filters read the current selections. Each selection setter refreshes
 * the views below it and clears choices that may no longer fit, so changes cascade from platform
 * to product to toolset. Entering the page going forward drops all cached views and selections.
 * Leaving it going forward writes the chosen platform, product, toolset and a derived SDK option
 * into InstallerState.NewEnvironmentDetails.
 */
using Cyletec.NDI.Common.Models;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Cyletec.Mugen.Collections;

namespace Cyletec.Mugen
{
    public class NewEnvironmentControlViewModel : InstallerWizardControlViewModelBase
    {
        public NewEnvironmentControlViewModel(IInstallerState InstallerState)
            : base(InstallerState)
        {}

        /// <summary>
        /// Called from the SelectedPlatform setter with this as sender, so a platform change always
        /// refilters the products and clears the product choice. It also rewrites the shared static
        /// standard toolset's description to match the chosen platform.
        /// </summary>
        private void OnSelectedPlatformsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_products != null)
            {
                _products.Refresh();
                if (sender != null)
                    SelectedProduct = null;
            }

            if (SelectedPlatform != null && SelectedPlatform.IsNX())
            {
                // This makes it so that the toolsets displayed don't lie about targeting Macs.
                StandardToolsetOption.Description = Localization.StandardToolsetNXDescription;
            }
            else if (SelectedPlatform != null)
            {
                StandardToolsetOption.Description = string.Format(Localization.StandardToolsetDescription, SelectedPlatform.Name);
            }
        }

        private void OnSelectedProductsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_toolsets != null)
            {
                _toolsets.Refresh();
                // When the context has products but none is current, no toolset can pass the
                // filter, so the toolset choice is cleared. Reading AreAnyProductsAvailable also
                // updates ProductColumnWidth.
                if (AreAnyProductsAvailable && _products.CurrentItem == null)
                    SelectedToolset = null;
            }
        }

        private void OnSelectedToolsetsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Keeps SelectedToolset in step with the toolset view's current item whenever that
            // view's contents change.
            SelectedToolset = (IOption)_toolsets.CurrentItem;
        }

        /// <summary>
        /// Runs after every SelectedProduct assignment. An invalid product is reported to the user
        /// and then deselected along with the toolset.
        /// </summary>
        private void OnSelectedProductsItemChanged(object sender, CurrentChangingEventArgs e)
        {
            IProduct newProduct = SelectedProduct;

            if (newProduct != null && !newProduct.IsValid)
            {
                string details = Localization.InstallerViewModel_InvalidProductHelp + "\n\n" + Localization.Labels_Product + " : " + newProduct.Name + "\n\n";
                // A blank-line separator follows each error only when there are several, so errors
                // a and b give "a\n\nb\n\n" but a single error a gives just "a".
                newProduct.Errors.ToList().ForEach(s => details = details + s + (newProduct.Errors.Count() > 1 ? "\n\n" : ""));

                base.PopupManager.ShowMessage(Localization.InstallerViewModel_InvalidProduct, details);

                SelectedProduct = null;
                SelectedToolset = null;
            }

            if (_toolsets != null)
                _toolsets.Refresh();
        }

        public ICollectionView Platforms
        {
            get
            {
                if (_platforms == null)
                {
                    // Platforms come from non-recorder SDK releases, are de-duplicated across
                    // releases, and recorder-only platforms are then dropped.
                    var platformsFilteredByRecorderOnly = InstallerState.InstallerEngine.ActiveContext.Releases
                                                                            .Where(r => !r.RecorderOnly && r.IsSDK)
                                                                            .SelectMany(r => r.Platforms)
                                                                            .Distinct()
                                                                            .Where(p => !p.RecorderOnly).ToList();

                    if (platformsFilteredByRecorderOnly.Any())
                        platformsFilteredByRecorderOnly.Sort(new PlatformOrderComparer());
                    
                    _platforms = new ListCollectionView(platformsFilteredByRecorderOnly);
                    // Setting the single platform here runs the SelectedPlatform setter, which
                    // also builds the toolset view through the Toolsets getter.
                    _platforms.CollectionChanged += OnSelectedPlatformsCollectionChanged;

                    // If there is only one platform, just auto select it
                    if (_platforms.Cast<IPlatform>().Count() == 1)
                        SelectedPlatform = _platforms.Cast<IPlatform>().First();
                }

                return _platforms;
            }
        }

        private ICollectionView _platforms;
        private ICollectionView _products;
        private ICollectionView _toolsets;

        public IPlatform SelectedPlatform
        {
            get => _selectedPlatform;
            set
            {
                // Setting the platform cascades: products are refiltered and the product is
                // cleared, which in turn refreshes the toolsets.
                this.SetProperty(ref _selectedPlatform, value, nameof(SelectedPlatform));

                OnSelectedPlatformsCollectionChanged(this, null);
                Toolsets.Refresh();
            }
        }

        private IPlatform _selectedPlatform;

        public ICollectionView Toolsets
        {
            get
            {
                if (_toolsets == null)
                {
                    var allToolsets = InstallerState.InstallerEngine.ActiveContext.ToolsetOptions().Where(o => !o.RecorderOnly).ToList();
                    
                    if (allToolsets.Any())
                        allToolsets.Sort(new ToolsetOrderComparer());
                    
                    allToolsets.Insert(0, StandardToolsetOption);

                    _toolsets = new ListCollectionView(allToolsets);
                    _toolsets.CollectionChanged += OnSelectedToolsetsCollectionChanged;
                    // A toolset is hidden until a platform is chosen and, when the context has any
                    // products, a product too. The standard option then always shows. Any other
                    // toolset must support the platform and match at least one non-recorder SDK
                    // option through FilterSDKFromToolset.
                    _toolsets.Filter = o =>
                    {
                        if (SelectedPlatform == null || (AreAnyProductsAvailable && SelectedProduct == null))
                            return false;

                        IOption toolset = (IOption) o;

                        if (toolset == StandardToolsetOption)
                        {
                            return true;
                        }
                        else if (!toolset.GetFamilies().SelectMany(f => f.GetPlatforms()).Distinct().ToList().Contains(SelectedPlatform))
                        {
                            return false;
                        }

                        if (!InstallerState.InstallerEngine.ActiveContext.SDKOptions().Where(opt => !opt.RecorderOnly).Any(sdk => FilterSDKFromToolset(sdk, toolset)))
                        {
                            return false;
                        }

                        // When products fit the platform, the standard product allows every
                        // toolset that got this far. A real product allows only the toolsets it
                        // reports as compatible, judged against the list without the standard
                        // option.
                        if (InstallerState.InstallerEngine.ActiveContext.Products.GetCompatibleProducts(SelectedPlatform).Any())
                        {
                            if (SelectedProduct == ProductExtensions.StandardProduct)
                                return true;

                            List<IOption> filteredStandardToolsets = new List<IOption>(allToolsets);  // copy so that we can remove for evaluation
                            filteredStandardToolsets.Remove(StandardToolsetOption);

                            if (SelectedProduct.GetCompatibleToolSets(filteredStandardToolsets, SelectedPlatform).Contains(toolset))
                                return true;
                            else
                                return false;
                        }

                        // With no compatible products, a documentation toolset shows only if some
                        // other non-recorder release is compatible with one of its own releases
                        // that target the platform.
                        if (toolset.IsDocumentation())
                        {
                            var sdks = toolset.GetReleases()
                                .Where(sdk => !sdk.RecorderOnly)
                                .Where(sdk => sdk.Platforms.Contains(SelectedPlatform));

                            if (!InstallerState.InstallerEngine.ActiveContext.Releases.Any(r => !r.RecorderOnly && !sdks.Contains(r) && r.IsCompatibleWithAny(sdks)))
                                return false;
                        }

                        return true;
                    };
                }

                return _toolsets;
            }
        }

        public IOption SelectedToolset
        {
            get => _selectedToolset;
            set
            {
                this.SetProperty(ref _selectedToolset, value, nameof(SelectedToolset));
                // The Next button's state depends on this selection, so command availability is
                // re-evaluated.
                RelayCommand.RefreshCanExecuteChanged();
            }
        }

        private IOption _selectedToolset;

        private string _poductColumnWidth = "0";

        /// <summary>
        /// Products are ordered with no-product entries first, then by description, with blank
        /// descriptions placed after filled ones, then by name. The standard product is appended
        /// last.
        /// </summary>
        public ICollectionView Products
        {
            get
            {
                List<IProduct> test = InstallerState.InstallerEngine.ActiveContext.Products.ToList();
                if (_products == null)
                {
                    test = InstallerState.InstallerEngine.ActiveContext.Products
                                       .OrderBy(p => !p.IsNoProduct())
                                       .ThenBy(p => string.IsNullOrEmpty(p.Description))
                                       .ThenBy(p => p.Description)
                                       .ThenBy(p => p.Name).ToList();

                    test.Add(ProductExtensions.StandardProduct);

                    _products = new ListCollectionView(test);
                    _products.CollectionChanged += OnSelectedProductsCollectionChanged;
                    // The standard product always shows once a platform is chosen. The no-product
                    // entry needs a product compatible with the platform. Invalid products stay
                    // visible so that selecting one brings up their error details.
                    _products.Filter = o =>
                    {
                        if (SelectedPlatform == null)
                            return false;

                        IProduct product = (IProduct)o;

                        if (product == ProductExtensions.StandardProduct)
                        {
                            return true;
                        }
                        else if (product.IsNoProduct())
                        {
                            if (!AreProductsAvailable)
                                return false;

                            return true;
                        }
                        else if (!product.IsValid) // product is bad, allow invalid packages to be shown to user
                        {
                            return true;
                        }
                        else if (!product.IsCompatible(SelectedPlatform))
                        {
                            return false;
                        }

                        return true; // allow all compatible products

                    };
                }

                return _products;
            }
        }

        public string ProductColumnWidth
        {
            get
            {
                return _poductColumnWidth;
            }

            set
            {
                _poductColumnWidth = value;
                OnPropertyChanged("ProductColumnWidth");
            }
        }

        private void SelectFirstProduct()
        {
            // Selects the first item of the unfiltered source list, provided the filtered view has
            // any items.
            if (_products != null && _products.Cast<IProduct>().Any())
                SelectedProduct = _products.SourceCollection.Cast<IProduct>().First();
        }

        private IProduct _selectedProduct;

        public IProduct SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                this.SetProperty(ref _selectedProduct, value, nameof(SelectedProduct));
                // Passing null to the change handler runs the validity check and the toolset
                // refresh on every assignment.
                OnSelectedProductsItemChanged(null, null);
            }
        }

        /// <summary>
        /// True when the SDK option supports the selected platform and either the toolset is the
        /// standard option or one of the toolset's releases lists a compatible release whose Id
        /// equals the Guid of one of the SDK's releases. For example, if a toolset release lists
        /// Ids {A, B} and the SDK's releases are {B}, the intersection is {B}, so the result is
        /// true.
        /// </summary>
        public bool FilterSDKFromToolset(IOption sdk, IOption toolset)
        {
            if (toolset == null)
                return false;

            if (toolset == StandardToolsetOption)
            {
                return sdk.GetFamilies().SelectMany(f => f.GetPlatforms()).Distinct().ToList().Contains(SelectedPlatform);
            }

            if (!sdk.GetFamilies().SelectMany(f => f.GetPlatforms()).Distinct().ToList().Contains(SelectedPlatform))
            {
                return false;
            }

            var sdkReleaseIds = sdk.GetFamilies().SelectMany(f => f.GetReleases()).Select(r => r.Guid);

            return toolset.GetFamilies().SelectMany(f => { return f.GetReleases().Cast<IRelease>(); }).SelectMany(r => { return r.CompatibleReleases.Select(cr => cr.Id); }).Distinct().Intersect(sdkReleaseIds).Any();

        }

        /// <summary>
        /// Besides returning whether the context has any products, the getter sets the product
        /// column width to "*" or "0", so each read also shows or hides that column.
        /// </summary>
        public bool AreAnyProductsAvailable
        {
            get
            {
                bool result = InstallerState.InstallerEngine.ActiveContext.Products.Any();

                ProductColumnWidth = result ? "*" : "0";

                return result;
            }
        }

        /// <summary>
        /// Unlike AreAnyProductsAvailable, this counts only products compatible with the selected
        /// platform.
        /// </summary>
        public bool AreProductsAvailable
        {
            get
            {
                return InstallerState.InstallerEngine.ActiveContext.Products.GetCompatibleProducts(SelectedPlatform).Any();
            }
        }

		public string PlatformStepIndex
		{
			get => "1. ";
		}

		public string ProductStepIndex
		{
			get => "2. ";
		}

		public string ToolSetStepIndex
		{
			get
			{
				// The toolset step becomes step 2 when there is no product step to show.
				if (AreAnyProductsAvailable)
					return "3. ";
				else
					return "2. ";
			}
		}

		public override string ViewTypeName => "Cyletec.Mugen.NewEnvironmentControl";

        /// <summary>
        /// A product is required only when some product fits the chosen platform.
        /// </summary>
        public override bool CanGoNext => SelectedPlatform != null && SelectedToolset != null && (!AreProductsAvailable || SelectedProduct != null);

        public override IMugenStateMachineNode GetNextStep()
        {
            // The SDK option checked here is the one OnExitingNode stores for the documents
            // toolset.
            if(SelectedToolset != null && SelectedToolset.Name == "Documents" && InstallerState.NewEnvironmentDetails.SDKOption != null && InstallerState.NewEnvironmentDetails.SDKOption.Name == "Documents (Foundation)")
                return base.ViewModelFactory.GetWizardNode<DocumentationLanguageViewModel>();
            
            // Move to the next step
            return base.ViewModelFactory.GetWizardNode<SDKVersionViewModel>();
        }

        public override string Header => Localization.Labels_DefineNewEnvironment;

		public override string Instruction => Localization.Instructions_NewEnvironment;

		/// <summary>
		/// The order is deliberate. The SelectedPlatform setter reads Toolsets, so the toolset view
		/// is dropped only after the platform reset. When SelectedProduct is cleared, _toolsets is
		/// already null, so the toolset refresh is skipped and all three views are rebuilt lazily
		/// on next access.
		/// </summary>
		public override async Task<bool> OnEnteringNode(WizardDirection direction)
		{
            // Arriving fresh, unset both Prism and Installer state
            if (direction == WizardDirection.GoingNext)
            {
                _platforms = null;
                SelectedPlatform = null;

                _toolsets = null;
                SelectedToolset = null;

                _products = null;
                SelectedProduct = null;
            }

            // Whichever way the user arrives, stale choices from an earlier pass are cleared from
            // the shared installer state.
            if (InstallerState.NewEnvironmentDetails != null)
            {
                InstallerState.NewEnvironmentDetails.Platforms = null;
                InstallerState.NewEnvironmentDetails.ToolsetOption = null;
                InstallerState.NewEnvironmentDetails.SDKOption = null;
                InstallerState.NewEnvironmentDetails.Product = null;
                InstallerState.NewEnvironmentDetails.AddOns = null;
                InstallerState.NewEnvironmentDetails.Sdk = null;
            }

            return await base.OnEnteringNode(direction);
		}

        private void SelectFirstToolset()
        {
            if(_toolsets != null && _toolsets.Cast<IOption>().Any())
                _toolsets.MoveCurrentToFirst();
        }

        public override Task<bool> OnExitingNode(WizardDirection direction)
        {
            // Selections have been made on this node, update Installer state
            if (direction == WizardDirection.GoingNext)
            {
                // Hack to set description for SDK packages in Setup Type tree view when only SDK is selected.
                IOption tempToolset = SelectedToolset;
                // The standard option stands for installing the SDK alone, so it is stored as no
                // toolset.
                tempToolset = tempToolset == StandardToolsetOption ? null : tempToolset;

                InstallerState.NewEnvironmentDetails = InstallerState.NewEnvironmentDetails ?? new NewEnvironmentDetails();

                var details = InstallerState.NewEnvironmentDetails;

                details.SDKOption = null;
                details.Toolset = null;

                // Product stays unset for the standard product, or when no product fits the
                // platform.
                if (AreProductsAvailable && SelectedProduct != ProductExtensions.StandardProduct)
                {
                    details.Product = SelectedProduct;
                }

                if(tempToolset != null && tempToolset.Name == "Documents")
                {
                    details.SDKOption = InstallerState.InstallerEngine.ActiveContext.SDKOptions().FirstOrDefault(o => !o.RecorderOnly && o.Name == "Documents (Foundation)");
                }
                else
                {
                    if (tempToolset != null)
                    {
                        // Uses the first SDK option found among the toolset's SDK families.
                        IOption option = tempToolset
                            .GetFamilies()
                            .Where(f => f.IsSDK)
                            .SelectMany(f => f.Options)
                            .FirstOrDefault(o => o.IsSdk());
                        if (option != null)
                            details.SDKOption = option;
                    }

                    // The fallback is the lowest-Order non-recorder SDK option that matches the
                    // original selection, so the standard option accepts any SDK option for the
                    // platform.
                    if (details.SDKOption == null)
                        details.SDKOption = InstallerState.InstallerEngine.ActiveContext.SDKOptions().OrderBy(o => o.Order).FirstOrDefault(o => FilterSDKFromToolset(o, SelectedToolset) && !o.RecorderOnly);

                }

                details.ToolsetOption = tempToolset;

                details.Platforms = new[] { SelectedPlatform };
            }
            else
            {
                // Going back will blindly set dynamic content to null
                SelectedPlatform = null;
                SelectedProduct = null;
                SelectedToolset = null;
            }

            return base.OnExitingNode(direction);
        }

        /// <summary>
        /// Static, so its Description, rewritten on each platform change, is shared by every
        /// instance of the view model.
        /// </summary>
        private static readonly IOption StandardToolsetOption = new Option
        {
            Name = Localization.InstallerViewModel_SdkOnlyOption,
            Description = Localization.StandardToolsetNXDescription,
        };
    }

    public static class PackageSelectionHelpers
    {
        /// <summary>
        /// Explorer is launched only for an existing directory. The missing-directory case is
        /// thrown and caught locally to show one error popup, while exceptions from Process.Start
        /// are not caught here.
        /// </summary>
        private static void OpenDir(this Cyletec.NDI.UI.Dialogs.IPopupManager popupManager, string dir)
        {
            try
            {
                if (FileSystemUtils.DirectoryExists(dir))
                    System.Diagnostics.Process.Start("Explorer.exe", dir);
                else
                    throw new System.IO.DirectoryNotFoundException(dir);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                popupManager.ShowError(string.Format(Localization.InstallerDesktopView_CouldNotOpenFileLocation, dir));
            }
        }

        public static void OpenEnvironmentPath(this Cyletec.NDI.UI.Dialogs.IPopupManager popupManager, IEnvironmentInfo environment)
        {
            // Without a root and a name there is no installation path to open, so the call does
            // nothing.
            if (environment == null || string.IsNullOrEmpty(environment.Root) || string.IsNullOrEmpty(environment.Name))
                return;

            string InstallPath = environment.GetInstallationPath();
            OpenDir(popupManager, InstallPath);
        }

        public static void OpenInstallationPath(this Cyletec.NDI.UI.Dialogs.IPopupManager popupManager, IRelease package, IEnvironmentInfo environment)
        {
            if (package == null || environment == null)
                return;

            // We don't know the install path, if the package is global.
            if (package.IsGlobal)
                return;

            if (string.IsNullOrEmpty(package.InstallDirectory))
                return;

            // The folder is built as root, environment name, then the package's install directory.
            string dir = System.IO.Path.Combine(environment.Root, environment.Name, package.InstallDirectory);
            
            OpenDir(popupManager, dir);
        }
    }
}
