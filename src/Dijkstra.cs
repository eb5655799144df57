using System.Collections.Generic;
using UnityEngine;

public class Dijkstra {
	// G = [ArrayLength - 1][ArrayLength -1]
	// s = Start Node
	public Dijkstra(float[,] G, int s) {
		// Only square, non-empty matrices are accepted; returning here leaves dist and path null
		// and success false.
		if (G.GetLength(0) < 1 || G.GetLength(0) != G.GetLength(1)) {
			Debug.LogError("Graph error, wrong format or no nodes to compute.");
			return;
		}
		int l = G.GetLength(0);
		Initialize(s, l);

		//As long as we still didn't visit all the nodes
		while (queue.Count > 0) {
			//Get the closest node
			int u = GetNextVertex();
			for (int i = 0; i < l; i++) {
				// Returning here leaves success false and dist only partly relaxed.
				if (G[u, i] < 0) {
					Debug.LogError("Graph contains negative edge(s)!");
					return;
				}
				//If the edge u-i actually exists
				//If the current distance from s to i is higher than going through u we found a shorter one
				//Then we set the current path of i to Node u
				//And finally we change the distance from s to i to the distance to u + the weight u to i
				if (G[u, i] > 0 && dist[i] > dist[u] + G[u, i]) {
					dist[i] = dist[u] + G[u, i];
					path[i] = u;
				}
			}
		}
		success = true;
	}

    private List<int> queue = new List<int>();

    public bool success { get; private set; }

    public float[] dist {
        get;
        private set;
    }

    public int[] path {
        get;
        private set;
    }

    private void Initialize(int s, int len) {
        dist = new float[len];
        path = new int[len];
        for (int i = 0; i < len; i++) {
            dist[i] = float.PositiveInfinity;
            queue.Add(i);
        }
        //Set the start Node.
        dist[s] = 0;
        path[s] = -1;
    }

    //Returns the current closest vertex
    private int GetNextVertex() {
        float min = float.PositiveInfinity;
        int index = -1;
        foreach (int i in queue) {
            // Using <= lets nodes still at infinity be picked, so index is always set while the
            // queue is non-empty and each node is removed once.
            if (dist[i] <= min) {
                min = dist[i];
                index = i;
            }
        }
        queue.Remove(index);
       return index;
    }
}
