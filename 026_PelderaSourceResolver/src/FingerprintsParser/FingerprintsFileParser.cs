using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.Infrastructure.Json;
using Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration;
using Peldera.SourceResolver.Infrastructure.ScanMetadata;
using Peldera.SourceResolver.Interfaces.FingerprintsParser;
using Peldera.SourceResolver.PackageManagersDomain.StoreScanFiles;
using Newtonsoft.Json;
using System.IO.Abstractions;

namespace Peldera.SourceResolver.FingerprintsParser;

/// <summary>
/// Turns entries from a signature file in the scan directory into FileMetadata and places them
/// ahead of the analyzed results.
/// </summary>
public sealed class FingerprintsFileParser : IFingerprintsFileParser
{
    private readonly IExtendedLogger _logger;
    private readonly IStoreScanFiles _storeScanFiles;
    private readonly ICustomConverter _customConverter;
    private readonly IFileSystem _fileSystem;
    private readonly IScanArguments _scanArguments;
    private const string FingerprintsSignatureFileName = ".dormevia.sig";

    public FingerprintsFileParser(ICustomConverter customConverter, IFileSystem fileSystem, IExtendedLogger logger, IScanArgumentsProvider scanArgumentsProvider, IStoreScanFiles storeScanFiles)
    {
        _customConverter = customConverter;
        _fileSystem = fileSystem;
        _logger = logger;
        _storeScanFiles = storeScanFiles;
        _scanArguments = scanArgumentsProvider.GetScanArguments();
    }

    public async Task<IReadOnlyCollection<FileMetadata>> AppendResultsFromFingerprintsFile(IReadOnlyCollection<FileMetadata> analyzedFiles, string scanDir)
    {
        // This function checks if there's a fingerprints file in the provided analysis path and stores the fingerprints in it as FileMetadatas to add to the output with the other results.

        var sigFilePath = _fileSystem.Path.Combine(scanDir, FingerprintsSignatureFileName);

        // If the signature file is missing, the input collection itself is returned unchanged and
        // nothing is stored.
        if (!_fileSystem.File.Exists(sigFilePath))
        {
            _logger.Info("No signature file found, skipping ParseFingerprintsFileScanStep");
            return analyzedFiles;
        }

        // A failure to store the signature file is only logged, so parsing still goes ahead
        // without it.
        try
        {
            await _storeScanFiles.Store(scanDir, _scanArguments, new List<string> { FingerprintsSignatureFileName });
        }
        catch (Exception ex)
        {
            _logger.Error("Unexpected exception while storing manifest files", ex);
        }

        try
        {
            // Only JsonException is caught below; any other failure from reading or converting the
            // file reaches the caller.
            var sigFile = await _customConverter.DeserializeFromJsonFile<FingerprintSignatureFile>(sigFilePath);
            if (sigFile?.Fingerprints != null)
            {
                var fingerprintFilesList = ExtractToFileMetadataList(sigFile).ToList();
                _logger.Info($"Found {fingerprintFilesList.Count} signatures. Fingerprint signature file version: {sigFile.Version}, time: {sigFile.Time}");
                // Fingerprints come first and analyzed files after them, e.g. 3 fingerprints plus
                // 5 analyzed files gives 8 entries with the fingerprints at 0 to 2.
                fingerprintFilesList.AddRange(analyzedFiles);
                // We want to make sure fingerprint files are added to the file metadata array so that
                // the files that we explicitly analyzed have a higher preference than the fingerprints.
                // Calculators will keep only the first metadata object corresponding to a specific package.
                return fingerprintFilesList;
            }

            // A file that deserializes to null or has no fingerprints list falls back to the
            // analyzed files alone.
            _logger.Warning("Empty fingerprint signature file, skipping ParseFingerprintsFileScanStep");
            return analyzedFiles;
        }
        catch (JsonException e)
        {
            _logger.Error("An Error occurred while parsing fingerprint signature file", e);
            return analyzedFiles;
        }
    }

    private IEnumerable<FileMetadata> ExtractToFileMetadataList(FingerprintSignatureFile fgSigList)
    {
        Ensure.NotNull(nameof(fgSigList), fgSigList);
        Ensure.NotNull(nameof(fgSigList.Fingerprints), fgSigList.Fingerprints);

        var fileMetadataList = new List<FileMetadata>();
        var nullFingerprintsFound = false; // We don't want to report this warning for every null object, once is enough.
        foreach (var fingerprintObject in fgSigList.Fingerprints)
        {
            // Null entries are skipped rather than mapped, and a single error is logged after the
            // loop however many there were.
            if (fingerprintObject == null)
            {
                nullFingerprintsFound = true;
                continue;
            }

            fileMetadataList.Add(fingerprintObject.MapToFileMetadata(_logger));
        }
        if (nullFingerprintsFound)
        {
            _logger.Error("Signatures file contains null fingerprints");
        }

        return fileMetadataList;
    }
}
