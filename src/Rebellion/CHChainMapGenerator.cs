/*
 * Declares the serializable configuration records for regions, room chains, chapter monster tables
 * and map-size weights, plus two converters that turn a per-room record into a Room. Both ToRoom
 * methods copy grid position, map name, kind and the four neighbour ids into new ExitPoint
 * objects. They differ in where the enemy count comes from: one rolls it at random and the other
 * copies SpawnTimes. MapChainConfig holds only name constants, and the remaining classes carry
 * data with no behaviour of their own.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Algorithms;
using CreativeSpore.SuperTilemapEditor;
using DG.Tweening;
using Random = UnityEngine.Random;

namespace Rebellion
{
    //define a kind of region
    [Serializable]
    public class RegionDef
    {
        //可配置参数
        [InspectorText("关卡名")]
        //关卡名
        public string ChapterName;
        [InspectorText("关卡地图名，例如森林，沙漠等等（地图文件名前缀）")]
        //地图名
        public string RegionType;
        [InspectorText("关卡")] public int Chapter;
        [InspectorText("此关卡地图的总数量")] public int RegionCount;
        [InspectorText("此关卡房间上下门的宽度")] public int LinkWidth = 6;
        [InspectorText("此关卡房间左右门的高度")] public int LinkHeight = 8;
        public MapTheme ThemeType;

        public const int MAXREGIONCOUNT = 90;
    }


    [Serializable]
    public class MapConfigStructSerializable
    {
        [InspectorText("房间名")]
        public string Id;
        [Range(0, 100)]
        public int X;
        [Range(0, 100)]
        public int Y;

        [Range(0,100)]
        public int SpawnTimes = 2;
        public MapCellType Type = MapCellType.Normal;
        [InspectorText("指定使用的地图块")]
        public String MapName;
        
        /// <summary>
        /// Each door field holds the id of the neighbouring room on that side; -1 is the default
        /// and is passed through unchanged to the ExitPoint.
        /// </summary>
        [Selector(Direction2.Top)]
        public int Top = -1;
        [Selector(Direction2.Bottom)]
        public int Bottom = -1;
        [Selector(Direction2.Left)]
        public int Left = -1;
        [Selector(Direction2.Right)]
        public int Right = -1;

        /// <summary>
        /// Builds a Room from an editor-authored record, with Label taken from Id; each call
        /// allocates four new ExitPoint objects, so rooms never share door instances.
        /// </summary>
        public static Room ToRoom(MapConfigStructSerializable eInput)
        {
            var eOutput = new Room();
            eOutput.Label = eInput.Id;

            eOutput.Description = eInput.MapName;

            eOutput.GridPosition = new Point2D(eInput.X, eInput.Y);
            eOutput.Kind = eInput.Type;

            // Every room built here gets an overlap spacing rule with a ratio of zero.
            eOutput.Timer = SpacingRule.CreateOverlap(0f);
            int[] grades = {2, 3};
            // SpawnTimes is not read here: the enemy count is 2 or 3, taken from grades at the
            // index WeightedIndex returns for the weights 0.8 and 0.2, so repeated calls on the
            // same record can differ.
            eOutput.EnemyCount = grades[global::Utils.RandomHelper.WeightedIndex(new[] {0.8f, 0.2f})];
            eOutput.TopDoor = new ExitPoint();
            eOutput.TopDoor.SourceMapId = eInput.Top;
            eOutput.BottomDoor = new ExitPoint();
            eOutput.BottomDoor.SourceMapId = eInput.Bottom;
            eOutput.LeftDoor = new ExitPoint();
            eOutput.LeftDoor.SourceMapId = eInput.Left;
            eOutput.RightDoor = new ExitPoint();
            eOutput.RightDoor.SourceMapId = eInput.Right;
            return eOutput;
        }
    }

    [Serializable]
    public class MCSSerializableChain
    {
        [Header("房间链")] public MapConfigStructSerializable[] MapChain;
    }

    /// <summary>
    /// Plain property bag; unlike the serializable record it stores Type as an int and has no Id
    /// field.
    /// </summary>
    public class RawMapConfig
    {
        public int Type { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public string MapName { get; set; }
        public int SpawnTimes { get; set; }

        public static Room ToRoom(RawMapConfig eInput)
        {
            var eOutput = new Room();
            // The int is cast straight to MapCellType with no range check, so a number outside the
            // enum gives an unnamed enum value rather than an error.
            eOutput.Kind = (MapCellType) eInput.Type;
            eOutput.TopDoor = new ExitPoint();
            eOutput.TopDoor.SourceMapId = eInput.Top;
            eOutput.BottomDoor = new ExitPoint();
            eOutput.BottomDoor.SourceMapId = eInput.Bottom;
            eOutput.LeftDoor = new ExitPoint();
            eOutput.LeftDoor.SourceMapId = eInput.Left;
            eOutput.RightDoor = new ExitPoint();
            eOutput.RightDoor.SourceMapId = eInput.Right;
            eOutput.GridPosition = new Point2D(eInput.X, eInput.Y);
            eOutput.Description = eInput.MapName;
            // Enemy count is copied from SpawnTimes as given, and neither Label nor Timer is set
            // on this path.
            eOutput.EnemyCount = eInput.SpawnTimes;
            return eOutput;
        }
    }

    [Serializable]
    public class Chapter
    {
        [InspectorText("大关")]
        public int Upper = 0;
        [InspectorText("小关")]
        public int Lower = 0;

        /// <summary>
        /// Upper is the major stage and Lower the sub-stage, per the inspector labels.
        /// </summary>
        public Chapter(int upper, int lower)
        {
            Upper = upper;
            Lower = lower;
        }
    }
    
    [Serializable]
    public class Chapter_Monsters
    {
        [InspectorText("编号")]
        public string Id;
        public MonsterType Type;
        [InspectorText("是否随机")]
        public bool IsRandom = false;

        [Header("关卡")] 
        public Chapter Chapter;
        [Header("所有怪物")] 
        public Monster[] Monsters;
        [InspectorText("所有怪物最少数量")]
        public int MinCount;
        [InspectorText("所有怪物最多数量")]
        public int MaxCount;
    }

    [Serializable]
    public class Chapter_MonsterSpawnMap
    {
        /// <summary>
        /// 关卡
        /// </summary>
        public int[] Chapter;
        public MonsterType Type;
        
        public List<string> List;
    }

    [Serializable]
    public class Monster_Spawn_Struct
    {
        public string Id;
        public float Strength; //怪物强度

        public List<Monster_Count> Monsters; //怪物个数

        [Serializable]
        public class Monster_Count
        {
            public int MonsterId; //怪物ID
            public int Count; //该种怪物数量
        }
    }
    
    [Serializable]
    public class MapChainConfig
    {
        /// <summary>
        /// Name of the config bundle; the PREFIX constants below are the name prefixes for the
        /// normal, boss, supply, shop, badass, test and daily chain kinds.
        /// </summary>
        public const string MAPCONFIGBUNDLEFILENAME = "mapconfig";
        
        public const string NORMALMAPCHAINPREFIX = "normal_map";
        public const string BOSSMAPCHAINPREFIX = "boss_map";
        public const string SUPPLYMAPCHAINPREFIX = "supply_map";
        public const string SHOPMAPCHAINPREFIX = "shop_map";
        public const string BADASSMAPCHAINPREFIX = "badass_map";
        public const string TESTMAPCHAINPREFIX = "test_map";
        public const string DAIILYCHALLENGECHAINPREFIX = "daily_map";
    }

    [Serializable]
    public class Chapter_MapPrefab_Indices_Struct
    {
        public int[] Chapter;
        public MapSize Size;
        public List<int> Indices;
    }

    [Serializable]
    public class Chapter_MapSize_Prob
    {
        /// <summary>
        /// 关卡
        /// </summary>
        public int[] Chapter;
        public MonsterType Type;
        public MapSize Size;
        public float Prob;
    }

    [Serializable]
    public class Chapter_MapSize_Strength
    {
        public int[] Chapter;
        public MonsterType Type;
        public MapSize Size;
        public float MinStrength;
        public float MaxStrength;
        public int MinCount;
        public int MaxCount;
    }
}
