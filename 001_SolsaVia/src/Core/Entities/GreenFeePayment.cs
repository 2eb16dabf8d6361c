/*
 * Describes a green-fee payment for a course on a date: the payer's name and contact details and
 * one entry per player. With no JSON attributes, the property names serve as the JSON field names.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities
{
    public class GreenFeePayment
    {
        public int ClubId { get; set; }
        public int CourseId { get; set; }
        public string CourseName { get; set; }
        public string OwnerFirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string ContactPhone { get; set; }
        public bool? IsNineHole { get; set; }
        public DateTime Date { get; set; }
        public IList<GreenFeePaymentEntry> Entries { get; set; }
        public int MaxPlayerCount { get; set; }
        public int? PaymentId { get; set; }
    }
}
