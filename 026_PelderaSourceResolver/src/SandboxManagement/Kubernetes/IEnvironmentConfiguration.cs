/*
 * Declares the service's environment settings as properties, each tagged with ConfigurationOptions
 * to state whether a default is allowed and what it is. They cover feature toggles, the scan
 * results API client, gRPC endpoints, logging, namespaces, feature flags, Redis, Elasticsearch,
 * APM and object storage. Most are read-only; only the Storage and Minio entries at the end also
 * declare setters.
 */
using System;
using Peldera.FeatureFlags;
using Peldera.Infra;

namespace Peldera.SourceResolver.SandboxManagement.Kubernetes
{
    public interface IEnvironmentConfiguration
    {
        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool DisablePackageManagersProxy { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool EnableCommandOutputStorage { get; }

        /// <summary>
        /// A string setting with a null default, not a bool, so its accepted values are left to the
        /// code that reads it; ExtractDepth beside it defaults to 1.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string ExtractArchives { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = 1)]
        int ExtractDepth { get; }
        
        /// <summary>
        /// The only bool setting here whose declared default is true; every other bool with a
        /// default declares false.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = true)]
        bool IsKubernetes { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool IsFedrampEnvironment { get; }

        /// <summary>
        /// The only setting in this interface whose ConfigurationOptions disallow a default, and it
        /// declares no DefaultValue, so this address must come from configuration.
        /// </summary>
        [ConfigurationOptions(AllowDefault = false)]
        string ScanResultsApi { get; }

        /// <summary>
        /// The timeout defaults to 10 seconds, the retry count to 3 and the chunk setting below to
        /// 300. None of the three declares a lower or upper bound.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = 10)]
        int ScanResultsClientTimeoutInSeconds { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = 3)]
        int ScanResultsClientNumberOfRetries { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = 300)]
        int ScanResultsPostInChunks { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string SourceResolverEcr { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool StoreScanFiles { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool UseCloudStorage { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool IsBrimeDor { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "https://invalid/brimedor-domain")]
        string BrimeDorDomain { get; }

        /// <summary>
        /// The four gRPC address settings allow a default but declare no DefaultValue, unlike their
        /// neighbours.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true)]
        string CloudConnectionsGrpc { get; }

        [ConfigurationOptions(AllowDefault = true)]
        string LinkResolverGrpc { get; }

        [ConfigurationOptions(AllowDefault = true)]
        string RepostoreGrpc { get; }

        [ConfigurationOptions(AllowDefault = true)]
        string RegistriesConfigurationGrpc { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string StackName { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool EnableMetricsBucket { get; }
        
        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool EnableStdout { get; }

        /// <summary>
        /// Environment and ASPNETCORE_ENVIRONMENT are separate settings with different defaults,
        /// PPE and PROD, so they can disagree unless both are set.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "PPE")]
        string Environment { get; }
        
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "PROD")]
        string ASPNETCORE_ENVIRONMENT { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string HostType { get; }
        
        /// <summary>
        /// Separate from Logging__LogLevel__Default below: this one defaults to null, that one to
        /// Information.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string LogEventLevel { get; } 

        /// <summary>
        /// The double-underscore form matches how .NET configuration maps environment variable
        /// names to nested keys, here Logging:LogLevel:Default.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "Information")]
        string Logging__LogLevel__Default { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string LogGroupName { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string Namespace { get; }
        
        /// <summary>
        /// Unlike Namespace above, whose default is null, these two default to an empty string. The
        /// SharedVolumeClaimName in IKubernetesConfiguration is a separate setting with a different
        /// default.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string PackageManagersNamespace { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "")]
        string SharedVolumeClaimName { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string FeatureFlagsApiKey { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string FeatureFlagsLocalFileLocation { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = FeatureFlagStrategy.Splitio)]
        FeatureFlagStrategy FeatureFlagStrategy { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = "http://invalid")]
        string BelvelioFeatureFlagServiceAddress { get; }
        
         #region Redis

        /// <summary>
        /// Redis has two address groups, the main one and a Cache one, each with its own SSL flag,
        /// user and password. RedisHost and RedisPort are settings apart from both address strings.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string RedisAddresses { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool RedisSslEnabled { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string RedisUser { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string RedisPassword { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string RedisCacheAddresses { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = false)]
        bool RedisCacheSslEnabled { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string RedisCacheUser { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string RedisCachePassword { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string RedisHost { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        int RedisPort { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string RedisSharedS3Bucket { get; }

        #endregion

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string Region { get; }

        #region S3 Object Redaction

        /// <summary>
        /// The day count is held as a string with a null default, so any reader that needs a number
        /// has to parse it.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string S3ObjectsExpirationInDays { get; }

        #endregion

        #region ElasticSearch

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string ElasticHost { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string ElasticUsername { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string ElasticPassword { get; }

        /// <summary>
        /// The default is a comma-separated string; the property itself does no splitting.
        /// </summary>
        [ConfigurationOptions(AllowDefault = true, DefaultValue = "17,1115")]
        string ExcludedTenants { get; }

        #endregion

        #region ElasticAPM

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string ElasticApmEnvironment { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        int ElasticApmMaxBatchEventCount { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string ElasticApmSecretToken { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string ElasticApmServerUrls { get; }

        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string ElasticApmServiceName { get; }
        
        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        string ElasticApmServiceVersion { get; }
        
        [ConfigurationOptions(AllowDefault = true, DefaultValue = null)]
        bool EnableApm { get; }
        #endregion

        /// <summary>
        /// These storage and Minio entries declare public setters and empty-string defaults, the
        /// only members of this interface that are not read-only.
        /// </summary>
        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        public string Storage__Client { get; set; }
        
        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        public string Storage__BucketName { get; set; }

        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        public string Storage__SecondaryBuckets__Manifests__BucketName { get; set; }

        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        public string Minio__Endpoint { get; set; }

        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        public string Minio__AccessKey { get; set; }

        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        public string Minio__SecretKey { get; set; }

        [ConfigurationOptions(DefaultValue = "", AllowDefault = true)]
        public string Minio__Region { get; set; }
    }
}
