/*
 * Says whether a generated file link is for download or upload.
 */
namespace Peldera.Collectors.Storage.Abstractions;

public enum LinkType
{
    Download,
    Upload
}
