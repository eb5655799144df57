/*
 * Replaces a mesh's bounds with a flat box over the grid of the TilemapGenerator on the same
 * GameObject, so the bounds follow that grid instead of the vertex positions.
 */
using QuataTor;
using UnityEngine;

namespace Uurnog
{
    public class BoundsExpander : MeshModifierBase
    {
        public bool recalculateFirst = true;
        public float thickness = 0.1f;

        public override void ModifyMesh(Mesh mesh)
        {
            TilemapGenerator tilemapGenerator = GetComponent<TilemapGenerator>();

            if (recalculateFirst)
                mesh.RecalculateBounds();

            Bounds bounds = mesh.bounds;
            // The center is the grid's offset plus half its size, with z at 0. For example, offset
            // (0,0) and gridSize (10,4) give center (5,2,0) and size (10,4,thickness).
            bounds.center = (Vector2) tilemapGenerator.gridOffset + (Vector2) tilemapGenerator.gridSize / 2;
            bounds.size = new Vector3(tilemapGenerator.gridSize.x, tilemapGenerator.gridSize.y, thickness);
            mesh.bounds = bounds;
        }
    }
}
