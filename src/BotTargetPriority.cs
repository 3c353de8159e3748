using UnityEngine;


    // basic build block for bot priority (part of Bot)
    // used for bot's favorite target, target interactable, and delegation targets (so players can specify high priority interactables and packages), in descending importance
    [System.Serializable]
    public class BotTargetPriority
    {
        public BotTarget target;

        /// <summary>
        /// Lower numbers win: 1 is the most important and 5 the least.
        /// </summary>
        [Tooltip("How important the interactable is as a target (1 = top priority, 5 = low priority)")]
        [Range(1, 5)]
        public int priority = 5;

        public BotTargetPriority(BotTarget newTarget, int newPriority)
        {
            target = newTarget;
            priority = newPriority;
        }
    }
