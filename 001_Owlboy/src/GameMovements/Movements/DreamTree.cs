/*
 * Fades in a dream tree together with its background thorns and root sprites, while two mist
 * sprites slide apart from its edges. The constructor builds the helper sprites from the tree's
 * first defined rectangle and keeps the remaining rectangles as leaf spawn points; the roots are
 * collected after loading. Nothing brightens until StartFadeIn sets a per-update alpha step. Each
 * active update then copies the tree's alpha to the thorns and roots, eases the sway shader, ticks
 * the roots and drops a leaf every 60 updates. DestroyMists later hides named backdrop tiles and
 * removes the tree and its helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class DreamTree : SpriteAnimator
    {
        private readonly TextureSprite bgThorns;
        private readonly TextureSprite leftFog;
        private readonly TextureSprite rightFog;
        private readonly SwayShader waveShader;
        /// <summary>
        /// Leaf spawn rectangles: every defined rectangle after the first.
        /// </summary>
        private readonly List<Rectangle> positions;
        private List<DreamTreeRoot> dreamTreeRoots;

        private float alphaPerStep;

        /// <summary>
        /// Starts at 0, so the first active update spawns a leaf at once, and after that one leaf
        /// follows every 60 updates.
        /// </summary>
        private int timer;

        public DreamTree(Level level, TextureSprite self) : base(level, self)
        {
            var rects = self.definedRectangles[0];
            positions = self.definedRectangles.Skip(1).ToList();
            self.Alpha = 0;

            int x = rects.Left;
            int y = rects.Center.Y;

            leftFog = TextureSprite.CreateSprite("Levels\\Dream\\whiteMist_558x208", 558, 208, x, y, "above", level);
            leftFog.Alpha = 0.5f;
            leftFog.setOriginMiddle();
            leftFog.flipped = SpriteEffects.FlipHorizontally;

            x = rects.Right;
            rightFog = TextureSprite.CreateSprite("Levels\\Dream\\whiteMist_558x208", 558, 208, x, y, "above", level);
            rightFog.Alpha = 0.5f;
            rightFog.setOriginMiddle();
            rightFog.flipped = SpriteEffects.FlipHorizontally;

            bgThorns = TextureSprite.CreateSprite("Levels\\Dream\\thornyTreeRoots_460x150", 460, 150, self.X, self.Y, "bg", level);
            bgThorns.setOriginBottom();
            bgThorns.Alpha = 0;
            // With sorting enabled on the tree's layer, these extreme values put the tree and the
            // thorns at opposite ends of the draw order.
            self.zOrder = int.MaxValue;
            bgThorns.zOrder = int.MinValue;

            waveShader = new SwayShader(_spriteHandler);
            waveShader.amplitude = 0.025f;
            waveShader.inverseWaveLength = 30;

            self.Shader = waveShader;
            self.Layer.sortList = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Gathered after loading so that every root has already registered itself as an
            // interactor.
            dreamTreeRoots = level.Interactors.Are<DreamTreeRoot>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            // With alphaPerStep at 0.005 from StartFadeIn, alpha rises from 0 to 1 over 200
            // updates; before that call it stays 0.
            self.Alpha += alphaPerStep;
            bgThorns.Alpha = self.Alpha;

            // The sway uses alpha as its tween progress, so the wobble fades as the tree becomes
            // solid; the shader is skipped when either value is 0.
            waveShader.amplitude = Tween.ByFunction(0.025f, 0, self.Alpha, Tween.LinearTween);
            waveShader.offset += 0.01f;

            self.UseEffect = self.Alpha > 0 && waveShader.amplitude > 0;

            CheckSpawnLeaf();
            timer--;

            // Roots only animate through Tick, so they sway and fade in lockstep with the tree.
            foreach (var root in dreamTreeRoots)
            {
                root.self.Alpha = self.Alpha;
                root.Tick();
            }
        }

        private void CheckSpawnLeaf()
        {
            if (timer == 0)
            {
                timer = 60;
                SpawnLeaf();
            }
        }

        private void SpawnLeaf()
        {
            TextureSprite leaf = new TextureSprite(_spriteHandler, 9, 4, "Levels\\Vellie\\spr_bushleaf_9x4_strip12");
            leaf.SpriteRenderer.loadTexture();
            leaf.setOriginMiddle();

            Random rand = new Random();

            Rectangle rect = positions[rand.Next(positions.Count)];
            leaf.X = rect.X;
            leaf.Y = rect.Y;

            float angle = MathHelper.ToRadians(GameInfo.random.Next(360));
            float speed = (float)(1 + GameInfo.random.NextDouble());
            // Horizontal speed is speed plus cos(angle), with speed in 1..2, so it never goes
            // negative; for example, angle 180 and speed 1.5 give (0.5, about 0).
            Vector2 velocity = new Vector2(speed + 1f * (float)Math.Cos(angle), speed * (float)Math.Sin(angle));
            leaf.AddAnimator(new BushLeaf(_spriteHandler, leaf, velocity));
            // Leaves start fading after 60 steps and then lose 0.01 alpha per step.
            leaf.AddAnimator(new FadeOutAndDestroy(level, leaf, 0.01f, 0, false) { delaySteps = 60 });
            level.spriteLayer.AddSprite(leaf);
        }

        public void StartFadeIn()
        {
            AudioManager.PlaySound("TreeFade", "treeTransition");
            alphaPerStep = 0.005f;
            // Each mist starts moving outward from its edge at 5.5 pixels per update, and friction
            // slows it down.
            leftFog.AddAnimator(new ParticleMovement(level, leftFog, false, -5.5f, 0, 0, 0) { frictionX = 0.05f });
            rightFog.AddAnimator(new ParticleMovement(level, rightFog, false, 5.5f, 0, 0, 0) { frictionX = 0.05f });
        }

        public void DestroyMists()
        {
            // Backdrops are looked up as "layer-name", here bg_clouds3-t1 to bg_clouds3-t4.
            for (int i = 0; i < 4; i++) { HideBackdrop("bg_clouds3", "t" + (i + 1).ToString()); }
            HideBackdrop("bg_clouds3", "para2-2");
            HideBackdrop("paraback2", "para1-2");
            HideBackdrop("paraback2", "t1-2");
            this.self.destroy();
            bgThorns.destroy();
            leftFog.destroy();
            rightFog.destroy();
        }

        private void HideBackdrop(String layerName, String backdropName)
        {
            String fullBgName = layerName + "-" + backdropName;
            // Maps the combined name to a tile index in that layer; only the tile's visibility
            // changes, and the tile stays in the layer.
            int index = level.storedBackdrops[fullBgName];
            level.layerDictionary[layerName].tiles[index].visible = false;
        }
    }
}
