using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core.Entities;

namespace SolsaVia.Ads
{
    /// <summary>
    /// Keeps the ads a platform fetched until the expiry that came with them; concurrent callers
    /// share one fetch.
    /// </summary>
    public abstract class AdRepository : IAdRepository
    {
        private readonly SemaphoreSlim _fetching = new SemaphoreSlim(1, 1);
        private IList<AdInfo> _ads;
        private DateTime _expiry;

        public async Task<IList<AdInfo>> GetAdsAsync(bool? forceRefresh = null, CancellationToken cancellationToken = default)
        {
            await _fetching.WaitAsync(cancellationToken);
            try
            {
                if (_ads == null || forceRefresh == true || DateTime.UtcNow >= _expiry.ToUniversalTime())
                    (_ads, _expiry) = await GetAdsAsync(cancellationToken);
                return _ads;
            }
            finally
            {
                _fetching.Release();
            }
        }

        public virtual void RequestAdsConsent(object current)
        {
        }

        /// <summary>
        /// Fetches the ads for this device, with the time until which they stay valid.
        /// </summary>
        protected abstract Task<(IList<AdInfo>, DateTime)> GetAdsAsync(CancellationToken cancellationToken);
    }
}
