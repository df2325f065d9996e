/*
 * Two layout directions: vertical and horizontal.
 */
namespace ModuleConfigurator.ViewModel
{
    public enum EAlignment
    {
        Vertical,
        Horizontal
    }
}
