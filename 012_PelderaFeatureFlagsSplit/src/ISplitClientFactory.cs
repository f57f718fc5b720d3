/*
 * Contract for handing out a Split client that can be disposed.
 */
using Splitio.Services.Client.Interfaces;
using System;

namespace Peldera.FeatureFlags.Split
{
    public interface ISplitClientFactory : IDisposable
    {
        ISplitClient Create();
    }
}
