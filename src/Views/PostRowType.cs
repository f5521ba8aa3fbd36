/*
 * Declares four named layout values for a post row.
 */
namespace EvsaVia.Views
{
    public enum PostRowType
    {
        Big,
        Left,
        Right,
        Double,
    }
}
