/*
 * Runs the level editor's builder mode. Each frame while the mode is active and no object is being
 * edited exclusively, it tracks which placed objects' indicators are near the mouse and selects
 * them on click. It turns held or pressed number, letter and backspace keys into create, move,
 * copy, delete and per-type edit operations. Indicators are gathered per zone into a list that
 * creation and copy append to directly, and a zone change triggers a full rebuild. Opening a
 * per-type editor hands control to a modal utility and freezes this class until ExitExclusiveMode
 * is called; holding left shift instead shows the settings panel and door connection lines.
 * Initialize must run first, because the property setter and the per-frame loop both use the
 * managers it fetches.
 */
namespace Uurnog
{
    using Gadgets;
    using DravaVia;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Toolbox;
    using UnityEngine;

    /* A class handling operations in Builder mode. */
    public class BuilderManager : OctopusManagerBase
    {
        // Whether the builder mode is active or not.
        private bool _isActive;
        /// <summary>
        /// Turning the mode off removes any drawn door connection lines so they do not stay on
        /// screen outside builder mode; turning it on draws nothing until shift is pressed.
        /// </summary>
        public bool isActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                if (!value)
                {
                    ClearDoorConnections();
                }
                _isActive = value;
            }
        }

        // The build operations available in the builder mode.
        private enum Operation
        {
            /// <summary>
            /// None means no operation key is held, which is the only state in which hovering and
            /// click-selection happen.
            /// </summary>
            None,
            CreateSpawner,
            CreateTilemap,
            CreateZone,
            Move,
            Copy,
            Delete,
            /// <summary>
            /// The four type-specific operations act by selected type: E opens the zone editor,
            /// spawner editor or tilemap selector; R opens the tilemap resizer; D opens the tilemap
            /// painter with 0 or enters a selected zone; F opens the tilemap painter with 1. Any
            /// other combination does nothing.
            /// </summary>
            TypeSpecificE,
            TypeSpecificR,
            TypeSpecificD,
            TypeSpecificF
        }

        // An animation curve describing how the cursor should size up or down compared to the camera view.
        public AnimationCurve cameraSizeToIndicatorScale;

        // The cursor for the currently selected operation.
        public OperationCursor operationCursor;

        // The indicator prefab.
        public BuildObjectIndicator indicatorPrefab;

        // The maximum distance the mouse can be from an indicator before it can be hovered.
        [Header("Indicator & Cursor")]
        public float hoverMaxDistance = 5f;

        // The color to use for door connections.
        public Color doorConnectionColor = Color.cyan;

        // The color to use for door connections with locked doors.
        public Color lockedDoorConnectionColor = Color.red;

        // References to keys root objects.
        [Header("Keys")]
        public GameObject keysRoot;
        /// <summary>
        /// Exactly one of noSelectionKeys and selectionKeys is shown at a time, and the three type
        /// groups below are shown alongside selectionKeys according to the selected object's type.
        /// </summary>
        public GameObject noSelectionKeys;
        public GameObject selectionKeys;
        public GameObject spawnerKeys;
        public GameObject tilemapKeys;
        public GameObject zoneKeys;

        // The panel holding the settings for the currently selected object.
        [Header("Settings Panel")]
        public GameObject settingsPanel;

        // The connection guide indicating connections between doors.
        [Header("Zone Connection Guides")]
        public LineRenderer doorConnectionGuidePrefab;

        // The octopus managers this Builder uses.
        private ZoneManager zoneManager;
        private SpawnManager spawnManager;
        private TilemapManager tilemapManager;
        private ModalUtilityManager modalUtilityManager;
        private BloomManager bloomManager;
        private ModeManager modeManager;

        // The zone the player was in last operation; used to detect zone changes.
        private Zone lastZone;

        // The indicator selected last operation; used to detect selection changes.
        private BuildObjectIndicator lastIndicator;

        // The indicators that will be hovered upon detection.
        private List<BuildObjectIndicator> indicators = new List<BuildObjectIndicator>();

        // The indicator currently being hovered by the cursor.
        public BuildObjectIndicator hoverIndicator { get; private set; }

        // The indicator currently being selected.
        public BuildObjectIndicator selectedIndicator { get; private set; }

        // Meaningless variable just used to record the last cursor position for later comparison.
        private Vector2 cursor = Vector2.zero;

        // The object in exclusive mode.
        private BuildObjectBase exclusiveBuildObject;

        // Operations keys that apply when no object is selected.
        private static readonly KeyCode[] unselectedOperationsKeys =
        {
            KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3
        };

        // Operations triggered when no object is selected, and the keys to trigger the respective operations.
        private static readonly Dictionary<KeyCode, Operation> unselectedOperations =
            new Dictionary<KeyCode, Operation>
            {
                { KeyCode.Alpha1, Operation.CreateSpawner },
                { KeyCode.Alpha2, Operation.CreateTilemap },
                { KeyCode.Alpha3, Operation.CreateZone },
            };

        // Operations keys that apply when an object is selected.
        private static readonly KeyCode[] selectedOperationsKeys =
        {
            KeyCode.X, KeyCode.C, KeyCode.E, KeyCode.R, KeyCode.D, KeyCode.F, KeyCode.Backspace
        };

        // Operations triggered when an object is selected, and the keys to trigger the respective operations.
        private static readonly Dictionary<KeyCode, Operation> selectedOperations =
            new Dictionary<KeyCode, Operation>
            {
                { KeyCode.X, Operation.Move },
                { KeyCode.C, Operation.Copy },
                { KeyCode.E, Operation.TypeSpecificE },
                { KeyCode.R, Operation.TypeSpecificR },
                { KeyCode.D, Operation.TypeSpecificD },
                { KeyCode.F, Operation.TypeSpecificF },
                { KeyCode.Backspace, Operation.Delete }
            };
        /*==============================================================================================================
        OctopusManagerBase Functions
        ==============================================================================================================*/

        /* Do nothing on awake. */
        public override void OnAwake()
        {

        }

        /*==============================================================================================================
        Main Methods
        ==============================================================================================================*/

        /* Finds the required managers. */
        public void Initialize()
        {
            bloomManager = Octopus.GetManager<BloomManager>();
            modeManager = Octopus.GetManager<ModeManager>();
            zoneManager = Octopus.GetManager<ZoneManager>();
            spawnManager = Octopus.GetManager<SpawnManager>();
            tilemapManager = Octopus.GetManager<TilemapManager>();
            modalUtilityManager = Octopus.GetManager<ModalUtilityManager>();
            operationCursor.Initialize();
        }

        /* Refreshes the list of all indicators in the current zone. */
        private void RefreshIndicators()
        {
            // Deselect current selection and clear the list of indicators.
            hoverIndicator = null;
            // A selected zone survives the refresh because zone indicators live under the zone
            // indicators root and are gathered again below; any other selection belonged to the
            // previous zone's contents and is dropped.
            if (selectedIndicator != null && selectedIndicator.target.GetType() != typeof(Zone))
            {
                selectedIndicator = null;
            }
            indicators.Clear();

            // Locate indicators both in the zone and the zone indicators root.
            indicators.AddRange(modeManager.currentZone.GetComponentsInChildren<BuildObjectIndicator>(true));
            // Passing true includes inactive children, so indicators hidden while exclusive mode
            // is active are still found.
            indicators.AddRange(zoneManager.zoneIndicators.GetComponentsInChildren<BuildObjectIndicator>(true));
            Debug.Log("Refreshing indicators. " + indicators.Count + " found.");
        }

        /* Executes all builder-related operations. */
        private void Update()
        {
            if (!isActive)
            {
                return;
            }
            // While a modal editor owns an object, all builder input is ignored; ExitExclusiveMode
            // clears exclusiveBuildObject so input resumes on the next frame.
            if (exclusiveBuildObject != null)
            {
                return;
            }
            // Connections are drawn once on press and cleared on release rather than every frame,
            // because each draw instantiates one line per door.
            if (Input.GetKeyDown(KeyCode.LeftShift))
            {
                DrawDoorConnections();
            }
            if (Input.GetKeyUp(KeyCode.LeftShift))
            {
                ClearDoorConnections();
            }
            settingsPanel.SetActive(Input.GetKey(KeyCode.LeftShift));
            // While shift is held the rest of the frame is skipped, so no hovering, selection or
            // operation happens while the settings panel is open.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                return;
            }
            for (int i = 0; i < indicators.Count; i++)
            {
                // Destroyed indicators compare equal to null under Unity's object equality, so
                // deleted objects fall out of the list; i-- re-checks the index that the next
                // element has shifted into.
                if (indicators[i] == null)
                {
                    indicators.RemoveAt(i);
                    i--;
                }
            }
            // Comparing with the zone seen last frame also catches the first active frame, when
            // lastZone is still null, so the list is built before it is first used.
            if (modeManager.currentZone != lastZone)
            {
                RefreshIndicators();
                lastZone = modeManager.currentZone;
            }

            // Obtain the operation that should be triggered.
            Operation operation = Operation.None;
            // operation comes from keys held this frame and drives the cursor, hovering and mouse
            // actions. operationInput comes only from keys pressed this frame, so delete and the
            // editors fire once per press. When several keys are held, the last one in the key
            // array wins.
            Operation operationInput = Operation.None;
            // Number keys only work with nothing selected and letter keys only with a selection,
            // so a selection has to be cleared, for example by clicking where nothing is hovered,
            // before creating objects.
            if (selectedIndicator == null)
            {
                for (int i = 0; i < unselectedOperationsKeys.Length; i++)
                {
                    if (Input.GetKey(unselectedOperationsKeys[i]))
                    {
                        operation = unselectedOperations[unselectedOperationsKeys[i]];
                    }
                    if (Input.GetKeyDown(unselectedOperationsKeys[i]))
                    {
                        operationInput = unselectedOperations[unselectedOperationsKeys[i]];
                    }
                }
            }
            else
            {
                for (int i = 0; i < selectedOperationsKeys.Length; i++)
                {
                    if (Input.GetKey(selectedOperationsKeys[i]))
                    {
                        operation = selectedOperations[selectedOperationsKeys[i]];
                    }
                    if (Input.GetKeyDown(selectedOperationsKeys[i]))
                    {
                        operationInput = selectedOperations[selectedOperationsKeys[i]];
                    }
                }
            }

            // If the selected object can no longer be selected, deselect it.
            if (selectedIndicator != null && selectedIndicator.selectDisabled)
            {
                selectedIndicator = null;
            }

            // Find the hover indicator.
            hoverIndicator = null;
            // Hovering is suppressed while any operation key is held, so clicking to perform an
            // operation does not also change the selection.
            if (operation == Operation.None)
            {
                float distance = float.MaxValue;
                for (int i = 0; i < indicators.Count; i++)
                {
                    if (indicators[i].selectDisabled)
                    {
                        continue;
                    }
                    var indicatorPosition = Camera.main.WorldToScreenPoint(indicators[i].transform.position);
                    float testDistance = Vector2.Distance(indicatorPosition, Input.mousePosition);
                    // Distances are in screen pixels: with hoverMaxDistance 5, indicators 3 and 4
                    // pixels from the mouse are both in range and the one at 3 wins, while one at
                    // 6 is ignored. Disabled indicators are skipped and never hover.
                    if (testDistance < hoverMaxDistance && testDistance < distance)
                    {
                        distance = testDistance;
                        hoverIndicator = indicators[i];
                    }
                }
            }

            // Select the hovered object on click if no operation is held.
            if (Input.GetMouseButtonDown(0) && operation == Operation.None)
            {
                // Clicking with nothing hovered clears the selection.
                selectedIndicator = hoverIndicator;
            }
            Type selection = null;
            if (selectedIndicator != null)
            {
                selection = selectedIndicator.target.GetType();
            }

            // Update whatever needs updating if a new object has been selected.
            if (selectedIndicator != lastIndicator)
            {
                // Shortcut groups are refreshed only when the selection changes. A selection made
                // by create or copy later in this frame is picked up on the next frame.
                UpdateShortcutDisplay(selection);
                lastIndicator = selectedIndicator;
            }

            // Set cursor icon.
            operationCursor.gameObject.SetActive(true);
            // Only the create, move and copy operations have a cursor mesh; every other case, None
            // included, hides the cursor.
            switch (operation)
            {
                case Operation.CreateZone:
                    operationCursor.SetMesh(operationCursor.zoneCursor);
                    break;
                case Operation.CreateSpawner:
                    operationCursor.SetMesh(operationCursor.spawnerCursor);
                    break;
                case Operation.CreateTilemap:
                    operationCursor.SetMesh(operationCursor.tilemapCursor);
                    break;
                case Operation.Move:
                    operationCursor.SetMesh(operationCursor.moveCursor);
                    break;
                case Operation.Copy:
                    operationCursor.SetMesh(operationCursor.copyCursor);
                    break;
                default:
                    operationCursor.gameObject.SetActive(false);
                    break;
            }

            /* Update position of operation cursor. */
            Vector2 mouseToWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Snaps to the nearest half unit: a mouse x of 1.3 gives 2.6, which rounds to 3 and
            // becomes 1.5.
            mouseToWorld.x = Mathf.Round(mouseToWorld.x * 2) / 2;
            mouseToWorld.y = Mathf.Round(mouseToWorld.y * 2) / 2;
            bool somethingInLocation = false;
            for (int i = 0; i < indicators.Count; i++)
            {
                // Both positions are doubled before conversion, so the comparison happens on the
                // same half-unit grid as the snapped mouse position.
                if (new IntVector2(indicators[i].transform.position * 2, IntVector2.Mode.Round) == new IntVector2(mouseToWorld * 2, IntVector2.Mode.Round))
                {
                    somethingInLocation = true;
                    break;
                }
            }
            // Over an occupied cell the cursor stays put and cursor keeps its previous value, so
            // create, move and copy use the last free cell instead of stacking on an existing
            // object.
            if (!somethingInLocation)
            {
                operationCursor.transform.SetPositionXY(mouseToWorld);
                cursor = new Vector2(operationCursor.transform.position.x, operationCursor.transform.position.y);
            }

            // Move selected object.
            if (Input.GetMouseButton(0) && operation == Operation.Move)
            {
                // Moves only when the indicator is at least 0.25 units from the cursor, so an
                // object already on the cursor cell is not repositioned every frame while the
                // button is held. The indicator and its target are set separately.
                if (Vector2.Distance(selectedIndicator.transform.position, cursor) >= 0.25f)
                {
                    selectedIndicator.transform.SetPositionXY(cursor);
                    selectedIndicator.target.transform.SetPositionXY(cursor);
                }
            }

            // Create new spawner.
            if (Input.GetMouseButtonDown(0) && operation == Operation.CreateSpawner)
            {
                // Created objects are selected at once and appended to the list, so they can be
                // hovered without a full refresh; spawners and tilemaps go into the current zone.
                indicators.Add(selectedIndicator = Spawner.Create(spawnManager.GetDefaultConfiguration(false), true, modeManager.currentZone, cursor, 1).indicator);
            }

            // Create new tilemap.
            if (Input.GetMouseButtonDown(0) && operation == Operation.CreateTilemap)
            {
                indicators.Add(selectedIndicator = TilemapBuilder.Create(tilemapManager.defaultPrefab, modeManager.currentZone, cursor, true).indicator);
            }

            // Create new zone.
            if (Input.GetMouseButtonDown(0) && operation == Operation.CreateZone)
            {
                int firstFreeID = 0;
                Zone[] zones = zoneManager.zoneRoot.GetComponentsInChildren<Zone>(true);
                // Finds the lowest unused suffix across all zones, inactive ones included. With
                // "New 0" and "New 1" present the new zone is "New 2"; if only "New 1" exists it
                // becomes "New 0".
                while (zones.Where(z => (z.name == ("New " + firstFreeID.ToString()))).Count() != 0)
                {
                    firstFreeID++;
                }
                Zone newZone = Zone.Create("New " + firstFreeID.ToString(), cursor);
                selectedIndicator = newZone.indicator;
                indicators.Add(newZone.indicator);
            }

            // Copy selected object.
            if (Input.GetMouseButtonDown(0) && operation == Operation.Copy)
            {
                // Spawner must match exactly, whereas tilemaps use IsAssignableFrom so subclasses
                // of TilemapBuilder are handled too; the same split is used for every
                // type-specific operation below.
                if (selection == typeof(Spawner))
                {
                    indicators.Add(selectedIndicator = Spawner.Copy((Spawner)selectedIndicator.target, modeManager.currentZone, cursor).indicator);
                }
                if (typeof(TilemapBuilder).IsAssignableFrom(selection))
                {
                    indicators.Add(selectedIndicator = TilemapBuilder.Copy((TilemapBuilder)selectedIndicator.target, modeManager.currentZone, cursor).indicator);
                }
                if (selection == typeof(Zone))
                {
                    int firstFreeID = 0;
                    Zone[] zones = zoneManager.zoneRoot.GetComponentsInChildren<Zone>(true);
                    // Copied zones use the same lowest-free-suffix search under the "Copy "
                    // prefix, giving "Copy 0", then "Copy 1", and so on.
                    while (zones.Where(z => (z.name == ("Copy " + firstFreeID.ToString()))).Count() != 0)
                    {
                        firstFreeID++;
                    }
                    Zone newZone = Zone.Copy((Zone)selectedIndicator.target, "Copy " + firstFreeID.ToString(), cursor);
                    selectedIndicator = newZone.indicator;
                    indicators.Add(newZone.indicator);
                }
            }

            // Delete selected object.
            if (operationInput == Operation.Delete)
            {
                // The zone the player is currently in cannot be deleted; the attempt only logs an
                // error and keeps the selection.
                if (selection == typeof(Zone) && modeManager.currentZone == selectedIndicator.target)
                {
                    Debug.LogError("Cannot remove the current zone!");
                }
                else
                {
                    // The shortcut display is reset immediately because the selection is now
                    // empty.
                    selectedIndicator.target.Remove();
                    selectedIndicator = null;
                    UpdateShortcutDisplay(null);
                }
            }

            // Activate type-specific editor.
            if (operationInput == Operation.TypeSpecificE)
            {
                // Zone editor.
                if (selection == typeof(Zone))
                {
                    // For each editor the cursor mesh is set first, then exclusive mode moves the
                    // cursor onto the object and shows it, and only then is the matching modal
                    // utility activated with the object.
                    operationCursor.SetMesh(operationCursor.zoneCursor);
                    EnterExclusiveMode((Zone)selectedIndicator.target);
                    modalUtilityManager.zoneEditor.Activate((Zone)selectedIndicator.target);
                }
                // Spawner editor.
                if (selection == typeof(Spawner))
                {
                    operationCursor.SetMesh(operationCursor.spawnerCursor);
                    EnterExclusiveMode((Spawner)selectedIndicator.target);
                    modalUtilityManager.spawnerEditor.Activate((Spawner)selectedIndicator.target);
                }
                // Tilemap selector.
                if (typeof(TilemapBuilder).IsAssignableFrom(selection))
                {
                    operationCursor.SetMesh(operationCursor.tilemapCursor);
                    EnterExclusiveMode((TilemapBuilder)selectedIndicator.target);
                    modalUtilityManager.tilemapSelector.Activate((TilemapBuilder)selectedIndicator.target);
                }
            }

            // Activate type-specific resizer.
            if (operationInput == Operation.TypeSpecificR)
            {
                if (typeof(TilemapBuilder).IsAssignableFrom(selection))
                {
                    operationCursor.SetMesh(operationCursor.tilemapCursor);
                    EnterExclusiveMode((TilemapBuilder)selectedIndicator.target);
                    modalUtilityManager.tilemapResizer.Activate((TilemapBuilder)selectedIndicator.target);
                }
            }

            // Activate type-specific drawer.
            if (operationInput == Operation.TypeSpecificD)
            {
                // Tilemap painter.
                if (typeof(TilemapBuilder).IsAssignableFrom(selection))
                {
                    operationCursor.SetMesh(operationCursor.tilemapCursor);
                    EnterExclusiveMode((TilemapBuilder)selectedIndicator.target);
                    modalUtilityManager.tilemapPainter.Activate((TilemapBuilder)selectedIndicator.target, 0);
                }
                // Enter zone.
                if (selection == typeof(Zone))
                {
                    // Entering a zone uses no exclusive mode. Once modeManager.currentZone
                    // changes, the lastZone check rebuilds the indicator list, and the selected
                    // zone is kept because zone selections survive the refresh.
                    modeManager.ActivateZone(
                        modeManager.currentZone, (Zone)selectedIndicator.target,
                        false, false, false,
                        false, false, false);
                }
            }

            // Activate type-specific filler.
            if (operationInput == Operation.TypeSpecificF)
            {
                if (typeof(TilemapBuilder).IsAssignableFrom(selection))
                {
                    operationCursor.SetMesh(operationCursor.tilemapCursor);
                    EnterExclusiveMode((TilemapBuilder)selectedIndicator.target);
                    modalUtilityManager.tilemapPainter.Activate((TilemapBuilder)selectedIndicator.target, 1);
                }
            }
        }

        /* Update the keys displayed based on edit mode. */
        private void UpdateShortcutDisplay(Type selectedType)
        {
            // Checks the field rather than the parameter; selectedType only decides which
            // type-specific group appears.
            if (selectedIndicator == null)
            {
                noSelectionKeys.SetActive(true);
                selectionKeys.SetActive(false);
                spawnerKeys.SetActive(false);
                tilemapKeys.SetActive(false);
                zoneKeys.SetActive(false);
            }
            else
            {
                selectionKeys.SetActive(true);
                noSelectionKeys.SetActive(false);
                spawnerKeys.SetActive(selectedType == typeof(Spawner));
                // IsAssignableFrom returns false for a null type, matching the exact type checks
                // on the neighbouring lines.
                tilemapKeys.SetActive(typeof(TilemapBuilder).IsAssignableFrom(selectedType));
                zoneKeys.SetActive(selectedType == typeof(Zone));
            }
        }

        /* Enters an object into exclusive mode. */
        private void EnterExclusiveMode(BuildObjectBase buildObject)
        {
            // Lines are removed so none stay visible while the editor runs, since Update, which
            // clears them on shift release, is paused in this mode.
            ClearDoorConnections();
            // This only logs; the new object still replaces the previous one.
            if (exclusiveBuildObject != null)
            {
                Debug.LogError("An object is already in exclusive mode!");
            }
            operationCursor.transform.SetPositionXY(buildObject.transform.position);
            operationCursor.gameObject.SetActive(true);
            keysRoot.SetActive(false);
            settingsPanel.SetActive(false);
            // Indicators are hidden, not removed, so the list stays valid and a later refresh
            // still finds them.
            modeManager.currentZone.indicatorsRoot.gameObject.SetActive(false);
            zoneManager.zoneIndicators.gameObject.SetActive(false);
            // ExitExclusiveMode reverses each of these steps except hiding the settings panel,
            // which Update sets again every frame from the shift key state.
            bloomManager.builderExclusiveModeDim = true;
            exclusiveBuildObject = buildObject;
        }

        /* Exits a build object from exclusive mode. */
        public void ExitExclusiveMode(BuildObjectIndicator selectNewIndicator = null)
        {
            // When no indicator is passed, this must only be called while an object is in
            // exclusive mode, because the else branch reads exclusiveBuildObject.
            operationCursor.gameObject.SetActive(false);
            keysRoot.SetActive(true);
            modeManager.currentZone.indicatorsRoot.gameObject.SetActive(true);
            zoneManager.zoneIndicators.gameObject.SetActive(true);
            bloomManager.builderExclusiveModeDim = false;
            // Passing an indicator rebuilds the whole list and then selects it; otherwise only the
            // edited object's indicator refreshes itself.
            if (selectNewIndicator != null)
            {
                RefreshIndicators();
                selectedIndicator = selectNewIndicator;
            }
            else
            {
                exclusiveBuildObject.indicator.RefreshIndicatorSet();
            }
            exclusiveBuildObject = null;
        }

        /* Gets whether an object is in exclusive mode. */
        public bool IsExclusiveModeActive()
        {
            return exclusiveBuildObject != null;
        }

        /* Removes all currently drawn door connections. */
        void ClearDoorConnections()
        {
            var connections = zoneManager.doorConnectionGuides;
            // Destroy takes effect at the end of the frame, so the children stay in place during
            // this loop and every index is reached.
            for (int i = 0; i < connections.childCount; i++)
            {
                Destroy(connections.GetChild(i).gameObject);
            }
        }

        /* Redraws all door connections. */
        void DrawDoorConnections()
        {
            // Old lines are removed first so repeated shift presses do not stack lines.
            ClearDoorConnections();
            var spawnerDictionary = new Dictionary<string, List<Spawner>>();
            // Find all door-like spawners.
            Func<Spawner, bool> ConnectableSpawner = s =>
                (spawnManager.GetSpawnableInfoByPrefabID(s.GetConfiguration().prefabID).prefab.GetType().IsSubclassOf(typeof(DoorBase)));
            // Categorize spawners by their targeted connections.
            var spawners = zoneManager.zoneRoot.GetComponentsInChildren<Spawner>(true).Where(ConnectableSpawner).ToArray();
            // Groups door spawners by configuration stringA. Only strict subclasses of DoorBase
            // pass the filter, so DoorBase itself does not, and spawners in inactive zones are
            // included.
            for (int i = 0; i < spawners.Length; i++)
            {
                string connection = spawners[i].GetConfiguration().stringA;
                if (!spawnerDictionary.ContainsKey(connection))
                {
                    spawnerDictionary.Add(connection, new List<Spawner>());
                }
                spawnerDictionary[connection].Add(spawners[i]);
            }
            // Draw connections for all doors with valid targets.
            var connectionTargets = spawnerDictionary.Keys.ToArray();
            for (int i = 0; i < connectionTargets.Length; i++)
            {
                var connectionList = spawnerDictionary[connectionTargets[i]];
                for (int j = 0; j < connectionList.Count; j++)
                {
                    var spawner1 = connectionList[j];
                    // Each end takes lockedDoorConnectionColor if that door's prefab type is
                    // exactly LockableDoor, so a line between a locked and an unlocked door shades
                    // from one colour to the other.
                    var color1 = (spawnManager.GetSpawnableInfoByPrefabID(spawner1.GetConfiguration().prefabID).prefab.GetType() == typeof(LockableDoor)) ?
                        lockedDoorConnectionColor : doorConnectionColor;
                    // Each door links to the next in its group and the last back to the first: A,
                    // B, C give A–B, B–C and C–A; two doors give A–B and B–A; a lone door gives a
                    // line to itself.
                    var spawner2 = connectionList[(j + 1) % connectionList.Count];
                    var color2 = (spawnManager.GetSpawnableInfoByPrefabID(spawner2.GetConfiguration().prefabID).prefab.GetType() == typeof(LockableDoor)) ?
                        lockedDoorConnectionColor : doorConnectionColor;
                    var connection = Instantiate(doorConnectionGuidePrefab);
                    // Parented under the guides root so ClearDoorConnections can find and destroy
                    // it.
                    connection.transform.parent = zoneManager.doorConnectionGuides;
                    // Lines run between the zones that contain the doors, not the doors
                    // themselves, with z set to zero by the Vector2 cast, so two linked doors in
                    // the same zone give a zero-length line.
                    connection.SetPositions(new Vector3[]
                    {
                        (Vector2)spawner1.GetZone().transform.position,
                        (Vector2)spawner2.GetZone().transform.position
                    });
                    connection.startColor = color1;
                    connection.endColor = color2;
                }
            }
        }
    }
}
