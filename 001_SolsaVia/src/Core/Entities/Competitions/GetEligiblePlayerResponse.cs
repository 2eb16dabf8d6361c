/*
 * Wraps the players the server offers for adding to an event registration.
 */
using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Competitions {
    public class GetEligiblePlayerResponse {
        public IList<EventRegistrationPlayer> Players { get; set; }
    }
}
