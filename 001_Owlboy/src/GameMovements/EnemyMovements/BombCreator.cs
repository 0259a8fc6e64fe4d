/*
 * Builds and recycles Bomb particles. PremakeParticle gives each bomb a sprite, a collision box, a
 * gravity movement and a reference back to this creator, which the bomb uses to requeue itself.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BombCreator : OldEffectCreator<Bomb>
    {
        public IEnumerable<WallDestroyer> DestructibleWalls { get; set; }

        public BombCreator(Level level) : base(level) { }

        public static BombCreator GetOrNew(Level level)
        {
            // Builds a new creator on every call and passes it through Init; the result is cast
            // back to BombCreator.
            var effectCreator = new BombCreator(level);
            effectCreator = (BombCreator)Init(effectCreator, "Levels\\Hazards\\sprPirateSmallBomb_43x55", 43, 55, 20);
            return effectCreator;
        }

        protected override Bomb PremakeParticle()
        {
            var effect = GetTextureSprite();
            effect.SetCollisionDefinition(-15, 0, 30, 30);
            // Shows the second 43 px frame of the strip.
            effect.SetSourceRect(43, 0, 43, 55);
            effect.setOriginMiddle();
            var gravComp = MovementCreator.CreateGravityMovement(level, effect, 0);
            var particle = new Bomb(level, effect, gravComp, this);
            effect.AddAnimator(particle);
            effect.AddAnimator(gravComp);
            return particle;
        }
    }
}
