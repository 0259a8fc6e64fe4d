/*
 * Draws callout markers at a list of world positions, but only while a gunner is being carried.
 * Each marker is a dot, an angled line, a horizontal line off the angled line's end, and the
 * current gunner's icon at the tip. showRatio steps these in: the lines appear first, then the
 * icon pops to full size. IsInteresting and GetMessage ask a sprite's IGunnerDescribable animator
 * for a description for the current gunner, and GetCurrentGunner maps the carried sprite to a
 * Gunner. The animator's own Update does nothing; drawing goes through a GenericRenderer bound to
 * Draw.
 */
using GamedevUtility;
using JetBrains.Annotations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Tween = Owlboy.GameMovements.Movements.Tween;

namespace Owlboy.GameMovements
{
    public class EnemyScanner : SpriteAnimator
    {
        /// <summary>
        /// Gunner used for description lookups and for choosing the icon frame; Draw skips
        /// everything when it is Gunner.None.
        /// </summary>
        [CanBeNull]
        private Gunner CurrentGunner { get; set; }
        private readonly EnemyLockOnSystem lockOnSystem;
        private readonly MouseLockOnSystem enemyScanner;
        /// <summary>
        /// Marker positions; each one offsets every piece of its marker.
        /// </summary>
        private readonly FastClearList<Vector2> interestingObjects;
        private readonly Texture2D gunnerIcon;
        private readonly Texture2D white;
        /// <summary>
        /// Animation progress. From 0 to 1 the angled line grows, from 1 to 2 the horizontal line
        /// grows, from 2 to 4 the icon pops in, and at 4 and above everything shows at full size.
        /// </summary>
        private float showRatio;

        public EnemyScanner(Level level, TextureSprite self, EnemyLockOnSystem lockOnSystem, MouseLockOnSystem enemyScanner)
            : base(level, self)
        {
            this.lockOnSystem = lockOnSystem;
            this.enemyScanner = enemyScanner;
            interestingObjects = new FastClearList<Vector2>();
            self.SpriteRenderer = new GenericRenderer(self, Draw);
            gunnerIcon = TextureHandler.GetTexture("HUD\\gunnerIcons_18x19_strip4", this.CurrentLoadHandle);
            white = TextureHandler.GetTexture("white", this.CurrentLoadHandle);
        }

        public override void Update([CanBeNull] Sprite parent) { }

        /// <summary>
        /// A sprite counts only if it has an IGunnerDescribable animator whose description for the
        /// current gunner has a value.
        /// </summary>
        private bool IsInteresting([NotNull] Sprite enemy) {
            Option<IGunnerDescribable> enemyInterface = enemy.TryGetAnimator<IGunnerDescribable>();
            if (enemyInterface.HasValue) {
                IGunnerDescribable enemyValue = enemyInterface.Value;
                if (enemyValue.GetDescription(CurrentGunner).HasValue) {
                    return true;
                }
            }
            return false;
        }

        [NotNull]
        private Option<string[]> GetMessage([NotNull] Sprite enemy) {
            Option<IGunnerDescribable> enemyInterface = enemy.TryGetAnimator<IGunnerDescribable>();
            if (enemyInterface.HasValue) {
                IGunnerDescribable enemyValue = enemyInterface.Value;
                return enemyValue.GetDescription(CurrentGunner);
            }
            // A sprite without the interface yields a null array, converted to the Option return
            // type.
            return (string[])null;
        }

        [CanBeNull]
        private Gunner GetCurrentGunner() {
            // Reads the hero's carried sprite; when nothing is carried, the null-conditional
            // spriteID falls through to None.
            Sprite heroCarry = level.heroMove.CarryingSprite;
            switch (heroCarry?.spriteID) {
                case "Mechanic": return Gunner.Mechanic;
                case "Alphonse": return Gunner.Alphonse;
                // Spiderguy and Twig both map to Twig, sharing its icon and descriptions.
                case "Spiderguy":
                case "Twig": return Gunner.Twig;
                default: return Gunner.None;
            }
        }

