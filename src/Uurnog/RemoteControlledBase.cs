/*
 * An abstract pickupable that also requires subclasses to implement Blink.
 */
using UnityEngine;

namespace Uurnog
{
    public abstract class RemoteControlledBase : PickupableBase
    {
        public abstract void Blink();
    }
}
