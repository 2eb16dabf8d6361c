namespace SolsaVia.Core.Entities.Tracking {
    /// <summary>
    /// A position reported while tracking the speed of play.
    /// </summary>
    public interface ILocationUpdate {
    }
}
