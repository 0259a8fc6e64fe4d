/*
 * Keeps a rotating pick among the pirate minions that are currently on screen, advancing the pick
 * once every 50 level ticks. At load it gathers each enemy sprite that carries a
 * PirateMinionMovement. Each active update builds a separate list from the layer's on-screen
 * sprites, indexes into that one, and reads the camera's top-left corner.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class DebugSightShower : SpriteAnimator
    {
        List<PirateMinionMovement> pirates;
        TextureSprite[,] dots;
        int screenWidth;
        int screenHeight;
        /// <summary>
        /// Index into the per-update on-screen list; it is kept across updates while the list
        /// itself is rebuilt every time.
        /// </summary>
        int currentPirate;

        public DebugSightShower(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
            self.destroy();
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            pirates = new List<PirateMinionMovement>();
            foreach (Sprite sprite in level.enemyList.Values)
            {
                PirateMinionMovement pirate = sprite.GetAnimator<PirateMinionMovement>();
                if (pirate != null)
                {
                    pirates.Add(pirate);
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            // Three filters are applied in turn: a non-empty sprite ID starting with "Pi", a
            // PirateMinionMovement animator, and a position inside the level view; only sprites
            // passing all three are kept.
            List<PirateMinionMovement> pirates = new List<PirateMinionMovement>();
            foreach (Sprite sprite in self.Layer.SpritesOnScreen)
            {
                if (string.IsNullOrEmpty(sprite.spriteID))
                {
                    continue;
                }

                if (!sprite.spriteID.StartsWith("Pi"))
                {
                    continue;
                }

                PirateMinionMovement onScreenPirate = sprite.GetAnimator<PirateMinionMovement>();
                if (onScreenPirate == null)
                {
                    continue;
                }
                if (onScreenPirate.self.IsInsideView(level))
                {
                    pirates.Add(onScreenPirate);
                }
            }

            Point offset = new Point(level.cam.Left(), level.cam.Top());
            Point start = offset;
            if (pirates.Count >= 1)
            {
                // The index advances once per 50 ticks; with three pirates on screen, for example,
                // the pick moves through indices 0, 1 and 2 over 150 ticks.
                if (level.ticks % 50 == 0)
                {
                    currentPirate++;
                }
                // Bounded on every update, not only after advancing, because the on-screen list
                // can shrink between updates and leave the stored index past its new end.
                currentPirate = currentPirate.ExceedsTo(0, pirates.Count - 1);
                PirateMinionMovement pirate = pirates[currentPirate];
            }
        }
    }
}
