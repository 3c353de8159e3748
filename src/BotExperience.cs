/*
 * Tracks a bot's gun, repair and move skill points, picks a level-up on the master client and
 * applies it on every client. LevelUp weights each skill by its remaining points, rolls once, and
 * sends the new totals either locally or through LevelUpSynced, which plays effects for the raised
 * skill and then calls ApplyStats. The modifier properties index per-level tables by the current
 * points, so ApplyStats reads the move modifier before and after changing movePoints to rescale
 * the bot's speed.
 */
using Photon.Pun;
using UnityEngine;

public class BotExperience : MonoBehaviourPun
{
    [Header("Debug")]
    public int gunPoints;
    public int gunMaxPoints;
    public int repairPoints;
    public int repairMaxPoints;
    public int movePoints;
    public int moveMaxPoints;
    private Bot bot;

    [Tooltip("Sound played when the bot levels up")]
    [FMODUnity.EventRef]
    public string levelUpSound;

    /// <summary>
    /// Read on every access rather than cached, so it follows gunPoints as soon as that changes.
    /// </summary>
    public float gunModifier
    {
        get
        {
            return GameController.I.experienceC.gunModifiersPerLevel[gunPoints];
        }
    }

    public float repairModifier
    {
        get
        {
            return GameController.I.experienceC.repairModifiersPerLevel[repairPoints];
        }
    }

    public float moveModifier
    {
        get
        {
            return GameController.I.experienceC.moveModifiersPerLevel[movePoints];
        }
    }

    /// <summary>
    /// botIsActive only decides whether effects play; localOnly applies the result on this client
    /// without an RPC; levelUpSpecificSkill restricts the roll to specificSkill.
    /// </summary>
    public void LevelUp(bool botIsActive, bool localOnly, bool levelUpSpecificSkill, ExperienceController.SkillType specificSkill)
    {
        //Only the master client will decide the bot to level up
        if (!PhotonNetwork.IsMasterClient)
            return;

        int potentialGunPoints = gunPoints;
        int potentialRepairPoints = repairPoints;
        int potentialMovePoints = movePoints;

        // Each weight is the skill's remaining points, so nearly maxed skills are picked less
        // often and maxed ones never.
        float gunProb = gunMaxPoints - gunPoints;
        float repairProb = repairMaxPoints - repairPoints;
        float moveProb = moveMaxPoints - movePoints;

        if (levelUpSpecificSkill)
        {
            if (specificSkill == ExperienceController.SkillType.gun)
            {
                repairProb = 0;
                moveProb = 0;
            }
            else if (specificSkill == ExperienceController.SkillType.repair)
            {
                gunProb = 0;
                moveProb = 0;
            }
            else if (specificSkill == ExperienceController.SkillType.move)
            {
                gunProb = 0;
                repairProb = 0;
            }
        }

        // Example: gun 2/5, repair 3/3, move 3/4 give weights 3, 0, 1 and total 4, so shares 0.75,
        // 0, 0.25; a roll of 0.8 fails the first two checks and raises move. A total of zero, such
        // as a forced skill already at its cap, skips the level-up with no RPC.
        float totalProb = gunProb + repairProb + moveProb;

        if (totalProb > 0)
        {
            float gunProbPercent = gunProb / totalProb;
            float repairProbPercent = repairProb / totalProb;
            float moveProbPercent = moveProb / totalProb;

            float random = Random.Range(0f, 1f);

            if (random <= gunProbPercent)
            {
                potentialGunPoints += 1;
            }
            else if (random <= gunProbPercent + repairProbPercent)
            {
                potentialRepairPoints += 1;
            }
            else if (random <= gunProbPercent + repairProbPercent + moveProbPercent)
            {
                potentialMovePoints += 1;
            }
            else
                Debug.LogError("Couldn't assign bot level up stat. Random = " + random + ", max prob = " + (gunProbPercent + repairProbPercent + moveProbPercent));

            // Only the master reaches here, so the RPC to All includes itself and every client
            // applies the same rolled totals.
            if (localOnly)
                LevelUpSynced(botIsActive, potentialGunPoints, potentialRepairPoints, potentialMovePoints);
            else
                photonView.RPC("LevelUpSynced", RpcTarget.All, botIsActive, potentialGunPoints, potentialRepairPoints, potentialMovePoints);
        }
    }

