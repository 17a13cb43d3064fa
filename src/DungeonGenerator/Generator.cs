/*
 * Builds a random grid-based dungeon and spawns its scenery under root, with a seeded
 * System.Random driving every random choice. Rectangles are scattered around the origin with
 * Gaussian offsets and pushed apart. The first roomsCount after sorting become rooms, which are
 * linked by a relative neighbourhood graph and joined by L-shaped corridors, and rectangles
 * touching no corridor are dropped. The survivors are cut into grid cells linked to their four
 * neighbours, and each border between different areas is classed as door, stairs, half wall or
 * wall. spawnEmitters turns cells and border records into Spawner objects from the theme's
 * emitters; Generate and GenerateAsync run the same fixed-order pipeline, each step reading what
 * earlier ones built, and can hand off to TerrainModifier.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using RotaryHeart.Lib.PhysicsExtension;
using DungeonGeneratorGraph;
using Random = System.Random;

namespace DungeonGenerator
{
    /// <summary>
    /// MonoBehaviour holding the generator settings and the lists each run rebuilds; the public
    /// lists expose the result of the last run: rooms, corridors, remaining areas, cells and
    /// terrain rectangles.
    /// </summary>
    public class Generator : MonoBehaviour
    {
        /// <summary>
        /// Chooses how Render orients root: TwoDimensional tilts the finished dungeon by -90
        /// degrees about X after spawning, ThreeDimensional leaves root at zero rotation.
        /// </summary>
        public enum EnvironmentType
        {
            ThreeDimensional,
            TwoDimensional
        }

        /// <summary>
        /// When set, separateAreas logs each pass and both generate methods log the area, corridor
        /// and room counts.
        /// </summary>
        public bool debug = false;
        /// <summary>
        /// Seeds the System.Random built at the start of each run; the same seed with the same
        /// settings replays the same sequence of random draws.
        /// </summary>
        public int seed = 0;
        public EnvironmentType environment;

        // Area
        public int roomsCount;
        /// <summary>
        /// Number of rectangles createAreas makes; also the upper bound for roomsCount, which both
        /// generate methods clamp to it.
        /// </summary>
        public int cellsCount;
        /// <summary>
        /// Cell size in world units: x and z are the footprint used to size, snap and step through
        /// areas, y is the height of one level (cell.y = level * y). Corridors use x for their
        /// thickness in both directions.
        /// </summary>
        public Vector3 gridCellSize;
        /// <summary>
        /// Side limits are in cells, not world units; createAreas multiplies them by gridCellSize.x
        /// or .z, and getRandomSide draws between them with small values more likely.
        /// </summary>
        public float minSideLength;
        public float maxSideLength;
        /// <summary>
        /// Parent of all spawned objects; destroyDungeon empties it and Render resets and may tilt
        /// its rotation.
        /// </summary>
        public Transform root;
        /// <summary>
        /// Without a theme neither generate method does anything but log; its emitters supply the
        /// nodes spawned for each label, and it is stored on every generated cell.
        /// </summary>
        public Theme themeAsset;
        /// <summary>
        /// Chance from 0 to 1 that calculateHeight tries to lift or lower a room by one level; it
        /// is scaled by 100 and compared with random.Next(0, 100).
        /// </summary>
        public float heightVariationProbability;
        public float maxAllowedStairHeight;
        public float stairConnectionTollerance;
        /// <summary>
        /// Extra gap separateAreas adds to the touch test and to each push, so rectangles end at
        /// least this far apart when separation settles.
        /// </summary>
        float padding;
        /// <summary>
        /// Half-width of the spread for area positions: getRandomGausInt(mapSize * 2) - mapSize
        /// centres the offsets on zero.
        /// </summary>
        public int mapSize;

        //Object
        public GameObject spawnerObject;
        /// <summary>
        /// Accepted range for Area.getRatio(w, h) in createAreas; sizes are redrawn until the ratio
        /// falls inside it or the iteration cap is hit.
        /// </summary>
        private double minRatio = 1;
        private double maxRatio = 1.5;
        /// <summary>
        /// Probability that removeUntouched keeps an area touching a corridor; NextDouble() is
        /// always below 1, so at 1 every touching area is kept.
        /// </summary>
        private double touchedRoomChance = 1d;
        /// <summary>
        /// Caps the outer redraw loop in createAreas per rectangle; once reached, the last drawn
        /// size is used even if its ratio exceeds maxRatio.
        /// </summary>
        private int _maxIterations = 100000;
        /// <summary>
        /// Replaced by a new instance seeded with seed on each run; every random decision in the
        /// class, NextGaussian included, draws from it, so the order of calls fixes the result.
        /// </summary>
        public System.Random random;
        /// <summary>
        /// Set by findStartAndEnd to the two rooms whose centres are farthest apart; spawnEmitters
        /// places the start and end markers in them.
        /// </summary>
        public Area startRoom;
        public Area endRoom;
        /// <summary>
        /// Rectangles that are neither rooms nor corridors. It holds every rectangle until
        /// findRooms moves the first roomsCount out, and it loses those removeUntouched drops.
        /// </summary>
        public List<Area> areas = new List<Area>();
        /// <summary>
        /// Rooms picked by findRooms; only they get level changes, links and corridors, and start
        /// and end are chosen among them.
        /// </summary>
        public List<Area> rooms = new List<Area>();
        /// <summary>
        /// Corridor rectangles from createCorridors, two per room link.
        /// </summary>
        public List<Area> corridors = new List<Area>();
        public List<Area> paintedAreas = new List<Area>();
        /// <summary>
        /// One bounding rectangle per area ID, built from cells by generateTerrainAreas for
        /// TerrainModifier.
        /// </summary>
        public List<TerrainArea> terrainAreas = new List<TerrainArea>();
        /// <summary>
        /// Areas removeUntouched takes out of areas; they are kept here rather than discarded, and
        /// the list is cleared on each run.
        /// </summary>
        private List<Area> untouched = new List<Area>();
        /// <summary>
        /// Room adjacency from connectRooms: each linked pair is stored once, under the room with
        /// the lower index in rooms, and createCorridors draws one L-shaped corridor per entry.
        /// </summary>
        private Dictionary<Area,LinkedList<Area>> graph = new Dictionary<Area, LinkedList<Area>>();
        /// <summary>
        /// Every grid cell of the dungeon: generated room, corridor and area cells followed by
        /// paintedCells. Neighbour lookups, overlap checks and spawning all scan this list
        /// linearly.
        /// </summary>
        public List<Cell> cells = new List<Cell>();
        /// <summary>
        /// Cells appended to cells after generation without the overlap check generateCells
        /// applies; neither generate method clears this list.
        /// </summary>
        public List<Cell> paintedCells = new List<Cell>();
        private List<Cell> connectionCells = new List<Cell>();

        /// <summary>
        /// Fetched from the same GameObject on each run; when present and terrain is requested, it
        /// runs its own Generate coroutine after terrainAreas is built.
        /// </summary>
        public TerrainModifier terrainModifier;
        // Progress bar
        private int _totalSteps = 0;
        /// <summary>
        /// Together with _totalSteps this backs Progress: GenerateAsync zeroes both, sets the total
        /// from the terrain alphamap, and FinishStep counts the finished part up.
        /// </summary>
        private int _finishedSteps = 0;

        /// <summary>
        /// Coroutine form of Generate: same pipeline, but it also resets the progress counters,
        /// sizes _totalSteps from the terrain alphamap, and waits for the terrain coroutine, so a
        /// caller yielding on it resumes only after terrain work is done.
        /// </summary>
        public IEnumerator GenerateAsync(bool withTerrain = false)
        {
            _totalSteps = 0;
            _finishedSteps = 0;
            if (themeAsset != null)
            {
                terrainModifier = GetComponent<TerrainModifier>();
                if (terrainModifier != null && terrainModifier.terrain != null)
                {
                    // One step per alphamap sample, counted whenever a terrain is attached even if
                    // withTerrain is false. Example: a 512 by 512 alphamap gives 262144 steps, so
                    // Progress reads 0.5 after FinishStep has counted 131072.
                    _totalSteps += terrainModifier.terrain.terrainData.alphamapHeight *
                                   terrainModifier.terrain.terrainData.alphamapWidth;
                }

                // A fresh Random per run makes the draws depend only on seed and the settings, not
                // on earlier runs.
                random = new System.Random(seed);

                if (roomsCount > cellsCount)
                {
                    // createAreas makes exactly cellsCount rectangles and findRooms removes
                    // roomsCount of them from the front, so the clamp keeps that removal within
                    // the list.
                    roomsCount = cellsCount;
                }

                // Results of the previous run are dropped before rebuilding; startRoom, endRoom
                // and paintedCells are not reset here.
                areas.Clear();
                terrainAreas.Clear();
                rooms.Clear();
                corridors.Clear();
                untouched.Clear();
                graph.Clear();
                cells.Clear();
                connectionCells.Clear();
                // Order matters: separation comes before room choice, room choice before heights
                // and centring, corridors after centring so they use the shifted positions, and
                // untouched areas are removed only once corridors exist to test against.
                createAreas();
                separateAreas();
                findRooms();

                findConnectedAreas();
                // Only rooms get level changes here; areas and corridors keep the level Area gives
                // them.
                calculateHeight(rooms);

                centerRooms();
                connectRooms();
                createCorridors();
                // Runs after corridors exist because the test is contact with a corridor; rooms
                // are never removed.
                removeUntouched();
                findStartAndEnd();
                if (debug)
                {
                    Debug.Log("Areas: " + areas.Count);
                    Debug.Log("Corridors: " + corridors.Count);
                    Debug.Log("Rooms: " + rooms.Count);
                }

                // Rooms first, then corridors, then areas: generateCells drops any cell
                // overlapping one already made, so where shapes overlap the room cell wins over
                // the corridor cell and the corridor cell over the area cell.
                generateCells(rooms, Area.Type.Room);
                generateCells(corridors, Area.Type.Corridor);
                generateCells(areas, Area.Type.Area);
                cells.AddRange(paintedCells);
                // Neighbour links must exist before borders are classed. findConnectionCells then
                // runs corridors, rooms and areas in that order, and since each door or stair
                // requires the two areas not to be connected yet, an earlier pass claims a shared
                // border first.
                generateNeighbours();
                findConnectionCells(Area.Type.Corridor);
                findConnectionCells(Area.Type.Room);
                findConnectionCells(Area.Type.Area);
                // Old spawned objects are removed before Render spawns the new set under root.
                destroyDungeon();
                Render();
                // Terrain runs only when asked for and a TerrainModifier exists;
                // generateTerrainAreas must come first because it fills terrainAreas from the
                // finished cells.
                if (terrainModifier != null && withTerrain)
                {
                    generateTerrainAreas();
                    // Yielding the nested coroutine suspends GenerateAsync until terrain
                    // generation finishes.
                    yield return StartCoroutine(terrainModifier.Generate());
                }
            }
            else
            {
                Debug.Log("You need attach theme asset");
            }
        }

        /// <summary>
        /// Advanced from outside as terrain work proceeds. When the count reaches the total
        /// exactly, _totalSteps drops to 0, which makes Progress report 0 again; a count that jumps
        /// past the total never triggers that reset.
        /// </summary>
        public void FinishStep(int steps = 1)
        {
            _finishedSteps += steps;
            if (_finishedSteps == _totalSteps)
            {
                _totalSteps = 0;
            }
        }

        /// <summary>
        /// Fraction of finished steps, or 0 when no total is set; e.g. 300 of 1200 steps gives
        /// 0.25. The float cast avoids integer division, which would give 0 until completion.
        /// </summary>
        public float Progress
        {
            get
            {
                if (_totalSteps == 0)
                    return 0;
                return _finishedSteps / (float) _totalSteps;
            }
        }

        /// <summary>
        /// Synchronous form of the pipeline: it starts the terrain coroutine but returns before it
        /// finishes, and leaves the progress counters untouched, so Progress shows whatever
        /// GenerateAsync last set.
        /// </summary>
        public void Generate(bool withTerrain = false)
        {
            if (themeAsset != null)
            {
                terrainModifier = GetComponent<TerrainModifier>();
                random = new System.Random(seed);

                if (roomsCount > cellsCount)
                {
                    roomsCount = cellsCount;
                }

                areas.Clear();
                terrainAreas.Clear();
                rooms.Clear();
                corridors.Clear();
                untouched.Clear();
                graph.Clear();
                cells.Clear();
                connectionCells.Clear();
                createAreas();
                separateAreas();
                findRooms();

                findConnectedAreas();
                calculateHeight(rooms);

                centerRooms();
                connectRooms();
                createCorridors();
                removeUntouched();
                findStartAndEnd();
                if (debug)
                {
                    Debug.Log("Areas: " + areas.Count);
                    Debug.Log("Corridors: " + corridors.Count);
                    Debug.Log("Rooms: " + rooms.Count);
                }

                generateCells(rooms, Area.Type.Room);
                generateCells(corridors, Area.Type.Corridor);
                generateCells(areas, Area.Type.Area);
                cells.AddRange(paintedCells);
                generateNeighbours();
                findConnectionCells(Area.Type.Corridor);
                findConnectionCells(Area.Type.Room);
                findConnectionCells(Area.Type.Area);
                destroyDungeon();
                Render();
                if (terrainModifier != null && withTerrain)
                {
                    generateTerrainAreas();
                    // Not awaited: terrain generation continues over later frames after Generate
                    // returns.
                    StartCoroutine(terrainModifier.Generate());
                }
            }
            else
            {
                Debug.Log("You need attach theme asset");
            }
        }

        /// <summary>
        /// Spawns with root at zero rotation so positions and look rotations are computed in an
        /// untilted frame, then for TwoDimensional tilts root by -90 degrees about X; the children
        /// parented to root tilt with it, which turns the layout's Z axis into Y.
        /// </summary>
        private void Render()
        {
            Quaternion rot = root.rotation;
            // Assigning eulerAngles replaces the whole rotation, not just one axis.
            rot.eulerAngles = new Vector3(0, 0, 0);
            root.rotation = rot;
            spawnEmitters();
            if (environment == EnvironmentType.TwoDimensional)
            {
                rot.eulerAngles = new Vector3(-90, 0, 0);
                root.rotation = rot;
            }
        }

        /// <summary>
        /// Draws cellsCount rectangles. Width and height come from getRandomSide in cells, are
        /// scaled to world units, clamped to the side limits and redrawn until their ratio lies
        /// between minRatio and maxRatio; the position is a Gaussian offset around the origin minus
        /// half the size, snapped to the grid.
        /// </summary>
        private void createAreas()
        {
            for (var i = 0; i < cellsCount; i++)
            {
                var iterations = 0;
                float w;
                float h;
                float offsetX;
                float offsetY;
                double ratio;
                do
                {
                    // Every draw, inner or outer, increments iterations, but only the outer loop
                    // condition checks it.
                    do
                    {
                        iterations++;
                        // Example: minSideLength 3, maxSideLength 9 and gridCellSize.x 2 with a
                        // side draw of 5 cells give w = 10, inside the clamp range 6 to 18.
                        w = getRandomSide() * gridCellSize.x;
                        h = getRandomSide() * gridCellSize.z;
                        if (w > maxSideLength * gridCellSize.x)
                        {
                            w = maxSideLength * gridCellSize.x;
                        }

                        if (w < minSideLength * gridCellSize.x)
                        {
                            w = minSideLength * gridCellSize.x;
                        }

                        if (h > maxSideLength * gridCellSize.z)
                        {
                            h = maxSideLength * gridCellSize.z;
                        }

                        if (h < minSideLength * gridCellSize.z)
                        {
                            h = minSideLength * gridCellSize.z;
                        }

                        ratio = Area.getRatio(w, h);
                    } while (ratio < minRatio);
                } while (ratio > maxRatio && iterations < _maxIterations);

                // getRandomGausInt(2 * mapSize) lands in 0 to 2 * mapSize with mean mapSize, so
                // subtracting mapSize centres the spread on zero. Example: mapSize 50, a draw of
                // 73 and w = 10 give offsetX = 73 - 50 - 5 = 18.
                offsetX = getRandomGausInt(mapSize * 2) - mapSize - w / 2;
                offsetY = getRandomGausInt(mapSize * 2) - mapSize - h / 2;
                // Snaps to the grid: float % keeps the sign of the left operand, so subtracting it
                // truncates toward zero to a multiple of the cell size. Example with cell size 4:
                // 18 % 4 = 2 gives 16, and -18 % 4 = -2 gives -16.
                float indexX = offsetX % gridCellSize.x;
                float indexY = offsetY % gridCellSize.z;
                offsetX = offsetX - indexX;
                offsetY = offsetY - indexY;
                Area area = new Area(offsetX, offsetY, w, h);
                area.type = Area.Type.Area;
                // IDs 0 to cellsCount - 1 follow creation order; corridor IDs are numbered above
                // this range, and cells are later matched to their area by ID, so the IDs must
                // stay distinct.
                area.ID = areas.Count;
                areas.Add(area);
            }
        }

        /// <summary>
        /// Pushes touching rectangles apart pair by pair, splitting each push equally between the
        /// two along one axis. Full passes repeat until a pass finds no contact or the counter
        /// reaches 100; the counter starts at 1 and rises before each pass, so at most 99 passes
        /// run and overlaps can remain.
        /// </summary>
        private void separateAreas()
        {
            Area r1;
            Area r2;
            int i = 1;

            bool collides;
            do
            {
                i++;
                if (debug)
                { 
                    Debug.Log("Seperating Rooms. Itteration: " + i);
                }

                // Reset per pass; any push during the pass sets it and forces another pass.
                collides = false;
                for (var i1 = 0; i1 < areas.Count; i1++)
                {
                    r1 = areas[i1];
                    for (var j = i1 + 1; j < areas.Count; j++)
                    {
                        r2 = areas[j];
                        // Moves made earlier in the same pass are already applied, so later pairs
                        // see the updated positions.
                        if (r1.touches(r2, padding))
                        {
                            collides = true;
                            // Candidate pushes per axis, with the more negative one winning.
                            // Example with zero padding: r1 with left 0 and right 4, r2 with left
                            // 2 and right 6 give dx = min(4 - 2, 0 - 6) = -6.
                            var dx = Mathf.Min(
                                r1.getRight() - r2.getLeft() + padding,
                                r1.getLeft() - r2.getRight() - padding
                            );
                            var dy = Mathf.Min(
                                r1.getBottom() - r2.getTop() + padding,
                                r1.getTop() - r2.getBottom() - padding
                            );
                            // Only the axis needing the smaller move is kept and the other
                            // displacement is zeroed; on a tie dx is zeroed and the move is
                            // vertical.
                            if (Mathf.Abs(dx) < Mathf.Abs(dy))
                            {
                                dy = 0;
                            }
                            else
                            {
                                dx = 0;
                            }

                            // The push is halved between the two: with dx = -6, r1 moves by +3 and
                            // r2 by -3, so r1's left edge and r2's right edge both end at 3.
                            var dx1 = -dx / 2;
                            var dx2 = dx + dx1;
                            var dy1 = -dy / 2;
                            var dy2 = dy + dy1;
                            r1.shift(dx1, dy1);
                            r2.shift(dx2, dy2);
                        }
                    }
                }
            } while (collides && i < 100);
        }

        /// <summary>
        /// Sorts areas by Area's own comparison and moves the first roomsCount into rooms, marking
        /// them Room; that comparison therefore decides which rectangles become rooms.
        /// </summary>
        private void findRooms()
        {
            areas.Sort();
            for (var i = 0; i < roomsCount; i++)
            {
                var room = areas[0];
                room.type = Area.Type.Room;
                rooms.Add(room);
                areas.RemoveAt(0);
            }
        }

        /// <summary>
        /// Shifts rooms and remaining areas so the bounding box of the rooms is centred on the
        /// origin. Example: rooms spanning x from -10 to 30 give dx = 10, every rectangle moves 10
        /// to the left, and the rooms span -20 to 20. Corridors are built later, so they start in
        /// the shifted frame.
        /// </summary>
        private void centerRooms()
        {
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            float minY = float.MaxValue;
            foreach (var r in rooms)
            {
                minX = Mathf.Min(minX, r.getLeft());
                maxX = Mathf.Max(maxX, r.getRight());
                maxY = Mathf.Max(maxY, r.getTop());
                minY = Mathf.Min(minY, r.getBottom());
            }

            // Midpoint of the rooms' bounding box; with no rooms the sentinel extremes cancel to 0
            // and nothing moves.
            float dx = (maxX + minX) / 2;
            float dy = (maxY + minY) / 2;

            foreach (var r in rooms)
            {
                r.shift(-dx, -dy);
            }

            foreach (var r in areas)
            {
                r.shift(-dx, -dy);
            }
        }

        /// <summary>
        /// Builds the relative neighbourhood graph of room centres: a pair is linked unless some
        /// third room is strictly closer to both of them than they are to each other. All distances
        /// stay squared, which preserves every comparison without square roots. Example: centres at
        /// x = 0, 10 and 20 on one line; pair 0 and 20 (400) is skipped because 10 lies at 100 from
        /// each, leaving links 0-10 and 10-20.
        /// </summary>
        private void connectRooms()
        {
            Area r1;
            Area r2;
            Area r3;
            double dist;
            double ra;
            double rb;
            bool skip;
            for (var i1 = 0; i1 < rooms.Count; i1++)
            {
                r1 = rooms[i1];
                for (var j = i1 + 1; j < rooms.Count; j++)
                {
                    skip = false;
                    r2 = rooms[j];
                    dist = Mathf.Pow((float) (r1.getCenterX() - r2.getCenterX()), 2) + Mathf.Pow((float) (r1.getCenterY() - r2.getCenterY()),
                        2);
                    //check for roads that will collide with other rectangles
                    for (var i = 0; i < rooms.Count; i++)
                    {
                        if (i == i1 || i == j)
                            continue;
                        r3 = rooms[i];
                        ra = Mathf.Pow((float) (r1.getCenterX() - r3.getCenterX()), 2) +
                             Mathf.Pow((float) (r1.getCenterY() - r3.getCenterY()), 2);
                        rb = Mathf.Pow((float) (r2.getCenterX() - r3.getCenterX()), 2) +
                             Mathf.Pow((float) (r2.getCenterY() - r3.getCenterY()), 2);
                        // Both must be strictly closer. Example: four rooms on the corners of a
                        // unit square keep every side, since the other corners lie at 1 and 2 from
                        // its ends, and lose both diagonals, since the other corners lie at 1 from
                        // both ends.
                        if (ra < dist && rb < dist)
                        {
                            skip = true;
                        }

                        if (skip)
                            break;
                    }

                    if (!skip)
                    {
                        // Edges are keyed only by the earlier room, so each pair is stored once
                        // and yields one corridor.
                        if (!graph.ContainsKey(r1))
                        {
                            graph.Add(r1, new LinkedList<Area>());
                        }

                        graph[r1].AddLast(r2);
                    }
                }
            }
        }

        /// <summary>
        /// Turns each graph edge into two axis-aligned corridor rectangles forming an L between the
        /// two room centres. The room with the smaller centre X becomes r1, so the horizontal run x
        /// is never negative while y keeps its sign. Sorting the keys first fixes the order in
        /// which edges consume random draws.
        /// </summary>
        private void createCorridors()
        {
            float x;
            float y;
            float x1;
            float y1;
            Area r1;
            Area r2;
            var connectedRooms = new List<Area>();
            connectedRooms.AddRange(graph.Keys);
            connectedRooms.Sort();
            foreach (var room in connectedRooms)
            {
                if (graph.ContainsKey(room) == false)
                {
                    continue;
                }

                foreach (var connection in graph[room])
                {
                    if (room.getCenterX() < connection.getCenterX())
                    {
                        r1 = room;
                        r2 = connection;
                    }
                    else
                    {
                        r1 = connection;
                        r2 = room;
                    }

                    x1 = (float) r1.getCenterX();
                    y1 = (float) r1.getCenterY();
                    x = (float) r2.getCenterX() - x1;
                    y = (float) r2.getCenterY() - y1;
                    // One draw picks the bend: 1 runs horizontally at r1's centre Y and turns at
                    // r2's centre X; 0 runs vertically at r1's centre X and then horizontally at
                    // r2's centre Y. The horizontal leg is one cell longer so it also covers the
                    // corner cell, and both legs are gridCellSize.x thick.
                    if (random.Next(0, 2) == 1)
                    {
                        var corridor1 = new Area(x1, y1, x + gridCellSize.x, gridCellSize.x);
                        // IDs continue above the area range: after findRooms, areas.Count +
                        // rooms.Count equals cellsCount, so with cellsCount 20 the first corridor
                        // gets 21 and the next 22, each Add raising the next ID.
                        corridor1.ID = areas.Count + rooms.Count + corridors.Count + 1;
                        corridor1.type = Area.Type.Corridor;
                        corridors.Add(corridor1);
                        var corridor2 = new Area(x1 + x, y1, gridCellSize.x, y);
                        corridor2.ID = areas.Count + rooms.Count + corridors.Count + 1;
                        corridor2.type = Area.Type.Corridor;
                        corridors.Add(corridor2);
                    }
                    else
                    {
                        var corridor1 = new Area(x1, y1 + y, x + gridCellSize.x, gridCellSize.x);
                        corridor1.ID = areas.Count + rooms.Count + corridors.Count + 1;
                        corridor1.type = Area.Type.Corridor;
                        corridors.Add(corridor1);
                        var corridor2 = new Area(x1, y1, gridCellSize.x, y);
                        corridor2.ID = areas.Count + rooms.Count + corridors.Count + 1;
                        corridor2.type = Area.Type.Corridor;
                        corridors.Add(corridor2);
                    }
                }
            }
        }

        /// <summary>
        /// Drops areas that touch no corridor and moves them to untouched. The index only advances
        /// when an area stays, because RemoveAt shifts the next area into the current slot. The
        /// random draw is taken only for areas that do touch a corridor, since &amp;&amp; stops
        /// early.
        /// </summary>
        private void removeUntouched()
        {
            Area area;
            bool touches;
            var i = 0;
            while (i < areas.Count)
            {
                area = areas[i];
                touches = false;
                foreach (var corridor in corridors)
                {
                    if (area.touches(corridor) && random.NextDouble() <= touchedRoomChance)
                    {
                        touches = true;
                        break;
                    }
                }

                if (touches == false)
                {
                    untouched.Add(area);
                    areas.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Returns false when a listed area that touches the candidate, using gridCellSize.x as the
        /// touch margin, sits more than one level away from the proposed level; adjacent areas thus
        /// differ by at most one level. It also returns false when a listed area is under two
        /// gridCellSize.x along either side. An empty list returns true.
        /// </summary>
        private bool canSetHeight(Area area, List<Area> areas, int level)
        {
            foreach (var t in areas)
            {
                if (t.touches(area, gridCellSize.x))
                {
                    if (Mathf.Abs(t.level - level) > 1)
                    {
                        return false;
                    }
                }

                if (t.getWidth() < 2 * gridCellSize.x ||
                    t.getHeight() < 2 * gridCellSize.x)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For each room, one draw decides whether to try a change and a second picks up or down.
        /// Example: heightVariationProbability 0.3 passes for draws 0 to 29, 30 in 100; then draws
        /// 51 to 99 (49 in 100) try level 1 and 0 to 50 try level -1. Corridors do not exist yet,
        /// so that check sees an empty list and passes; rooms see the levels already given to
        /// earlier rooms.
        /// </summary>
        private void calculateHeight(List<Area> areas)
        {
            Area area;
            for (var i = 0; i < areas.Count; i++)
            {
                area = areas[i];
                if (heightVariationProbability * 100 > random.Next(0, 100))
                {
                    if (random.Next(0, 100) > 50)
                    {
                        if (canSetHeight(area, rooms, 1) && canSetHeight(area, corridors, 1) &&
                            canSetHeight(area, areas, 1))
                        {
                            area.level = 1;
                        }
                    }
                    else
                    {
                        if (canSetHeight(area, rooms, -1) && canSetHeight(area, corridors, -1) &&
                            canSetHeight(area, areas, -1))
                        {
                            area.level = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a normal value with mean size / 2 and standard deviation size / 5, redraws by
        /// recursion anything outside 0 to size, and truncates to a whole number. Rejections beyond
        /// 2.5 deviations happen about once in eighty draws. Example: size 100 and a Gaussian of
        /// 1.19 give 1.19 * 20 + 50 = 73.8, returned as 73.
        /// </summary>
        private float getRandomGausInt(float size)
        {
            var value = NextGaussian();
            value *= size / 5;
            value += size / 2;
            if (value < 0 || value > size)
            {
                return getRandomGausInt(size);
            }

            return (int) value;
        }

        /// <summary>
        /// Half-normal draw: the absolute value of a normal with standard deviation size / 1.5,
        /// redrawn when above size and truncated, so small results are most likely and about 13
        /// percent of draws are retried. Example: size 6 scales a Gaussian of -0.7 to -2.8, flipped
        /// to 2.8 and returned as 2.
        /// </summary>
        private float getRandomGausSmallInt(float size)
        {
            var value = NextGaussian();
            value *= size / 1.5f;
            if (value < 0)
                value *= -1;
            if (value > size)
            {
                return getRandomGausSmallInt(size);
            }

            return (int) value;
        }

        /// <summary>
        /// Side length in cells from minSideLength upward, most often near the minimum; e.g. min 3,
        /// max 9 and an inner result of 2 give 5. Because of truncation the maximum itself comes
        /// only from an inner draw of exactly the full range.
        /// </summary>
        private float getRandomSide()
        {
            return getRandomGausSmallInt(maxSideLength - minSideLength) + minSideLength;
        }

        /// <summary>
        /// Marsaglia polar method: picks points in the square until one lies strictly inside the
        /// unit circle and off the origin, where the log and the division would be undefined, then
        /// scales one coordinate into a standard normal value. The second value the method yields,
        /// v2 * s, is discarded, so each call uses at least two uniform draws.
        /// </summary>
        public float NextGaussian()
        {
            float v1, v2, s;
            do
            {
                v1 = 2.0f * (float)random.NextDouble() - 1.0f;
                v2 = 2.0f * (float)random.NextDouble() - 1.0f;
                s = v1 * v1 + v2 * v2;
            } while (s >= 1.0f || s == 0f);
        
            s = Mathf.Sqrt((-2.0f * Mathf.Log(s)) / s);
        
            return v1 * s;
        }

        /// <summary>
        /// Finds the pair of rooms whose centres are farthest apart and assigns start and end in
        /// random order; a draw is taken each time a new farthest pair appears, not once at the
        /// end. dist starts below any distance, so the first pair is always taken; with fewer than
        /// two rooms the inner body never runs and startRoom and endRoom are left unchanged.
        /// </summary>
        private void findStartAndEnd()
        {
            Area r1;
            Area r2;
            double dist = double.MinValue;
            for (var i = 0; i < rooms.Count; i++)
            {
                r1 = rooms[i];
                for (var j = i + 1; j < rooms.Count; j++)
                {
                    r2 = rooms[j];
                    var dis = Mathf.Pow((float) (r1.getCenterX() - r2.getCenterX()), 2) +
                              Mathf.Pow((float) (r1.getCenterY() - r2.getCenterY()), 2);
                    // Strictly greater, so among equal distances the first pair found stays.
                    if (dis > dist)
                    {
                        dist = dis;
                        if (random.Next(0, 2) == 1)
                        {
                            startRoom = r1;
                            endRoom = r2;
                        }
                        else
                        {
                            startRoom = r2;
                            endRoom = r1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cuts each area into grid cells, stepping from the area's position by one cell until the
        /// offset reaches the width or height, so a partial last column still gets a whole cell.
        /// Example: width 5 with cells of 2 gives offsets 0, 2 and 4, three columns. Each cell is
        /// snapped, placed at its area's level and skipped if it overlaps an existing cell.
        /// </summary>
        private void generateCells(List<Area> areas, Area.Type type)
        {
            foreach (var area in areas)
            {
                float wOffset = 0;
                while (wOffset < area.getWidth())
                {
                    float hOffset = 0;
                    while (hOffset < area.getHeight())
                    {
                        Cell cell = new Cell();
                        // IDs come from cells.Count + 1 at creation, so a skipped overlapping
                        // cell's number is reused by the next one and the kept generated cells are
                        // numbered 1, 2, 3 without gaps.
                        cell.ID = cells.Count + 1;
                        cell.area = area;
                        cell.x = area.getPosition().x + wOffset;
                        // Height comes only from the area's level: level -1 with gridCellSize.y 3
                        // gives y = -3.
                        cell.y = area.level * gridCellSize.y;
                        cell.z = area.getPosition().z + hOffset;
                        cell.width = gridCellSize.x;
                        cell.height = gridCellSize.z;
                        // Same truncation toward zero as in createAreas, so cells of different
                        // areas land on the same grid and overlap exactly when they coincide.
                        float indexX = cell.x % gridCellSize.x;
                        float indexZ = cell.z % gridCellSize.z;
                        cell.x = cell.x - indexX;
                        cell.z = cell.z - indexZ;
                        cell.type = type;
                        cell.level = area.level;
                        cell.theme = themeAsset;

                        // The overlap test scans all cells, so building cells takes time quadratic
                        // in their number.
                        var overlapping = GetOverlappingCell(cell);
                        if (overlapping == null)
                        {
                            cells.Add(cell);
                        }

                        hOffset += gridCellSize.z;
                    }

                    wOffset += gridCellSize.x;
                }
            }
        }

        /// <summary>
        /// Linear lookup by area ID; null means no rectangle exists yet for that area.
        /// </summary>
        private TerrainArea getTerrainArea(Area area)
        {
            foreach (var terrainArea in terrainAreas)
            {
                if (terrainArea.ID == area.ID)
                {
                    return terrainArea;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one rectangle per area ID covering all its cells, treating each cell position as
        /// a centre and extending half a cell each way. Example: cells at x = 0 and x = 2 with cell
        /// width 2 give left -1 and right 3. An area's first cell creates the rectangle with its
        /// own bounds; later cells only widen it.
        /// </summary>
        private void generateTerrainAreas()
        {
            foreach (var cell in cells)
            {
                TerrainArea terrainArea = getTerrainArea(cell.area);
                if (terrainArea == null)
                {
                    terrainArea = new TerrainArea();
                    terrainArea.ID = cell.area.ID;
                    terrainArea.level = cell.area.level;
                    terrainArea._left = cell.x - gridCellSize.x / 2;
                    terrainArea._bottom = cell.z - gridCellSize.z / 2;
                    terrainArea._right = cell.x + gridCellSize.x / 2;
                    terrainArea._top = cell.z + gridCellSize.z / 2;
                    terrainArea.type = cell.area.type;
                    terrainAreas.Add(terrainArea);
                }

                if (cell.x - gridCellSize.x / 2 < terrainArea._left)
                {
                    terrainArea._left = cell.x - gridCellSize.x / 2;
                }

                if (cell.z - gridCellSize.z / 2 < terrainArea._bottom)
                {
                    terrainArea._bottom = cell.z - gridCellSize.z / 2;
                }

                if (cell.x + gridCellSize.x / 2 > terrainArea._right)
                {
                    terrainArea._right = cell.x + gridCellSize.x / 2;
                }

                if (cell.z + gridCellSize.z / 2 > terrainArea._top)
                {
                    terrainArea._top = cell.z + gridCellSize.z / 2;
                }
            }
        }

        /// <summary>
        /// Links each cell to its four neighbours through Cell.touches; a side without a neighbour
        /// stays null, which spawnEmitters reads as an open edge for supports, fences and room
        /// walls. Each lookup scans all cells, so this is quadratic.
        /// </summary>
        private void generateNeighbours()
        {
            foreach (var cell in cells)
            {
                cell.leftCell = GetNeighbourCell(cell, Cell.Direction.Left);
                cell.rightCell = GetNeighbourCell(cell, Cell.Direction.Right);
                cell.bottomCell = GetNeighbourCell(cell, Cell.Direction.Bottom);
                cell.topCell = GetNeighbourCell(cell, Cell.Direction.Top);
            }
        }

        private void findConnectedAreas()
        {
        }

        /// <summary>
        /// findConnectionCells asks this of the lower cell, on the side away from the higher
        /// neighbour, before placing stairs. A cell that already has stairs never qualifies. For
        /// room and area cells, the neighbour on that side and a pair beside both of them, on
        /// either flank, must share the level and have no stairs, forming a 2 by 2 block with the
        /// cell. Any other type returns false.
        /// </summary>
        private bool HasSpaceAround(Cell cell, Cell.Direction direction)
        {
            if (cell.hasStairs())
            {
                return false;
            }

            switch (cell.type)
            {
                case Area.Type.Area:
                case Area.Type.Room:
                    switch (direction)
                    {
                        case Cell.Direction.Top:
                            if (cell.topCell == null)
                            {
                                return false;
                            }

                            // Example for Top: the cell, topCell, rightCell and topCell.rightCell
                            // all on one level and without stairs give true; if the right pair
                            // fails, the left pair is tried.
                            return cell.topCell != null && cell.topCell.level == cell.level &&
                                   cell.topCell.hasStairs() == false
                                   &&
                                   ((cell.rightCell != null && cell.rightCell.level == cell.level &&
                                     cell.topCell.rightCell != null && cell.topCell.rightCell.level == cell.level &&
                                     cell.rightCell.hasStairs() == false && cell.topCell.rightCell.hasStairs() == false) ||
                                    (cell.leftCell != null && cell.leftCell.level == cell.level &&
                                     cell.topCell.leftCell != null && cell.topCell.leftCell.level == cell.level &&
                                     cell.leftCell.hasStairs() == false && cell.topCell.leftCell.hasStairs() == false));
                        case Cell.Direction.Bottom:
                            if (cell.bottomCell == null)
                            {
                                return false;
                            }

                            return cell.bottomCell != null && cell.bottomCell.level == cell.level &&
                                   cell.bottomCell.hasStairs() == false
                                   &&
                                   ((cell.rightCell != null && cell.rightCell.level == cell.level &&
                                     cell.bottomCell.rightCell != null && cell.bottomCell.rightCell.level == cell.level &&
                                     cell.rightCell.hasStairs() == false && cell.bottomCell.rightCell.hasStairs() == false) ||
                                    (cell.leftCell != null && cell.leftCell.level == cell.level &&
                                     cell.bottomCell.leftCell != null && cell.bottomCell.leftCell.level == cell.level &&
                                     cell.leftCell.hasStairs() == false && cell.bottomCell.leftCell.hasStairs() == false));
                        case Cell.Direction.Left:
                            if (cell.leftCell == null)
                            {
                                return false;
                            }

                            return cell.leftCell != null && cell.leftCell.level == cell.level &&
                                   cell.leftCell.hasStairs() == false
                                   &&
                                   ((cell.topCell != null && cell.topCell.level == cell.level &&
                                     cell.leftCell.topCell != null && cell.leftCell.topCell.level == cell.level &&
                                     cell.topCell.hasStairs() == false && cell.leftCell.topCell.hasStairs() == false) ||
                                    (cell.bottomCell != null && cell.bottomCell.level == cell.level &&
                                     cell.leftCell.bottomCell != null && cell.leftCell.bottomCell.level == cell.level &&
                                     cell.bottomCell.hasStairs() == false && cell.leftCell.bottomCell.hasStairs() == false));
                        case Cell.Direction.Right:
                            if (cell.rightCell == null)
                            {
                                return false;
                            }

                            return cell.rightCell != null && cell.rightCell.level == cell.level &&
                                   cell.rightCell.hasStairs() == false &&
                                   ((cell.topCell != null && cell.topCell.level == cell.level &&
                                     cell.rightCell.topCell != null && cell.rightCell.topCell.level == cell.level &&
                                     cell.topCell.hasStairs() == false && cell.rightCell.topCell.hasStairs() == false) ||
                                    (cell.bottomCell != null && cell.bottomCell.level == cell.level &&
                                     cell.rightCell.bottomCell != null &&
                                     cell.rightCell.bottomCell.level == cell.level && cell.bottomCell.hasStairs() == false && cell.rightCell.bottomCell.hasStairs() == false));
                    }

                    break;
                // Corridor cells need only the direct neighbour at the same level; stairs on it
                // are not checked.
                case Area.Type.Corridor:
                    switch (direction)
                    {
                        case Cell.Direction.Top:
                            return cell.topCell != null && cell.topCell.level == cell.level;
                        case Cell.Direction.Bottom:
                            return cell.bottomCell != null && cell.bottomCell.level == cell.level;
                        case Cell.Direction.Left:
                            return cell.leftCell != null && cell.leftCell.level == cell.level;
                        case Cell.Direction.Right:
                            return cell.rightCell != null && cell.rightCell.level == cell.level;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Classifies each border between a cell of the given type and a neighbour from another
        /// area, storing a Connection record that spawnEmitters reads. A level change gives
        /// HalfWall, upgraded to Stairs when the lower cell has free space behind it; an Area or
        /// Room cell beside a same-level Corridor gets a Door; anything else is a Wall. ConnectTo
        /// is called whenever stairs or a door are chosen, and each such choice first requires
        /// IsConnectedTo to be false in both directions.
        /// </summary>
        private void findConnectionCells(Area.Type cellType)
        {
            foreach (var cell in cells)
            {
                if (cell.type == cellType)
                {
                    if (cell.topCell != null && cell.topCell.area.ID != cell.area.ID)
                    {
                        // Area-level list: the neighbouring area is added once per pair, guarded
                        // by HasConnection, before anything about this border is decided.
                        if (!cell.area.HasConnection(cell.topCell.area))
                        {
                            Connection c = new Connection();
                            c.area = cell.topCell.area;
                            cell.area.connections.Add(c);
                        }

                        Cell.ConnectionType connectionType = Cell.ConnectionType.None;

                        Connection connection = new Connection();
                        bool emitScriptManually = false;

                        // Heights differ: HalfWall is the default until stairs are shown to fit.
                        if (cell.topCell.level != cell.level)
                        {
                            connectionType = Cell.ConnectionType.HalfWall;

                            // Neighbour is higher, so this cell is the lower one: stairs need free
                            // space on its Bottom side, away from the higher cell, and the record
                            // falls through to the default below, stored on this cell with
                            // direction Top.
                            if (cell.topCell.level > cell.level)
                            {
                                if (HasSpaceAround(cell, Cell.Direction.Bottom) &&
                                    cell.area.IsConnectedTo(cell.topCell.area) == false &&
                                    cell.topCell.area.IsConnectedTo(cell.area) == false)
                                {
                                    connectionType = Cell.ConnectionType.Stairs;
                                    cell.area.ConnectTo(cell.topCell.area, cell);
                                }
                            }
                            else
                            {
                                // Neighbour is lower: the free-space test and the record go to
                                // topCell, pointing Bottom back at this cell. Stairs records thus
                                // always sit on the lower cell, facing the higher one.
                                if (HasSpaceAround(cell.topCell, Cell.Direction.Top) &&
                                    cell.area.IsConnectedTo(cell.topCell.area) == false &&
                                    cell.topCell.area.IsConnectedTo(cell.area) == false)
                                {
                                    connectionType = Cell.ConnectionType.Stairs;
                                    cell.area.ConnectTo(cell.topCell.area, cell);
                                    connection.type = connectionType;
                                    connection.direction = Cell.Direction.Bottom;
                                    connection.area = cell.area;
                                    connection.cell = cell;
                                    cell.topCell.connections.Add(connection);
                                    emitScriptManually = true;
                                }
                            }
                        }
                        else if (cell.area.IsConnectedTo(cell.topCell.area) == false &&
                                 cell.topCell.area.IsConnectedTo(cell.area) == false &&
                                 (cell.type == Area.Type.Area || cell.type == Area.Type.Room) && cell.topCell.type == Area.Type.Corridor)
                        {
                            // Same level, this cell is an Area or Room and the neighbour a
                            // Corridor: a door. Door records point the opposite way from the
                            // neighbour (Bottom for a top neighbour), and the wall checks in
                            // spawnEmitters look doors up by that opposite direction. Corridor
                            // cells never pass the type test, so doors are always recorded on the
                            // room or area side.
                            connectionType = Cell.ConnectionType.Door;
                            cell.area.ConnectTo(cell.topCell.area, cell);
                            connection.type = connectionType;
                            connection.direction = Cell.Direction.Bottom;
                            connection.area = cell.topCell.area;
                            connection.cell = cell.topCell;

                            cell.connections.Add(connection);
                            emitScriptManually = true;
                        }
                        else
                        {
                            // Same level but no door allowed, including when the two areas already
                            // had a door or stairs chosen, so the border is a full wall.
                            connectionType = Cell.ConnectionType.Wall;
                        }

                        // emitScriptManually marks a record already stored in a non-default way;
                        // otherwise the record goes on this cell, pointing toward the neighbour.
                        if (!emitScriptManually)
                        {
                            connection.type = connectionType;
                            connection.direction = Cell.Direction.Top;
                            connection.area = cell.topCell.area;
                            connection.cell = cell.topCell;
                            cell.connections.Add(connection);
                        }
                    }

                    // The bottom, left and right blocks repeat the top block with directions
                    // mirrored: the free-space side, the record direction and the cell holding a
                    // stairs record swap accordingly.
                    if (cell.bottomCell != null && cell.bottomCell.area.ID != cell.area.ID)
                    {
                        if (!cell.area.HasConnection(cell.bottomCell.area))
                        {
                            Connection c = new Connection();
                            c.area = cell.bottomCell.area;
                            cell.area.connections.Add(c);
                        }

                        Cell.ConnectionType connectionType = Cell.ConnectionType.None;

                        Connection connection = new Connection();
                        bool emitScriptManually = false;

                        if (cell.bottomCell.level != cell.level)
                        {
                            connectionType = Cell.ConnectionType.HalfWall;

                            if (cell.bottomCell.level > cell.level)
                            {
                                if (HasSpaceAround(cell, Cell.Direction.Top) &&
                                    cell.area.IsConnectedTo(cell.bottomCell.area) == false &&
                                    cell.bottomCell.area.IsConnectedTo(cell.area) == false)
                                {
                                    connectionType = Cell.ConnectionType.Stairs;
                                    cell.area.ConnectTo(cell.bottomCell.area, cell);
                                }
                            }
                            else
                            {
                                if (HasSpaceAround(cell.bottomCell, Cell.Direction.Bottom) &&
                                    cell.area.IsConnectedTo(cell.bottomCell.area) == false &&
                                    cell.bottomCell.area.IsConnectedTo(cell.area) == false)
                                {
                                    connectionType = Cell.ConnectionType.Stairs;
                                    cell.area.ConnectTo(cell.bottomCell.area, cell);
                                    connection.type = connectionType;
                                    connection.direction = Cell.Direction.Top;
                                    connection.area = cell.area;
                                    connection.cell = cell;
                                    cell.bottomCell.connections.Add(connection);
                                    emitScriptManually = true;
                                }
                            }
                        }
                        else if (cell.area.IsConnectedTo(cell.bottomCell.area) == false &&
                                 cell.bottomCell.area.IsConnectedTo(cell.area) == false &&
                                 (cell.type == Area.Type.Area || cell.type == Area.Type.Room) && cell.bottomCell.type == Area.Type.Corridor)
                        {
                            connectionType = Cell.ConnectionType.Door;
                            cell.area.ConnectTo(cell.bottomCell.area, cell);
                            connection.type = connectionType;
                            connection.direction = Cell.Direction.Top;
                            connection.area = cell.bottomCell.area;
                            connection.cell = cell.bottomCell;

                            cell.connections.Add(connection);
                            emitScriptManually = true;
                        }
                        else
                        {
                            connectionType = Cell.ConnectionType.Wall;
                        }

                        if (!emitScriptManually)
                        {
                            connection.type = connectionType;
                            connection.direction = Cell.Direction.Bottom;
                            connection.area = cell.bottomCell.area;
                            connection.cell = cell.bottomCell;
                            cell.connections.Add(connection);
                        }
                    }

                    if (cell.leftCell != null && cell.leftCell.area.ID != cell.area.ID)
                    {
                        if (!cell.area.HasConnection(cell.leftCell.area))
                        {
                            Connection c = new Connection();
                            c.area = cell.leftCell.area;
                            cell.area.connections.Add(c);
                        }

                        Cell.ConnectionType connectionType = Cell.ConnectionType.None;

                        Connection connection = new Connection();
                        bool emitScriptManually = false;

                        if (cell.leftCell.level != cell.level)
                        {
                            connectionType = Cell.ConnectionType.HalfWall;

                            // Example: a left neighbour one level up puts Stairs on this cell with
                            // direction Left, provided this cell has free space on its Right side.
                            if (cell.leftCell.level > cell.level)
                            {
                                if (HasSpaceAround(cell, Cell.Direction.Right) &&
                                    cell.area.IsConnectedTo(cell.leftCell.area) == false &&
                                    cell.leftCell.area.IsConnectedTo(cell.area) == false)
                                {
                                    connectionType = Cell.ConnectionType.Stairs;
                                    cell.area.ConnectTo(cell.leftCell.area, cell);
                                }
                            }
                            else
                            {
                                if (HasSpaceAround(cell.leftCell, Cell.Direction.Left) &&
                                    cell.area.IsConnectedTo(cell.leftCell.area) == false &&
                                    cell.leftCell.area.IsConnectedTo(cell.area) == false)
                                {
                                    connectionType = Cell.ConnectionType.Stairs;
                                    cell.area.ConnectTo(cell.leftCell.area, cell);
                                    connection.type = connectionType;
                                    connection.direction = Cell.Direction.Right;
                                    connection.area = cell.area;
                                    connection.cell = cell;
                                    cell.leftCell.connections.Add(connection);
                                    emitScriptManually = true;
                                }
                            }
                        }
                        else if (cell.area.IsConnectedTo(cell.leftCell.area) == false &&
                                 cell.leftCell.area.IsConnectedTo(cell.area) == false &&
                                 (cell.type == Area.Type.Area || cell.type == Area.Type.Room) && cell.leftCell.type == Area.Type.Corridor)
                        {
                            connectionType = Cell.ConnectionType.Door;
                            cell.area.ConnectTo(cell.leftCell.area, cell);
                            connection.type = connectionType;
                            connection.direction = Cell.Direction.Right;
                            connection.area = cell.leftCell.area;
                            connection.cell = cell.leftCell;

                            cell.connections.Add(connection);
                            emitScriptManually = true;
                        }
                        else
                        {
                            connectionType = Cell.ConnectionType.Wall;
                        }

                        if (!emitScriptManually)
                        {
                            connection.type = connectionType;
                            connection.direction = Cell.Direction.Left;
                            connection.area = cell.leftCell.area;
                            connection.cell = cell.leftCell;
                            cell.connections.Add(connection);
                        }
                    }

                    if (cell.rightCell != null && cell.rightCell.area.ID != cell.area.ID)
                    {
                        if (!cell.area.HasConnection(cell.rightCell.area))
                        {
                            Connection c = new Connection();
                            c.area = cell.rightCell.area;
                            cell.area.connections.Add(c);
                        }


                        Cell.ConnectionType connectionType = Cell.ConnectionType.None;

                        Connection connection = new Connection();
                        bool emitScriptManually = false;

                        if (cell.rightCell.level != cell.level)
                        {
                            connectionType = Cell.ConnectionType.HalfWall;

                            if (cell.rightCell.level > cell.level)
                            {
                                if (HasSpaceAround(cell, Cell.Direction.Left) &&
                                    cell.area.IsConnectedTo(cell.rightCell.area) == false &&
                                    cell.rightCell.area.IsConnectedTo(cell.area) == false)
                                {
                                    connectionType = Cell.ConnectionType.Stairs;
                                    cell.area.ConnectTo(cell.rightCell.area, cell);
                                }
                            }
                            else
                            {
                                // Right neighbour lower: the stairs record goes to rightCell with
                                // direction Left, pointing back at this cell, after checking
                                // rightCell has space further Right.
                                if (HasSpaceAround(cell.rightCell, Cell.Direction.Right) &&
                                    cell.area.IsConnectedTo(cell.rightCell.area) == false &&
                                    cell.rightCell.area.IsConnectedTo(cell.area) == false)
                                {
                                    connectionType = Cell.ConnectionType.Stairs;
                                    cell.area.ConnectTo(cell.rightCell.area, cell);
                                    connection.type = connectionType;
                                    connection.direction = Cell.Direction.Left;
                                    connection.area = cell.area;
                                    connection.cell = cell;
                                    cell.rightCell.connections.Add(connection);
                                    emitScriptManually = true;
                                }
                            }
                        }
                        else if (cell.area.IsConnectedTo(cell.rightCell.area) == false &&
                                 cell.rightCell.area.IsConnectedTo(cell.area) == false &&
                                 (cell.type == Area.Type.Area || cell.type == Area.Type.Room) && cell.rightCell.type == Area.Type.Corridor)
                        {
                            connectionType = Cell.ConnectionType.Door;
                            cell.area.ConnectTo(cell.rightCell.area, cell);
                            connection.type = connectionType;
                            connection.direction = Cell.Direction.Left;
                            connection.area = cell.rightCell.area;
                            connection.cell = cell.rightCell;

                            cell.connections.Add(connection);
                            emitScriptManually = true;
                        }
                        else
                        {
                            connectionType = Cell.ConnectionType.Wall;
                        }

                        if (!emitScriptManually)
                        {
                            connection.type = connectionType;
                            connection.direction = Cell.Direction.Right;
                            connection.area = cell.rightCell.area;
                            connection.cell = cell.rightCell;
                            cell.connections.Add(connection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first existing cell whose footprint overlaps the candidate's, both sized by
        /// gridCellSize. Rect.Overlaps compares with strict inequalities, so cells that only share
        /// an edge do not count and grid-snapped neighbours are accepted.
        /// </summary>
        private Cell GetOverlappingCell(Cell cell)
        {
            foreach (var cell1 in cells)
            {
                Rect rect1 = new Rect(cell.x, cell.z, gridCellSize.x, gridCellSize.z);
                Rect rect2 = new Rect(cell1.x, cell1.z, gridCellSize.x, gridCellSize.z);
                if (rect1.Overlaps(rect2))
                {
                    return cell1;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes every child of root at once; counting down keeps the remaining indices valid as
        /// each child disappears. DestroyImmediate acts right away, also outside Play mode, so
        /// Render's new objects never mix with old ones.
        /// </summary>
        public void destroyDungeon()
        {
            for (var i = (root.childCount - 1); i >= 0; i--)
            {
                DestroyImmediate(root.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Case-insensitive match on the emitter label, so halfWall also finds HalfWall or
        /// halfwall; the first match wins, and null makes spawnEmitters skip that piece.
        /// </summary>
        private Emitter FindEmitter(string name)
        {
            foreach (var emitter in themeAsset.emitters)
            {
                if (emitter.label != null && emitter.label.ToLower() == name.ToLower())
                {
                    return emitter;
                }
            }

            return null;
        }

        /// <summary>
        /// Four level heights below zero; e.g. gridCellSize.y 3 gives -12.
        /// </summary>
        public float getLowestPoint()
        {
            return -gridCellSize.y * 4;
        }

        /// <summary>
        /// True when the cell holds a record with this direction and type; spawnEmitters uses it
        /// with the opposite-direction convention for doors.
        /// </summary>
        private bool HasConnectionInDirection(Cell cell, Cell.Direction direction, Cell.ConnectionType connectionType)
        {
            foreach (var connection in cell.connections)
            {
                if (connection.direction == direction && connection.type == connectionType)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks every cell and spawns the theme's pieces: floor, base supports on open edges,
        /// border pieces from the connection records, one centre piece per area, the start and end
        /// markers, then walls and separators for rooms or fences for areas and corridors. Each
        /// piece is looked up once by label and skipped when absent. Facing follows one mapping:
        /// Left looks forward, Right back, Bottom left and Top right.
        /// </summary>
        private void spawnEmitters()
        {
            Emitter wallEmitter = FindEmitter("wall");
            Emitter halfWallEmitter = FindEmitter("halfWall");
            Emitter baseSupportEmitter = FindEmitter("baseSupport");
            Emitter doorEmitter = FindEmitter("door");
            Emitter wallSeparatorEmitter = FindEmitter("wallSeparator");
            Emitter floorEmitter = FindEmitter("floor");
            Emitter fenceEmitter = FindEmitter("fence");
            Emitter fenceSeparatorEmitter = FindEmitter("fenceSeparator");
            Emitter stairEmitter = FindEmitter("stairs");
            Emitter startEmitter = FindEmitter("start");
            Emitter endEmitter = FindEmitter("end");
            Emitter centerEmitter = FindEmitter("center");

            bool startEmitted = false;
            bool endEmitted = false;
            // rotation is shared by all spawns and keeps whatever SetLookRotation set last, so
            // pieces spawned without setting it, such as the centre, start and end markers, take
            // the most recent facing.
            Quaternion rotation = spawnerObject.transform.rotation;

            foreach (var cell in cells)
            {
                if (floorEmitter != null)
                {
                    // Floor pieces use spawnerObject's own rotation and are spawned for every
                    // cell.
                    generateEmitter(cell, floorEmitter, Spawner.Side.None, cell.getPosition(),
                        spawnerObject.transform.rotation);
                }

                if (baseSupportEmitter != null)
                {
                    Vector3 position = cell.getPosition();
                    // Supports sit two level heights below the cell, one per side with no
                    // neighbour.
                    position.y -= gridCellSize.y * 2;
                    if (cell.leftCell == null)
                    {
                        rotation.SetLookRotation(Vector3.forward);
                        generateEmitter(cell, baseSupportEmitter, Spawner.Side.Left, position, rotation);
                    }

                    if (cell.rightCell == null)
                    {
                        rotation.SetLookRotation(Vector3.back);
                        generateEmitter(cell, baseSupportEmitter, Spawner.Side.Right, position, rotation);
                    }

                    if (cell.bottomCell == null)
                    {
                        rotation.SetLookRotation(Vector3.left);
                        generateEmitter(cell, baseSupportEmitter, Spawner.Side.Bottom, position, rotation);
                    }

                    if (cell.topCell == null)
                    {
                        rotation.SetLookRotation(Vector3.right);
                        generateEmitter(cell, baseSupportEmitter, Spawner.Side.Top, position, rotation);
                    }
                }

                foreach (var connection in cell.connections)
                {
                    // Top border records: only a higher neighbour is handled in the level-change
                    // branch, so the lower side of a step spawns nothing from here; a same-level
                    // Door record takes the else branch.
                    if (connection.direction == Cell.Direction.Top && cell.topCell != null)
                    {
                        if (cell.topCell.level != cell.level)
                        {
                            if (cell.topCell.level > cell.level)
                            {
                                rotation.SetLookRotation(Vector3.right);
                                // Stairs on this lower cell, then a door piece on the higher cell
                                // facing back toward the stairs, and a separator at that cell's
                                // corner offset by +x/2 and -z/2.
                                if (connection.type == Cell.ConnectionType.Stairs)
                                {
                                    if (stairEmitter != null)
                                    {
                                        generateEmitter(cell, stairEmitter, Spawner.Side.Bottom, cell.getPosition(), rotation);
                                        if (doorEmitter != null)
                                        {
                                            rotation.SetLookRotation(Vector3.left);
                                            generateEmitter(cell.topCell, doorEmitter, Spawner.Side.Bottom, cell.topCell.getPosition(), rotation);

                                            if (wallSeparatorEmitter != null)
                                            {
                                                Vector3 newPos = cell.topCell.getPosition();
                                                newPos.x += gridCellSize.x / 2;
                                                newPos.z -= gridCellSize.z / 2;
                                                generateEmitter(cell.topCell, wallSeparatorEmitter, Spawner.Side.Bottom, newPos, rotation);
                                            }
                                        }

                                    }
                                }

                                // HalfWall on this cell; the full wall on the higher cell is
                                // skipped when cell.hasStairs() is true. The extra separator at
                                // the other corner appears only when this cell has no left
                                // neighbour and the higher cell's left neighbour exists and is not
                                // an Area.
                                if (connection.type == Cell.ConnectionType.HalfWall)
                                {
                                    if (halfWallEmitter != null)
                                    {
                                        generateEmitter(cell, halfWallEmitter, Spawner.Side.Bottom, cell.getPosition(), rotation);
                                        if (wallEmitter != null && cell.hasStairs() == false)
                                        {
                                            rotation.SetLookRotation(Vector3.left);
                                            generateEmitter(cell.topCell, wallEmitter, Spawner.Side.Bottom, cell.topCell.getPosition(), rotation);

                                            if (wallSeparatorEmitter != null)
                                            {
                                                Vector3 newPos = cell.topCell.getPosition();
                                                newPos.x += gridCellSize.x / 2;
                                                newPos.z -= gridCellSize.z / 2;
                                                generateEmitter(cell.topCell, wallSeparatorEmitter, Spawner.Side.Bottom, newPos, rotation);
                                                if (cell.leftCell == null && cell.topCell.leftCell != null && cell.topCell.leftCell.type != Area.Type.Area)
                                                {
                                                    newPos = cell.topCell.getPosition();
                                                    newPos.x -= gridCellSize.x / 2;
                                                    newPos.z -= gridCellSize.z / 2;
                                                    generateEmitter(cell.topCell, wallSeparatorEmitter, Spawner.Side.Bottom, newPos, rotation);
                                                }
                                            }
                                        }
                                    }
                                }


                            }
                        }
                        else if (connection.type == Cell.ConnectionType.Door)
                        {
                            if (doorEmitter != null)
                            {
                                rotation.SetLookRotation(Vector3.left);
                                generateEmitter(cell, doorEmitter, Spawner.Side.Bottom, cell.getPosition(), rotation);
                                if (wallSeparatorEmitter != null)
                                {
                                    Vector3 newPos = cell.getPosition();
                                    newPos.x += gridCellSize.x / 2;
                                    newPos.z -= gridCellSize.z / 2;
                                    generateEmitter(cell, wallSeparatorEmitter, Spawner.Side.Bottom, newPos, rotation);
                                }
                            }
                        }
                    }

                    // Bottom border: mirrors the Top block, with stairs facing left, the door or
                    // wall on the higher cell facing right, and separators at +x/2, +z/2.
                    if (connection.direction == Cell.Direction.Bottom && cell.bottomCell != null)
                    {
                        if (cell.bottomCell.level != cell.level)
                        {
                            if (cell.bottomCell.level > cell.level)
                            {
                                rotation.SetLookRotation(Vector3.left);
                                if (connection.type == Cell.ConnectionType.Stairs)
                                {
                                    if (stairEmitter != null)
                                    {
                                        generateEmitter(cell, stairEmitter, Spawner.Side.Top, cell.getPosition(), rotation);
                                        if (doorEmitter != null)
                                        {
                                            rotation.SetLookRotation(Vector3.right);
                                            Vector3 pos = cell.bottomCell.getPosition();
                                            generateEmitter(cell.bottomCell, doorEmitter, Spawner.Side.Top, pos, rotation);

                                            if (wallSeparatorEmitter != null)
                                            {
                                                pos = cell.bottomCell.getPosition();
                                                pos.x += gridCellSize.x / 2;
                                                pos.z += gridCellSize.z / 2;
                                                generateEmitter(cell.bottomCell, wallSeparatorEmitter, Spawner.Side.Bottom, pos, rotation);
                                            }
                                        }

                                    }
                                }

                                if (connection.type == Cell.ConnectionType.HalfWall)
                                {
                                    if (halfWallEmitter != null)
                                    {
                                        generateEmitter(cell, halfWallEmitter, Spawner.Side.Top, cell.getPosition(), rotation);
                                        if (wallEmitter != null && cell.hasStairs() == false)
                                        {
                                            rotation.SetLookRotation(Vector3.right);
                                            generateEmitter(cell.bottomCell, wallEmitter, Spawner.Side.Top, cell.bottomCell.getPosition(), rotation);

                                            if (wallSeparatorEmitter != null)
                                            {
                                                Vector3 pos = cell.bottomCell.getPosition();
                                                pos.x += gridCellSize.x / 2;
                                                pos.z += gridCellSize.z / 2;
                                                generateEmitter(cell.bottomCell, wallSeparatorEmitter, Spawner.Side.Bottom, pos, rotation);
                                            }
                                        }
                                    }
                                }


                            }
                        }
                        else if (connection.type == Cell.ConnectionType.Door)
                        {
                            if (doorEmitter != null)
                            {
                                rotation.SetLookRotation(Vector3.right);
                                generateEmitter(cell, doorEmitter, Spawner.Side.Top, cell.getPosition(), rotation);
                                if (wallSeparatorEmitter != null)
                                {
                                    Vector3 pos = cell.getPosition();
                                    pos.x -= gridCellSize.x / 2;
                                    pos.z += gridCellSize.z / 2;
                                    generateEmitter(cell, wallSeparatorEmitter, Spawner.Side.Bottom, pos, rotation);
                                }
                            }
                        }
                    }

                    // Left border: stairs face forward and the door or wall on the higher left
                    // cell faces back, with its separator at +x/2, +z/2 of that cell.
                    if (connection.direction == Cell.Direction.Left && cell.leftCell != null)
                    {
                        if (cell.leftCell.level != cell.level)
                        {
                            if (cell.leftCell.level > cell.level)
                            {
                                rotation.SetLookRotation(Vector3.forward);
                                if (connection.type == Cell.ConnectionType.Stairs)
                                {
                                    if (stairEmitter != null)
                                    {
                                        generateEmitter(cell, stairEmitter, Spawner.Side.Left, cell.getPosition(), rotation);
                                        if (doorEmitter != null)
                                        {
                                            rotation.SetLookRotation(Vector3.back);
                                            generateEmitter(cell.leftCell, doorEmitter, Spawner.Side.Right, cell.leftCell.getPosition(), rotation);
                                            if (wallSeparatorEmitter != null)
                                            {
                                                Vector3 pos = cell.leftCell.getPosition();
                                                pos.x += gridCellSize.x / 2;
                                                pos.z += gridCellSize.z / 2;
                                                generateEmitter(cell.leftCell, wallSeparatorEmitter, Spawner.Side.Right, pos, rotation);
                                            }
                                        }

                                    }
                                }

                                if (connection.type == Cell.ConnectionType.HalfWall)
                                {
                                    if (halfWallEmitter != null)
                                    {
                                        generateEmitter(cell, halfWallEmitter, Spawner.Side.Left, cell.getPosition(), rotation);
                                        if (wallEmitter != null && cell.hasStairs() == false)
                                        {
                                            rotation.SetLookRotation(Vector3.back);
                                            generateEmitter(cell.leftCell, wallEmitter, Spawner.Side.Right, cell.leftCell.getPosition(), rotation);

                                            if (wallSeparatorEmitter != null)
                                            {
                                                Vector3 pos = cell.leftCell.getPosition();
                                                pos.x += gridCellSize.x / 2;
                                                pos.z += gridCellSize.z / 2;
                                                generateEmitter(cell.leftCell, wallSeparatorEmitter, Spawner.Side.Right, pos, rotation);
                                            }
                                        }
                                    }
                                }


                            }
                        }
                        else if (connection.type == Cell.ConnectionType.Door)
                        {
                            if (doorEmitter != null)
                            {
                                rotation.SetLookRotation(Vector3.back);
                                generateEmitter(cell, doorEmitter, Spawner.Side.Right, cell.getPosition(), rotation);

                                if (wallSeparatorEmitter != null)
                                {
                                    Vector3 pos = cell.getPosition();
                                    pos.x += gridCellSize.x / 2;
                                    pos.z += gridCellSize.z / 2;
                                    generateEmitter(cell, wallSeparatorEmitter, Spawner.Side.Right, pos, rotation);
                                }
                            }
                        }
                    }

                    // Right border: stairs face back and the door or wall on the higher right cell
                    // faces forward, with its separator at -x/2, -z/2.
                    if (connection.direction == Cell.Direction.Right && cell.rightCell != null)
                    {
                        if (cell.rightCell.level != cell.level)
                        {
                            if (cell.rightCell.level > cell.level)
                            {
                                rotation.SetLookRotation(Vector3.back);
                                if (connection.type == Cell.ConnectionType.Stairs)
                                {
                                    if (stairEmitter != null)
                                    {
                                        generateEmitter(cell, stairEmitter, Spawner.Side.Right, cell.getPosition(), rotation);
                                        if (doorEmitter != null)
                                        {
                                            rotation.SetLookRotation(Vector3.forward);
                                            generateEmitter(cell.rightCell, doorEmitter, Spawner.Side.Left, cell.rightCell.getPosition(), rotation);

                                            if (wallSeparatorEmitter != null)
                                            {
                                                Vector3 pos = cell.rightCell.getPosition();
                                                pos.x -= gridCellSize.x / 2;
                                                pos.z -= gridCellSize.z / 2;
                                                generateEmitter(cell.rightCell, wallSeparatorEmitter, Spawner.Side.Left, pos, rotation);
                                            }
                                        }

                                    }
                                }

                                if (connection.type == Cell.ConnectionType.HalfWall)
                                {
                                    if (halfWallEmitter != null)
                                    {
                                        generateEmitter(cell, halfWallEmitter, Spawner.Side.Right, cell.getPosition(), rotation);
                                        if (wallEmitter != null && cell.hasStairs() == false)
                                        {

                                            rotation.SetLookRotation(Vector3.forward);
                                            generateEmitter(cell.rightCell, wallEmitter, Spawner.Side.Left, cell.rightCell.getPosition(), rotation);

                                            if (wallSeparatorEmitter != null)
                                            {
                                                Vector3 pos = cell.rightCell.getPosition();
                                                pos.x -= gridCellSize.x / 2;
                                                pos.z -= gridCellSize.z / 2;
                                                generateEmitter(cell.rightCell, wallSeparatorEmitter, Spawner.Side.Left, pos, rotation);
                                            }
                                        }
                                    }
                                }


                            }
                        }
                        else if (connection.type == Cell.ConnectionType.Door)
                        {
                            if (doorEmitter != null)
                            {
                                rotation.SetLookRotation(Vector3.forward);
                                generateEmitter(cell, doorEmitter, Spawner.Side.Left, cell.getPosition(), rotation);
                                if (wallSeparatorEmitter != null)
                                {
                                    Vector3 pos = cell.getPosition();
                                    pos.x -= gridCellSize.x / 2;
                                    pos.z -= gridCellSize.z / 2;
                                    generateEmitter(cell, wallSeparatorEmitter, Spawner.Side.Left, pos, rotation);
                                }
                            }
                        }
                    }
                }

                // Area center spawn
                if (centerEmitter != null)
                {
                    // CenterEmitted on the Area makes this run once per area however many of its
                    // cells are visited; the piece goes on the cell nearest the area's centre, not
                    // on the current cell.
                    if (!cell.area.CenterEmitted)
                    {
                        cell.area.CenterEmitted = true;
                        Cell centerCell = FindCenterCellInArea(cell.area);
                        generateEmitter(centerCell, centerEmitter, Spawner.Side.Top, centerCell.getPosition(), rotation);
                    }
                }


                if (cell.type == Area.Type.Room)
                {
                    if (startRoom != null)
                    {
                        if (cell.area.ID == startRoom.ID)
                        {
                            if (startEmitter != null)
                            {
                                if (startEmitted == false)
                                {
                                    // Each cell of the start room recomputes the best spawn cell
                                    // until the matching one is reached; startEmitted then stops
                                    // further checks, so one marker is spawned per run.
                                    if (cell.ID == FindBestSpawnCellInArea(cell.area).ID)
                                    {
                                        startEmitted = true;
                                        generateEmitter(cell, startEmitter, Spawner.Side.Top, cell.getPosition(),
                                            rotation);
                                    }
                                }
                            }
                        }
                    }

                    if (endRoom != null)
                    {
                        if (cell.area.ID == endRoom.ID)
                        {
                            if (endEmitter != null)
                            {
                                if (endEmitted == false)
                                {
                                    if (cell.ID == FindBestSpawnCellInArea(cell.area).ID)
                                    {
                                        endEmitted = true;
                                        generateEmitter(cell, endEmitter, Spawner.Side.Top, cell.getPosition(),
                                            rotation);
                                    }
                                }
                            }
                        }
                    }

                    // Room walls: a side gets a wall when it has no neighbour, or when the
                    // neighbour is of another type and this cell holds no door record in the
                    // opposite direction. Neighbours of the same type, including a different room,
                    // get no wall.
                    if (wallEmitter != null)
                    {
                        if (cell.leftCell == null || (cell.leftCell != null && cell.leftCell.type != cell.type && HasConnectionInDirection(cell, Cell.Direction.Right, Cell.ConnectionType.Door) == false))
                        {
                            rotation.SetLookRotation(Vector3.forward);
                            generateEmitter(cell, wallEmitter,Spawner.Side.Left,
                                cell.getPosition(), rotation);
                        }

                        if (cell.rightCell == null || (cell.rightCell != null && cell.rightCell.type != cell.type && HasConnectionInDirection(cell, Cell.Direction.Left, Cell.ConnectionType.Door) == false))
                        {
                            rotation.SetLookRotation(Vector3.back);
                            generateEmitter(cell, wallEmitter,Spawner.Side.Right,
                                cell.getPosition(), rotation);
                        }

                        if (cell.bottomCell == null || (cell.bottomCell != null && cell.bottomCell.type != cell.type && HasConnectionInDirection(cell, Cell.Direction.Top, Cell.ConnectionType.Door) == false))
                        {
                            rotation.SetLookRotation(Vector3.left);
                            generateEmitter(cell, wallEmitter,Spawner.Side.Bottom,
                                cell.getPosition(), rotation);
                        }

                        if (cell.topCell == null || (cell.topCell != null && cell.topCell.type != cell.type && HasConnectionInDirection(cell, Cell.Direction.Bottom, Cell.ConnectionType.Door) == false))
                        {
                            rotation.SetLookRotation(Vector3.right);
                            generateEmitter(cell, wallEmitter, Spawner.Side.Top,
                                cell.getPosition(), rotation);
                        }
                    }

                    // Separators go at the corner matching each walled side under the same
                    // conditions; pos is rebuilt from the cell before each later offset.
                    if (wallSeparatorEmitter != null)
                    {
                        Vector3 pos = cell.getPosition();
                        if (cell.leftCell == null || (cell.leftCell != null && cell.leftCell.type != cell.type && HasConnectionInDirection(cell, Cell.Direction.Right, Cell.ConnectionType.Door) == false))
                        {
                            pos.x -= gridCellSize.x / 2;
                            pos.z -= gridCellSize.z / 2;
                            rotation.SetLookRotation(Vector3.forward);
                            generateEmitter(cell, wallSeparatorEmitter,Spawner.Side.Left,
                                pos, rotation);
                        }

                        if (cell.rightCell == null || (cell.rightCell != null && cell.rightCell.type != cell.type && HasConnectionInDirection(cell, Cell.Direction.Left, Cell.ConnectionType.Door) == false))
                        {
                            pos = cell.getPosition();
                            pos.x += gridCellSize.x / 2;
                            pos.z += gridCellSize.z / 2;
                            rotation.SetLookRotation(Vector3.back);
                            generateEmitter(cell, wallSeparatorEmitter,Spawner.Side.Right,
                                pos, rotation);
                        }

                        if (cell.bottomCell == null || (cell.bottomCell != null && cell.bottomCell.type != cell.type && HasConnectionInDirection(cell, Cell.Direction.Top, Cell.ConnectionType.Door) == false))
                        {
                            pos = cell.getPosition();
                            pos.x += gridCellSize.x / 2;
                            pos.z -= gridCellSize.z / 2;
                            rotation.SetLookRotation(Vector3.left);
                            generateEmitter(cell, wallSeparatorEmitter, Spawner.Side.Bottom,
                                pos, rotation);
                        }

                        if (cell.topCell == null || (cell.topCell != null && cell.topCell.type != cell.type && HasConnectionInDirection(cell, Cell.Direction.Bottom, Cell.ConnectionType.Door) == false))
                        {
                            pos = cell.getPosition();
                            pos.x -= gridCellSize.x / 2;
                            pos.z += gridCellSize.z / 2;
                            rotation.SetLookRotation(Vector3.right);
                            generateEmitter(cell, wallSeparatorEmitter, Spawner.Side.Top,
                                pos, rotation);
                        }
                    }
                }
                else if (cell.type == Area.Type.Area || cell.type == Area.Type.Corridor)
                {
                    // Area and corridor cells get a wall toward a neighbouring Area cell unless
                    // that neighbour holds a door record pointing back at this cell, under the
                    // same opposite-direction convention.
                    if (wallEmitter != null)
                    {
                        if (cell.leftCell != null && cell.leftCell.type == Area.Type.Area && HasConnectionInDirection(cell.leftCell, Cell.Direction.Left, Cell.ConnectionType.Door) == false)
                        {
                            rotation.SetLookRotation(Vector3.forward);
                            generateEmitter(cell, wallEmitter,Spawner.Side.Left,
                                cell.getPosition(), rotation);
                        }

                        if (cell.rightCell != null && cell.rightCell.type == Area.Type.Area && HasConnectionInDirection(cell.rightCell, Cell.Direction.Right, Cell.ConnectionType.Door) == false)
                        {
                            rotation.SetLookRotation(Vector3.back);
                            generateEmitter(cell, wallEmitter,Spawner.Side.Right,
                                cell.getPosition(), rotation);
                        }

                        if (cell.bottomCell != null && cell.bottomCell.type == Area.Type.Area && HasConnectionInDirection(cell.bottomCell, Cell.Direction.Bottom, Cell.ConnectionType.Door) == false)
                        {
                            rotation.SetLookRotation(Vector3.left);
                            generateEmitter(cell, wallEmitter,Spawner.Side.Bottom,
                                cell.getPosition(), rotation);
                        }

                        if (cell.topCell != null && cell.topCell.type == Area.Type.Area && HasConnectionInDirection(cell.topCell, Cell.Direction.Top, Cell.ConnectionType.Door) == false)
                        {
                            rotation.SetLookRotation(Vector3.right);
                            generateEmitter(cell, wallEmitter, Spawner.Side.Top,
                                cell.getPosition(), rotation);
                        }
                    }

                    // Fences, and below them their separators, go on every side with no neighbour,
                    // the open outer edge of areas and corridors.
                    if (fenceEmitter != null)
                    {
                        if (cell.leftCell == null)
                        {
                            rotation.SetLookRotation(Vector3.forward);
                            generateEmitter(cell, fenceEmitter,Spawner.Side.Left,
                                cell.getPosition(), rotation);
                        }

                        if (cell.rightCell == null)
                        {
                            rotation.SetLookRotation(Vector3.back);
                            generateEmitter(cell, fenceEmitter, Spawner.Side.Right,
                                cell.getPosition(), rotation);
                        }

                        if (cell.bottomCell == null)
                        {
                            rotation.SetLookRotation(Vector3.left);
                            generateEmitter(cell, fenceEmitter, Spawner.Side.Bottom,
                                cell.getPosition(), rotation);
                        }

                        if (cell.topCell == null)
                        {
                            rotation.SetLookRotation(Vector3.right);
                            generateEmitter(cell, fenceEmitter, Spawner.Side.Top,
                                cell.getPosition(), rotation);
                        }
                    }

                    if (fenceSeparatorEmitter != null)
                    {
                        Vector3 pos = cell.getPosition();
                        if (cell.leftCell == null)
                        {
                            pos.x -= gridCellSize.x / 2;
                            pos.z -= gridCellSize.z / 2;
                            rotation.SetLookRotation(Vector3.forward);
                            generateEmitter(cell, fenceSeparatorEmitter, Spawner.Side.Left, pos,
                                rotation);
                        }

                        if (cell.rightCell == null)
                        {
                            pos = cell.getPosition();
                            pos.x += gridCellSize.x / 2;
                            pos.z += gridCellSize.z / 2;
                            rotation.SetLookRotation(Vector3.back);
                            generateEmitter(cell, fenceSeparatorEmitter, Spawner.Side.Right, pos,
                                rotation);
                        }

                        if (cell.bottomCell == null)
                        {
                            pos = cell.getPosition();
                            pos.x += gridCellSize.x / 2;
                            pos.z -= gridCellSize.z / 2;
                            rotation.SetLookRotation(Vector3.left);
                            generateEmitter(cell, fenceSeparatorEmitter, Spawner.Side.Bottom, pos,
                                rotation);
                        }

                        if (cell.topCell == null)
                        {
                            pos = cell.getPosition();
                            pos.x -= gridCellSize.x / 2;
                            pos.z += gridCellSize.z / 2;
                            rotation.SetLookRotation(Vector3.right);
                            generateEmitter(cell, fenceSeparatorEmitter, Spawner.Side.Top, pos,
                                rotation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the area's cell closest to Area.getCenterPosition(); ties keep the earlier cell
        /// because the comparison is strict. It returns null for an area without cells, but
        /// spawnEmitters calls it with a cell's own area, so at least that cell matches.
        /// </summary>
        private Cell FindCenterCellInArea(Area area)
        {
            Cell targetCell = null;
            foreach (var cell in cells)
            {
                if (cell.area.ID == area.ID)
                {
                    if (targetCell == null)
                    {
                        targetCell = cell;
                    }
                    if (Vector3.Distance(cell.getPosition(), area.getCenterPosition()) < Vector3.Distance(targetCell.getPosition(), area.getCenterPosition()))
                    {
                        targetCell = cell;
                    }
                }
            }

            return targetCell;
        }
        
        
        /// <summary>
        /// Preference order: the first cell with hasFullSpaceAround is returned at once; otherwise
        /// the last cell with hasSpaceAround; otherwise the area's first cell. The scan follows the
        /// order of cells, so repeated calls within a run give the same cell.
        /// </summary>
        private Cell FindBestSpawnCellInArea(Area area)
        {
            Cell targetCell = null;
            foreach (var cell in cells)
            {
                if (cell.area.ID == area.ID)
                {
                    if (targetCell == null)
                    {
                        targetCell = cell;
                    }

                    if (cell.hasSpaceAround())
                    {
                        targetCell = cell;
                    }
                    if (cell.hasFullSpaceAround())
                    {
                        return cell;
                    }
                }
            }

            return targetCell;
        }

        
        

        void OnDrawGizmos()
        {
        }

        /// <summary>
        /// First cell that Cell.touches reports on the given side, or null; which cell counts as
        /// touching on which side is decided by Cell.
        /// </summary>
        private Cell GetNeighbourCell(Cell cell, Cell.Direction direction)
        {
            foreach (var currentCell in cells)
            {
                if (currentCell.touches(cell, direction))
                {
                    return currentCell;
                }
            }

            return null;
        }

        /// <summary>
        /// Instantiates spawnerObject at the given pose, parents it under root and fills its
        /// Spawner with root, cell, side, this generator and the emitter's nodes before EmitNodes
        /// runs. spawnerObject needs a Spawner component, since the GetComponent result is used
        /// directly.
        /// </summary>
        private void generateEmitter(Cell cell, Emitter emitter, Spawner.Side side, Vector3 position, Quaternion rotation)
        {
            var obj = Instantiate(spawnerObject, position,
                rotation);
            // SetParent keeps the world pose by default, so the object stays where it was
            // instantiated and then follows root's tilt in Render.
            obj.transform.SetParent(root);
            Spawner spawner = obj.GetComponent<Spawner>();
            spawner.root = root;
            spawner.cell = cell;
            spawner.side = side;
            spawner.generator = this;
            spawner.nodes = emitter.nodes;
            spawner.EmitNodes();
        }

        private void createWalls()
        {
        }
        
        private void createFences()
        {
        }
    }
}
