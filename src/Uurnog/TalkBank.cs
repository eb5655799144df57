/*
 * A ScriptableObject asset, made from the Create menu, that holds AmplitudeTracker arrays for
 * greetings, farewells, questions, answers, universal lines and deaths.
 */
using UnityEngine;

namespace Uurnog
{
    [CreateAssetMenu(fileName = "Talk Bank", menuName = "Game Specific/Talk Bank")]
    public class TalkBank : ScriptableObject
    {
        public AmplitudeTracker[] hellos;
        public AmplitudeTracker[] goodbyes;
        public AmplitudeTracker[] questions;
        public AmplitudeTracker[] answers;
        public AmplitudeTracker[] universals;
        public AmplitudeTracker[] deaths;
    }
}
