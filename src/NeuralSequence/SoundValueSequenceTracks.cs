/*
 * Declares six track timeline names and two buffer types, Train being 0 and Compute 1.
 */
using UnityEngine;

namespace NeuralSequence
{
    public enum TrackTimelineNames
    {
        Accents,
        Octaves,
        Approximations,
        Triggers,
        Durations,
        Awkwards
    }

    public enum BufferType
    {
        Train = 0,
        Compute = 1
    }
}
