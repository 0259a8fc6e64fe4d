/*
 * Acts as a short-lived marker that makes one rockfall. Its timer counts from 0 on each active
 * update. On every tick divisible by 3 it drops a small rock chip, at 30 it creates one
 * FallingCrystal with a crush sound, and from 40 on it destroys its own sprite. That gives 14
 * chips on ticks 0 through 39 before it removes itself.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Guardian2RockSpawnPoint : SpriteAnimator
    {
        int timer;

        public Guardian2RockSpawnPoint(Level level, TextureSprite self) : base(level, self)
        {

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            if (timer % 3 == 0)
            {
                SpawnDebris();
            }

            if (timer == 30)
            {
                SpawnCrystal();
            }

            if (timer >= 40)
            {
                self.destroy();
            }
            timer++;
        }

        void SpawnDebris()
        {
            TextureSprite rock = new TextureSprite(_spriteHandler, "levels\\dungeon2\\sprStalagmiteParticle_13x10_strip4", 13, 10);
            var spriteRend = rock.SpriteRenderer as TextureSpriteRenderer;
            // Random.Next(4) gives 0 to 3, so the source rectangle picks one of the four 13-pixel
            // frames of the strip at random.
            spriteRend.SetSourceRectX(13 * GameInfo.random.Next(4));
            rock.SpriteRenderer.loadTexture();
            rock.setOriginMiddle();
            // The z-order is int.MaxValue − 1.
            rock.zOrder = 2147483646;
            rock.angle = Utility.ToRadians(GameInfo.random.Next(360));
            level.spriteLayer.AddSprite(rock);
            FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, 0.05f, rock);
            // The chip starts fading only after a 30-step delay, fading by 0.05.
            fade.delaySteps = 30;
            rock.AddAnimator(fade);
            // Chips scatter up to 20 pixels across, from 10 left of the marker.
            rock.X = self.X - 10 + Utility.Randomize(20);
            rock.Y = self.Y;
            ParticleMovement movement = new ParticleMovement(_spriteHandler, rock);
            // Spin falls in [−2, 2), and the downward start speed in [1, 3) before gravity of 0.1
            // takes over.
            movement.rotateSpeed = (float)(-2.0d + 4.0d * GameInfo.random.NextDouble());
            movement.vspeed = (float)(1.0d + 2.0d * GameInfo.random.NextDouble());
            movement.gravity = 0.1f;
            rock.AddAnimator(movement);
        }

        void SpawnCrystal()
        {
            TextureSprite crystal = TextureSprite.CreateSprite(
                level,
                "levels\\dungeon2\\_lava\\sprFallingCrystal_37x43_strip8",
                37,
                43,
                self.X,
                self.Y,
                level.spriteLayer,
                true);
            crystal.AddAnimator(new FallingCrystal(level, crystal));
            AudioManager.PlaySoundPitched("Guardian2RockSpawnPointSpawnCrystal", "crush", 0f, 0f, true);
        }
    }
}