    [PunRPC]
    void LevelUpSynced(bool botIsActive, int toGunPoints, int toRepairPoints, int toMovePoints)
    {
        // Compared against the points still held, so this must run before ApplyStats overwrites
        // them; only the first raised skill, in gun, repair, move order, gets effects.
        if (botIsActive)
        {
            if (toGunPoints > gunPoints)
            {
                PlayLevelUpVisuals(ExperienceController.SkillType.gun);
            }
            else if (toRepairPoints > repairPoints)
            {
                PlayLevelUpVisuals(ExperienceController.SkillType.repair);
            }
            else if (toMovePoints > movePoints)
            {
                PlayLevelUpVisuals(ExperienceController.SkillType.move);
            }
            else
            {
                Debug.LogError("Trying to level up bot but no stat improvement: " + toGunPoints + ", " + toRepairPoints + ", " + toMovePoints);
            }
        }

        ApplyStats(toGunPoints, toRepairPoints, toMovePoints);
    }

    void PlayLevelUpVisuals(ExperienceController.SkillType skill)
    {
        //Get components
        if (!bot)
            bot = GetComponent<Bot>();

        if (bot == null || bot.model == null)
        {
            Debug.LogError("Trying to level up bot with no bot component/model component");
            return;
        }

        bot.levelUpParticles.Play();
        AudioController.I.PlayOneShot(levelUpSound, transform, Ship.Type.none);

        //Find the right crew panel (they're organized in order in the array)
        CrewPanel crewPanel = null;
        // The loop does not break, so if several panels share the character name the last one is
        // used.
        for (int i = 0; i < GameController.I.variables.hud.crewPanels.Length; i++)
        {
            if (GameController.I.variables.hud.crewPanels[i].currentCharacterName == bot.model.characterName)
            {
                crewPanel = GameController.I.variables.hud.crewPanels[i];
            }
        }

        if (crewPanel != null)
        {
            crewPanel.ToggleLevelUpPanel(true, skill);
        }
        else
        {
            Debug.LogError("Couldn't find crew panel for character: " + bot.model.characterName);
        }
    }

    public void ApplyStats(int toGunPoints, int toRepairPoints, int toMovePoints)
    {
        //Get components
        if (!bot)
            bot = GetComponent<Bot>();

        // Speed and acceleration hold the base value times the old move modifier: dividing before
        // movePoints changes recovers the base, multiplying after applies the new level. Example:
        // base 4 with modifier 1.25 gives 5; a new modifier of 1.5 gives 5 / 1.25 × 1.5 = 6.
        if (bot)
        {
            //First revert back to previous change in speed based on last modifier
            float resetSpeed = bot.ai.maxSpeed / moveModifier;
            float resetAcceleration = bot.ai.acceleration / moveModifier;

            //Set move points here (after reset, before change)
            movePoints = toMovePoints;

            //Then apply new change based on new level
            resetSpeed *= moveModifier;
            resetAcceleration *= moveModifier;

            bot.ai.maxSpeed = resetSpeed;
            bot.ai.acceleration = resetAcceleration;
        }

        // Gun and repair need no rescaling here; their modifier properties read these values on
        // each access.
        gunPoints = toGunPoints;
        repairPoints = toRepairPoints;
        movePoints = toMovePoints;
    }

    /// <summary>
    /// Packs the counts one byte each in gun, repair, move order, the same order ApplyStats takes.
    /// </summary>
    public byte[] GetStats()
    {
        return new byte[] { (byte)gunPoints, (byte)repairPoints, (byte)movePoints };
    }
}
