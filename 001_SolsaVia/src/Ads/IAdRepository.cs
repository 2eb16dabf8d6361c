using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core.Entities;

namespace SolsaVia.Ads
{
    /// <summary>
    /// The ads the screens show, and the advertising consent the platform asks for.
    /// </summary>
    public interface IAdRepository
    {
        /// <summary>
        /// The current ads; forceRefresh true fetches them again before they expire.
        /// </summary>
        Task<IList<AdInfo>> GetAdsAsync(bool? forceRefresh = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Asks the user for advertising consent where the platform requires it; current is the
        /// platform's screen object.
        /// </summary>
        void RequestAdsConsent(object current);
    }
}
