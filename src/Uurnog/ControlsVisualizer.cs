/*
 * Shows which controls are being used by driving a "_Greyout" float on one material per control.
 * Awake gives each renderer its own copy of its material. The On... methods and Left/Right drop
 * that control's value to zero or below when the control is used, and Update raises every value
 * back toward 1 each frame. OnDestroy removes the copies made in Awake.
 */
using Uurnog;
using UnityEngine;
using Toolbox;
using System.Linq;


namespace Uurnog
{
    public class ControlsVisualizer : MonoBehaviour
    {
        public Renderer jumpRenderer;
        private Material jumpMaterial;
        public Renderer leftRenderer;
        private Material leftMaterial;
        public Renderer rightRenderer;
        private Material rightMaterial;
        public Renderer pickupRenderer;
        private Material pickupMaterial;
        public Renderer putdownRenderer;
        private Material putdownMaterial;
        public Renderer throwRenderer;
        private Material throwMaterial;
        public Renderer useRenderer;
        private Material useMaterial;

        private Material[] materials;

        void Awake()
        {
            // Each renderer gets a new Material cloned from its shared one, so changing _Greyout
            // here affects only these renderers and not every object using the original asset; the
            // name suffix marks the copy.
            jumpRenderer.sharedMaterial = jumpMaterial = new Material(jumpRenderer.sharedMaterial);
            jumpMaterial.name += " (Controls Visualizer)";
            leftRenderer.sharedMaterial = leftMaterial = new Material(leftRenderer.sharedMaterial);
            leftMaterial.name += " (Controls Visualizer)";
            rightRenderer.sharedMaterial = rightMaterial = new Material(rightRenderer.sharedMaterial);
            rightMaterial.name += " (Controls Visualizer)";
            pickupRenderer.sharedMaterial = pickupMaterial = new Material(pickupRenderer.sharedMaterial);
            pickupMaterial.name += " (Controls Visualizer)";
            putdownRenderer.sharedMaterial = putdownMaterial = new Material(putdownRenderer.sharedMaterial);
            putdownMaterial.name += " (Controls Visualizer)";
            throwRenderer.sharedMaterial = throwMaterial = new Material(throwRenderer.sharedMaterial);
            throwMaterial.name += " (Controls Visualizer)";
            useRenderer.sharedMaterial = useMaterial = new Material(useRenderer.sharedMaterial);
            useMaterial.name += " (Controls Visualizer)";

            // Update and OnDestroy walk only this array, so a control added above must also be
            // added here.
            materials = new Material[] { jumpMaterial, leftMaterial, rightMaterial, pickupMaterial, putdownMaterial, throwMaterial, useMaterial };
        }

        public void OnJump()
        {
            jumpMaterial.SetFloat("_Greyout", 0);
        }
        /// <summary>
        /// The value goes below zero in proportion to the press, so a stronger press takes longer
        /// to fade back: at amount 1 it starts at -1 and needs 0.25 seconds to reach 1.
        /// </summary>
        public void Left(float amount)
        {
            leftMaterial.SetFloat("_Greyout", -amount);
        }
        public void Right(float amount)
        {
            rightMaterial.SetFloat("_Greyout", -amount);
        }
        public void OnPickup()
        {
            pickupMaterial.SetFloat("_Greyout", 0);
        }
        public void OnPutdown()
        {
            putdownMaterial.SetFloat("_Greyout", 0);
        }
        public void OnThrow()
        {
            throwMaterial.SetFloat("_Greyout", 0);
        }
        public void OnUse()
        {
            useMaterial.SetFloat("_Greyout", 0);
        }

        void Update()
        {
            for (int i = 0; i < materials.Length; i++)
            {
                // Adds 8 per second, capped at 1, so a value set to 0 returns to 1 after 0.125
                // seconds.
                materials[i].SetFloat("_Greyout", Mathf.Min(materials[i].GetFloat("_Greyout") + Time.deltaTime * 8f, 1));
            }
        }
        void OnDestroy()
        {
            // The array is null if Awake never ran; the materials were created in Awake, so they
            // are destroyed here to free them.
            if (materials != null)
            {
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] != null)
                    {
                        Destroy(materials[i]);
                    }
                }
            }
        }
    }
}
