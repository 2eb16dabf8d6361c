/*
 * Calls the stats endpoints of the API through the RestService pipeline. Each method sets the
 * bearer header, sends a GET or POST relative to .../api/v1/stats/, wraps network failures, parses
 * the body with GetResult and maps the JObject onto an entity type. The constructor passes no
 * DataCache, and none of these calls use the caching helpers. The two scorecard reads return empty
 * objects without any request while BaseApp.Features.PlayerStats is off.
 */
#region

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolsaVia.Core;
using SolsaVia.Core.Entities.Stats;
using SolsaVia.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace SolsaVia.Services.Rest
{
    public class RestStatsService : RestService, IStatsService
    {
        public RestStatsService(ISecurityManager securityManager, ISecurityContext securityContext, IAppContext appContext, IDictionary<string, string> config)
            : base(securityManager, securityContext, appContext, config)
        {
            Client.BaseAddress = new Uri(Client.BaseAddress, @"stats/");
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(@"application/json"));
        }

        /// <summary>
        /// GETs equipment/golfbag. A non-success status throws from GetResult before any mapping
        /// happens.
        /// </summary>
        public async Task<EquipmentGolfBagResponse> GetEquipmentGolfBags(CancellationToken cancellationToken)
        {
            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                response = await Client.GetAsync(@"equipment/golfbag", cancellationToken);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            // The response is disposed once GetResult has read its body.
            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                var resp = result.ToObject<EquipmentGolfBagResponse>();
                return resp;
            }
        }

        /// <summary>
        /// When the feature flag is off, returns a new, empty RoundStats without touching the
        /// header or the network.
        /// </summary>
        public async Task<RoundStats> GetRoundStats(int scorecardId, CancellationToken cancellationToken)
        {
            // Do not fire off unless practice features are turned on.
            if (!BaseApp.Features.PlayerStats) return await Task.FromResult<RoundStats>(new RoundStats());

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                // For example, scorecardId 42 requests .../stats/scorecard/42.
                response = await Client.GetAsync($"scorecard/{scorecardId}", cancellationToken);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                var resp = result.ToObject<RoundStats>();
                return resp;
            }
        }

        /// <summary>
        /// Same gating and flow as GetRoundStats, for a single hole.
        /// </summary>
        public async Task<GetScoreHoleStatResponse> GetScoreHoleStat(int scorecardId, int holeIndex, CancellationToken cancellationToken)
        {
            // Do not fire off unless practice features are turned on.
            if (!BaseApp.Features.PlayerStats) return await Task.FromResult<GetScoreHoleStatResponse>(new GetScoreHoleStatResponse());

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            try
            {
                // For example, scorecard 42 and hole 3 request .../stats/scorecard/42/3.
                response = await Client.GetAsync($"scorecard/{scorecardId}/{holeIndex}", cancellationToken);
            }
            catch (Exception ex)
            {
                throw WrapIfNetworkException(ex);
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                var resp = result.ToObject<GetScoreHoleStatResponse>();
                return resp;
            }
        }

        /// <summary>
        /// A null holeStat throws before any header work or request. The JSON body holds only the
        /// listed HoleStat properties, named as on HoleStat.
        /// </summary>
        public async Task<ScoreHoleStat> SaveHoleStat(int scorecardId, HoleStat holeStat, int? scoreHoleStatId, CancellationToken cancellationToken)
        {
            if (holeStat == null) throw new ArgumentNullException(nameof(holeStat));

            var parameters = new { holeStat.BunkerShots, holeStat.FairwayClub, holeStat.FairwayGolferEquipmentUID, holeStat.FairwayHit, holeStat.FairwayLie,
                                   holeStat.GreenClub, holeStat.GreenGolferEquipmentUID, holeStat.GreenHit, holeStat.GreenX, holeStat.GreenY, holeStat.HoleIndex, holeStat.Notes, holeStat.Penalties, holeStat.Putts, holeStat.ScorecardId };
            var json = JsonConvert.SerializeObject(parameters);

            await EnsureAuthorizationHeader();

            HttpResponseMessage response;
            // The content is disposed once the post completes, while the response is kept for
            // parsing below.
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                try
                {
                    // A null or non-positive scoreHoleStatId posts to scorecard/42; an id of 7
                    // posts to scorecard/42/7 (with scorecardId 42).
                    var requestUri = scoreHoleStatId.GetValueOrDefault() > 0 ? $"scorecard/{scorecardId}/{scoreHoleStatId.Value}" : $"scorecard/{scorecardId}";
                    response = await Client.PostAsync(requestUri, content, cancellationToken);
                }
                catch (Exception ex)
                {
                    throw WrapIfNetworkException(ex);
                }
            }

            using (response)
            {
                var result = await GetResult(response).ConfigureAwait(false);
                return result.ToObject<ScoreHoleStat>();
            }
        }
    }
}
