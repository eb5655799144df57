/*
 * Stores each evaluated MonoData in a static field readable by other machines and returns it
 * unchanged; the latest evaluation from any instance overwrites it.
 */
using UnityEngine;

namespace Telravan {

public class SendManipulatorMachine : MonoManipulatorBase {
    public static MonoData sendData;

    public override Color GetColor()
    {
        return new Color(1, 1, 1);
    }

    public override string GetDescription()
    {
        return "Sends a MonoData to a Receive machine.";
    }

    protected override MonoData OnEvaluate(MonoData data, bool isNewPattern)
    {
        sendData = data;

        return sendData;
    }
}

}
