/*
 * Empty message type sent whenever an ItemStore's Categories array is replaced.
 */
namespace EvsaVia.Messaging
{
    public class CategoriesChanged
    {
    }
}
