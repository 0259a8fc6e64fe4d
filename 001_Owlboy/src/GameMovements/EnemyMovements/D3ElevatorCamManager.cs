/*
 * Increases the OffsetY of every ShiftableSpriteList layer at a speed that ramps toward
 * TargetSpeed, starting once BeginScroll activates it and points the camera at its sprite. With
 * the defaults the speed climbs by 0.02 per update and reaches 2 after 100 updates. The
 * accumulated distance, floored and negated, becomes every layer's OffsetY. An explosion sound
 * plays whenever the D3Elevator tick count is a multiple of D3Elevator.Second.
 */
namespace Owlboy.GameMovements.EnemyMovements {
using System.Linq;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

public class D3ElevatorCamManager : SpriteAnimator {
	private readonly ShiftableSpriteList[] scrollableLayers;
	private D3Elevator sequence;
	private float speed;
	private float y;

	public D3ElevatorCamManager(Level level, TextureSprite self, Arguments args) : base(level, self) {
		this.active = false;
		this.scrollableLayers = level.listOfLayers.OfType<ShiftableSpriteList>().ToArray();
		this.TargetSpeed = 2f;
		this.Accel = 0.02f;
		level.AddToInteractors(this);
	}

	public override void LoadAdditionalContent() {
		base.LoadAdditionalContent();
		this.sequence = this.level.Interactors.Is<D3Elevator>();
	}

	public float TargetSpeed {
		get;
		set;
	}

	public float Accel {
		get;
		set;
	}

	public float Speed {
		get { return this.speed; }
	}

	public override void Update(Sprite parent) {
		base.Update(parent);
		if (!this.active)
			return;

		this.speed = Utility.StepTowards(this.speed, this.Accel, this.TargetSpeed);
		this.y -= this.speed;

		foreach (ShiftableSpriteList layer in this.scrollableLayers)
			layer.OffsetY = -Utility.Floor(this.y);

		if (this.sequence.ticks % D3Elevator.Second == 0) {
			AudioManager.PlaySound("D3ElevatorCamManagerExplode", "sndExplodeBig");
		}
	}

	public void BeginScroll() {
		this.active = true;
		this.level.cam.setTarget(this.self);
	}
}
}
