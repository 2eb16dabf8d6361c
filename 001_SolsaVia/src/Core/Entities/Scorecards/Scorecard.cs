/*
 * Carries one scorecard as a tree of plain settable properties: club, course and marker nest
 * inside one another, each entry holds its hole scores, and each registered competition holds its
 * types and team. No member computes or checks anything except Clone. Clone writes the whole
 * object to JSON with Newtonsoft.Json and reads it back, so the returned tree is built from new
 * objects down to the hole scores.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SolsaVia.Core.Entities.Competitions;
using SolsaVia.Core.Entities.Stats;

namespace SolsaVia.Core.Entities.Scorecards {
    /// <summary>
    /// A digital scorecard: the course and marker played, the player, the playing partners'
    /// entries with their hole scores, and the competitions the round counts for.
    /// </summary>
    public class Scorecard {
        public int Id { get; set; }
        /// <summary>
        /// A separate int from Id; nothing here ties the two together.
        /// </summary>
        public int CardNo { get; set; }
        public DateTime DatePlayed { get; set; }
        public ClubRec Club { get; set; }
        public bool NineHole { get; set; }
        public bool IsWHSRatedCourse { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from an explicit false; the side match scores
        /// themselves live in SideMatchJSON.
        /// </summary>
        public bool? IsSideMatchOn { get; set; }
        /// <summary>
        /// A string, so Clone copies the text as it is, and a SideMatch object must be read from it
        /// separately.
        /// </summary>
        public string SideMatchJSON { get; set; }
        public int? StartTeeId { get; set; }
        /// <summary>
        /// Player and PlayingPartner share the PlayerRec shape; either may be null, since nothing
        /// here sets them.
        /// </summary>
        public PlayerRec Player { get; set; }
        public PlayerRec PlayingPartner { get; set; }
        public int? PlayingPartnerScorecardId { get; set; }
        public string PlayerSignature { get; set; }
        public string PlayingPartnerSignature { get; set; }
        public int? AttesterPassportId { get; set; }
        public string AttesterInfo { get; set; }
        /// <summary>
        /// A decimal?, as is PlayerRec.HandicapIndex; ScorecardPlayer carries its index as float?,
        /// so values moved between them need a conversion.
        /// </summary>
        public decimal? PrintedHandicapIndex { get; set; }
        public string TeamName { get; set; }
        public bool IsInOneScorecardPerTeamCompetition { get; set; }
        /// <summary>
        /// These lists have no initializer, so Entries and RegisteredCompetitions are null on a new
        /// Scorecard until assigned, and Clone keeps a null list null.
        /// </summary>
        public IList<ScoreEntryRec> Entries { get; set; }
        public IList<CompetitionRec> RegisteredCompetitions { get; set; }

        /// <summary>
        /// Sent beside the scorecard as "StartTees"; the service attaches it.
        /// </summary>
        public IList<Tee> StartTees { get; set; }

        /// <summary>
        /// Sent beside the scorecard as "ScorecardSettings"; the service attaches it.
        /// </summary>
        public SettingsRec ScorecardSettings { get; set; }
        /// <summary>
        /// Stats and ClubTypes ride along in Clone's JSON round trip like the fields above.
        /// </summary>
        public RoundStats Stats { get; set; }
        public IList<GolfClubType> ClubTypes { get; set; }

        /// <summary>
        /// A deep copy, made through JSON.
        /// </summary>
        public Scorecard Clone() => JsonConvert.DeserializeObject<Scorecard>(JsonConvert.SerializeObject(this));

        /// <summary>
        /// Differs from VerifyScorecardActivationCodeResponse.ClubRec, whose ClubId is a
        /// non-nullable int; the two nested types share only a name.
        /// </summary>
        public class ClubRec {
            public int? ClubId { get; set; }
            public string ClubName { get; set; }
            /// <summary>
            /// Club, Course and Marker form a chain, Club.Course.Marker, in which any link may be
            /// null.
            /// </summary>
            public CourseRec Course { get; set; }
        }

        public class CourseRec {
            public int CourseId { get; set; }
            public string CourseName { get; set; }
            public MarkerRec Marker { get; set; }
        }

        public class MarkerRec {
            public int MarkerId { get; set; }
            public string MarkerName { get; set; }
            public bool? IsBack9Course { get; set; }
        }

        /// <summary>
        /// Overlaps ScoreEntryRec's fields, but here MemberOrNonAffiliateId is int?, while the
        /// entry's is a plain int that defaults to 0.
        /// </summary>
        public class PlayerRec {
            public int? MemberOrNonAffiliateId { get; set; }
            public string Name { get; set; }
            public string Gender { get; set; }
            public decimal? HandicapIndex { get; set; }
            public int? CourseHandicap { get; set; }
            public string CourseHandicapText { get; set; }
            public bool IsGuest { get; set; }
            public int? MarkerId { get; set; }
            public string MarkerName { get; set; }
            public bool IsInternationalGolfer { get; set; }
            public string GolferID { get; set; }
            public string CentralMemberCode { get; set; }
        }

        /// <summary>
        /// One player's line on the card. ScoreEntryStageId 0 marks an entry not yet saved.
        /// </summary>
        public class ScoreEntryRec {
            public int ScoreEntryStageId { get; set; }
            public bool IsPrimary { get; set; }
            public bool Delete { get; set; }
            public int PlayerNum { get; set; }
            public string PlayerName { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public int MemberOrNonAffiliateId { get; set; }
            public bool IsGuest { get; set; }
            public decimal? HandicapIndex { get; set; }
            public string Gender { get; set; }
            public int? CourseHandicap { get; set; }
            public string CourseHandicapText { get; set; }
            public int? MarkerId { get; set; }
            public string MarkerName { get; set; }
            public bool IsInternationalGolfer { get; set; }
            public string GolferID { get; set; }
            public string GolferCountryCode { get; set; }
            public IList<HoleScoreRec> Holes { get; set; }

            public class HoleScoreRec {
                /// <summary>
                /// Same name as SideMatch.MatchScore.HoleIndex, the field that side match scores
                /// carry for each hole.
                /// </summary>
                public int HoleIndex { get; set; }
                public string HoleName { get; set; }
                public string Alias { get; set; }
                /// <summary>
                /// Par, StrokeIndex and StrokeAllocation are all nullable, so a hole may carry none
                /// of them.
                /// </summary>
                public int? Par { get; set; }
                public int? StrokeIndex { get; set; }
                public int? StrokeAllocation { get; set; }
                /// <summary>
                /// A bare int; the LengthUnit in DistanceUnit beside it says what it counts.
                /// </summary>
                public int DistanceToPin { get; set; }
                public LengthUnit DistanceUnit { get; set; }
                public int? PlayTimeMinutes { get; set; }
                public bool? IsPickup { get; set; }

                /// <summary>
                /// Null until entered.
                /// </summary>
                public short? HoleScore { get; set; }
            }
        }

        /// <summary>
        /// Id and TeeNo are separate ints; StartTees holds these records.
        /// </summary>
        public class Tee {
            public int Id { get; set; }
            public int TeeNo { get; set; }
        }

        /// <summary>
        /// The nullable flags here keep null apart from false, and MaxPlayingPartners keeps null
        /// apart from 0, so each reader picks its own default.
        /// </summary>
        public class SettingsRec {
            public int? MaxPlayingPartners { get; set; }
            public bool AllowSelectTeamPartner { get; set; }
            public string AddPlayingPartnersOptionDisabledReason { get; set; }
            public bool? EnableEnterAttesterInfoOption { get; set; }
            public string MessageOfTheDay { get; set; }
            public bool? ScoreVerificationWorkflowEnabled { get; set; }
        }

        /// <summary>
        /// A competition round the card is entered in.
        /// </summary>
        public class CompetitionRec {
            public int CompetitionId { get; set; }
            public int CompetitionRoundId { get; set; }
            public string Name { get; set; }
            public bool IsMultiRound { get; set; }
            public int RoundNo { get; set; }
            public DateTime RoundDate { get; set; }
            public string LeaderboardURL { get; set; }
            public bool AllowEditTeam { get; set; }
            public bool AllowEditTeamName { get; set; }
            public string TeamSetupReadonlyReason { get; set; }
            /// <summary>
            /// CompetitionTypes is a list, so one round can list several types, each with its own
            /// NoOfPlayers.
            /// </summary>
            public IList<CompetitionTypeRec> CompetitionTypes { get; set; }
            public Team Team { get; set; }

            public class CompetitionTypeRec {
                public int NoOfPlayers { get; set; }
            }
        }
    }
}
