/*
 * Exercises the Gadgets library and Unity-side components through xUnit facts: a small neural
 * network learning logical AND, natural-order string sorting, pixel recolouring, manager lookup
 * under an Octopus root, shortest paths, and vertex removal on meshes. Tests that touch shared
 * global state reset it first with Host.Reset, and Random.InitState fixes the seed.
 */
using System.Collections.Generic;
using System.Linq;
using Gadgets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void NeuralNetworkLearnsFromExamples()
        {
            // A fixed seed makes the starting weights repeatable, so the error thresholds below
            // hold on every run.
            Random.InitState(1);
            var network = new NeuralNetwork();
            network.Initialize(new[] { "a", "b" }, new[] { 4 }, new[] { "and" });
            network.ConnectNeurons();
            float[][] inputs = { new[] { 0f, 0f }, new[] { 0f, 1f }, new[] { 1f, 0f }, new[] { 1f, 1f } };
            float[][] targets = { new[] { 0f }, new[] { 0f }, new[] { 0f }, new[] { 1f } };

            // Each CalculateError follows a Train on the same input, the same order the training
            // loop uses before BackPropagate.
            float Error()
            {
                float sum = 0;
                for (int i = 0; i < inputs.Length; i++)
                {
                    network.Train(inputs[i]);
                    sum += network.CalculateError(targets[i]);
                }
                return sum;
            }

            float before = Error();
            for (int epoch = 0; epoch < 2000; epoch++)
                for (int i = 0; i < inputs.Length; i++)
                {
                    network.Train(inputs[i]);
                    network.BackPropagate(targets[i]);
                }

            // Requires at least a fourfold drop in total error over the four AND cases, then
            // checks both a true and a false case directly.
            Assert.True(Error() < before / 4);
            var output = new float[1];
            network.Compute(new[] { 1f, 1f }, output);
            Assert.True(output[0] > 0.7f);
            network.Compute(new[] { 0f, 1f }, output);
            Assert.True(output[0] < 0.3f);
        }

        [Fact]
        public void NaturalSortOrdersNumbersByValue()
        {
            var names = new List<string> { "level 10", "level 2", "level 1", "alpha" };
            // Digits compare by value, so "level 2" comes before "level 10" even though '1' < '2'
            // as text.
            names.Sort(new NaturalSortComparer<string>());
            Assert.Equal(new[] { "alpha", "level 1", "level 2", "level 10" }, names);
            // Passing false reverses the order, putting "level 10" first.
            names.Sort(new NaturalSortComparer<string>(false));
            Assert.Equal("level 10", names[0]);
        }

        [Fact]
        public void BrickColorizerRecoloursMatchingPixels()
        {
            Host.Reset();
            var colorizer = new GameObject("Bricks").AddComponent<BelroTix.BrickColorizer>();
            colorizer.brickChance = 1f;
            colorizer.sourceColors = new[] { Color.red };
            colorizer.brickA = Color.blue;
            // The third pixel is not exactly red (0.98 instead of 1), yet it is expected to be
            // recoloured, so matching tolerates small differences.
            var pixels = new[] { Color.red, Color.green, new Color(0.98f, 0f, 0f, 1f), Color.red };

            colorizer.Colorize(pixels, 2);

            Assert.Equal(new[] { Color.blue, Color.green, Color.blue, Color.blue }, pixels);
            colorizer.brickChance = 0f;
            pixels[0] = Color.red;
            // With brickChance at zero, a matching red pixel turns clear rather than brickA.
            colorizer.Colorize(pixels, 2);
            Assert.Equal(Color.clear, pixels[0]);
        }

        [Fact]
        public void OctopusFindsOrCreatesItsManagers()
        {
            Host.Reset();
            var root = new GameObject("Octopus");
            root.AddComponent<DravaVia.Octopus>();

            // The first call creates the manager as a child of the Octopus root; the later call
            // must return that same instance.
            var manager = DravaVia.Octopus.GetManager<NiAsshole.AssholeManager>();

            Assert.Equal("Asshole Manager", manager.name);
            Assert.Same(root.transform, manager.transform.parent);
            Assert.Same(manager, DravaVia.Octopus.GetManager<NiAsshole.AssholeManager>());
            Assert.True(DravaVia.Octopus.HasManager<NiAsshole.AssholeManager>());
        }

        [Fact]
        public void DijkstraFindsTheShortestRoute()
        {
            float[,] graph = new float[3, 3];
            graph[0, 1] = 1; graph[1, 2] = 1; graph[0, 2] = 5;
            var dijkstra = new Dijkstra(graph, 0);
            // Going 0→1→2 costs 1+1 = 2, beating the direct edge of 5, so vertex 1 is recorded as
            // the predecessor of 2.
            Assert.Equal(2f, dijkstra.dist[2]);
            Assert.Equal(1, dijkstra.path[2]);
        }

        [Fact]
        public void RemovingVerticesKeepsEveryChannelAndSubmeshInStep()
        {
            Host.Reset();
            // Seven vertices, one bone, and a triangle in each of two submeshes; vertex 2 is unused.
            var mesh = new Mesh();
            mesh.vertices = Enumerable.Range(0, 7).Select(i => new Vector3(i, 0, 0)).ToArray();
            mesh.colors = Enumerable.Range(0, 7).Select(i => new Color(i / 10f, 0, 0, 1)).ToArray();
            mesh.boneWeights = new BoneWeight[7];
            mesh.bindposes = new[] { Matrix4x4.identity };
            mesh.subMeshCount = 2;
            mesh.SetTriangles(new[] { 0, 1, 3 }, 0);
            mesh.SetTriangles(new[] { 4, 5, 6 }, 1);

            Toolbox.MeshTools.RemoveUnusedVertices(mesh);

            // Vertex 2 is dropped and the rest keep their order; colour red stays x/10 for each,
            // showing colours moved with their vertices.
            Assert.Equal(new[] { 0f, 1f, 3f, 4f, 5f, 6f }, mesh.vertices.Select(v => v.x));
            Assert.Equal(mesh.vertices.Select(v => v.x / 10f), mesh.colors.Select(c => c.r));
            Assert.Single(mesh.bindposes);

            // Removing vertex 0 takes the first submesh's triangle and its other vertices with it.
            var flags = new bool[6];
            // Index 0 here is original vertex 0 after the first removal.
            flags[0] = true;
            // With true, the whole first triangle goes (x 0, 1, 3), leaving 4, 5, 6 renumbered to
            // 0, 1, 2; submesh 0 stays but is empty, and bone weights shrink to match.
            Toolbox.MeshTools.RemoveVertices(mesh, flags, true);

            Assert.Equal(new[] { 4f, 5f, 6f }, mesh.vertices.Select(v => v.x));
            Assert.Equal(2, mesh.subMeshCount);
            Assert.Empty(mesh.GetIndices(0));
            Assert.Equal(new[] { 0, 1, 2 }, mesh.GetIndices(1));
            Assert.Equal(3, mesh.boneWeights.Length);
            Assert.Single(mesh.bindposes);
        }
    }
}
