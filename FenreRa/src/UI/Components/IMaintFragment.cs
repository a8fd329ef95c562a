/*
 * Contract for any component that reports its tab position as an integer.
 */
namespace FenreRa.UI.Components
{
    public interface IMaintFragment
    {
        int GetTabPosition();
    }
}
