namespace BraraVan.Base
{
    /// <summary>
    /// A grid position that a waypoint can be placed at.
    /// </summary>
    public interface IPosition
    {
    }
}
