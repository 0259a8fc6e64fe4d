/*
 * Drives a background totem through a small state machine. External calls to MoveUp, MoveUpInstant
 * and KnockAway set the state, and the setter runs one-off entry actions. Each update moves the
 * totem for its state and flashes random TotemLightning interactors. While the last flash is still
 * visible, the update lights every ILitByTotem and picks the body frame from the lightning's id.
 * TotemSheen registers itself as one of those lit objects and fades back out unless it is lit
 * again. LoadAdditionalContent must run before any state that touches eyeLight is entered.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using Vec2f = Microsoft.Xna.Framework.Vector2;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class BackgroundTotem : BaseEnemyMovement
	{
		private enum State { Standing, MovingUp, Stabilizing, IsUp, KnockedAway }

		private readonly Pool<AutoParticle> particles;
		private readonly float flyY;
		private readonly float origX;

		private List<TotemLightning> lightnings;
		private List<ILitByTotem> sheens;

		private TotemLightning lastLightning = null;
		private TextureSprite eyeLight;

		private Vec2f vel;
		private Vec2f pos;
		private Vec2f eyesOffset;

		private float bobAmount = 0;
		private float bobCenter = 0;

		private float verticalSinstep = 0;
		private float horizontalSinstep = 0;
		private int sparkDelay = 0;
		private int lightningTime = 0;
		private bool destroyedWall = false;
		private bool intenseLightning = false;
		public bool Hexing;

		public BackgroundTotem(Level level, TextureSprite self) : base(level, self)
		{
			// flyY is the height the totem rises to, taken from the first defined rectangle. origX
			// is where the knock-away launch starts.
			flyY = self.definedRectangles[0].Y;
			origX = self.X;

			self.CreateAnimations(level, 1, false);
			self.DefineAnimation(7, -1, 0, 0.12f, -1, "");
			
			particles = Pool.CreateAnims<AutoParticle>(level, 20, "barb-debris", 12, 13);
			// Registered so other objects can find the totem among the level's interactors.
			level.AddToInteractors(this);

			CurrentState = State.Standing;
		}

		public override void LoadAdditionalContent()
		{
			lightnings = level.Interactors.Are<TotemLightning>();
			sheens = level.Interactors.Are<ILitByTotem>();
			eyeLight = (TextureSprite)level.storedSprites["totemEyes"];
			eyeLight.Alpha = 0;
			// The offset is kept so the eye light follows the body.
			eyesOffset = eyeLight.Pos - self.Pos;
		}

		private State m_state;

		private State CurrentState
		{
			get 
			{ 
				return m_state; 
			}
			set 
			{
				// Every state change resyncs pos from the sprite and then runs that state's entry
				// action.
				pos = self.Pos;
				m_state = value;
				switch (CurrentState)
				{
					case State.MovingUp:
						eyeLight.Alpha = 1;
						break;
					case State.Stabilizing:
						bobCenter = pos.Y;
						bobAmount = 5;
						break;
					case State.IsUp:
						horizontalSinstep = 0;
						verticalSinstep = 0;
						break;
					case State.KnockedAway:
						self.Layer = level.layerDictionary["parallaxWalls"];
						var parts = self.Pos + new Vec2f(-20, -120);
						particles.PlaceSeveral(parts, 20, self.Layer, PlaceDebris);
						AudioManager.PlaySound("backgroundTotemKnockedAway", "rockDream2");
						self.UpdateOffscreen = true;
						SetShakeAmount(6, 6, true);
						level.MainGameFrame.SetScreenFlashEffect(Microsoft.Xna.Framework.Color.White, 0.95f, 0.02f);
						// The knock-away starts from the flight spot, at speed 5 and an angle of
						// 20 degrees.
						pos = new Vec2f(origX, flyY);
						self.SetPosition(pos);
						pos = self.Pos;
						vel = Geometry.ToVector(5, -Geometry.Rad(20));
						self.angle = 0;
						break;
				}
			}
		}
		
		private void PlaceDebris(AutoParticle particle)
		{
			int width = 12;
			particle.self.Tint = Microsoft.Xna.Framework.Color.Gray;
			particle.self.SetSourceRect(width * 4.Randomize(), 0, width, 13);
			particle.accel = new Vec2f(0, 0.1f);
			particle.friction = 0.99f;
			particle.SetVelocity(1 + 5.Randomize(), Rad.Between(Rad.FromDeg(-45), Rad.FromDeg(-20)));
			
			FadeOutAndDestroy fade = new FadeOutAndDestroy(level, particle.self, 2.0f/100, 80, false);
			particle.self.AddAnimator(fade);
			particle.self.UpdateOffscreen = true;
		}
		
		public void KnockAway()
		{
			CurrentState = State.KnockedAway;
		}
		
		public void MoveUp()
		{
			CurrentState = State.MovingUp;	
		}
		
		public void MoveUpInstant()
		{
			CurrentState = State.IsUp;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			
			// The base update always runs, but an inactive totem skips its movement and lightning.
			if (!active) return;
			
			switch (CurrentState)
			{
				case State.MovingUp:
					// Rising speeds up by 0.02 per frame until the totem passes above flyY.
					vel.Y -= 0.02f;
					pos += vel;
					if (pos.Y < flyY)
					{
						CurrentState = State.Stabilizing;
					}
					break;
				case State.Stabilizing:
					// A damped bob. Amplitude 5 drops by 0.05 per frame, so it settles after about
					// 100 frames.
					verticalSinstep += .06f;
					bobAmount -= .05f;
					pos.Y = bobCenter + bobAmount * Geometry.Sin(verticalSinstep);
					if (bobAmount <= 0)
					{
						CurrentState = State.IsUp;
					}
					break;
				case State.IsUp:
					// Resetting lightningTime on every frame keeps the lightning going while the
					// totem is up.
					lightningTime = 100000;
					intenseLightning = false;
					
					horizontalSinstep += 0.02f.Randomize();
					verticalSinstep += 0.04f.Randomize();
					// Jitters the body and eyes by up to 3 pixels using drawing offsets, without
					// moving pos.
					self.offsetX = (int)(Geometry.Sin(horizontalSinstep) * 3);
					self.offsetY = (int)(Geometry.Sin(verticalSinstep) * 3);
					eyeLight.offsetX = self.offsetX;
					eyeLight.offsetY = self.offsetY;
					break;
				case State.KnockedAway:
					int width = self.Width;
					int height = self.Height;
					float ang = self.angle;
					Vec2f horiz = Geometry.ToVector(width / 2 - width.Randomize(), ang);
					Vec2f vert = Geometry.ToVectorFastWrapped(height / 2 - height.Randomize(), ang + Geometry.Rad(90));

					var debrisPos = (self.Pos + horiz + vert).AsPoint();

					// Once the totem's left edge comes within 100 pixels of the view's right edge,
					// the right wall is broken, only once.
					bool tooCloseToWall = self.RealDestRect.Left > level.cam.ViewRect.Right - 100;
					if(!destroyedWall & tooCloseToWall)
					{
						level.portedLuaFunctions.BreakRightWall(true);
						destroyedWall = true;
					}

					// Gravity of 0.05 per frame plus a slow spin.
					vel.Y += 0.05f;
					pos += vel;
					self.angle += 0.005f;
					break;
			}

			if (lightningTime > 0)
			{
				lightningTime--;
				sparkDelay--;
				if (sparkDelay <= 0)
				{
					// Intense lightning flashes every 5 to 10 frames, and normal lightning every
					// 20 to 140.
					sparkDelay = intenseLightning ? (5 + 5.Randomize()) : (20 + 120.Randomize());
					var light = lightnings.GetRandomItem();
					light.Show();
					lastLightning = light;
				}
				
				// The eyes brighten by 0.05 per frame while lightning is active and dim by 0.01
				// per frame after it ends.
				eyeLight.Alpha = eyeLight.Alpha.StepTowards(.05f, 1);
			} 
			else
			{
				eyeLight.Alpha = eyeLight.Alpha.StepTowards(.01f);
			}
			
			// While the last flash is visible, every sheen is set to full. The sheens fade on
			// their own afterwards.
			if (lastLightning != null && lastLightning.self.Alpha > 0)
			{
				foreach (var sheen in sheens)
				{ 
					sheen.Light(1);
				}
			}
			else
			{
				lastLightning = null;
			}

			// Frames by lightning id: 1 gives 1, 2 and 3 give 2, 4 gives 3, and no lightning or
			// any other id gives 0.
			self.CurrentFrame = GetAnimFrame(lastLightning);
			self.SetPosition(pos);
			eyeLight.SetPosition(self.Pos + eyesOffset);
		}
		
		public void TriggerLightningFor(int ticks, bool intense = false)
		{
			// A zero delay makes the first flash happen on the next update. While the totem is up,
			// its update overwrites these values each frame.
			sparkDelay = 0;
			lightningTime = ticks;
			intenseLightning = intense;
		}

		private int GetAnimFrame(TotemLightning sheen)
		{
			if (sheen == null) return 0;
			
			switch (sheen.id)
			{
				case 1:  return 1;
				case 2:
				case 3:  return 2;
				case 4:  return 3;
				default: return 0;
			}
		}
	}
	
	class TotemSheen : SpriteAnimator, ILitByTotem
	{
		public TotemSheen(Level level, TextureSprite self) : base(level, self)
		{
			level.AddToInteractors(this);
		}
		
		public void Light(float strength)
		{
			self.Alpha = strength;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Drops 0.05 alpha per frame, about 20 frames from full, unless Light is called again.
			self.Alpha = self.Alpha.StepTowards(0.05f);
		}
	}
}
