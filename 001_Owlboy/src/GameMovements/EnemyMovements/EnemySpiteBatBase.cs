/*
 * Sets up the shared look and body of a spite bat. It loads nine texture strips from the SpiteBat
 * folder, defines ten named animations and gives the renderer a solid white FullColorShader. It
 * also sets the origin and collision box and attaches a gravity movement. Subclasses reach the
 * animator and the gravity movement through the protected anims and grav fields.
 * CreateSpikeProjectile builds a fresh spike sprite per shot and adds it to the level's sprite
 * layer.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemySpiteBatBase : BaseEnemyMovement
    {
        protected Gravity grav;
        protected TextureSpriteAnimator anims;

        public EnemySpiteBatBase(Level level, TextureSprite self) : base(level, self)
        {
            string[] texs =
            {
                "step1_strip4",
                "step2_strip4",
                "chargeSpike_strip4",
                "shootSpike",
                "growSpike_strip3",
                "chargeFlight_strip3",
                "jumpOff",
                "flySideways_strip6",
                "spreadWings"
            };
            self.AddTextures(level, "Enemies\\SpiteBat\\", texs);

            self.CreateAnimations(level, 10);
            self.DefineAnimation(1, -1, 0, .12f, -1, "idle");
            self.DefineAnimation(4, 0, 0, .03f, -1, "step1");
            self.DefineAnimation(4, 0, 0, .03f, -1, "step2");
            self.DefineAnimation(4, 0, 0, .12f, -1, "chargeSpike");
            self.DefineAnimation(1, 0, 0, .12f, -1, "shootSpike");
            self.DefineAnimation(3, 0, 0, .12f, -1, "growSpike");
            self.DefineAnimation(3, 0, 0, .12f, -1, "chargeFlight");
            self.DefineAnimation(1, 0, 0, .12f, -1, "jumpOff");
            self.DefineAnimation(6, 0, 0, .08f, -1, "fly");
            self.DefineAnimation(1, 0, 0, .12f, -1, "spreadWings");
            // Cached after all animations are defined so subclasses can drive them through anims.
            anims = self.Animator;

            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();


            self.SetOrigin(42, 50);
            self.SetCollisionDefinition(-24, -16, 48, 36);

            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            self.AddAnimator(grav);
        }

        /// <summary>
        /// projectileAngle is in degrees relative to the bat's own rotation; for example, 90 on an
        /// unrotated bat gives a spike angle of π/2 radians. Each call allocates and loads a new
        /// sprite rather than reusing one.
        /// </summary>
        protected void CreateSpikeProjectile(float projectileAngle)
        {
            TextureSprite spr = new TextureSprite(_spriteHandler, "Levels\\Dungeon3\\sprSpiteBatSpike_17x9", 17, 9);
            spr.SpriteRenderer.loadTexture();
            spr.setOriginMiddle();
            spr.AddAnimator(new EnemyProjectile(_spriteHandler, spr, self.X, self.Y,
                self.angle + MathHelper.ToRadians(projectileAngle), 4f, 20));

            level.spriteLayer.AddSprite(spr);
        }
    }
}
