/*
 * Makes a breakable platform for the Guardian3 fight. The constructor gives it a unique ID and a
 * collision box on the side it faces, then adds it to the level's obstacles as a platform. Content
 * loading hands it to the Guardian3Movement stored as "Guardian3". DestroyPlatform takes it out of
 * the obstacles, plays sound and smoke, throws two debris pieces and destroys the sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Guardian3Platform : SpriteAnimator
    {
        public Guardian3Platform(Level level, TextureSprite self) : base(level, self)
        {
            self.spriteID = "platform" + GameInfo.UniqueSpriteId;
            // Flipped platforms put the 54-pixel-wide box left of the origin (X -54 to 0) instead
            // of right of it (0 to 54); both cover 13 to 29 pixels below the origin.
            if (self.IsFlipped)
            {
                self.SetCollisionDefinition(-54, 13, 54, 16);
            }
            else
            {
                self.SetCollisionDefinition(0, 13, 54, 16);
            }

            self.IsPlatform = true;
            // The collision box doubles as the single obstacle rectangle, so what the hero lands
            // on matches the collision shape.
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = self.collisionDefinition;
            level.AddToObstacleList(self);
        }

        public void DestroyPlatform()
        {
            AudioManager.PlaySound("Guardian3PlatformDestroy", "crush");
            // Removing it from the obstacle list before the effects means nothing can stand on the
            // platform once destruction starts.
            level.RemoveFromObstacleList(self);
            level.effects.CreateSmokeEffect(self.X, self.Y, 3, 16, "spirteLayer");
            TextureSprite debris = TextureSprite.CreateSprite(level,
                "Levels\\Dungeon3\\basementPlatformDebris_35x24_strip4", 35, 24, self.X - 8, self.Y, level.spriteLayer,
                true);
            // Each debris piece gets randomized speeds; the second value is always negative, from
            // -3 to -6 if the roll spans 0 to 3.
            debris.AddAnimator(new ParticleMovement(level, debris, false, 2 - Utility.Randomize(4),
                -(3 + Utility.Randomize(3)), 2 - Utility.Randomize(4), 0.2f));
            debris = TextureSprite.CreateSprite(level, "Levels\\Dungeon3\\basementPlatformDebris_35x24_strip4", 35, 24,
                self.X + 8, self.Y, level.spriteLayer, true);
            debris.AddAnimator(new ParticleMovement(level, debris, false, 2 - Utility.Randomize(4),
                -(3 + Utility.Randomize(3)), 2 - Utility.Randomize(4), 0.2f));

            self.destroy();
        }

        public override void LoadAdditionalContent()
        {
            Guardian3Movement boss = level.storedSprites["Guardian3"].GetAnimator<Guardian3Movement>();
            boss.AddToPlatformList(this);
            base.LoadAdditionalContent();
        }
    }
}
