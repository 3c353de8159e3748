/*
 * Holds at most one timed buff per character. ToggleBuff switches the active type, outlines the
 * character's model in that buff's colour and plays its particles, and Update counts the remaining
 * time down and switches back to none when it runs out. Other code reads the three modifier
 * properties, each of which returns 1 unless its own buff is active. A move buff also scales the
 * bot's maxSpeed, and that change is undone before any other buff is applied.
 */
using System.Collections;
using EPOOutline;
using UnityEngine;

/// <summary>
/// Moving, repairing, and damaging buffs that can temporarily be applied to a character
/// </summary>
public class CharacterBuff : MonoBehaviour
{
    public enum Type
    {
        none, damage, repair, move
    }

    public bool canUseBuffs = true;

    /// <summary>
    /// Every call to ToggleBuff, including switching to none, resets the remaining time to this
    /// many seconds.
    /// </summary>
    [SerializeField] private float buffMaxDuration = 30; //how long the buff lasts when activated
    
    [Header("Stat Modifiers")]

    [Tooltip("What % modifier is applied when buff is active")]
    [SerializeField] float damageModifier = 1.4f;
    [SerializeField] float repairModifier = 0.5f;
    [SerializeField] float moveModifier = 1.4f;

    [Header("Particles")]
    
    [Tooltip("Particle system that plays when the buff is applied")]
    [SerializeField] ParticleSystem damageBuffParticles, repairBuffParticles, moveBuffParticles, buffExpiredParticles;
    
    Color damageBuffHighlightColor = Color.red;
    Color repairBuffHighlightColor = Color.green;
    Color moveBuffHighlightColor = Color.yellow;
    
    [Header("Debug")]
    [ReadOnly] public Type currentBuff = Type.none;
    [ReadOnly] [SerializeField] private float currentBuffDuration;

    public float currentDamageBuffModifier
    {
        get
        {
            if (currentBuff == Type.damage)
            {
                return damageModifier;
            }
            else
            {
                return 1;
            }
        }
    }

    public float currentRepairBuffModifier
    {
        get
        {
            if (currentBuff == Type.repair)
            {
                return repairModifier;
            }
            else
            {
                return 1;
            }
        }
    }

    public float currentPlayerMoveBuffModifier
    {
        get
        {
            if (currentBuff == Type.move)
            {
                return moveModifier;
            }
            else
            {
                return 1;
            }
        }
    }

    Bot bot;
    Outlinable outlinable;

    IEnumerator highlightCo;

    #region main functions

    void OnEnable()
    {
        bot = GetComponent<Bot>();
    }

    void Update()
    {
        if (currentBuff != Type.none)
        {
            // Clamped at zero so one long frame cannot leave a negative duration; with 0.02
            // seconds left and a 0.05 second frame this gives 0, which triggers expiry.
            currentBuffDuration = Mathf.Clamp(currentBuffDuration - Time.deltaTime, 0, buffMaxDuration);

            if (currentBuffDuration <= 0)
            {
                ToggleBuff(Type.none);
            }
        }
    }

    #endregion // main functions

    #region private functions

    public void ToggleBuff(Type buffType)
    {
        // The move boost is undone first so reapplying move never stacks: maxSpeed 5 with modifier
        // 1.4 goes to 7, then back to 5 and up to 7 again rather than 9.8.
        if (currentBuff == Type.move)
        {
            UpdateBotMoveSpeed(false);
        }

        // Switching to none keeps these expired particles; any active type replaces them below.
        ParticleSystem particlesToPlay = buffExpiredParticles;

        //turn buff on
        if (buffType != Type.none)
        {
            Color highlightColor = Color.white;

            //set highlight/particle color to use
            if (buffType == Type.damage)
            {
                highlightColor = damageBuffHighlightColor;
                particlesToPlay = damageBuffParticles;
            }
            else if (buffType == Type.repair)
            {
                highlightColor = repairBuffHighlightColor;
                particlesToPlay = repairBuffParticles;
            }
            else if (buffType == Type.move)
            {
                highlightColor = moveBuffHighlightColor;
                particlesToPlay = moveBuffParticles;
                UpdateBotMoveSpeed(true);
            }
            else if (buffType != Type.none)
            {
                Debug.LogError("Buff type not recognized: " + buffType);
            }

            // The Outlinable is taken from the Character's model on the first activation and
            // cached; if none is found, the buff still applies without an outline.
            if (outlinable == null)
            {
                Character character = GetComponent<Character>();

                if (character && character.model)
                {
                    outlinable = character.model.GetComponent<Outlinable>();
                }
            }

            if (outlinable != null) //if the outlinable component was located properly
            {
                outlinable.BackParameters.Color = highlightColor;
                outlinable.FrontParameters.Color = highlightColor;
                outlinable.enabled = true;
            }
        }
        //turn buff off
        else if (outlinable != null)
        {
            outlinable.enabled = false;
        }

        // Plays on every call, even when turning off a buff that was already off.
        particlesToPlay.Play();

        currentBuffDuration = buffMaxDuration;
        currentBuff = buffType;
    }

    /// <summary>
    /// Multiply the bot's move speed by the move modifier when boosted, or divide it back when not
    /// </summary>
    private void UpdateBotMoveSpeed(bool boosted)
    {
        // With no Bot component, maxSpeed is left alone and only currentPlayerMoveBuffModifier
        // reflects the move buff.
        if (!bot)
        {
            //player
            return;
        }

        if (boosted)
        {
            bot.ai.maxSpeed *= moveModifier;
        }
        else
        {
            bot.ai.maxSpeed /= moveModifier; //revert to original speed
        }
    }
    #endregion // private functions
}
