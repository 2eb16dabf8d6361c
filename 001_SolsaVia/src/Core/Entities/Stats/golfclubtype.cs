/*
 * One kind of golf club, with an optional Guid id, names and a type.
 */
using System;

namespace SolsaVia.Core.Entities.Stats {
    public class GolfClubType {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Type { get; set; }
    }
}
