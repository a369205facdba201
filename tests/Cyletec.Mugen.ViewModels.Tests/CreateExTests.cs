/*
 * Runs the CreateEx command through the Harness container. One test builds an environment from two
 * cached packages after an offline sign-in; the other checks argument errors and that they leave
 * the wizard on its entry step.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.Mugen.Commands;
using Unity;
using Xunit;

/// <summary>CreateEx end to end: the wizard view models driven headless over the engine.</summary>
[Collection("NDI data")]
public class CreateExTests
{
    [Fact]
    public async Task CreateEx_CreatesEnvironmentFromCache()
    {
        using (var h = new Harness())
        {
            h.Package("Sdk", "1.0.0");
            // Tool names Sdk as compatible, while Sdk has no compatibilities and so is the SDK.
            h.Package("Tool", "1.0.0", "Sdk");
            await h.SignInOfflineAsync();

            // The root lies in the harness's temp folder, so the environment is created in
            // envs/Env1 and each package in a subfolder named after it.
            var output = await h.Services.Resolve<CreateEx>().DoCommand("-name", "Env1", "-root", h.P("envs"), "-platform", "Platform", "-install-all", "-a");

            Assert.Equal("Environment successfully created.", output.PrintedResults.Single());
            // Each cached package installs a tool.txt holding its name and version, so these reads
            // show that both packages were extracted.
            Assert.Equal("Sdk 1.0.0", File.ReadAllText(h.P("envs", "Env1", "Sdk", "tool.txt")));
            Assert.Equal("Tool 1.0.0", File.ReadAllText(h.P("envs", "Env1", "Tool", "tool.txt")));
            // The recorder must list the new environment as well as having its files on disk.
            Assert.Contains(h.Services.Resolve<IRecorder>().Environments, e => e.Name == "Env1");
        }
    }

    [Fact]
    public async Task CreateEx_RefusesBadArguments_BeforeTouchingTheWizard()
    {
        using (var h = new Harness())
        {
            var createEx = h.Services.Resolve<CreateEx>();

            Assert.Equal("The -name option must be specified.", (await Assert.ThrowsAsync<Exception>(() => createEx.DoCommand("-root", h.P("envs")))).Message);
            Assert.Equal("Unrecognized option -bogus.", (await Assert.ThrowsAsync<Exception>(() => createEx.DoCommand("-bogus"))).Message);
            Assert.Equal("Argument not provided for option '-root'", (await Assert.ThrowsAsync<Exception>(() => createEx.DoCommand("-name", "Env1", "-root"))).Message);
            // The state machine still sits on InstallOptionsViewModel, so none of the three errors
            // advanced the wizard.
            Assert.IsType<InstallOptionsViewModel>(h.Services.Resolve<IMugenStateMachine>().CurrentNode);
        }
    }
}
