/*
 * Interacting with this NPC starts the event named by its "event" argument, and ShowMenu opens a
 * popup menu named by its "menu" argument. It draws itself as 30 thin rays from its position, each
 * spinning at its own random rate and pulsing in length. The rays stretch a 32-by-1 gradient
 * texture that is built once in the constructor. Update advances every ray, and Draw is installed
 * as the sprite renderer.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.Movements {
    public class HelpfulStar : BaseNPCMovement {

        /// <summary>
        /// Spin speed lies between -0.1 and 0.1 radians per update. Length pulses 8 either side of
        /// a base of 8 plus Randomize(8f), with sinstep advancing 0.01 per update.
        /// </summary>
        private class Ray {
            public float angle, length;
            readonly float baseLength;
            readonly float spinSpeed;
            float sinstep;
            public Ray() {
                angle = GamedevUtility.Rad.Random;
                sinstep = GamedevUtility.Rad.Random;
                spinSpeed = GamedevUtility.Rad.Between(-0.1f , 0.1f);
                baseLength = (8f + GamedevUtility.Utility.Randomize(8f));
                length = baseLength + Geometry.Sin(sinstep) * 8;
            }

            public void Update() {
                angle += spinSpeed;
                sinstep += 0.01f;
                length = baseLength + Geometry.Sin(sinstep) * 8;
            }
        }
        private readonly string menuName;
        private readonly string onCheck;
        private readonly Texture2D white;
        private readonly Ray[] rays;
        private MenuScreen screen;
        public HelpfulStar(Level level, TextureSprite self, Arguments args) : base(level, self) {
            this.onCheck = args.Get<string>("event");
            this.menuName = args.Get<string>("menu");
            AddEvent(onCheck);

            this.white = GenerateTexture(_spriteHandler);

            int rayCount = 30;
            rays = new Ray[rayCount];
            for (int i = 0; i < rays.Length; i++) rays[i] = new Ray();
            self.Visible = true;
            self.SpriteRenderer = new GenericRenderer(self, Draw);
        }
        static Texture2D GenerateTexture(SpriteHandler spriteHandler) {
            var width = 32;
            var tex = TextureHandler.GenerateTexture(width, 1, spriteHandler.GameScreen.LoadHandle);
            Color[] data = new Color[width];
            Bezier bezier = new Bezier(Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.One);
            for (int i = 0; i < width; i++) {
                // Alpha runs from 255 at the left end toward 0 along the bezier curve. Integer
                // division then drops val to a multiple of 32, so 200 becomes 6 * 32 = 192, which
                // gives banded steps.
                float t = i / (float)width;
                int val = (int)(Tween.ByFunction(255f, 0f, t, bezier) );
                val = val / width * width; //Properly quantize it
                float alpha = val / 255f;
                // Multiplying white by alpha scales all four channels, which gives a premultiplied
                // colour.
                data[i] = Color.FromNonPremultiplied(255, 255, 255, 255) * alpha;
            }
            tex.SetData(data);
            return tex;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            foreach (var ray in rays) {
                ray.Update();
            }
        }

        private void Draw(ScaledSpriteBatch sb, Sprite parent, Owlboy.ScreenManagement.Renderers.TextureSpriteRenderer render) {
            foreach (var ray in rays) {
                // Rotation uses Vector2.Zero as the origin, so each ray pivots at the star's
                // position and extends ray.length pixels outward at one pixel high.
                var dest = self.Pos.WithBounds((ray.length).Round(),1);
                var angle = ray.angle;
                sb.Draw(white, dest, new Rectangle(0, 0, white.Width, white.Height), Color.White, angle, Vector2.Zero, SpriteEffects.None, 0f);
            }
        }

        public override void Interact() {
            base.Interact();
            StartEvent(onCheck);
        }

        public void ShowMenu() {
            var ch = TextureHandler.CreateAssetCache("starMenu", false);
            screen = new PopupMenuScreen(menuName, ch){ GameLevel = level, StealsFocus = true };
            GameInfo.ScreenManager.AddScreen(screen, -1);
        }
        public bool ClosedMenu() {
            // False before ShowMenu has been called, and true once the opened menu starts exiting,
            // so a caller can poll it.
            return screen != null && screen.IsExiting;
        }
    }
}
