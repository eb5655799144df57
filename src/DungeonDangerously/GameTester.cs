/*
 * Starts the referenced Game by calling Initialize when this object awakes.
 */
using UnityEngine;

namespace DungeonDangerously {
    public class GameTester : MonoBehaviour {

        public Game game;
        public Camera camera;

        private void Awake () {
            game.Initialize();
        }
    }
}
