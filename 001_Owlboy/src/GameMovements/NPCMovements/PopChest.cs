/*
 * Hidden-chest variant that is visible and under gravity from construction, so it never waits for
 * Appear. An optional "opened" argument, or a save flag that is already set, puts it straight into
 * the landed, open state.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.NPCMovements
{
    public class PopChest : ChestHidden
    {
        #region Constructor
        public PopChest(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            var openedArg = args.GetMaybe<bool>("opened");
            var opened = openedArg.OrElse(false);

            IsInteractable = false;
            IsFlyingInteraction = false;

            anim.setAnimationDetails(1, 3, 0, 0, .12f, 2);
            anim.setAnimationDetails(2, 4, -1, 0, .12f, -1);

            anim.setAnimation(6);

            isAppear = true;

            grav.active = true;
            self.Visible = true;
            self.Alpha = 1;

            grav.active = true;
            grav.force = 0;
            grav.ActiveOffScreen = true;

            grav.ShadowOffsetY = -2;
            var ogCol = self.collisionDefinition;
            // Keeps the collision box's position and width but trims 3 pixels from its height; for
            // example, 32 becomes 29.
            self.SetCollisionDefinition(ogCol.X, ogCol.Y, ogCol.Width, ogCol.Height - 3);

            if (opened || level.Flags[FlagId] > 0)
            {
                self.UpdateOffscreen = true;

                landed = true;
                isAppear = true;
                isOpen = true;
                anim.setAnimation(5);
            }

        }
        #endregion
    }
}
