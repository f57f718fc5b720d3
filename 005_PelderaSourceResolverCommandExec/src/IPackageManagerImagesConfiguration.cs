/*
 * Declares the image settings as read-only string properties, one per package manager or per
 * tool-and-runtime pairing, so callers can read them but never assign them through this interface.
 * Every property carries the same ConfigurationOptions marking, so each one allows a default and
 * names the empty string as that default.
 */
using Peldera.Infra;

namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement
{
    public interface IPackageManagerImagesConfiguration
    {
        /// <summary>
        /// A new property should copy this exact attribute so that it is marked the same way as its
        /// neighbours.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string NpmImage { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string ComposerImage { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string BowerImage { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string MavenImage { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string CocoaPodsImage { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string CpanImage { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string GoModulesImage { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string IvyImage { get; }

        /// <summary>
        /// Gradle has one property per JDK version rather than a single property with a version
        /// parameter, so supporting another JDK means adding another property here.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string GradleJdk8Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string GradleJdk11Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string GradleJdk17Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string GradleJdk21Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string GradleJdk25Image { get; }

        /// <summary>
        /// Poetry images are split by Python version in the same way as the Gradle images are split
        /// by JDK.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string PoetryPython311Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string PoetryPython312Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string PoetryPython313Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string PoetryPython314Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string RubyImage { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string SbtImage { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string YarnImage { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string NugetDotnet10Image { get; }

        /// <summary>
        /// The Pip properties follow the same per-Python-version pattern as Poetry and also include
        /// a 2.7 entry, which Poetry does not have.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string PipPython27Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string PipPython311Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string PipPython312Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string PipPython313Image { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string PipPython314Image { get; }

        /// <summary>
        /// A new package manager is added as another read-only string property with the same
        /// attribute.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string SwiftPmImage { get; }
    }
}
