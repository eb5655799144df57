/*
 * Reports whether the player is alive as one of two values, or returns a separate builder value
 * outside play mode. The status is sticky. It drops to false when no player exists or a mode
 * change is under way, and it returns to true only once the current zone's pattern matches the
 * playing pattern.
 */
using UnityEngine;
using DravaVia;
using Toolbox;
using Uurnog;

namespace Telravan
{
    public class PlayerAliveModulatorMachine : ModulatorMachineBase
    {
        private ModeManager modeManager;
        private SingletonManager singletonManager;
        [Header("Return")]
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueIfFalse;
        [FloatField(defaultValue = 1f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueIfTrue;
        [FloatField(defaultValue = 1f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueIfBuilder;
        
        /// <summary>
        /// Starts true, so the first play-mode evaluation reads alive unless a check below lowers
        /// it.
        /// </summary>
        private bool playerAlive = true;
        
        public override Color GetColor() 
        {
            return new Color(1f, 0.1f, 0.8f);
        }

        public override string GetDescription()
        {
            return "Note: The Alive status doesn't go back to True while there's a current pattern mismatch.";
        }

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation) 
        {
            // Managers are looked up on first use and cached for later evaluations.
            if (modeManager == null)
            {
                modeManager = Octopus.GetManager<ModeManager>();
            }
            
            if (modeManager.GetMode() != ModeManager.Mode.Play && modeManager.IsChangingModeOrExiting() == false)
            {
                return valueIfBuilder.Evaluate(step);
            }
            
            if (singletonManager == null)
            {
                singletonManager = Octopus.GetManager<SingletonManager>();
            }
            
            Player player = singletonManager.GetSingleton<Player>();
            if (modeManager.IsChangingModeOrExiting() || player == null)
            {
                playerAlive = false;
            }
            else if (modeManager.currentZone.GetPattern() == musicPlayer.GetPlayingPattern().name)
            {
                playerAlive = true;
            }
            
            return playerAlive ? valueIfTrue.Evaluate(step) : valueIfFalse.Evaluate(step);
        }
    }
}
