/*
 * Hits destructables whose destruct-area collider stays inside this trigger. A dynamic rigidbody
 * gets the parent Railroad's xForce/yForce added to its velocity and its torque added to its
 * angular velocity. ApplyDamage then runs at a random point within one unit of the destructable,
 * using the railroad's randomForce.
 */
using System;
using DravaVia;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
    public class RailroadDamageArea : MonoBehaviour
    {
        LayerManager layerManager;
        Railroad railroad;

        void Awake()
        {
            layerManager = Octopus.GetManager<LayerManager>();
            railroad = transform.GetComponentInParentIncludingInactive<Railroad>(false);
        }

        void OnTriggerStay2D(Collider2D other)
        {
            if (!other.gameObject.layer.IsLayerInMask(layerManager.destructAreas))
            {
                return;
            }

            DestructArea destructArea = other.GetComponent<DestructArea>();
            Vector2 randomInsideCircle = (Vector2) destructArea.destructable.transform.position + UnityEngine.Random.insideUnitCircle;
            Rigidbody2D rigidbody = destructArea.destructable.rigidbody2D;

            // OnTriggerStay2D fires on each physics step while the overlap lasts, so these
            // additions pile up every step.
            if (rigidbody != null && !rigidbody.isKinematic)
            {
                rigidbody.velocity += new Vector2(railroad.xForce, railroad.yForce);
                rigidbody.angularVelocity += railroad.torque;
            }

            destructArea.destructable.ApplyDamage(GetComponentInParent<Zone>(), DestructableBase.DamageType.Rail, randomInsideCircle, railroad.randomForce, null, null);
        }
    }
}
