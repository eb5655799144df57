/*
 * Declares an empty abstract machine base and a null machine that supplies only a color and
 * description.
 */
using UnityEngine;

namespace Telravan {
public abstract class NullMachineBase : MachineBase {}

public class NullMachine : NullMachineBase {
    public override Color GetColor()
    {
        return new Color(0.6f, 0.6f, 0.6f);
    }

    public override string GetDescription()
    {
        return "Null.";
    }
}

}
