/*
 * Drives a pooled jug water drop. Its horizontal position is tracked as the float posX, and
 * vertical motion comes from the Gravity whose force SetVelocity seeds. On landing, the splash
 * frame is shown and the parent fades by 0.05 per update until Destroyed is set. While falling the
 * drop spins. A submergable that accepts the water ends it, and so does any listed jug it overlaps
 * once the jug delay runs out. Reset re-arms all of this state so the same object can be thrown
 * again.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.ItemMovements
{
	public class JugWaterParticleMovement : SpriteAnimator
	{
		TextureSpriteAnimator anims;
		Gravity grav;
		Sprite plant;
		float posX;
		float velocityX;
		public bool Destroyed;
		int lookForJugDelay;
		JugWaterParticleController controller;
		public JugWaterParticleMovement(SpriteHandler sprites, TextureSprite self, TextureSpriteAnimator anims, Gravity grav, SortedList<string, Sprite> npcList, JugWaterParticleController controller)
		: base(sprites, self)
		{
			this.anims = anims;
			this.grav = grav;
			this.controller = controller;

			for (int i = 0; i < npcList.Count; i++)
			{
				if (npcList.Values[i].spriteID == "Plant1")
				{
					plant = npcList.Values[i];
					break;
				}
			}

			active = true;
		}

		public void Reset()
		{
			grav.force = 0f;

			anims.setAnimation(0);
			anims.active = false;
			Destroyed = false;
			self.Alpha = 0.8f;
			posX = self.X;

			grav.active = true;

			self.angle = Geometry.Rad(Utility.Randomize(360));

			// For 12 updates after Reset, jug checks are skipped; submergable checks still run
			// during that time.
			lookForJugDelay = 12;
		}

		public void SetVelocity(Vector2 velocity)
		{
			posX = this.self.X;
			velocityX = velocity.X;
			grav.force = velocity.Y;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active && !Destroyed)
			{
				float oldX = self.Pos.X;
				// X is shifted by the rounded-up velocity only for the gravity check, then
				// restored, so landing is tested one step ahead.
				self.X += Utility.Ceil(velocityX);

				if (grav.CheckAll())
				{
					anims.active = true;
					anims.CurrentFrame = 1;
					velocityX = 0;
					grav.active = false;
				}

				self.X = (int)oldX;

				if (anims.active)
				{
					// Starting from Reset's 0.8 alpha, the fade takes 16 updates.
					parent.Alpha -= 0.05f;
					if (parent.Alpha <= 0f)
						Destroyed = true;
				}

				//As you can see, particle X has a float-type variable to keep track of its X-value so its horizontal
				//movement can take a smoother form
				posX += velocityX;
				self.X = (int)posX;

				// Frame 1 is set on landing, so the drop spins only while in the air.
				if (anims.CurrentFrame == 0)
				{
					self.angle += Geometry.Rad(12);
				}

				foreach (ISubmergable submergable in level.Interactors.Are<ISubmergable>()){
					if (submergable.self.collisionRect.Intersects(self.collisionRect) && !submergable.self.ShouldDelete()){
						// TouchWater's result decides whether the drop is consumed and hidden at
						// once.
						bool pass = submergable.TouchWater();
						if (pass){
							Destroyed = true;
							parent.Alpha = 0f;
						}
					}
				}				

				if (lookForJugDelay > 0)
				{
					lookForJugDelay--;
					return;
				}
				
				if (controller.JugList != null){
					foreach (JugMovement jug in controller.JugList) {
						Rectangle jugRect = jug.self.DestinationRect;

						if (!jug.self.ShouldDelete() && self.collisionRect.Intersects(jugRect)){
							// Every overlapping jug that is not pending deletion is filled. The
							// drop then sprays upward, plays the fill sound and is hidden.
							jug.Fill();

							level.effects.CreateWaterParticleSpray(self.CenterX, self.CenterY, 3, Geometry.Rad(270), 12f, 4, 1f, 3f, 0.2f, 0.025f, 0.05f, 0, 2f);
							AudioManager.PlaySound("JugWaterParticleFillJug", "sndPickupItem");
							parent.Alpha = 0f;
							Destroyed = true;
						}
					}
				}
			}
		}
	}
}
