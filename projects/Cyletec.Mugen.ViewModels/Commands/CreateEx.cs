/*
 * Runs the CreateEx command, which drives the same wizard steps an interactive user would walk
 * through, but fills each form from command-line options. The constructor builds the tabs and
 * points the state machine at the first tab's entry step, so this must happen before DoCommand
 * navigates. DoCommand parses the arguments into local settings and rejects unknown or incomplete
 * options. It then moves from the local-or-megazarf choice through platform, documentation or
 * version, environment name, bundle and package selection to a summary that installs the packages.
 * It returns a single printed result line.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;

/// <summary>
/// This class defines the behavior of the CreateEx command. This command will allow the user 
/// to create an environment from the commandline. If all options pass validation, the 
/// environment will be created in the directory specified by the root parameters. If invalid
/// arguments are provided, the command will fail.
/// </summary>
namespace Cyletec.Mugen.Commands
{
    [FullParticipationWith("CommandLineParser")]
    public class CreateEx
    {
        /// <summary>
        /// Used to resolve the state machine, TabMaker and application context, both when the
        /// object is built and later during parsing and navigation.
        /// </summary>
        private readonly IUnityContainer _unityContainer;
        private readonly IMessageDispatcher _messageDispatcher;

        /// <summary>
        /// Seeds the wizard with the entry step of the first tab from CreateTabs. The casts to the
        /// concrete MugenStateMachine and to IMugenStateMachineNode throw InvalidCastException if
        /// the container or the tabs supply other types.
        /// </summary>
        public CreateEx(IUnityContainer unityContainer, IMessageDispatcher messageDispatcher)
        {
            _unityContainer = unityContainer;
            _messageDispatcher = messageDispatcher;

            var tabMaker = _unityContainer.Resolve<TabMaker>();
            var firstStep = tabMaker.CreateTabs()[0].EntryStep;

            var stateMachine = (MugenStateMachine)_unityContainer.Resolve<IMugenStateMachine>();
            stateMachine.Initialize((IMugenStateMachineNode)firstStep);
        }

        /// <summary>
        /// Runs the command.
        /// </summary>
        /// <param name="args">The parameters passed in from the commandline</param>
        /// <returns>The output of the command</returns>
        public async Task<CommandOutput> DoCommand(params string[] args) 
        {
            // A null or empty argument list fails before any parsing, because name and root can
            // never be supplied that way.
            if (args == null || args.Length == 0)
            {
                throw new Exception(String.Format(Localization.Cmd2_CLP_Cmd_MissingParam_Error, "CreateEx"));
            }

            // Unset options keep these defaults: toolset "Standard", product "All Products", empty
            // lists, and false flags. Empty strings mean "not given" in the checks further down.
            var megazarf = string.Empty;
            var platform = string.Empty;
            var toolset = "Standard";
            var version = string.Empty;
            var name = string.Empty;
            var root = string.Empty;
            var product = "All Products";
            var bundles = new List<string>();
            var releases = new List<string>();
            var locale = string.Empty;
            var unsafeEnabled = false;
            var force = false;
            var installAll = false;

            // Each option that takes a value consumes the next token with ++i, so that value is
            // never matched as an option. For example, "-n Env -r C:\e" sets name to "Env" and
            // root to "C:\e". Matching is exact and case-sensitive, and any token not listed,
            // including a stray value, reaches the default case and throws.
            for (var i = 0; i < args.Length; ++i)
            {
                switch (args[i])
                {
                    case "-megazarf":
                    case "-mz":
                    case "--megazarf":
                    case "/megazarf":
                    case "/mz":
                        {
                            // When the option is the last token there is no value to read, and
                            // args[++i] would run past the array, so this throws first.
                            if (i == args.Length - 1)
                            {
                                throw new Exception("Argument not provided for option '" + args[i] + "'");
                            }
                            // If a single-value option is repeated, the last value wins, whereas
                            // -bundle and -family add to their lists on each use.
                            megazarf = args[++i];
                            break;
                        }
                    case "-platform":
                    case "-p":
                    case "--platform":
                    case "/platform":
                    case "/p":
                        {
                            if (i == args.Length - 1)
                            {
                                throw new Exception("Argument not provided for option '" + args[i] + "'");
                            }
                            platform = args[++i];
                            break;
                        }
                    case "-toolset":
                    case "-ts":
                    case "-t":
                    case "--toolset":
                    case "/toolset":
                    case "/t":
                    case "/ts":
                        {
                            if (i == args.Length - 1)
                            {
                                throw new Exception("Argument not provided for option '" + args[i] + "'");
                            }
                            toolset = args[++i];
                            break;
                        }
                    case "-name":
                    case "-n":
                    case "--name":
                    case "/name":
                    case "/n":
                        {
                            if (i == args.Length - 1)
                            {
                                throw new Exception("Argument not provided for option '" + args[i] + "'");
                            }
                            name = args[++i];
                            break;
                        }
                    case "-root":
                    case "-r":
                    case "--root":
                    case "/root":
                    case "/r":
                        {
                            if (i == args.Length - 1)
                            {
                                throw new Exception("Argument not provided for option '" + args[i] + "'");
                            }
                            root = args[++i];
                            break;
                        }
                    case "-b":
                    case "-bundle":
                    case "--bundle":
                    case "/bundle":
                    case "/b":
                        {
                            if (i == args.Length - 1)
                            {
                                throw new Exception("Argument not provided for option '" + args[i] + "'");
                            }
                            // Bundles accumulate in order. With no -b options, an empty list is
                            // still passed to the bundle form.
                            bundles.Add(args[++i]);
                            break;
                        }
                    case "-f":
                    case "-family":
                    case "--family":
                    case "/family":
                    case "/f":
                        {
                            if (i == args.Length - 1)
                            {
                                throw new Exception("Argument not provided for option '" + args[i] + "'");
                            }
                            releases.Add(args[++i]);
                            break;
                        }
                    case "-v":
                    case "-version":
                    case "--version":
                    case "/version":
                    case "/v":
                        {
                            if (i == args.Length - 1)
                            {
                                throw new Exception("Argument not provided for option '" + args[i] + "'");
                            }
                            version = args[++i];
                            break;
                        }
                    case "--documents-locale":
                    case "-documents-locale":
                    case "/documents-locale":
                    case "-l":
                    case "-locale":
                    case "--locale":
                    case "/locale":
                    case "/l":
                        {
                            if (i == args.Length - 1)
                            {
                                throw new Exception("Argument not provided for option '" + args[i] + "'");
                            }
                            locale = args[++i];
                            break;
                        }
                    case "-us":
                    case "-unsafe":
                    case "--unsafe":
                    case "/unsafe":
                    case "/us":
                        {
                            unsafeEnabled = true;
                            break;
                        }
                    case "-force":
                    case "--force":
                    case "/force":
                        {
                            force = true;
                            break;
                        }
                    case "-install-all":
                    case "--install-all":
                    case "/install-all":
                        {
                            installAll = true;
                            break;
                        }
                    case "/a":
                    case "-a":
                    case "-acceptTerms":
                    case "--accept-terms":
                        {
                            // The context flag is set as soon as the option is parsed, so it stays
                            // set even if a later argument makes the command throw.
                            var context = _unityContainer.Resolve<IApplicationContext>();
                            context.AutoAcceptLicenseTerms = true;
                            break;
                        }
                    case "-product":
                    case "/product":
                    case "--product":
                        {
                            if (i == args.Length - 1)
                            {
                                throw new Exception("Argument not provided for option '" + args[i] + "'");
                            }
                            product = args[++i];
                        }
                        break;
                    default:
                        throw new Exception("Unrecognized option " + args[i] + ".");
                }
            }

            // Name and root are required on both the local and the megazarf paths, because each
            // path hands them to a form.
            if (string.IsNullOrEmpty(name))
            {
                throw new Exception("The -name option must be specified.");
            }
            if (string.IsNullOrEmpty(root))
            {
                throw new Exception("The -root option must be specified.");
            }

            // Every message the dispatcher passes to interceptor 120 is rethrown as an exception
            // carrying that text, which ends the command.
            _messageDispatcher.RegisterInterceptor(120, x =>
            {
                throw new Exception(x);
            });

            // Every run begins at the local-or-megazarf choice. The branch below decides which of
            // the two paths it takes.
            var localOrMegazarfViewModel = await _unityContainer.Resolve<IMugenStateMachine>().NavigateToLocalOrMegaZarfOption();
            var megazarfPath = string.Empty;
            NewEnvironmentControlViewModel newEnvViewModel;

            // If a megazarf is not specified, we will fast-forward to the local install option
            if (string.IsNullOrEmpty(megazarf))
            {
                newEnvViewModel = await localOrMegazarfViewModel.ChooseLocal();
            }
            // We are using the megazarf, so navigate to that viewmodel and use it to 
            // figure out which steps need to be skipped
            else
            {
                var exportViewModel = await localOrMegazarfViewModel.ChooseMegaZarf();
                // On the megazarf path, name, root and force go to the export form. The export's
                // full path is kept so it can be reported in the output.
                newEnvViewModel = await exportViewModel.FillOutFormAndGoNext(megazarf, name, root, force);
                megazarfPath = exportViewModel.ExportFullPath;
            }

            // Platform and product are applied on both paths. Toolset selects the branch below,
            // where only the exact string "Documents" counts as the documentation case.
            newEnvViewModel.FillOutForm(platform, product, toolset);

            BundleSelectionViewModel bundlesViewModel = null;
            AdvancedSelectionViewModel packagesViewModel = null;

            if (toolset == "Documents")
            {
                // The documentation form receives the locale, which may be empty when the option
                // was not given.
                var nextStep = await (await newEnvViewModel.GoToDocumentation()).FillOutFormAndGoNext(locale);

                if (string.IsNullOrEmpty(megazarf))
                {
                    // Without a megazarf, name and root were not yet entered, so the step after
                    // documentation is the environment-name form. That form leads on to advanced
                    // package selection.
                    packagesViewModel = await ((EnvironmentNameViewModel)nextStep).FillOutFormAndGoNext<AdvancedSelectionViewModel>(name, root);
                }
                else
                {
                    // With a megazarf, name and root were already given on the export form, so the
                    // next step is cast straight to AdvancedSelectionViewModel. The cast throws if
                    // the step is of any other type.
                    packagesViewModel = (AdvancedSelectionViewModel)nextStep;
                }
            }
            else
            {
                var versionViewModel = await newEnvViewModel.GoToVersionSelection();
                // An empty version string is passed through as is when -version was not given.
                versionViewModel.FillOutForm(version);

                if (string.IsNullOrEmpty(megazarf))
                {
                    bundlesViewModel = await (await versionViewModel.GoToEnvironmentName()).FillOutFormAndGoNext<BundleSelectionViewModel>(name, root);
                }
                else
                {
                    // On the megazarf path the environment-name form is skipped, because name and
                    // root were already submitted on the export form.
                    bundlesViewModel = await versionViewModel.GoToBundles();
                }
            }

            SummaryViewModel summaryViewModel;

            // Advanced package selection is used whenever the install-all option, any -family
            // value, or the Documents toolset is present. Because Documents always lands here,
            // packagesViewModel is already set, or is set at the GoToAdvancedPackageSelection step
            // below, before it is used.
            if (installAll || releases.Any() || toolset == "Documents")
            {
                // This conflict is only detected after the earlier wizard steps have already been
                // filled out and navigated.
                if (installAll && releases.Any())
                {
                    throw new Exception("The -install-all option cannot be used with the -family option.");
                }

                // This is null only for the Documents toolset, which already reached advanced
                // selection directly.
                if (bundlesViewModel != null)
                {
                    // The bundle choice must be committed before advanced package selection is
                    // opened; the summary it leads to must be ready (its sequence read) before the
                    // wizard can move on from it.
                    await (await bundlesViewModel.FillOutFormAndGoNext(bundles)).WaitAsync();
                    packagesViewModel = await bundlesViewModel.GoToAdvancedPackageSelection();
                }

                // Family releases, the unsafe flag and install-all are applied together on the
                // advanced selection form to produce the summary.
                summaryViewModel = await packagesViewModel.FillOutFormAndGoNext(releases, unsafeEnabled, installAll);
            }
            else
            {
                // This branch is reached only when the toolset is not Documents, so
                // bundlesViewModel was set in the version branch and is not null.
                summaryViewModel = await bundlesViewModel.FillOutFormAndGoNext(bundles);
            }

            // Installation runs before any output is built, so a failure here throws and no
            // success message is printed.
            await summaryViewModel.InstallPackages();

            var output = new CommandOutput("CreateEx");

            // The success text depends only on whether a megazarf was given. On that path it
            // reports the export path captured earlier.
            if (string.IsNullOrEmpty(megazarf))
            {
                output.PrintedResults.Add("Environment successfully created.");
            }
            else
            {
                output.PrintedResults.Add("Megazarf successfully created at '" + megazarfPath + "'.");
            }

            return output;
        }
    }
}
