/*
 * Controls the rotating room of the battle passed in. It animates the room sprite, turns it in
 * steps of whole degrees, and keeps the spike walls, wall cracks, collision walls and the hero in
 * line with each turn. LoadAdditionalContent must run first: it builds the left, top and right
 * spike animators and four crack animators from stored sprites. SetNewAngle starts a turn by
 * clearing twig webs, rebuilding the collision box for the target angle and pushing the hero back
 * inside the allowed area. Update then eases the sprite to the target, swaps animations five
 * frames later, runs the spike sweeps and the grab shake, and applies spike damage.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class RoomMolstrom : SpriteAnimator
    {
        public SpikesMolstromLeft wallSpikesL;
        public SpikesMolstromRight wallSpikesR;
        /// <summary>
        /// Spike sprites swept one by one. This class never fills the list; spikeIndexLeft and
        /// spikeIndexRight index into it.
        /// </summary>
        public List<TextureSpriteAnimator> spikeAnims;
        /// <summary>
        /// Both side boxes start as Rectangle.Empty, which disables their hurt check until a sweep
        /// runs. After a sweep they are parked at -1000, -1000 rather than emptied.
        /// </summary>
        public Rectangle hurtRectLeft;
        public Rectangle hurtRectRight;
        public Rectangle hurtRectWall;
        /// <summary>
        /// Rotation tween progress from 0 to 1.
        /// </summary>
        public float factor;
        /// <summary>
        /// Target angle in whole degrees, mod 360, keeping the sign of the total: two -90 turns
        /// give -180, four +90 turns give 0.
        /// </summary>
        public int currentAngle;

        public Room currentRoom;
        /// <summary>
        /// -1 means no sweep, and setting a start index begins one. The left sweep climbs toward
        /// the last entry; the right sweep descends toward 0.
        /// </summary>
        public int spikeIndexLeft = -1;
        public int spikeIndexRight = -1;
        private List<WallMolstrom> wallList;
        private MolstromBattle _molstromBattle;
        private SpikesMolstromTop wallSpikesTop;
        private WallCrack crackUL;
        private WallCrack crackLL;
        private WallCrack crackUR;
        private WallCrack crackLR;

        /// <summary>
        /// 6 means no shake; GrabEffect resets it to 0.
        /// </summary>
        private float shakeStep = 6;
        private int rotateAnimTimer = 0;

        /// <summary>
        /// Tween endpoints in radians; newAngle accumulates every turn.
        /// </summary>
        private float oldAngle;
        private float newAngle;
        private float origAngle;

        public RoomMolstrom(Level level, TextureSprite self, MolstromBattle molstromBattle)
            : base(level, self)
        {
            _molstromBattle = molstromBattle;
            // Eight strips; Update selects animations 1, 2, 4 and 6 according to the settled
            // angle.
            string[] myStrip = {
                "spr_MolstromRoom_577x388",
                "room90_strip3",
                "room180_strip3",
                "room180Idle",
                "room270_strip3",
                "room270Idle",
                "room360_strip3",
                "room360Idle"
            };

            spikeAnims = new List<TextureSpriteAnimator>();

            self.SetNewTexture(
                "Levels\\MolstromsCabin\\",
                577,
                388,
                myStrip
            );

            self.CreateAnimations(level, 8, true);

            self.DefineAnimation(1, -1, 0, 0.12f);

            self.DefineAnimation(3, 0, 0, 0.1f);
            self.DefineAnimation(3, 0, 0, 0.1f, 3);
            self.DefineAnimation(1, 0, 0, 0.1f);

            self.DefineAnimation(3, 0, 0, 0.1f, 5);
            self.DefineAnimation(1, 0, 0, 0.1f);

            self.DefineAnimation(3, 0, 0, 0.1f, 7);
            self.DefineAnimation(1, 0, 0, 0.1f);

            self.zOrder = 10000000;

            wallList = new List<WallMolstrom>();
        }

        public void AddWall(WallMolstrom wallMove)
        {
            wallList.Add(wallMove);
        }

        public override void LoadAdditionalContent()
        {
            // Only the first room in the camera's list is used.
            currentRoom = level.cam.roomList[0];
            TextureSprite wallSpikesLSprite = level.storedSprites["SpikesLeft"] as TextureSprite;
            wallSpikesL = new SpikesMolstromLeft(level, wallSpikesLSprite, this, _molstromBattle);
            wallSpikesLSprite.AddAnimator(wallSpikesL);

            TextureSprite wallSpikesTopSprite = level.storedSprites["SpikesTop"] as TextureSprite;
            wallSpikesTop = new SpikesMolstromTop(level, wallSpikesTopSprite, this);
            wallSpikesTopSprite.AddAnimator(wallSpikesTop);

            TextureSprite wallSpikesRSprite = level.storedSprites["SpikesRight"] as TextureSprite;
            wallSpikesR = new SpikesMolstromRight(level, wallSpikesRSprite, this, _molstromBattle);
            wallSpikesRSprite.AddAnimator(wallSpikesR);


            crackLL = AddCrack("LowerL");
            crackLR = AddCrack("LowerR");
            crackUL = AddCrack("UpperL");
            crackUR = AddCrack("UpperR");

            // Base loading runs after the helper animators are attached.
            base.LoadAdditionalContent();
        }

        private WallCrack AddCrack(string name)
        {
            TextureSprite textureSprite = level.storedSprites[name] as TextureSprite;
            if (textureSprite != null)
            {
                WallCrack crackMove = new WallCrack(level, textureSprite);
                textureSprite.AddAnimator(crackMove);
                return crackMove;
            }

            // Reached when the stored sprite isn't a TextureSprite, so a bad crack fails at load
            // time rather than later in SetNewAngle.
            throw new System.ArgumentException("Could not find crack with spriteID: " + name);
        }

        public override void Update(Sprite parent)
        {
            // Computed from the target angle, not the tweened one, so during a turn the checks
            // below already see the new angle.
            currentAngle = (Utility.Round(Geometry.ToDegrees(newAngle)) % 360);
            // Sweeps advance once every 5 ticks. For example, a 40-entry list swept from 0 ends
            // after 39 steps, or 195 ticks, and each step animates the entry after the current
            // index.
            if (level.ticks % 5 == 0)
            {
                if (spikeIndexLeft != -1 && spikeIndexLeft < spikeAnims.Count - 1)
                {
                    spikeIndexLeft++;
                    spikeAnims[spikeIndexLeft].setAnimation(1);
                    // The last entry and the one 16 before it strike the right wall: they shake it
                    // for 16 and play a hit only when the room is at -90 or 270. Every other step
                    // plays the bolt sound.
                    if (spikeIndexLeft == spikeAnims.Count - 1 || spikeIndexLeft == spikeAnims.Count - 1 - 16)
                    {
                        if (currentAngle == -90 || currentAngle == 270)
                        {
                            wallSpikesR.SetShakeCooldown(16);
                            AudioManager.PlaySound("RoomMolstromUnknownSound1", "knifeHit");
                        }
                    }
                    else
                    {
                        AudioManager.PlaySound("RoomMolstromUnknownSound2", "bolt");
                    }

                    // At the end the sweep stops and the hurt box is moved far off rather than
                    // emptied, so the intersection test stays active but cannot hit.
                    if (spikeIndexLeft >= spikeAnims.Count - 1)
                    {
                        spikeIndexLeft = -1;
                        hurtRectLeft.X = -1000;
                        hurtRectLeft.Y = -1000;
                    }
                    else
                    {
                        // First use creates a 32 by 32 box; each step then moves its corner to the
                        // current spike's position.
                        if (hurtRectLeft == Rectangle.Empty)
                        {
                            hurtRectLeft = new Rectangle(-16, -16, 32, 32);
                        }
                        hurtRectLeft.X = spikeAnims[spikeIndexLeft].self.X;
                        hurtRectLeft.Y = spikeAnims[spikeIndexLeft].self.Y;
                    }

                }
                // Mirror of the left sweep, counting down. Entries 0 and 16 strike the left wall
                // when the room is at 90 or -270.
                if (spikeIndexRight != -1 && spikeIndexRight > 0)
                {
                    spikeIndexRight--;
                    spikeAnims[spikeIndexRight].setAnimation(1);
                    if (spikeIndexRight == 0 || spikeIndexRight == 0 + 16)
                    {
                        if (currentAngle == 90 || currentAngle == -270)
                        {
                            wallSpikesL.SetShakeCooldown(16);
                            AudioManager.PlaySound("Ro", "knifeHit");
                        }
                    }
                    else
                    {
                        AudioManager.PlaySound("RoomMolstromUnknownSound3", "bolt");
                    }

                    if (spikeIndexRight <= 0)
                    {
                        spikeIndexRight = -1;
                        hurtRectRight.X = -1000;
                        hurtRectRight.Y = -1000;
                    }
                    else
                    {
                        if (hurtRectRight == Rectangle.Empty)
                        {
                            hurtRectRight = new Rectangle(-16, -16, 32, 32);
                        }
                        hurtRectRight.X = spikeAnims[spikeIndexRight].self.X;
                        hurtRectRight.Y = spikeAnims[spikeIndexRight].self.Y;
                    }

                }
            }

            // Adding 0.03 per frame reaches 0.99 after 33 frames and 1.02 on the 34th, which is
            // clamped, so each turn eases out over 34 updates.
            if (factor < 1)
            {
                factor += 0.03f;
                if (factor >= 1)
                {
                    factor = 1;
                }
            }

            self.angle = Tween.ByFunction(oldAngle, newAngle, factor, Tween.EaseOutSine);

            // Five frames after SetNewAngle, the room animation and both spike walls' turn states
            // are set for the target angle. An angle that is not a multiple of 90 matches no case.
            if (rotateAnimTimer > 0)
            {
                rotateAnimTimer--;
                if (rotateAnimTimer <= 0)
                {
                    switch (currentAngle)
                    {
                        case 0:
                            self.Animator.setAnimation(6);
                            wallSpikesL.SetTurnState(TurnState.Side);
                            wallSpikesR.SetTurnState(TurnState.Side);
                            break;
                        case 90:
                        case -270:
                            self.Animator.setAnimation(4);
                            wallSpikesL.SetTurnState(TurnState.Top);
                            wallSpikesR.SetTurnState(TurnState.Bottom);
                            break;
                        case 180:
                        case -180:
                            self.Animator.setAnimation(2);
                            wallSpikesL.SetTurnState(TurnState.Side);
                            wallSpikesR.SetTurnState(TurnState.Side);
                            break;
                        case -90:
                        case 270:
                            self.Animator.setAnimation(1);
                            wallSpikesL.SetTurnState(TurnState.Bottom);
                            wallSpikesR.SetTurnState(TurnState.Top);
                            break;
                    }
                }
            }

            // The grab shake overrides the tweened angle. Since 0.5 is added before flooring, step
            // 0 lasts one frame, steps 1 to 5 last two frames each, and step 6 restores origAngle
            // on the twelfth frame, after which the test fails.
            if(shakeStep < 6)
            {
                shakeStep += 0.5f;
                
                switch(Utility.Floor(shakeStep))
                {
                    case 0:
                        self.angle = origAngle + Utility.ToRadians(5); 
                        break;
                    case 1:
                        self.angle = origAngle - Utility.ToRadians(5);
                        break;
                    case 2:
                        self.angle = origAngle + Utility.ToRadians(2.5f);
                        break;
                    case 3:
                        self.angle = origAngle - Utility.ToRadians(2.5f);
                        break;
                    case 4:
                        self.angle = origAngle + Utility.ToRadians(1);
                        break;
                    case 5:
                        self.angle = origAngle - Utility.ToRadians(1);
                        break;
                    case 6:
                        self.angle = origAngle;
                        break;
                }
            }

            // The spike walls copy the final angle every frame, shake included.
            wallSpikesL.self.angle = self.angle;
            wallSpikesR.self.angle = self.angle;
            wallSpikesTop.self.angle = self.angle;

            // Each side strike deals 25 damage and stuns with strength 6: the left box pushes
            // toward 225 degrees, the right toward 315.
            if (hurtRectLeft != Rectangle.Empty &&
                level.hero.collisionRect.Intersects(hurtRectLeft))
            {
                level.heroMove.HurtPlayer(25, true, false, true, 30);
                level.heroMove.StunHero(Geometry.Rad(225), 6);
            }
            if (hurtRectRight != Rectangle.Empty &&
                level.hero.collisionRect.Intersects(hurtRectRight))
            {
                level.heroMove.HurtPlayer(25, true, false, true, 30);
                level.heroMove.StunHero(Geometry.Rad(315), 6);
            }

            base.Update(parent);
        }

        public void GrabEffect()
        {
            AudioManager.PlaySound("RoomMolstromGrabEffect", "crush");
            // The shake swings around the angle held now, so while it runs the sprite stays near
            // that angle even if a turn is still easing.
            origAngle = self.angle;
            shakeStep = 0;
            level.cam.SetWildShake(12, 0.25f, 3);
        }

        public void SetNewAngle(int angle)
        {
            // Each pass destroys index 0, so the loop ends only because DestroyThisWeb removes the
            // web from twigWebList.
            while(level.twigWebList.Count > 0)
            {
                level.twigWebList[0].DestroyThisWeb();
            }
            _molstromBattle.sprCollisionWall.Y = 0;
            wallSpikesL.pushedBack = false; wallSpikesR.pushedBack = false;
            // The tween restarts from the previous target, not the displayed angle, so a turn
            // requested mid-ease starts from where the last one was heading.
            oldAngle = newAngle;
            newAngle += Utility.ToRadians(angle);
            AudioManager.PlaySound("RoomMolstromRotateRoom", "rotateRoom");
            factor = 0;
            rotateAnimTimer = 5;
            //Despawn collision
            level.col.RemoveCollisionArea(8, 7, 41, 41);


            // Cracks are switched on at each turn, with animation 1 for the ±90 and ±270 angles
            // and 2 for 0 and ±180.
            crackLL.self.Animator.active = true;
            crackLR.self.Animator.active = true;
            crackUL.self.Animator.active = true;
            crackUR.self.Animator.active = true;

            // Uses the same sign-keeping remainder as currentAngle, so -90 and 270 share a case.
            // An angle off the 90-degree grid adds no walls after the area is removed.
            int deg = Utility.Round(Geometry.ToDegrees(newAngle)) % 360;
            switch (deg)
            {
                case -90:
                case 270:
                    // Four lines outline the inner box for this orientation: top, bottom and the
                    // two sides.
                    level.col.AddCollisionArea(14, 7, 36, 7);
                    level.col.AddCollisionArea(14, 41, 36, 41);
                    level.col.AddCollisionArea(14, 7, 14, 41);
                    level.col.AddCollisionArea(36, 7, 36, 41);
                    crackLL.self.Animator.setAnimation(1);
                    crackLR.self.Animator.setAnimation(1);
                    crackUL.self.Animator.setAnimation(1);
                    crackUR.self.Animator.setAnimation(1);
                    break;
                case 90:
                case -270:
                    level.col.AddCollisionArea(13, 7, 35, 7);
                    level.col.AddCollisionArea(14, 41, 35, 41);
                    level.col.AddCollisionArea(35, 7, 35, 41);
                    level.col.AddCollisionArea(13, 7, 13, 41);
                    crackLL.self.Animator.setAnimation(1);
                    crackLR.self.Animator.setAnimation(1);
                    crackUL.self.Animator.setAnimation(1);
                    crackUR.self.Animator.setAnimation(1);
                    break;
                case 180:
                case -180:
                    level.col.AddCollisionArea(8, 13, 41, 13);
                    level.col.AddCollisionArea(8, 35, 41, 35);
                    level.col.AddCollisionArea(41, 13, 41, 35);
                    level.col.AddCollisionArea(8, 13, 8, 35);
                    crackLL.self.Animator.setAnimation(2);
                    crackLR.self.Animator.setAnimation(2);
                    crackUL.self.Animator.setAnimation(2);
                    crackUR.self.Animator.setAnimation(2);
                    break;
                case 0:
                    level.col.AddCollisionArea(8, 13, 41, 13);
                    level.col.AddCollisionArea(8, 35, 41, 35);
                    level.col.AddCollisionArea(41, 13, 41, 35);
                    level.col.AddCollisionArea(8, 13, 8, 35);
                    crackLL.self.Animator.setAnimation(2);
                    crackLR.self.Animator.setAnimation(2);
                    crackUL.self.Animator.setAnimation(2);
                    crackUR.self.Animator.setAnimation(2);
                    break;
            }

            TextureSprite hero = level.hero;
            // Allowed area for the hero: the tall box by default, the wide box at 0, 180 and -180
            // degrees.
            Rectangle limit = new Rectangle(302, 382, 178, 195); 
            switch (deg)
            {
                case 0:
                case 180:
                case -180:
                    limit = new Rectangle(208, 287, 382, 206);
                    break;
            }
            // When the hero sticks out, the push target is found by test moves of 8 pixels along
            // the line toward the limit's centre until the collision rect fits. This only ends if
            // the hero's rect is smaller than the limit.
            if ( !limit.Contains(hero.collisionRect))
            {
                Vector2 originPos = hero.Position.AsVector2();
                Vector2 heroPos = hero.Pos;
                heroPos.X = Utility.Clamp(heroPos.X, limit.Left, limit.Right);
                heroPos.Y = Utility.Clamp(heroPos.Y, limit.Top, limit.Bottom);

                float dir = Geometry.PointDirection(originPos, limit.Center.AsVector2());
                Vector2 safePos = hero.Position.AsVector2();
                while (!limit.Contains(hero.collisionRect))
                {
                    safePos = hero.Position.AsVector2();
                    Geometry.MoveInDirection(ref safePos, 8, dir);
                    hero.SetPosition(safePos);
                }
                // The hero is put back at its start and HeroPushed eases it to the found spot,
                // rather than teleporting it there.
                hero.SetPosition(originPos);
                hero.AddAnimator(new HeroPushed(level, hero, safePos, Tween.EaseOutSine));
                
            }
        }
    }
}
