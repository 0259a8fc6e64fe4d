/*
 * Base for sprite animators that are recycled: when the sprite is destroyed, OnDestroy calls
 * Requeue so each subclass decides how to take it back. Place is an empty hook for subclasses to
 * override.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements
{
    public abstract class Recycler : SpriteAnimator, IRecycler
    {
        protected Recycler(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            Requeue();
        }

        public abstract void Requeue();

        public virtual void Place()
        {
        }
    }
}
