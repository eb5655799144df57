/*
 * An arcade cabinet that starts a minigame once every pressure button with the same stringA is
 * pressed and a player exists. While the game runs it hides the HUD, blocks player controls and
 * counts down through meshes with a bleep per whole step. At zero it takes the score from
 * ExitGame. When the game object later reads as null, the score goes to
 * ModeManager.coinsFromLoadingGame and controls come back. If the player leaves the zone or is no
 * longer in the Normal state, or the object is disabled, DestroyGame ends it early.
 */
using System.Collections.Generic;
using Gadgets;
using DravaVia;
using UnityEngine;
using DungeonDangerously;

namespace Uurnog
{
    public class Computer : SpawnableBase
    {
        public DungeonDangerously.Game gamePrefab;
        public Mesh offMesh;
        public Mesh[] countdownMeshes;
        public float countdownSpeed = 0.5f;
        public float countdownPitch = 1.5f;
        public Bleep countdownBleep;
        public Bleep startBleep;
        public Bleep endBleep;

        private MeshFilter meshFilter;

        private DungeonDangerously.Game game;

        private bool controlsBlocked;

        private SingletonManager singletonManager;

        private Player player;

        private bool lastHideHudStatus;

        /// <summary>
        /// -1 means no countdown is running; Update only ticks it while it differs from -1.
        /// </summary>
        private float countdown = -1.0f;

        private int score;

        /// <summary>
        /// Filled once in OnPostSpawn, after the zone's spawnables exist.
        /// </summary>
        private List<PressureButton> linkedPressureButtons = new List<PressureButton>();

        protected override void OnSpawn()
        {
            base.OnSpawn();

            this.meshFilter = GetComponent<MeshFilter>();

            this.singletonManager = Octopus.GetManager<SingletonManager>();
        }

        protected override void OnPostSpawn()
        {
            base.OnPostSpawn();

            // Buttons are linked by equal stringA; the cast expects the zone to return only
            // PressureButton entries for this type.
            List<SpawnableBase> buttons = this.zone.GetSpawnablesByType(typeof(PressureButton)); ;

            for (int i = 0; i < buttons.Count; i++)
            {
                PressureButton button = (PressureButton)buttons[i];
                if (button != null && button.GetConfiguration(false).stringA == this.configuration.stringA)
                {
                    this.linkedPressureButtons.Add(button);
                }
            }
        }

        protected override void Update()
        {
            base.Update();

            // check if playing a game
            if (this.game == null)
            {
                // restore if was playing a game
                if (this.controlsBlocked)
                {
                    // Only reached when the game ended without DestroyGame, since DestroyGame
                    // clears controlsBlocked; so an early exit never hands over a score.
                    Octopus.GetManager<ModeManager>().coinsFromLoadingGame = this.score;
                    this.meshFilter.sharedMesh = this.offMesh;
                    RestoreHudAndControls();
                }

                // not playing, check of buttons are down
                bool status = true;
                // Every linked button's floatA must round to 1; with no linked buttons status
                // stays true and a game starts as soon as a player exists.
                for (int i = 0; i < this.linkedPressureButtons.Count; i++)
                {
                    if (Mathf.RoundToInt(this.linkedPressureButtons[i].GetConfiguration(false).floatA) != 1)
                    {
                        status = false;
                        break;
                    }
                }

                if (status)
                {
                    this.player = this.singletonManager.GetSingleton<Player>(true);
                    // if there is a player, start the game and a countdown
                    if (this.player != null)
                    {
                        HideHudAndBlockControls();

                        // Parented to the cabinet while keeping its world position.
                        this.game = Instantiate(this.gamePrefab, this.transform, true);
                        this.game.Initialize();
                        // Starting at 9 with countdownSpeed 0.5 gives 18 seconds of play.
                        this.countdown = 9;
                        this.score = 0;

                        this.bleepManager.AllocateAndPlay(this.startBleep, this.transform, 1.0f);
                    }
                }
            }
            // check or playing a game
            if (this.game != null)
            {
                // player died or left, kill animation
                if (this.player == null || this.player.GetState() != Player.StateEnum.Normal || this.player.zone != this.zone)
                {
                    DestroyGame();
                }
                else if (this.countdown != -1.0f)
                {
                    // Example: speed 0.5 and deltaTime 0.02 drop it by 0.01 per frame; going from
                    // 8.005 to 7.995 changes the ceiling from 9 to 8, which swaps the mesh and
                    // plays one bleep. The mesh index is capped at the last mesh.
                    float lastCountdown = this.countdown;
                    this.countdown = Mathf.Max(this.countdown - Time.deltaTime * this.countdownSpeed, 0.0f);
                    this.meshFilter.sharedMesh = this.countdownMeshes[Mathf.Min(Mathf.CeilToInt(this.countdown), this.countdownMeshes.Length - 1)];
                    // Mathf.Max clamps to exactly 0, so this equality is reached.
                    if (this.countdown == 0.0f)
                    {
                        this.score = this.game.ExitGame();
                        this.countdown = -1.0f;
                        this.bleepManager.AllocateAndPlay(this.endBleep, this.transform, 1.0f);
                    }
                    else
                    {
                        if (Mathf.CeilToInt(lastCountdown) != Mathf.CeilToInt(this.countdown))
                        {
                            // The new whole-second value is passed as the bleep's clip index.
                            this.bleepManager.AllocateAndPlay(this.countdownBleep, Mathf.CeilToInt(this.countdown), this.transform, this.countdownPitch);
                        }
                    }
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Disabling ends any running game and gives controls back.
            DestroyGame();
        }

        private void DestroyGame()
        {
            // Guarded because OnDisable can reach here while meshFilter is still unassigned.
            if (this.meshFilter != null)
            {
                this.meshFilter.sharedMesh = this.offMesh;
            }
            if (this.controlsBlocked)
            {
                RestoreHudAndControls();
            }
            if (this.game != null)
            {
                // Unity's destroyed-object check makes the game field compare equal to null
                // afterwards, which is how Update sees the game is over.
                Destroy(this.game.gameObject);
            }
        }

        private void HideHudAndBlockControls()
        {
            this.controlsBlocked = true;
            this.player.blockControls = true;
            this.player.SetSpeed(0.0f, true);
            // Keeps the earlier hideHud value so restoring returns to it instead of forcing it
            // off.
            this.lastHideHudStatus = HUDManager.hideHud;
            HUDManager.hideHud = true;
        }

        private void RestoreHudAndControls()
        {
            this.controlsBlocked = false;
            HUDManager.hideHud = this.lastHideHudStatus;
            // Only the player access is guarded; the HUD flag is restored regardless.
            if (player != null)
            {
                this.player.blockControls = false;
            }
        }
    }
}
