/*
 * Keeps one fuse enemy alive at a time at the spawner's position. After Activate, each update
 * spawns a fuse if none exists or the current one has been deleted, with a 60-update cooldown
 * between fuses. When built with arguments, the spawner is tied to a torch sprite, which is found
 * by ID in LoadAdditionalContent. The cooldown then only runs while that torch's animation is 1 or
 * 2, and each fuse is told to target the torch with the snuff delay. LightCurrentFuse forwards a
 * light-up to the live fuse.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.LightMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SpawnerFuse : SpriteAnimator
    {
        int fusesSpawned;
        int spawnCooldown;
        Rectangle patrolArea;

        string existingFuseName;
        string activeOnEvent;

        JugWaterParticleController jugParticles;
        /// <summary>
        /// Pool pre-filled with 35 reusable water-drop sprites from the level's effects factory.
        /// </summary>
        Pool<ReuseSprite> waterDrops;
        
        int torchSnuffDelay;
        string torchId;
        EnemyFuseMovement currentFuse;
        TorchLightable torch;

        public SpawnerFuse(Level level, TextureSprite self) : base(level, self)
        {
            waterDrops = new Pool<ReuseSprite>(35, level.effects.PremakeWaterdrop);

            // Every fuse's patrol area comes from the spawner's first defined rectangle, so the
            // sprite needs at least one.
            patrolArea = self.definedRectangles[0];
        }

        public SpawnerFuse(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            // args[0] is the torch sprite ID; args[1], if present, overrides the default
            // 120-update snuff delay.
            torchId = args[0];
            torchSnuffDelay = 120;
            if (args.Count > 1)
            {
                torchSnuffDelay = args[1].AsInt();
            }
        }

        public override void LoadAdditionalContent()
        {
            // The ID is only resolved to the TorchLightable animator at load time. Without an ID,
            // torch stays null and spawning ignores torch state.
            if (torchId.IsNotNull())
            {
                torch = level.npcList[torchId].MustGetAnimator<TorchLightable>();
            }

            base.LoadAdditionalContent();
        }

        public void Activate()
        {
            active = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                if (currentFuse != null) // Fuse has been spawned
                {
                    if (currentFuse.self.ShouldDelete()) // Fuse has been ejected
                    {
                        TrySpawnFuse();
                    }
                }
                else
                {
                    if (currentFuse == null) // No fuse has previously spawned
                    {
                        TrySpawnFuse();
                    }
                }
            }
        }

        private void TrySpawnFuse()
        {
            // spawnCooldown starts at 0, so the first call takes it to -1 and spawns at once; each
            // spawn then resets it to 60. Because it only ticks while a fuse is needed, a
            // replacement appears about 60 updates after the old fuse is deleted.
            if (torch != null)
            {
                // While the torch shows any other animation, the cooldown is frozen rather than
                // reset.
                if (
                    torch.self.Animator.CurrentAnimation == 1 ||
                    torch.self.Animator.CurrentAnimation == 2)
                {
                    // Tick cooldown and spawn next fuse
                    spawnCooldown--;
                    if (spawnCooldown <= 0)
                    {
                        spawnCooldown = 60;
                        AddFuse();
                    }
                }
            }
            else
            {
                spawnCooldown--;
                if (spawnCooldown <= 0)
                {
                    spawnCooldown = 60;
                    AddFuse();
                }
            }
        }

        private void AddFuse()
        {
            // The spot sound plays only when the spawner is inside the view.
            if (self.IsInsideView(level))
            {
                AudioManager.PlaySound("FuseSpto", "spot", 6f);
            }
            TextureSprite fuse = TextureSprite.CreateSprite(level, "Enemies\\Fuse\\spr_Fuse_87x74",
                87, 74, self.X, self.Y, level.spriteLayer, true);
            // IDs are the spawner ID plus Fuse and a running count: Fuse0, Fuse1, and so on.
            fuse.spriteID = self.spriteID + "Fuse" + fusesSpawned.ToString();
            fusesSpawned++;

            currentFuse = new EnemyFuseMovement(level, fuse);
            currentFuse.SetPatrolArea(patrolArea);
            fuse.AddAnimator(currentFuse);
            if (torch != null)
            {
                currentFuse.SetTargetTorch(torchSnuffDelay, torch);
            }
            fuse.Animator.setAnimation("fly", false, 0);
            // Starts fully transparent and is faded in by the attached FadeInSprite.
            fuse.Alpha = 0;
            fuse.AddAnimator(new FadeInSprite(_spriteHandler, 0.1f, fuse));
            level.AddToEnemyList(fuse);
        }

        public void LightCurrentFuse()
        {
            // Does nothing if no fuse has spawned yet or the current one has been deleted.
            if(currentFuse != null && !currentFuse.self.ShouldDelete())
            {
                currentFuse.LightUp();
            }
        }
    }
}
