/*
 * Animates a four-part crosshair that spins while closing in on the owning sprite. Four arrow
 * sprites, a quarter turn apart, orbit at a radius that tweens from maxDist toward minDist as the
 * spin completes one turn. Setting ControlsCursor to true calls StartZoom to reset the spin, and
 * setting it to false hides everything. Update advances the spin until the turn is passed or a
 * cutscene starts, then switches off the parts' shared solid-white shader.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.PlayerMovements
{
    public class CrosshairZoomin : SpriteAnimator
    {

        float minDist;
        float maxDist;
        float ratio;
        float dist;
        float angle;
        float[] angleOffsets;
        TextureSprite[] cursorParts;

        bool controlsCursor;
        public CrosshairZoomin(Level level, TextureSprite self) : base(level, self)
        {
            minDist = 17.8f;
            maxDist = 150;

            angleOffsets = new float[4];
            angleOffsets[0] = Geometry.Rad(0);
            angleOffsets[1] = Geometry.Rad(90);
            angleOffsets[2] = Geometry.Rad(180);
            angleOffsets[3] = Geometry.Rad(270);


            cursorParts = new TextureSprite[4];
            cursorParts[0] = TextureSprite.CreateSprite(level, "arrow", 6, 6, 0, 0, self.Layer);
            cursorParts[1] = TextureSprite.CreateSprite(level, "arrow", 6, 6, 0, 0, self.Layer);
            cursorParts[2] = TextureSprite.CreateSprite(level, "arrow", 6, 6, 0, 0, self.Layer);
            cursorParts[3] = TextureSprite.CreateSprite(level, "arrow", 6, 6, 0, 0, self.Layer);
            cursorParts[0].SetSourceRect(6, 42, 6, 6);
            cursorParts[1].SetSourceRect(6, 42, 6, 6);
            cursorParts[2].SetSourceRect(6, 42, 6, 6);
            cursorParts[3].SetSourceRect(6, 42, 6, 6);

            // One shader instance is shared by all four parts; UpdateAngles turns its use on and
            // Update turns it off.
            FullColorShader cursorShader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            cursorShader.LoadEffect();

            foreach (var part in cursorParts)
            {
                part.TexRenderer.shader = cursorShader;
                part.Visible = false;
            }

        }


        public bool ControlsCursor
        {
            get
            {
                return controlsCursor;
            }
            set
            {
                controlsCursor = value;

                // Turning control on again restarts the zoom from angle 0, even if a zoom is
                // already running.
                if (!value)
                {
                    HideCrosshair();
                }

                if (controlsCursor)
                {
                    StartZoom(0);
                }
            }
        }

        public void HideCrosshair()
        {
            level.arrowAnims.self.Visible = false;
            self.Visible = false;
            foreach (var part in cursorParts)
            {
                part.Visible = false;
            }
        }


        public void StartZoom(float startAngle)
        {
            self.angle = 0;

            dist = maxDist;
            angle = startAngle;
            ratio = 0;

            // The parts become visible only if ControlsCursor is already true when StartZoom runs.
            UpdateAngles(ControlsCursor);

            level.arrowAnims.self = self;
            level.arrowAnims.CurrentFrame = 1;

        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active || !ControlsCursor)
            {
                return;
            }

            // At 0.11 rad per update, starting from angle 0, a full turn of about 6.283 rad (ratio
            // 1) takes roughly 57 updates.
            angle += 0.11f;

            float from = 0;
            float to = Geometry.Rad(360);

            ratio = angle / (to - from);

            // Inside / outside of zoom-in
            if (ratio >= 1 || level.CutsceneIsPlaying)
            {

                // Only passing a full turn releases control, which hides the crosshair through the
                // setter. During a cutscene control stays on, so this branch repeats each update,
                // fading the parts by 0.05 and still tightening the ring until the turn is passed.
                if (ratio > 1)
                {
                    ControlsCursor = false;
                }


                // A cutscene started while we're still zooming in
                if (ratio < 1 && level.CutsceneIsPlaying)
                {
                    foreach (var part in cursorParts)
                    {
                        part.Alpha -= 0.05f;
                    }

                    dist = Tween.ByFunction(maxDist, minDist, ratio, new LinearBounce(0.6f, 0.97f));
                    UpdateAngles();
                }



                // either way, no more shader effects are needed
                foreach (var part in cursorParts)
                {
                    part.TexRenderer.SetUseEffect(false);
                }
                return;
            }

            dist = Tween.ByFunction(maxDist, minDist, ratio, new LinearBounce(0.6f, 0.97f));
            UpdateAngles();
        }


        void UpdateAngles(bool visible = true)
        {
            for (int i = 0; i < cursorParts.Length; i++)
            {
                float angleOffset = angleOffsets[i];
                TextureSprite part = cursorParts[i];
                part.Visible = visible;
                // The origin lies dist away along a 45° diagonal, so rotating each part by its
                // quarter-turn offset plus the spin angle swings it around the owner's position on
                // a circle of radius dist. Scale is 1 + 2 × (1 − ratio): 3 at the start, 2 halfway
                // and 1 at a full turn.
                part.origin = Geometry.ToVector(dist, Geometry.Rad(45));
                part.SetPosition(self.Position);
                part.angle = angleOffset + angle;
                part.TexRenderer.SetUseEffect(true);
                part.SetScale(1 + ((1 - ratio) * 2));
            }
        }
    }
}
