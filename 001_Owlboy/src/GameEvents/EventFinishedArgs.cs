/*
 * Declares only the handler delegate, taking a source object and EventFinishedArgs.
 */
namespace Owlboy.GameEvents
{
  public delegate void EventFinishedHandler(object source, EventFinishedArgs e);
}
