/*
 * Beehive held and thrown by a TorqueBeeFarmer. Until Throw is called it does nothing by itself,
 * and the farmer moves its sprite each frame. After Throw it moves along its own velocity with a
 * downward pull and spins. It bursts after 30 frames or on touching the hero. Destroy(true)
 * releases three bee followers aimed at the hero and registers them with the thrower, whose next
 * throw waits for them. Destroy(false) only plays the explosion and smoke.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class ThrowableBeehive : SpriteAnimator
    {
        Gravity grav;

        Vector2 pos;
        Vector2 velocity;
        bool isThrown;

        int destroyTimer;

        float rotateSpeed;

        TorqueBeeFarmer throwerMove;

        public ThrowableBeehive(Level level, TextureSprite self, TorqueBeeFarmer throwerMove) : base(level, self)
        {
            // A gravity animator is attached but left inactive; thrown flight adds its own 0.5 per
            // frame to the velocity in Update instead.
            grav = MovementCreator.CreateGravityMovement(self, level);
            grav.active = false;
            self.AddAnimator(grav);
            // Counts down only once thrown, so the hive bursts at most 30 frames after Throw.
            destroyTimer = 30;

            pos = self.Pos;
            this.throwerMove = throwerMove;

        }


      

        public override void Update(Sprite parent)
        {
            if (isThrown)
            {
                // Over the full 30-frame flight this adds 15 to the vertical speed.
                velocity.Y += 0.5f;
                pos += velocity;
                self.SetPosition(pos);

                self.angle += rotateSpeed;


                destroyTimer--;
                // Either ending, timer or hero contact, always releases bees.
                if(destroyTimer <= 0)
                {
                    Destroy(true);
                }
                else if (self.CollidesWith(level.hero))
                {
                    Destroy(true);
                }
            }

            base.Update(parent);
        }

        public void Destroy(bool createBee)
        {
            if (createBee)
            {
                // A random start angle plus 120 degrees per bee spaces the three bees evenly
                // around the hive.
                float angle = Geometry.Rad(Utility.Randomize(360f));

                AudioManager.PlaySound("ThrowableBeehiveDestroy", "sndBeeSpawn");
                for (int i = 0; i < 3; i++)
                {     
                    // Each bee appears 16 pixels from the hive's position.
                    Vector2 spawnPos = self.Pos + Geometry.ToVector(16, angle);
                    angle += Geometry.Rad(120);

                    var beeLayer = level.layerDictionary["beeLayer"];
                    var beeTexture = TextureSprite.CreateSprite(level, @"Enemies\Bee\sprBee_62x59", 62, 59, spawnPos, beeLayer);
                    var beeMompott = new EnemyBeeFollower(level, beeTexture);
                    beeMompott.SetTarget(level.hero);

                    beeMompott.SetVelocity(8, angle);

                    beeTexture.SpriteAnimators.Add(beeMompott);
                    beeTexture.spriteID = "BeeThrown" + GameInfo.UniqueSpriteId;
                    level.AddToEnemyList(beeTexture);

                    // Registering the bee lets the farmer clear its throw block and start its
                    // cooldown once every bee is deleted.
                    throwerMove.AddToBeeList(beeMompott);
                }
            }

            

            level.effects.CreateExplosionEffect(self.Center.X, self.Center.Y, self.Layer);
            level.effects.CreateSmokeEffect(self.CenterX, self.CenterY, 5, 16, level.spriteLayer);

            // Effects are created from the sprite's position before it is destroyed.
            self.destroy();
        }

        public void Throw(float speed, float aimAngle)
        {
            isThrown = true;
            velocity = Geometry.ToVector(speed, aimAngle);
            rotateSpeed = Geometry.Rad(2);

            // The farmer repositions the sprite after construction, including a 16-pixel lift just
            // before the throw. Re-reading the position here starts the flight from where the hive
            // is now.
            pos = self.Pos;

        }

    }
}
