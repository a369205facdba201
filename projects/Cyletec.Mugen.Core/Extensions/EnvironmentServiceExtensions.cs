/*
 * Creates an environment record from the new-environment details, copying name, root, product,
 * platform ids and the current time, then registers the SDK and, when its family is an SDK, the
 * toolset as a second SDK.
 */
using Cyletec.NDI.Common.Models;
using System;
using System.Linq;

namespace Cyletec.Mugen.Extensions
{
    public static class EnvironmentServiceExtensions
    {
        public static IEnvironmentInfo CreateEnvironment(this IEnvironmentService environmentService, NewEnvironmentDetails details)
        {
            var environment = environmentService.CreateEnvironment();

            environment.Name = details.Name;
            environment.Root = details.Root;
            environment.ProductName = details.Product?.DisplayName;
            // Without a product the id falls back to Guid.Empty.
            environment.ProductId = details.Product?.Id ?? Guid.Empty;
            environment.UseDate = DateTime.Now;
            environment.PlatformIds = details.Platforms.Select(p => p.Id).ToList();

            var sdk = details.Sdk;
            environment.AddSdk(sdk.Family.Id, sdk.Id);

            var toolset = details.GetToolset();            
            if (toolset != null && toolset.Family.IsSDK)
            {
                    environment.AddSdk(toolset.Family.Id, toolset.Id);
            }
            return environment;
        }
    }
}
