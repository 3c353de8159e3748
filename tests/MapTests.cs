using System.Collections.Generic;
using System.Linq;
using ProDun;
using UnityEngine;
using Xunit;

/// <summary>The map generator, drawing from the seeded map random of the game's SeedController.</summary>
public class MapTests : GameTest
{
    readonly SeedController seeds;
    readonly ProDunGenerator generator;

    /// <summary>
    /// The sector controller and the default scenario are set because the room count depends on the
    /// scenario's map size and the sector's active mod.
    /// </summary>
    public MapTests()
    {
        Boot();
        ScenarioController.I.defaultScenario = ScriptableObject.CreateInstance<Scenario>();
        GameObject root = new GameObject("GameController");
        root.AddComponent<GameController>().sectorC = Sector(root);
        GameObject seedObject = new GameObject("SeedController");
        seedObject.transform.SetParent(root.transform);
        seeds = seedObject.AddComponent<SeedController>();
        generator = new GameObject("Map").AddComponent<ProDunGenerator>();
    }

    /// <summary>
    /// Fingerprints the map as each room's grid position, type and four door flags, skipping empty
    /// cells, so two builds compare as strings.
    /// </summary>
    string Build(string seed)
    {
        seeds.gameSeed = seed;
        generator.BuildDungeon();
        return string.Join(";", generator.rooms.Cast<Room>().Where(r => r != null)
            .Select(r => $"{r.gridPos}{r.type}{r.xPos}{r.xNeg}{r.zPos}{r.zNeg}"));
    }

    [Fact]
    public void OneSeedBuildsOneMapAndAnotherSeedAnother()
    {
        string first = Build("11111111");

        Assert.Equal(first, Build("11111111"));
        Assert.NotEqual(first, Build("22222222"));
    }

    [Fact]
    public void EveryRoomIsReachableFromTheTaggedStartRoom()
    {
        // Seeds run from "00000000" to "00000019".
        for (int s = 0; s < 20; s++)
        {
            Build(s.ToString("00000000"));
            Room[,,] rooms = generator.rooms;
            // Single fails unless there is exactly one start room.
            Room start = rooms.Cast<Room>().Single(r => r != null && r.type == "start");
            Assert.True(start.roomPrefab.CompareTag("ProDunStartingRoom"));
            Assert.Equal(generator.numberOfRooms, generator.currentDungeonRooms.Count);

            // Breadth-first walk through doors. A door on xPos, xNeg, zPos or zNeg leads to the
            // neighbouring cell on that axis at the same y, so a room with no door path to the
            // start is never reached.
            HashSet<Room> reached = new HashSet<Room> { start };
            Queue<Room> open = new Queue<Room>(reached);
            while (open.Count > 0)
            {
                Room room = open.Dequeue();
                Vector3 p = room.gridPos;
                foreach ((bool door, int dx, int dz) in new[] { (room.xPos, 1, 0), (room.xNeg, -1, 0), (room.zPos, 0, 1), (room.zNeg, 0, -1) })
                {
                    // An open side at the grid's edge would index out of range here, so the test
                    // also requires every door to lead inside the grid.
                    Room next = door ? rooms[(int)p.x + dx, (int)p.y, (int)p.z + dz] : null;
                    if (next != null && reached.Add(next)) { open.Enqueue(next); }
                }
            }
            // Every occupied cell must have been reached.
            Assert.Equal(rooms.Cast<Room>().Count(r => r != null), reached.Count);
        }
    }

    [Fact]
    public void TheBuildRecordsWhereTheMapRandomStoodSoAResumeRebuildsTheSameMap()
    {
        string first = Build("33333333");
        Assert.Equal(0, seeds.mapSeedUsesWhenMapGenerated);

        // A later world's map is built after other draws; a resume (AutosaveController.LoadGameScene)
        // replays the map random to the recorded count and so rebuilds that world's map.
        seeds.mapRandom.Next();
        // The draw above is made directly, so the use count is bumped by hand to match; the build
        // then records 1.
        int usesBeforeBuild = ++seeds.mapSeedUseCount;
        generator.BuildDungeon();
        string later = string.Join(";", generator.currentDungeonRooms.Select(r => r.transform.position));
        Assert.Equal(usesBeforeBuild, seeds.mapSeedUsesWhenMapGenerated);

        // Resetting the seed and replaying the map random to the recorded count must reproduce the
        // later map.
        seeds.gameSeed = "33333333";
        seeds.GenerateNewMapRandom(seeds.mapSeed, seeds.mapSeedUsesWhenMapGenerated);
        generator.BuildDungeon();
        Assert.Equal(later, string.Join(";", generator.currentDungeonRooms.Select(r => r.transform.position)));
    }

    [Fact]
    public void TheScenariosMapSizeAndTheActiveMapSizeModScaleTheRoomCount()
    {
        ScenarioController.I.currentScenario.mapSize = 1.5f;
        Build("11111111");
        // A scenario map size of 1.5 gives 18 rooms; the mod at 0.5 halves that to 9.
        Assert.Equal(18, generator.currentDungeonRooms.Count);

        SectorController sector = GameController.I.sectorC;
        Set(sector.list.mapSizeMod, "_modifierPercent", 0.5f);
        sector.currentlyActiveMod = sector.list.mapSizeMod;
        Build("11111111");
        Assert.Equal(9, generator.currentDungeonRooms.Count);
    }

    [Fact]
    public void EachMinimapCellShowsTheSpriteNamedAfterItsRoomTypeElseItsOpenSides()
    {
        ProDunMinimap minimap = new GameObject("Minimap").AddComponent<ProDunMinimap>();
        minimap.proDunGeneratorScript = generator;
        minimap.canvasMinimap = new GameObject("Canvas");
        minimap.minimapGridContainer = new GameObject("Grid");
        minimap.minimapImagePrefab = new GameObject("Cell");
        minimap.minimapImagePrefab.AddComponent<RectTransform>();
        minimap.minimapImagePrefab.AddComponent<UnityEngine.UI.Image>();
        string[] names = { "start", "up", "left", "right", "down", "upLeft", "upRight", "upDown", "leftRight", "leftDown", "rightDown", "upLeftRight", "upLeftDown", "upRightDown", "leftRightDown", "all" };
        minimap.roomSprites = names.Select(n => new Sprite { name = n }).ToArray();
        generator.minimap = minimap;

        Build("11111111");

        Room[] rooms = generator.rooms.Cast<Room>().Where(r => r != null).ToArray();
        foreach (Room room in rooms)
        {
            // Open sides join in the fixed order up, left, right, down (zPos, xNeg, xPos, zNeg),
            // and all four give "all". Sprite names are camel case, so "upRight" compares as
            // "upright".
            string sides = room.zPos && room.zNeg && room.xPos && room.xNeg ? "all" : (room.zPos ? "up" : "") + (room.xNeg ? "left" : "") + (room.xPos ? "right" : "") + (room.zNeg ? "down" : "");
            Assert.Equal(room.type == "start" ? "start" : sides, room.minimapSprite.name.ToLower());
        }
        // The minimap cells must follow the grid's own enumeration order, one per room.
        Assert.Equal(rooms.Select(r => r.minimapSprite), minimap.mmListGameObjects.Select(c => c.GetComponent<UnityEngine.UI.Image>().sprite));
    }
}
