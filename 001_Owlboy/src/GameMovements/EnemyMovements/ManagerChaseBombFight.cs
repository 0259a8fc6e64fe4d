/*
 * Tracks the chase bombs of a wave fight and moves through the Wave2 to Wave4 events, then the End
 * event, as each wave's bombs are all deleted. StartCheckDefeat arms a single check. When the bomb
 * list is empty, the next event starts and checking stops until StartCheckDefeat is called again,
 * so bombs must be added before arming or the wave advances on the next update. While the battle
 * runs, the tension track is faded in every 180 ticks.
 */
using System.Collections.Generic;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ManagerChaseBombFight : SpriteAnimator
	{
		public ManagerChaseBombFight(Level level, TextureSprite self) : base(level, self)
		{
			chaseBombList = new List<ChaseBomb>();
			waveId = 1;
			AddEvent("PirateAttack\\ChaseBombFight\\Wave2");
			AddEvent("PirateAttack\\ChaseBombFight\\Wave3");
			AddEvent("PirateAttack\\ChaseBombFight\\Wave4");
			AddEvent("PirateAttack\\ChaseBombFight\\End");
		}

		public void AddBomb(ChaseBomb bomb)
		{
			chaseBombList.Add(bomb);
		}

		public void StartCheckDefeat()
		{
			isCheckDefeat = true;
			isBattleStarted = true;
			pirateAttackManager.FadeInTensionTrack(180);
		}

		public void StartBattle()
		{
			isBattleStarted = true;
		}

		public void Defeat()
		{
			defeatDelay = 240;
		}

		public override void LoadAdditionalContent()
		{
			if (level.npcList.ContainsKey("LevelManager"))
			{
				Option<LevelManagerPirateAttack> option = level.npcList["LevelManager"].TryGetAnimator<LevelManagerPirateAttack>();
				if (option.HasValue)
				{
					pirateAttackManager = option.Value;
				}
			}
			if(level.Flags["chaseBombsPirateAttackDefeated"] == 1)
			{
				level.RemoveCollision(81, 433, 81, 449);
				level.RemoveCollision(95, 433, 99, 446);

				Option<BackdropHider> hider = level.TryGetAnimator<BackdropHider>("BackdropHider1");
				if (hider.HasValue)
					hider.Value.HideNoExplosion();
			}
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if(defeatDelay > 0)
			{
				defeatDelay--;
				// Over the 240-update defeat sequence, if ticks rises by one per update, this
				// gives 48 explosions and 16 sounds.
				if ((level.ticks % 5U) == 0U)
				{
					level.effects.CreateSmallExplosion(self.definedRectangles[0].RandomPos(), self.Layer);
				}
				if ((level.ticks % 15U) == 0U)
				{
					AudioManager.PlaySound("ManagerChaseBombFightExplode","explode");
				}
			}
			foreach (ChaseBomb bomb in chaseBombList)
			{
				if (bomb.self.ShouldDelete())
				{
					chaseBombList.Remove(bomb);
					// Only one deleted bomb is removed per update. The break is required because
					// removing from a List during foreach makes the next iteration throw.
					break;
				}
			}
			if (isBattleStarted && (level.ticks % 180U) == 0U && pirateAttackManager != null)
			{
				pirateAttackManager.FadeInTensionTrack(180);
			}
			if (isCheckDefeat && chaseBombList.Count <= 0)
			{
				waveId++;
				// waveId becomes 2, 3 and 4 on the first three empty checks and 5 on the fourth,
				// which ends the fight.
				if (waveId < 5)
				{
					StartEvent("PirateAttack\\ChaseBombFight\\Wave" + waveId);
				}
				else
				{
					isBattleStarted = false;
					if (pirateAttackManager != null)
					{
						pirateAttackManager.FadeOutTensionTrack();
					}
					StartEvent("PirateAttack\\ChaseBombFight\\End");
				}
				isCheckDefeat = false;
			}
		}

		private LevelManagerPirateAttack pirateAttackManager;
		private List<ChaseBomb> chaseBombList;
		private bool isCheckDefeat;
		private bool isBattleStarted;
		private int waveId;
		private int defeatDelay;
	}
}
