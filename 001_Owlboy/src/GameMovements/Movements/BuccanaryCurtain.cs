/*
 * Opens and closes a curtain sprite by moving its texture source rectangle between X 0 (closed)
 * and X 18 (open), and plays the matching sound. Outside cutscenes, Update switches the curtain on
 * its own, depending on whether the hero overlaps the sprite's first defined rectangle. Open and
 * Close do the same switch when other code calls them.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BuccanaryCurtain : SpriteAnimator
    {
        public BuccanaryCurtain(Level level, TextureSprite self)
            : base(level, self)
        {
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // The automatic toggle is skipped during cutscenes, so a state set there by Open or
            // Close is not overridden every frame.
            if (!level.CutsceneIsPlaying)
            {
                // Only a source X of 0 counts as closed, and any other value takes the close
                // branch. Each branch changes the state it tests, so a sound plays once per change
                // rather than every frame.
                if (self.TexRenderer.SourceRect.X == 0)
                {
                    //Auto open curtain when hero gets close enough.
                    if (level.hero.Intersects(self.definedRectangles[0]))
                    {
                        self.SetSourceRectX(18);
                        AudioManager.PlaySound("buccanaryCurtainOpen", "sndCurtain");
                    }
                }
                else
                {
                    //Auto close the curtain if hero is far away.
                    if (!level.hero.Intersects(self.definedRectangles[0]))
                    {
                        self.SetSourceRectX(0);
                        AudioManager.PlaySound("buccanaryCurtainClose", "sndCurtain");
                    }
                }
            }
        }

        public void Open()
        {
            self.SetSourceRectX(18);
            AudioManager.PlaySound("buccanaryCurtainOpen", "sndCurtain");
        }

        public void Close()
        {
            self.SetSourceRectX(0);
            AudioManager.PlaySound("buccanaryCurtainClose", "sndCurtain");
        }
    }
}
