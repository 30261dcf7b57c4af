/*
 * Holds AI tuning values in one asset, reached through the inherited static Instance, which on
 * first access loads the first GlobalAIValues under the Singletons resources folder and caches it.
 * Values set on that asset override these field defaults.
 */
using UnityEngine;

namespace Onward.AI
{
    [CreateAssetMenu(fileName = "AI_Global_Values", menuName = "Onward/AI/Global Values", order = 2)]
    public class GlobalAIValues : ScriptableObjectSingleton<GlobalAIValues>
    {
        [Header("Layer Masks used for Visiblilty Checks")] public LayerMask VisibilityCheckLayer;
        
        [Header("Is Debugging on or off")] public bool DebugOn;

        /// <summary>
        /// Has no default, so it stays 0 unless set on the asset.
        /// </summary>
        public float DistanceToStopAtPatrolPoint;
       
        [Header("How many times per second should an AI run its staggered update")] 
        public float UpdatesPerSecond = 4;

        [Header("The max time stamps stored in the AIDebugger")]
        public float AIDebuggerTimeStampMax = 4;

        [Header("Width of space needed to fire at a target")]
        public float ClearFireWidth = 1;
        
        [Header("Cone for space needed to fire at a target, combines with ClearFireWidth")]
        public float ClearFireDegreesFront = 30;
        
        public float ForwardCoverAngle = 75;
    }
}
