/*
 * Combines a value with an ability amount, and turns parsed JSON into an array of MapDefinition
 * routes. ApplyOperation is a pure helper that combines a current value with an amount according
 * to an AbilityOperation. ParseRoutes reads the "routes" array and copies the known keys of each
 * element into a fresh MapDefinition. Some missing keys get fixed defaults, while others keep
 * whatever initial value the type gives them. Nested arrays become arrays of small entry objects,
 * built key by key in the same way. The JSON keys and the fields they feed often have different
 * names, so search by key when tracing a value.
 */
using UnityEngine;
using System.Globalization;
using Rebellion.Abilities;
using LitJson;

namespace Rebellion
{
  public static class AbilityCalculator
  {
    /// <summary>
    /// Any operation without a case falls through to default and returns value unchanged. With
    /// value 10 and amount 0.2, Bonus gives 10.2, Constant gives 0.2, Percent gives 2 and
    /// BonusPercent gives 12. Percent and BonusPercent therefore expect amount as a fraction, not
    /// as a whole-number percentage.
    /// </summary>
    public static float ApplyOperation(float value, AbilityOperation operation, float amount)
    {
      switch (operation)
      {
        default:
          return value;
        case AbilityOperation.Bonus:
          return value + amount;
        case AbilityOperation.Constant:
          return amount;
        case AbilityOperation.Percent:
          return value * amount;
        case AbilityOperation.BonusPercent:
          return value + (value * amount);
      }
    }

