/*
 * Handles a brick that takes three GeddyBullet hits before breaking, shaking and flashing on the
 * first two. The constructor reads a linked brick id and backdrop sprite ids from the level
 * arguments, and LoadAdditionalContent turns them into references that Update and Shake use. Break
 * and Shake each pass on to the linked brick, so a chain of linked bricks reacts together, and a
 * guard in each method stops the chain looping when two bricks point at each other. Breaking sets
 * off explosions and leaves over the backdrops, destroys them and removes the brick's collision.
 */
namespace Owlboy.GameMovements.ItemMovements
{
    using GamedevUtility;
    using Owlboy.GameMovements.BulletMovements;
    using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
    using Owlboy.GameMovements.EnemyMovements;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.Shaders;
    using System.Collections.Generic;

    public class BreakablePuzzleBrick : BaseEnemyMovement
    {       
        /// <summary>
        /// Set by Shake and cleared at the start of each Update, so a brick shakes at most once per
        /// frame; this flag is also what ends the Shake recursion between two bricks linked to each
        /// other.
        /// </summary>
        private bool isShaken;
        /// <summary>
        /// Taken from the first argument; the value "none" means there is no linked brick.
        /// </summary>
        private string connectedBrickId;
        private string[] backdropIds;
        private BreakablePuzzleBrick connectedBrick;
        private List<Sprite> backdropList;

        protected Pool<ReuseSprite> leafParticles;

        /// <summary>
        /// Arguments are read by position: index 0 is the linked brick id and every later entry is
        /// a backdrop sprite id. For example ["b2", "bg1", "bg2"] links to b2 and gives two
        /// backdrops.
        /// </summary>
        public BreakablePuzzleBrick(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            this.health = 3;

            // zOrder is the negated Y, so draw depth follows vertical position.
            self.zOrder = -self.Y;
            self.SetCollisionDefinition(-12, -12, 57, 79);

            this.flashEffect = new FullColorShader(this._spriteHandler);
            this.flashEffect.LoadEffect();

            level.AddToEnemyList(self);

            this.connectedBrickId = args[0];

            this.backdropIds = new string[args.Count - 1];
            for (var i = 1; i < args.Count; i++)
            {
                this.backdropIds[i - 1] = args[i];
            }

            // Leaves come from a level-wide pool shared under the "greenLeaves" key, requested
            // with a size of 20 and the PremakeGreenLeaf factory.
            this.leafParticles = level.sharedPools.Get(
                "greenLeaves", 20, level.effects.PremakeGreenLeaf);
        }

        /// <summary>
        /// Resolves the stored ids into sprites. It must run before Update, which walks
        /// backdropList, and a linked brick id must name a stored sprite that carries a
        /// BreakablePuzzleBrick animator.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            if (this.connectedBrickId != "none")
            {
                this.connectedBrick =
                    level.storedSprites[this.connectedBrickId].MustGetAnimator<BreakablePuzzleBrick>();
            }

            this.backdropList = new List<Sprite>();

            foreach (var backdropId in backdropIds)
            {
                this.backdropList.Add(level.storedSprites[backdropId]);
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (!this.active)
            {
                return;
            }

            // Reset every frame so a hit in this frame can shake the brick again.
            this.isShaken = false;

            // While the brick shakes, each backdrop copies its offset so they move as one piece.
            if (this.Shaking)
            {
                foreach (var backdrop in this.backdropList)
                {
                    backdrop.offsetX = this.self.offsetX;
                    backdrop.offsetY = this.self.offsetY;
                }
            }

            this.UpdateFlashEffect();
            base.Update(parent);
        }

        public void Break()
        {
            // -9999 marks a brick that is already broken. It is set before the linked Break call,
            // so a brick reached again through a loop of links returns here at once.
            if (this.health <= -9999)
            {
                return;
            }

            this.health = -9999;

            AudioManager.PlaySound("breakableBrickBreak", "sndCrack");

            if (this.self.Layer != null)
            {
                this.level.effects.CreateSmallExplosion(
                    this.self.RealDestRect.Center.AsVector2(), 
                    this.self.Layer,
                    0f, -1f);
            }

            foreach (var backdropId in this.backdropIds)
            {
                var backdrop = this.level.storedSprites[backdropId];

                if (this.self.Layer != null)
                {
                    var center = backdrop.RealDestRect.Center.AsVector2();

                    this.level.effects.CreateSmallExplosion(
                        center, 
                        this.self.Layer,
                        0f, -1f);

                    // Three leaves per backdrop fly out at an angle of 225 degrees plus
                    // Utility.Randomize(90). Each starts Utility.Randomize(8f) pixels from the
                    // backdrop's center along that same angle, which also sets its velocity
                    // direction.
                    for (int i = 0; i < 3; i++)
                    {
                        var rotation = Geometry.Rad(225 + Utility.Randomize(90));

                        var p = center + Geometry.ToVector(Utility.Randomize(8f), rotation);
                        var leaf = this.leafParticles.PlaceParticle(p, this.self.Layer);

                        // The shared pool can run empty; in that case this leaf is skipped.
                        if (leaf.HasValue)
                        {
                            var leafMover = leaf.Value.MustGetAnimator<FernLeaf>();
                            leafMover.SetVelocity(3 + Utility.Randomize(1f), rotation);
                        }
                    }
                }

                backdrop.destroy();
            }

            // Only the first defined rectangle is taken out of the level's collisions.
            if (this.self.definedRectangles != null)
            {
                this.level.RemoveCollisions(this.self.definedRectangles[0]);
            }

            if (this.connectedBrick != null)
            {
                this.connectedBrick.Break();
            }

            this.self.destroy();
        }

        /// <summary>
        /// Sets flashDelay to 7, starts a 3 by 3 shake and then shakes the linked brick. With
        /// bricks A and B linked to each other, A sets isShaken and calls B; B sets its own flag
        /// and calls A, and A stops because its flag is already set.
        /// </summary>
        public void Shake()
        {
            if (!this.isShaken)
            {
                this.isShaken = true;
                this.flashDelay = 7;

                this.SetShakeAmount(3f, 3f, true);

                if (this.connectedBrick != null)
                {
                    this.connectedBrick.Shake();
                }
            }
        }

        /// <summary>
        /// Only GeddyBullet hits count. From health 3 the first two hits play a hit sound and shake
        /// the brick, and the third brings health to 0 and breaks it. Every bullet type still
        /// reaches the base handler afterwards.
        /// </summary>
        public override void bulletDamage(
            BulletMovement bullet, Sprite parent, 
            int damage, bool isProjectile, 
            LightweightBullet newBullet = null)
        {
            var type = bullet.GetBulletType;

            switch (type)
            {
                case BulletType.GeddyBullet:
                    this.health--;

                    if (this.health <= 0)
                    {
                        this.Break();
                    }
                    else
                    {
                        AudioManager.PlaySound("breakableBrickHit", "sndHit");
                        this.Shake();
                    }

                    break;
                default:
                    break;
            }

            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }
    }
}
