/*
 * Places and shows a tilemap object inside a zone. Create and Copy instantiate a source under the
 * zone's tilemapsRoot, give it a sort depth and an indicator, and record the zone. Create then
 * reads the exposed parameters and can remesh, while Copy gives the new object its own mesh. Each
 * frame, Update sets renderer visibility from the mode, paint mode, the toggle state of sortLayer
 * and the selection. Exposed parameters move float or color values between named public fields on
 * other components and this object's serialized list by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using QuataTor;
using DravaVia;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
    public class TilemapBuilder : BuildObjectBase
    {
        public Material editMaterial;
        public string editMaterialTextureParameter = "_MainTex";
        public string sortLayer = string.Empty;
        public string prefab;
        /// <summary>
        /// Transforms whose world z is kept unchanged when ApplySortLayer moves this object to its
        /// sort depth.
        /// </summary>
        public Transform[] deSort;
        public ExposedParameter[] exposedParameters = new ExposedParameter[0];
        /// <summary>
        /// Cached toggle state of sortLayer, refreshed by ApplySortLayer and by the layer-toggle
        /// event.
        /// </summary>
        bool sortLayerIsShown = true;
        bool paintMode;
        public Zone zone { get; private set; }
        MeshFilter _meshFilter;
        MeshRenderer _meshRenderer;
        ModeManager _modeManager;
        BuilderManager _builderManager;

        /// <summary>
        /// This getter and the three below look the component or manager up on first use and again
        /// whenever the cached field is null.
        /// </summary>
        protected MeshFilter meshFilter
        {
            get
            {
                if (_meshFilter == null)
                {
                    _meshFilter = GetComponent<MeshFilter>();
                }

                return _meshFilter;
            }
        }

        protected MeshRenderer meshRenderer
        {
            get
            {
                if (_meshRenderer == null)
                {
                    _meshRenderer = GetComponent<MeshRenderer>();
                }

                return _meshRenderer;
            }
        }

        protected ModeManager modeManager
        {
            get
            {
                if (_modeManager == null)
                {
                    _modeManager = Octopus.GetManager<ModeManager>();
                }

                return _modeManager;
            }
        }

        protected BuilderManager builderManager
        {
            get
            {
                if (_builderManager == null)
                {
                    _builderManager = Octopus.GetManager<BuilderManager>();
                }

                return _builderManager;
            }
        }

        public bool showInPlaymode = true;
        public bool showOnlyWhenSelected;

        void OnEnable()
        {
            // The matching unsubscribe in OnDisable stops the static event from calling this
            // object after it is disabled or destroyed.
            LayerTogglerButton.onLayerToggled += OnLayerToggleButton;
        }

        void OnDisable()
        {
            LayerTogglerButton.onLayerToggled -= OnLayerToggleButton;
        }

        /// <summary>
        /// Empty here. Railroad overrides both mode hooks and calls these bases first.
        /// </summary>
        public override void OnEnterPlayMode(bool isLoadingProgress, bool isPreviewMode, string cutscene, ModeManager.CameraMode cameraMode)
        {
        }

        public override void OnEnterBuildMode()
        {
        }

        public virtual void AfterZoneActivated()
        {
        }

        public override void SetIndicatorParent()
        {
            // The zone search includes inactive objects, so an indicator can be parented while the
            // zone is inactive.
            indicator.transform.parent = transform.GetComponentInParentIncludingInactive<Zone>(true).indicatorsRoot;
        }

        public static TilemapBuilder Copy(TilemapBuilder source, Zone zone, Vector2 position)
        {
            TilemapBuilder copy = CreateCopy(source, zone, position);
            copy.zone = zone;
            // The copy gets a new Mesh filled from the source's mesh, so later remeshing of one
            // object does not change the other.
            Mesh copyMesh = new Mesh();
            source.meshFilter.sharedMesh.CopyMeshData(copyMesh, true);
            copy.meshFilter.sharedMesh = copyMesh;
            return copy;
        }

        public static TilemapBuilder Create(TilemapBuilder prefab, Zone zone, Vector2 position, bool remesh)
        {
            TilemapBuilder instance = CreateCopy(prefab, zone, position);
            instance.zone = zone;
            // Reads the instance's current component field values into its exposed-parameter list,
            // so the list starts out matching the prefab's components.
            instance.GetExposedParameterValues();

            if (remesh)
            {
                instance.GetComponent<MeshSystem>().Remesh();
            }

            return instance;
        }

        static TilemapBuilder CreateCopy(TilemapBuilder source, Zone zone, Vector2 position)
        {
            TilemapBuilder t = Instantiate(source);
            // Resetting the name drops the "(Clone)" suffix that Instantiate adds.
            t.name = source.name;
            t.transform.parent = zone.tilemapsRoot;
            t.transform.position = position;
            t.ApplySortLayer();
            BuildObjectBase.AttachIndicator(t);
            return t;
        }

        public void ApplySortLayer()
        {
            // The deSort z values are read before this object's z changes and written back
            // afterwards, because moving the parent shifts its children's world z. For example, a
            // child at z 0 stays at 0 when the parent moves to z 5.
            float[] deZ = deSort.Select(s => s.transform.position.z).ToArray();
            float z = Octopus.GetManager<SortManager>().AssignDepth(sortLayer, SortManager.Group.Tilemap);
            transform.SetPositionZ(z);

            for (int i = 0; i < deSort.Length; i++)
            {
                deSort[i].SetPositionZ(deZ[i]);
            }

            sortLayerIsShown = LayerTogglerButton.GetLayerStatus(sortLayer);
        }

        public void OnEnterPaintMode()
        {
            paintMode = true;
        }

        public void OnExitPaintMode()
        {
            paintMode = false;
        }

        void OnLayerToggleButton()
        {
            sortLayerIsShown = LayerTogglerButton.GetLayerStatus(sortLayer);
        }

        protected virtual void Update()
        {
            // In any mode other than Play, the mesh shows only outside paint mode with its layer
            // toggled on. With showOnlyWhenSelected set, it must also be the selected indicator.
            // In Play mode, showInPlaymode alone decides visibility.
            bool spriteAlwaysShown = modeManager.GetMode() != ModeManager.Mode.Play && !paintMode && sortLayerIsShown && (!showOnlyWhenSelected || builderManager.selectedIndicator == indicator);
            bool shownOnlyInPlaymode = modeManager.GetMode() == ModeManager.Mode.Play && showInPlaymode;
            meshRenderer.enabled = spriteAlwaysShown || shownOnlyInPlaymode;
        }

        [Serializable]
        public class ExposedParameter
        {
            public MonoBehaviour monoBehaviour;
            public FieldType fieldType;
            [Header("Constraints")]
            public float floatMinValue;
            [Header("Parameter Description")]
            public string label = "Undefined";
            public string field = "undefined";
            public float floatMaxValue = 1;
            [HideInInspector]
            public float floatValue;
            [HideInInspector]
            public Color colorValue;
        }

        public enum FieldType
        {
            Float,
            Color
        }

        public void GetExposedParameterValues()
        {
            for (int i = 0; i < exposedParameters.Length; i++)
            {
                ExposedParameter exposedParameter = exposedParameters[i];
                // Type.GetField(string) finds only public fields. The unboxing casts below throw
                // unless the field's value is exactly a float or a Color.
                FieldInfo fieldInfo = exposedParameter.monoBehaviour.GetType().GetField(exposedParameter.field);

                if (exposedParameter.fieldType == FieldType.Float)
                {
                    exposedParameter.floatValue = (float) fieldInfo.GetValue(exposedParameter.monoBehaviour);
                }

                if (exposedParameter.fieldType == FieldType.Color)
                {
                    exposedParameter.colorValue = (Color) fieldInfo.GetValue(exposedParameter.monoBehaviour);
                }
            }
        }

        /// <summary>
        /// The reverse of GetExposedParameterValues: it writes the stored values back into the
        /// named fields.
        /// </summary>
        public void ApplyExposedParameters()
        {
            for (int i = 0; i < exposedParameters.Length; i++)
            {
                ExposedParameter exposedParameter = exposedParameters[i];
                FieldInfo fieldInfo = exposedParameter.monoBehaviour.GetType().GetField(exposedParameter.field);

                if (exposedParameter.fieldType == FieldType.Float)
                {
                    fieldInfo.SetValue(exposedParameter.monoBehaviour, exposedParameter.floatValue);
                }

                if (exposedParameter.fieldType == FieldType.Color)
                {
                    fieldInfo.SetValue(exposedParameter.monoBehaviour, exposedParameter.colorValue);
                }
            }
        }
    }
}
