namespace Cyletec.Mugen
{
	using Cyletec.Mugen.Extensions;
	using Cyletec.NDI.Common.Models;
	using Cyletec.NDI.UI.Dialogs;
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Data;

	public class NewEnvironmentControlViewModel : InstallerWizardControlViewModelBase
	{
		/// <summary>
		/// Sentinel shown as the first toolset and matched by reference; on leaving the step it is
		/// saved as a null toolset.
		/// </summary>
		private static readonly IOption StandardToolsetOption = new Option { Name = Localization.InstallerViewModel_SdkOnlyOption };

		private ICollectionView      _platforms;
		private ICollectionView      _products;
		private ICollectionView      _toolsets;
		private IPlatform            _selectedPlatform;
		private IOption              _selectedToolset;
		private GridLength           _poductColumnWidth;
		private IProduct             _selectedProduct;

		/// <summary>
		/// Constructs an instance of an <see cref="NewEnvironmentControlViewModel"/>
		/// </summary>
		/// <param name="InstallerState">Installer state object</param>
		/// <param name="state">Application state, mostly used for showing status bar</param>
		public NewEnvironmentControlViewModel(InstallerState InstallerState, IUIApplicationState state)
			: base(InstallerState, state)
		{
		}

		/// <summary>
		/// Called when the selected platform's collection has been modified.  Will refresh the product widget.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Event arguments</param>
		private void OnSelectedPlatformsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_products != null)
			{
				// The product filter reads SelectedPlatform, so the view must be re-filtered after
				// every platform change.
				_products.Refresh();
				// Any non-null sender clears the product. The SelectedPlatform setter passes this,
				// and collection-change events pass the view.
				if (sender != null)
				{
					// if this function was called by the sender we need to reset the product.
					SelectedProduct = null;
				}
			}
		}

		/// <summary>
		/// Called when the selected product's collection has been modified.  Will refresh the toolset widget.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">Event arguments</param>
		private void OnSelectedProductsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_toolsets != null)
			{
				_toolsets.Refresh();
				// The toolset is cleared only when products exist and none is current; without
				// products the toolset keeps its value.
				if (AreAnyProductsAvailable && (_products.CurrentItem == null))
				{
					// Call this function directly as we need to call it even if there isn't an event being raised
					SelectedToolset = null;
				}
			}
		}

		/// <summary>
		/// Called when the toolset collection has been modified
		/// </summary>
		/// <param name="sender">Object changing</param>
		/// <param name="e">Event arguments</param>
		private void OnSelectedToolsetsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Called when the selected product has changed.
		/// </summary>
		/// <param name="sender">Object changing</param>
		/// <param name="e">Event arguments</param>
		private void OnSelectedProductsItemChanged(object sender, CurrentChangingEventArgs e)
		{
			var product = SelectedProduct;

			// Verify the validity of the product.  Note: we're no longer verifying a product is 
			// appropriate for the selected toolset.
			if ((product != null) && !product.IsValid)
			{
				var details = Localization.InstallerViewModel_InvalidProductHelp + "\n\n" + Localization.Labels_Product + " : " + product.Name + "\n\n";
				// A separator is added only when there are several errors. Errors "a" and "b" give
				// "a\n\nb\n\n", while a single "a" gives "a".
				product.Errors.ToList().ForEach(s => details += s + ((product.Errors.Count() > 1) ? "\n\n" : ""));
				MessagePopup.Show(Localization.InstallerViewModel_InvalidProduct, details);
				SelectedProduct = null;
				SelectedToolset = null;
			}

			if (_toolsets != null)
			{
				_toolsets.Refresh();
			}
		}

		/// <summary>
		/// Gets the collection of available platforms
		/// </summary>
		public ICollectionView Platforms
		{
			get
			{
				if (_platforms == null)
				{
					var platforms = _InstallerState.InstallerEngine
						.ActiveContext
						.Releases
						.Where(r => (!r.RecorderOnly) &&  r.IsSDK)
						.SelectMany(r => r.Platforms)
						.Distinct()
						.Where(p => !p.RecorderOnly).ToList();

					if (platforms.Any())
					{
						platforms.Sort(new PlatformOrderComparer());
					}
					_platforms = new ListCollectionView(platforms);
					_platforms.CollectionChanged += OnSelectedPlatformsCollectionChanged;

					// This runs on the first read of Platforms, so a lone platform is selected
					// through the setter, which also refreshes and resets products.
					if (_platforms.Cast<IPlatform>().Count() == 1)
					{
						SelectedPlatform = _platforms.Cast<IPlatform>().First();
					}
				}

				return _platforms;
			}
		}

		/// <summary>
		/// Gets or sets the selected Platform.  Updates the product widget. 
		/// </summary>
		public IPlatform SelectedPlatform
		{
			get { return _selectedPlatform; }
			set
			{
				this.SetProperty(ref _selectedPlatform, value);
				OnSelectedPlatformsCollectionChanged(this, null);
			}
		}

		/// <summary>
		/// Returns a filtered collection of all Toolsets.
		/// </summary>
		public ICollectionView Toolsets
		{
			get
			{
				if (_toolsets == null)
				{
					// Find all toolsets that have ever been released to populate our toolset widget
					var allToolsets = _InstallerState
						.InstallerEngine
						.ActiveContext
						.ToolsetOptions()
						.Where(o => !o.RecorderOnly).ToList();

					// The default Standard Toolset
					if (allToolsets.Any())
					{
						allToolsets.Sort(new ToolsetOrderComparer());
					}
					// Inserted after sorting so the standard option is always first, whatever the
					// comparer does.
					allToolsets.Insert(0, StandardToolsetOption);

					// Create the toolset list wrapper
					_toolsets = new ListCollectionView(allToolsets);
					_toolsets.CollectionChanged += OnSelectedToolsetsCollectionChanged;
					_toolsets.Filter = (o) =>
					{
						//First, verify everything we need to verify toolsets is selected
						// We need platforms and then we kind of just need to be sure that
						// the product exists.  We can't check validity until later since
						// the user just selected a tool set.

						if ((SelectedPlatform == null) || (AreAnyProductsAvailable && SelectedProduct == null))
						{
							return false;
						}

						var toolset = (IOption)o;

						// Always display the Standard Toolset
						if (toolset == StandardToolsetOption)
						{
							return true;
						}

						// Filter out toolsets which are not compatilbe with the selected
						// platform.
						var toolSetPlatforms = toolset.GetFamilies(false).SelectMany(f => f.GetPlatforms()).Distinct().ToList();
						if (!toolSetPlatforms.Contains(SelectedPlatform))
						{
							return false;
						}

						//Select the toolset if there are compatible SDK versions that target the
						//target platform.
						var hasSDK = _InstallerState.InstallerEngine.ActiveContext
							.SDKOptions()
							.Where(opt => !opt.RecorderOnly).ToList()
							.Any(sdk => FilterSDKFromToolset(sdk, toolset));
						if (!hasSDK)
						{
							return false;
						}

						// This has to go last because if the platform loses the product
						// this code resets the selected toolset.
						if (_InstallerState
							.InstallerEngine
							.ActiveContext
							.Products
							.GetCompatibleProducts(SelectedPlatform).Any())
						{
							if (SelectedProduct == ProductExtensions.StandardProduct)
							{
								return true;
							}

							// Gets all toolsets from all released tool sets.
							var releasedToolsets = new List<IOption>(allToolsets);
							releasedToolsets.Remove(StandardToolsetOption);

							// If the selected product doesn't have compatible
							// toolsets, don't select the toolset otherwise
							// we should be good to go.
							if (!SelectedProduct.GetCompatibleToolSets(releasedToolsets, SelectedPlatform).Contains(toolset))
							{
								return false;
							}

							return true;
						}
						else if (toolset.IsDocumentation())
						{
							// Check that there is atleast one release of the documentation compatible with the SDK if there is no products

							var sdks = toolset.GetReleases().Where(sdk => !sdk.RecorderOnly && sdk.Platforms.Contains(SelectedPlatform));

							if (!_InstallerState.InstallerEngine.ActiveContext.Releases
								.Any(r => (!r.RecorderOnly && (!sdks.Contains(r) && r.IsCompatibleWithAny(sdks)))))
							{
								return false;
							}
						}

						return true;
					};
				}

				return _toolsets;
			}
		}

		/// <summary>
		/// Gets or sets the selected Toolset.  
		/// </summary>
		public IOption SelectedToolset
		{
			get { return _selectedToolset; }
			set { this.SetProperty(ref _selectedToolset, value); }
		}

		/// <summary>
		/// Gets the collection of all valid products.
		/// </summary>
		public ICollectionView Products
		{
			get
			{
				var list = _InstallerState
					.InstallerEngine
					.ActiveContext
					.Products.ToList();

				// The view is built once and cached. Later reads return the same view and its
				// filter re-reads the current selection on each Refresh.
				if (_products == null)
				{
					list.Sort(new ProductOrderComparer());
					// Inserted after sorting so the standard product is always first.
					list.Insert(0, ProductExtensions.StandardProduct);
					_products = new ListCollectionView(list);
					_products.CollectionChanged += OnSelectedProductsCollectionChanged;
					_products.Filter = o =>
					{
						//Filter:
						//  Only list the products which are compatible with the selected platform:
						// If there are no platforms, disable the products
						if (SelectedPlatform == null)
						{
							return false;
						}

						// if the product is standard, just visible
						var product = (IProduct)o;
						if (product == ProductExtensions.StandardProduct)
						{
							return true;
						}
						// Check if current product is noproduct and if AreProductsAvailable is true
						else if (product.IsNoProduct())
						{
							if (!AreProductsAvailable)
							{
								return false;
							}
							return true;
						}

						// Invalid products pass regardless of platform, so the user can pick one
						// and get the error popup.
						if (!product.IsValid)
						{
							return true;
						}

						// If the products don't match the platform, don't show the product
						if (!product.IsCompatible(SelectedPlatform))
						{
							return false;
						}

						return true;
					};
				}

				return _products;
			}
		}

		/// <summary>
		/// Gets the grid length for the Product Panel.  Used to auto resize or disable the panel if there are no products.
		/// </summary>
		public GridLength ProductColumnWidth
		{
			get
			{
				return _poductColumnWidth;
			}
			set
			{
				_poductColumnWidth = value;
				OnPropertyChanged(nameof(ProductColumnWidth));
			}
		}

		/// <summary>
		/// Selects the first product that has the selected platform as the target.
		/// </summary>
		private void SelectFirstProduct()
		{
			if ((_products != null) && _products.Cast<IProduct>().Any())
			{
				SelectedProduct = _products.SourceCollection.Cast<IProduct>().First();
			}
		}

		/// <summary>
		/// Gets or sets the selected Product.  Refreshes the validity of the current product and the toolset widget.
		/// </summary>
		public IProduct SelectedProduct
		{
			get { return _selectedProduct; }
			set
			{
				this.SetProperty(ref _selectedProduct, value);
				// Runs after the field is set, so an invalid product shows its popup and then sets
				// SelectedProduct to null. That re-enters this setter, and the null value skips
				// the popup and only refreshes toolsets.
				OnSelectedProductsItemChanged(null, null);
			}
		}

		/// <summary>
		/// Filters an SDK option to determine if it is compatible with a toolset.
		/// </summary>
		/// <param name="sdk">The SDK to select</param>
		/// <param name="toolset">The toolset to select</param>
		/// <returns>If the toolset is compatible</returns>
		public bool FilterSDKFromToolset(IOption sdk, IOption toolset)
		{
			if (toolset == null)
			{
				return false;
			}

			// If the toolset is standard, it is compatible with all SDKs
			if (toolset == StandardToolsetOption)
			{
				// The standard toolset accepts any SDK whose families target the selected
				// platform.
				var sdkFamilies = sdk.GetFamilies(false).SelectMany(f => f.GetPlatforms()).Distinct().ToList();
				return sdkFamilies.Contains(SelectedPlatform);
			}

			// Otherwise, we need to check each SDK and see if it's compatible with what we've selected in the
			// toolset dropdown

			// Check family target platform
			var sdkFamiliesplatforms = sdk.GetFamilies(false).SelectMany(f => f.GetPlatforms()).Distinct().ToList();
			if (!sdkFamiliesplatforms.Contains(SelectedPlatform))
			{
				return false;
			}

			// Check compatibility
			var sdkFamilyCompatibleReleases = sdk.GetFamilies(false).SelectMany(f => f.GetReleases()).Select(r => r.Guid).ToList();
			var toolsetFamilyCompatibleReleases = toolset.GetFamilies(false).SelectMany(f => f.GetReleases().Cast<IRelease>()).SelectMany(r => r.CompatibleReleases.Select(cr => cr.Id)).Distinct().ToList();

			if (toolsetFamilyCompatibleReleases.Intersect(sdkFamilyCompatibleReleases).Any())
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Determines if any products are available.  If there are not products, we don't display the products grid.
		/// </summary>
		public bool AreAnyProductsAvailable
		{
			get
			{
				var val = _InstallerState.InstallerEngine.ActiveContext.Products.Any();
				// Reading this property also resizes the product column: one star when products
				// exist, zero pixels otherwise. PropertyChanged is raised on every read.
				ProductColumnWidth = val ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Pixel);
				return val;
			}
		}

		/// <summary>
		/// Determines if a product is available that matches the selected platforms.
		/// </summary>
		public bool AreProductsAvailable
		{
			get
			{
				return _InstallerState.InstallerEngine
					.ActiveContext
					.Products
					.GetCompatibleProducts(SelectedPlatform).Any();
			}
		}

		public string PlatformStepIndex
		{
			get{ return "1. ";}
		}

		public string ProductStepIndex
		{
			get { return "2. "; }
		}

		public string ToolSetStepIndex
		{
			get
			{
				// The product step is hidden without products, so the toolset step becomes step 2.
				return AreAnyProductsAvailable ? "3. " : "2. ";
			}
		}

		public override string ViewTypeName
		{
			get
			{
				return "Cyletec.Mugen.NewEnvironmentControl";
			}
		}

		/// <summary>
		/// Gets whether a platform, a toolset and, when compatible products are
		/// available, a product have been selected.
		/// </summary>
		public override bool CanGoNext
		{
			get
			{
				// A product is required only when the selected platform has compatible products.
				return SelectedPlatform != null && SelectedToolset != null && (!AreProductsAvailable || SelectedProduct != null);
			}
		}

		public override IMugenStateMachineNode GetNextStep()
		{
			// Determine which SDK we need to pick based upon toolset selected
			if ((SelectedToolset != null) &&
				(SelectedToolset.Name == "Documents") &&
				(_InstallerState.NewEnvironmentDetails.SDKOption != null) &&
				(_InstallerState.NewEnvironmentDetails.SDKOption.Name == "Documents (Foundation)"))
			{
				return WizardFlows.NewEnvironmentFlow.GetStep<DocumentationLanguageViewModel>();
			}
			else
			{
				return WizardFlows.NewEnvironmentFlow.GetStep<SDKVersionViewModel>();
			}
		}

		public override string Header
		{
			get { return Localization.Labels_DefineNewEnvironment; }
		}

		public override string Instruction
		{
			get { return Localization.Instructions_NewEnvironment; }
		}

		/// <summary>
		/// Called entering the control.  When moving forward, the platform, product and toolset are reset.
		/// 
		/// When coming back, the selections are kept because the view model is reused between different views for the same view,
		/// so the data is retained between a back / next scenario.
		/// 
		/// Any previously gathered new environment details are cleared.
		/// </summary>
		/// <param name="direction">The direction the wizard is moving in</param>
		/// <returns>The result of the base implementation</returns>
		public override async Task<bool> OnEnteringNode(WizardDirection direction)
		{
			// Clearing the cached views makes the next getter rebuild them from the current
			// ActiveContext. The setters run their change handlers, so the old views are refreshed
			// before they are dropped.
			if (direction == WizardDirection.Forward)
			{
				_platforms = null;
				SelectedPlatform = null;
				_toolsets = null;
				SelectedToolset = null;
				_products = null;
				SelectedProduct = null;
			}

			// Details are cleared in both directions, so nothing from an earlier pass survives;
			// OnExitingNode fills them again.
			if (_InstallerState.NewEnvironmentDetails != null)
			{
				_InstallerState.NewEnvironmentDetails.Platforms = null;
				_InstallerState.NewEnvironmentDetails.ToolsetOption = null;
				_InstallerState.NewEnvironmentDetails.SDKOption = null;
				_InstallerState.NewEnvironmentDetails.Product = null;
				_InstallerState.NewEnvironmentDetails.AddOns = null;
				_InstallerState.NewEnvironmentDetails.Sdk = null;
			}

			return await base.OnEnteringNode(direction);
		}

		/// <summary>
		/// Updates the currently selected toolset to the first toolset in the collection.
		/// </summary>
		private void SelectFirstToolset()
		{
			if (_toolsets != null && _toolsets.Cast<IOption>().Any())
			{
				_toolsets.MoveCurrentToFirst();
			}
		}

		public override Task<bool> OnExitingNode(WizardDirection direction)
		{
			if (direction == WizardDirection.Forward)
			{
				// Reading Toolsets builds the view if needed; the sentinel maps to null so no
				// toolset is saved.
				var toolset = (IOption)Toolsets.CurrentItem;
				toolset = toolset == StandardToolsetOption ? null : toolset;
				_InstallerState.NewEnvironmentDetails = _InstallerState.NewEnvironmentDetails ?? new NewEnvironmentDetails();

				// Control the NewEnvironmentDetails page and make sure we don't select the same stuff twice.
				var details = _InstallerState.NewEnvironmentDetails;
				// Reset first so an SDK from an earlier pass cannot leak into this one when no
				// match is found below.
				details.SDKOption = null;
				details.Toolset = null;

				// The standard product is never saved; Product keeps the null set on entry.
				if (AreProductsAvailable && SelectedProduct != ProductExtensions.StandardProduct)
				{
					details.Product = SelectedProduct;
				}

				if (toolset?.Name == "Documents")
					{
					// Null if no such SDK exists outside the recorder-only options.
					details.SDKOption = _InstallerState
						.InstallerEngine
						.ActiveContext
						.SDKOptions()
						.Where(o => !o.RecorderOnly)
						.FirstOrDefault(o => o.Name == "Documents (Foundation)");
				}
				else
				{
					// Find a valid SDK based on what the user selected
					if (toolset != null)
					{
						// The first SDK option from the toolset's SDK families wins.
						IOption sdk = toolset
							.GetFamilies(false)
							.Where(f => f.IsSDK)
							.SelectMany(f => f.Options)
							.Where(o => o.IsSdk()).FirstOrDefault();

						if (sdk != null)
						{
							details.SDKOption = sdk;
						}
					}

					if (details.SDKOption == null)
					{
						// Fallback: the lowest-Order SDK that fits SelectedToolset on the selected
						// platform. A null SelectedToolset yields null here, since
						// FilterSDKFromToolset rejects it.
						details.SDKOption = _InstallerState
							.InstallerEngine
							.ActiveContext
							.SDKOptions()
							.OrderBy(o => o.Order).FirstOrDefault(o => FilterSDKFromToolset(o, SelectedToolset) && !o.RecorderOnly);
					}
				}

				details.ToolsetOption = toolset;
				details.Platforms = new[] { SelectedPlatform };
			}
			else
			{
				// Going back clears all three selections, so the next forward entry starts from
				// nothing.
				SelectedPlatform = null;
				SelectedProduct = null;
				SelectedToolset = null;
			}

			return base.OnExitingNode(direction);
		}
	}
}
