/*
 * Runs three scripted scenes: a ferry that glides into place carrying two musician NPCs, an
 * elevator that eases down with a passenger, and a ferry of soldiers that drifts and bobs. Each
 * animator owns its attached sprites and moves them every update from its own sprite's position.
 * It also copies its shake offset onto them so they move as one. The two glide scenes drive a
 * 0-to-1 factor through a sine ease and fire a shake when it reaches 1. The elevator fetches its
 * passenger in LoadAdditionalContent, which must run before its first Update.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AdventFerryMusicVideo : SpriteAnimator
    {
        private readonly TextureSprite sprFerryMan;
        private readonly TextureSprite underlay;
        private readonly ShakerMovement shakeMove;

        /// <summary>
        /// Progress of the glide from startPos to targetPos, from 0 to 1. Start resets it to 0, and
        /// Update advances it only while active.
        /// </summary>
        private float factor;
        private Vector2 targetPos;
        private Vector2 startPos;
        private TextureSprite sprGeddy;
        private TextureSprite sprMandolyn;

        public AdventFerryMusicVideo(Level level, TextureSprite self)
            : base(level, self)
        {
            // The underlay and ferryman use the same offsets from the ferry that Update reapplies
            // later, and they are drawn one zOrder below the ferry.
            underlay = TextureSprite.CreateSprite(_spriteHandler, "Misc\\boatUnderlay_233x46",
                233, 46, self.X + 3, self.Y - 64, self.Layer, true);
            underlay.setOriginBottom();
            underlay.zOrder = self.zOrder - 1;

            sprFerryMan = TextureSprite.CreateSprite(_spriteHandler, "Characters\\Ferryman\\spr_Ferryman_63x74",
                63, 74, self.X - 81, self.Y - 67, self.Layer, true);
            sprFerryMan.setOriginBottom();
            sprFerryMan.zOrder = self.zOrder - 1;

            sprGeddy = TextureSprite.CreateSprite(level, "mechanic",
                64, 70, self.X, self.Y, self.Layer, true);
            sprGeddy.setOriginBottom();
            sprGeddy.zOrder = self.zOrder - 1;
            sprGeddy.Animator = AnimationCreator.CreateMechanicAnims(level.sprites, sprGeddy);
            sprGeddy.Animator.setAnimation("flailLoop", false, 0);
            sprGeddy.spriteID = "Geddy";
            sprGeddy.setOriginBottom();
            // Geddy and Mandolyn are registered in the level's NPC list under their spriteIDs, so
            // they can be looked up by name like other NPCs.
            level.AddToNpcList(sprGeddy);

            sprMandolyn = TextureSprite.CreateSprite(level, "mandolyn",
                96, 96, self.X, self.Y, self.Layer, true);
            sprMandolyn.setOriginBottom();
            sprMandolyn.zOrder = self.zOrder - 1;
            sprMandolyn.Animator = AnimationCreator.CreateMandolynAnims(level.sprites, sprMandolyn);
            sprMandolyn.Animator.setAnimation("playMandolyn", false, 0);
            sprMandolyn.spriteID = "Mandolyn";
            level.AddToNpcList(sprMandolyn);

            // This is the same collision box and the same pair of obstacle rectangles that Ferry
            // uses, relative to the sprite: a 210-wide deck band and a narrow 16x32 block at x
            // 110.
            self.SetCollisionDefinition(-80, -68, 180, 20);

            self.ObstacleCollisionList = new Rectangle[2];
            self.ObstacleCollisionList[0] = new Rectangle(-100, -63, 210, 40);
            self.ObstacleCollisionList[1] = new Rectangle(110, -90, 16, 32);

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            level.AddToObstacleList(self);

            // targetPos keeps the placed position, and the ferry is moved 200 px left and 64 px
            // down to startPos. Because factor starts at 0, every update before Start keeps it
            // there.
            targetPos = self.Pos;
            startPos = self.Pos + new Vector2(-200f, 64f);
            self.SetPosition(startPos);
            self.Layer.sortList = true;
            active = false;
        }

        public override void Update(Sprite parent)
        {
            // The position is recomputed from factor on each update rather than accumulated, and
            // the int casts truncate it to whole pixels.
            Vector2 pos = Tween.ByFunction(startPos, targetPos, factor, Tween.EaseOutSine);
            self.SetPosition((int)pos.X, (int)pos.Y);
            sprFerryMan.SetPosition(self.X - 81, self.Y - 67);
            underlay.SetPosition(self.X + 3, self.Y - 64);

            // Mandolyn follows the boat only during the glide. Once factor reaches 1, she stays
            // wherever the last update placed her.
            if (factor < 1f)
            {
                sprMandolyn.SetPosition(self.X + 16, self.Y - 58);
            }

            sprGeddy.SetPosition(self.X + 70, self.Y - 68);
            sprFerryMan.Offset = self.Offset;
            underlay.Offset = self.Offset;
            sprGeddy.Offset = self.Offset;
            sprMandolyn.Offset = self.Offset;

            // The attached sprites are positioned above this check, so they track the ferry even
            // while the scene is idle. Only the glide and the base update wait for Start.
            if (!active)
            {
                return;
            }

            if (factor < 1f)
            {
                // At 0.0025 per update, the glide lasts 400 updates. The landing shake and
                // animation changes fire once, because later updates skip this block.
                factor = Utility.StepTowards(factor, 0.0025f, 1f);
                if (factor >= 1f)
                {
                    shakeMove.SetShake(0f, 3f);
                    sprGeddy.Animator.setAnimation("scared", false, 0);
                    sprMandolyn.Animator.setAnimation("holsterMandolyn", false, 0);
                }
            }

            base.Update(parent);
        }

        /// <summary>
        /// Calling this again replays the scene: factor returns to 0, which puts the ferry back at
        /// startPos on the next update.
        /// </summary>
        public void Start()
        {
            active = true;
            factor = 0f;
        }
    }

    public class AdventMusicVidElevator : SpriteAnimator
    {
        private float factor;
        private ShakerMovement shakeMove;
        private TextureSprite npcAboard;
        /// <summary>
        /// This is the resting Y. The descent always runs from 300 px above it, whatever Y the
        /// sprite was placed at.
        /// </summary>
        private int targetY = 1365;

        public AdventMusicVidElevator(Level level, TextureSprite self) : base(level, self)
        {
            // This lifts the sprite before any update. Once active, Update overwrites Y from
            // targetY instead.
            self.Y -= 300;
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
        }

        public override void LoadAdditionalContent()
        {
            // The level must contain an NPC registered as Kid, because Update repositions it on
            // every update.
            npcAboard = level.npcList["Kid"] as TextureSprite;
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (active && factor < 1f)
            {
                // At 0.005 per update the descent takes 200 updates, and Y is eased from 1065 to
                // 1365.
                factor = Utility.StepTowards(factor, 0.005f, 1f);
                self.Y = (int) Tween.ByFunction(targetY - 300, targetY, factor, Tween.EaseOutSine);
                if (factor >= 1f)
                {
                    shakeMove.SetShake(0f, 3f);
                }
            }

            // The passenger is pinned to the elevator on every update, whether or not the descent
            // is running.
            npcAboard.SetPosition(self.X - 3, self.Y - 29);
            npcAboard.Offset = self.Offset;
            base.Update(parent);
        }
    }

    internal class EscapingFerry : SpriteAnimator
    {
        /// <summary>
        /// These are parallel arrays: offsets[i] is soldier i's fixed displacement from the ferry.
        /// </summary>
        private readonly TextureSprite[] soldiers;
        private readonly Vector2[] offsets;

        /// <summary>
        /// x and y hold the ferry's unrounded position, and sinstep holds the bob phase. The
        /// velocities ease toward the public targets.
        /// </summary>
        private float sinstep;
        private float velocityX;
        private float velocityY;
        private float x;
        private float y;

        public float targetVelocityX;
        public float targetVelocityY;

        public EscapingFerry(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
            // These locals shadow the x and y fields and serve as a spawn cursor for the soldiers.
            var x = self.RealDestRect.X + 40;
            var y = self.RealDestRect.Y + 50;

            soldiers = new TextureSprite[7];
            offsets = new Vector2[7];
            for (var i = 0; i < 7; i++)
            {
                var spr = Utility.Randomize(1f) < 0.5f
                    ? "Characters\\AdventSoldier\\spr_MaleSoldier_75x70"
                    : "Characters\\AdventSoldier\\spr_FemaleSoldier_75x70";

                // The first soldier stands 10 px higher. After it the cursor advances 50 px, then
                // 20 px per soldier, giving base offsets of 0, 50, 70, 90 and so on up to 150,
                // before jitter. Every soldier after the first is flipped.
                var additionalHeight = i == 0 ? -10 : 0;
                var layer = level.layerDictionary["backspriteLayer"];
                TextureSprite spawned = TextureSprite.CreateSprite(level, spr, 75, 70,
                    x + Utility.Randomize(3), y + Utility.Randomize(3) + additionalHeight, layer, true);
                spawned.setOriginBottom();
                spawned.spriteID = "FerrySoldier" + i;
                ShakerMovement shaker = new ShakerMovement(level, spawned);
                spawned.AddAnimator(shaker);
                spawned.CreateAnimations(level, 3, false, null);
                spawned.DefineAnimation(0, -1, 0, 0.12f, -1, "");
                spawned.DefineAnimation(0, -1, 0, 0.12f, -1, "");
                spawned.DefineAnimation(8, -1, 0, 0.06f, -1, "talk");
                spawned.Animator.AddNamedFreezeFrame("idle", 2, 0);
                // Stored under FerrySoldier0 to FerrySoldier6 so other code can reach each soldier
                // by id.
                level.storedSprites[spawned.spriteID] = spawned;
                // The offset is measured once from the jittered spawn point, and Update reapplies
                // it, so the random spacing persists.
                offsets[i] = spawned.Pos - self.Pos;
                soldiers[i] = spawned;

                if (i == 0)
                {
                    x += 50;
                }
                else
                {
                    x += 20;
                    spawned.IsFlipped = true;
                }

                spawned.Animator.PlayAnimation("idle", false, 0);
            }

            this.x = self.X;
            this.y = self.Y;
        }

        /// <summary>
        /// Shakes every soldier whose current X lies strictly within 20 px of x. Several soldiers
        /// may match, or none.
        /// </summary>
        public void HideHeroAt(int x)
        {
            foreach (TextureSprite soldier in soldiers)
            {
                if (soldier.X - 20 < x && x < soldier.X + 20)
                {
                    soldier.MustGetAnimator<ShakerMovement>().SetShakeAmount(4f, 0f, true);
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The velocities move toward their targets by 0.02 per update, so going from 0 to a
            // target of 1 takes 50 updates.
            velocityX = Utility.StepTowards(velocityX, 0.02f, targetVelocityX);
            velocityY = Utility.StepTowards(velocityY, 0.02f, targetVelocityY);
            sinstep += 0.02f;
            x += velocityX;
            y += velocityY;
            self.X = (int) x;
            // The 10 px bob is added only to the drawn Y, not to the field y, so it never
            // accumulates.
            self.Y = (int) (y + Geometry.Sin(sinstep) * 10f);

            for (int i = 0; i < soldiers.Length; i++)
            {
                TextureSprite soldier = soldiers[i];
                Vector2 offset = offsets[i];
                // The soldiers are placed after the ferry moves, so they keep their deck
                // positions, bob included.
                soldier.SetPosition(self.Pos + offset);
            }
        }
    }
}
