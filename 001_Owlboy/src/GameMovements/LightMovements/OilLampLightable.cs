/*
 * Runs an oil lamp that fire lights and water puts out, starting a named level event when lit. The
 * PulseLight target radius is the lit state: zero or less means unlit. bulletDamage lights the
 * lamp and passes the hit on to BaseEnemyMovement; Distinguish turns it off with dust and a sound.
 */
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements.LightMovements
{
    public class OilLampLightable : BaseEnemyMovement
    {
        PulseLight light;
        TextureSpriteAnimator anims;
        string eventName;

        bool inside = false;
        Rectangle rectInside = new Rectangle(-128, -128, 256, 256);

        public OilLampLightable(Level level, TextureSprite self, PulseLight light, TextureSpriteAnimator anims, string[] args) : base(level, self)
        {
            this.light = light;
            light.MaxRadius = 128;
            light.distinguishable = false;
            self.AddAnimator(light);
            this.anims = anims;
            // Needs at least one argument; the first is registered as an event with LevelCreator
            // and started on lighting unless it is empty.
            eventName = args[0];
            LevelCreator.AddEvent(level, eventName);

            level.AddToPickupList(self);
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Only an unlit lamp reacts to fire and only a lit one to water; the base class sees
            // the hit only when it lights the lamp.
            if (light.GetTargetRadius() <= 0)
            {
                if (bullet.fireDamage > 0)
                {
                    light.AddRadius(999f);
                    anims.setAnimation(1, false, 0);

                    base.bulletDamage(bullet, parent, damage, isProjectile);

                    if (eventName != "")
                    {
                        StartEvent(eventName);
                    }
                }
            }
            else
            {
                if (bullet.waterDamage > 0)
                {
                    Distinguish();
                }
            }

        }

        public void Distinguish()
        {
            // Does nothing when already unlit; otherwise it sets radius 0, returns to animation 0,
            // spawns five dust puffs at the lamp and plays the extinguish sound.
            if (light.GetTargetRadius() > 0)
            {
                light.SetTargetRadius(0);
                anims.setAnimation(0, false, 0);

                for (int i = 0; i < 5; i++)
                {
                    level.effects.CreateDustEffect(self.X, self.Y, 16, level.spriteLayer, 0.005f, -1f, -3f, -2f, 2f, 1f, 1);
                }

                AudioManager.PlaySound("OilLampLightableExtinguish", "sndSteamShort");
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }


    }

}
