/*
 * A wall is built as a column of variation.height bricks, each spawned from
 * brickConfigurationString and centered on the wall, and the wall is turned 90 degrees for
 * horizontal variations. Each brick is told its wall and index. ExplodeBrick despawns one brick
 * and flags the colliders as stale. The next FixedUpdate rebuilds one BoxCollider2D per unbroken
 * run of remaining bricks, reusing existing components, adding new ones and destroying any extras.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CallaLia;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Uurnog
{
    public class BrickWall : SpawnableBase
    {
        /// <summary>
        /// One collider per contiguous run of bricks; index 0 covers the whole wall after spawn.
        /// </summary>
        private List<BoxCollider2D> colliders = new List<BoxCollider2D>();
        
        public PhysicsMaterial2D physicsMaterial2D;

        private Brick[] bricks;

        private bool updateCollider = false;
        
        [Multiline(3)]
        public string brickConfigurationString;
        
        [Serializable]
        public class Variation
        {
            public bool horizontal = false;
            public int height = 1;
        }
        public Variation[] variations;
        
        protected override void OnSpawn()
        {
            base.OnSpawn();
            var variation = variations[this.configuration.variation];

            if (variation.horizontal)
            {
                transform.Rotate(new Vector3(0.0f, 0.0f, 90.0f));
            }

            var brickConfiguration = Configuration.StringToConfiguration(this.brickConfigurationString);
            this.bricks = new Brick[variation.height];
            for (int i = 0; i < variation.height; i ++)
            {
                // Bricks are centered on the wall: a height of 3 gives local y positions -1, 0 and
                // 1.
                this.bricks[i] = (Brick)Spawn(brickConfiguration, this.zone, this.transform.TransformPoint(0.0f, i - (variation.height - 1) / 2f, 0.0f));
                this.bricks[i].AttachToWall(this, i);
            }

            // Starts as a single collider spanning the full height.
            this.colliders.Add(this.gameObject.AddComponent<BoxCollider2D>());
            this.colliders[0].size = new Vector2(1.0f, variation.height);
            this.colliders[0].sharedMaterial = this.physicsMaterial2D;
        }

        public void ExplodeBrick(int brickIndex)
        {
            this.bricks[brickIndex].Despawn(true);
            // The slot is left null so that the rebuild treats it as a gap; the collider work
            // waits for the next FixedUpdate.
            this.bricks[brickIndex] = null;
            this.updateCollider = true;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!this.updateCollider)
            {
                return;
            }

            int colliderCount = 0;

            var variation = this.variations[this.configuration.variation];
            int firstValidBrick = -1;
            for (int i = 0; i < variation.height; i ++)
            {
                if (this.bricks[i] != null && firstValidBrick == -1)
                {
                    firstValidBrick = i;
                }
                
                // A run ends at the last slot or before a null slot; the Length check comes first,
                // so bricks[i + 1] is never read past the end.
                if (i == this.bricks.Length - 1 || this.bricks[i + 1] == null)
                {
                    if (firstValidBrick != -1)
                    {
                        BoxCollider2D boxCollider2D = null;

                        if (colliderCount < this.colliders.Count)
                        {
                            boxCollider2D = this.colliders[colliderCount];
                        }
                        else
                        {
                            this.colliders.Add(this.gameObject.AddComponent<BoxCollider2D>());
                            this.colliders[this.colliders.Count - 1].sharedMaterial = this.physicsMaterial2D;
                            boxCollider2D = this.colliders[this.colliders.Count - 1];
                        }

                        float parentA = variation.height / 2.0f;
                        float length = i - firstValidBrick + 1;
                        float halfLength = length / 2.0f;
                        // The offset centers the run: for height 5 with slot 2 empty, bricks 0-1
                        // give offset -2.5 + 0 + 1 = -1.5, and bricks 3-4 give 1.5, each of size
                        // 2.
                        boxCollider2D.offset = new Vector2(0, -parentA + firstValidBrick + halfLength);
                        boxCollider2D.size = new Vector2(1, length);
                        
                        firstValidBrick = -1;
                        
                        colliderCount ++;
                    }
                }
            }

            // Colliders beyond the runs found are destroyed from the end of the list.
            while (this.colliders.Count > colliderCount)
            {
                Destroy(this.colliders[this.colliders.Count - 1]);
                this.colliders.RemoveAt(this.colliders.Count - 1);
            }

            this.updateCollider = false;
        }
    }
}
