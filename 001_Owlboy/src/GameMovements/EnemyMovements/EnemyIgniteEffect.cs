/*
 * Keeps an enemy sprite visibly on fire while it is one of that sprite's animators. Each Update
 * flickers the sprite's FullColorShader between two reds, tints the whole screen red with a
 * slightly random fade, spawns rising flame particles and dust inside the collision box, and keeps
 * an optional light sprite on the enemy. ExtinguishFlames ends the effect in one call: it resets
 * the shader and tint, removes this animator from the sprite and lets the light fade out.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.LightSystem.LightSources;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyIgniteEffect : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        /// <summary>
        /// Strength of the red screen tint as a fraction of 255; it starts at 0 and is stepped
        /// toward baseLightLevel by 0.02 each Update.
        /// </summary>
        private float currentLightLevel;

        private float baseLightLevel;

        /// <summary>
        /// Random extra added to currentLightLevel every frame so the red tint flickers.
        /// </summary>
        private float maxVariance;

        private Color tint;

        /// <summary>
        /// When false, Update leaves the shader color alone, though it still switches the renderer
        /// effect on each frame.
        /// </summary>
        private bool affectShader;

        private FullColorShader shader;

        /// <summary>
        /// Only created when the level has a darknessControl, so each use checks for null;
        /// ExtinguishFlames clears it after starting its fade.
        /// </summary>
        private FadeLight lightMove;

        public EnemyIgniteEffect(Level level, TextureSprite self, bool affectShader = true) : base(level, self)
        {
            baseLightLevel = 0.1f;
            maxVariance = 0.1f;
            tint = Color.Red;
            shader = self.TexRenderer.shader as FullColorShader;
            this.affectShader = affectShader;
            if (level.darknessControl != null)
            {
                // A hidden 150x150 light sprite placed at the enemy and driven by the FadeLight
                // animator; UpdateOffscreen keeps it updating when off screen.
                TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Misc\\Lights\\light_150", 150, 150, self.Pos, self.Layer);
                textureSprite.setOriginMiddle();
                textureSprite.Visible = false;
                lightMove = new FadeLight(level, textureSprite, true, 75f, 0f);
                textureSprite.AddAnimator(lightMove);
                textureSprite.UpdateOffscreen = true;
            }
        }

        public override void Update(Sprite parent)
        {
            if (affectShader && level.ticks % 5 == 0)
            {
                // Every fifth tick the color swaps between IndianRed and OrangeRed; any other
                // current color, such as the white set by ExtinguishFlames, goes to IndianRed
                // first.
                shader.SetColor((shader.color == Color.IndianRed) ? Color.OrangeRed : Color.IndianRed);
            }
            self.TexRenderer.SetUseEffect(true);
            if (level.ticks % 7 == 0)
            {
                // Front flames come every 7 ticks and back flames plus dust every 5 ticks, so both
                // spawn together every 35 ticks.
                CreateIgniteParticleFront();
            }
            currentLightLevel = Utility.StepTowards(currentLightLevel, 0.02f, baseLightLevel);
            // Example: with currentLightLevel at 0.1 and Randomize returning 0.05, screenFade is
            // (int)(255 * 0.15) = 38; the Max below turns a negative sum into 0.
            int screenFade = (int)(255f * (currentLightLevel + Utility.Randomize(maxVariance)));
            screenFade = System.Math.Max(screenFade, 0);
            level.MainGameFrame.BackBufferColor = tint;
            level.MainGameFrame.ScreenFade = screenFade;
            if (lightMove != null)
            {
                // Keeps the light on the enemy as it moves.
                lightMove.self.SetPosition(self.Pos);
            }
            if (level.ticks % 5 == 0)
            {
                CreateIgniteParticleBack();
                Rectangle collisionRect = self.collisionRect;
                int x = collisionRect.X + Utility.Randomize(collisionRect.Width);
                int y = collisionRect.Y + Utility.Randomize(collisionRect.Height);
                level.effects.CreateDustEffect(x, y, 32, self.Layer, 0.005f, -0.5f, -1f, 0f, 0f, 1f, 1.5f);
            }
            if (lightMove != null)
            {
                lightMove.self.SetPosition(self.Pos);
            }
            base.Update(parent);
        }

        private void CreateIgniteParticleBack()
        {
            Rectangle collisionRect = self.collisionRect;
            int x = collisionRect.X + Utility.Randomize(collisionRect.Width);
            int y = collisionRect.Y + Utility.Randomize(collisionRect.Height);
            TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\sprFireBreath_39x53_strip8", 39, 53, x, y, self.Layer);
            // Plays the 8 frames of the fire-breath strip at 0.06 plus a random extra per step.
            Owlboy.ScreenManagement.Animators.LightweightAnimator lightweightAnimator = new Owlboy.ScreenManagement.Animators.LightweightAnimator(level, textureSprite, 8, 0.06f + Utility.Randomize(0.04f), false);
            textureSprite.AddAnimator(lightweightAnimator);
            textureSprite.setOriginMiddle();
            Movements.FadeOutAndDestroy fadeOutAndDestroy = new Movements.FadeOutAndDestroy(level, textureSprite);
            textureSprite.AddAnimator(fadeOutAndDestroy);
            // Heading is 260 degrees plus Randomize(20); front particles use 80 plus
            // Randomize(20), the opposite way.
            textureSprite.angle = Utility.ToRadians(260 + Utility.Randomize(20));
            textureSprite.zOrder = 300001;
            Movements.ParticleMovement particleMovement = new Movements.ParticleMovement(level.sprites, textureSprite);
            // Negative gravity; front particles use a stronger -0.1.
            particleMovement.gravity = -0.05f;
            // Overrides the 300001 set above, so back particles keep zOrder -1000000 while front
            // particles keep 300001.
            textureSprite.zOrder = -1000000;
            textureSprite.AddAnimator(particleMovement);
            // Particles clean themselves up through FadeOutAndDestroy or DeleteOffScreen; this
            // class keeps no reference to them.
            textureSprite.AddAnimator(new Movements.DeleteOffScreen(level, textureSprite));
        }

        private void CreateIgniteParticleFront()
        {
            Rectangle collisionRect = self.collisionRect;
            int x = collisionRect.X + Utility.Randomize(collisionRect.Width);
            int y = collisionRect.Y + Utility.Randomize(collisionRect.Height);
            TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\flair_35x37_strip13", 35, 37, x, y, self.Layer);
            Owlboy.ScreenManagement.Animators.LightweightAnimator lightweightAnimator = new Owlboy.ScreenManagement.Animators.LightweightAnimator(level, textureSprite, 13, 0.06f + Utility.Randomize(0.04f), false);
            textureSprite.AddAnimator(lightweightAnimator);
            textureSprite.setOriginMiddle();
            textureSprite.Tint = Color.OrangeRed;
            Movements.FadeOutAndDestroy fadeOutAndDestroy = new Movements.FadeOutAndDestroy(level, textureSprite);
            textureSprite.AddAnimator(fadeOutAndDestroy);
            textureSprite.angle = Utility.ToRadians(80 + Utility.Randomize(20));
            textureSprite.zOrder = 300001;
            Movements.ParticleMovement particleMovement = new Movements.ParticleMovement(level.sprites, textureSprite);
            particleMovement.gravity = -0.1f;
            textureSprite.AddAnimator(particleMovement);
            textureSprite.AddAnimator(new Movements.DeleteOffScreen(level, textureSprite));
        }

        /// <summary>
        /// Undoes the burning look: white flash and sound, white tint and shader color with the
        /// effect turned off, and this animator removed from the sprite's SpriteAnimators.
        /// </summary>
        public void ExtinguishFlames()
        {
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
            Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyWilkExtinguishFlames", "impact");
            self.Tint = Color.White;
            shader.SetColor(Color.White);
            self.TexRenderer.SetUseEffect(false);
            self.SpriteAnimators.Remove(this);
            if (lightMove != null)
            {
                // The light is left to fade with a radius step of 4, then dropped so later null
                // checks skip it.
                lightMove.StartFade();
                lightMove.SetRadiusPerStep(4f);
                lightMove = null;
            }
            // Fifteen dust puffs at the sprite's X and center Y.
            for (int i = 0; i < 15; i++)
            {
                level.effects.CreateDustEffect(self.X, self.CenterY, 32, self.Layer, -0.005f, -2f, -2f, -2f, 2f);
            }
        }
    }
}
