/*
 * Collects flies gathered at a point so a linked hole gnasher can eat them from flyList.
 * MoveFlies, called when the gnasher is killed or webbed, starts a 120-frame countdown. When it
 * runs out with flies present, a sound plays and every fly scatters, heading for nextFlyTarget if
 * one is named, in which case the list is emptied.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class GnasherFeedPoint : SpriteAnimator
	{
		public List<ShrubberyFlyMovement> flyList;

		public string nextFlyTarget;

		private string gnasherName;

		public EnemyHoleGnasher gnasher;

		private int moveCooldown;

		public GnasherFeedPoint(Level level, TextureSprite self, string[] args)
			: base(level, self)
		{
			flyList = new List<ShrubberyFlyMovement>();
			nextFlyTarget = args[0];
			// args[0] is the next target name and args[1] the gnasher's stored-sprite name,
			// resolved in LoadAdditionalContent.
			gnasherName = args[1];
		}

		public override void LoadAdditionalContent()
		{
			gnasher = level.storedSprites[gnasherName].GetAnimator<EnemyHoleGnasher>();
			base.LoadAdditionalContent();
		}

		public void MoveFlies()
		{
			moveCooldown = 120;
		}

		public void AddFly(ShrubberyFlyMovement flyMove)
		{
			flyList.Add(flyMove);
		}

		public override void Update(Sprite parent)
		{
			if (moveCooldown > 0)
			{
				moveCooldown--;
				if (moveCooldown <= 0 && flyList != null && flyList.Count > 0)
				{
					AudioManager.PlaySound("GnasherFeedPointEatBee", "sndBeeDie", -16f);
					foreach (ShrubberyFlyMovement fly in flyList)
					{
						fly.Scatter();
						if (!Utility.IsNull(nextFlyTarget))
						{
							fly.ChangeTarget(nextFlyTarget);
						}
					}
					if (!Utility.IsNull(nextFlyTarget))
					{
						flyList.Clear();
					}
				}
			}
			base.Update(parent);
		}
	}
}