        private void Draw([NotNull] ScaledSpriteBatch sb, [NotNull] Sprite parent, [NotNull] TextureSpriteRenderer renderer) {
            if (CurrentGunner == Gunner.None)
                return;
            const int offsetToIcon = 30;

            // The angled line's rotation and the icon offset both use -45°; the offset point lies
            // 30 px along that angle, where the angled line ends.
            var spriteIconOffset = -Geometry.Rad(45);
            Vector2 iconOffset = Geometry.ToVector(offsetToIcon, spriteIconOffset);

            float ratio = showRatio;
            var lineTop = new Rectangle(0, 0, offsetToIcon, 2);
            var lineBot = new Rectangle(0, 0, offsetToIcon, 2);
            var fullLineTop = Rectangle.Empty;
            var fullLineBot = Rectangle.Empty;
            // Fractional part, used in the 1–2 phase; for example, a showRatio of 1.5 gives a full
            // 30 px angled line and a 15 px horizontal line.
            var cutRatio = ratio % 1;
            const float scaleSize = 1.5f;

            // The gunner value selects an 18 px wide frame in the four-frame icon strip.
            var gunnerIndex = (int)CurrentGunner;
            var icon = new Rectangle(gunnerIndex * 18, 0, 18, 19);
            var iconOrigin = new Vector2(9f, 9f);
            Rectangle scaledIcon = Rectangle.Empty;
            if (ratio < 1)
            {
                fullLineTop.Width = (int)Tween.ByFunction(fullLineTop.Width, lineTop.Width, ratio, Tween.LinearTween);
                fullLineTop.Height = 2;
            }
            else if (ratio < 2)
            {
                fullLineTop = lineTop;
                fullLineBot.Width = (int)Tween.ByFunction(fullLineBot.Width, lineBot.Width, cutRatio, Tween.LinearTween);
                fullLineBot.Height = 2;
            }
            else if (ratio < 4)
            {
                fullLineTop = lineTop;
                fullLineBot = lineBot;
                // Maps 2–4 onto 0–1 so PopOut scales the icon from 0 to 1.5 over two units of
                // showRatio.
                var midRatio = (ratio - 2) / 2;
                var size = cutRatio >= 1 ? scaleSize : Tween.ByFunction(0, scaleSize, midRatio, Tween.PopOut);
                scaledIcon = new Rectangle(0, 0, (int)(size * 18), (int)(size * 19));
            }
            else
            {
                fullLineTop = lineTop;
                fullLineBot = lineBot;
                // Full size is 27 by 28 px, since 1.5 × 19 = 28.5 truncates to 28.
                scaledIcon = new Rectangle(0, 0, (int)(scaleSize * 18), (int)(scaleSize * 19));
            }
            var crossSrc = new Rectangle(0, 0, 32, 32);
            var cirSrc = new Rectangle(0, 0, 4, 4);
            // The icon sits at the end of the horizontal line, 30 px past the angled line's end.
            var gunnerOffset = iconOffset + new Vector2(offsetToIcon, 0);
            scaledIcon = scaledIcon.WithOffset(gunnerOffset);
            fullLineBot = fullLineBot.WithOffset(iconOffset);
            foreach (Vector2 interestingObject in interestingObjects) {
                Rectangle interestingIcon = scaledIcon.WithOffset(interestingObject);
                Rectangle circleDest = cirSrc.WithOffset(interestingObject);
                Rectangle lineDestBot = fullLineBot.WithOffset(interestingObject);
                Rectangle lineDestTop = fullLineTop.WithOffset(interestingObject);
                // Every position gets the dot, both lines and the icon; the icon's origin of 9,9
                // is the middle of an 18×19 frame.
                DrawSimple(sb, white, circleDest, crossSrc, new Vector2(2, 2));

                DrawSimple(sb, white, lineDestTop, crossSrc, new Vector2(1, 1), spriteIconOffset);
                DrawSimple(sb, white, lineDestBot, crossSrc, new Vector2(1, 1));
                DrawSimple(sb, gunnerIcon, interestingIcon, icon, iconOrigin);
            }
        }

        /// <summary>
        /// Draws with a white tint, no flip and layer depth 0.
        /// </summary>
        private static void DrawSimple([NotNull] ScaledSpriteBatch sb, [NotNull] Texture2D tex, Rectangle dest, Rectangle src, Vector2 orig, float angle = 0f) {
            sb.Draw(tex, dest, src, Color.White, angle, orig, SpriteEffects.None, 0);
        }
    }
}
