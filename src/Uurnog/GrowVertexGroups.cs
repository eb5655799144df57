/*
 * Finds groups of vertices connected through triangles, then pushes every vertex away from its
 * group's centroid by amount. Each separate piece of the mesh expands around its own center.
 */
using QuataTor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Uurnog
{
    public class GrowVertexGroups : MeshModifierBase
    {
        public float amount = 1;

        /// <summary>
        /// Maps each vertex index to the set of its connected group. Every vertex in a group points
        /// to the same set instance. The map is cleared at the start of each ModifyMesh call.
        /// </summary>
        private Dictionary<int, HashSet<int>> groups = new Dictionary<int, HashSet<int>>();

        public override void ModifyMesh(Mesh mesh)
        {
            groups.Clear();

            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;

            for (int i = 0; i < triangles.Length; i += 3)
            {
                // Looks up the current groups of the triangle's three vertices. A vertex not yet
                // seen has no group, which is stored as null.
                HashSet<int> group0 = groups.ContainsKey(triangles[i]) ? groups[triangles[i]] : null;
                HashSet<int> group1 = groups.ContainsKey(triangles[i + 1]) ? groups[triangles[i + 1]] : null;
                HashSet<int> group2 = groups.ContainsKey(triangles[i + 2]) ? groups[triangles[i + 2]] : null;

                HashSet<int>[] group012 = new[] { group0, group1, group2 };

                HashSet<int> newGroup = new HashSet<int>();

                for (int j = 0; j < group012.Length; j++)
                    if (group012[j] != null)
                        newGroup.UnionWith(group012[j]);

                newGroup.Add(triangles[i]);
                newGroup.Add(triangles[i + 1]);
                newGroup.Add(triangles[i + 2]);

                // The merged set replaces the groups of the three triangle vertices. Other
                // vertices that still point to the old sets are redirected below.
                groups[triangles[i]] = newGroup;
                groups[triangles[i + 1]] = newGroup;
                groups[triangles[i + 2]] = newGroup;

                // Rebuilds the whole dictionary for each old group, pointing every entry that
                // referenced that set to the merged set. This keeps the rule of one set instance
                // per connected group, at the cost of a full pass over all vertices per triangle.
                for (int j = 0; j < group012.Length; j++)
                    if (group012[j] != null)
                        groups = groups.ToDictionary(kvp => kvp.Key,
                            kvp => kvp.Value == group012[j] ? newGroup : kvp.Value);
            }

            // HashSet compares these sets by reference. This collapses the many dictionary entries
            // that share one set into one entry per group.
            HashSet<HashSet<int>> uniqueGroups = new HashSet<HashSet<int>>();

            foreach (HashSet<int> set in groups.Values)
                uniqueGroups.Add(set); // Without duplicates

            foreach (var group in uniqueGroups)
            {
                Vector3 mid = Vector2.zero;
                foreach (int i in group)
                {
                    mid += vertices[i];
                }

                // The group count is never zero, because every stored set has at least a
                // triangle's three vertices. Vertices used by no triangle are never moved.
                mid /= group.Count;

                foreach (int i in group)
                {
                    // A vertex exactly at the centroid gets a zero direction from normalized and
                    // stays put. Every other vertex moves exactly amount units.
                    vertices[i] += (vertices[i] - mid).normalized * amount;
                }
            }

            mesh.vertices = vertices;
        }
    }
}
