/*
 * Carries one set of course search results with the facility types, and HasMoreResults says
 * whether further results exist.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolsaVia.Core.Entities
{
    public class FindAvailableCourseResponse
    {
        public IList<Course> Courses { get; set; }
        public IList<FacilityType> FacilityTypes { get; set; }
        public bool HasMoreResults { get; set; }
    }
}
