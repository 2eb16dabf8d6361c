/*
 * Holds player search results and a search hint. The result list starts as an empty list rather
 * than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities
{
    public class FindPlayersResponse
    {
        public string SearchHint { get; set; }
        public IList<FriendSearchResult> FriendSearchResults { get; set; } = new List<FriendSearchResult>();
    }
}
