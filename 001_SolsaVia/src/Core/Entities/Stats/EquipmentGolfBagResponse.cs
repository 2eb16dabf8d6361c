/*
 * Golf bag contents: a response holds a list of equipment items, and each item has an optional
 * Guid id, a brand, a model, names and a type.
 */
using System;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities.Stats {
    public class EquipmentGolfBagResponse {
        public IList<EquipmentGolfBagData> EquipmentList { get; set; }
    }

    public class EquipmentGolfBagData {
        public Guid? Id { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string ShortName { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
