using Peldera.ContainerPackageTypes;
using Xunit;

namespace ScaResolver.Tests.Libraries;

public class ContainerPackageTypesTests
{
    [Fact]
    public void SyftTypeMapsToPackageManagerType()
    {
        Assert.Equal(PackageManagerType.Maven, ContainerPackageTypesManager.ConvertToPackageManagerType("java-archive"));
    }

    [Fact]
    public void UnknownSyftTypeMapsToNull()
    {
        Assert.Null(ContainerPackageTypesManager.ConvertToPackageManagerType("r-package"));
    }
}
