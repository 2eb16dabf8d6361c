namespace SolsaVia.Core.Entities.Scorecards {
    public class VerifyScorecardActivationCodeResponse {
        public bool Valid { get; set; }

        /// <summary>
        /// The club the code belongs to.
        /// </summary>
        public ClubRec Club { get; set; }

        public class ClubRec {
            public int ClubId { get; set; }
            public string ClubName { get; set; }
        }
    }
}
