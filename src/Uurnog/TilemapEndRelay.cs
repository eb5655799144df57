/*
 * Turns the mesh from the tilemap mesh pipeline into a stored end product: the mesh plus collider
 * outlines traced from the tilemaps. ModifyMesh wraps the mesh, then GenerateEndProduct marks each
 * grid cell as solid or empty, traces the solid regions into contours, and builds polygon outlines
 * (pushed along corner bisectors) and closed edge outlines. StoreAndApplyEndProduct keeps the
 * result and writes it into edge, polygon and auxiliary colliders and a fresh MeshFilter mesh.
 * Serialize and TryDeserialize move an end product through a binary stream of tag strings, each
 * followed by its data.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
    public class TilemapEndRelay : QuataTor.MeshModifierBase
    {
        [Header("Settings")]
        public bool recalculateBounds = true;
        /// <summary>
        /// When set, outlines go into this object's PolygonCollider2D, which ApplyStoredEndProduct
        /// expects to exist.
        /// </summary>
        public bool generatePolygonCollider;
        /// <summary>
        /// When set, edgeColliderRoot gets one EdgeCollider2D per outline, and it must be assigned.
        /// </summary>
        public bool generateEdgeCollider;
        public GameObject edgeColliderRoot;
        public PhysicsMaterial2D edgeColliderPhysicsMaterial;
        /// <summary>
        /// Distance each polygon outline point moves along its corner bisector; with the default of
        /// -0.1, the outline moves about a tenth of a unit to the opposite side of the bisector.
        /// Edge outlines are never moved.
        /// </summary>
        public float expandPolygonCollider = -0.100f;

        public enum AuxiliaryColliderMode
        {
            Polygon, Edge
        }
        /// <summary>
        /// Optional collider that receives the polygon or edge outlines, as chosen by
        /// auxiliaryColliderMode, in addition to the regular colliders.
        /// </summary>
        public PolygonCollider2D auxiliaryCollider;
        public AuxiliaryColliderMode auxiliaryColliderMode;

        [SerializeField, Header("End Product")]
        private TilemapEndProduct storedEndProduct = new TilemapEndProduct(null, new List<Vector2Array>(), new List<Vector2Array>());

        /// <summary>
        /// Mesh created during play mode, tracked so it can be destroyed when it is replaced or
        /// when the object goes away.
        /// </summary>
        private Mesh runtimeMesh;

        static Dictionary<string, int> gi;

        public override void ModifyMesh(Mesh mesh)
        {
            // Bounds are recalculated before the mesh is wrapped, so the new bounds become part of
            // the stored end product.
            if (recalculateBounds) mesh.RecalculateBounds();

            StoreAndApplyEndProduct(GenerateEndProduct(new Gadgets.ListMesh(mesh)));
        }

        public void StoreAndApplyEndProduct(TilemapEndProduct endProduct)
        {
            storedEndProduct = endProduct;
            // Storing comes first because ApplyStoredEndProduct reads only from storedEndProduct.
            ApplyStoredEndProduct();
        }

        public TilemapEndProduct GetStoredEndProduct() => storedEndProduct;

        private void ApplyStoredEndProduct()
        {
            TilemapGenerator generator = GetComponent<TilemapGenerator>();

            if (generateEdgeCollider)
            {
                // Every existing EdgeCollider2D on the root is removed first, so repeated applies
                // do not pile up colliders. In play mode Destroy is used; in edit mode
                // DestroyImmediate removes them at once.
                EdgeCollider2D[] edgeColliders = edgeColliderRoot.GetComponents<EdgeCollider2D>();
                for (int i = 0; i < edgeColliders.Length; i++)
                    if (Application.isPlaying) Destroy(edgeColliders[i]);
                    else DestroyImmediate(edgeColliders[i]);

                for (int i = 0; i < storedEndProduct.edgeColliders.Count; i++)
                {
                    EdgeCollider2D edgeCollider = edgeColliderRoot.AddComponent<EdgeCollider2D>();
                    // Each collider gets one outline. Edge outlines have their first point
                    // repeated at the end, so each one forms a closed loop.
                    edgeCollider.points = storedEndProduct.edgeColliders[i].array;
                    // Outlines are in grid space, so the generator's grid offset lines them up
                    // with the mesh.
                    edgeCollider.offset = generator.gridOffset;
                    edgeCollider.sharedMaterial = edgeColliderPhysicsMaterial;
                }
            }

            if (generatePolygonCollider)
            {
                PolygonCollider2D polygonCollider = GetComponent<PolygonCollider2D>();
                // Setting pathCount to the outline count drops any paths left from an earlier
                // result.
                polygonCollider.pathCount = storedEndProduct.polygonColliders.Count;
                for (int i = 0; i < storedEndProduct.polygonColliders.Count; i++)
                    polygonCollider.SetPath(i, storedEndProduct.polygonColliders[i].array);
                polygonCollider.offset = generator.gridOffset;
            }

            if (auxiliaryCollider != null)
            {
                List<Vector2Array> storedColliders;

                if (auxiliaryColliderMode == AuxiliaryColliderMode.Polygon) storedColliders = storedEndProduct.polygonColliders;
                else if (auxiliaryColliderMode == AuxiliaryColliderMode.Edge) storedColliders = storedEndProduct.edgeColliders;
                else throw new ArgumentOutOfRangeException("Non-existent collider mode!");

                auxiliaryCollider.pathCount = storedColliders.Count;
                for (int i = 0; i < storedColliders.Count; i++)
                    auxiliaryCollider.SetPath(i, storedColliders[i].array);
                auxiliaryCollider.offset = generator.gridOffset;
            }

            MeshFilter meshFilter = GetComponent<MeshFilter>();
            // Every apply builds a new Mesh from the stored list mesh instead of reusing the one
            // on the filter.
            meshFilter.sharedMesh = storedEndProduct.listMesh.NewMesh();
            // The previous play-mode mesh is destroyed before the new one is tracked. In edit mode
            // runtimeMesh is never assigned, so nothing is destroyed here.
            if (runtimeMesh != null) Destroy(runtimeMesh);
            if (Application.isPlaying) runtimeMesh = meshFilter.sharedMesh;
        }

        private void OnDestroy()
        {
            // Frees the play-mode mesh this component created.
            if (runtimeMesh != null) Destroy(runtimeMesh);
        }

        private TilemapEndProduct GenerateEndProduct(Gadgets.ListMesh listMesh)
        {
            TilemapGenerator generator = GetComponent<TilemapGenerator>();
            Tilemap[] tilemaps = GetComponents<Tilemap>();

            TilemapEndProduct tilemapEndProduct = new TilemapEndProduct(listMesh, new List<Vector2Array>(), new List<Vector2Array>());

            // With both collider kinds off, the result is the mesh with two empty outline lists.
            if (!generatePolygonCollider && !generateEdgeCollider) return tilemapEndProduct;

            // One pixel per grid cell: white where GetColliderStatus reports a collider, clear
            // otherwise. This gives the contour tracer a two-colour image.
            Color32[] image = new Color32[generator.gridSize.x * generator.gridSize.y];
            for (int y = 0; y < generator.gridSize.y; y++)
                for (int x = 0; x < generator.gridSize.x; x++)
                    image[TilemapGenerator.GetPixelIndex(x, y, generator.gridSize.x)] = GetColliderStatus(new Gadgets.IntVector2(x, y), generator, tilemaps) ? Color.white : Color.clear;

            List<List<Vector2>> segmentList = new List<List<Vector2>>();

            Gadgets.DoubleKeyDictionary<Gadgets.IntVector2, Color32, List<Gadgets.IntVector2>> segments = TeldaBex.SegmentGenerator.Generate(image, generator.gridSize.x, generator.gridSize.y);
            // Contours come back grouped by colour, and each contour is a flat float array of
            // alternating x and y values.
            Dictionary<Color32, List<float[]>> contours = TeldaBex.ContourGenerator.Generate(segments, 0f, 255, true);
            Color32[] colorKeys = contours.Keys.ToArray();
            int numContours = 0;
            for (int i = 0; i < colorKeys.Length; i++)
                for (int j = 0; j < contours[colorKeys[i]].Count; j++)
                    numContours++;

            int cm = 0;
            for (int i = 0; i < colorKeys.Length; i++)
            {
                List<float[]> contoursColor = contours[colorKeys[i]];
                for (int j = 0; j < contoursColor.Count; j++)
                {
                    float[] contour = contoursColor[j];
                    // Pairs of floats become points, so a contour of 8 floats yields 4 points; an
                    // odd trailing value would be dropped.
                    Vector2[] contourVec2s = new Vector2[contour.Length / 2];
                    for (int k = 0; k < contourVec2s.Length; k++)
                        contourVec2s[k] = new Vector2(contour[(k * 2)], contour[k * 2 + 1]);
                    segmentList.Add(contourVec2s.ToList());
                    cm += 1;
                }
            }

            List<List<Vector2>> expandedSegmentList = new List<List<Vector2>>();
            for (int i = 0; i < segmentList.Count; i++)
            {
                List<Vector2> segment = segmentList[i];
                List<Vector2> newSegment = new List<Vector2>();
                for (int j = 0; j < segment.Count; j++)
                {
                    int currentIndex = j;
                    // Indices of the neighbouring points before and after j in the outline, taken
                    // through Repeat with the point count.
                    int previousIndex = (j - 1).Repeat(segment.Count);
                    int nextIndex = (j + 1).Repeat(segment.Count);
                    // Unit vectors from the current point toward its previous and next neighbours.
                    // Their sum points along the bisector of the corner angle.
                    Vector2 direction1 = (segment[previousIndex] - segment[currentIndex]).normalized;
                    Vector2 direction2 = (segment[nextIndex] - segment[currentIndex]).normalized;

                    float dir1 = Mathf.Atan2(direction1.y, direction1.x) * Mathf.Rad2Deg;
                    float dir2 = Mathf.Atan2(direction2.y, direction2.x) * Mathf.Rad2Deg;

                    float dir3 = Mathf.DeltaAngle(dir1, dir2);

                    Vector2 direction3 = (direction1 + direction2).normalized;
                    // The sign of the signed angle from direction1 to direction2 sets which way
                    // the bisector points. Example: corner (0,0), previous (1,0), next (0,1) gives
                    // angles 0 and 90, a delta of 90, and a bisector of (0.707, 0.707). With -0.1
                    // the point moves to about (-0.071, -0.071). Collinear neighbours sum to a
                    // zero vector, which normalizes to zero, so those points stay put.
                    if (dir3 < 0) direction3 = -direction3;

                    newSegment.Add(segment[j] + direction3 * expandPolygonCollider);
                }
                // Each expanded outline is a new list, so closing the edge outlines later does not
                // change the polygon outlines.
                expandedSegmentList.Add(newSegment);
            }

            if (generatePolygonCollider)
            {
                for (int i = 0; i < expandedSegmentList.Count; i++)
                    tilemapEndProduct.polygonColliders.Add(new Vector2Array(expandedSegmentList[i].ToArray()));
            }

            if (generateEdgeCollider)
            {
                for (int i = 0; i < segmentList.Count; i++)
                    segmentList[i].Add(segmentList[i][0]);
                for (int i = 0; i < segmentList.Count; i++)
                    tilemapEndProduct.edgeColliders.Add(new Vector2Array(segmentList[i].ToArray()));
            }

            return tilemapEndProduct;
        }

        private bool GetColliderStatus(Gadgets.IntVector2 tileCoordinate, TilemapGenerator generator, Tilemap[] tilemaps)
        {
            // Tilemaps are folded in component order, starting from no collider. Each tile's value
            // chooses that tilemap's inner or outer operator: True sets the status, False clears
            // it, Flip toggles it, and any other operator leaves it unchanged. Example: first map
            // set with inner True gives true, then second map unset with outer Flip gives false.
            bool status = false;
            for (int i = 0; i < tilemaps.Length; i++)
            {
                bool value = tilemaps[i].tiles[generator.GetDataIndex(tileCoordinate)];

                switch (value ? tilemaps[i].innerOperator : tilemaps[i].outerOperator)
                {
                    case Tilemap.CollisionOperator.True:
                        status = true;
                        break;
                    case Tilemap.CollisionOperator.False:
                        status = false;
                        break;
                    case Tilemap.CollisionOperator.Flip:
                        status = !status;
                        break;
                }
            }

            return status;
        }

        public static bool TryDeserialize(BinaryReader reader, out TilemapEndProduct tilemapEndProduct)
        {
            Gadgets.ListMesh listMesh = new Gadgets.ListMesh();
            List<Vector2Array> edgeColliders = new List<Vector2Array>();
            List<Vector2Array> polygonCollider = new List<Vector2Array>();
            // The out value is created before any reading, so on a false return the caller gets
            // whatever was read up to that point.
            tilemapEndProduct = new TilemapEndProduct(listMesh, edgeColliders, polygonCollider);


            // The fixed part of the format is the header, the name, the vertex count, the index
            // count, the vertices, then the triangle indices, each after its exact tag; any
            // mismatch returns false.
            string header = reader.ReadString();
            if (header != "Tilemap End Product") return false;

            if (reader.ReadString() != "Mesh Name") return false;
            listMesh.name = reader.ReadString();

            if (reader.ReadString() != "Mesh Vertex Count") return false;
            int vertexCount = reader.ReadInt32();

            if (reader.ReadString() != "Mesh Triangle Count") return false;
            // This is the index count written by Serialize, not a triangle count; two triangles
            // are stored as 6.
            int triangleCount = reader.ReadInt32();

            if (reader.ReadString() != "Mesh Vertices") return false;
            listMesh.vertices = ReadVector3s(reader, vertexCount).ToList();

            if (reader.ReadString() != "Mesh Triangles") return false;
            // All indices go into a single triangle submesh.
            listMesh.submeshes.Add(new Gadgets.ListMesh.Submesh(MeshTopology.Triangles, ReadInts(reader, triangleCount)));

            // After the fixed part, tagged optional blocks are read until the stream ends, in any
            // order. Per-vertex blocks use the vertex count read earlier.
            while (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                string property = reader.ReadString();
                switch (property)
                {
                    case "Mesh Normals":
                        listMesh.normals = ReadVector3s(reader, vertexCount).ToList();
                        break;
                    case "Mesh Colors":
                        listMesh.colors = ReadColors(reader, vertexCount).ToList();
                        break;
                    case "Mesh UVs":
                        listMesh.uvs = ReadVector2s(reader, vertexCount).ToList();
                        break;
                    case "Mesh UV2s":
                        listMesh.uv2s = ReadVector2s(reader, vertexCount).ToList();
                        break;
                    case "Mesh UV3s":
                        listMesh.uv3s = ReadVector2s(reader, vertexCount).ToList();
                        break;
                    case "Mesh UV4s":
                        listMesh.uv4s = ReadVector2s(reader, vertexCount).ToList();
                        break;
                    case "Mesh Bounds":
                        // Bounds are two Vector3 values, centre then size, written as one block
                        // with no length.
                        listMesh.boundsCenter = ReadVector3s(reader, 1)[0];
                        listMesh.boundsSize = ReadVector3s(reader, 1)[0];
                        break;
                    case "Edge Collider":
                        // Each collider outline carries its own Int32 point count before its
                        // points, and every block adds one outline.
                        edgeColliders.Add(new Vector2Array(ReadVector2s(reader, reader.ReadInt32())));
                        break;
                    case "Polygon Collider":
                        polygonCollider.Add(new Vector2Array(ReadVector2s(reader, reader.ReadInt32())));
                        break;
                    default:
                        // An unknown tag stops reading, and the log shows at most its first 80
                        // characters.
                        Debug.LogError("Invalid Entry: " + property.Substring(0, Mathf.Min(80, property.Length)));
                        return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Reads iterations pairs of singles in x, y order, matching WriteVector2s.
        /// </summary>
        private static Vector2[] ReadVector2s(BinaryReader reader, int iterations)
        {
            Vector2[] vectors = new Vector2[iterations];
            for (int i = 0; i < iterations; i++)
            {
                vectors[i].x = reader.ReadSingle();
                vectors[i].y = reader.ReadSingle();
            }
            return vectors;
        }
        private static Vector3[] ReadVector3s(BinaryReader reader, int iterations)
        {
            Vector3[] vectors = new Vector3[iterations];
            for (int i = 0; i < iterations; i++)
            {
                vectors[i].x = reader.ReadSingle();
                vectors[i].y = reader.ReadSingle();
                vectors[i].z = reader.ReadSingle();
            }
            return vectors;
        }

        /// <summary>
        /// Reads four singles per colour in r, g, b, a order, matching WriteColors.
        /// </summary>
        private static Color[] ReadColors(BinaryReader reader, int iterations)
        {
            Color[] vectors = new Color[iterations];
            for (int i = 0; i < iterations; i++)
            {
                vectors[i].r = reader.ReadSingle();
                vectors[i].g = reader.ReadSingle();
                vectors[i].b = reader.ReadSingle();
                vectors[i].a = reader.ReadSingle();
            }
            return vectors;
        }

        private static int[] ReadInts(BinaryReader reader, int iterations)
        {
            int[] integers = new int[iterations];
            for (int i = 0; i < iterations; i++)
            {
                integers[i] = reader.ReadInt32();
            }
            return integers;
        }

        public static void Serialize(BinaryWriter writer, TilemapEndProduct tilemapEndProduct)
        {
            Gadgets.ListMesh meshData = tilemapEndProduct.listMesh;
            List<Vector2Array> edgeColliders = tilemapEndProduct.edgeColliders;
            List<Vector2Array> polygonColliders = tilemapEndProduct.polygonColliders;

            Vector3[] vertices = meshData.vertices.ToArray();
            Vector3[] normals = meshData.normals.ToArray();
            Color[] colors = meshData.colors.ToArray();
            Vector2[] uvs = meshData.uvs.ToArray();
            Vector2[] uv2s = meshData.uv2s.ToArray();
            Vector2[] uv3s = meshData.uv3s.ToArray();
            Vector2[] uv4s = meshData.uv4s.ToArray();
            // Only the first submesh's indices are written, matching the single submesh
            // TryDeserialize rebuilds.
            int[] indices = meshData.submeshes[0].indices.ToArray();

            writer.Write("Tilemap End Product");

            writer.Write("Mesh Name");
            writer.Write(meshData.name);

            writer.Write("Mesh Vertex Count");
            writer.Write(vertices.Length);
            writer.Write("Mesh Triangle Count");
            writer.Write(indices.Length);

            // The write helpers skip empty arrays and write neither the tag nor any data, so
            // missing normals, colours or UVs just leave their optional block out.
            WriteVector3s(writer, "Mesh Vertices", vertices, false);
            WriteInts(writer, "Mesh Triangles", indices, false);
            WriteVector3s(writer, "Mesh Normals", normals, false);
            WriteColors(writer, "Mesh Colors", colors, false);
            WriteVector2s(writer, "Mesh UVs", uvs, false);
            WriteVector2s(writer, "Mesh UV2s", uv2s, false);
            WriteVector2s(writer, "Mesh UV3s", uv3s, false);
            WriteVector2s(writer, "Mesh UV4s", uv4s, false);
            WriteVector3s(writer, "Mesh Bounds", new Vector3[]
            {
                meshData.boundsCenter,
                meshData.boundsSize,
            }, false);

            // Outlines are written with writeLength true, because their point counts differ and
            // the reader has no other way to know them.
            for (int i = 0; i < edgeColliders.Count; i++)
                WriteVector2s(writer, "Edge Collider", edgeColliders[i].array, true);

            for (int i = 0; i < polygonColliders.Count; i++)
                WriteVector2s(writer, "Polygon Collider", polygonColliders[i].array, true);
        }

        private static bool WriteVector2s(BinaryWriter writer, string property, Vector2[] vectors, bool writeLength)
        {
            // Returns false, writing nothing, for an empty array; otherwise writes the tag, an
            // optional Int32 length, then the x and y singles of each point.
            if (vectors.Length == 0) return false;

            writer.Write(property);
            if (writeLength) writer.Write(vectors.Length);
            for (int i = 0; i < vectors.Length; i++)
            {
                writer.Write(vectors[i].x);
                writer.Write(vectors[i].y);
            }
            return true;
        }

        private static bool WriteVector3s(BinaryWriter writer, string property, Vector3[] vectors, bool writeLength)
        {
            // Same layout as WriteVector2s, with x, y and z per vector.
            if (vectors.Length == 0) return false;

            writer.Write(property);
            if (writeLength) writer.Write(vectors.Length);
            for (int i = 0; i < vectors.Length; i++)
            {
                writer.Write(vectors[i].x);
                writer.Write(vectors[i].y);
                writer.Write(vectors[i].z);
            }
            return true;
        }

        private static bool WriteColors(BinaryWriter writer, string property, Color[] colors, bool writeLength)
        {
            // Same layout, with r, g, b and a singles per colour.
            if (colors.Length == 0) return false;

            writer.Write(property);
            if (writeLength) writer.Write(colors.Length);
            for (int i = 0; i < colors.Length; i++)
            {
                writer.Write(colors[i].r);
                writer.Write(colors[i].g);
                writer.Write(colors[i].b);
                writer.Write(colors[i].a);
            }
            return true;
        }

        private static bool WriteInts(BinaryWriter writer, string property, int[] ints, bool writeLength)
        {
            // Same layout, with one Int32 per value.
            if (ints.Length == 0) return false;

            writer.Write(property);
            if (writeLength)
            {
                writer.Write(ints.Length);
            }
            for (int i = 0; i < ints.Length; i++)
            {
                writer.Write(ints[i]);
            }
            return true;
        }

        [Serializable]
        public class TilemapEndProduct
        {
            public Gadgets.ListMesh listMesh;
            public List<Vector2Array> edgeColliders = new List<Vector2Array>();
            public List<Vector2Array> polygonColliders = new List<Vector2Array>();

            public TilemapEndProduct(Gadgets.ListMesh listMesh, List<Vector2Array> edgeColliders, List<Vector2Array> polygonColliders)
            {
                this.listMesh = listMesh;
                this.edgeColliders = edgeColliders;
                this.polygonColliders = polygonColliders;
            }
        }

        [Serializable]
        public class Vector2Array
        {
            public Vector2[] array = new Vector2[0];

            public Vector2Array(Vector2[] array)
            {
                this.array = array;
            }
        }
    }
}
