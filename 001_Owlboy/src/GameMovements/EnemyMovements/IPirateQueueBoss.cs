/*
 * Contract for an object holding a Queue of IQueuePirate entries: callbacks report a new arrival,
 * the first pirate leaving and each pirate gone, and properties expose two sprite layers, an
 * optional jump point, two X coordinates and a position.
 */
using GamedevUtility;
using static Owlboy.GameMovements.EnemyMovements.InspectingPirate;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IPirateQueueBoss
  {
    void NewPirateArrived();

    void FirstPirateLeft();

    void PirateGone(IQueuePirate pirate, bool enteredShip);

    /// <summary>
    /// Maps a place number to an int queue position.
    /// </summary>
    int GetQueuePosition(int place);

    Queue<IQueuePirate> Line { get; }

    SpriteList ShipLayer { get; }

    SpriteList BackLayer { get; }

    Option<Point> TargetJumpPoint { get; }

    int LeaveX { get; }

    int RespawnX { get; }

    Point Position { get; }
  }
}
