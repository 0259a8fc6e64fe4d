/*
 * Contract with Requeue and Place plus a read-write TextureSprite self property.
 */
namespace Owlboy.GameMovements.ItemMovements
{
  public interface IRecycler
  {
    void Requeue();

    void Place();

    TextureSprite self { get; set; }
  }
}
