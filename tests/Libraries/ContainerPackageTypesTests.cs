using Peldera.ContainerPackageTypes;
using Xunit;

namespace ScaResolver.Tests.Libraries;

public class ContainerPackageTypesTests
{
    /// <summary>
    /// The inputs are Syft package types, not package manager names.
    /// </summary>
    [Theory]
    [InlineData("java-archive", PackageManagerType.Maven)]
    [InlineData("wordpress-plugin", PackageManagerType.WordpressPlugin)]
    public void SyftTypeMapsToPackageManagerType(string syftType, PackageManagerType expected)
    {
        Assert.Equal(expected, ContainerPackageTypesManager.ConvertToPackageManagerType(syftType));
    }

    [Fact]
    public void UnknownSyftTypeMapsToNull()
    {
        // A type with no mapping yields null rather than throwing.
        Assert.Null(ContainerPackageTypesManager.ConvertToPackageManagerType("r-package"));
    }
}
