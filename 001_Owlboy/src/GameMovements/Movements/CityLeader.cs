/*
 * Builds and commands a squad around a leader that is itself a CityDefender. CreateSquad spawns
 * three rows of five soldiers, each on the leader's side opposite its facing direction. Each row
 * uses a different defender type, sits two pixels higher and further back in zOrder than the
 * previous row, and uses random spacing and a random male or female sprite. The Signal and Stomp
 * methods send the same command to every squad member and then to the leader.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class CityLeader : CityDefender
    {
        List<CityDefender> squad;

        public CityLeader(Level level, TextureSprite self) : base(level, self)
        {
            squad = new List<CityDefender>();
        }

        public void CreateSquad()
        {
            int offset = 52;
            int dir = -1;
            // Unflipped leaders get the squad to their left (dir -1); flipped leaders get it to
            // their right.
            if (self.IsFlipped) dir = 1;
            for (int i = 0; i < 5; i++)
            {
                string spriteString = "Characters\\AdventSoldier\\spr_femalesoldier_75x70";
                // Randomize(100) < 50 picks the male sprite about half the time.
                if (Utility.Randomize(100) < 50) spriteString = "Characters\\AdventSoldier\\spr_malesoldier_75x70";
                var defender = TextureSprite.CreateSprite(level, spriteString, 75, 70, self.X + offset * dir, self.Y, self.Layer, true);
                defender.setOriginBottom();
                defender.zOrder = 0;
                defender.IsFlipped = self.IsFlipped;
                var defenderMove = new CityDefender(level, defender);
                defenderMove.AddTo(defender);
                squad.Add(defenderMove);
                // Front row example: leader X 500, unflipped, puts the first soldier at 448;
                // offset then becomes 100–107, so the second lands between 400 and 393.
                offset += 48 + Utility.Randomize(8);
            }
            // The second row starts 40 out, steps 40–43, sits 2 pixels higher and draws behind the
            // front row at zOrder -1000.
            offset = 40;
            for (int i = 0; i < 5; i++)
            {
                string spriteString = "Characters\\AdventSoldier\\spr_femalesoldier_75x70";
                if (Utility.Randomize(100) < 50) spriteString = "Characters\\AdventSoldier\\spr_malesoldier_75x70";
                var defender = TextureSprite.CreateSprite(level, spriteString, 75, 70, self.X + offset * dir, self.Y - 2, self.Layer, true);
                defender.setOriginBottom();
                defender.zOrder = -1000;
                defender.IsFlipped = self.IsFlipped;
                var defenderMove = new CityDefenderBack(level, defender);
                defenderMove.AddTo(defender);
                squad.Add(defenderMove);
                offset += 40 + Utility.Randomize(4);
            }
            // The third row starts 30 out, steps 30–33, sits 4 pixels higher and draws furthest
            // back at zOrder -2000.
            offset = 30;
            for (int i = 0; i < 5; i++)
            {
                string spriteString = "Characters\\AdventSoldier\\spr_femalesoldier_75x70";
                if (Utility.Randomize(100) < 50) spriteString = "Characters\\AdventSoldier\\spr_malesoldier_75x70";
                var defender = TextureSprite.CreateSprite(level, spriteString, 75, 70, self.X + offset * dir, self.Y - 4, self.Layer, true);
                defender.setOriginBottom();
                defender.zOrder = -2000;
                defender.IsFlipped = self.IsFlipped;
                var defenderMove = new CityDefenderBacker(level, defender);
                defenderMove.AddTo(defender);
                squad.Add(defenderMove);
                offset += 30 + Utility.Randomize(4);
            }
        }

        /// <summary>
        /// The squad receives the command before the leader does.
        /// </summary>
        public void SignalAttack()
        {
            foreach (var soldier in squad)
            {
                soldier.GoGoGo();
            }
            GoGoGo();
        }

        public void SignalBacklash()
        {
            foreach (var soldier in squad)
            {
                soldier.PushBack();
            }
            PushBack();
        }

        public void SignalStop()
        {
            foreach (var soldier in squad)
            {
                soldier.Stop();
            }
            Stop();
        }

        public void StompSquad()
        {
            foreach (var soldier in squad)
            {
                soldier.Beat(false);
            }
            Beat(false);
        }
    }
}
