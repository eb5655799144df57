/*
 * Empty abstract base that groups the effect-settings machines under MachineBase.
 */
using UnityEngine;

namespace Telravan
{
    public abstract class EffectSettingsMachineBase : MachineBase
    {
    }
}
