/*
 * Common base type for the spawner editor's panels, with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class SpawnerPanelBase : MonoBehaviour
    {

    }
}
