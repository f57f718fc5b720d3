using Peldera.ContainerPackageTypes;
using Xunit;

namespace ScaResolver.Tests.Libraries;

public class ContainerPackageTypesTests
{
    [Theory]
    [InlineData("npm", PackageManagerType.Npm)]
    [InlineData("deb", PackageManagerType.Oval)]
    [InlineData("java-archive", PackageManagerType.Maven)]
    [InlineData("R-package", PackageManagerType.R)]
    public void SyftTypeMapsToPackageManagerType(string syftType, PackageManagerType expected)
    {
        Assert.Equal(expected, ContainerPackageTypesManager.ConvertToPackageManagerType(syftType));
    }

    [Fact]
    public void UnknownSyftTypeMapsToNull()
    {
        Assert.Null(ContainerPackageTypesManager.ConvertToPackageManagerType("r-package"));
    }
}
