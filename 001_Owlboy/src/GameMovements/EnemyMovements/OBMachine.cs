/*
 * Builds a row of lid sprites as 3D parts and adds a 3D camera animator to its own sprite. When
 * ManageCamera is on, each update steers that camera from the level camera's position.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class OBMachine : SpriteAnimator
    {
        private readonly List<Owlboy3DPart> parts;
        private readonly Owlboy3DCamera cam;

        public OBMachine(Level level, TextureSprite self)
            : base(level, self)
        {
            // Copying into a list runs the lazy iterator once, so the part sprites are created
            // here and not on every enumeration.
            parts = new List<Owlboy3DPart>(CreateStructure());
            cam = new Owlboy3DCamera(level, self);
            self.AddAnimator(cam);
            level.AddToInteractors(this);
        }

        private IEnumerable<Owlboy3DPart> CreateStructure()
        {
            // Steps x from -200 to 190 by 30, giving 14 parts. ratio runs from 0 at x = -200 to
            // 0.975 at x = 190, and Tween.Hop maps it to a y between 200 and 100.
            for (var i = -200; i < 200; i += 30)
            {
                float ratio = (i + 200) / 400.0f;
                const int MAX_HEIGHT = 200;
                const int MIN_HEIGHT = 100;

                int yPos = (int)Tween.ByFunction(MAX_HEIGHT, MIN_HEIGHT, ratio, Tween.Hop);
                var sprite = TextureSprite.CreateSprite(level, @"levels\dungeon1\pirateboatlid\spr_piratelid_73x97", 73, 97, i, yPos, self.Layer);

                var part = new Owlboy3DPart(level, sprite);
                sprite.AddAnimator(part);
                yield return part;
            }
        }

        public bool ManageCamera { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;
            if (ManageCamera)
                cam.SetDistFromCenter(level.cam.x, level.cam.y);

        }
    }
}
