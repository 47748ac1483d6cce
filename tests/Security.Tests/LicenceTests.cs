/*
 * Checks that trial controls refuse to be built without licences, and are built once the site's
 * licence assembly is loaded. Each build runs in its own AppDomain, which is unloaded afterwards,
 * so an assembly loaded for one build cannot affect the next.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Xunit;
using static Security.Tests.TestEnvironment;

namespace Security.Tests
{
    /// <summary>Builds a control in an application domain of its own, with or without the site's licences.</summary>
    public class ControlInADomain : MarshalByRefObject
    {
        /// <summary>
        /// Only a LicenseException thrown while constructing the control becomes the returned
        /// message; any other failure propagates to the caller.
        /// </summary>
        public string Build(string typeName, string licenceAssembly)
        {
            if (licenceAssembly != null)
                Assembly.LoadFrom(licenceAssembly);
            try
            {
                Activator.CreateInstance(Type.GetType(typeName, true));
                return "built";
            }
            catch (TargetInvocationException e) when (e.InnerException is LicenseException)
            {
                return e.InnerException.Message;
            }
        }

        public static string BuildIn(string typeName, string licenceAssembly)
        {
            // The new domain copies the current setup, so it resolves assemblies from the same
            // base folder.
            AppDomain domain = AppDomain.CreateDomain("licence", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The builder is created inside the new domain, and Build runs there through the
                // MarshalByRefObject proxy.
                var builder = (ControlInADomain)domain.CreateInstanceAndUnwrap(typeof(ControlInADomain).Assembly.FullName, typeof(ControlInADomain).FullName);
                return builder.Build(typeName, licenceAssembly);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public class LicenceTests
    {
        public static readonly string SiteLicences = Path.Combine(Root, "site", "bin", "Site.dll");

        [Theory]
        [InlineData("Briderix.PowerWEB.Zoom.Zoom, Briderix.PowerWEB.Zoom.Trial")]
        [InlineData("Briderix.PowerWEB.FileUpload.Upload, Briderix.PowerWEB.FileUpload.Trial")]
        public void AControlNeedsTheLicencesThatLcCompiled(string control)
        {
            string refused = ControlInADomain.BuildIn(control, null);
            Assert.Contains("has not been added to the Project's licenses.licx file", refused);
            // The message is expected to name the type as "Type, Assembly" with one space after
            // the comma, whatever spacing the test data uses.
            Assert.Contains(control.Replace(" ", "").Replace(",", ", "), refused);

            Assert.Equal("built", ControlInADomain.BuildIn(control, SiteLicences));
        }
    }
}
