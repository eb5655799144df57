/*
 * Saves and loads a level as a zip archive holding three kinds of entry: Level.xml with the zones,
 * spawners and tilemaps as LevelData, Layout.xml with the music layout, and one numbered .tilemap
 * entry per tilemap holding its stored end product. Saving runs TryGenerateDataFromScene to
 * snapshot the scene, then SaveToFile to write the entries in that order. Loading runs the
 * TryGenerateSaveDataFromFile coroutine, which reads the whole file into memory and decodes
 * entries on worker threads into one shared SaveData. CreateLevelFromData then rebuilds the zones
 * from it and hands the layout to the music manager. Initialize must run first, since the other
 * methods use the managers and serializers it sets.
 */
using Telravan;
using Gadgets;
using Toolbox;
using UnityEngine;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using DravaVia;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using System.Linq;
using System.Collections;
using System.Threading;
using System.Globalization;

namespace Uurnog
{
    public class LevelSaver : MonoBehaviour
    {
        /// <summary>
        /// Fetched from Octopus in Initialize; the main menu manager may stay null, and progress is
        /// only forwarded to it when it exists.
        /// </summary>
        MainMenuManager mainMenuManager;
        ModeManager modeManager;
        ZoneManager zoneManager;
        TilemapManager tilemapManager;
        MusicManager musicManager;
        SaveManager saveManager;

        /// <summary>
        /// Built once in Initialize and used by the worker threads in ReadZipEntry as well as by
        /// SaveToFile.
        /// </summary>
        XmlSerializer savedataSerializer;
        XmlSerializer layoutSerializer;

        /// <summary>
        /// Passed to ZipOutputStream.SetLevel when saving; SharpZipLib takes 0 (store only) to 9
        /// (smallest output).
        /// </summary>
        public int compressionLevel = 6;
        /// <summary>
        /// Milliseconds the main thread sleeps each frame while it polls the loader threads.
        /// </summary>
        public int sleepWhileWaitingForThreads = 33;
        /// <summary>
        /// Largest number of .tilemap entries one loader thread decodes; for example, 40 tilemaps
        /// at 15 per thread give three threads with 15, 15 and 10 entries.
        /// </summary>
        public int tilemapsPerThread = 15;
        /// <summary>
        /// Loading progress runs from loadingStartValue to loadingMidValue while the file is read,
        /// then from loadingMidValue to 100 while the level is built.
        /// </summary>
        public int loadingStartValue = 30;
        public int loadingMidValue = 65;

        public void Initialize()
        {
            if (Octopus.HasManager<MainMenuManager>())
            {
                mainMenuManager = Octopus.GetManager<MainMenuManager>();
            }
            modeManager = Octopus.GetManager<ModeManager>();
            zoneManager = Octopus.GetManager<ZoneManager>();
            tilemapManager = Octopus.GetManager<TilemapManager>();
            musicManager = Octopus.GetManager<MusicManager>();
            saveManager = Octopus.GetManager<SaveManager>();
            savedataSerializer = new XmlSerializer(typeof(LevelData));
            // The layout serializer also gets the extra types the music manager reports, so that
            // layout nodes of those derived types can be written and read back.
            layoutSerializer = new XmlSerializer(typeof(Layout), musicManager.GetRequiredSerializationTypes());
        }

