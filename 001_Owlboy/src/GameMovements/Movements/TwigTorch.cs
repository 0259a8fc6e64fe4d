/*
 * A torch that lights when a fire bullet hits it, and stays lit only if all of its twin torches
 * are lighting too. Web anchors attach to it through TangleInWeb, and SetFire spreads fire along
 * those webs to the torch at the other end. When the lighting animation ends, the torch moves to
 * animation 2 if every twin was lighting, or to animation 3 if not. The first move to animation 2
 * also starts the optional event.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
	public class TwigTorch : BaseEnemyMovement, IWebAttachable
	{
		bool stayAlive;
		List<TwigTorch> twigTorchTwinList;
		string[] twinTorchNames;
		public List<TwigWebAnchor> attachedTwigBulletList;
		string eventName;
		public TwigTorch(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			// If the first argument starts with twigtorch, every argument names a twin; otherwise
			// the first is an event name registered with the level and the rest are twins.
			if (args[0].ToLowerInvariant().StartsWith("twigtorch"))
				twinTorchNames = args;
			else
			{
				eventName = args[0];
				LevelCreator.AddEvent(level, args[0]);
				twinTorchNames = args.Skip(1).ToArray();
			}

			level.interactiveObjectList.Add(this);

			self.CreateAnimations(level, 4, true);
			// Update moves from animation 1 to animation 2 or 3 when 1 finishes.
			self.DefineAnimation(4, -1, 0, 0.12f, -1);
			self.DefineAnimation(5, 0, 0, 0.1f, -1);
			self.DefineAnimation(3, -1, 0, 0.12f, -1);
			self.DefineAnimation(4, 0, 0, 0.12f, 0);

			canBeTangled = false;
			self.SetCollisionDefinition(-10, -30, 20, 20);
			level.AddToEnemyList(self);

			twigTorchTwinList = new List<TwigTorch>();
			attachedTwigBulletList = new List<TwigWebAnchor>();
		}
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			// Twin names are resolved here through the level's NPC list.
			foreach (String torchName in twinTorchNames)
			{
				TwigTorch twinTorch = level.npcList[torchName].GetAnimator<TwigTorch>();
				twigTorchTwinList.Add(twinTorch);
			}
		}
		public void SetFire()
		{
			self.Animator.setAnimation(1);
			foreach (TwigWebAnchor travelerTwigAnchor in attachedTwigBulletList)
			{
				// For each anchor attached to a torch, the web is marked on fire and tinted red.
				// The torch at either end is set on fire if it is not this one and not already in
				// animation 1. Because setAnimation(1) runs first, the recursion stops at torches
				// already lighting.
				if (travelerTwigAnchor.twigTorch != null)
				{
					TwigWebController controller = travelerTwigAnchor.webController;

					controller.onFire = true;
					controller.sprWeb1.Tint = Color.Red;
					controller.sprWeb2.Tint = Color.Red;
					
					TwigTorch controllTorch1 = controller.bullet1.twigTorch;
					TwigTorch controllTorch2 = controller.bullet2.twigTorch;
					if (controllTorch1 != null && controllTorch1 != this && controllTorch1.self.Animator.CurrentAnimation != 1)
						controllTorch1.SetFire();
					if (controllTorch2 != null && controllTorch2 != this && controllTorch2.self.Animator.CurrentAnimation != 1)
						controllTorch2.SetFire();
				}

			}	
			// All anchors are dropped afterwards, so a later SetFire does not revisit these webs.
			while (attachedTwigBulletList.Count > 0)
				attachedTwigBulletList.RemoveAt(0);
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			// A fire bullet starts animation 1 directly.
			if (bullet.fireDamage > 0)
			{
				self.Animator.setAnimation(1);
			}

			base.bulletDamage(bullet, parent, damage, isProjectile, null);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (self.Animator.CurrentAnimation == 1)
			{
				// Until stayAlive is true, each update in animation 1 checks that every twin is
				// also in animation 1; the first twin found otherwise has its own flag cleared
				// too.
				if (!stayAlive)
				{
					bool stayAlive = true;
					foreach (TwigTorch twin in twigTorchTwinList)
					{
						if (twin.self.Animator.CurrentAnimation != 1)
						{
							twin.stayAlive = false;
							stayAlive = false;
							break;
						}
					}
					this.stayAlive = stayAlive;
					
				}
				if (self.Animator.AnimationFinished)
				{
					// A torch with no twins gets stayAlive true, so it always moves to animation
					// 2.
					self.Animator.setAnimation(stayAlive ? 2 : 3);
					// Clearing eventName after starting it means the event runs only once.
					if (stayAlive && !String.IsNullOrEmpty(eventName))
					{
						StartEvent(eventName);
						eventName = "";
					}
				}
			}

		}

		/// <summary>
		/// The anchor is linked to this torch, snapped to its centre and recorded so SetFire can
		/// reach its web controller.
		/// </summary>
		public void TangleInWeb(TwigWebAnchor _webAnchor)
		{
			_webAnchor.twigTorch = this;
			attachedTwigBulletList.Add(_webAnchor);
			_webAnchor.pos.X = this.self.CenterX;
			_webAnchor.pos.Y = this.self.CenterY;
		}
		public bool Tangleable
		{
			get { return true; }
		}
	}
}
