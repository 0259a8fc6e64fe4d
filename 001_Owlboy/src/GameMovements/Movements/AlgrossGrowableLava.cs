/*
 * Keeps a set of splash sprites moving with a growing lava surface, and keeps a hidden camera
 * target sprite at the lava. The constructor builds the camera target and remembers the splash
 * ids. LoadAdditionalContent turns those ids into sprites and records each one's starting Y, so it
 * must run before Update. Each Update lets the base growth move first, then shifts every splash by
 * how far the lava has moved from its original y.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
    class AlgrossGrowableLava : GrowableLava
    {
        public readonly TextureSprite camTarget;
        readonly string[] splashIds;
        TextureSprite[] splashes;
        float[] origYs;

        public AlgrossGrowableLava(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            var min = args.GetMaybe<int>("min").OrElse(0);
            var max = args.GetMaybe<int>("max").OrElse(0);
            var nameMaybe = args.GetMaybe<string>("name");

            if (nameMaybe.HasValue)
                splashIds = Parse.GetNameRange(nameMaybe.Value, min, max);
            camTarget = TextureSprite.CreateSprite(
                level: level, texture: "white",
                width: 32, height: 32, x: self.X, y: self.Y,
                spriteList: self.Layer, addToLayer: true);
            camTarget.setOriginMiddle();


            camTarget.spriteID = self.spriteID+"CamTarget";
            camTarget.Visible = false;
            level.AddToNpcList(camTarget);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            splashes = splashIds.Select(s => (TextureSprite)level.storedSprites[s]).ToArray();
            origYs = splashes.Select(s => (float)s.Y).ToArray();
        }

        public void RevertToOriginalSize()
        {
            targetY = origy;
            growing = true;
            growSpeed = 2f;
        }

        public float Diff => y - origy;

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            camTarget.X = self.definedRectangles[0].Center.X;
            camTarget.Y = self.Y;

            if (growing)
            {
                // Example: origy 400 and y 360 give diff -40, so a splash that started at 520 is
                // placed at 480.
                float diff = y - origy;

                for(int i=0;i<splashes.Length;++i)
                {
                    var s = splashes[i];
                    var orig = origYs[i];
                    s.Y = (int)(orig + diff);
                }
            }
        }
    }
}
