/*
 * Walks the installer tab's wizard flows step by step through MugenStateMachine, each test in its
 * own Harness. StartAsync caches two Sdk versions and a Tool compatible with Sdk, signs in offline
 * and starts the machine at the tab's entry step. Each step method returns the next view model,
 * and FlowIndex and CurrentNode show where the machine stands. A refused form throws, and ErrorOf
 * returns the message while CurrentNode stays on the same step. Other tests manage an environment
 * made by CreateEx and check that the environment list's commands stay disabled while a delete
 * waits for its confirmation.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.Mugen.Commands;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.UI.Resources;
using Unity;
using Xunit;

/// <summary>
/// The two wizard flows of the installer tab, step by step through the same view models and
/// extensions CreateEx uses, with the checks of their naming steps.
/// </summary>
[Collection("NDI data")]
public class WizardTests
{
    /// <summary>
    /// The packages are written before sign-in, since the offline sign-in reads the manifest from
    /// the package cache.
    /// </summary>
    static async Task<MugenStateMachine> StartAsync(Harness h)
    {
        h.Package("Sdk", "1.0.0");
        h.Package("Sdk", "2.0.0");
        h.Package("Tool", "1.0.0", "Sdk");
        await h.SignInOfflineAsync();
        var stateMachine = (MugenStateMachine)h.Services.Resolve<IMugenStateMachine>();
        // The installer tab is the only tab, and its entry step starts the machine.
        stateMachine.Initialize(h.Services.Resolve<TabMaker>().CreateTabs().Single().EntryStep);
        return stateMachine;
    }

    /// <summary>
    /// xUnit's ThrowsAsync&lt;Exception&gt; matches only the exact type, so a step must throw a
    /// plain Exception to pass here.
    /// </summary>
    static async Task<string> ErrorOf(Func<Task> step) => (await Assert.ThrowsAsync<Exception>(step)).Message;

    [Fact]
    public async Task NewEnvironmentFlow_StepByStep_RefusesEmptyNameBadRootAndTakenName()
    {
        using (var h = new Harness())
        {
            var stateMachine = await StartAsync(h);
            var newEnvironment = await (await stateMachine.NavigateToLocalOrMegaZarfOption()).ChooseLocal();
            Assert.Equal("NewEnvironmentFlow", stateMachine.Flow.Name);
            Assert.Equal(0, stateMachine.FlowIndex);

            newEnvironment.FillOutForm("Platform", "All Products", "Standard");
            var version = await newEnvironment.GoToVersionSelection();
            Assert.Equal(1, stateMachine.FlowIndex);
            // Both cached Sdk versions are offered; they are sorted because their order is not
            // part of the check.
            Assert.Equal(new[] { "1.0.0", "2.0.0" }, version.Families.Single().Versions.Select(v => v.Item.Version).OrderBy(v => v));
            // FillOutForm throws synchronously inside the lambda, which ThrowsAsync still catches.
            Assert.Equal("Could not find version 3.0.0.", await ErrorOf(() => Task.FromResult(version.FillOutForm("3.0.0"))));
            version.FillOutForm("1.0.0");

            var name = await version.GoToEnvironmentName();
            Assert.Equal(2, stateMachine.FlowIndex);
            // A folder already named Taken under envs makes that name refused below.
            Directory.CreateDirectory(h.P("envs", "Taken"));
            // Three refusals in turn: an empty name, a relative root, and a name whose folder
            // exists.
            Assert.Equal(Localization.InstallerModel_InvalidEnvironmentName, await ErrorOf(() => name.FillOutFormAndGoNext<BundleSelectionViewModel>("", h.P("envs"))));
            Assert.Equal(Localization.InstallerModel_InvalidRootOrEnvName, await ErrorOf(() => name.FillOutFormAndGoNext<BundleSelectionViewModel>("Env1", "relative")));
            Assert.Equal(Localization.InstallerViewModel_NewInstallEnvAlreadyExist, await ErrorOf(() => name.FillOutFormAndGoNext<BundleSelectionViewModel>("Taken", h.P("envs"))));
            // None of the refusals moved the machine off the naming step.
            Assert.Same(name, stateMachine.CurrentNode);

            var bundles = await name.FillOutFormAndGoNext<BundleSelectionViewModel>("Env1", h.P("envs"));
            Assert.Equal(3, stateMachine.FlowIndex);
            // The environment being built carries the version picked earlier and the accepted
            // name.
            Assert.Equal("1.0.0", h.Services.Resolve<IInstallerState>().SelectedEnvironmentInstance.Sdks.Single().Version);
            Assert.Equal("Env1", h.Services.Resolve<IInstallerState>().SelectedEnvironmentInstance.Name);
        }
    }

    [Fact]
    public async Task NewMegaZarfFlow_StepByStep_ExportsTheSelection()
    {
        using (var h = new Harness())
        {
            var stateMachine = await StartAsync(h);
            var export = await (await stateMachine.NavigateToLocalOrMegaZarfOption()).ChooseMegaZarf();
            Assert.Equal("NewMegaZarfFlow", stateMachine.Flow.Name);
            Assert.Equal(0, stateMachine.FlowIndex);
            // Choosing the megazarf branch switches the application context into export mode.
            Assert.Equal(MegazarfMode.Export, h.Services.Resolve<IApplicationContext>().MegazarfMode);

            // An earlier archive at the path stays while the step refuses the new environment's root.
            Directory.CreateDirectory(h.P("out"));
            File.WriteAllText(h.P("out", "env1.megazarf"), "earlier export");
            // The relative root is refused: the message is shown through the dispatcher and the
            // step throws with a generic one.
            Assert.Equal("Unable to create megazarf.", await ErrorOf(() => export.FillOutFormAndGoNext(h.P("out", "env1.megazarf"), "Env1", "relative", false)));
            Assert.Contains(Localization.InstallerModel_InvalidDirectoryOrFileName, h.Messages.Shown);
            // The refused step did not touch the archive already at the path.
            Assert.Equal("earlier export", File.ReadAllText(h.P("out", "env1.megazarf")));
            Assert.Same(export, stateMachine.CurrentNode);
            var newEnvironment = await export.FillOutFormAndGoNext(h.P("out", "env1.megazarf"), "Env1", h.P("envs"), false);
            Assert.Equal(1, stateMachine.FlowIndex);

            newEnvironment.FillOutForm("Platform", "All Products", "Standard");
            // The version step and then the bundles step bring FlowIndex to 3.
            var bundles = await (await newEnvironment.GoToVersionSelection()).FillOutForm("2.0.0").GoToBundles();
            Assert.Equal(3, stateMachine.FlowIndex);
            // No bundles are picked; the summary's work is awaited before moving on to the
            // advanced package selection.
            var packages = await (await bundles.FillOutFormAndGoNext(Enumerable.Empty<string>())).WaitAndReturn(s => bundles.GoToAdvancedPackageSelection());
            var summary = await packages.FillOutFormAndGoNext(new[] { "Tool" }, false, false);
            await summary.InstallPackages();

            // Reading the archive back shows Sdk 2.0.0 from the version step next to the Tool
            // picked on the package page.
            var exported = await h.Services.Resolve<ISessionManager>().Current.CreateInstallerEngine().LoadEnvironmentDistributionMetadataAsync(
                new UserDefinedEnviromentImportConfiguration { Filename = h.P("out", "env1.megazarf") }, null, default);
            Assert.Equal(new[] { "Sdk 2.0.0", "Tool 1.0.0" }, exported.Manifest.Releases.Select(r => r.Name + " " + r.Version).OrderBy(n => n));
            Assert.Equal("Env1", exported.EnvironmentName);
        }
    }

    [Fact]
    public async Task ManagePackages_ChoosingAReleaseOnThePackagePage_SummaryInstallsIt()
    {
        using (var h = new Harness())
        {
            // Fills the harness's package cache before sign-in, so Tool 2.0.0 is available later.
            OfflineCache.Make(h.Root);
            await h.SignInOfflineAsync();
            // Creates and installs Env1 with Tool 1.0.0 through the command-line command, outside
            // the wizard.
            await h.Services.Resolve<CreateEx>().DoCommand("-name", "Env1", "-root", h.P("envs"), "-platform", "Platform", "-family", "Tool@1.0.0", "-a");
            Assert.Equal("Tool 1.0.0", File.ReadAllText(h.P("envs", "Env1", "Tool", "tool.txt")));
            var stateMachine = (MugenStateMachine)h.Services.Resolve<IMugenStateMachine>();
            await stateMachine.StartOverAtAsync(h.Services.Resolve<TabMaker>().CreateTabs().Single().EntryStep);
            var list = Assert.IsType<SelectEnvironmentControlViewModel>(stateMachine.CurrentNode);

            // Manage (on the environment chosen in the list) goes on once the list's upgrade check ends.
            list.ManageCommand.Execute(list.SelectedEnvironment);
            // Polls for up to 500 × 20 ms = 10 s until Manage leaves the list, then waits for the
            // machine to settle.
            for (int i = 0; i < 500 && stateMachine.CurrentNode == list; i++) await Task.Delay(20);
            await stateMachine.WaitAsync();
            var packages = Assert.IsType<AdvancedSelectionViewModel>(stateMachine.CurrentNode);
            var tool = packages.InstallationReleaseView.Cast<InstallationFamilyViewModel>().Single(f => f.Name == "Tool");
            // Choosing 2.0.0 is the only change before going to the summary.
            tool.VersionSelected = tool.Versions.Single(v => v.Version == "2.0.0");
            await ((SummaryViewModel)await packages.GoNext()).InstallPackages();

            // The installed file now has the 2.0.0 content, so the summary replaced the earlier
            // install.
            Assert.Equal("Tool 2.0.0", File.ReadAllText(h.P("envs", "Env1", "Tool", "tool.txt")));
        }
    }

    [Fact]
    public void EnvironmentList_DeleteAwaitingItsConfirmation_OtherActionsLeaveTheCommandsDisabled()
    {
        using (var h = new Harness())
        {
            // The environment is only recorded, not installed; the list reads it when the node is
            // entered.
            var environment = h.Services.Resolve<IEnvironmentService>().CreateEnvironment();
            environment.Name = "Env1";
            environment.Root = h.P("envs");
            h.Services.Resolve<IRecorder>().RecordEnvironment(environment);
            var list = Assert.IsType<SelectEnvironmentControlViewModel>(h.Services.Resolve<TabMaker>().CreateTabs().Single().EntryStep);
            list.OnNodeEntered(WizardDirection.Next);
            var env = list.Environments.Single().Environment;

            // Delete holds the busy flag while its confirmation popup waits for the user.
            list.DeleteEnvCommand.Execute(env);
            // Delete's confirmation is the single message popup now open, and the busy flag stays
            // held until it is answered.
            var confirmation = h.Services.Resolve<IPopupManager>().Popups.OfType<MessagePopup>().Single();
            // Each command is executed while delete waits, and each reports that it cannot run.
            list.UpdateEnvironmentCommand.Execute(env);
            Assert.False(list.UpdateEnvironmentCommand.CanExecute(env));
            list.DeleteEnvCommand.Execute(env);
            Assert.False(list.DeleteEnvCommand.CanExecute(env));
            list.ManageCommand.Execute(env);
            Assert.False(list.ManageCommand.CanExecute(env));

            // Answering No ends the delete and clears the busy flag, so delete can run again.
            confirmation.Buttons.Single(b => b.Text == Labels.No).Command.Execute(null);
            Assert.True(list.DeleteEnvCommand.CanExecute(env));
        }
    }
}

static class SummaryExtensions
{
    /// <summary>
    /// Lets a step chain await the summary's pending work and then continue with the next step from
    /// it.
    /// </summary>
    public static async Task<T> WaitAndReturn<T>(this SummaryViewModel summary, Func<SummaryViewModel, Task<T>> next)
    {
        await summary.WaitAsync();
        return await next(summary);
    }
}