    /// <summary>
    /// Returns null, not an empty array, when json has no "routes" key, so callers must check for
    /// null. An empty "routes" array gives a zero-length array. Explicit casts such as (int),
    /// (bool) and (string) on JsonData expect the matching JSON type, so a value of the wrong kind
    /// throws rather than being skipped.
    /// </summary>
    public static MapDefinition[] ParseRoutes(JsonData json)
    {
      if (json.TryGetValue("routes", out var routesData))
      {
        // The result is sized once from the JSON count, and each element is stored at its own
        // index, so route order follows the JSON order.
        var routes = new MapDefinition[routesData.Count];
        for (var i = 0; i < routesData.Count; ++i)
        {
          var routeData = routesData[i];
          // A new MapDefinition is made per element, so any field whose key is absent and that has
          // no else branch below keeps the type's initial value.
          var route = new MapDefinition();
          if (routeData.TryGetValue("RouteType", out var routeTypeData))
          {
            // The integer is cast straight to the enum with no range check, so a number outside
            // the defined members still produces an enum value.
            route.Chapter = (RouteType)(int)routeTypeData;
          }

          if (routeData.TryGetValue("RouteName", out var routeNameData))
          {
            route.Title = (string)routeNameData;
          }

          if (routeData.TryGetValue("RouteMark", out var routeMarkData))
          {
            route.Description = (string)routeMarkData;
          }

          if (routeData.TryGetValue("RouteQuality", out var routeQualityData))
          {
            route.Layout = (ItemQuality)(int)routeQualityData;
          }

          // AppearTimes is stored in Level. A missing key sets Level to -1, so an absent key can
          // be told apart from an explicit 0.
          if (routeData.TryGetValue("AppearTimes", out var appearTimesData))
          {
            route.Level = (int)appearTimesData;
          }
          else
          {
            route.Level = -1;
          }

          // AppearTimesInChapter feeds Cost, which defaults to 1 when the key is absent.
          if (routeData.TryGetValue("AppearTimesInChapter", out var appearTimesInChapterData))
          {
            route.Cost = (int)appearTimesInChapterData;
          }
          else
          {
            route.Cost = 1;
          }

          if (routeData.TryGetValue("Chapter", out var chapterData))
          {
            route.Order = (int)chapterData;
          }

          // SpecifiedMapCount is read as an array of integers into UnlockIds. Without the key,
          // UnlockIds becomes the one-element array {-1}, so UnlockIds is non-null after this step
          // either way.
          if (routeData.TryGetValue("SpecifiedMapCount", out var specifiedMapCountData))
          {
            route.UnlockIds = new int[specifiedMapCountData.Count];
            for (var j = 0; j < specifiedMapCountData.Count; ++j)
            {
              route.UnlockIds[j] = (int)specifiedMapCountData[j];
            }
          }
          else
          {
            route.UnlockIds = new[] { -1 };
          }

          if (routeData.TryGetValue("SpecialMapCount", out var specialMapCountData))
          {
            route.Seed = (int)specialMapCountData;
          }

          if (routeData.TryGetValue("RouteMapFile", out var routeMapFileData))
          {
            route.Scene = (string)routeMapFileData;
          }

          // Unlike the other array keys, this one also tolerates an explicit JSON null. Exits is
          // assigned only for a non-null value and otherwise keeps its initial value.
          if (routeData.TryGetValue("SpecifiedDirects", out var specifiedDirectsData) && specifiedDirectsData != null)
          {
            route.Exits = new Direction2[specifiedDirectsData.Count];
            for (var j = 0; j < specifiedDirectsData.Count; ++j)
            {
              route.Exits[j] = (Direction2)(int)specifiedDirectsData[j];
            }
          }

          // Each SpecifiedMapTypes entry gets a default for each absent key: MapIndex -1, Reverse
          // false, MapType Normal and Chance 1.
          if (routeData.TryGetValue("SpecifiedMapTypes", out var specifiedMapTypesData))
          {
            route.TypeChances = new MapIndex_MapType_Chance[specifiedMapTypesData.Count];
            for (var j = 0; j < specifiedMapTypesData.Count; ++j)
            {
              var entryData = specifiedMapTypesData[j];
              var entry = new MapIndex_MapType_Chance();
              if (entryData.TryGetValue("MapIndex", out var mapIndexData))
              {
                entry.MapIndex = (int)mapIndexData;
              }
              else
              {
                entry.MapIndex = -1;
              }

              if (entryData.TryGetValue("Reverse", out var reverseData))
              {
                entry.Reverse = (bool)reverseData;
              }
              else
              {
                entry.Reverse = false;
              }

              if (entryData.TryGetValue("MapType", out var mapTypeData))
              {
                entry.MapType = (MapCellType)(int)mapTypeData;
              }
              else
              {
                entry.MapType = MapCellType.Normal;
              }

              // Chance accepts both integer and floating JSON numbers, so an integer such as 3
              // becomes 3f. A Chance that is present but is neither, such as a string, is left
              // unassigned by this method rather than falling back to 1.
              if (entryData.TryGetValue("Chance", out var chanceData))
              {
                if (chanceData.IsInt)
                {
                  entry.Chance = (int)chanceData;
                }
                else if (chanceData.IsDouble)
                {
                  entry.Chance = chanceData.ToFloat();
                }
              }
              else
              {
                entry.Chance = 1f;
              }

              route.TypeChances[j] = entry;
            }
          }

          // Unlike SpecifiedMapTypes, a missing MapIndex here gets no -1 default and a missing
          // MapName stays unassigned. Only Reverse is defaulted.
          if (routeData.TryGetValue("SpecifiedMapNames", out var specifiedMapNamesData))
          {
            route.MapNames = new MapIndex_MapName[specifiedMapNamesData.Count];
            for (var j = 0; j < specifiedMapNamesData.Count; ++j)
            {
              var entryData = specifiedMapNamesData[j];
              var entry = new MapIndex_MapName();
              if (entryData.TryGetValue("MapIndex", out var mapIndexData))
              {
                entry.MapIndex = (int)mapIndexData;
              }

              if (entryData.TryGetValue("Reverse", out var reverseData))
              {
                entry.Reverse = (bool)reverseData;
              }
              else
              {
                entry.Reverse = false;
              }

              if (entryData.TryGetValue("MapName", out var mapNameData))
              {
                entry.MapName = (string)mapNameData;
              }

              route.MapNames[j] = entry;
            }
          }

          if (routeData.TryGetValue("MonstersConfig", out var monstersConfigData))
          {
            route.Theme = (string)monstersConfigData;
          }

          if (routeData.TryGetValue("MonstersConfigType", out var monstersConfigTypeData))
          {
            route.Boss = (MonsterType)(int)monstersConfigTypeData;
          }

          // Each MonsterModify keeps Value as the string read from JSON. Op is cast to
          // AbilityOperation, the same enum that ApplyOperation switches on.
          if (routeData.TryGetValue("MonsterModifies", out var monsterModifiesData))
          {
            route.MonsterModifies = new MonsterModify[monsterModifiesData.Count];
            for (var j = 0; j < monsterModifiesData.Count; ++j)
            {
              var entryData = monsterModifiesData[j];
              var entry = new MonsterModify();
              if (entryData.TryGetValue("Type", out var typeData))
              {
                var typeValue = (int)typeData;
                entry.Type = (StatType)typeValue;
              }

              if (entryData.TryGetValue("Op", out var opData))
              {
                var opValue = (int)opData;
                entry.Op = (AbilityOperation)opValue;
              }

              if (entryData.TryGetValue("Value", out var valueData))
              {
                entry.Value = (string)valueData;
              }

              route.MonsterModifies[j] = entry;
            }
          }

          // MonsterAbilities entries fill EnemySpawns, and each entry copies only the two strings
          // that are present.
          if (routeData.TryGetValue("MonsterAbilities", out var monsterAbilitiesData))
          {
            route.EnemySpawns = new AbilityEntry[monsterAbilitiesData.Count];
            for (var j = 0; j < monsterAbilitiesData.Count; ++j)
            {
              var entryData = monsterAbilitiesData[j];
              var entry = new AbilityEntry();
              if (entryData.TryGetValue("AbilityFile", out var abilityFileData))
              {
                entry.AbilityFile = (string)abilityFileData;
              }

              if (entryData.TryGetValue("AbilityName", out var abilityNameData))
              {
                entry.Ability = (string)abilityNameData;
              }

              route.EnemySpawns[j] = entry;
            }
          }

          // MonsterCountRate and CoinCountRate feed MinDifficulty and MaxDifficulty. Both try a
          // floating number first and then an integer. Any other JSON kind leaves the field
          // unassigned.
          if (routeData.TryGetValue("MonsterCountRate", out var monsterCountRateData))
          {
            if (monsterCountRateData.IsDouble)
            {
              route.MinDifficulty = monsterCountRateData.ToFloat();
            }
            else if (monsterCountRateData.IsInt)
            {
              route.MinDifficulty = (int)monsterCountRateData;
            }
          }

          if (routeData.TryGetValue("CoinCountRate", out var coinCountRateData))
          {
            if (coinCountRateData.IsDouble)
            {
              route.MaxDifficulty = coinCountRateData.ToFloat();
            }
            else if (coinCountRateData.IsInt)
            {
              route.MaxDifficulty = (int)coinCountRateData;
            }
          }

          // Within each DropItems entry, a missing Quality defaults to ItemQuality.pink, while the
          // other keys keep the entry's initial values. DropChance is converted with ToFloat,
          // without the IsInt or IsDouble check used for the Chance values.
          if (routeData.TryGetValue("DropItems", out var dropItemsData))
          {
            route.DropItems = new DropItemConfig[dropItemsData.Count];
            for (var j = 0; j < dropItemsData.Count; ++j)
            {
              var entryData = dropItemsData[j];
              var entry = new DropItemConfig();
              if (entryData.TryGetValue("DropFrom", out var dropFromData))
              {
                entry.DropFrom = (DropSource)(int)dropFromData;
              }

              if (entryData.TryGetValue("ItemType", out var itemTypeData))
              {
                entry.ItemType = (Item.ItemKind)(int)itemTypeData;
              }

              if (entryData.TryGetValue("DropChance", out var dropChanceData))
              {
                entry.DropChance = dropChanceData.ToFloat();
              }

              if (entryData.TryGetValue("Quality", out var qualityData))
              {
                entry.Quality = (ItemQuality)(int)qualityData;
              }
              else
              {
                entry.Quality = ItemQuality.pink;
              }

              if (entryData.TryGetValue("PreAbilityCount", out var preAbilityCountData))
              {
                entry.PreAbilityCount = (int)preAbilityCountData;
              }

              route.DropItems[j] = entry;
            }
          }

          if (routeData.TryGetValue("ItemInLinks", out var itemInLinksData))
          {
            route.ItemInLinks = new ItemInLink[itemInLinksData.Count];
            for (var j = 0; j < itemInLinksData.Count; ++j)
            {
              var entryData = itemInLinksData[j];
              var entry = new ItemInLink();
              if (entryData.TryGetValue("MapIndex1", out var mapIndex1Data))
              {
                entry.MapIndex1 = (int)mapIndex1Data;
              }

              if (entryData.TryGetValue("MapIndex2", out var mapIndex2Data))
              {
                entry.MapIndex2 = (int)mapIndex2Data;
              }

              if (entryData.TryGetValue("Reverse", out var reverseData))
              {
                entry.Reverse = (bool)reverseData;
              }
              else
              {
                entry.Reverse = false;
              }

              if (entryData.TryGetValue("ItemPrefab", out var itemPrefabData))
              {
                entry.ItemPrefab = (string)itemPrefabData;
              }

              route.ItemInLinks[j] = entry;
            }
          }

          if (routeData.TryGetValue("ItemInMaps", out var itemInMapsData))
          {
            route.ItemInMaps = new ItemInMap[itemInMapsData.Count];
            for (var j = 0; j < itemInMapsData.Count; ++j)
            {
              var entryData = itemInMapsData[j];
              var entry = new ItemInMap();
              if (entryData.TryGetValue("MapIndex", out var mapIndexData))
              {
                entry.MapIndex = (int)mapIndexData;
              }

              if (entryData.TryGetValue("Reverse", out var reverseData))
              {
                entry.Reverse = (bool)reverseData;
              }
              else
              {
                entry.Reverse = false;
              }

              if (entryData.TryGetValue("ItemPrefab", out var itemPrefabData))
              {
                entry.ItemPrefab = (string)itemPrefabData;
              }

              // Count is copied element by element as integers. A missing key leaves entry.Count
              // unassigned rather than setting an empty array.
              if (entryData.TryGetValue("Count", out var countData))
              {
                entry.Count = new int[countData.Count];
                for (var k = 0; k < countData.Count; ++k)
                {
                  entry.Count[k] = (int)countData[k];
                }
              }

              route.ItemInMaps[j] = entry;
            }
          }

          if (routeData.TryGetValue("ItemInMapTypes", out var itemInMapTypesData))
          {
            route.ItemInMapTypes = new ItemInMapType[itemInMapTypesData.Count];
            for (var j = 0; j < itemInMapTypesData.Count; ++j)
            {
              var entryData = itemInMapTypesData[j];
              var entry = new ItemInMapType();
              if (entryData.TryGetValue("MapType", out var mapTypeData))
              {
                entry.MapType = (MapCellType)(int)mapTypeData;
              }

              // A missing Index defaults to -1, the same default MapIndex gets in
              // SpecifiedMapTypes.
              if (entryData.TryGetValue("Index", out var indexData))
              {
                entry.Index = (int)indexData;
              }
              else
              {
                entry.Index = -1;
              }

              if (entryData.TryGetValue("ItemPrefab", out var itemPrefabData))
              {
                entry.ItemPrefab = (string)itemPrefabData;
              }

              if (entryData.TryGetValue("Count", out var countData))
              {
                entry.Count = new int[countData.Count];
                for (var k = 0; k < countData.Count; ++k)
                {
                  entry.Count[k] = (int)countData[k];
                }
              }

              // Position is an "x,y" string: "1.5,-2" gives Vector2(1.5, -2). InvariantCulture
              // makes '.' the decimal separator whatever the device locale, which matters because
              // ',' is already the field separator. Fewer than two parts throws
              // IndexOutOfRangeException, a non-numeric part throws FormatException, and any parts
              // after the second are ignored.
              if (entryData.TryGetValue("Position", out var positionData))
              {
                var parts = ((string)positionData).Split(',');
                entry.Position = new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
              }

              route.ItemInMapTypes[j] = entry;
            }
          }

          // The value of the HasChestInDestionMap key is stored in HasShop.
          if (routeData.TryGetValue("HasChestInDestionMap", out var hasChestData))
          {
            route.HasShop = (bool)hasChestData;
          }

          // Entries are collected in a local array and then stored as RoomVariants. Chance here
          // tries a floating number before an integer, and a missing Chance gets no default of 1.
          if (routeData.TryGetValue("ChestItemTypeChancies", out var chestChancesData))
          {
            var chestItems = new ChestItemRequest[chestChancesData.Count];
            for (var j = 0; j < chestChancesData.Count; ++j)
            {
              var entryData = chestChancesData[j];
              var entry = new ChestItemRequest();
              if (entryData.TryGetValue("ItemType", out var itemTypeData))
              {
                entry.ItemType = (Item.ItemKind)(int)itemTypeData;
              }

              if (entryData.TryGetValue("Chance", out var chanceData))
              {
                if (chanceData.IsDouble)
                {
                  entry.Chance = chanceData.ToFloat();
                }
                else if (chanceData.IsInt)
                {
                  entry.Chance = (int)chanceData;
                }
              }

              chestItems[j] = entry;
            }

            route.RoomVariants = chestItems;
          }

          // IsRandomRoute, ShowSoulPiece and Luckly are each cast to bool and stored in IsStart,
          // IsSafe and IsHidden. SoulPieceRate goes to Weight through ToFloat.
          if (routeData.TryGetValue("IsRandomRoute", out var isRandomRouteData))
          {
            route.IsStart = (bool)isRandomRouteData;
          }

          // DisabledEnterDirects is read as integer directions into LockedSides, the same way
          // SpecifiedDirects fills Exits, but without the null check.
          if (routeData.TryGetValue("DisabledEnterDirects", out var disabledEnterDirectsData))
          {
            route.LockedSides = new Direction2[disabledEnterDirectsData.Count];
            for (var j = 0; j < disabledEnterDirectsData.Count; ++j)
            {
              var directData = disabledEnterDirectsData[j];
              route.LockedSides[j] = (Direction2)(int)directData;
            }
          }

          if (routeData.TryGetValue("ShowSoulPiece", out var showSoulPieceData))
          {
            route.IsSafe = (bool)showSoulPieceData;
          }

          if (routeData.TryGetValue("SoulPieceRate", out var soulPieceRateData))
          {
            route.Weight = soulPieceRateData.ToFloat();
          }

          if (routeData.TryGetValue("Luckly", out var lucklyData))
          {
            route.IsHidden = (bool)lucklyData;
          }

          // AbilityTypeChances keeps AbilityType as a string. Chance accepts integer or floating
          // numbers and has no default when it is missing.
          if (routeData.TryGetValue("AbilityTypeChances", out var abilityTypeChancesData))
          {
            route.AbilityTypeChances = new AbilityType_Chance[abilityTypeChancesData.Count];
            for (var j = 0; j < abilityTypeChancesData.Count; ++j)
            {
              var entryData = abilityTypeChancesData[j];
              var entry = new AbilityType_Chance();
              if (entryData.TryGetValue("AbilityType", out var abilityTypeData))
              {
                entry.AbilityType = (string)abilityTypeData;
              }

              if (entryData.TryGetValue("Chance", out var chanceData))
              {
                if (chanceData.IsInt)
                {
                  entry.Chance = (int)chanceData;
                }
                else if (chanceData.IsDouble)
                {
                  entry.Chance = chanceData.ToFloat();
                }
              }

              route.AbilityTypeChances[j] = entry;
            }
          }

          // InsertExtraMapChance feeds Rarity, which is set to 0 explicitly when the key is
          // absent.
          if (routeData.TryGetValue("InsertExtraMapChance", out var insertExtraMapChanceData))
          {
            route.Rarity = insertExtraMapChanceData.ToFloat();
          }
          else
          {
            route.Rarity = 0f;
          }

          // InsertExtraMaps entries use the same defaults as SpecifiedMapTypes for the keys they
          // share: MapType Normal and Chance 1.
          if (routeData.TryGetValue("InsertExtraMaps", out var insertExtraMapsData))
          {
            route.InsertExtraMaps = new MapType_Chance[insertExtraMapsData.Count];
            for (var j = 0; j < insertExtraMapsData.Count; ++j)
            {
              var entryData = insertExtraMapsData[j];
              var entry = new MapType_Chance();
              if (entryData.TryGetValue("MapType", out var mapTypeData))
              {
                entry.MapType = (MapCellType)(int)mapTypeData;
              }
              else
              {
                entry.MapType = MapCellType.Normal;
              }

              if (entryData.TryGetValue("Chance", out var chanceData))
              {
                if (chanceData.IsInt)
                {
                  entry.Chance = (int)chanceData;
                }
                else if (chanceData.IsDouble)
                {
                  entry.Chance = chanceData.ToFloat();
                }
              }
              else
              {
                entry.Chance = 1f;
              }

              route.InsertExtraMaps[j] = entry;
            }
          }

          routes[i] = route;
        }

        return routes;
      }

      return null;
    }
  }
}
