/*
 * Produces nothing of its own: each evaluation hands back SendManipulatorMachine's static
 * sendData, mirroring whatever a Send machine last stored there.
 */
using UnityEngine;
using NeuralSequence;

namespace Telravan
{
    public class ReceiveMachine : TriggerMachineBase
    {
        public override Color GetColor()
        {
            return new Color(1, 1, 1);
        }
        public override string GetDescription()
        {
            return "Recieves MonoData from a Send machine.";
        }
        protected override MonoData OnEvaluate(bool isNewPattern)
        {
            return SendManipulatorMachine.sendData;
        }
    }
}
