/*
 * Holds the full state of one saved game: health, position, money, inventory, rings, fruits,
 * gunners, room data and game flags. The constructor fills in defaults, CloneStructure gives a
 * copy its own collections, and the inventory and health members apply their own rules as the game
 * changes them. The nested SaveFileWriter and SaveFileReader turn the structure into INI
 * categories and back in the same category order. Reading starts from a freshly constructed
 * structure, so anything the file does not set keeps its constructor default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GamedevUtility;

namespace Owlboy.SavedGames
{
    public class SaveGameStructure
    {
        public int saveSlot;
        private int m_maxHealth;
        private int _currentHealth;
        private int _gunnerHealth;
        public int addedMaxHealth;
        private string m_mapfileName;
        public string mapCommonName;
        public string currentGunnerName;
        public int savedX;
        public int savedY;
        private int _loadingScreenCharacters;
        public List<CurrentItemData> CurrentItems;
        public List<string> CurrentFruits;
        public List<string> currentRings;
        public string txtHint;
        public float rangeRecord;
        public string[] stepSounds;
        public bool airlocked;
        public int numberOfDeaths;
        public SoupAmount SoupAmount;
        public SideQuestProgress SideQuestProgress;
        private int m_money;
        /// <summary>
        /// This initial value is overwritten by the constructor and by CloneStructure.
        /// </summary>
        public string saveID = GameInfo.UniqueSpriteId;
        public GameFlags gameFlags = new GameFlags();

        public Dictionary<string, bool> ringSets = new Dictionary<string, bool>();
        public Dictionary<string, GunnerData> gunnerData = new Dictionary<string, GunnerData>();
        //string is mapname, room is room on the map
        public Dictionary<string, Dictionary<string, Room>> roomData = new Dictionary<string, Dictionary<string, Room>>();
        public Dictionary<string, string> DataStrings = new Dictionary<string, string>();

        public SaveGameStructure()
        {
            CurrentItems = new List<CurrentItemData>();
            ringSets = new Dictionary<string, bool>();
            currentRings = new List<string>();
            CurrentFruits = new List<string>();

            // Every new structure starts with the "Mechanic" gunner entry.
            initGunnerData(false);

            _gunnerHealth = 0;
            _loadingScreenCharacters = 1;
            currentGunnerName = "";
            // Every new structure also holds a "test" map with a "moo" room; copies and loaded
            // saves keep it, since neither CloneStructure nor the reader removes it.
            roomData.Add("test", new Dictionary<string, Room>());
            roomData["test"].Add("moo", new Room());
            txtHint = "";
            airlocked = true;
            SoupAmount = new SoupAmount();
            // MaxHealth must be set before currentHealth, because the setter caps base health at
            // MaxHealth; with MaxHealth still 0, assigning 100 would store 0.
            MaxHealth = 100;
            currentHealth = 100;
            //Debug hack
            saveID = "Save object number : " + GameInfo.DebugAccumulator;
            // Each constructed structure takes the next counter value, which gives distinct
            // saveIDs across objects.
            GameInfo.DebugAccumulator++;
        }

        public static SaveGameStructure CloneStructure(SaveGameStructure original)
        {
            // MemberwiseClone copies every field as it is, so each collection field below gets a
            // new container. Element values are carried over unchanged, and fields not reassigned
            // here, such as SoupAmount and SideQuestProgress, keep what MemberwiseClone gave them.
            SaveGameStructure copy = (SaveGameStructure)original.MemberwiseClone();
            //debug hack
            copy.saveID = "Save object number : " + GameInfo.DebugAccumulator;
            GameInfo.DebugAccumulator++;
            copy.ringSets = CloneFrom(original.ringSets);
            copy.gunnerData = CloneFrom(original.gunnerData);
            copy.DataStrings = CloneFrom(original.DataStrings);
            copy.CurrentFruits = original.CurrentFruits.ToList();
            copy.currentRings = original.currentRings.ToList();
            copy.CurrentItems = original.CurrentItems.ToList();

            // The inner room dictionaries are copied too, so adding or removing rooms on the copy
            // leaves the original untouched.
            copy.roomData = new Dictionary<string, Dictionary<string, Room>>();

            foreach (KeyValuePair<string, Dictionary<string, Room>> entry in original.roomData)
            {
                var otherRoomData = original.roomData[entry.Key];
                Dictionary<string, Room> cloneRoom = CloneFrom(otherRoomData);
                copy.roomData.Add(entry.Key, cloneRoom);
            }

            // Without a new GameFlags, the copy would share the original's flag dictionary through
            // MemberwiseClone.
            copy.gameFlags = new GameFlags();

            foreach (var flag in original.gameFlags)
            {
                copy.gameFlags.Add(flag.Key, flag.Value);
            }

            return copy;
        }

        static Dictionary<T1, T2> CloneFrom<T1, T2>(Dictionary<T1, T2> other)
        {
            return other.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        public bool AddItem(string itemName, int quantity)
        {
            // Names are stored upper-case invariant, so "Apple" and "APPLE" share one slot;
            // SubtractItem normalises names the same way.
            itemName = itemName.ToUpperInvariant();

            bool oldSlot = false;
            for (int sC = 0; sC < CurrentItems.Count; sC++)
            {
                CurrentItemData current = CurrentItems[sC];
                if (current.itemName.Equals(itemName))
                {
                    oldSlot = true;
                    // The cap is checked before adding, not after: a slot at 8 that receives 5
                    // becomes 13, while a slot at 9 or more refuses with false and no change.
                    if (current.quantity < 9)
                        current.quantity += quantity;
                    else
                        return false;
                    // The modified element is written back so that the change reaches the list
                    // even when CurrentItemData is a value type.
                    CurrentItems[sC] = current;
                }
            }

            if (!oldSlot)
            {
                // A new slot is usable from the start and takes the full quantity without any cap
                // check.
                CurrentItemData newSlot = new CurrentItemData();
                newSlot.itemName = itemName;
                newSlot.quantity = quantity;
                newSlot.canUse = true;
                CurrentItems.Add(newSlot);
            }
            return true;
        }

        public void SubtractItem(string itemName, int amount)
        {
            itemName = itemName.ToUpperInvariant();
            for (int i = 0; i < CurrentItems.Count; i++)
            {
                CurrentItemData current = CurrentItems[i];
                if (current.itemName.Equals(itemName))
                {
                    // Every matching slot is reduced, and a name with no slot is ignored; any slot
                    // that drops to 0 or below is then removed.
                    current.quantity -= amount;
                    CurrentItems[i] = current;
                }
            }
            purgeEmptyItemSlots();
        }

        void purgeEmptyItemSlots()
        {
            int i = 0;
            // The index only advances when nothing was removed, because RemoveAt shifts the
            // following items down into position i.
            while (i < CurrentItems.Count)
            {
                if (CurrentItems[i].quantity <= 0)
                    CurrentItems.RemoveAt(i);
                else
                    i++;
            }
        }

        public void HealBy(int toAdd)
        {
            // Works on base health only and leaves addedMaxHealth alone.
            _currentHealth = Utility.Max(
                _currentHealth + toAdd,
                MaxHealth
            );
        }
        public void HealTo(int newHealth)
        {
            // Sets base health directly, with no cap against MaxHealth.
            _currentHealth = newHealth;
        }

        public int currentHealth
        {
            get
            {
                // Total health is base health plus the bonus held in addedMaxHealth.
                return _currentHealth + addedMaxHealth;
            }
            set
            {
                // Damage drains the bonus before base health. With base 80 and bonus 30, setting
                // 90 gives a difference of -20: the bonus drops to 10 and base stays 80. Setting
                // 50 gives -60: the bonus drops to 0 and the remaining -30 takes base to 50.
                int difference = value - (_currentHealth + addedMaxHealth);

                if (difference < 0)
                {
                    if (addedMaxHealth > 0)
                    {
                        int addVal = addedMaxHealth;
                        addedMaxHealth = System.Math.Max(addedMaxHealth + (difference), 0);
                        difference += addVal;
                    }
                    if (difference < 0)
                    {
                        _currentHealth += difference;
                    }
                }
                else
                {
                    // Healing raises base health only, capped at MaxHealth, and keeps the bonus:
                    // with MaxHealth 100, bonus 20 and a new total of 130, base becomes 100 and
                    // the total 120.
                    _currentHealth = System.Math.Min(value - addedMaxHealth, MaxHealth);
                    if (_currentHealth > MaxHealth)
                    {
                        _gunnerHealth += _currentHealth - MaxHealth;
                        _currentHealth = MaxHealth;
                    }
                }
            }
        }

        public int heroHealth
        {
            // Base health without the bonus, unlike currentHealth.
            get { return _currentHealth; }
            set { _currentHealth = value; }
        }


        public int MaxHealth
        {
            get { return m_maxHealth; }
            set { m_maxHealth = value; }
        }

        public int LoadingScreenCharacters
        {
            get { return _loadingScreenCharacters; }
            set { _loadingScreenCharacters = value; }
        }

        public int GunnerHealth
        {
            get { return _gunnerHealth; }
            set { _gunnerHealth = value; }
        }

        public string mapfileName
        {
            get { return m_mapfileName; }
            set { m_mapfileName = value; }
        }

        public int money
        {
            get { return m_money; }
            set { m_money = value; }
        }

        public void WriteSaveFile(Stream stream)
        {
            SaveFileWriter.WriteSaveFile(stream, this);
        }

        public static SaveGameStructure ReadSaveFile(Stream stream)
        {
            return SaveFileReader.LoadSaveFile(stream);
        }

        public void initGunnerData(bool reset)
        {
            // With reset true and a Mechanic entry already present, Dictionary.Add throws, because
            // reset does not clear the dictionary first.
            if (gunnerData.Count == 0 | reset)
            {
                GunnerData data = new GunnerData();
                data.mapName = "The First Settlement";
                data.x = -1;
                data.y = -1;
                data.gunnerName = "Mechanic";

                gunnerData.Add(data.gunnerName, data);
            }
        }

        public void AddGunnerData(string gunnerName)
        {
            // An existing gunner is left unchanged; a new one records the current level name and
            // position -1000, -1000.
            if (gunnerData.ContainsKey(gunnerName) == false)
            {
                GunnerData data = new GunnerData();
                data.gunnerName = gunnerName;
                data.mapName = GameInfo.levelName;
                data.x = -1000;
                data.y = -1000;

                gunnerData.Add(gunnerName, data);
            }
        }

        public Dictionary<string, Room> getDictionary(System.Collections.DictionaryEntry[] entries)
        {
            var dict = new Dictionary<string, Room>();

            for (int i = 0; i < entries.Length; i++)
            {
                // Entries are cast to string and Room, so any other key or value type throws
                // InvalidCastException, and a repeated key makes Add throw.
                dict.Add(
                    (string)entries[i].Key,
                    (Room)entries[i].Value
                );
            }
            return dict;
        }

        static class SaveFileReader
        {

            public static SaveGameStructure LoadSaveFile(Stream stream)
            {
                // Starting from a constructed structure means the Mechanic gunner, the test room
                // and the other constructor defaults survive wherever the file says nothing.
                SaveGameStructure savegame = new SaveGameStructure();

                INI ini = new INI(stream, null);

                try
                {
                    //Save meta data
                    savegame.saveSlot = ini.GetIntValue("meta", "saveSlot");

                    //Stats category
                    ini.ReadFromCategory("stats");
                    // ReadFromCategory selects the category that the following one-argument reads
                    // use. MaxHealth is read first so that the currentHealth setter caps against
                    // the saved maximum; otherwise a save with maxHealth 140 and health 130 would
                    // load with health 100.
                    savegame.MaxHealth = ini.GetIntValue("maxHealth");
                    // The saved value is the total including any bonus. Because addedMaxHealth is
                    // 0 at this point, all of it goes to base health, capped at MaxHealth.
                    savegame.currentHealth = ini.GetIntValue("health");
                    savegame.money = ini.GetIntValue("coins");

                    //Map category
                    ini.ReadFromCategory("map");
                    savegame.mapfileName = ini.GetValue("file");
                    savegame.mapCommonName = ini.GetValue("name");
                    savegame.currentGunnerName = ini.GetValue("gunner");
                    savegame.savedX = ini.GetIntValue("x");
                    savegame.savedY = ini.GetIntValue("y");

                    List<Entry> entries = ini.GetEntries("gunners");
                    foreach (var entry in entries)
                    {
                        string gunnerName = entry.name;
                        int unlockStatus = Parse.AsInt(entry.value);

                        // Each listed gunner is rebuilt from its name through the
                        // GunnerData(string) constructor, replacing any default entry of the same
                        // name; the writer stores 1 for every gunner.
                        savegame.gunnerData[gunnerName] = new GunnerData(gunnerName);
                    }

                    //Quests category
                    savegame.txtHint = ini.GetValue("quests", "hint").Replace("<nl>", "\n");

                    //Rings category
                    string rings = ini.GetValue("rings", "ids");

                    // Splitting an empty ids value yields one empty string, so a save with no
                    // rings loads with a single empty ring id.
                    var list = rings.Split(',');
                    savegame.currentRings = list.ToList();

                    //Fruits category
                    if (ini.HasCategory("fruits"))
                    {
                        // This is only read when the category exists; otherwise CurrentFruits
                        // keeps the constructor's empty list.
                        string fruits = ini.GetValue("fruits", "ids");
                        var fruitsList = fruits.Split(',');
                        savegame.CurrentFruits = fruitsList.ToList();
                    }

                    //Items category
                    ini.ReadFromCategory("items");
                    string itemList = ini.GetValue("ids");

                    // The soup counts are read from the items category selected above.
                    savegame.SoupAmount.redSoup = ini.GetIntValue("rSoup");
                    savegame.SoupAmount.greenSoup = ini.GetIntValue("gSoup");
                    savegame.SoupAmount.blueSoup = ini.GetIntValue("bSoup");

                    //Flags category
                    var flags = ini.GetEntries("flags");
                    foreach (var entry in flags)
                    {
                        string name = entry.name;
                        int value = Parse.AsInt(entry.value);
                        // Flags go through the indexer, so a repeated name keeps its last value.
                        savegame.gameFlags[name] = value;
                    }

                    return savegame;
                }
                catch (Exception e)
                {
                    // Any failure is rethrown as a plain Exception that carries only the original
                    // message, without the inner exception.
                    throw new Exception("The save file was malformed. The error was: " + e.Message);
                }
            }
        }

        static class SaveFileWriter
        {
            /// <summary>
            /// Writes the categories in the order the reader consumes them: meta, stats, map,
            /// gunners, quests, rings, fruits, items, flags. Health is written as currentHealth, so
            /// the bonus is included.
            /// </summary>
            public static void WriteSaveFile(Stream stream, SaveGameStructure savegame)
            {
                INIWriter.WriteCategory(stream, "meta");
                INIWriter.WriteField(stream, "saveSlot", savegame.saveSlot);

                INIWriter.WriteCategory(stream, "stats");
                INIWriter.WriteField(stream, "maxHealth", savegame.MaxHealth);
                INIWriter.WriteField(stream, "health", savegame.currentHealth);
                INIWriter.WriteField(stream, "coins", savegame.money);

                INIWriter.WriteCategory(stream, "map");
                INIWriter.WriteField(stream, "file", savegame.mapfileName);
                INIWriter.WriteField(stream, "name", savegame.mapCommonName);
                INIWriter.WriteField(stream, "gunner", savegame.currentGunnerName);
                INIWriter.WriteField(stream, "x", savegame.savedX);
                INIWriter.WriteField(stream, "y", savegame.savedY);

                INIWriter.WriteCategory(stream, "gunners");
                foreach (var gd in savegame.gunnerData.Values)
                {
                    // Only the gunner name is used on reading; 1 is written for every gunner.
                    INIWriter.WriteField(stream, gd.gunnerName, 1);
                }

                INIWriter.WriteCategory(stream, "quests");
                INIWriter.WriteField(stream, "hint", savegame.txtHint.Replace("\n", "<nl>"));

                INIWriter.WriteCategory(stream, "rings");
                string rings = GetRingString(savegame);
                INIWriter.WriteField(stream, "ids", rings);

                INIWriter.WriteCategory(stream, "fruits");
                string fruits = GetFruitString(savegame);
                INIWriter.WriteField(stream, "ids", fruits);

                INIWriter.WriteCategory(stream, "items");
                INIWriter.WriteField(stream, "ids", "");

                INIWriter.WriteField(stream, "rSoup", savegame.SoupAmount.redSoup);
                INIWriter.WriteField(stream, "gSoup", savegame.SoupAmount.greenSoup);
                INIWriter.WriteField(stream, "bSoup", savegame.SoupAmount.blueSoup);

                INIWriter.WriteCategory(stream, "flags");
                foreach (var flag in savegame.gameFlags)
                {
                    INIWriter.WriteField(stream, flag.Key, flag.Value);
                }

                stream.WriteByte((byte)'\n');
            }

            /// <summary>
            /// Joins the ids with commas and no trailing comma: ["a", "b"] gives "a,b", and an
            /// empty list gives an empty string.
            /// </summary>
            static string GetRingString(SaveGameStructure savegame)
            {
                var builder = new StringBuilder();
                int N = savegame.currentRings.Count;
                for (int i = 0; i < N; i++)
                {
                    builder.Append(savegame.currentRings[i]);
                    if (i != N - 1)
                        builder.Append(',');
                }
                return builder.ToString();
            }

            /// <summary>
            /// Same format as GetRingString; the reader splits it back on commas.
            /// </summary>
            static string GetFruitString(SaveGameStructure savegame)
            {
                var builder = new StringBuilder();
                int N = savegame.CurrentFruits.Count;
                for (int i = 0; i < N; i++)
                {
                    builder.Append(savegame.CurrentFruits[i]);
                    if (i != N - 1)
                        builder.Append(',');
                }
                return builder.ToString();
            }
        }
    }
}
