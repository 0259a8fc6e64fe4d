/*
 * A rack that spawns sliding BombOnRack bombs on a timer while the hero stands in its first
 * defined rectangle. It links each bomb to an optional BombOnRackGate. The gate ID comes from the
 * string-array constructor and is turned into the gate's animator in LoadAdditionalContent, so
 * bombs spawned after that can open it. Each bomb is added to the enemy, NPC and interactive
 * object lists.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class BombrackMovement : SpriteAnimator
    {
        private BombOnRack currentBomb;
        private float oldBombVelocityY;
        private string bombGateName;
        private BombOnRackGate bombGate;
        /// <summary>
        /// Counts down only while the hero is in the trigger rectangle. The first bomb appears
        /// after 180 such updates, and later ones every 240.
        /// </summary>
        private int bombTimer = 180;

        public BombrackMovement(Level level, TextureSprite self)
            : base(level, self)
        {
            self.UpdateOffscreen = true;

            // Rectangle 0 is the hero trigger zone used in Update, so a rack with no defined
            // rectangles throws at construction.
            if (self.definedRectangles == null)
            {
                throw new System.ArgumentException("Add defined rect for " + self.spriteID);
            }
        }

        public BombrackMovement(Level level, TextureSprite self, string[] args) : this(level, self)
        {
            //one optional argument: sprite ID for BombOnRackGate
            if (!string.IsNullOrEmpty(args[0]))
            {
                bombGateName = args[0];
            }
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // The gate ID is optional; with none given, bombGateName is null and bombGate stays
            // null.
            if (bombGateName != null)
            {
                bombGate = level.storedSprites[bombGateName].MustGetAnimator<BombOnRackGate>();
            }
        }

        public override void Update(Sprite parent)
        {
            if (active && level.hero.collisionRect.Intersects(self.definedRectangles[0]))
            {
                if (currentBomb != null && level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                {
                    // Plays the falling sound once per bomb, on the first update its vertical
                    // speed reaches 1. oldBombVelocityY is reset to 0 for each new bomb.
                    if (currentBomb.VelocityY >= 1 && oldBombVelocityY < 1)
                    {
                        AudioManager.PlaySound("bombRackFall", "bombFalling");
                    }

                    oldBombVelocityY = currentBomb.VelocityY;
                }
                if (bombTimer > 0)
                {
                    bombTimer--;
                }

                if (bombTimer <= 0)
                {
                    if (level.cam.IsInCurrentView(self.collisionRect))
                    {
                        AudioManager.PlaySound("bombRackSpawn", "sndCurtain");
                    }

                    bombTimer = 180 + 60;
                    var tex = TextureSprite.CreateSprite(_spriteHandler, "Levels\\DungeonPirate\\spr_bomb_58x35_strip2"
                        , 58, 35, self.X + 64, self.Y - 32, level.spriteLayer, true);
                    tex.setOriginMiddle();
                    tex.zOrder = int.MinValue;
                    float fallSpeed = -7.2f;
                    // The bomb spawns 64 pixels right of the rack and 32 above it, sliding at
                    // -7.2, or -5.3 for the small rack texture. A flipped rack mirrors the bomb,
                    // moves it 64 pixels to the left instead and flips the sign of the speed.
                    if (self.TexRenderer.textureName[0] == "levels\\dungeonpirate\\spr_bombracksmall_186x92")
                    {
                        fallSpeed = -5.3f;//different speed for smaller texture
                    }
                    //texture can be flipped or not
                    if (self.IsFlipped)
                    {
                        fallSpeed = -fallSpeed;
                        tex.flipped = SpriteEffects.FlipHorizontally;
                        tex.X = self.X - 64;
                    }

                    var spinBomb = new BombOnRack(level, tex, fallSpeed, bombGate);
                    currentBomb = spinBomb;
                    tex.AddAnimator(spinBomb);
                    tex.spriteID = "bombOnRack" + GameInfo.UniqueSpriteId;
                    level.AddToEnemyList(tex);
                    level.AddToNpcList(tex);
                    // Adding the bomb to interactiveObjectList matches BombOnRack.Destroy removing
                    // it.
                    level.interactiveObjectList.Add(spinBomb);
                    oldBombVelocityY = 0;
                }
            }

            base.Update(parent);
        }
    }
}
