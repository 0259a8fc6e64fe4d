/*
 * Switches a fireball sprite on and off around a separate particle movement that does the actual
 * flying. The constructor leaves the sprite inactive but still updating offscreen. Reset moves the
 * sprite to StartPos, re-arms the particle movement with StartVelocity, and turns both on. Update
 * turns both off again once the sprite's Y exceeds the start Y.
 */
namespace Owlboy.GameMovements.Movements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.EnemyMovements;
    using Owlboy.ScreenManagement;

    public class Fireball : BaseEnemyMovement
    {
        public Vector2 StartPos;
        public Vector2 StartVelocity;
        public Vector2 Pos;
        public int FireballSequencePoint;

        private ParticleMovement _particleMovement;

        public Fireball(Level level, Vector2 startPos, Vector2 startVelocity, int fireballSequencePoint, TextureSprite self, ParticleMovement particleMovement) : base(level.sprites, self)
        {
            self.UpdateOffscreen = true;
            self.Active = false;
            this.StartPos = startPos;
            this.StartVelocity = startVelocity;
            this.FireballSequencePoint = fireballSequencePoint;

            _particleMovement = particleMovement;
        }

        public override void Update(Sprite parent)
        {
            if (parent.Active)
            {
                if (parent.Y > this.StartPos.Y)
                {
                    parent.Visible = false;
                    parent.Active = false;
                    this._particleMovement.active = false;
                }
            }
        }

        public void Reset()
        {
            this.self.Active = true;
            this.self.Visible = true;

            // The sprite gets the start point truncated to whole pixels, while the particle
            // movement gets the exact float position.
            this.self.X = (int)StartPos.X;
            this.self.Y = (int)StartPos.Y;

            this._particleMovement.active = true;
            this._particleMovement.pos = this.StartPos;
            this._particleMovement.hspeed = this.StartVelocity.X;
            this._particleMovement.vspeed = this.StartVelocity.Y;

            // The spawn sound plays only near the camera; the sndFire sound is stopped first and
            // the new one is started under the same name.
            if (level.cam.IsCloseWithinView(self.X, self.Y))
            {
                AudioManager.stopSound("sndFire");
                AudioManager.PlaySound("FireballSpawn", "sndFire");
            }
        }
    }
}
