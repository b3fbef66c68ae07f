/*
 * Turns tile-map XML files into game data. LoadLevel reads one map. GetLevelProperties supplies
 * its map properties, a sorted table of tileset first gids turns each global tile id into a
 * tileset and local index, and LoadLayerData expands each named layer into a width-by-height grid.
 * Every nonzero cell is then sorted into enemy, action, sequence, bumper, wall, locked or mine
 * lists. LoadTilesets separately builds StaticData from the action and enemy tileset files, where
 * a tile's id becomes its array slot. No state is kept between calls, and each call creates new
 * ScriptableObject instances.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Pelrimex.Engine;
using System.Globalization;

namespace Pelrimex.Data
{
    public static class LevelLoader
    {
        /// <summary>
        /// Returns the new LevelData paired with the map's Card property string, which is null when
        /// the property is absent. levelNumber is copied into the result unchanged. The map's width
        /// and height attributes, the Enemies, Actions and Items tilesets, and the required map
        /// properties are all read without null checks, so a map lacking any of them throws.
        /// </summary>
        public static (LevelData, string) LoadLevel(string path, int levelNumber = 0)
        {
            // The top bit of a cell value is a flag that the code reads as a horizontal flip.
            // Masking with IdMask leaves the global tile id, and masking with FlippedMask leaves
            // only the flag.
            const uint IdMask = 0x7FFFFFFF;
            const uint FlippedMask = 0x80000000;

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // refers to.
            doc.XmlResolver = null;
            doc.Load(path);

            XmlNode mapNode = doc.SelectSingleNode("/map");
            int width = int.Parse(mapNode.Attributes["width"].Value);
            int height = int.Parse(mapNode.Attributes["height"].Value);

            (int aimX, int aimY, string name, int par, int sequenceSlots, int[] drawers, var card) = GetLevelProperties(mapNode);

            // Tilesets are matched by a substring of their source attribute, so any path that
            // contains the file name matches.
            int enemyFirstGid = int.Parse(doc.SelectSingleNode("/map/tileset[contains(@source, 'Enemies.tsx')]").Attributes["firstgid"].Value);
            int actionFirstGid = int.Parse(doc.SelectSingleNode("/map/tileset[contains(@source, 'Actions.tsx')]").Attributes["firstgid"].Value);
            int itemFirstGid = int.Parse(doc.SelectSingleNode("/map/tileset[contains(@source, 'Items.tsx')]").Attributes["firstgid"].Value);

            // Bumpers and Walls tilesets are optional and join the lookup table only when the map
            // declares them.
            XmlNode bumperNode = doc.SelectSingleNode("/map/tileset[contains(@source, 'Bumpers.tsx')]");
            XmlNode wallNode = doc.SelectSingleNode("/map/tileset[contains(@source, 'Walls.tsx')]");

            List<(int, Tileset)> ids = new List<(int, Tileset)>();
            ids.Add((enemyFirstGid, Tileset.Enemy));
            ids.Add((actionFirstGid, Tileset.Action));
            ids.Add((itemFirstGid, Tileset.Item));

            (int, Tileset) GetTileset(int id)
            {
                // Scans from the highest first gid downward and returns the first tileset whose
                // first gid is not above the id. Example: with first gids Enemy 1, Action 40 and
                // Item 85, id 50 resolves to Action. An id below every first gid throws.
                for (int i = ids.Count - 1; i >= 0; i--)
                {
                    if (id >= ids[i].Item1)
                    {
                        return ids[i];
                    }
                }
                throw new Exception($"Unknown id {id}");
            }

            if (bumperNode != null)
            {
                int bumperFirstGid = int.Parse(bumperNode.Attributes["firstgid"].Value);
                ids.Add((bumperFirstGid, Tileset.Bumper));
            }
            if (wallNode != null)
            {
                int wallFirstGid = int.Parse(wallNode.Attributes["firstgid"].Value);
                ids.Add((wallFirstGid, Tileset.Wall));
            }
            // Sorting must happen after the optional tilesets are appended, because GetTileset
            // relies on ascending order. Tuples compare by first gid first.
            ids.Sort();

            // A missing layer yields an all-zero grid, so the nonzero checks below skip all of its
            // cells.
            uint[,] enemies = LoadLayerData(doc.SelectSingleNode("/map/layer[@name='Enemies']/data"), width, height);
            uint[,] actions = LoadLayerData(doc.SelectSingleNode("/map/layer[@name='Actions']/data"), width, height);
            uint[,] sequence = LoadLayerData(doc.SelectSingleNode("/map/layer[@name='Sequence']/data"), width, height);
            uint[,] bumpers = LoadLayerData(doc.SelectSingleNode("/map/layer[@name='Bumpers']/data"), width, height);
            uint[,] walls = LoadLayerData(doc.SelectSingleNode("/map/layer[@name='Walls']/data"), width, height);
            uint[,] locked = LoadLayerData(doc.SelectSingleNode("/map/layer[@name='Locked']/data"), width, height);

            List<LevelData.Data> enemyDatas = new List<LevelData.Data>();
            List<LevelData.Data> actionDatas = new List<LevelData.Data>();
            List<LevelData.Data> sequenceDatas = new List<LevelData.Data>();
            List<LevelData.BumperData> bumperDatas = new List<LevelData.BumperData>();
            List<Vector2Int> wallDatas = new List<Vector2Int>();
            List<Vector2Int> lockedDatas = new List<Vector2Int>();
            List<Vector2Int> mines = new List<Vector2Int>();

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    (Tileset, LevelData.Data) Create(uint[,] array)
                    {
                        // Create is a local function that reads the current x and y from the loop.
                        // Alt is true for flipped enemies and for every item, and false for
                        // everything else.
                        uint flippedHorizontal = array[x, y] & FlippedMask;
                        int id = (int)(array[x, y] & IdMask);
                        var (firstGid, type) = GetTileset(id);
                        bool alt = type switch
                        {
                            Tileset.Enemy => flippedHorizontal != 0,
                            Tileset.Item => true,
                            _ => false,
                        };

                        // Y flips rows so that 0 is the bottom: with height 10 the top row y=0
                        // becomes 9. Index is the tile's position inside its tileset, so gid 50 in
                        // a tileset starting at 40 gives Index 10.
                        var data = new LevelData.Data
                        {
                            X = x,
                            Y = height - y - 1,
                            Alt = alt,
                            Index = id - firstGid,
                        };

                        return (type, data);
                    }

                    if (enemies[x, y] != 0)
                    {
                        var (type, data) = Create(enemies);
                        if (type == Tileset.Enemy)
                        {
                            // Enemy, mine, bumper and wall positions are shifted by +1 on both
                            // axes. Action, sequence and locked positions keep the raw
                            // coordinates.
                            data.X++;
                            data.Y++;
                            enemyDatas.Add(data);
                        }
                        else if (type == Tileset.Action && data.Index == 20)
                        {
                            // Mines are kept in their own array
                            mines.Add(new Vector2Int(data.X + 1, data.Y + 1));
                        }
                        else
                        {
                            // Any other tile in the enemy layer is dropped after this warning.
                            Debug.LogWarning($"Level with path '{path}' has action/item in enemy map\n{data.X},{data.Y} -> {data.Index} ({data.Alt})");
                        }
                    }
                    if (actions[x, y] != 0)
                    {
                        var (type, data) = Create(actions);
                        if (type == Tileset.Action || type == Tileset.Item)
                        {
                            actionDatas.Add(data);
                        }
                        else
                        {
                            Debug.LogWarning($"Level with path '{path}' has enemy in action map\n{data.X},{data.Y} -> {data.Index} ({data.Alt})");
                        }
                    }
                    if (sequence[x, y] != 0)
                    {
                        // Sequence cells that resolve to another tileset are dropped silently, and
                        // so are non-matching bumper and wall cells below.
                        var (type, data) = Create(sequence);
                        if (type == Tileset.Action || type == Tileset.Item)
                        {
                            sequenceDatas.Add(data);
                        }
                    }
                    if (bumpers[x, y] != 0)
                    {
                        var (type, data) = Create(bumpers);
                        if (type == Tileset.Bumper)
                        {
                            bumperDatas.Add(new LevelData.BumperData
                            {
                                Index = data.Index,
                                X = data.X + 1,
                                Y = data.Y + 1,
                            });
                        }
                    }
                    if (walls[x, y] != 0)
                    {
                        var (type, data) = Create(walls);
                        if (type == Tileset.Wall)
                        {
                            wallDatas.Add(new Vector2Int(data.X + 1, data.Y + 1));
                        }
                    }
                    if (locked[x, y] != 0)
                    {
                        // Locked cells are recorded whatever tileset their gid resolves to, with
                        // unshifted coordinates. Create still throws here for an id below every
                        // first gid.
                        var (type, data) = Create(locked);
                        lockedDatas.Add(new Vector2Int(data.X, data.Y));
                    }
                }
            }

            // Each call returns a fresh instance that the caller owns.
            LevelData levelData = ScriptableObject.CreateInstance<LevelData>();
            levelData.Enemies = enemyDatas.ToArray();
            levelData.Actions = actionDatas.ToArray();
            levelData.Sequence = sequenceDatas.ToArray();
            levelData.Bumpers = bumperDatas.ToArray();
            levelData.Walls = wallDatas.ToArray();
            levelData.LockedActions = lockedDatas.ToArray();
            levelData.Mines = mines.ToArray();
            levelData.Width = width;
            levelData.Height = height;
            levelData.LevelName = name;
            levelData.AimStartPosition = new Vector2Int(aimX, aimY);
            levelData.SequenceSlots = sequenceSlots;
            levelData.DrawerWidths = drawers;
            levelData.Par = par;
            levelData.LevelNumber = levelNumber;

            return (levelData, card);
        }

        /// <summary>
        /// Returns aim position, level name, par, sequence slot count, drawer widths and card, in
        /// that order. The first five properties are required, and int.Parse throws when a value is
        /// missing or not an integer. Drawer1 to Drawer3 are optional, and only positive widths are
        /// kept, in order: Drawer1=3, Drawer2=0, Drawer3=2 gives [3, 2].
        /// </summary>
        private static (int, int, string, int, int, int[], string) GetLevelProperties(XmlNode mapNode)
        {
            XmlNode propertiesNode = mapNode.SelectSingleNode("properties");

            int aimX = int.Parse(propertiesNode.SelectSingleNode("property[@name='AimX']").Attributes["value"].Value);
            int aimY = int.Parse(propertiesNode.SelectSingleNode("property[@name='AimY']").Attributes["value"].Value);
            string name = propertiesNode.SelectSingleNode("property[@name='LevelName']").Attributes["value"].Value;
            int par = int.Parse(propertiesNode.SelectSingleNode("property[@name='Par']").Attributes["value"].Value);
            int sequenceSlots = int.Parse(propertiesNode.SelectSingleNode("property[@name='Sequence']").Attributes["value"].Value);

            List<int> drawers = new List<int>();

            for (int i = 0; i < 3; i++)
            {
                string drawerName = $"property[@name='Drawer{i + 1}']";
                XmlNode drawerNode = propertiesNode.SelectSingleNode(drawerName);
                if (drawerNode != null)
                {
                    int drawerWidth = int.Parse(drawerNode.Attributes["value"].Value);
                    if (drawerWidth > 0)
                    {
                        drawers.Add(drawerWidth);
                    }
                }
            }

            // Card is null when the property element is absent.
            var card = propertiesNode.SelectSingleNode("property[@name='Card']")?.Attributes?["value"].Value;

            return (aimX, aimY, name, par, sequenceSlots, drawers.ToArray(), card);
        }

        /// <summary>
        /// Lookup does not depend on the declaration order of these members, because the ids table
        /// is sorted by first gid before use.
        /// </summary>
        enum Tileset
        {
            Enemy,
            Action,
            Item,
            Bumper,
            Wall
        }

        /// <summary>
        /// Combines both tileset files into one new StaticData. It also adds two TileInfo entries
        /// built in code: BallonerTop with DeathVy 1, and BeholderEye with default values.
        /// </summary>
        public static StaticData LoadTilesets(string actionsPath, string enemiesPath)
        {
            StaticData result = ScriptableObject.CreateInstance<StaticData>();
            result.Actions = LoadActionTileset(actionsPath);
            result.Tiles = LoadEnemyTileset(enemiesPath);
            result.BallonerTop = new TileInfo
            {
                Id = TileId.BallonerTop,
                DeathVy = 1,
            };
            result.BeholderEye = new TileInfo
            {
                Id = TileId.BeholderEye,
            };

            return result;
        }


        /// <summary>
        /// Parses an xml file containing List of actions.
        /// The index of the action is implicitly added and is used when
        /// spawning actions inside the level.
        /// </summary>
        public static ActionInfo[] LoadActionTileset(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            XmlNode tileset = doc.SelectSingleNode("/tileset");
            // The array is sized from tilecount, and each tile element is stored at its id. An id
            // outside 0 to tilecount-1 throws, and slots without a tile element stay null.
            int tileCount = int.Parse(tileset.Attributes["tilecount"].Value);

            ActionInfo[] actions = new ActionInfo[tileCount];

            XmlNodeList tiles = tileset.SelectNodes("tile");

            foreach (XmlNode tile in tiles)
            {
                int tileId = int.Parse(tile.Attributes["id"].Value);
                XmlNode properties = tile.SelectSingleNode("properties");
                // ActionType must be a string that Enum.Parse accepts for ActionType, otherwise
                // parsing throws.
                ActionInfo info = new ActionInfo
                {
                    Id = tileId,
                    ActionType = (ActionType)Enum.Parse(typeof(ActionType), properties.SelectSingleNode("property[@name='ActionType']").Attributes["value"].Value)
                };

                XmlNode potionNode = properties.SelectSingleNode("property[@name='Potion']");

                if(potionNode != null)
                {
                    // Invariant culture makes a value such as "0.5" parse the same under any
                    // system locale.
                    info.Potion = float.Parse(potionNode.Attributes["value"].Value, CultureInfo.InvariantCulture);
                }

                XmlNode moveNode = properties.SelectSingleNode("property[@name='Move']");

                if(moveNode != null)
                {
                    info.Move = int.Parse(moveNode.Attributes["value"].Value);
                }

                actions[tileId] = info;


            }
            return actions;
        }

        /// <summary>
        /// Parses an xml file containing List of enemies.
        /// The index of the enemy is implicitly added and is used when
        /// spawning enemies inside the level.
        /// </summary>
        public static TileInfo[] LoadEnemyTileset(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);

            XmlNode tileset = doc.SelectSingleNode("/tileset");
            // The array is sized from tilecount, and an id outside that range throws when stored.
            int tileCount = int.Parse(tileset.Attributes["tilecount"].Value);

            TileInfo[] enemies = new TileInfo[tileCount];

            XmlNodeList tiles = tileset.SelectNodes("tile");

            foreach (XmlNode tile in tiles)
            {
                int tileId = int.Parse(tile.Attributes["id"].Value);
                // TileId values are offset by one from tile ids, so tile 0 maps to TileId value 1.
                TileInfo info = new TileInfo
                {
                    Id = (TileId)(tileId + 1),
                };

                XmlNodeList properties = tile.SelectNodes("properties/property");

                foreach (XmlNode property in properties)
                {
                    string name = property.Attributes["name"].Value;
                    string value = property.Attributes["value"].Value;

                    if (name == "MoveVx")
                    {
                        // Comma-separated velocity lists become arrays in the same order: "1,0,-1"
                        // gives [1, 0, -1]. Property names not handled here are ignored.
                        var split = value.Split(",");
                        info.MoveVx = new int[split.Length];
                        for (int i = 0; i < split.Length; i++)
                        {
                            info.MoveVx[i] = int.Parse(split[i]);
                        }
                    }
                    else if (name == "MoveVy")
                    {
                        var split = value.Split(",");
                        info.MoveVy = new int[split.Length];
                        for (int i = 0; i < split.Length; i++)
                        {
                            info.MoveVy[i] = int.Parse(split[i]);
                        }
                    }
                    else if (name == "DeathVx")
                    {
                        info.DeathVx = int.Parse(value);
                    }
                    else if (name == "DeathVy")
                    {
                        info.DeathVy = int.Parse(value);
                    }
                    else if (name == "PremoveVx")
                    {
                        info.PremoveVx = int.Parse(value);
                    }
                }


                enemies[tileId] = info;
            }

            // Fills gaps so every slot is non-null and carries the same +1 Id mapping, using
            // default movement values.
            for (int i = 0; i < enemies.Length; i++)
            {
                if (enemies[i] == null)
                {
                    enemies[i] = new TileInfo
                    {
                        Id = (TileId)(i + 1),
                    };
                }
            }

            return enemies;
        }

        /// <summary>
        /// Reads comma-separated cell values row by row, starting from the top row, and stores them
        /// as [x, y]. With width 3, the fourth value lands at [0, 1]. uint.Parse accepts
        /// surrounding whitespace, so line breaks between values are fine. Fewer than width*height
        /// values throws, and extra values are ignored.
        /// </summary>
        private static uint[,] LoadLayerData(XmlNode layerNode, int width, int height)
        {
            uint[,] array = new uint[width, height];
            if (layerNode == null) return array; // No content in array
            var split = layerNode.InnerText.Split(',');

            int index = 0;

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    array[j, i] = uint.Parse(split[index++]);
                }
            }

            return array;
        }
    }
}
