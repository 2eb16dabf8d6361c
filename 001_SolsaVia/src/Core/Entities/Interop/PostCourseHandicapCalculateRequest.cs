/*
 * Empty request type for a course handicap calculation; declares no fields.
 */
namespace SolsaVia.Core.Entities.Interop {
    public class PostCourseHandicapCalculateRequest {
    }
}
