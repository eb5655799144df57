/*
 * Shows a win list of required items, taken from configuration.children, on a row of item slots
 * plus a player figure, and lets callers tick items off it. IsMatchOnWinList and RemoveFromList
 * match a configuration by prefabID and, unless the prefab's variations are minor, by variation as
 * well. A removal marks the slot with removedItemMaterial, saves progress and starts
 * refreshCountdown. When that countdown runs out, Update plays confirmBleep and RefreshDisplay
 * redraws the shortened list. Until the computer becomes inactive, Update also picks the body mesh
 * from the set chosen by SetItemStatus, indexed by the cycleAnimator frame.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
    public class WinComputer : SpawnableBase
    {
        #region Members

        #region Serialized properties

        [Header("Settings")]
        public Mesh[] normalMeshes;
        public Mesh[] wrongItemMeshes;
        public Mesh[] rightItemMeshes;
        public Vector3 itemScale = new Vector3(0.75f, 0.75f, 0.75f);
        public MeshFilter[] winItems;
        public HumanVariations humanVariations;
        public MeshFilter playerFilter;
        public MeshRenderer playerRenderer;
        public Material winItemMaterial;
        public Material removedItemMaterial;
        public CycleAnimator cycleAnimator;

        public float absorbRefreshTime = 0.5f;

        /// <summary>
        /// A value of -1 means no refresh is pending; any other value is the seconds left until the
        /// delayed RefreshDisplay in Update.
        /// </summary>
        private float refreshCountdown = -1;

        public Bleep confirmBleep;

        #endregion

        private enum PlayerDisplayMode
        {
            Show,
            Remove
        }

        /// <summary>
        /// Starts as Show. RemovePlayerFromDisplay switches it to Remove, and RefreshDisplay acts
        /// on it only once the list is empty.
        /// </summary>
        private PlayerDisplayMode playerDisplayMode;
        /// <summary>
        /// Cleared when the player is removed from an empty list, or by Deactivate. While it is
        /// false, Update shows only the normal animation and a pending refresh never runs.
        /// </summary>
        private bool active = true;
        private WinTeleporter.ItemMode itemMode;
        private MeshFilter meshFilter;
        private SpawnManager spawnManager;
        private SaveManager saveManager;
        private InitializationManager initializationManager;

        #endregion

        protected override void OnSpawn()
        {
            base.OnSpawn();

            // Caching
            meshFilter = GetComponent<MeshFilter>();
            spawnManager = Octopus.GetManager<SpawnManager>();
            saveManager = Octopus.GetManager<SaveManager>();
            initializationManager = Octopus.GetManager<InitializationManager>();

            RefreshDisplay();
        }

        protected override void Update()
        {
            base.Update();

            if (!active)
            {
                // The animator frame indexes every mesh array, so each array needs at least as
                // many meshes as the animator has frames.
                int normalIndex = cycleAnimator.GetFrame();
                meshFilter.sharedMesh = normalMeshes[normalIndex];
                return;
            }

            // Refresh countdown
            if (refreshCountdown != -1)
            {
                refreshCountdown = Mathf.Max(refreshCountdown - Time.deltaTime, 0);

                if (refreshCountdown == 0)
                {
                    bleepManager.AllocateAndPlay(confirmBleep, transform);
                    RefreshDisplay();
                    refreshCountdown = -1;
                }
            }

            // Update item mesh
            var itemIndex = cycleAnimator.GetFrame();

            // itemMode comes from SetItemStatus and selects which animated set is shown.
            switch (itemMode)
            {
                case WinTeleporter.ItemMode.None:
                    {
                        meshFilter.sharedMesh = normalMeshes[itemIndex];
                        break;
                    }
                case WinTeleporter.ItemMode.Wrong:
                    {
                        meshFilter.sharedMesh = wrongItemMeshes[itemIndex];
                        break;
                    }
                case WinTeleporter.ItemMode.Right:
                    {
                        meshFilter.sharedMesh = rightItemMeshes[itemIndex];
                        break;
                    }
            }
        }

        private void RefreshDisplay()
        {
            // Refresh displayed winning items
            for (int i = 0; i < winItems.Length; i++)
            {
                // Slot i shows child i. Slots past the end of the list are hidden and this method
                // never shows them again, so after a removal the remaining items shift down one
                // slot and the last slot disappears.
                if (i < configuration.children.Count)
                {
                    var childConfiguration = configuration.children[i];
                    bool flipX;
                    var mesh = childConfiguration.spawnableInfo.configurationCop.GetPreviewMesh(childConfiguration, out flipX);

                    winItems[i].sharedMesh = mesh;
                    // When the preview mesh is flippable, the child's direction becomes the x
                    // scale (for example, -1 mirrors it); otherwise the item keeps itemScale as
                    // is.
                    int direction = flipX ? childConfiguration.direction : 1;
                    winItems[i].transform.localScale = Vector3.Scale(itemScale, new Vector3(direction, 1, 1));
                    // Reapplies winItemMaterial, undoing any removedItemMaterial that
                    // RemoveFromList set on the slot.
                    winItems[i].GetComponent<MeshRenderer>().sharedMaterial = winItemMaterial;
                }
                else
                {
                    winItems[i].gameObject.SetActive(false);
                }
            }

            // Refresh human
            if (configuration.children.Count == 0)
            {
                if (playerDisplayMode == PlayerDisplayMode.Show)
                {
                    // selectedCharacter indexes humanVariations.variations and must be in range.
                    playerFilter.sharedMesh = humanVariations.variations[initializationManager.selectedCharacter].normalState.standing;
                    playerRenderer.enabled = true;
                }

                if (playerDisplayMode == PlayerDisplayMode.Remove)
                {
                    playerRenderer.enabled = false;
                    active = false;
                }
            }
        }

        public bool IsMatchOnWinList(Configuration otherConfiguration)
        {
            for (int i = 0; i < configuration.children.Count; i++)
            {
                var childConfiguration = configuration.children[i];

                if (otherConfiguration.prefabID == childConfiguration.prefabID)
                {
                    // A match needs the same prefabID and, unless that prefab's variations are
                    // marked minor, the same variation. For example, two items of one prefab with
                    // variations 1 and 2 match only if variationsAreMinor is set.
                    if (spawnManager.GetSpawnableInfoByPrefabID(childConfiguration.prefabID).variationsAreMinor ||
                        childConfiguration.variation == otherConfiguration.variation)
                    {
                        // Items matches
                        return true;
                    }
                }
            }

            return false;
        }

        public void RemoveFromList(Configuration otherConfiguration)
        {
            for (int i = 0; i < configuration.children.Count; i++)
            {
                var childConfiguration = configuration.children[i];

                if (otherConfiguration.prefabID == childConfiguration.prefabID)
                {
                    if (spawnManager.GetSpawnableInfoByPrefabID(childConfiguration.prefabID).variationsAreMinor ||
                        childConfiguration.variation == otherConfiguration.variation)
                    {
                        // Remove item
                        RefreshDisplay();
                        configuration.children.RemoveAt(i);
                        winItems[i].GetComponent<MeshRenderer>().sharedMaterial = removedItemMaterial;

                        // Save progression
                        saveManager.SaveProgressDelayed(false, true, "Item removed from win computer.");

                        // Visual feedback
                        refreshCountdown = absorbRefreshTime;

                        // Only the first matching entry is removed, so duplicates on the list need
                        // one removal each.
                        break;
                    }
                }
            }
        }

        public bool IsWinListEmpty()
        {
            return configuration.children.Count == 0;
        }

        public void SetItemStatus(WinTeleporter.ItemMode itemMode)
        {
            this.itemMode = itemMode;
        }

        public void RemovePlayerFromDisplay()
        {
            // Update state
            playerDisplayMode = PlayerDisplayMode.Remove;
            // The greyed-out figure stays until refreshCountdown runs out. The follow-up
            // RefreshDisplay hides it only if the win list is already empty.
            playerRenderer.sharedMaterial = removedItemMaterial;
            refreshCountdown = absorbRefreshTime;
        }

        public void Deactivate()
        {
            active = false;

            for (int i = 0; i < winItems.Length; i++)
            {
                // Hides every item slot and the player figure at once, with no delayed refresh.
                winItems[i].gameObject.SetActive(false);
            }

            playerFilter.gameObject.SetActive(false);
        }
    }
}
