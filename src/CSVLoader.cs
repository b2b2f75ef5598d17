/*
 * Turns comma-separated game data tables into typed records (characters, equipment, levels,
 * achievements, store items, buildings, skills, slots and more) and returns them as lists, arrays,
 * dictionaries or a single object. Each public loader gets its text from GetFileContents, which
 * prefers a GameData_<name>.dat file in the persistent data folder and falls back to a Resources
 * TextAsset. It then breaks the text into lines with SplitDataIntoLines, skips the header row,
 * rewrites each row so commas inside double quotes survive, splits on the pipe character and maps
 * columns by fixed position. Numbers go through ParseString or ParseMoneyValue, which strip
 * formatting characters first. Blueprints and level waves also read records held by the
 * DataManager singleton, so those records must already be loaded there. The class's own shared
 * state is only the public flag and the delimiter characters declared at the top.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// Holds only static members. Apart from the public flag and the delimiter characters below, it
/// keeps no state between calls, so each loader call rereads and reparses its file from scratch.
/// </summary>
public class CSVLoader {
    /// <summary>
    /// A debug tool that forces the game to load csv data from Resources instead of disk
    /// </summary>
    public static bool LOAD_CSVS_FROM_RESOURCES = false;

    /// <summary>
    /// Line separator used by SplitDataIntoLines. A carriage return left in front of it by
    /// Windows-style files is trimmed off separately, so files with either line ending load the
    /// same.
    /// </summary>
    public static char NEW_LINE = '\n';
    /// <summary>
    /// Column separator checked by _GetLineText, SplitLine and every inline quote-scanning loop
    /// below. LoadAllSlotsData does not use it: it splits on a literal comma.
    /// </summary>
    public static char FIELD_DELIMITER = ',';
    /// <summary>
    /// Quote character used only by _GetLineText and SplitLine. The inline scanning loops in the
    /// loaders compare against a literal double quote, so changing this value does not change how
    /// those loaders read quoted text.
    /// </summary>
    public static char TEXT_DELIMITER = '"';
    /// <summary>
    /// Separates items inside one cell, such as a list of building caps like 1:2:3 or the monster
    /// entries of a wave. It is not the field separator, so a list cell needs no quoting.
    /// </summary>
    public static char VALUE_DELIMITER = ':';
    /// <summary>
    /// Separates a monster name from its count inside one wave entry, as in Goblin-3, in
    /// ParseWaveData. LoadAllSlotsData splits reward ranges on a literal hyphen instead.
    /// </summary>
    public static char QUANTITY_DELIMITER = '-';

    #region String-splitting
    /// <summary>
    /// Given a string, this replaces all commas in the string if the character that came before it was a quotation mark ("),
    /// AND if there was another quotation mark (") later in the string AS WELL.
    /// In that case, we assume that the string is composed of a title, a comma, and a block of text that is mean to be all one
    /// entity. This replacement serves to make sure the string is split up correctly when passed into ExplodeArray.
    /// </summary>
    /// <param name="pRawLineText">The original string that was passed in</param>
    /// <returns>A new string where all the field delimiters have been replaced with pipe characters if surrounded by quotation marks</returns>
    private static string _GetLineText(string pRawLineText) {
        // Scans the line once into a character array of the same length. Each double quote becomes
        // a space, a comma outside quotes becomes a pipe, and every other character is copied
        // unchanged. Callers then split on the pipe. Example: 5,"Hi, there",x becomes 5| Hi, there
        // |x and splits into 5, ' Hi, there ' and x, so a quoted field keeps a leading and a
        // trailing space where its quotes were. A pipe already present in the raw text also
        // becomes a split point.
        string inOutLineText = pRawLineText;
        // Holds the index of the opening quote while inside a quoted span and 0 otherwise. A
        // nonzero value is what keeps commas from being turned into separators.
        int textFirstIndex = 0;
        char[] replacementNewLetters = new char[inOutLineText.Length];
        for (int i = 0; i < inOutLineText.Length; i++) {
            // A quote seen while a span is open closes it. Quote characters themselves never
            // survive into the output; each one becomes a space.
            if (inOutLineText[i] == TEXT_DELIMITER && textFirstIndex > 0) {
                // Ending quotation mark
                textFirstIndex = 0;
                replacementNewLetters[i] = ' '; // Replace
            } else if (inOutLineText[i] == TEXT_DELIMITER && textFirstIndex == 0) {
                // Beginning quotation mark
                textFirstIndex = i;
                replacementNewLetters[i] = ' '; // Replace
            } else if (inOutLineText[i] == FIELD_DELIMITER && textFirstIndex == 0) {
                replacementNewLetters[i] = '|'; // Replace
            } else {
                replacementNewLetters[i] = inOutLineText[i];
            }
        }
        // The result has the same length as the input, so character positions still line up with
        // the raw line.
        return new string(replacementNewLetters);
    }
    #endregion


    #region Data-Loading
    /// <summary>
    /// Reads the saved asset version files and returns the asset names mapped to their versions.
    /// </summary>
    public static Dictionary<string, int> LoadAssetVersionDataAsDictionary(string[] pAssetVersionDataFileNames) {
        // Collects name-to-version pairs from all the given files into one dictionary. It reads
        // the persistent data folder directly rather than through GetFileContents, so
        // LOAD_CSVS_FROM_RESOURCES has no effect here and there is no Resources fallback.
        Dictionary<string, int> inOutList = new Dictionary<string, int>(0);
        for (int i = 0; i < pAssetVersionDataFileNames.Length; i++) {
            string assetFilePathFromSave = Application.persistentDataPath + "/GameData_" + pAssetVersionDataFileNames[i] + ".dat";
            string assetFileContent = string.Empty;
            // A missing file leaves the content empty. SplitDataIntoLines then yields a single
            // empty line, the header skip passes over it, and that file adds nothing.
            if (File.Exists(assetFilePathFromSave)) {
                assetFileContent = File.ReadAllText(assetFilePathFromSave);
            }
            // Lines are split on NEW_LINE with trailing carriage returns trimmed, so the loop
            // below sees clean rows.
            string[] lines = SplitDataIntoLines(assetFileContent);

            string assetName = string.Empty;
            int assetVersion = 0;
            string line = string.Empty;
            string[] fields = null;
            // Skip first line comments, grab data
            for (int j = 1; j < lines.Length; j++) {

                line = lines[j];
                // SplitLine handles quoted names that contain commas. Rows with fewer than two
                // fields, such as the trailing empty line, are ignored.
                fields = SplitLine(line);
                if (fields.Length > 1) {
                    assetName = fields[0];
                    // The version goes through ParseString and is truncated to int, so 3.7 gives 3
                    // and an unparseable cell gives 0.
                    assetVersion = (int)ParseString(fields[1]);
                    // Dictionary.Add throws ArgumentException when a name repeats, whether in the
                    // same file or in a later file of the list, so names must be unique across all
                    // the files passed in.
                    inOutList.Add(assetName, assetVersion);
                }
            }
        }
        // With an empty name array or no readable files, the result is an empty dictionary rather
        // than null.
        return inOutList;
    }



    
    /// <summary>Loads up and returns the player character data list</summary>
    /// <returns>The player character data.</returns>
    public static List<CharacterData> LoadPlayerCharacterData() {
        // Reads the PlayerCharacterData table. If neither the saved file nor the Resources asset
        // exists, the text is empty and the method returns an empty list.
        string rawFileContent = GetFileContents("PlayerCharacterData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        List<CharacterData> inOutCharacterList = new List<CharacterData>(0);
        // Declared outside the row loop. A row whose hidden cell reads neither true nor false
        // keeps the value left by the previous row, and the first such row gets true.
        bool isHidden = true;

        string elementTypeString = string.Empty;
        CharacterData characterData = null;
        string[] characterFields = null;
        string classTypeStr = string.Empty;
        string elementTypeStr = string.Empty;
        string hiddenString = string.Empty;
        // Starts at 1 to skip the header row. Each pass builds at most one CharacterData from one
        // line.
        for (int i = 1; i < lines.Length; i++) {
            string line = lines[i];
            // Performs the same quote-aware rewrite as _GetLineText, but compares against a
            // literal double quote instead of TEXT_DELIMITER. Commas outside quotes become pipes
            // and quotes become spaces before the split below.
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            // Splits on the pipes inserted above. A blank line yields a single empty field and is
            // dropped by the length check.
            characterFields = new string(replacementNewLetters).Split(new char[] { '|' });

            classTypeStr = string.Empty;
            // A new record is made for each row, so nothing from a rejected row reaches the list.
            // Only the string and flag locals carry across rows.
            characterData = new CharacterData();
            if (characterFields.Length >= 30) {
                classTypeStr = characterFields[0];
                characterData.internalName = characterFields[1];
                characterData.displayName = characterFields[2];
                // Integer columns go through ParseString and are truncated toward zero by the
                // cast, so 12.9 becomes 12. Empty or malformed cells become 0.
                characterData.id = (int)ParseString(characterFields[3]);
                characterData.expansionPackID = (int)ParseString(characterFields[4]);
                hiddenString = characterFields[5];
                characterData.unlockLvl = (int)ParseString(characterFields[6]);
                // Cost cells go through ParseMoneyValue, which drops a dollar sign, thousands
                // commas and any decimal part, so $1,500.75 becomes 1500.
                characterData.costSC = (int)ParseMoneyValue(characterFields[7]);
                characterData.costHC = (int)ParseMoneyValue(characterFields[8]);
                characterData.deliverTime = ParseString(characterFields[9]);
                characterData.deliverCost = ParseString(characterFields[10]);
                characterData.recoveryTime = ParseString(characterFields[11]);
                characterData.recoveryCost = ParseString(characterFields[12]);
                elementTypeStr = characterFields[13];
                elementTypeString = characterFields[14];
                characterData.health = ParseString(characterFields[15]);
                characterData.healthRegen = ParseString(characterFields[16]);
                characterData.mana = ParseString(characterFields[17]);
                characterData.manaRegen = ParseString(characterFields[18]);
                characterData.moveSpeed = ParseString(characterFields[19]);
                characterData.detectRange = ParseString(characterFields[20]);
                characterData.physicalDefence = ParseString(characterFields[21]);
                characterData.magicalDefence = ParseString(characterFields[22]);
                characterData.poisonDefence = ParseString(characterFields[23]);
                characterData.fireDefence = ParseString(characterFields[24]);
                characterData.iceDefence = ParseString(characterFields[25]);
                characterData.shadowDefence = ParseString(characterFields[26]);
                characterData.lightDefence = ParseString(characterFields[27]);
                characterData.description = characterFields[28];
                // Parsed with float.Parse directly rather than ParseString. An empty or
                // non-numeric cell here throws FormatException and stops the whole load instead of
                // becoming 0.
                characterData.gameRoundScale = float.Parse(characterFields[29]);
                // The starting equipment cell is a list separated by VALUE_DELIMITER. It is handed
                // to GameManager.ExplodeArray to become the ID array.
                characterData.startingEquipIDs = GameManager.ExplodeArray(characterFields[30], VALUE_DELIMITER.ToString());
                characterData.skillName1 = characterFields[31];
                characterData.skillName2 = characterFields[32];
                characterData.skillName3 = characterFields[33];

                // Check hidden status
                hiddenString = hiddenString.ToLower();
                // The value is lowercased and every space is removed, so ' TRUE ' from a quoted
                // cell matches true.
                hiddenString = hiddenString.Replace(" ", string.Empty);
                switch (hiddenString) {
                    case "true":
                        isHidden = true;
                        break;
                    case "false":
                        isHidden = false;
                        break;
                }

                // Manually assign some variables that didn't get assigned!!!
                characterData.classType = (ClassType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ClassType)), classTypeStr.Replace(" ", string.Empty));
                characterData.elementType = (ElementType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ElementType)), elementTypeStr.Replace(" ", string.Empty));
                characterData.isHidden = isHidden;
                // These fields have no column in the table. Every player row is a Hero, uses the
                // PlayerCharacter script class and is marked as loaded.
                characterData.actorType = ActorType.Hero;
                characterData.strScriptClass = "PlayerCharacter";
                characterData.isCSVDataLoaded = true;
                // A row is kept only if its internal name is neither empty nor a single space. A
                // quoted empty cell turns into two spaces and is therefore kept.
                if (characterData.internalName != string.Empty && characterData.internalName != " ")
                    inOutCharacterList.Add(characterData);
            }
        }
        // The list is in file order; unlike the equipment loaders, no sorting is done.
        return inOutCharacterList;
    }

    /// <summary>Loads up and returns the monster character data list</summary>
    /// <returns>The monster character data.</returns>
    public static List<CharacterData> LoadMonsterCharacterData() {
        // Reads the MonsterCharacterData table with the same header skip and quote handling as the
        // player loader. Its wider column layout adds resource costs, rewards and attack stats.
        string rawFileContent = GetFileContents("MonsterCharacterData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        List<CharacterData> inOutCharacterList = new List<CharacterData>(0);
        // Like the player loader, this flag carries across rows: a hidden cell that is neither
        // true nor false keeps the previous row's value.
        bool isHidden = true;

        CharacterData characterData = null;
        string[] characterFields = null;
        string classTypeStr = string.Empty;
        string destroyReward = string.Empty;
        string elementTypeStr = string.Empty;
        string hiddenString = string.Empty;
        for (int i = 1; i < lines.Length; i++) {
            string line = lines[i];
            // Performs the same inline quote rewrite as the player loader, with a literal double
            // quote.
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            characterFields = new string(replacementNewLetters).Split(new char[] { '|' });

            // The string locals are reset for each row, so a short row cannot reuse the class,
            // reward or element text of the row before it.
            classTypeStr = string.Empty;
            destroyReward = string.Empty;
            elementTypeStr = string.Empty;
            characterData = new CharacterData();
            if (characterFields.Length >= 39) {
                classTypeStr = characterFields[0];
                characterData.strProjectilePrefab = characterFields[1];
                characterData.internalName = characterFields[2];
                characterData.displayName = characterFields[3];
                characterData.description = characterFields[4];
                characterData.id = (int)ParseString(characterFields[5]);
                characterData.expansionPackID = (int)ParseString(characterFields[6]);
                characterData.unlockLvl = (int)ParseString(characterFields[7]);
                hiddenString = characterFields[8];
                characterData.costSC = (int)ParseMoneyValue(characterFields[9]);
                characterData.costHC = (int)ParseMoneyValue(characterFields[10]);
                // Wood, iron and elixir costs share the money parser, so a dollar sign or decimal
                // part in these cells is dropped too.
                characterData.costWood = (int)ParseMoneyValue(characterFields[11]);
                characterData.costIron = (int)ParseMoneyValue(characterFields[12]);
                characterData.costElixir = (int)ParseMoneyValue(characterFields[13]);
                characterData.deliverTime = ParseString(characterFields[14]);
                characterData.deliverCost = ParseString(characterFields[15]);
                characterData.recoveryTime = ParseString(characterFields[16]);
                characterData.recoveryCost = ParseString(characterFields[17]);
                characterData.sellValue = (int)ParseString(characterFields[18]);
                characterData.destroyReward = (int)ParseString(characterFields[19]);
                destroyReward = characterFields[20];
                // Spaces are removed and the text is lowercased before matching. Gold shares its
                // branch with default, so an empty or unknown reward type falls back to Gold.
                switch (destroyReward.Replace(" ", string.Empty).ToLower()) {
                    case "gold":
                    default:
                        characterData.destroyRewardType = ResourceType.Gold;
                        break;
                    case "gem":
                        characterData.destroyRewardType = ResourceType.Gem;
                        break;
                    case "wood":
                        characterData.destroyRewardType = ResourceType.Wood;
                        break;
                    case "iron":
                        characterData.destroyRewardType = ResourceType.Iron;
                        break;
                    case "elixir":
                        characterData.destroyRewardType = ResourceType.Elixir;
                        break;
                }
                elementTypeStr = characterFields[21];
                characterData.health = ParseString(characterFields[22]);
                characterData.healthRegen = ParseString(characterFields[23]);
                characterData.mana = ParseString(characterFields[24]);
                characterData.manaRegen = ParseString(characterFields[25]);
                characterData.moveSpeed = ParseString(characterFields[26]);
                characterData.detectRange = ParseString(characterFields[27]);
                characterData.physicalDefence = ParseString(characterFields[28]);
                characterData.magicalDefence = ParseString(characterFields[29]);
                characterData.poisonDefence = ParseString(characterFields[30]);
                characterData.fireDefence = ParseString(characterFields[31]);
                characterData.iceDefence = ParseString(characterFields[32]);
                characterData.shadowDefence = ParseString(characterFields[33]);
                characterData.lightDefence = ParseString(characterFields[34]);
                characterData.gameRoundScale = float.Parse(characterFields[35]);

                characterData.baseDamage = ParseString(characterFields[36]);
                characterData.baseAttackRange = ParseString(characterFields[37]);
                characterData.baseAttackSpeed = ParseString(characterFields[38]);
                characterData.baseDOTDamage = ParseString(characterFields[39]);
                characterData.baseDOTLength = ParseString(characterFields[40]);
                characterData.baseDOTIntervalDelay = ParseString(characterFields[41]);
                characterData.baseAOERadius = ParseString(characterFields[42]);
                characterData.baseAOEDamage = ParseString(characterFields[43]);
                characterData.baseAOEDOTLength = ParseString(characterFields[44]);
                characterData.baseAOEDOTIntervalDelay = ParseString(characterFields[45]);
                characterData.skillName1 = characterFields[46];
                // The building-count list is optional and is read only when the row reaches index
                // 48; column 47 is not read. Each ':'-separated piece goes through ParseString, so
                // 1:2:3 gives {1, 2, 3}, and an empty cell gives a one-element array holding 0.
                if (characterFields.Length > 48) {
                    string[] strNumBuildings = characterFields[48].Split(VALUE_DELIMITER);
                    characterData.maxBuildingCount = new int[strNumBuildings.Length];
                    for (int j = 0; j < strNumBuildings.Length; j++) {
                        characterData.maxBuildingCount[j] = (int)ParseString(strNumBuildings[j]);
                    }
                }
                // Uses the same normalisation as the player loader. Values other than true and
                // false keep the flag from the previous row.
                hiddenString = hiddenString.ToLower().Replace(" ", string.Empty);
                switch (hiddenString) {
                    case "true":
                        isHidden = true;
                        break;
                    case "false":
                        isHidden = false;
                        break;
                }

                // Manually assign some variables that didn't get assigned!!!
                characterData.isHidden = isHidden;
                // Unlike the player loader, the class and element cells are matched as read, with
                // no space stripping.
                characterData.classType = (ClassType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ClassType)), classTypeStr);
                characterData.elementType = (ElementType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ElementType)), elementTypeStr);
                // Every monster row is typed Monster and uses the SnapDragon script class,
                // regardless of its columns.
                characterData.actorType = ActorType.Monster;
                characterData.strScriptClass = "SnapDragon";
                characterData.isCSVDataLoaded = true;
                if (characterData.internalName != string.Empty && characterData.internalName != " ")
                    inOutCharacterList.Add(characterData);
            }
        }
        return inOutCharacterList;
    }

    /// <summary>Loads up and returns the player equipment data list</summary>
    /// <returns>The player equipment data.</returns>
    public static List<ArmourData> LoadArmourData(ArmourType pArmourType) {
        // The table name is built from the enum member's name, so ArmourType.Head reads
        // EquipmentData_Head.
        string rawFileContent = GetFileContents("EquipmentData_" + pArmourType.ToString());
        string[] lines = SplitDataIntoLines(rawFileContent);
        List<ArmourData> inOutEquipmentList = new List<ArmourData>(0);

        ArmourData armourData = null;
        string lineText = string.Empty;
        string[] equipmentFields = null;
        string requiredClassTypeString = string.Empty;

        // Skip the first row in csv, cause that just contains the ItemType
        for (int i = 1; i < lines.Length; i++) {
            // Uses the shared _GetLineText rewrite, which honours TEXT_DELIMITER, before splitting
            // on pipes.
            lineText = _GetLineText(lines[i]);
            equipmentFields = lineText.Split(new char[] { '|' });
            requiredClassTypeString = string.Empty;
            // A record is created for every row, even rows too short to parse. Such a row keeps
            // the new object's default id and only reaches the list if that id is above zero.
            armourData = new ArmourData();
            if (equipmentFields.Length >= 31) {
                // Do all the weird string conversions here because we aren"t using real classes
                armourData.id = (int)ParseString(equipmentFields[0]);
                armourData.internalName = equipmentFields[1];
                armourData.displayName = equipmentFields[2];
                armourData.description = equipmentFields[3];
                requiredClassTypeString = equipmentFields[4];
                armourData.unlockLvl = (int)ParseString(equipmentFields[5]);
                armourData.softCashCost = (int)ParseMoneyValue(equipmentFields[6]);
                armourData.hardCashCost = (int)ParseMoneyValue(equipmentFields[7]);
                // Resource costs here use ParseString, not the money parser. Thousands commas are
                // removed and any decimal part is truncated by the cast rather than cut off before
                // parsing.
                armourData.woodCost = (int)ParseString(equipmentFields[8]);
                armourData.ironCost = (int)ParseString(equipmentFields[9]);
                armourData.elixirCost = (int)ParseString(equipmentFields[10]);
                armourData.prepTime = (int)ParseString(equipmentFields[11]);
                armourData.instantPrepCost = (int)ParseString(equipmentFields[12]);
                armourData.sellValue = (int)ParseString(equipmentFields[13]);
                armourData.healthBonus = ParseString(equipmentFields[14]);
                armourData.healthRegenBonus = ParseString(equipmentFields[15]);
                armourData.manaBonus = ParseString(equipmentFields[16]);
                armourData.manaRegenBonus = ParseString(equipmentFields[17]);
                armourData.movementSpeedBonus = ParseString(equipmentFields[18]);
                armourData.physicalAttackBonus = ParseString(equipmentFields[19]);
                armourData.magicalAttackBonus = ParseString(equipmentFields[20]);
                armourData.poisonAttackBonus = ParseString(equipmentFields[21]);
                armourData.fireAttackBonus = ParseString(equipmentFields[22]);
                armourData.iceAttackBonus = ParseString(equipmentFields[23]);
                armourData.shadowAttackBonus = ParseString(equipmentFields[24]);
                armourData.lightAttackBonus = ParseString(equipmentFields[25]);
                armourData.attackDamageBonus = ParseString(equipmentFields[26]);
                armourData.attackRangeBonus = ParseString(equipmentFields[27]);
                armourData.attackSpeedBonus = ParseString(equipmentFields[28]);
                armourData.attackCritChanceBonus = ParseString(equipmentFields[29]);
                // AOE and DOT Bonuses
                armourData.dotDamage = ParseString(equipmentFields[30]);
                armourData.dotLength = ParseString(equipmentFields[31]);
                armourData.dotInterval = ParseString(equipmentFields[32]);
                armourData.aoeRadius = ParseString(equipmentFields[33]);
                armourData.aoeDamage = ParseString(equipmentFields[34]);
                armourData.aoeDotLength = ParseString(equipmentFields[35]);
                armourData.aoeDotInterval = ParseString(equipmentFields[36]);
                // Figure things out based on Level Line
                if (equipmentFields.Length > 38 && equipmentFields[38] != string.Empty)
                    armourData.upgradeLvl = (int)ParseString(equipmentFields[38]);
                else
                    armourData.upgradeLvl = 1;
            }

            // Set override defaults
            switch (pArmourType) {
                // Maps the armour slot to its equip type. An ArmourType other than Head, Top or
                // Bottom leaves equipType as the new object set it.
                case ArmourType.Head:
                    armourData.equipType = EquipableItemType.Head;
                    break;
                case ArmourType.Top:
                    armourData.equipType = EquipableItemType.Top;
                    break;
                case ArmourType.Bottom:
                    armourData.equipType = EquipableItemType.Bottom;
                    break;
            }
            // Runs for every row, including short ones, where the class string is still the empty
            // text set at the top of the loop.
            armourData.classRequired = (ClassType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ClassType)), requiredClassTypeString);
            armourData.isLoaded = true;
            // Rows without a positive id, such as blank lines, are left out.
            if (armourData.id > 0) {
                inOutEquipmentList.Add(armourData);
            }
        }
        // Sort data by unlockLvl then by id
        inOutEquipmentList.Sort((ArmourData a, ArmourData b) => { if (a.unlockLvl == b.unlockLvl) { return a.id - b.id; } else { return a.unlockLvl - b.unlockLvl; } });

        // The returned list is sorted by unlock level, then by id within a level. For example,
        // (level 2, id 7) comes after (level 2, id 3) because 7 - 3 is positive. List.Sort is not
        // stable, so two entries with the same level and id may come back in either order.
        return inOutEquipmentList;
    }

    /// <summary>Loads up and returns the player equipment data list</summary>
    /// <returns>The player equipment data.</returns>
    public static List<WeaponData> LoadWeaponData() {
        // Reads the single EquipmentData_Weapon table. Its columns match the armour layout up to
        // the health bonus, then change from index 15 on.
        string rawFileContent = GetFileContents("EquipmentData_Weapon");
        string[] lines = SplitDataIntoLines(rawFileContent);
        List<WeaponData> inOutEquipmentList = new List<WeaponData>(0);
        WeaponData weaponData = null;
        string lineText = string.Empty;
        string[] equipmentFields = null;
        string requiredClassTypeString = string.Empty;
        string weaponTypeString = string.Empty;
        string weaponElementTypeString = string.Empty;

        // Skip the first row in csv, cause that just contains the ItemType
        for (int i = 1; i < lines.Length; i++) {
            // Uses the shared _GetLineText rewrite, as the armour loader does.
            lineText = _GetLineText(lines[i]);
            equipmentFields = lineText.Split(new char[] { '|' });
            requiredClassTypeString = string.Empty;
            weaponData = new WeaponData();
            if (equipmentFields.Length >= 20) {
                weaponData.id = (int)ParseString(equipmentFields[0]);
                weaponData.internalName = equipmentFields[1];
                weaponData.displayName = equipmentFields[2];
                weaponData.description = equipmentFields[3];
                requiredClassTypeString = equipmentFields[4];
                weaponData.unlockLvl = (int)ParseString(equipmentFields[5]);
                weaponData.softCashCost = (int)ParseMoneyValue(equipmentFields[6]);
                weaponData.hardCashCost = (int)ParseMoneyValue(equipmentFields[7]);
                weaponData.woodCost = (int)ParseString(equipmentFields[8]);
                weaponData.ironCost = (int)ParseString(equipmentFields[9]);
                weaponData.elixirCost = (int)ParseString(equipmentFields[10]);
                weaponData.prepTime = (int)ParseString(equipmentFields[11]);
                weaponData.instantPrepCost = (int)ParseString(equipmentFields[12]);
                weaponData.sellValue = (int)ParseString(equipmentFields[13]);
                weaponData.healthBonus = ParseString(equipmentFields[14]);
                // Weapon type and element are kept as text and turned into enums after the column
                // block, together with the class requirement.
                weaponTypeString = equipmentFields[15];
                weaponElementTypeString = equipmentFields[16];
                weaponData.attackDamageBonus = ParseString(equipmentFields[17]);
                weaponData.attackRangeBonus = ParseString(equipmentFields[18]);
                weaponData.attackSpeedBonus = ParseString(equipmentFields[19]);
                weaponData.attackCritChanceBonus = ParseString(equipmentFields[20]);
                // AOE and DOT Bonuses
                weaponData.dotDamage = ParseString(equipmentFields[21]);
                weaponData.dotLength = ParseString(equipmentFields[22]);
                weaponData.dotInterval = ParseString(equipmentFields[23]);
                weaponData.aoeRadius = ParseString(equipmentFields[24]);
                weaponData.aoeDamage = ParseString(equipmentFields[25]);
                weaponData.aoeDotLength = ParseString(equipmentFields[26]);
                weaponData.aoeDotInterval = ParseString(equipmentFields[27]);

                // Column 28 names the projectile prefab and column 29 is not read. Column 30, when
                // present and non-empty, sets the upgrade level; otherwise the level defaults to
                // 1.
                weaponData.strProjectilePrefab = equipmentFields[28];
                if (equipmentFields.Length > 30 && equipmentFields[30] != string.Empty)
                    weaponData.upgradeLvl = (int)ParseString(equipmentFields[30]);
                else
                    weaponData.upgradeLvl = 1;
            }
            // Set for every row, parsed or not, since this table holds only weapons.
            weaponData.equipType = EquipableItemType.Weapon;
            // Set override defaults            
            weaponData.elementType = (ElementType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ElementType)), weaponElementTypeString);
            weaponData.weaponType = (WeaponType)GameManager.GetEnumIndex(Enum.GetValues(typeof(WeaponType)), weaponTypeString);
            weaponData.classRequired = (ClassType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ClassType)), requiredClassTypeString);
            weaponData.isLoaded = true;
            // Only records whose id parses above zero are returned, which drops blank and unparsed
            // rows.
            if (weaponData.id > 0) {
                inOutEquipmentList.Add(weaponData);
            }
        }
        // Sort data by unlockLvl then by id
        inOutEquipmentList.Sort((WeaponData a, WeaponData b) => { if (a.unlockLvl == b.unlockLvl) { return a.id - b.id; } else { return a.unlockLvl - b.unlockLvl; } });

        // Ordered by unlock level, then id, using the same comparison as the armour list.
        return inOutEquipmentList;
    }

    /// <summary>Loads up and returns the player equipment data list</summary>
    /// <returns>The player equipment data.</returns>
    public static List<PetData> LoadAllPetData() {
        // Reads EquipmentData_Pets, using the shared _GetLineText rewrite for each row.
        string rawFileContent = GetFileContents("EquipmentData_Pets");
        string[] lines = SplitDataIntoLines(rawFileContent);
        List<PetData> inOutEquipmentList = new List<PetData>(0);
        PetData petData = null;
        string lineText = string.Empty;
        string[] equipmentFields = null;
        string requiredClassTypeString = string.Empty;
        string elementTypeString = string.Empty, abilityTypeString = string.Empty;

        // Skip the first row in csv, cause that just contains the ItemType
        for (int i = 1; i < lines.Length; i++) {
            lineText = _GetLineText(lines[i]);
            equipmentFields = lineText.Split(new char[] { '|' });
            requiredClassTypeString = string.Empty;
            petData = new PetData();
            if (equipmentFields.Length >= 15) {
                petData.id = (int)ParseString(equipmentFields[0]);
                petData.internalName = equipmentFields[1];
                petData.displayName = equipmentFields[2];
                petData.description = equipmentFields[3];
                requiredClassTypeString = equipmentFields[4];
                petData.unlockLvl = (int)ParseString(equipmentFields[5]);
                // The cost, prep time and instant-prep columns use int.Parse directly. An empty
                // cell, a comma, a dollar sign or a decimal point throws FormatException here
                // instead of becoming 0 or being stripped, so these cells must hold plain whole
                // numbers.
                petData.softCashCost = int.Parse(equipmentFields[6]);
                petData.hardCashCost = int.Parse(equipmentFields[7]);
                petData.woodCost = int.Parse(equipmentFields[8]);
                petData.ironCost = int.Parse(equipmentFields[9]);
                petData.elixirCost = int.Parse(equipmentFields[10]);
                petData.prepTime = int.Parse(equipmentFields[11]);
                petData.instantPrepCost = int.Parse(equipmentFields[12]);
                petData.sellValue = (int)ParseString(equipmentFields[13]);
                elementTypeString = equipmentFields[14];
                // Ability type and element are resolved to enums after the column block, with the
                // class requirement.
                abilityTypeString = equipmentFields[15];
                petData.abilityRange = ParseString(equipmentFields[16]);
                petData.healthBonus = ParseString(equipmentFields[17]);
                petData.healthRegenBonus = ParseString(equipmentFields[18]);
                petData.manaBonus = ParseString(equipmentFields[19]);
                petData.manaRegenBonus = ParseString(equipmentFields[20]);
                petData.attackDamageBonus = ParseString(equipmentFields[21]);
                petData.attackSpeedBonus = ParseString(equipmentFields[22]);
                petData.movementSpeedBonus = ParseString(equipmentFields[23]);
                petData.physicalDef = ParseString(equipmentFields[24]);
                petData.magicalDef = ParseString(equipmentFields[25]);
                petData.poisonDef = ParseString(equipmentFields[26]);
                petData.fireDef = ParseString(equipmentFields[27]);
                petData.iceDef = ParseString(equipmentFields[28]);
                petData.shadowDef = ParseString(equipmentFields[29]);
                petData.lightDef = ParseString(equipmentFields[30]);
                // Pets have no upgrade column, so every parsed pet starts at level 1.
                petData.upgradeLvl = 1;
            }
            // Set override defaults
            petData.classRequired = (ClassType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ClassType)), requiredClassTypeString);
            petData.abilityType = (PetAbility)GameManager.GetEnumIndex(Enum.GetValues(typeof(PetAbility)), abilityTypeString);
            petData.elementType = (ElementType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ElementType)), elementTypeString);
            petData.equipType = EquipableItemType.Pet;
            petData.isLoaded = true;
            if (petData.id > 0) {
                inOutEquipmentList.Add(petData);
            }
        }
        // Sort data by unlockLvl then by id
        inOutEquipmentList.Sort((PetData a, PetData b) => { if (a.unlockLvl == b.unlockLvl) { return a.id - b.id; } else { return a.unlockLvl - b.unlockLvl; } });

        return inOutEquipmentList;
    }

    /// <summary>
    /// Builds crafting blueprints from BlueprintData. The result and consumed weapons are fetched
    /// from the DataManager singleton as level-1 weapon records, so what they resolve to depends on
    /// the weapon data that singleton holds when this runs. Unlike the equipment loaders, the list
    /// is returned in file order, unsorted.
    /// </summary>
    public static List<BlueprintData> LoadBlueprintData() {
        string rawFileContent = GetFileContents("BlueprintData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        List<BlueprintData> inOutEquipmentList = new List<BlueprintData>(0);
        BlueprintData blueprintData = null;
        string lineText = string.Empty;
        string[] blueprintFields = null;
        string weaponTypeString = string.Empty;

        // Skip the first row in csv, cause that just contains the ItemType
        for (int i = 1; i < lines.Length; i++) {
            lineText = _GetLineText(lines[i]);
            blueprintFields = lineText.Split(new char[] { '|' });
            weaponTypeString = string.Empty;
            blueprintData = new BlueprintData();
            if (blueprintFields.Length >= 11) {
                blueprintData.id = (int)ParseString(blueprintFields[0]);
                blueprintData.internalName = blueprintFields[1];
                blueprintData.displayName = blueprintFields[2];
                blueprintData.description = blueprintFields[3];
                blueprintData.apparatus = blueprintFields[4];
                blueprintData.unlockLevel = (int)ParseString(blueprintFields[5]);
                weaponTypeString = blueprintFields[6];
                // The weapon id column is parsed as a float, truncated, and then looked up at
                // upgrade level 1.
                blueprintData.resultWeapon = Singleton<DataManager>.Instance.GetWeaponData((int)ParseString(blueprintFields[7]), 1);
                blueprintData.consumedWeapon = Singleton<DataManager>.Instance.GetWeaponData((int)ParseString(blueprintFields[8]), 1);
                // All five blueprint costs use the money parser, so a dollar sign, commas and any
                // decimal part are removed.
                blueprintData.softCashCost = (int)ParseMoneyValue(blueprintFields[9]);
                blueprintData.hardCashCost = (int)ParseMoneyValue(blueprintFields[10]);
                blueprintData.woodCost = (int)ParseMoneyValue(blueprintFields[11]);
                blueprintData.ironCost = (int)ParseMoneyValue(blueprintFields[12]);
                blueprintData.elixirCost = (int)ParseMoneyValue(blueprintFields[13]);
            }
            // The weapon type string is reset for each row, so a row that skipped parsing looks up
            // an empty string.
            blueprintData.weaponType = (WeaponType)GameManager.GetEnumIndex(Enum.GetValues(typeof(WeaponType)), weaponTypeString);
            blueprintData.isLoaded = true;
            if (blueprintData.id > 0) {
                inOutEquipmentList.Add(blueprintData);
            }
        }
        return inOutEquipmentList;
    }

    /// <summary>Loads up and returns the Level and Monster data list</summary>
    /// <returns>The Level Details List.</returns>
    public static List<LevelDetails> LoadAllLevelDetails() {
        // Reads LevelData. Every row that passes the length check becomes one level; there is no
        // id filter, so a parsed row is always added.
        string rawFileContent = GetFileContents("LevelData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        // Capacity is set to the line count, an upper bound on the rows that can be added.
        List<LevelDetails> inOutDetailsList = new List<LevelDetails>(lines.Length);
        LevelDetails tempDetails = null;
        string[] tempRow = null;
        WaveData[] waveDataArray = new WaveData[0];
        string[] waveDataArrayRawStrings = new string[0];
        for (int i = 1; i < lines.Length; i++) {
            #region QUOTATION FIELD PARSING
            // Performs the same inline quote rewrite as the character loaders.
            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            #endregion

            tempDetails = new LevelDetails();
            waveDataArray = new WaveData[4];
            // Holds the four raw wave cells of the current row before ParseWaveData turns them
            // into WaveData.
            waveDataArrayRawStrings = new string[4];

            if (tempRow.Length >= 17) {
                #region COLUMN FIELD ASSIGNMENT
                tempDetails.levelID = (int)ParseString(tempRow[0]);
                tempDetails.levelName = tempRow[1];
                tempDetails.zoneID = (int)ParseString(tempRow[2]);
                tempDetails.battlefieldID = (int)ParseString(tempRow[3]);
                tempDetails.energyCost = (int)ParseString(tempRow[4]);
                // The required class cell has its spaces removed before the enum lookup.
                tempDetails.requiredClass = (ClassType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ClassType)), tempRow[5].Replace(" ", ""));
                // The goal time text is converted by GameManager.StringToTimeSpan.
                tempDetails.goalTime = GameManager.StringToTimeSpan(tempRow[6]);
                tempDetails.softCashReward = (int)ParseString(tempRow[7]);
                tempDetails.woodReward = (int)ParseString(tempRow[8]);
                tempDetails.ironReward = (int)ParseString(tempRow[9]);
                tempDetails.elixirReward = (int)ParseString(tempRow[10]);
                tempDetails.playerSurvivalPoints = (int)ParseString(tempRow[11]);
                tempDetails.playerKillPoints = (int)ParseString(tempRow[12]);
                tempDetails.enemyKillPoints = (int)ParseString(tempRow[13]);
                tempDetails.scoreGoal_Star1 = (int)ParseString(tempRow[14]);
                tempDetails.scoreGoal_Star2 = (int)ParseString(tempRow[15]);
                tempDetails.scoreGoal_Star3 = (int)ParseString(tempRow[16]);
                tempDetails.levelDescription = tempRow[17];
                tempDetails.levelTip = tempRow[18];
                tempDetails.winRequirements = tempRow[19];
                tempDetails.levelWinDescription = tempRow[20];
                tempDetails.levelLoseDescription = tempRow[21];
                tempDetails.waveInterval = (int)ParseString(tempRow[22]);
                // Columns 23 to 26 each hold one wave made of ':'-separated name-count entries,
                // such as Goblin-3:Orc-1.
                waveDataArrayRawStrings[0] = tempRow[23];
                waveDataArrayRawStrings[1] = tempRow[24];
                waveDataArrayRawStrings[2] = tempRow[25];
                waveDataArrayRawStrings[3] = tempRow[26];
                // convert raw strings into waves
                tempDetails.waves = new WaveData[4];
                for (int j = 0; j < tempDetails.waves.Length; j++) {
                    tempDetails.waves[j] = ParseWaveData(waveDataArrayRawStrings[j]);
                }
                // count the waves that contain characters
                int waveTotalCount = 0;
                for (int j = 0; j < tempDetails.waves.Length; j++) {
                    if (tempDetails.waves[j].waveCharacters.Length > 0)
                        waveTotalCount++;
                }
                tempDetails.waveTotal = waveTotalCount;
                #endregion

                // Manually assigned variables
                tempDetails.expansionPackID = tempDetails.zoneID;
                tempDetails.isLoaded = true;
                inOutDetailsList.Add(tempDetails);
            }
        }
        return inOutDetailsList;
    }

    public static List<ZoneDetails> LoadAllZoneDetails() {
        // Reads ZoneData. Each row with at least four fields becomes a zone, with the pack ID
        // copied from the zone ID as for levels.
        string rawFileContent = GetFileContents("ZoneData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        List<ZoneDetails> inOutDetailsList = new List<ZoneDetails>(lines.Length);
        ZoneDetails tempDetails = null;
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            #region QUOTATION FIELD PARSING
            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            // Performs the same inline quote rewrite as the level loader, so a quoted zone
            // description can hold commas.
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            #endregion

            tempDetails = new ZoneDetails();

            if (tempRow.Length >= 4) {
                #region COLUMN FIELD ASSIGNMENT
                tempDetails.zoneID = (int)ParseString(tempRow[0]);
                tempDetails.starRequirement = (int)ParseString(tempRow[1]);
                tempDetails.zoneName = tempRow[2];
                tempDetails.zoneDescription = tempRow[3];
                #endregion

                // Manually assigned variables
                tempDetails.expansionPackID = tempDetails.zoneID;
                tempDetails.isLoaded = true;
                inOutDetailsList.Add(tempDetails);
            }
        }
        return inOutDetailsList;
    }
    #endregion

    /// <summary>
    /// Converts a waveDataString into an actual, usable WaveData object.
    /// </summary>
    /// <param name="pWaveString">Wave data.</param>
    private static WaveData ParseWaveData(string pWaveString) {
        // quantity and strCharName are reused for each entry, and every entry sets both before
        // using them.
        int quantity = 0;

        // reusable storage throughout wave parsing        
        string strCharName = string.Empty;
        string[] rawStringBreakdown = new string[0];
        string[] explodedString = new string[0];
        // wave list to return from wave string
        WaveData waveDataReturn = new WaveData();
        List<WaveCharData> waveCharacterListReturn = new List<WaveCharData>(0);

        // Breaks the wave cell into entries with GameManager.ExplodeArrayAsString on
        // VALUE_DELIMITER. Each entry is then split on QUANTITY_DELIMITER into a name and a count.
        rawStringBreakdown = GameManager.ExplodeArrayAsString(pWaveString, VALUE_DELIMITER.ToString());

        for (int i = 0; i < rawStringBreakdown.Length; i++) {
            // Empty entries are skipped without affecting the others.
            if (rawStringBreakdown[i] == string.Empty)
                continue;

            explodedString = GameManager.ExplodeArrayAsString(rawStringBreakdown[i], QUANTITY_DELIMITER.ToString());
            // Make sure this is a valid wave charData string; if not, just skip and move on like nothing happened...
            if (explodedString.Length < 2)
                continue;

            // take apart the string into its character and quantity components
            strCharName = explodedString[0];
            // The count goes through ParseString and is truncated, so 3 and 3.9 both give 3. A
            // non-numeric count gives 0, and the entry is still kept if the name matches. Only
            // pieces 0 and 1 of the split are read.
            quantity = (int)ParseString(explodedString[1]);

            // remove word-spacing in the string
            strCharName = strCharName.Replace(" ", string.Empty);
            // Removing spaces and lowercasing both sides makes the match ignore case and spacing,
            // so 'Dark Goblin' in a wave matches a monster named DarkGoblin.
            strCharName = strCharName.ToLower();

            // look-up the character by name, grab its id, and add it to the wave list
            CharacterData chardata = Singleton<DataManager>.Instance._monsterCharDataList.Find(delegate (CharacterData element) {
                return element.internalName.Replace(" ", string.Empty).ToLower() == strCharName;
            });
            // A name with no matching monster is dropped without any log, so a typo only shows up
            // as a smaller or empty wave.
            if (chardata != null) {
                waveCharacterListReturn.Add(new WaveCharData(chardata.id, chardata.internalName, quantity));
            }
        }

        // The wave holds the matched characters in entry order. An empty or fully unmatched cell
        // gives a zero-length array, not null.
        return new WaveData {
            waveCharacters = waveCharacterListReturn.ToArray()
        };
    }

    public static List<AchievementData> LoadAllAchievementData() {
        // Reads AchievementData, using the same inline quote rewrite as the other loaders.
        string rawFileContent = GetFileContents("AchievementData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        List<AchievementData> inOutDetailsList = new List<AchievementData>(0);
        AchievementData tempDetails = null;
        string[] tempRow = null;

        string enumString = string.Empty;
        string isTimed = string.Empty;
        for (int i = 1; i < lines.Length; i++) {
            #region QUOTATION FIELD PARSING
            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            #endregion

            enumString = string.Empty;
            tempDetails = new AchievementData();

            if (tempRow.Length >= 10) {
                #region COLUMN FIELD ASSIGNMENT
                tempDetails.id = (int)ParseString(tempRow[0]);
                tempDetails.prerequisiteID = (int)ParseString(tempRow[1]);
                tempDetails.title = tempRow[2];
                tempDetails.description = tempRow[3];
                tempDetails.amount = (int)ParseString(tempRow[4]);
                enumString = tempRow[5];
                tempDetails.optionalValue = tempRow[6];
                // objectID uses int.Parse directly, so an empty or decimal cell throws
                // FormatException instead of becoming 0.
                tempDetails.objectID = int.Parse(tempRow[7]);
                tempDetails.rewardHC = (int)ParseString(tempRow[8]);
                tempDetails.rewardSC = (int)ParseString(tempRow[9]);
                tempDetails.rewardWood = (int)ParseString(tempRow[10]);
                tempDetails.rewardIron = (int)ParseString(tempRow[11]);
                tempDetails.rewardElixir = (int)ParseString(tempRow[12]);
                tempDetails.iconName = tempRow[13];
                // The action type text from column 5 is turned into an enum after the other
                // columns are read. It is reset for each row at the top of the loop.
                tempDetails.action = (AchievementActionType)GameManager.GetEnumIndex(Enum.GetValues(typeof(AchievementActionType)), enumString);
                // A non-empty timer column marks the achievement as timed and converts the text
                // with GameManager.StringToTimeSpan. An empty column leaves the timer unset.
                if (tempRow[14] != string.Empty) {
                    tempDetails.isTimed = true;
                    tempDetails.timer = GameManager.StringToTimeSpan(tempRow[14]);
                } else {
                    tempDetails.isTimed = false;
                }
                tempDetails.isLoaded = true;
                if (tempDetails.title != string.Empty || tempDetails.title == null)
                    inOutDetailsList.Add(tempDetails);
                #endregion
            }
        }
        return inOutDetailsList;
    }

    /// <summary>Loads up and returns the loading tip list.</summary>
    /// <returns>The Loading Tip List.</returns>
    public static string[] LoadAllLoadingTips() {
        // Reads LoadingTips and keeps the first column of each row. Rows whose first cell is empty
        // are left out, and quoted tips keep the spaces left where their quotes were.
        string rawFileContent = GetFileContents("LoadingTips");
        string[] lines = SplitDataIntoLines(rawFileContent);
        List<string> inOutList = new List<string>(lines.Length);
        string tempDetail = string.Empty;
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            #region QUOTATION FIELD PARSING
            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            #endregion

            tempDetail = string.Empty;
            if (tempRow.Length >= 1) {
                #region COLUMN FIELD ASSIGNMENT
                tempDetail = tempRow[0];
                #endregion
            }
            if (tempDetail != string.Empty)
                inOutList.Add(tempDetail);
        }
        // Returned as an array in file order.
        return inOutList.ToArray();
    }

    public static IAPPurchaseData[] LoadCurrencyValues() {
        // Reads the Currency table into store purchase records. Only rows whose product ID parses
        // above zero are returned.
        string rawFileContent = GetFileContents("Currency");
        string[] lines = SplitDataIntoLines(rawFileContent);
        List<string> inOutList = new List<string>(lines.Length);
        List<IAPPurchaseData> retval = new List<IAPPurchaseData>(lines.Length);
        IAPPurchaseData tempDetail = null;
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            #region QUOTATION FIELD PARSING
            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            #endregion

            tempDetail = new IAPPurchaseData();
            if (tempRow.Length >= 2) {
                #region COLUMN FIELD ASSIGNMENT
                tempDetail = new IAPPurchaseData();

                // The bundle ID is kept as text. The product ID is parsed, truncated to int, and
                // decides below whether the row is kept.
                tempDetail.bundleID = tempRow[0];
                tempDetail.productID = (int)ParseString(tempRow[1]);

                // The cost and reward resource cells have their spaces removed before the
                // ResourceType lookup.
                tempDetail.resourceCostType = (ResourceType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ResourceType)), tempRow[2].Replace(" ", string.Empty));
                tempDetail.resourceCostValue = ParseString(tempRow[3]);
                // The price is also stored in whole cents by multiplying by 100 and truncating
                // toward zero, so 2.5 gives 250.
                tempDetail.resourceCostCents = (int)(tempDetail.resourceCostValue * 100d);

                tempDetail.rewardCashType = (ResourceType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ResourceType)), tempRow[4].Replace(" ", string.Empty));
                // The word max, in any case and with any spacing, sets fillToMaxCap and a reward
                // value of 0. Any other text is parsed as a number.
                if (tempRow[5].ToLower().Replace(" ", string.Empty) == "max") {
                    tempDetail.fillToMaxCap = true;
                    tempDetail.rewardCashValue = 0;
                } else {
                    tempDetail.rewardCashValue = (int)ParseString(tempRow[5]);
                }

                tempDetail.productDisplayName = tempRow[6];
                tempDetail.productSpriteName = tempRow[7];

                // For each of the three flags below, only the text true, ignoring case and spaces,
                // gives true. Anything else, including an empty cell, gives false.
                string mostPopularString = tempRow[8].ToLower().Replace(" ", string.Empty);
                switch (mostPopularString) {
                    case "true":
                        tempDetail.isMostPopular = true;
                        break;
                    case "false":
                    default:
                        tempDetail.isMostPopular = false;
                        break;
                }

                string greatDealString = tempRow[9].ToLower().Replace(" ", string.Empty);
                if (greatDealString == "true") {
                    tempDetail.isGreatDeal = true;
                } else {
                    tempDetail.isGreatDeal = false;
                }

                string isHiddenString = tempRow[10].ToLower().Replace(" ", string.Empty);
                if (isHiddenString == "true") {
                    tempDetail.isHidden = true;
                } else {
                    tempDetail.isHidden = false;
                }
                #endregion
            }
            // The product ID filter drops blank and unparsed rows, which keep the 0 of a fresh
            // record.
            if (tempDetail.productID > 0) {
                retval.Add(tempDetail);
            }
        }
        return retval.ToArray();
    }

    public static List<ShieldData> LoadShieldData() {
        // Reads ShieldData. Rows with at least seven fields are parsed and kept when their shield
        // ID is positive.
        string rawFileContent = GetFileContents("ShieldData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        List<ShieldData> inOutDetailsList = new List<ShieldData>(lines.Length);
        ShieldData tempDetails = null;
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            #region QUOTATION FIELD PARSING
            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            #endregion

            tempDetails = new ShieldData();
            if (tempRow.Length >= 7) {
                #region COLUMN FIELD ASSIGNMENT
                tempDetails.shieldID = (int)ParseString(tempRow[0]);
                tempDetails.displayName = tempRow[1];
                tempDetails.description = tempRow[2];
                tempDetails.spriteName = tempRow[3];
                tempDetails.resourceCostType = (ResourceType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ResourceType)), tempRow[4].Replace(" ", string.Empty));
                // The cost value and the duration in hours are assigned straight from ParseString,
                // with no cast here.
                tempDetails.resourceCostValue = ParseString(tempRow[5]);
                tempDetails.durationHours = ParseString(tempRow[6]);
                #endregion
            }
            if (tempDetails.shieldID > 0) {
                inOutDetailsList.Add(tempDetails);
            }
        }
        return inOutDetailsList;
    }

    public static AnnouncementData LoadAnnouncements() {
        // Reads the WhatsNew table into one AnnouncementData. Every non-blank row overwrites the
        // fields it has, so the last such row wins, and a shorter later row leaves earlier values
        // in the columns it lacks.
        string rawFileContent = GetFileContents("WhatsNew");
        string[] lines = SplitDataIntoLines(rawFileContent);
        AnnouncementData announcementData = new AnnouncementData();
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            // Check if the whole row is blank, then ignore it
            if (tempRow.Length >= 1 && tempRow[0] == string.Empty)
                continue;

            // The notification flag is true only when the first cell equals bool.TrueString
            // ignoring case, that is true. Spaces are not stripped here.
            if (tempRow.Length >= 1)
                announcementData.showNotification = tempRow[0].ToLower() == bool.TrueString.ToLower() ? true : false;
            if (tempRow.Length >= 2)
                announcementData.titleText = tempRow[1];
            if (tempRow.Length >= 3)
                announcementData.bodyText = tempRow[2];
            if (tempRow.Length >= 4)
                announcementData.url = tempRow[3];
        }
        // With no data rows, the returned object keeps whatever defaults AnnouncementData gives
        // it.
        return announcementData;
    }

    /// <summary>Loads up and returns the swear word replacement dictionary</summary>
    /// <returns>The swear words mapped to their replacements.</returns>
    public static Dictionary<string, string> LoadAllSwearWords() {
        // Maps each listed word to its replacement text.
        Dictionary<string, string> swearWordDictionary = new Dictionary<string, string>(0);
        string rawFileContent = GetFileContents("SwearWordsList");
        string[] lines = SplitDataIntoLines(rawFileContent);
        string originalWord = string.Empty, goodEquivalentWord = string.Empty;
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            // Rows need at least two fields, so the trailing empty line and single-column rows are
            // skipped.
            if (tempRow.Length > 1) {
                originalWord = tempRow[0];
                goodEquivalentWord = tempRow[1];
                // The first occurrence of a word wins; later duplicates are ignored rather than
                // throwing. Keys use the default string comparer, so matching is case-sensitive.
                if (!swearWordDictionary.ContainsKey(originalWord)) {
                    swearWordDictionary.Add(originalWord, goodEquivalentWord);
                }
            }
        }
        return swearWordDictionary;
    }

    public static List<MapEditorObjectData> LoadAllMapEditorTrapsData() {
        // Reads TrapsData into map editor objects, each typed as a trap.
        List<MapEditorObjectData> mapEditorDetailsList = new List<MapEditorObjectData>();
        string rawFileContent = GetFileContents("TrapsData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            // A new record is made for each row, so a rejected row leaves nothing behind.
            MapEditorObjectData mapEditorDetails = new MapEditorObjectData();

            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            if (tempRow.Length >= 10) {
                mapEditorDetails.id = (int)ParseString(tempRow[0]);
                mapEditorDetails.expansionPackID = (int) ParseString(tempRow[1]);
                // Column 2 supplies both the file name and the internal name.
                mapEditorDetails.fileName = tempRow[2];
                mapEditorDetails.internalName = tempRow[2];
                mapEditorDetails.displayName = tempRow[3];
                mapEditorDetails.description = tempRow[4];
                // hp, damage and all costs are truncated to int, so 1,200 becomes 1200 and 7.5
                // becomes 7.
                mapEditorDetails.hp = (int)ParseString(tempRow[5]);
                mapEditorDetails.damage = (int)ParseString(tempRow[6]);
                mapEditorDetails.softCashCost = (int)ParseString(tempRow[7]);
                mapEditorDetails.hardCashCost = (int)ParseString(tempRow[8]);
                mapEditorDetails.woodCost = (int)ParseString(tempRow[9]);
                mapEditorDetails.ironCost = (int)ParseString(tempRow[10]);
                mapEditorDetails.elixirCost = (int)ParseString(tempRow[11]);

                mapEditorDetails.equipType = MapEditorObjectType.Trap;
                mapEditorDetails.isLoaded = true;
                // Any non-zero id is kept, including negative ones, unlike the positive-only check
                // of the equipment loaders.
                if (mapEditorDetails.id != 0) {
                    mapEditorDetailsList.Add(mapEditorDetails);
                }
            }
        }
        return mapEditorDetailsList;
    }

    public static List<ActorData> LoadAllRoomsData() {
        // Reads RoomsData into ActorData records typed Room.
        List<ActorData> actorDetailsList = new List<ActorData>();
        string rawFileContent = GetFileContents("RoomsData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            ActorData actorDetails = new ActorData();

            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            if (tempRow.Length >= 15) {
                actorDetails.id = (int)ParseString(tempRow[0]);
                actorDetails.expansionPackID = (int) ParseString(tempRow[1]);
                actorDetails.unlockLvl = (int)ParseString(tempRow[2]);
                actorDetails.upgradeLvl = (int)ParseString(tempRow[3]);

                actorDetails.fileName = tempRow[4];
                actorDetails.internalName = tempRow[4];
                actorDetails.displayName = tempRow[5];
                actorDetails.description = tempRow[6];
                // StringToBool gives true only for the text true, ignoring case and spaces.
                actorDetails.isHidden = StringToBool(tempRow[7]);
                actorDetails.costSC = (int)ParseString(tempRow[8]);
                actorDetails.costHC = (int)ParseString(tempRow[9]);
                actorDetails.costWood = (int)ParseString(tempRow[10]);
                actorDetails.costIron = (int)ParseString(tempRow[11]);
                actorDetails.costElixir = (int)ParseString(tempRow[12]);
                // The sell value is taken from column 15; columns 13 and 14 are not read for
                // rooms.
                actorDetails.sellValue = (int)ParseString(tempRow[15]);
                actorDetails.actorType = ActorType.Room;
                actorDetails.isCSVDataLoaded = true;
                if (actorDetails.id != 0) {
                    actorDetailsList.Add(actorDetails);
                }
            }
        }
        return actorDetailsList;
    }

    public static List<ActorData> LoadAllCastleHeartData() {
        // Reads CastleHeartData into CastleHeartData records, stored in a list of ActorData.
        List<ActorData> actorDetailsList = new List<ActorData>();
        string rawFileContent = GetFileContents("CastleHeartData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            CastleHeartData actorDetails = new CastleHeartData();

            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            if (tempRow.Length >= 12) {
                actorDetails.id = (int)ParseString(tempRow[0]);
                actorDetails.expansionPackID = (int)ParseString(tempRow[1]);
                actorDetails.unlockLvl = (int)ParseString(tempRow[2]);
                actorDetails.upgradeLvl = (int)ParseString(tempRow[3]);

                actorDetails.fileName = tempRow[4];
                actorDetails.internalName = tempRow[4];
                actorDetails.displayName = tempRow[5];
                actorDetails.description = tempRow[6];
                // Costs and the deliver, health and storage columns are all truncated to int.
                actorDetails.costSC = (int)ParseString(tempRow[7]);
                actorDetails.costHC = (int)ParseString(tempRow[8]);
                actorDetails.costWood = (int)ParseString(tempRow[9]);
                actorDetails.costIron = (int)ParseString(tempRow[10]);
                actorDetails.costElixir = (int)ParseString(tempRow[11]);
                actorDetails.deliverTime = (int)ParseString(tempRow[12]);
                actorDetails.deliverCost = (int)ParseString(tempRow[13]);
                actorDetails.health = (int)ParseString(tempRow[14]);
                actorDetails.goldStorageMax = (int)ParseString(tempRow[15]);
                actorDetails.woodStorageMax = (int)ParseString(tempRow[16]);
                actorDetails.ironStorageMax = (int)ParseString(tempRow[17]);
                actorDetails.elixirStorageMax = (int)ParseString(tempRow[18]);
                // The minimum time column at index 25 is optional and read only when the row
                // reaches it. Columns 19 to 24 are not read.
                if (tempRow.Length >= 26) { // Province 02
                    actorDetails.minTimeSeconds = (int)ParseString(tempRow[25]);
                }
                // The combat columns are optional too. Column 27 feeds both the attack range and
                // the detect range.
                if (tempRow.Length >= 27) { // Province 06
                    actorDetails.baseDamage = (int)ParseString(tempRow[26]);
                    actorDetails.baseAttackRange = ParseString(tempRow[27]);
                    actorDetails.detectRange = ParseString(tempRow[27]);
                    actorDetails.baseAttackSpeed = ParseString(tempRow[28]);
                    actorDetails.moveSpeed = ParseString(tempRow[29]);
                    actorDetails.strScriptClass = tempRow[30];
                    actorDetails.strProjectilePrefab = tempRow[31];
                }
                actorDetails.actorType = ActorType.CastleHeart;
                // Every castle heart uses the same rubble prefab, which has no column.
                actorDetails.strRubblePrefab = "StoneRubbleLarge";
                actorDetails.IsLoaded = true;
                if (actorDetails.id != 0) {
                    actorDetailsList.Add(actorDetails);
                }
            }
        }
        return actorDetailsList;
    }

    public static List<ActorData> LoadAllDefensesData() {
        List<ActorData> actorDetailsList = new List<ActorData>();
        // Reads DefensesData into ActorData records typed Defense.
        string rawFileContent = GetFileContents("DefensesData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            ActorData actorDetails = new ActorData();

            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            // hiddenString is reused: first for the hidden flag in column 7, then for the destroy
            // reward type text in column 17.
            string hiddenString = string.Empty;
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            if (tempRow.Length >= 12) {
                actorDetails.id = (int)ParseString(tempRow[0]);
                actorDetails.expansionPackID = (int) ParseString(tempRow[1]);
                actorDetails.unlockLvl = (int)ParseString(tempRow[2]);
                actorDetails.upgradeLvl = (int)ParseString(tempRow[3]);

                actorDetails.fileName = tempRow[4];
                actorDetails.internalName = tempRow[4];
                actorDetails.displayName = tempRow[5];
                actorDetails.description = tempRow[6];
                hiddenString = tempRow[7];
                // Only true, ignoring case and spaces, hides the defense; anything else leaves it
                // visible.
                if (hiddenString.Replace(" ", string.Empty).ToLower() == "true") {
                    actorDetails.isHidden = true;
                } else {
                    actorDetails.isHidden = false;
                }
                actorDetails.costSC = (int)ParseString(tempRow[8]);
                actorDetails.costHC = (int)ParseString(tempRow[9]);
                actorDetails.costWood = (int)ParseString(tempRow[10]);
                actorDetails.costIron = (int)ParseString(tempRow[11]);
                actorDetails.costElixir = (int)ParseString(tempRow[12]);
                actorDetails.deliverTime = (int)ParseString(tempRow[13]);
                actorDetails.deliverCost = (int)ParseString(tempRow[14]);
                actorDetails.sellValue = (int)ParseString(tempRow[15]);
                actorDetails.destroyReward = (int)ParseString(tempRow[16]);
                hiddenString = tempRow[17];
                // Unlike the monster loader, there is no default branch. An empty or unknown
                // reward type leaves destroyRewardType as the new ActorData set it.
                switch (hiddenString.Replace(" ", string.Empty).ToLower()) {
                    case "gold":
                        actorDetails.destroyRewardType = ResourceType.Gold;
                        break;
                    case "gem":
                        actorDetails.destroyRewardType = ResourceType.Gem;
                        break;
                    case "wood":
                        actorDetails.destroyRewardType = ResourceType.Wood;
                        break;
                    case "iron":
                        actorDetails.destroyRewardType = ResourceType.Iron;
                        break;
                    case "elixir":
                        actorDetails.destroyRewardType = ResourceType.Elixir;
                        break;
                }
                actorDetails.health = (int)ParseString(tempRow[18]);
                actorDetails.baseDamage = (int)ParseString(tempRow[19]);
                // Column 20 feeds both ranges. The attack range is truncated to int before
                // assignment while the detect range keeps its fraction, so 4.5 gives 4 and 4.5.
                actorDetails.baseAttackRange = (int)ParseString(tempRow[20]);
                actorDetails.detectRange = ParseString(tempRow[20]);
                actorDetails.baseAttackSpeed = ParseString(tempRow[21]);
                actorDetails.moveSpeed = (int)ParseString(tempRow[22]);
                actorDetails.elementType = (ElementType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ElementType)), tempRow[23]);
                actorDetails.strScriptClass = tempRow[24];
                actorDetails.strProjectilePrefab = tempRow[25];
                actorDetails.strRubblePrefab = tempRow[26];
                // The building-cap list at column 28 is read only when the row reaches it; column
                // 27 is not read.
                if (tempRow.Length > 28) {
                    string[] strNumBuildings = tempRow[28].Split(VALUE_DELIMITER);
                    actorDetails.maxBuildingCount = new int[strNumBuildings.Length];
                    for (int j = 0; j < strNumBuildings.Length; j++) {
                        actorDetails.maxBuildingCount[j] = (int)ParseString(strNumBuildings[j]);
                    }
                }
                // The elemental defence columns from 29 on are optional and are read only for
                // longer rows.
                if (tempRow.Length >= 35) { // Province 07
                    actorDetails.physicalDefence = (int)ParseString(tempRow[29]);
                    actorDetails.magicalDefence = (int)ParseString(tempRow[30]);
                    actorDetails.poisonDefence = (int)ParseString(tempRow[31]);
                    actorDetails.fireDefence = (int)ParseString(tempRow[32]);
                    actorDetails.iceDefence = (int)ParseString(tempRow[33]);
                    actorDetails.shadowDefence = (int)ParseString(tempRow[34]);
                    actorDetails.lightDefence = (int)ParseString(tempRow[35]);
                }
                actorDetails.actorType = ActorType.Defense;
                actorDetails.IsLoaded = true;
                if (actorDetails.id != 0) {
                    actorDetailsList.Add(actorDetails);
                }
            }
        }
        return actorDetailsList;
    }

    public static List<ActorData> LoadAllDecorData() {
        List<ActorData> actorDetailsList = new List<ActorData>();
        // Reads DecorData with the defense column layout up to column 28, but without the defence
        // columns, and types each record as Decor.
        string rawFileContent = GetFileContents("DecorData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            ActorData actorDetails = new ActorData();

            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            string hiddenString = string.Empty;
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            if (tempRow.Length >= 12) {
                actorDetails.id = (int)ParseString(tempRow[0]);
                actorDetails.expansionPackID = (int) ParseString(tempRow[1]);
                actorDetails.unlockLvl = (int)ParseString(tempRow[2]);
                actorDetails.upgradeLvl = (int)ParseString(tempRow[3]);

                actorDetails.fileName = tempRow[4];
                actorDetails.internalName = tempRow[4];
                actorDetails.displayName = tempRow[5];
                actorDetails.description = tempRow[6];
                hiddenString = tempRow[7];
                if (hiddenString.Replace(" ", string.Empty).ToLower() == "true") {
                    actorDetails.isHidden = true;
                } else {
                    actorDetails.isHidden = false;
                }
                actorDetails.costSC = (int)ParseString(tempRow[8]);
                actorDetails.costHC = (int)ParseString(tempRow[9]);
                actorDetails.costWood = (int)ParseString(tempRow[10]);
                actorDetails.costIron = (int)ParseString(tempRow[11]);
                actorDetails.costElixir = (int)ParseString(tempRow[12]);
                actorDetails.deliverTime = (int)ParseString(tempRow[13]);
                actorDetails.deliverCost = (int)ParseString(tempRow[14]);
                actorDetails.sellValue = (int)ParseString(tempRow[15]);
                actorDetails.destroyReward = (int)ParseString(tempRow[16]);
                hiddenString = tempRow[17];
                // An empty or unknown reward type leaves the default, as in the defenses loader.
                switch (hiddenString.Replace(" ", string.Empty).ToLower()) {
                    case "gold":
                        actorDetails.destroyRewardType = ResourceType.Gold;
                        break;
                    case "gem":
                        actorDetails.destroyRewardType = ResourceType.Gem;
                        break;
                    case "wood":
                        actorDetails.destroyRewardType = ResourceType.Wood;
                        break;
                    case "iron":
                        actorDetails.destroyRewardType = ResourceType.Iron;
                        break;
                    case "elixir":
                        actorDetails.destroyRewardType = ResourceType.Elixir;
                        break;
                }
                actorDetails.health = (int)ParseString(tempRow[18]);
                actorDetails.baseDamage = (int)ParseString(tempRow[19]);
                actorDetails.baseAttackRange = (int)ParseString(tempRow[20]);
                actorDetails.detectRange = ParseString(tempRow[20]);
                actorDetails.baseAttackSpeed = ParseString(tempRow[21]);
                actorDetails.moveSpeed = (int)ParseString(tempRow[22]);
                actorDetails.elementType = (ElementType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ElementType)), tempRow[23]);
                actorDetails.strScriptClass = tempRow[24];
                actorDetails.strProjectilePrefab = tempRow[25];
                actorDetails.strRubblePrefab = tempRow[26];
                if (tempRow.Length > 28) {
                    string[] strNumBuildings = tempRow[28].Split(VALUE_DELIMITER);
                    actorDetails.maxBuildingCount = new int[strNumBuildings.Length];
                    for (int j = 0; j < strNumBuildings.Length; j++) {
                        actorDetails.maxBuildingCount[j] = (int)ParseString(strNumBuildings[j]);
                    }
                }
                actorDetails.actorType = ActorType.Decor;
                actorDetails.IsLoaded = true;
                if (actorDetails.id != 0) {
                    actorDetailsList.Add(actorDetails);
                }
            }
        }
        return actorDetailsList;
    }

    public static List<RevGenData> LoadAllRevGensData() {
        // Reads RevGenStructureData into resource generator records whose script class is always
        // Structure.
        List<RevGenData> actorDetailsList = new List<RevGenData>();

        string rawFileContent = GetFileContents("RevGenStructureData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            RevGenData actorDetails = new RevGenData();

            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            if (tempRow.Length >= 12) {
                actorDetails.id = (int)ParseString(tempRow[0]);
                actorDetails.expansionPackID = (int) ParseString(tempRow[1]);
                actorDetails.unlockLvl = (int)ParseString(tempRow[2]);
                actorDetails.upgradeLvl = (int)ParseString(tempRow[3]);

                actorDetails.fileName = tempRow[4];
                actorDetails.internalName = tempRow[4];
                actorDetails.displayName = tempRow[5];
                actorDetails.description = tempRow[6];
                string hiddenString = tempRow[7];
                if (hiddenString.Replace(" ", string.Empty).ToLower() == "true") {
                    actorDetails.isHidden = true;
                } else {
                    actorDetails.isHidden = false;
                }
                actorDetails.costSC = (int)ParseString(tempRow[8]);
                actorDetails.costHC = (int)ParseString(tempRow[9]);
                actorDetails.costWood = (int)ParseString(tempRow[10]);
                actorDetails.costIron = (int)ParseString(tempRow[11]);
                actorDetails.costElixir = (int)ParseString(tempRow[12]);
                actorDetails.deliverTime = (int)ParseString(tempRow[13]);
                actorDetails.deliverCost = (int)ParseString(tempRow[14]);
                actorDetails.sellValue = (int)ParseString(tempRow[15]);
                // destroyReward uses int.Parse directly, so an empty or formatted cell throws
                // FormatException instead of becoming 0.
                actorDetails.destroyReward = int.Parse(tempRow[16]);
                hiddenString = tempRow[17];
                switch (hiddenString.Replace(" ", string.Empty).ToLower()) {
                    case "gold":
                        actorDetails.destroyRewardType = ResourceType.Gold;
                        break;
                    case "gem":
                        actorDetails.destroyRewardType = ResourceType.Gem;
                        break;
                    case "wood":
                        actorDetails.destroyRewardType = ResourceType.Wood;
                        break;
                    case "iron":
                        actorDetails.destroyRewardType = ResourceType.Iron;
                        break;
                    case "elixir":
                        actorDetails.destroyRewardType = ResourceType.Elixir;
                        break;
                }
                actorDetails.health = (int)ParseString(tempRow[18]);
                // The generated resource name is held as text and turned into a ResourceType only
                // after the optional columns, with no space stripping.
                string generatedResourceString = tempRow[19];
                actorDetails.prodPerSecond = ParseString(tempRow[20]);
                actorDetails.maxStorage = ParseString(tempRow[21]); 
                actorDetails.strRubblePrefab = tempRow[22];
                // The building caps at column 24 and the repair columns after it are optional;
                // column 23 is not read.
                if (tempRow.Length > 24) {
                    string[] strNumBuildings = tempRow[24].Split(VALUE_DELIMITER);
                    actorDetails.maxBuildingCount = new int[strNumBuildings.Length];
                    for (int j = 0; j < strNumBuildings.Length; j++) {
                        actorDetails.maxBuildingCount[j] = (int)ParseString(strNumBuildings[j]);
                    }
                }
                if (tempRow.Length > 25) {
                    // The repair time text is converted with GameManager.StringToTimeSpan, and the
                    // repair cost comes from the next column.
                    actorDetails.repairTimeSpan = GameManager.StringToTimeSpan(tempRow[25]);
                    actorDetails.repairCost = (int)ParseString(tempRow[26]);
                }
                actorDetails.actorType = ActorType.RevGen;
                actorDetails.generatedResource = (ResourceType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ResourceType)), generatedResourceString);
                actorDetails.strScriptClass = "Structure";
                actorDetails.IsLoaded = true;
                if (actorDetails.id != 0) {
                    actorDetailsList.Add(actorDetails);
                }
            }
        }
        return actorDetailsList;
    }

    public static List<SkillData> LoadAllSkillsData() {
        // Reads SkillsData. Rows with at least 16 fields become skills and are kept when the id is
        // non-zero.
        List<SkillData> skillDetailsList = new List<SkillData>();
        string rawFileContent = GetFileContents("SkillsData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            SkillData skillDetails = new SkillData();

            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            if (tempRow.Length >= 16) {
                skillDetails.id = (int)ParseString(tempRow[0]);
                skillDetails.fileName = tempRow[1];
                skillDetails.displayName = tempRow[2];
                skillDetails.description = tempRow[3];
                skillDetails.damage = ParseString(tempRow[4]);
                skillDetails.range = ParseString(tempRow[5]);
                skillDetails.critChance = ParseString(tempRow[6]);
                skillDetails.speed = ParseString(tempRow[7]);
                skillDetails.lifeTime = ParseString(tempRow[8]);
                skillDetails.damageInterval = ParseString(tempRow[9]);
                skillDetails.damageDuration = ParseString(tempRow[10]);
                skillDetails.spawnCount = (int) ParseString(tempRow[11]);
                string penetratingString = tempRow[12];
                // Only true, ignoring case and spaces, makes the skill penetrating.
                if (penetratingString.Replace(" ", string.Empty).ToLower() == "true") {
                    skillDetails.isPenetrating = true;
                } else {
                    skillDetails.isPenetrating = false;
                }
                // Once the element is resolved, the switch below copies the flat damage into the
                // matching slot of totalDamage. An element value without a case leaves totalDamage
                // untouched.
                skillDetails.elementType = (ElementType)GameManager.GetEnumIndex(Enum.GetValues(typeof(ElementType)), tempRow[13]);

                // Check which element it is, and assign the correct value
                switch (skillDetails.elementType) {
                    case ElementType.Physical:
                        skillDetails.totalDamage.physicalDamage = skillDetails.damage;
                        break;
                    case ElementType.Poison:
                        skillDetails.totalDamage.poisonDamage = skillDetails.damage;
                        break;
                    case ElementType.Fire:
                        skillDetails.totalDamage.fireDamage = skillDetails.damage;
                        break;
                    case ElementType.Ice:
                        skillDetails.totalDamage.iceDamage = skillDetails.damage;
                        break;
                    case ElementType.Light:
                        skillDetails.totalDamage.lightDamage = skillDetails.damage;
                        break;
                    case ElementType.Shadow:
                        skillDetails.totalDamage.shadowDamage = skillDetails.damage;
                        break;
                }
                
                skillDetails.cooldownTime = ParseString(tempRow[14]);
                skillDetails.manaCost = ParseString(tempRow[15]);
                // The animation offset and crossfade time are optional columns 16 and 17, read
                // only when both are present.
                if (tempRow.Length >= 18) { // Province 07
                    skillDetails.animationOffset = ParseString(tempRow[16]);
                    skillDetails.animationCrossfadeTime = ParseString(tempRow[17]);
                }
                if (tempRow.Length >= 19) { // Province 07
                    // The special effect at column 18 is read for rows of 19 or more fields. Its
                    // values at column 19 follow only for rows of 20 or more.
                    skillDetails.specialEffect = (SkillSpecialEffect)GameManager.GetEnumIndex(Enum.GetValues(typeof(SkillSpecialEffect)), tempRow[18]);

                    if (tempRow.Length >= 20) {
                        // Effect values are ':'-separated numbers. Only Freeze uses them, taking
                        // the first as its duration: Freeze with 2.5:1 gives a duration of 2.5 and
                        // ignores the 1. Other effects read no values here.
                        float[] effectValueList = GameManager.ExplodeArrayAsFloat(tempRow[19], VALUE_DELIMITER.ToString());
                        switch (skillDetails.specialEffect) {
                            case SkillSpecialEffect.Freeze:
                                if (effectValueList.Length > 0)
                                    skillDetails.specialEffectDuration = effectValueList[0];
                                break;
                        }
                    }
                }
                if (skillDetails.id != 0) {
                    skillDetailsList.Add(skillDetails);
                }
            }
        }
        return skillDetailsList;
    }


    public static List<SkinData> LoadAllSkinsData() {
        // Reads SkinsData. Rows with at least seven fields become skins and are kept when the id
        // is non-zero.
        List<SkinData> skinDetailsList = new List<SkinData>();
        string rawFileContent = GetFileContents("SkinsData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            SkinData skinDetails = new SkinData();

            string line = lines[i];
            int textFirstIndex = 0;
            char[] replacementNewLetters = new char[line.Length];
            for (int j = 0; j < line.Length; j++) {
                if (line[j] == '"' && textFirstIndex > 0) {
                    // Ending quotation mark
                    textFirstIndex = 0;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == '"' && textFirstIndex == 0) {
                    // Beginning quotation mark
                    textFirstIndex = j;
                    replacementNewLetters[j] = ' '; // Replace
                } else if (line[j] == FIELD_DELIMITER && textFirstIndex == 0) {
                    replacementNewLetters[j] = '|'; // Replace
                } else {
                    replacementNewLetters[j] = line[j];
                }
            }
            tempRow = new string(replacementNewLetters).Split(new char[] { '|' });
            if (tempRow.Length >= 7) {
                skinDetails.id = (int)ParseString(tempRow[0]);
                skinDetails.expansionPackID = (int) ParseString(tempRow[1]);
                skinDetails.fileName = tempRow[2];
                skinDetails.displayName = tempRow[3];
                skinDetails.description = tempRow[4];
                // The hard currency price is truncated to int; empty or malformed cells give 0.
                skinDetails.hardcost = (int)ParseString(tempRow[5]);
                skinDetails.unlockLvl = (int)ParseString(tempRow[6]);
                if (skinDetails.id != 0) {
                    skinDetailsList.Add(skinDetails);
                }
            }
        }
        return skinDetailsList;
    }

    public static List<SlotData> LoadAllSlotsData() {
        // The table always describes exactly three slots, one per reward column, so three records
        // are created up front and filled column by column.
        List<SlotData> slotDetailsList = new List<SlotData>() { new SlotData(), new SlotData(), new SlotData() };
        string rawFileContent = GetFileContents("SlotsData");
        string[] lines = SplitDataIntoLines(rawFileContent);
        string[] tempRow = null;
        for (int i = 1; i < lines.Length; i++) {
            // This loader does its own simple parsing: lines are trimmed, blank lines are skipped,
            // and cells are split on a literal comma with no quote handling.
            string line = lines[i].Trim();

            if (line.Length == 0)
                continue;

            tempRow = line.Split(',');
            // The first line after the header holds the three bet amounts in columns 2 to 4. The
            // check is on the line index, so if that line is blank it is skipped and no bets are
            // set. int.Parse throws on an empty or non-integer bet.
            if (i == 1) {
                slotDetailsList[0].betAmount = int.Parse(tempRow[2]);
                slotDetailsList[1].betAmount = int.Parse(tempRow[3]);
                slotDetailsList[2].betAmount = int.Parse(tempRow[4]);
            }
            else {
                // Every later line is one reward outcome shared across the three slots. Column 0
                // is the cash type, column 1 the probability, and columns 2 to 4 each slot's win
                // range.
                var rewardTypeStrings = new string[] { tempRow[2], tempRow[3], tempRow[4] };
                for (int j = 0; j < slotDetailsList.Count; ++j) {
                    var currentSlot = slotDetailsList[j];
                    var rewardTypeString = rewardTypeStrings[j];
                    var reward = rewardTypeString.Split('-');
                    // A single value means a fixed win: 30 becomes the range 30 to 30, while 10-20
                    // gives 10 to 20.
                    if (reward.Length == 1) reward = new string[] { reward[0], reward[0] };
                    CashType cashType = CashType.SoftCash;
                    // Only the exact text HardCash, case-sensitive, gives hard cash; anything else
                    // is soft cash.
                    if (tempRow[0] == "HardCash")
                        cashType = CashType.HardCash;
                    // Worked row: HardCash,0.05,10-20,30,5 adds a hard-cash reward of 10 to 20 to
                    // slot 0, of 30 to 30 to slot 1 and of 5 to 5 to slot 2, each with probability
                    // 0.05. float.Parse and int.Parse throw on malformed cells.
                    currentSlot.rewards.Add(new SlotReward { probability = float.Parse(tempRow[1]), rewardType = cashType, minWinAmount = int.Parse(reward[0]), maxWinAmount = int.Parse(reward[1]) });
                }
            }
        }
        return slotDetailsList;
    }


    #region Data Parsing
    /// <summary>Gets the file contents from the saved data or from Resources.</summary>
    /// <returns>The file contents.</returns>
    /// <param name="pFileName">The file's name.</param>
    private static string GetFileContents(string pFileName, bool pForceLoadFromRes = false) {
        // Prefers the saved copy in the persistent data folder. It falls back to TextAssets/<name>
        // in Resources when the debug flag is set, pForceLoadFromRes is true, or the saved file is
        // absent.
        string filePathFromSave = Application.persistentDataPath + "/GameData_" + pFileName + ".dat";
        string rawFileContent = string.Empty;
        if (!LOAD_CSVS_FROM_RESOURCES && File.Exists(filePathFromSave) && !pForceLoadFromRes) {
            rawFileContent = File.ReadAllText(filePathFromSave);
        } else {
            TextAsset textAsset = Resources.Load("TextAssets/" + pFileName, typeof(TextAsset)) as TextAsset;
            // A missing asset is logged as an error and yields an empty string, so callers get
            // empty results instead of an exception.
            if (textAsset == null) {
                Debug.LogError("Missing data file: " + pFileName);
                return string.Empty;
            }
            rawFileContent = textAsset.text;
            // Logs a warning whenever data comes from Resources, so fallback loading shows in the
            // console.
            Debug.LogWarning("Loading " + pFileName + " from Resources.");
        }
        return rawFileContent;
    }

    /// <summary>Splits the raw data into readable lines.</summary>
    /// <returns>The string array of data separated by line.</returns>
    /// <param name="pData">The string data.</param>
    public static string[] SplitDataIntoLines(string pData) {
        // Splits only on NEW_LINE, then trims trailing newline and carriage-return characters from
        // each piece, so a Windows file holding a,b\r\nc gives a,b and c. Empty text still
        // produces one empty line, and a trailing newline leaves an empty last line, which the
        // loaders' field-count checks drop.
        string[] splitData = pData.Split(NEW_LINE);
		// lines is the same array as splitData, so the trim below writes in place.
		string[] lines = splitData;
        // i holds the fixed length and j walks the indices.
        for (int i = lines.Length, j = 0; j < i; j++) {
			lines[j] = lines[j].TrimEnd('\n', '\r');
        }
        return lines;
    }

    /// <summary>
    /// Splits a line of Basic Data
    /// </summary>
    /// <returns>The line.</returns>
    /// <param name="pLine">P line.</param>
    public static string[] SplitLine(string pLine) {
        // Performs the same quote-aware rewrite and split as _GetLineText followed by Split,
        // honouring TEXT_DELIMITER and FIELD_DELIMITER: a,"b,c",d gives a, ' b,c ' and d.
        string lineText = pLine;
        int textFirstIndex = 0;
        char[] replacementNewLetters = new char[lineText.Length];
        for (int i = 0; i < lineText.Length; i++) {
            if (lineText[i] == TEXT_DELIMITER && textFirstIndex > 0) {
                // Ending quotation mark
                textFirstIndex = 0;
                replacementNewLetters[i] = ' '; // Replace
            } else if (lineText[i] == TEXT_DELIMITER && textFirstIndex == 0) {
                // Beginning quotation mark
                textFirstIndex = i;
                replacementNewLetters[i] = ' '; // Replace
            } else if (lineText[i] == FIELD_DELIMITER && textFirstIndex == 0) {
                replacementNewLetters[i] = '|'; // Replace
            } else {
                replacementNewLetters[i] = lineText[i];
            }
        }
        return new string(replacementNewLetters).Split(new char[] { '|' });
    }

    /// <summary>Sanitizes the string and converts it into a float</summary>
    /// <returns>The string.</returns>
    /// <param name="pString">The string to parse.</param>
    public static float ParseString(string pString) {
        // Returns 0 for an empty string. float.Parse accepts surrounding spaces, so cells padded
        // by the quote rewrite still parse.
        float retValue = 0;
        // Trailing newline characters are trimmed first, in case a caller passes a last column
        // that still holds them.
        pString = pString.TrimEnd('\n','\r');

        // Make sure the string is not empty
        if (pString != string.Empty) {
            try {
                int removeIndex = -1;
                // Remove all commas and the first "x" from the string
                removeIndex = pString.IndexOf(',');
                while (removeIndex > -1) {
                    if (removeIndex > -1) {
                        pString = pString.Remove(removeIndex, 1);
                    }
                    removeIndex = pString.IndexOf(',');
                }
                // Only the first lowercase x is removed, so x3 and 3x both give 3. An uppercase X
                // or a second x stays and makes the parse fail.
                removeIndex = pString.IndexOf('x');
                if (removeIndex > -1) {
                    pString = pString.Remove(removeIndex, 1);
                }

                // Convert to float and return that
                retValue = float.Parse(pString);
            } catch (UnityException e) {
                Debug.LogError("ParseString: " + e.ToString() + " pString: " + pString);
                retValue = 0;
            } catch (FormatException e) {
                // A FormatException from float.Parse is logged with the offending text and gives
                // 0, so a bad cell does not stop the load. Exception types other than these two
                // are not caught here.
                Debug.LogError("ParseString: " + e.ToString() + " pString: " + pString);
                retValue = 0;
            }
        }
        return retValue;
    }

    /// <summary>
    /// Converts the string to bool.
    /// </summary>
    /// <returns><c>true</c>, if to bool was stringed, <c>false</c> otherwise.</returns>
    /// <param name="pString">P string.</param>
    public static bool StringToBool(string pString) {
        // Gives true only for the text true after spaces are removed and case is ignored. false,
        // empty and any other text give false.
        bool outVal = false;
        if (pString.Replace(" ", string.Empty).ToLower() == "true") {
            outVal = true;
        }
        return outVal;
    }

    /// <summary>Sanitizes a money string and converts it into a float. Remove punctuation: $ ,</summary>
    /// <returns>The string.</returns>
    /// <param name="pString">The string to parse.</param>
    public static float ParseMoneyValue(string pString) {
        // Strips the first dollar sign, every comma and everything from the first period on, then
        // parses: $1,299.99 gives 1299, and an empty string gives 0.
        float retValue = 0;
        if (pString != string.Empty) {
            // Make sure the string is not empty or null
            try {
                int removeIndex = pString.IndexOf('$');
                if (removeIndex > -1) {
                    pString = pString.Remove(removeIndex, 1);
                }
                removeIndex = pString.IndexOf(',');
                while (removeIndex > -1) {
                    if (removeIndex > -1) {
                        pString = pString.Remove(removeIndex, 1);
                    }
                    removeIndex = pString.IndexOf(',');
                }
                removeIndex = pString.IndexOf('.');
                if (removeIndex > -1) {
                    // Remove with one argument cuts off the rest of the string, so cents are
                    // discarded rather than rounded.
                    pString = pString.Remove(removeIndex);
                }
                retValue = float.Parse(pString);
            } catch (UnityException) {
                // Only UnityException is caught here. A FormatException from float.Parse on text
                // like 12abc reaches the caller.
                retValue = 0;
            }
        }
        return retValue;
    }
    #endregion
}