        /// <summary>
        /// Copies the current entry's uncompressed bytes from zipInputStream into stream in
        /// 4096-byte chunks until Read returns 0, which marks the end of that entry; the caller
        /// rewinds stream before reading it.
        /// </summary>
        public void WriteZipEntryToStream(ZipInputStream zipInputStream, ZipEntry zipEntry, BinaryWriter binaryWriter, Stream stream)
        {
            byte[] data = new byte[4096];

            while (true)
            {
                int size = zipInputStream.Read(data, 0, data.Length);
                if (size > 0)
                {
                    stream.Write(data, 0, size);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// XmlInclude lets XmlSerializer write and read both subclasses inside the
        /// List&lt;SaveExposedParameterBase&gt; of SaveTilemap, with each element keeping its
        /// concrete type.
        /// </summary>
        [Serializable]
        [XmlInclude(typeof(SaveExposedFloat))]
        [XmlInclude(typeof(SaveExposedColor))]
        public abstract class SaveExposedParameterBase
        {
        }

        [Serializable]
        public class SaveExposedFloat : SaveExposedParameterBase
        {
            public float value;
        }

        [Serializable]
        public class SaveExposedColor : SaveExposedParameterBase
        {
            public Color color;
        }

        /// <summary>
        /// One tilemap builder. Here id is the prefab ID, position2 and gridOffset2 hold doubled,
        /// rounded values, and tileData holds one string per Tilemap component, with '#' for a set
        /// tile and '.' for an empty one.
        /// </summary>
        [Serializable]
        public class SaveTilemap
        {
            public string id;
            public string sortLayer;
            public IntVector2 position2;
            public IntVector2 gridOffset2;
            public IntVector2 gridSize;
            public List<String> tileData;
            public List<SaveExposedParameterBase> saveExposedParameters;
        }

        /// <summary>
        /// The spawner's position2 is doubled like the other positions, and configurationString is
        /// the output of Configuration.ToString, which StringToConfiguration parses back on load.
        /// </summary>
        [Serializable]
        public class SaveSpawner
        {
            public float spawnChance;
            public IntVector2 position2;
            /// <summary>
            /// Shows the string as a three-line text box in the Unity inspector.
            /// </summary>
            [Multiline(3)]
            public String configurationString;
        }

        /// <summary>
        /// One zone and everything under it; startZone and prologueZone in LevelData refer to zones
        /// by this name.
        /// </summary>
        [Serializable]
        public class SaveZone
        {
            public string name;
            public string pattern;
            public string musicTags;
            public string cutscenePattern;
            public string cutsceneMusicTags;
            public bool isSaveRoom;
            public bool isCursed;
            public Color backgroundColor;
            public IntVector2 position2;
            public SaveSpawner[] saveSpawners;
            public SaveTilemap[] saveTilemaps;
            public BloomManager.BloomSettings bloomSettings;
            public float cameraShake;
        }

        /// <summary>
        /// Root object of Level.xml; XmlSerializer needs the empty public constructor to create it.
        /// </summary>
        [Serializable]
        public class LevelData
        {
            public string prologueZone;
            public string startZone;
            public SaveZone[] saveZones;

            public LevelData()
            {
            }
        }

        /// <summary>
        /// Holds what loading produces and is not serialized itself. Worker threads fill levelData,
        /// layout and separate slots of tilemapEndProducts, with each slot indexed by the number in
        /// a .tilemap entry name.
        /// </summary>
        public class SaveData
        {
            public LevelData levelData;
            public Layout layout;
            public List<TilemapEndRelay.TilemapEndProduct> tilemapEndProducts = new List<TilemapEndRelay.TilemapEndProduct>();
        }

        /// <summary>
        /// Coroutine that yields null while it works and ends by yielding the filled SaveData, so
        /// the caller takes the last Current; a missing file ends after a single null. The archive
        /// is scanned once on the main thread to find each entry's position, and the positions are
        /// split into groups that ReadZipEntry decodes in parallel, one thread per group.
        /// </summary>
        public IEnumerator TryGenerateSaveDataFromFile(string path)
        {
            Debug.Log("Generating level save data from file.", this);

            using (new Timekeeper("Read Level File"))
            {
                if (!File.Exists(path))
                {
                    Debug.Log("File doesn't exist.", this);
                    yield return null;
                    yield break;
                }

                SaveData saveData = new SaveData();

                // The whole file is read into memory so each thread can open its own MemoryStream
                // over the same bytes.
                byte[] zip;
                using (new Timekeeper("Dump zip into memory"))
                {
                    using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        zip = new byte[fileStream.Length];
                        fileStream.Read(zip, 0, (int)fileStream.Length);
                    }
                }

                int entryCount = 0;
                // numberOfTilemaps sizes tilemapEndProducts, while entryCount counts every entry,
                // including ones no thread loads.
                int numberOfTilemaps = 0;

                // Single-element arrays let the Level.xml and Layout.xml positions be passed to
                // ReadZipEntry in the same form as a tilemap group.
                int[] levelGroup = new int[1];
                int[] layoutGroup = new int[1];
                List<List<int>> tilemapGroups = new List<List<int>>();
                tilemapGroups.Add(new List<int>());

                using (new Timekeeper("Count Entries"))
                {
                    using (var zipStream = new MemoryStream(zip))
                    {
                        using (ZipInputStream zipInputStream = new ZipInputStream(zipStream))
                        {
                            ZipEntry zipEntry;
                            while ((zipEntry = zipInputStream.GetNextEntry()) != null)
                            {
                                // Only these names and the .tilemap extension are loaded; any
                                // other entry only advances entryCount.
                                if (zipEntry.Name == "Level.xml")
                                {
                                    levelGroup[0] = entryCount;
                                }
                                else if (zipEntry.Name == "Layout.xml")
                                {
                                    layoutGroup[0] = entryCount;
                                }
                                else if (Path.GetExtension(zipEntry.Name) == ".tilemap")
                                {
                                    // When a group is full, a fresh list is inserted at the front,
                                    // so group 0 is always the one being filled and every group
                                    // holds ascending positions, which ReadZipEntry relies on. For
                                    // example, at 15 per thread, tilemaps at positions 2 to 41 end
                                    // up as [32..41], [17..31], [2..16].
                                    if (tilemapGroups[0].Count >= tilemapsPerThread)
                                    {
                                        tilemapGroups.Insert(0, new List<int>());
                                    }
                                    tilemapGroups[0].Add(entryCount);
                                    numberOfTilemaps++;
                                }

                                entryCount++;

                                // PauseCoroutine decides when to hand the frame back, so that a
                                // long scan is spread over several frames.
                                if (modeManager.PauseCoroutine())
                                {
                                    yield return null;
                                }
                            }
                        }
                    }
                }

                // Pre-filled with nulls so threads can store results by index in any order without
                // resizing the list; a slot left null means that tilemap gets remeshed when the
                // level is built.
                saveData.tilemapEndProducts = new List<TilemapEndRelay.TilemapEndProduct>();
                for(int i = 0; i < numberOfTilemaps; i++)
                {
                    saveData.tilemapEndProducts.Add(null);
                }

                List<Thread> threads = new List<Thread>();
                using (new Timekeeper("Creating threads"))
                {
                    // Level.xml and Layout.xml each get their own thread. tilemapGroup is declared
                    // inside the loop, so each closure captures its own array rather than the last
                    // one.
                    threads.Add(new Thread(() => { ReadZipEntry(zip, levelGroup, saveData); }));
                    threads.Add(new Thread(() => { ReadZipEntry(zip, layoutGroup, saveData); }));

                    for(int i=0; i < tilemapGroups.Count; i++)
                    {
                        int[] tilemapGroup = tilemapGroups[i].ToArray();
                        threads.Add(new Thread(() => { ReadZipEntry(zip, tilemapGroup, saveData); }));
                    }

                    for (int i = 0; i < threads.Count; i++)
                    {
                        // Each worker uses the invariant culture, so culture-sensitive parsing
                        // there, such as int.Parse of entry names, gives the same result under any
                        // system locale.
                        threads[i].CurrentCulture = CultureInfo.InvariantCulture;
                        threads[i].CurrentUICulture = CultureInfo.InvariantCulture;
                        threads[i].Start();
                    }
                }

                using (new Timekeeper("Waiting for threads to finish"))
                {
                    // Polls once per frame and drops finished threads; saveData is yielded only
                    // after every thread has ended, so all of its fields are written by then.
                    while (threads.Count != 0)
                    {
                        threads.RemoveAll(t => { return t.IsAlive == false; });

                        // Remap takes the value, then the source range, then the target range, so
                        // progress climbs toward loadingMidValue as the remaining thread count
                        // falls toward 0.
                        int progress = Mathf.RoundToInt(MathTools.Remap((float)threads.Count, (float)entryCount, 0f, (float)loadingStartValue, (float)loadingMidValue));

                        saveManager.loadingText.SetProgress(progress);
                        if (mainMenuManager != null)
                        {
                            mainMenuManager.SetNoiseProgress(progress);
                        }

                        // Blocks the main thread for this many milliseconds before yielding the
                        // frame.
                        Thread.Sleep(sleepWhileWaitingForThreads);

                        yield return null;
                    }
                }

                yield return saveData;
            }
        }

        /// <summary>
        /// Decodes the entries whose zero-based positions are listed in entries, which must be
        /// ascending. It walks the archive in order, skips ahead until the position equals
        /// entries[s], then moves s on and stops after the last one. For example, entries [3, 5]
        /// reads the fourth and sixth entries and never looks past the sixth. Each call builds its
        /// own streams over zip, so calls on separate threads share only saveData.
        /// </summary>
        public void ReadZipEntry(byte[] zip, int[] entries, SaveData saveData)
        {
            // The initial tilemap group stays empty when the archive has no .tilemap entries, and
            // its thread ends here.
            if (entries.Length == 0)
            {
                return;
            }

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            using (var zipStream = new MemoryStream(zip))
            {
                using (ZipInputStream zipInputStream = new ZipInputStream(zipStream))
                {
                    int index = 0;
                    int s = 0;
                    ZipEntry zipEntry;

                    while ((zipEntry = zipInputStream.GetNextEntry()) != null)
                    {
                        if (entries[s] != index)
                        {
                            index++;
                            continue;
                        }

                        // Each entry is copied whole into a fresh MemoryStream, flushed, and
                        // rewound to 0 before it is read, because the copy leaves the position at
                        // the end.
                        if (zipEntry.Name == "Level.xml")
                        {
                            // Memory streams are not thread safe.
                            MemoryStream memoryStream = new MemoryStream();

                            BinaryWriter binaryWriter = new BinaryWriter(memoryStream, System.Text.Encoding.GetEncoding("utf-8"));

                            WriteZipEntryToStream(zipInputStream, zipEntry, binaryWriter, memoryStream);

                            binaryWriter.Flush();

                            memoryStream.Position = 0;

                            StreamReader streamReader = new StreamReader(memoryStream, System.Text.Encoding.GetEncoding("utf-8"), false, 4096);

                            saveData.levelData = (LevelData)savedataSerializer.Deserialize(streamReader);

                            binaryWriter.Dispose();
                            streamReader.Dispose();
                            memoryStream.Dispose();
                        }
                        else if (zipEntry.Name == "Layout.xml")
                        {
                            // Memory streams are not thread safe.
                            MemoryStream memoryStream = new MemoryStream();

                            BinaryWriter binaryWriter = new BinaryWriter(memoryStream, System.Text.Encoding.GetEncoding("utf-8"));

                            WriteZipEntryToStream(zipInputStream, zipEntry, binaryWriter, memoryStream);

                            binaryWriter.Flush();

                            memoryStream.Position = 0;

                            StreamReader streamReader = new StreamReader(memoryStream, System.Text.Encoding.GetEncoding("utf-8"), false, 4096);

                            saveData.layout = (Layout)layoutSerializer.Deserialize(streamReader);
                            // OnDeserialize runs on this worker thread straight after
                            // deserializing, before the coroutine hands the layout to its caller.
                            saveData.layout.OnDeserialize();

                            binaryWriter.Dispose();
                            streamReader.Dispose();
                            memoryStream.Dispose();
                        }
                        else if (Path.GetExtension(zipEntry.Name) == ".tilemap")
                        {
                            // The entry name is the tilemap's save index, matching the names
                            // SaveToFile writes; for example, "12.tilemap" gives slot 12, which
                            // must be below the number of tilemaps counted.
                            int tilemapIndex = int.Parse(Path.GetFileNameWithoutExtension(zipEntry.Name));

                            // Memory streams are not thread safe.
                            MemoryStream memoryStream = new MemoryStream();

                            BinaryWriter binaryWriter = new BinaryWriter(memoryStream, System.Text.Encoding.GetEncoding("utf-8"));

                            WriteZipEntryToStream(zipInputStream, zipEntry, binaryWriter, memoryStream);

                            binaryWriter.Flush();

                            memoryStream.Position = 0;

                            BinaryReader reader = new BinaryReader(memoryStream, System.Text.Encoding.GetEncoding("utf-8"));

                            // Every entry name gives a different index, so concurrent threads
                            // write to different slots of the shared list.
                            if(TilemapEndRelay.TryDeserialize(reader, out TilemapEndRelay.TilemapEndProduct tilemapEndProduct))
                            {
                                saveData.tilemapEndProducts[tilemapIndex] = tilemapEndProduct;
                            }

                            binaryWriter.Dispose();
                            reader.Dispose();
                            memoryStream.Dispose();
                        }

                        index++;
                        s++;

                        // Stops once every listed entry has been read, so the rest of the archive
                        // is not scanned.
                        if (s == entries.Length)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Coroutine that builds the level from save data, the inverse of TryGenerateDataFromScene.
        /// It reports progress from loadingMidValue up to 100 and ends by opening the music layout.
        /// </summary>
        public IEnumerator CreateLevelFromData(SaveData saveData)
        {
            Debug.Log("Creating level from save data.", this);

            using (new Timekeeper("Create level from save data"))
            {
                LevelData levelData = saveData.levelData;
                // Tilemap products are read in zone-then-builder order, the order they were saved
                // in.
                int tilemapIndex = 0;

                // Zones are created in saved order, and each zone's tilemaps take the next slots
                // of tilemapEndProducts.
                for (int i = 0; i < levelData.saveZones.Length; i++)
                {
                    SaveZone saveZone = levelData.saveZones[i];

                    // Positions were stored doubled, so they are halved as floats to keep half
                    // units.
                    Zone zone = Zone.Create(saveZone.name, (Vector2)saveZone.position2 / 2f);
                    zone.pattern = saveZone.pattern;
                    zone.musicTags = saveZone.musicTags;
                    zone.cutscenePattern = saveZone.cutscenePattern;
                    zone.cutsceneMusicTags = saveZone.cutsceneMusicTags;
                    zone.isSaveRoom = saveZone.isSaveRoom;
                    zone.isCursed = saveZone.isCursed;
                    zone.backgroundColor = saveZone.backgroundColor;
                    zone.bloomSettings = saveZone.bloomSettings;
                    zone.cameraShake = saveZone.cameraShake;

                    // Zones are matched by name, so if several zones share the start or prologue
                    // name, the later one wins.
                    if (zone.name == levelData.startZone)
                    {
                        modeManager.startZone = zone;
                    }
                    if (zone.name == levelData.prologueZone)
                    {
                        modeManager.prologueZone = zone;
                    }

                    for (int s = 0; s < saveZone.saveSpawners.Length; s++)
                    {
                        SaveSpawner saveSpawner = saveZone.saveSpawners[s];
                        // Spawner positions are halved like the zone's, keeping half units.
                        Spawner.Create(Configuration.StringToConfiguration(saveSpawner.configurationString), false, zone, (Vector2)saveSpawner.position2 / 2f, saveSpawner.spawnChance);

                        if (modeManager.PauseCoroutine())
                        {
                            yield return null;
                        }
                    }

                    for (int t = 0; t < saveZone.saveTilemaps.Length; t++)
                    {
                        SaveTilemap saveTilemap = saveZone.saveTilemaps[t];
                        TilemapBuilder tilemapBuilder = TilemapBuilder.Create(tilemapManager.GetTilemapInfoByPrefabID(saveTilemap.id).prefab, zone, (Vector2)saveTilemap.position2 / 2f, false);
                        TilemapGenerator tilemapGenerator = tilemapBuilder.GetComponent<TilemapGenerator>();
                        Tilemap[] tileMaps = tilemapBuilder.GetComponents<Tilemap>();

                        // The sort layer is set first and then applied.
                        tilemapBuilder.sortLayer = saveTilemap.sortLayer;
                        tilemapBuilder.ApplySortLayer();
                        tilemapGenerator.gridOffset = saveTilemap.gridOffset2 / 2;
                        tilemapGenerator.gridSize = saveTilemap.gridSize;

                        // tileData holds one string per Tilemap component, in GetComponents order;
                        // any character other than '#' becomes false.
                        for (int j = 0; j < tileMaps.Length; j++)
                        {
                            tileMaps[j].tiles = saveTilemap.tileData[j].Select(c => c == '#').ToArray();
                        }

                        // The saved list holds one entry per float or color parameter, in the
                        // order they are read here.
                        int saveParameterIndex = 0;
                        for (int paramIndex = 0; paramIndex < tilemapBuilder.exposedParameters.Length; paramIndex++)
                        {
                            TilemapBuilder.ExposedParameter parameter = tilemapBuilder.exposedParameters[paramIndex];

                            // Parameters of other field types take no saved entry and are left
                            // unchanged.
                            if (parameter.fieldType == TilemapBuilder.FieldType.Float)
                            {
                                parameter.floatValue = ((SaveExposedFloat)saveTilemap.saveExposedParameters[saveParameterIndex++]).value;
                            }
                            if (parameter.fieldType == TilemapBuilder.FieldType.Color)
                            {
                                parameter.colorValue = ((SaveExposedColor)saveTilemap.saveExposedParameters[saveParameterIndex++]).color;
                            }
                        }
                        // Applied once, after every saved value has been set.
                        tilemapBuilder.ApplyExposedParameters();

                        // The stored product brings back the mesh and colliders without
                        // regenerating them. Data without one (the default level data, or an
                        // entry that failed to read) is remeshed from the tiles instead.
                        TilemapEndRelay.TilemapEndProduct tilemapEndProduct = tilemapIndex < saveData.tilemapEndProducts.Count ? saveData.tilemapEndProducts[tilemapIndex] : null;
                        tilemapIndex++;
                        if (tilemapEndProduct != null)
                        {
                            tilemapBuilder.GetComponent<TilemapEndRelay>().StoreAndApplyEndProduct(tilemapEndProduct);
                        }
                        else
                        {
                            tilemapBuilder.GetComponent<QuataTor.MeshSystem>().Remesh();
                        }

                        if (modeManager.PauseCoroutine())
                        {
                            yield return null;
                        }
                    }

                    // Maps finished zones onto loadingMidValue..100, continuing where reading the
                    // file stopped.
                    int progress = Mathf.RoundToInt(MathTools.Remap((float)(i + 1), 0f, (float)levelData.saveZones.Length, (float)loadingMidValue, 100f));

                    saveManager.loadingText.SetProgress(progress);
                    if (mainMenuManager != null)
                    {
                        mainMenuManager.SetNoiseProgress(progress);
                    }
                }

                // A null layout (default level data) opens a fresh one with a single Start
                // pattern.
                musicManager.Initialize(saveData.layout);
            }
        }

        /// <summary>
        /// Snapshots the scene into LevelData, the music Layout and a list of stored tilemap
        /// products, in the zone-then-builder order that CreateLevelFromData reads. It returns
        /// false with all outputs null if the prologue or start zone is unset. It also returns
        /// false, with the outputs already filled, if the layout does not hold exactly one Pattern
        /// named Start.
        /// </summary>
        public bool TryGenerateDataFromScene(out LevelData saveData, out Layout layout, out List<TilemapEndRelay.TilemapEndProduct> tilemapEndProducts)
        {
            Debug.Log("Generate level save data from scene", this);

            using (new Timekeeper("Generate level save data from scene"))
            {
                saveData = null;
                layout = null;
                tilemapEndProducts = null;

                Debug.Log("Generating level save data from scene.", this);

                if (modeManager.prologueZone == null)
                {
                    Debug.LogWarning("Generating save data failed! Prologue zone is null.", this);
                    return false;
                }

                if (modeManager.startZone == null)
                {
                    Debug.LogWarning("Generating save data failed! Start zone is null.", this);
                    return false;
                }

                saveData = new LevelData();
                tilemapEndProducts = new List<TilemapEndRelay.TilemapEndProduct>();

                // Includes inactive zones; their order here sets their order in saveZones.
                Zone[] zones = zoneManager.zoneRoot.GetComponentsInChildren<Zone>(true);
                saveData.startZone = modeManager.startZone.name;
                saveData.prologueZone = modeManager.prologueZone.name;
                saveData.saveZones = new SaveZone[zones.Length];

                for (int i = 0; i < zones.Length; i++)
                {
                    var zone = zones[i];

                    SaveZone saveZone = new SaveZone();
                    saveZone.name = zone.name;
                    saveZone.pattern = zone.pattern;
                    saveZone.musicTags = zone.musicTags;
                    saveZone.cutscenePattern = zone.cutscenePattern;
                    saveZone.cutsceneMusicTags = zone.cutsceneMusicTags;
                    saveZone.isSaveRoom = zone.isSaveRoom;
                    saveZone.isCursed = zone.isCursed;
                    saveZone.backgroundColor = zone.backgroundColor;
                    saveZone.bloomSettings = zone.bloomSettings;
                    // Positions are doubled and rounded to integers, which keeps half units: x =
                    // 3.5 is saved as 7 and loads back as 3.5, while 3.3 also saves as 7 and loads
                    // as 3.5.
                    saveZone.position2 = new IntVector2(zone.transform.position * 2, IntVector2.Mode.Round);
                    saveZone.cameraShake = zone.cameraShake;

                    Spawner[] spawners = zone.GetComponentsInChildren<Spawner>(true);
                    saveZone.saveSpawners = new SaveSpawner[spawners.Length];
                    for (int s = 0; s < spawners.Length; s++)
                    {
                        Spawner spawner = spawners[s];
                        SaveSpawner saveSpawner = new SaveSpawner();
                        saveSpawner.position2 = new IntVector2(spawner.transform.position * 2, IntVector2.Mode.Round);
                        saveSpawner.spawnChance = spawner.spawnChance;
                        saveSpawner.configurationString = spawner.GetConfiguration(false).ToString();
                        saveZone.saveSpawners[s] = saveSpawner;
                    }

                    saveData.saveZones[i] = saveZone;

                    // Get tilemaps and save.
                    TilemapBuilder[] tilemapBuilders = zone.GetComponentsInChildren<TilemapBuilder>(true);
                    saveZone.saveTilemaps = new SaveTilemap[tilemapBuilders.Length];
                    for (int tileMapBuilderNumber = 0; tileMapBuilderNumber < tilemapBuilders.Length; tileMapBuilderNumber++)
                    {
                        TilemapBuilder tilemapBuilder = tilemapBuilders[tileMapBuilderNumber];
                        TilemapGenerator tilemapGenerator = tilemapBuilder.GetComponent<TilemapGenerator>();
                        Tilemap[] tileMaps = tilemapBuilder.GetComponents<Tilemap>();

                        SaveTilemap saveTilemap = new SaveTilemap();

                        saveTilemap.id = tilemapBuilder.prefab;
                        saveTilemap.sortLayer = tilemapBuilder.sortLayer;
                        saveTilemap.position2 = new IntVector2(tilemapBuilder.transform.position * 2, IntVector2.Mode.Round);
                        saveTilemap.gridOffset2 = new IntVector2(tilemapGenerator.gridOffset * 2, IntVector2.Mode.Round);
                        saveTilemap.gridSize = tilemapGenerator.gridSize;

                        saveTilemap.tileData = new List<String>();
                        for (int j = 0; j < tileMaps.Length; j++)
                        {
                            // One character per tile, '#' for set and '.' for empty, e.g. [true,
                            // false, true] becomes "#.#"; CreateLevelFromData reverses this.
                            String gridData = new string(tileMaps[j].tiles.Select(f => (f == true) ? '#' : '.').ToArray());

                            saveTilemap.tileData.Add(gridData);
                        }

                        saveZone.saveTilemaps[tileMapBuilderNumber] = saveTilemap;
                        // One product per builder, appended in tilemap order; its list position
                        // becomes the N.tilemap entry name in SaveToFile.
                        tilemapEndProducts.Add(tilemapBuilder.GetComponent<TilemapEndRelay>().GetStoredEndProduct());

                        saveTilemap.saveExposedParameters = new List<SaveExposedParameterBase>();
                        // Only float and color parameters are stored, in builder order, and
                        // CreateLevelFromData reads them back in that same order.
                        for (int paramIndex = 0; paramIndex < tilemapBuilder.exposedParameters.Length; paramIndex++)
                        {
                            TilemapBuilder.ExposedParameter parameter = tilemapBuilder.exposedParameters[paramIndex];

                            if (parameter.fieldType == TilemapBuilder.FieldType.Float)
                            {
                                SaveExposedFloat saveParameter = new SaveExposedFloat();
                                saveParameter.value = parameter.floatValue;
                                saveTilemap.saveExposedParameters.Add(saveParameter);
                            }
                            if (parameter.fieldType == TilemapBuilder.FieldType.Color)
                            {
                                SaveExposedColor saveParameter = new SaveExposedColor();
                                saveParameter.color = parameter.colorValue;
                                saveTilemap.saveExposedParameters.Add(saveParameter);
                            }
                        }
                    }
                }
            }

            // Fetched after the zone data is built, so a failing Start check still leaves the zone
            // outputs filled.
            layout = musicManager.GetLayout();

            // If there's an error here, you probably forgot to rename your Start pattern to "Start".

            var startCount = ((layout.nodes.Where(n => n as Pattern != null)).Cast<Pattern>().Count(n => n.name == "Start"));

            if (startCount != 1)
            {
                Debug.LogWarning("Generating save data failed! There must be exactly one pattern named Start.", this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies binaryReader into the open zip entry in 4096-byte chunks until Read returns 0;
        /// the last pass writes zero bytes.
        /// </summary>
        public void CreateZipEntryFromStream(BinaryReader binaryReader, ZipOutputStream zipOutputStream)
        {
            byte[] data = new byte[4096];
            int size;

            do
            {
                size = binaryReader.Read(data, 0, data.Length);
                zipOutputStream.Write(data, 0, size);

            } while (size > 0);
        }

        /// <summary>
        /// Writes Level.xml, then Layout.xml, then 0.tilemap, 1.tilemap and so on, one per product;
        /// File.Create replaces any file already at path. Each part is serialized into its own
        /// MemoryStream, flushed so the writer's buffer reaches the stream, rewound to 0, and
        /// copied into the entry opened by PutNextEntry.
        /// </summary>
        public void SaveToFile(string path, LevelData saveData, Layout layout, List<TilemapEndRelay.TilemapEndProduct> tilemapEndProducts)
        {
            Debug.Log("Saving level save data to file", this);

            using (new Timekeeper("Saving level save data to file"))
            {
                using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(path)))
                {
                    zipOutputStream.SetLevel(compressionLevel);

                    // SAVEDATA

                    ZipEntry saveZipEntry = new ZipEntry("Level.xml");
                    // Entry times use the local clock.
                    saveZipEntry.DateTime = DateTime.Now;
                    zipOutputStream.PutNextEntry(saveZipEntry);

                    MemoryStream saveMemoryStream = new MemoryStream();

                    StreamWriter saveWriter = new StreamWriter(saveMemoryStream, System.Text.Encoding.GetEncoding("utf-8"));

                    savedataSerializer.Serialize(saveWriter, saveData);

                    saveWriter.Flush();

                    saveMemoryStream.Position = 0;

                    BinaryReader saveBinaryReader = new BinaryReader(saveMemoryStream, System.Text.Encoding.GetEncoding("utf-8"));

                    CreateZipEntryFromStream(saveBinaryReader, zipOutputStream);

                    saveWriter.Dispose();
                    saveBinaryReader.Dispose();
                    saveMemoryStream.Dispose();

                    // LAYOUT

                    ZipEntry layoutZipEntry = new ZipEntry("Layout.xml");
                    layoutZipEntry.DateTime = DateTime.Now;
                    zipOutputStream.PutNextEntry(layoutZipEntry);

                    MemoryStream layoutMemoryStream = new MemoryStream();

                    StreamWriter layoutWriter = new StreamWriter(layoutMemoryStream, System.Text.Encoding.GetEncoding("utf-8"));

                    layoutSerializer.Serialize(layoutWriter, layout);

                    layoutWriter.Flush();

                    layoutMemoryStream.Position = 0;

                    BinaryReader layoutBinaryReader = new BinaryReader(layoutMemoryStream, System.Text.Encoding.GetEncoding("utf-8"));

                    CreateZipEntryFromStream(layoutBinaryReader, zipOutputStream);

                    layoutWriter.Dispose();
                    layoutBinaryReader.Dispose();
                    layoutMemoryStream.Dispose();


                    // TILEMAPS

                    for (int tileMapIndex = 0; tileMapIndex < tilemapEndProducts.Count; tileMapIndex++)
                    {
                        TilemapEndRelay.TilemapEndProduct tilemapEndProduct = tilemapEndProducts[tileMapIndex];

                        // The list index becomes the entry name, which ReadZipEntry parses back
                        // into the slot index.
                        ZipEntry tileMapZipEntry = new ZipEntry(tileMapIndex + ".tilemap");
                        tileMapZipEntry.DateTime = DateTime.Now;
                        zipOutputStream.PutNextEntry(tileMapZipEntry);

                        MemoryStream tilemapMemoryStream = new MemoryStream();

                        BinaryWriter tilemapBinaryWriter = new BinaryWriter(tilemapMemoryStream, System.Text.Encoding.GetEncoding("utf-8"));

                        TilemapEndRelay.Serialize(tilemapBinaryWriter, tilemapEndProduct);

                        tilemapBinaryWriter.Flush();

                        tilemapMemoryStream.Position = 0;

                        BinaryReader tileMapBinaryReader = new BinaryReader(tilemapMemoryStream, System.Text.Encoding.GetEncoding("utf-8"));

                        CreateZipEntryFromStream(tileMapBinaryReader, zipOutputStream);

                        tilemapBinaryWriter.Dispose();
                        tileMapBinaryReader.Dispose();
                        tilemapMemoryStream.Dispose();
                    }

                    // Close the zip file.
                    zipOutputStream.Finish();
                    zipOutputStream.Dispose();
                }
            }
        }
    }
}
