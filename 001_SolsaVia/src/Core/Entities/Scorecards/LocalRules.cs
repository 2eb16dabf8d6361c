/*
 * Holds local rules as an HTML string in RulesHtml.
 */
namespace SolsaVia.Core.Entities.Scorecards {
    public class LocalRules {
        public string RulesHtml { get; set; }
    }
}
