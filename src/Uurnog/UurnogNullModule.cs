/*
 * Module whose only work is setting its shape: the configured variation's isTall flag enables
 * exactly one collider and activates exactly one destruct area, either the tall or the normal one,
 * and turns off the other pair.
 */
using System;
using UnityEngine;

namespace Uurnog {
    public class UurnogNullModule : UurnogModuleBase {
        [Header("Null Module")]
        public Collider2D normalCollider;

        public Collider2D tallCollider;

        public DestructArea normalDestructArea;

        public DestructArea tallDestructArea;

        public NullVariation[] nullVariations;

        protected override void OnSpawn() {
            base.OnSpawn();

            var variation = nullVariations[configuration.variation];
            normalCollider.enabled = !variation.isTall;
            normalDestructArea.gameObject.SetActive(!variation.isTall);
            tallCollider.enabled = variation.isTall;
            tallDestructArea.gameObject.SetActive(variation.isTall);
        }

        [Serializable]
        public class NullVariation {
            public bool isTall;
        }
    }
}
