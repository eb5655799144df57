/*
 * A Unity component that only holds a Brain reference.
 */
using UnityEngine;

namespace Uurnog
{
    public class BrainJar : MonoBehaviour
    {
        public NeuralSequence.Brain brain;
    }
}
