/*
 * Names a facility type with its integer and GUID identifiers and its IsWHSRated flag.
 */
using System;
using Newtonsoft.Json;

namespace SolsaVia.Core.Entities
{
    public class FacilityType
    {
        public Guid? UID { get; set; }
        public int FacilityTypeId { get; set; }
        public Guid? FacilityTypeUID { get; set; }
        public string Name { get; set; }
        public bool IsWHSRated { get; set; }
    }
}
