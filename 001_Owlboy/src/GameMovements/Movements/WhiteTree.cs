/*
 * Drops lily petals from a tree's crown. While active, every 15 frames plus a random extra, it
 * takes a sprite from the shared "lillyPetals" pool. It places the petal at a random point near a
 * fixed offset from the tree's position and gives it the wind manager. The wind manager and pool
 * come from LoadAdditionalContent, which must run before Update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class WhiteTree : SpriteAnimator
    {
        int spawnTimer;

        LeafWindManager windManager;

        Owlboy.ScreenManagement.Pool<ReuseSprite> lillyPool;

        public WhiteTree(Level level, TextureSprite self) : base(level, self)
        {
            // Turning on sorting for the layer lets the fixed depths here order the tree and its
            // petals.
            self.Layer.sortList = true;
            self.zOrder = 500;
        }

        public override void LoadAdditionalContent()
        {
            windManager = level.storedSprites["LeafWindManager"].MustGetAnimator<LeafWindManager>();
            // LillyPetalSpawner requests the same pool key.
            lillyPool = Owlboy.ScreenManagement.Pool.SharedSprites<LillyPetalMovement>("lillyPetals", level, 25, "whitePixel", 1, 1);

            base.LoadAdditionalContent();
        }



        public override void Update(Sprite parent)
        {
            if (active)
            {
                // The timer starts at zero, so the first active Update drops a petal immediately.
                spawnTimer--;
                if (spawnTimer <= 0)
                {
                    spawnTimer = 15 + Utility.Randomize(15);

                    // place petal
                    var spawnPos = Geometry.ToVector(Utility.Randomize(70), Geometry.Rad(Utility.Randomize(360)));

                    // With the tree at (1000, 400) and an offset of (30, -20), the petal appears
                    // at (1184, 474).
                    float spawnX = self.X + 154 + spawnPos.X;
                    float spawnY = self.Y + 94 + spawnPos.Y;
                    var spawnedPetals = lillyPool.PlaceParticle(spawnX, spawnY, self.Layer);

                    if (spawnedPetals.HasValue)
                    {
                        var p = spawnedPetals.Value;
                        // At depth 490, the petal sorts behind the tree's 500.
                        p.self.zOrder = self.zOrder - 10;
                        var movement = p.MustGetAnimator<LillyPetalMovement>();
                        movement.SetWindManager(windManager);
                    }
                }
            }

            base.Update(parent);
        }


    }
}
