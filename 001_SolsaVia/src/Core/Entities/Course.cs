/*
 * Describes a course and the club it belongs to. The JSON Club object is mapped onto InteropClub.
 */
using SolsaVia.Core.Entities.Interop;
using Newtonsoft.Json;
using System;

namespace SolsaVia.Core.Entities
{
    public class Course
    {
        /// <summary>
        /// Id is a non-nullable int, so Ignore leaves it at 0 when CourseId is null instead of
        /// throwing.
        /// </summary>
        [JsonProperty("CourseId", NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; set; }
        [JsonProperty("CourseName")]
        public string Name { get; set; }
        public int? ClubId { get; set; }
        public string ClubName { get; set; }
        public Guid? CourseUID { get; set; }
        public Guid? ClubUID { get; set; }
        public Guid? WHSUID { get; set; }

        [JsonProperty("Club")]
        public InteropClub InteropClub { get; set; }

        /// <summary>
        /// Starts at 0 and stays 0 when DistKM is missing; an explicit JSON null sets it to null.
        /// </summary>
        [JsonProperty("DistKM")]
        public decimal? Distance { get; set; } = 0;
        public bool IsWHSRated { get; set; }
    }
}
