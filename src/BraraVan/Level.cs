/*
 * Builds a dungeon level from square template parts read from text assets, and keeps lookups of
 * its parts, tiles and waypoints. Prepare must run first, to parse the chosen asset and normalize
 * the part weights. Generate then grows the level out from the origin by attaching parts whose
 * facing edges share an open tile, rings the walkable tiles with outer walls, links the walkable
 * tiles into a four-way waypoint graph, and asks Main.Inst to place enemies and items in each
 * part. DestroyWall lowers a wall stack and connects the tile once it is empty, and ClearDungeon
 * discards everything before the next Generate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using M = System.Math;
using Rnd = UnityEngine.Random;
using Text = UnityEngine.UI.Text;
using T = UnityEngine.Transform;
using PList = System.Collections.Generic.List<UnityEngine.GameObject>;
using TList = System.Collections.Generic.List<BraraVan.Level.Tile>;
using Helpers = BraraVan.Base.Helpers;

using BraraVan.Base;

namespace BraraVan {
    public class Level : MonoBehaviour {
        /// <summary>
        /// A parsed template: a spawn weight, enemy and item count ranges, partSize*partSize tile
        /// characters in row order, and open-edge masks for each side.
        /// </summary>
        public class TemplatePart {
            public int probability;
            public int enemiesMin;
            public int enemiesMax;
            public int itemsMin;
            public int itemsMax;
            public char[] data;
            /// <summary>
            /// Bit i is set when the i-th tile along that edge, walking clockwise, has height 0.
            /// Index 0 is the forward edge, then right, back and left, as in dirsPos3.
            /// </summary>
            public short[] sideBitmasks = new short[4];
            /// <summary>
            /// The same bits in reverse order, so an edge can be compared with the facing edge of a
            /// neighbour, which is walked the other way.
            /// </summary>
            public short[] sideBitmasksMirrored = new short[4];
        }

        /// <summary>
        /// One grid cell. height counts the wall objects stacked in walls, and wp is only ever
        /// assigned for cells of height 0.
        /// </summary>
        public class Tile {
            public Position3 pos3;
            public int height;
            public Vector3 worldPos;
            public Waypoint<Position3> wp;
            public GameObject floor;
            public PList walls;

            public Tile(Position3 pos3, Vector3 worldPos, int height, GameObject floor, List<GameObject> walls) {
                this.pos3 = pos3;
                this.worldPos = worldPos;
                this.height = height;
                this.floor = floor;
                this.walls = walls;
            }
        }

        /// <summary>
        /// A placed template at part-grid coordinates pos3, with its rotation in quarter turns and
        /// the tiles it created.
        /// </summary>
        public class Part {
            public TemplatePart template;
            public Position3 pos3;
            public int rot;
            public T trans;
            public List<Tile> tiles = new List<Tile>();

            public Part(TemplatePart template, Position3 pos3, int rot, T trans) {
                this.template = template;
                this.pos3 = pos3;
                this.rot = rot;
                this.trans = trans;
            }
        }

        /// <summary>
        /// Both tables use the order 0 forward, 1 right, 2 back, 3 left, so (d + 2) % 4 is the
        /// opposite side.
        /// </summary>
        public static readonly Vector3[] dirsVec3 = new Vector3[] { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };
        public static readonly Position3[] dirsPos3 = new Position3[] { Position3.forward, Position3.right, Position3.back, Position3.left };

        [SerializeField]
        TextAsset[] dataInner = null;
        /// <summary>
        /// Wall and floor arrays are indexed by levelType * 2 plus a random 0 or 1, so they need
        /// two variants per level type; decoPrefabs needs one per level type.
        /// </summary>
        [SerializeField]
        GameObject[] wallPrefabs = null;
        [SerializeField]
        GameObject[] wallEvilPrefabs = null;
        [SerializeField]
        GameObject[] floorPrefabs = null;
        [SerializeField]
        GameObject[] decoPrefabs = null;

        List<TemplatePart> templatePartsInner = new List<TemplatePart>();
        /// <summary>
        /// Normalized weights, aligned by index with templatePartsInner.
        /// </summary>
        float[] partProbabilities = null;

        [SerializeField]
        int partSize = 5;
        [SerializeField]
        int[] levelCountParts = null;

        public Transform parent { get; private set; }
        Dictionary<Position3, Part> partsByPos = new Dictionary<Position3, Part>();
        Dictionary<Position3, Tile> allTilesByPos = new Dictionary<Position3, Tile>();
        List<Waypoint<Position3>> allWaypoints = new List<Waypoint<Position3>>();
        /// <summary>
        /// Set by Generate and read later by DestroyWall and GenerateTile to choose prefabs.
        /// </summary>
        public static int curLevelType { get; private set; }

        /// <summary>
        /// Parses the asset at index into templatePartsInner and turns each template's integer
        /// probability into normalized weights for GetRandomIndex in Generate.
        /// </summary>
        public void Prepare(int index) {
            templatePartsInner.Clear();
            PrepareAssets(dataInner[index], templatePartsInner);
            partProbabilities = new float[templatePartsInner.Count];
            for (int i = 0; i < partProbabilities.Length; ++i) {
                partProbabilities[i] = templatePartsInner[i].probability;
            }
            partProbabilities = Helpers.Randomness.Probabilities.Normalize(partProbabilities);
        }

        /// <summary>
        /// Every part, tile, wall and decoration object was parented under parent, so destroying it
        /// removes them all; parent must not be null, so this needs a prior Generate.
        /// </summary>
        public void ClearDungeon() {
            Destroy(parent.gameObject);
            parent = null;
            partsByPos.Clear();
            allTilesByPos.Clear();
            allWaypoints.Clear();
        }

        /// <summary>
        /// Places a decoration up to 0.4 tile sizes from the tile centre in x and z. It gets its
        /// own mesh copy, so shifting the UVs leaves the shared mesh untouched. The UVs move by
        /// whole units, x by 0 to 3 and y by 1 or 3.
        /// </summary>
        void GenerateDeco(Tile tile) {
            var go = Instantiate(decoPrefabs[curLevelType]);
            go.transform.position = tile.worldPos + new Vector3(Rnd.Range(-0.5f, 0.5f), 0, Rnd.Range(-0.5f, 0.5f)) * 0.8f * Main.Inst.tileSize;
            go.transform.SetParent(parent);
            var mf = go.GetComponentInChildren<MeshFilter>(true);
            var mesh = Instantiate(mf.mesh);
            var uv = mesh.uv;
            mf.sharedMesh = mesh;
            var atlasOffset = new Vector2(Rnd.Range(0, 4), 3f - (Rnd.value < 0.5f ? 2 : 0));
            for (int i = 0; i < mesh.vertexCount; ++i) {
                uv[i] += atlasOffset;
            }
            mesh.uv = uv;
        }

        public Tile GetTile(Position3 pos) {
            Tile res;
            if (allTilesByPos.TryGetValue(pos, out res)) {
                return res;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Depth-first search over grid positions starting at (x, y). It returns the first walkable
        /// tile whose waypoint has at least one neighbour.
        /// </summary>
        public Tile GetRandomFreeTile(int x, int y) {
            if (allTilesByPos.Count == 0) {
                return null;
            }
            var pos = new Position3(x, 0, y);
            Tile tile;
            var list = new List<Position3>();
            var stack = new Stack<Position3>();
            stack.Push(pos);
            while (stack.Count > 0) {
                pos = stack.Pop();
                list.Add(pos);
                if (allTilesByPos.TryGetValue(pos, out tile) && tile.height == 0 && tile.wp != null && tile.wp.neighbours.Count > 0) {
                    return tile;
                }

                // Starting at a random direction n and stepping through all four changes which
                // neighbour is explored first.
                for (int dir = 0, n = Rnd.Range(0, 4); dir < 4; dir++, n = (n + 1) % 4) {
                    var next = pos + dirsPos3[n];
                    if (!stack.Contains(next) && !list.Contains(next)) {
                        stack.Push(next);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Among walkable tiles other than tile, this keeps the one with the longest path, or
        /// failing that the largest Manhattan distance. A candidate replaces the best if either
        /// value is larger, so a best with path 10 and distance 6 loses to path 8 and distance 7,
        /// and the result depends on dictionary order. An unreachable candidate competes only on
        /// Manhattan distance and stores it as its path count.
        /// </summary>
        public Tile GetFarthestTile(Tile tile) {
            if (tile == null) {
                return null;
            }
            if (allTilesByPos.Count == 0) {
                return null;
            }
            Tile res = null;
            int resCount = 0;
            int resManhattan = 0;
            foreach (var kvp in allTilesByPos) {
                var candidate = kvp.Value;
                if (candidate.height > 0 || candidate.wp == null || candidate == tile) {
                    continue;
                }
                var m = tile.pos3.GetManhattanDistanceTo(candidate.pos3);
                Waypoint<Position3>[] wps;
                if (Helpers.Pathfinding.Find(tile.wp, candidate.wp, out wps)) {
                    if (resCount < wps.Length || resManhattan < m) {
                        res = candidate;
                        resCount = wps.Length;
                        resManhattan = m;
                    }
                } else {
                    if (resManhattan < m) {
                        res = candidate;
                        resCount = m;
                        resManhattan = m;
                    }
                }
            }
            return res;
        }

        public void Generate(int levelType) {
            parent = new GameObject("<LEVEL PARTS>").transform;
            curLevelType = levelType;
            int count = levelCountParts[levelType];
            // Failed attempts leave count unchanged, so the loop repeats until
            // levelCountParts[levelType] parts have been placed.
            while (count > 0) {
                var pos = Position3.zero;
                Part part = null;
                var n = Rnd.Range(0, 4);
                // The first part goes at the origin with no edge check. Later parts pick a random
                // existing part, avoiding the origin once another exists, and take the first free
                // neighbouring cell, starting from a random direction n.
                if (partsByPos.Count > 0) {
                    var rnd = Helpers.DataStructure.GetRandomElement(partsByPos);
                    while (partsByPos.Count > 1 && rnd.Key == Position3.zero) {
                        rnd = Helpers.DataStructure.GetRandomElement(partsByPos);
                    }

                    part = rnd.Value;

                    n--;
                    var free = false;
                    for (int j = 0; j < 4; ++j) {
                        n = (n + 1) % 4;
                        pos = rnd.Key + dirsPos3[n];
                        if (!partsByPos.ContainsKey(pos)) {
                            free = true;
                        }
                        if (free) {
                            break;
                        }
                    }
                    // A part with all four neighbours taken wastes this attempt.
                    if (!free) {
                        continue;
                    }
                }
                var templatePart = templatePartsInner[Helpers.Randomness.Probabilities.GetRandomIndex(partProbabilities)];
                var i = Rnd.Range(0, 4);
                // Each of the four rotations i is tried. A rotation fits when the existing part's
                // edge facing n (its rotation undone) shares an open tile with the new template's
                // opposite edge under rotation i. With n 0 and an existing rot of 1, template side
                // 3 is read, and i 1 reads the new template's side 1.
                var canBePlaced = part == null;
                for (int j = 0; j < 4; ++j) {
                    if (canBePlaced) {
                        break;
                    }
                    i = (i + 1) % 4;
                    if (((part.template.sideBitmasks[(n - part.rot + 4) % 4]) & templatePart.sideBitmasksMirrored[(n + 2 - i + 4) % 4]) > 0) {
                        canBePlaced = true;
                    }
                }
                // GeneratePart fails only if the cell is already taken.
                if (canBePlaced && GeneratePart(templatePart, pos.x, pos.z, i)) {
                    --count;
                }
            }

            // Every missing cell next to a walkable tile gets a one-high outer wall. The stubs are
            // collected separately because allTilesByPos cannot change while it is being
            // enumerated, and they are merged afterwards.
            var wallStubs = new Dictionary<Position3, Tile>();

            foreach (var kvp in allTilesByPos) {
                var pos = kvp.Key;
                var tile = kvp.Value;
                if (tile.height == 0) {
                    for (int i = 0; i < 4; ++i) {
                        var nPos = pos + dirsPos3[i];
                        if (!allTilesByPos.ContainsKey(nPos) && !wallStubs.ContainsKey(nPos)) {
                            GenerateTile(nPos.x, nPos.z, wallEvilPrefabs[levelType * 2 + Rnd.Range(0, 2)], 1, parent, wallStubs);
                        }
                    }
                }
            }
            foreach (var kvp in wallStubs) {
                allTilesByPos.Add(kvp.Key, kvp.Value);
            }

            // Runs after the merge; stubs have height 1, so they get no waypoint.
            GenerateWaypoints();

            foreach (var kvp in partsByPos) {
                var part = kvp.Value;
                // The origin part never gets enemies. The + 1 makes the maximum inclusive, so min
                // 1 and max 3 give 1 to 3.
                var enemiesCount = kvp.Key != Position3.zero ? Rnd.Range(part.template.enemiesMin, part.template.enemiesMax + 1) : 0;
                var itemsCount = Rnd.Range(part.template.itemsMin, part.template.itemsMax + 1);
                for (int i = 0; i < enemiesCount; ++i) {
                    Main.Inst.GenerateEnemy(part.tiles);
                }
                for (int i = 0; i < itemsCount; ++i) {
                    Main.Inst.GenerateItem(part.tiles);
                }
            }
        }

        /// <summary>
        /// In the first pass every height-0 tile gets a waypoint. In the second pass each one links
        /// to those of its four neighbours that have one, so links join only orthogonally adjacent
        /// walkable tiles.
        /// </summary>
        void GenerateWaypoints() {
            allWaypoints = new List<Waypoint<Position3>>();
            foreach (var kvp in allTilesByPos) {
                var tile = kvp.Value;
                if (tile.height == 0) {
                    allWaypoints.Add(tile.wp = new Waypoint<Position3>(tile.pos3, tile.worldPos));
                }
            }
            foreach (var wp in allWaypoints) {
                var tile = allTilesByPos[wp.pos3];
                for (int i = 0; i < 4; ++i) {
                    Tile nTile;
                    var p3 = tile.pos3 + dirsPos3[i];
                    if (allTilesByPos.TryGetValue(p3, out nTile) && nTile.wp != null) {
                        tile.wp.neighbours.Add(nTile.wp);
                    }
                }
            }
        }

        /// <summary>
        /// For a tile that becomes walkable after generation, links are added in both directions,
        /// because its neighbours were linked before this waypoint existed.
        /// </summary>
        void CreateWaypointLater(Tile tile) {
            tile.wp = new Waypoint<Position3>(tile.pos3, tile.worldPos);
            allWaypoints.Add(tile.wp);
            for (int i = 0; i < 4; ++i) {
                Tile n;
                var p3 = tile.pos3 + dirsPos3[i];
                if (allTilesByPos.TryGetValue(p3, out n) && n.wp != null) {
                    n.wp.neighbours.Add(tile.wp);
                    tile.wp.neighbours.Add(n.wp);
                }
            }
        }

        /// <summary>
        /// Removes the wall object go from the tile at pos; nothing happens if the position is
        /// unknown or go is not among that tile's walls.
        /// </summary>
        public void DestroyWall(Position3 pos, GameObject go) {
            if (allTilesByPos.ContainsKey(pos)) {
                var tile = allTilesByPos[pos];
                var id = tile.walls.IndexOf(go);
                if (id >= 0) {
                    tile.walls.RemoveAt(id);
                    // Removing the bottom wall reveals the floor and adds outer walls directly to
                    // allTilesByPos wherever a neighbouring cell has no tile, so the newly opened
                    // cell stays enclosed.
                    if (id == 0) {
                        tile.floor.SetActive(true);

                        for (int i = 0; i < 4; ++i) {
                            var nPos = tile.pos3 + dirsPos3[i];
                            if (!allTilesByPos.ContainsKey(nPos)) {
                                GenerateTile(nPos.x, nPos.z, wallEvilPrefabs[curLevelType * 2 + Rnd.Range(0, 2)], 1, parent, allTilesByPos);
                            }
                        }
                    }
                    // At height 0 the tile becomes walkable. Otherwise the walls that were above
                    // the removed one slide down one tile size over half of the player's move
                    // time.
                    --tile.height;
                    if (tile.height == 0) {
                        CreateWaypointLater(tile);
                    } else {
                        for (int i = tile.walls.Count - 1; i >= id; --i) {
                            var wall = tile.walls[i];
                            LeanTween.moveLocalY(wall, wall.transform.position.y - 1f * Main.Inst.tileSize, Main.Inst.Player.MoveTime * 0.5f);
                        }
                    }
                    Destroy(go);
                }
            }
        }

        /// <summary>
        /// Creates a floor with a random variant and a random quarter-turn rotation, plus
        /// wallHeight walls stacked one tile size apart; the floor is hidden while walls cover it.
        /// The key comes from the floor's world position, so with tileSize 2, a tile at local x -2
        /// in an unrotated part at part x 1 gets 10 - 4 = 6, which is key x 3. An existing key
        /// makes Add throw.
        /// </summary>
        Tile GenerateTile(int x, int y, GameObject wallPrefab, int wallHeight, Transform parent, Dictionary<Position3, Tile> dictionary) {
            var pos = new Vector3(x * Main.Inst.tileSize, 0, y * Main.Inst.tileSize);
            var go = Instantiate(floorPrefabs[2 * curLevelType + Rnd.Range(0, 2)], parent);
            go.transform.localPosition = pos;
            go.transform.Rotate(0, Rnd.Range(0, 4) * 90, 0);
            var gpos = go.transform.position;
            if (wallPrefab != null && wallHeight > 0) {
                go.SetActive(false);
            }
            var walls = new List<GameObject>(wallHeight);
            if (wallPrefab != null) {
                for (int i = 0; i < wallHeight; ++i) {
                    var wall = Instantiate(wallPrefab, parent);
                    wall.transform.localPosition = pos + Vector3.up * i * Main.Inst.tileSize;
                    walls.Add(wall);
                }
            }

            var p3 = new Position3(Mathf.RoundToInt(gpos.x / Main.Inst.tileSize), 0, Mathf.RoundToInt(gpos.z / Main.Inst.tileSize));
            var tile = new Tile(p3, gpos, wallHeight, go, walls);
            dictionary.Add(p3, tile);

            // Only wall-free tiles get decoration: 75% get one, and 10% of those a second.
            if (wallHeight <= 0 && Rnd.value > 0.25f) {
                GenerateDeco(tile);
                if (Rnd.value < 0.1f) {
                    GenerateDeco(tile);
                }
            }

            return tile;
        }

        /// <summary>
        /// The part object sits at x * partSize * tileSize, turned by rot quarter turns about world
        /// up. Its tiles are laid out around its centre, from -2 to 2 when partSize is 5. Rows are
        /// read from j = partSize - 1 downwards, so the first template line lies on the forward
        /// side before rotation. A digit becomes a wall stack of that height, and any other
        /// character is open floor.
        /// </summary>
        bool GeneratePart(TemplatePart templatePart, int x, int y, int rot) {
            var pos = new Position3(x, 0, y);
            if (partsByPos.ContainsKey(pos)) {
                return false;
            }
            var go = new GameObject("PART " + pos);
            var part = new Part(templatePart, pos, rot, go.transform);
            go.transform.SetParent(parent);
            go.transform.position = new Vector3(x * partSize * Main.Inst.tileSize, 0, y * partSize * Main.Inst.tileSize);
            go.transform.Rotate(0, 90 * rot, 0, Space.World);
            for (int j = partSize - 1, k = 0; j >= 0; --j) {
                for (int i = 0; i < partSize; ++i) {
                    GameObject wallPrefab = null;
                    var data = templatePart.data[k];
                    var height = 0;
                    if (int.TryParse(data.ToString(), out height)) {
                        wallPrefab = wallPrefabs[curLevelType * 2 + UnityEngine.Random.Range(0, 2)];
                    }
                    var tile = GenerateTile(i - Mathf.FloorToInt(partSize / 2f), j - Mathf.FloorToInt(partSize / 2f), wallPrefab, height, go.transform, allTilesByPos);
                    part.tiles.Add(tile);
                    ++k;
                }
            }
            partsByPos[pos] = part;
            return true;
        }

        /// <summary>
        /// A null part, as passed before the first header is read, is skipped. Non-digit and '0'
        /// characters count as open. With partSize 5, a top row "11.11" sets bit 2 in both masks
        /// (value 4), while ".1111" sets bit 0, which is bit 4 in the mirrored mask.
        /// </summary>
        void PrepareTemplatePart(TemplatePart part, List<TemplatePart> parts) {
            if (part == null) {
                return;
            }
            int height;
            var n2 = partSize - 1;
            for (int i = 0; i < partSize; ++i) {
                if (!int.TryParse(part.data[i].ToString(), out height)) {
                    height = 0;
                }
                part.sideBitmasks[0] |= (short)((height > 0 ? 0 : 1) << i);
                part.sideBitmasksMirrored[0] |= (short)((height > 0 ? 0 : 1) << n2);

                // Right column, read top to bottom.
                if (!int.TryParse(part.data[partSize - 1 + i * partSize].ToString(), out height)) {
                    height = 0;
                }
                part.sideBitmasks[1] |= (short)((height > 0 ? 0 : 1) << i);
                part.sideBitmasksMirrored[1] |= (short)((height > 0 ? 0 : 1) << n2);

                // Bottom row, read right to left.
                if (!int.TryParse(part.data[partSize * partSize - 1 - i].ToString(), out height)) {
                    height = 0;
                }
                part.sideBitmasks[2] |= (short)((height > 0 ? 0 : 1) << i);
                part.sideBitmasksMirrored[2] |= (short)((height > 0 ? 0 : 1) << n2);

                // Left column, read bottom to top.
                if (!int.TryParse(part.data[partSize * (partSize - 1) - i * partSize].ToString(), out height)) {
                    height = 0;
                }
                part.sideBitmasks[3] |= (short)((height > 0 ? 0 : 1) << i);
                part.sideBitmasksMirrored[3] |= (short)((height > 0 ? 0 : 1) << n2);
                --n2;
            }
            parts.Add(part);
        }

        /// <summary>
        /// Reads blocks made of a header line, whose space-separated fields 1 to 5 are probability,
        /// enemiesMin, enemiesMax, itemsMin and itemsMax, followed by tile lines until partSize *
        /// partSize characters are read. Blank lines are skipped, and a bad number makes int.Parse
        /// throw. Each template is finished when the next header starts, and the last one after the
        /// loop.
        /// </summary>
        void PrepareAssets(TextAsset text, List<TemplatePart> parts) {
            var lines = text.text.Split(Helpers.String.linesSplitter, StringSplitOptions.None);
            var linesLength = lines.Length;
            var flag = 0;
            var n = 0;
            TemplatePart templatePart = null;
            for (int i = 0; i < linesLength; ++i) {
                var line = lines[i].Trim();
                if (line == string.Empty) {
                    continue;
                }
                if (flag == 0) {
                    PrepareTemplatePart(templatePart, parts);
                    templatePart = new TemplatePart();
                    var split = line.Split(Helpers.String.spaceSplitter, StringSplitOptions.RemoveEmptyEntries);
                    templatePart.probability = int.Parse(split[1]);
                    templatePart.enemiesMin = int.Parse(split[2]);
                    templatePart.enemiesMax = int.Parse(split[3]);
                    templatePart.itemsMin = int.Parse(split[4]);
                    templatePart.itemsMax = int.Parse(split[5]);
                    templatePart.data = new char[partSize * partSize];
                    n = 0;
                    flag = 1;
                } else if (flag == 1) {
                    // Characters past the grid size are counted but dropped.
                    for (int j = 0; j < line.Length; ++j) {
                        if (n < templatePart.data.Length) {
                            templatePart.data[n] = line[j];
                        }
                        ++n;
                    }
                    if (n >= templatePart.data.Length) {
                        flag = 0;
                    }
                }
            }
            PrepareTemplatePart(templatePart, parts);
        }
    }
}
