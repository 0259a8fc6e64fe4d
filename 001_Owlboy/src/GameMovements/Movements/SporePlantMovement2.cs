/*
 * A SporePlantBase plant that, while anims is on animation 0 and fewer than three spores have
 * spawned, releases one after 60 updates and the rest 120 apart. Each spore flies sideways under a
 * SporeMovement2 toward a random point ahead of the plant. A hero in animation 25 or 26 within 32
 * pixels disables the plant into animation 1. Regrow starts animation 2 with a movement lock,
 * cutscene bars and camera focus, and the plant returns to animation 0 when that finishes.
 */
#region

using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;

#endregion

namespace Owlboy.GameMovements.Movements
{
    public class SporePlantMovement2 : SporePlantBase
    {
        private int currentSporeId;
        public int sporesSpawned;
        public int sporeSpawnDelay;

        public SporePlantMovement2(Level level, TextureSprite self) : base(level, self)
        {
            sporeSpawnDelay = 60;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (anims.CurrentAnimation == 0)
            {
                if (Vector2.Distance(new Vector2(parent.X, parent.Y), new Vector2(level.hero.X, level.hero.Y)) < 32f)
                    if (level.heroMove.animator.CurrentAnimation == 25 || level.heroMove.animator.CurrentAnimation == 26)
                        if (anims.CurrentAnimation != 1)
                            Disable();

                // The delay must still be positive to count down. SpawnSpore resets it to 120, so
                // spawns come at 60, then 180, then 300 updates, until sporesSpawned reaches 3.
                if (sporesSpawned < 3 && sporeSpawnDelay > 0)
                {
                    sporeSpawnDelay--;
                    if (sporeSpawnDelay <= 0)
                    {
                        sporesSpawned++;
                        SpawnSpore();
                    }
                }
            }

            if (anims.CurrentAnimation == 2)
            {
                // Plays the grow sound on frame 2 unless it is already playing, so repeated
                // updates on that frame don't stack it.
                if (anims.CurrentFrame == 2 && !AudioManager.isSoundPlaying("sndVineGrow"))
                    AudioManager.PlaySound("SporePlantGrow", "sndVineGrow");
                if (anims.AnimationFinished) anims.setAnimation(0);
            }
        }

        protected override void SpawnSpore()
        {
            // The spawn point is 32 pixels out along the plant's angle plus 270 degrees. It then
            // moves 12 more pixels to one side: 170 to 190 degrees or 350 to 370 degrees, chosen
            // when Randomize(100) is below 50.
            Vector2 pos = self.Pos + Geometry.ToVector(32f, self.angle + Geometry.Rad(270));

            float offsetY = 12f;
            float randAngle = Geometry.Rad(170f + Utility.Randomize(20f));
            if (Utility.Randomize(100) < 50) randAngle = Geometry.Rad(350f + Utility.Randomize(20f));

            pos += Geometry.ToVector(offsetY, randAngle);

            var sprite = TextureSprite.CreateSprite(level, "levels\\dungeon2\\sprSpore_29x28", 29, 28, pos, self.Layer);

            // The target lies 48 pixels plus a random extra of up to 48 along the outward
            // direction, jittered by up to 48 pixels in a random direction.
            int distance = 48 + Utility.Randomize(48);
            float angle = self.angle + Geometry.Rad(270);

            int randDistance = Utility.Randomize(48);
            float randAngle2 = Geometry.Rad(Utility.Randomize(360));

            Vector2 target = pos + Geometry.ToVector(distance, angle) + Geometry.ToVector(randDistance, randAngle2);

            var anim = new SporeMovement2(level, sprite, target, this);
            sprite.AddAnimator(anim);
            float forceDir = 1.5f + Utility.Randomize(0.5f);
            // The launch uses the side angle chosen for the offset, with force 1.5 plus up to 0.5.
            anim.SetVelocity(randAngle, forceDir);

            shakeMove.SetShake(3f, 0f);
            sporeSpawnDelay = 120;
            level.AddToEnemyList(sprite);
        }

        public void Disable()
        {
            AudioManager.PlaySound("SporePlantDisable", "punch");
            anims.setAnimation(1);
        }

        public void Regrow()
        {
            // The guard on animation 2 stops repeated calls during regrowth from re-locking
            // movement or re-requesting cutscene bars.
            if (anims.CurrentAnimation != 2)
            {
                anims.setAnimation(2);
                level.heroMove.DisableMovement("cutscene");
                level.CutsceneManager.RequestCutsceneBars("sporeplant");
                level.cam.setTarget(self);
            }
        }
    }
}
