using Photon.Pun;
using UnityEngine;


    // This class handles all of the bot's spacesuit and oxygen-related functions
    // The bot will need to put on spacesuits whenever they go outside
    //     i.e. onto space maps and when repairing hull breaches

public class BotOxygenModule : MonoBehaviour
    {
        [Header("Spacesuit Priority")]
        [Tooltip("How likely the bot is to go and get a spacesuit given ship's current oxygen amount")]
        [Range(1, 5)]
        [SerializeField]
        private int spacesuitPriorityOver30Oxygen = 3;
        [Range(1, 5)]
        [SerializeField]
        private int spacesuitPriorityUnder30Oxygen = 1;
        [Tooltip("How likely the bot is to go and return a spacesuit when they're idle")]
        [Range(1, 5)]
        [SerializeField]
        private int spacesuitReturnPriority = 3;

        private Bot bot;

        void OnEnable()
        {
            bot = GetComponent<Bot>();
        }

        // returns an int to determine priority for finding oxygen (either returning or getting a spacesuit)
        public int GetSpacesuitPriority()
        {
            if(bot.packageBeingCarried != null
                   || !bot.ship.health.healthSlider.oxygenMeter
                   || !bot.requiresOxygen)
            {
                // Priority runs from 1 (most urgent) to 5 (least), so 5 means there's no reason to
                // go for a spacesuit: hands are full, there's no oxygen meter, or the bot doesn't
                // breathe.
                return 5;
            }
        
            // A suited bot returns the suit only once every hull breach is closed; while any
            // breach remains it keeps the suit and falls through to the final 5.
            if(bot.isWearingSpacesuit
               && bot.ship.health.healthSlider.oxygenMeter.numberOfHullBreaches <= 0)
            {
                return spacesuitReturnPriority;
            }
       
            else if(bot.requiresOxygen
                    && !bot.isWearingSpacesuit)
            {
                // The oxygen level sits on a 0 to 100 style scale here; at exactly 30 the under-30
                // priority applies.
                if(bot.ship.health.healthSlider.oxygenMeter.oxygenLevel > 30)
                {
                    return spacesuitPriorityOver30Oxygen;
                }
            
                else
                {
                    return spacesuitPriorityUnder30Oxygen;
                }
            }
        
            return 5;
        }
      
    }
