/*
 * Autofac module wiring folder analysis: the analyzer, archive extraction, the extractor factory
 * with its three extractors, and fingerprinting with one collector. The configuration-file
 * provider is scoped per lifetime scope, so every consumer in one scope shares a single instance.
 * The three types registered as IFileExtractor all reach the factory's IEnumerable in registration
 * order, so Zip is tried before Gz and Rpm.
 */
using Autofac;
using Peldera.SourceResolver.FolderAnalysis.FileExtract;
using Peldera.SourceResolver.FolderAnalysis.FileExtract.Extractors;
using Peldera.SourceResolver.FolderAnalysis.FingerprintCollectors;

namespace Peldera.SourceResolver.FolderAnalysis;

public sealed class FolderAnalysisRegistrar : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<FolderAnalyzer>().As<IFolderAnalyzer>();
		// Shared by whoever registers configuration files during a scan and the scan executor.
		builder.RegisterType<ConfigurationFileMetadataProvider>().As<IConfigurationFileMetadataProvider>().InstancePerLifetimeScope();
		builder.RegisterType<CompressedFileExtractor>().As<ICompressedFileExtractor>();
		builder.RegisterType<FileExtractorFactory>().As<IFileExtractorFactory>();
		builder.RegisterType<ZipFileExtractor>().As<IFileExtractor>();
		builder.RegisterType<GzFileExtractor>().As<IFileExtractor>();
		builder.RegisterType<RpmFileExtractor>().As<IFileExtractor>();
		builder.RegisterType<FingerprintService>().As<IFingerprintService>();
		builder.RegisterType<Sha1FingerprintCollector>().As<IFingerprintCollector>();
	}
}
