/*
 * Gives a single suggested tee time at a club's course. It is identified by TimeSlotId and
 * SlotDateTime, carries a Confidence read from ConfidenceFactor, and implements IBookingSuggestion
 * alongside AutoBookingSuggestion.
 */
using Newtonsoft.Json;
using System;

namespace SolsaVia.Core.Entities
{
    public class BookingSuggestion : IBookingSuggestion
    {
        public Club Club { get; set; }
        [JsonProperty("ConfidenceFactor")]
        public float Confidence { get; set; }
        public Course Course { get; set; }
        [JsonProperty("SlotDateTime")]
        public DateTime Date { get; set; }
        [JsonProperty("NumberOfPlayersAllowed")]
        public int MaxPlayerCount { get; set; }
        public int? StartTee { get; set; }
        [JsonProperty("TimeSlotId")]
        public int TimeslotId { get; set; }
    }
}
