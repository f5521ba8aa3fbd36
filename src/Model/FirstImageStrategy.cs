/*
 * Two choices for picking an item's image: first or biggest.
 */
namespace EvsaVia.Model
  {
  public enum FirstImageStrategy
    {
    First,
    Biggest
    }
  }
