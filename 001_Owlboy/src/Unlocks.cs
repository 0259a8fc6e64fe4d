using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using GamedevUtility;
using Owlboy.SavedGames;
using Owlboy.GameMovements;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy {
	/// <summary>
	/// Holds gunner, teleporter and item unlocks for one level, mirroring each change into the
	/// level's flags so saving can read them back through GetFlags.
	/// </summary>
	public class Unlocks {
		private readonly Level level;
		private readonly List<UnlockedItem> unlockedItems;
		private bool m_geddyUnlocked;
		private bool m_alphonseUnlocked;
		private bool m_twigUnlocked;
		private bool m_kernelleUnlocked;
		private bool m_teleporterEnabled;
		private int maxBonusHp = 45;

		/// <summary>
		/// Initializes an instance of the <see cref="Unlocks"/> class.
		/// </summary>
		/// <param name="level">The current level.</param>
		public Unlocks(Level level) {
			this.level = level;
			this.unlockedItems = new List<UnlockedItem>();
		}

		/// <summary>
		/// Setup default values for this <see cref="Unlocks"/> instance.
		/// </summary>
		/// <remarks>This function is only called when a new game is started.</remarks>
		public void SetDefaults() {
			this.AddItem(UnlockedItemID.GoldenCoin);
			this.AddItem(UnlockedItemID.GeddyRange);
			this.AddItem(UnlockedItemID.AlphonseCooldownReduction);
			this.AddItem(UnlockedItemID.SpectreCloak);
		}

		/// <summary>
		/// Re-applies unlocks based on the new save that was just loaded.
		/// </summary>
		public void UnlockByFlags() {
			// The setter also writes the flag back and sets callGunners.active, so teleporting is
			// switched on or off here even when the flag is missing.
			this.TeleporterEnabled = this.level.FlagIs("TeleporterEnabled", 1);

			// Unlocks are usually run during early engine setup, so we shouldn't rely on gunners being added yet here
			if (this.level.FlagIs("geddyUnlocked", 1)) {
				this.GeddyUnlocked = true;
			}
			if (this.level.FlagIs("alphonseUnlocked", 1)) {
				this.AlphonseUnlocked = true;
			}
			if (this.level.FlagIs("twigUnlocked", 1)) {
				this.TwigUnlocked = true;
			}
			if (this.level.FlagIs("KernelleUnlocked", 1)) {
				this.KernelleUnlocked = true;
			}

			// Must run after the gunner setters, which may set activeGunnerName to "Mechanic"; an
			// unknown name leaves currentGunner unchanged.
			this.SetActiveGunner();

			// Hat ids 1 to 4 map to hat names; any other stored value, or no flag at all, equips
			// no hat.
			if (this.level.CurrentPlayerInfo.gameFlags.ContainsKey("CurrentHat")) {
				switch (this.level.CurrentPlayerInfo.gameFlags["CurrentHat"]) {
				case 1: this.level.equippedHat = "HAT_GEDDY"; break;
				case 2: this.level.equippedHat = "HAT_ALPHONSE"; break;
				case 3: this.level.equippedHat = "HAT_SPIDERGUY"; break;
				case 4: this.level.equippedHat = "HAT_KERNELLE"; break;
				default: this.level.equippedHat = ""; break;
				}
			} else {
				this.level.equippedHat = "";
			}
			this.level.heroMove.hat.SetHat(this.level.equippedHat);

			// Each public bool field marked UnlockedByName is restored from the flag with the same
			// name; a flag other than 1 leaves the field's default in place, so CanDodge stays
			// true.
			var unlocks = GetAutomaticallyUnlockedFields();
			foreach (var unlock in unlocks) {
				var flagName = unlock.Name;
				if (this.level.FlagIs(flagName, 1)) {
					unlock.SetValue(this, true);
				}
			}

			// Items are rebuilt from one flag per enum value, appended to whatever is already in
			// the list, so an item added earlier can appear twice.
			var itemIDs = System.Enum
				.GetValues(typeof(UnlockedItemID))
				.Cast<UnlockedItemID>();
			foreach (var itemID in itemIDs) {
				var flagName = GetItemFlag(itemID);
				int itemAmount = this.level.Flags[flagName];
				if (itemAmount > 0) {
					this.unlockedItems.Add(new UnlockedItem(itemID, itemAmount));
				}
			}
		}

		/// <summary>
		/// Adds an item to this <see cref="Unlocks"/>'s item list.
		/// </summary>
		/// <remarks>
		/// <para>If the item is not already in the list, it will be added;</para>
		/// <para>otherwise, its amount will be incremented.</para>
		/// </remarks>
		/// <param name="itemId">The ID of the item to add.</param>
		public void AddItem(UnlockedItemID itemId) {
			// UnlockedItem is copied out of the list, so the changed copy has to be written back
			// at its index for the new amount to stick.
			Option<UnlockedItem> item = default(Option<UnlockedItem>);
			int itemIdx = -1;
			for (int i = 0; i < this.unlockedItems.Count; ++i) {
				UnlockedItem currentItem = this.unlockedItems[i];
				if (currentItem.id == itemId) {
					item = currentItem;
					itemIdx = i;
					break;
				}
			}

			if (item.HasValue) {
				var itemInfo = item.Value;
				++itemInfo.amount;
				this.unlockedItems[itemIdx] = itemInfo;
			} else {
				var newItem = new UnlockedItem(itemId, 1);
				this.unlockedItems.Add(newItem);
			}
		}

		/// <summary>
		/// Removes an item from this <see cref="Unlocks"/>'s item list.
		/// </summary>
		/// <remarks>
		/// <para>If the item is not already in the list, nothing happens;</para>
		/// <para>otherwise, its amount will be decremented.</para>
		/// </remarks>
		/// <param name="itemId">The ID of the item to remove.</param>
		public void RemoveItem(UnlockedItemID itemId) {
			// Removing the last unit drops the entry, so the list never holds an item with an
			// amount of zero.
			Option<UnlockedItem> item = default(Option<UnlockedItem>);
			int itemIdx = -1;
			for (int i = 0; i < this.unlockedItems.Count; ++i) {
				UnlockedItem currentItem = this.unlockedItems[i];
				if (currentItem.id == itemId) {
					item = currentItem;
					itemIdx = i;
					break;
				}
			}

			if (item.HasValue) {
				var itemInfo = item.Value;
				--itemInfo.amount;
				if (itemInfo.amount > 0) {
					this.unlockedItems[itemIdx] = itemInfo;
				} else {
					this.unlockedItems.RemoveAt(itemIdx);
				}
			}
		}

		/// <summary>
		/// Gets an enumerable that traverses all unlock flags in this <see cref="Unlocks"/>.
		/// </summary>
		public IEnumerable<KeyValuePair<string, int>> GetFlags() {
			// Only public instance fields are found, so properties such as TeleporterEnabled are
			// not reported here even though they carry the attribute.
			IEnumerable<FieldInfo> unlocks = this.GetAutomaticallyUnlockedFields();
			foreach (FieldInfo field in unlocks) {
				bool unlocked = (bool)field.GetValue(this);
				yield return new KeyValuePair<string, int>(field.Name, unlocked ? 1 : 0);
			}

			// Every held item is reported with its amount, so a reload restores how many of each
			// item are held.
			foreach (UnlockedItem item in this.unlockedItems) {
				string itemFlag = GetItemFlag(item.id);
				yield return new KeyValuePair<string, int>(itemFlag, item.amount);
			}
		}

		/// <summary>
		/// For example an item id named GoldenCoin gives the flag "UnlockedItemGoldenCoin";
		/// renaming an enum value changes its flag name.
		/// </summary>
		private static string GetItemFlag(UnlockedItemID itemID) {
			return "UnlockedItem" + itemID.ToString();
		}

		private IEnumerable<FieldInfo> GetAutomaticallyUnlockedFields() {
			FieldInfo[] fields = typeof(Unlocks).GetFields(BindingFlags.Public | BindingFlags.Instance);
			foreach (FieldInfo field in fields) {
				object[] unlockAttrs = field.GetCustomAttributes(typeof(UnlockedByName), false);
				if (unlockAttrs.GetMaybe(0).HasValue) {
					yield return field;
				}
			}
		}

		/// <summary>
		/// Obtains the list of unlock items in this <see cref="Unlocks"/>.
		/// </summary>
		/// <returns>A list of the currently unlocked items.</returns>
		public List<UnlockedItem> GetUnlockedItems() {
			// Returns the live list, not a copy, so callers that change it change these unlocks.
			return this.unlockedItems;
		}

		/// <summary>
		/// Gets or sets if teleporting is enabled.
		/// </summary>
		[UnlockedByName]
		public bool TeleporterEnabled {
			get => this.m_teleporterEnabled;
			set {
				this.m_teleporterEnabled = value;
				// callGunners.active is also switched by TempDisableTeleport and
				// TempEnableTeleport without touching the stored flag.
				this.level.callGunners.active = value;
				this.level.Flags["TeleporterEnabled"] = value ? 1 : 0;
			}
		}

		/// <summary>
		/// Temporarily disables teleporting. This value will be reset when a map reloads.
		/// </summary>
		public void TempDisableTeleport() {
			this.level.callGunners.active = false;
		}

		/// <summary>
		/// Enables teleporting after it has been disabled with <see cref="TempDisableTeleport"/>.
		/// </summary>
		public void TempEnableTeleport() {
			this.level.callGunners.active = true;
		}

		/// <summary>
		/// Gets or sets Otis' max HP (raising current HP, if it is less than the new max HP).
		/// </summary>
		public int HeroHealth {
			get => this.level.CurrentPlayerInfo.MaxHealth;
			set {
				this.level.CurrentPlayerInfo.MaxHealth = value;
				// Current health is only raised to the new max, never lowered when the max goes
				// down.
				if (value > this.level.CurrentPlayerInfo.currentHealth) {
					this.level.CurrentPlayerInfo.currentHealth = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum bonus HP.
		/// </summary>
		public int MaxBonusHealth {
			get => this.maxBonusHp;
			set {
				this.maxBonusHp = value;
			}
		}

		/// <summary>
		/// Is Geddy's water module unlocked.
		/// </summary>
		[UnlockedByName]
		public bool GeddyWaterModule = false;

		/// <summary>
		/// Gets or sets if bullets shot from Geddy can pierce through walls.
		/// </summary>
		public bool GeddyBulletsPierceWalls {
			get {
				var geddyMove = this.GeddyMove;
				// Reads as false when there is no first gunner or it has no MechanicMovement.
				geddyMove = geddyMove.SuchThat(geddy => geddy.isPierceWallsEnabled);
				return geddyMove.HasValue;
			}

			set {
				// Does nothing when Geddy is not in gunner slot 0, so the setting is lost until
				// then.
				this.GeddyMove.Try(geddy => geddy.isPierceWallsEnabled = value);
			}
		}

		/// <summary>
		/// Can the player gather molt rocks.
		/// </summary>
		[UnlockedByName]
		public bool CanGatherMoltRocks = false;

		/// <summary>
		/// Can Geddy shoot hammers.
		/// </summary>
		[UnlockedByName]
		public bool GeddyHammerUnlocked = false;

		/// <summary>
		/// Can the player dodge.
		/// </summary>
		[UnlockedByName]
		public bool CanDodge = true;

		/// <summary>
		/// Money Magnet
		/// </summary>
		[UnlockedByName]
		public bool MoneyMagnetEnabled = false;

		/// <summary>
		/// Can the player use Spectre or Flash Bombs.
		/// </summary>
		[UnlockedByName]
		public bool WeaponSwitchEnabled = false;

		/// <summary>
		/// Can the player dive.
		/// </summary>
		[UnlockedByName]
		public bool CanDive = false;

		/// <summary>
		/// Can the player use the grapple anywhere.
		/// </summary>
		[UnlockedByName]
		public bool GrappleAnywhere = false;

		// ==============================

		private Option<MechanicMovement> GeddyMove {
			get {
				// Geddy is always expected in gunner slot 0.
				if (this.level != null && this.level.gunnerList.Length > 0) {
					Option<Sprite> gunner = this.level.gunnerList[0];
					if (gunner.HasValue) {
						Sprite sprite = gunner.Value;
						return sprite.MustGetAnimator<MechanicMovement>();
					}
				}
				return (MechanicMovement)null;
			}
		}

		/// <summary>
		/// Gets or sets whether Geddy is unlocked as a gunner.
		/// </summary>
		public bool GeddyUnlocked {
			get { return this.m_geddyUnlocked; }
			set {
				this.m_geddyUnlocked = value;
				// Both spellings of the flag are written; UnlockByFlags reads the lower-case one.
				this.level.Flags["geddyUnlocked"] = value ? 1 : 0;
				this.level.Flags["GeddyUnlocked"] = value ? 1 : 0;
				this.SetGunnerUnlocked(0, "Mechanic", value, MovementCreator.CreateGunnerMechanic);
			}
		}

		/// <summary>
		/// Gets or sets whether Alphonse is unlocked as a gunner.
		/// </summary>
		public bool AlphonseUnlocked {
			get { return this.m_alphonseUnlocked; }
			set {
				this.m_alphonseUnlocked = value;
				this.level.Flags["alphonseUnlocked"] = value ? 1 : 0;
				this.level.Flags["AlphonseUnlocked"] = value ? 1 : 0;
				// Set before SetGunnerUnlocked because the code below reads the Alphonse sprite
				// from npcList, which creating the gunner fills.
				MovementCreator.buildingLevel = level;
				this.SetGunnerUnlocked(1, "Alphonse", value, MovementCreator.CreateGunnerAlphonse);

				if (value) {
					if (level.guiUpdater.FlameBar == null) {
						this.level.guiUpdater.CreateAlphonseFlameBar();
					}

					// Both animator types are tried because the Alphonse sprite may carry either
					// the gunner movement or the plain movement.
					var sprite = level.npcList["Alphonse"];
					var gunnerSprite = sprite.TryGetAnimator<GunnerAlphonseMovement>();
					if (gunnerSprite.HasValue) {
						var oldAlphonse = gunnerSprite.Value;
						oldAlphonse.SetGuiFlameBar();
					}

					var alphonse = sprite.TryGetAnimator<AlphonseMovement>();
					if (alphonse.HasValue) {
						var newAlphonse = alphonse.Value;
						newAlphonse.EnablePickup();
					}
				} else {
					if (level.guiUpdater.FlameBar != null) {
						this.level.guiUpdater.DestroyFlamebar();
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets whether Twig is unlocked as a gunner.
		/// </summary>
		public bool TwigUnlocked {
			get { return this.m_twigUnlocked; }
			set {
				if (value) {
					// The web bar is created on every true assignment, before any other state
					// changes.
					this.level.guiUpdater.CreateTwigWebBar();
				}
				this.m_twigUnlocked = value;
				this.level.Flags["twigUnlocked"] = value ? 1 : 0;
				this.level.Flags["TwigUnlocked"] = value ? 1 : 0;
				this.SetGunnerUnlocked(2, "Spiderguy", value, MovementCreator.CreateGunnerTwig);
			}
		}

		/// <summary>
		/// Gets or sets whether Kernelle is unlocked as a gunner.
		/// </summary>
		public bool KernelleUnlocked {
			get { return this.m_kernelleUnlocked; }
			set {
				this.m_kernelleUnlocked = value;
				this.level.Flags["KernelleUnlocked"] = value ? 1 : 0;
				this.SetGunnerUnlocked(3, "Kernelle", value, MovementCreator.CreateGunnerKernelle);
			}
		}

		// ==============================

		/// <summary>
		/// Is a certain gunner unlocked.
		/// </summary>
		/// <param name="gunnerIndex">The gunner slot id. 0 = Geddy, 1 = Alphonse, 2 = TWIG, 3 = Kernelle.</param>
		public bool IsUnlocked(int gunnerIndex) {
			// Slot indexes match those used by SetGunnerUnlocked and SetActiveGunner; anything
			// outside 0 to 3 counts as locked.
			switch (gunnerIndex) {
			case 0: return this.GeddyUnlocked;
			case 1: return this.AlphonseUnlocked;
			case 2: return this.TwigUnlocked;
			case 3: return this.KernelleUnlocked;
			default: return false;
			}
		}

		/// <summary>
		/// Is a certain gunner unlocked.
		/// </summary>
		/// <param name="gunnerId">The gunner's name.</param>
		public bool IsUnlocked(string gunnerId) {
			switch (gunnerId) {
			case "Mechanic": return this.GeddyUnlocked;
			case "Alphonse": return this.AlphonseUnlocked;
			case "Spiderguy": return this.TwigUnlocked;
			case "Kernelle": return this.KernelleUnlocked;
			default: return false;
			}
		}

		// ==============================

		private void SetGunnerUnlocked(int id, string name, bool unlocked, System.Action createGunnerFunction) {
			if (unlocked) {
				// Unlocking Geddy always makes the Mechanic the active gunner, even if another
				// gunner was active.
				if (id == 0) {
					this.level.activeGunnerName = "Mechanic";
				}
				// A new gunner gets x and y of -1 and the current level name as its map.
				if (!this.level.CurrentPlayerInfo.gunnerData.ContainsKey(name)) {
					this.level.CurrentPlayerInfo.gunnerData[name] = new GunnerData() {
						gunnerName = name,
						mapName = GameInfo.levelName,
						x = -1,
						y = -1,
					};
				}
				// buildingLevel is set only around the create call and cleared after it.
				if (!this.level.npcList.ContainsKey(name)) {
					MovementCreator.buildingLevel = level;
					createGunnerFunction();
					MovementCreator.buildingLevel = null;
				} else {
					// When the sprite already exists the icon is added here and again below.
					this.level.guiUpdater.AddGunnerIcon(name);
				}

				// Throws if the create function did not add a sprite under this name to npcList.
				Sprite sprite = this.level.npcList[name];
				this.level.gunnerList[id] = sprite;
				this.level.AddToGunnerUnlockList(name);
				this.level.guiUpdater.AddGunnerIcon(name);
			} else {
				this.level.gunnerList[id] = (Sprite)null;
				this.level.guiUpdater.RemoveGunnerIcon(name);
				this.level.RemoveFromGunnerUnlockList(name);
			}
		}

		private void SetActiveGunner() {
			switch (this.level.activeGunnerName) {
			case "Mechanic": this.level.currentGunner = 0; break;
			case "Alphonse": this.level.currentGunner = 1; break;
			case "Spiderguy": this.level.currentGunner = 2; break;
			case "Kernelle": this.level.currentGunner = 3; break;
			}
		}
	}

	/// <summary>
	/// Used to identify unlocked features when saving and loading.
	/// </summary>
	public class UnlockedByName : System.Attribute {
	}

	/// <summary>
	/// This field or property is experimental or has unexpected behaviour.
	/// Use it at your own discretion.
	/// </summary>
	[System.Obsolete("This may have unexpected behaviour. Try looking at the code.")]
	public class Warning : System.Attribute {
	}
}
