/*
 * Scatters lily petals at random points inside an invisible sprite's bounds while the animator is
 * active. Each spawn takes a petal from the level's shared "lillyPetals" pool and places it just
 * behind the spawner. It then hands the petal the level's wind manager. LoadAdditionalContent must
 * run before the first active Update, because it looks up the wind manager and the pool that
 * Update uses.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class LillyPetalSpawner : SpriteAnimator
    {
        int spawnTimer;

        LeafWindManager windManager;

        Owlboy.ScreenManagement.Pool<ReuseSprite> lillyPool;

        public LillyPetalSpawner(Level level, TextureSprite self) : base(level, self)
        {
            // The spawner is never drawn; only its position, size, layer and depth matter.
            self.Visible = false;
            // Starting at 1 makes the first active Update count down to zero and place a petal at
            // once.
            spawnTimer = 1;
        }

        public override void LoadAdditionalContent()
        {
            windManager = level.storedSprites["LeafWindManager"].MustGetAnimator<LeafWindManager>();
            // The same pool key is requested by WhiteTree, so both kinds of spawner draw on the
            // "lillyPetals" sprites.
            lillyPool = Owlboy.ScreenManagement.Pool.SharedSprites<LillyPetalMovement>("lillyPetals", level, 200, "whitePixel", 1, 1);
            
            base.LoadAdditionalContent();
        }



        public override void Update(Sprite parent)
        {
            if (active)
            {
                spawnTimer--;
                if (spawnTimer <= 0)
                {
                    // The next petal comes 30 frames plus a random extra later; a roll of 12 gives
                    // 42 frames.
                    spawnTimer = 30 + Utility.Randomize(30);

                    // place petal
                    int spawnX = self.X + Utility.Randomize(self.Width);
                    int spawnY = self.Y + Utility.Randomize(self.Height);
                    // The result is nullable. When it holds no sprite, nothing is placed this
                    // time, but the timer has already been reset.
                    var spawnedPetals = lillyPool.PlaceParticle(spawnX, spawnY, self.Layer);

                    if (spawnedPetals.HasValue)
                    {
                        var p = spawnedPetals.Value;
                        // Ten below the spawner's depth keeps the petal sorted behind it.
                        p.self.zOrder = self.zOrder - 10;

                        var movement = p.MustGetAnimator<LillyPetalMovement>();
                        movement.SetWindManager(windManager);
                        // Pool sprites are created as 1x1 white pixels, so this widens the drawn
                        // petal to 4 and centres its origin.
                        movement.self.SetDestinationRectWidth(4);
                        movement.self.setOriginMiddle();
                    }
                   
                }
            }

            base.Update(parent);
        }
    }
    
}
