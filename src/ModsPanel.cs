/*
 * Manages the HUD mod slots: one reserved for the translator mod and an array for the rest. Start
 * fills the slots from modC.activeMods in order without animation. Afterwards, each
 * modActivatedEvent makes a preview icon rise above the captain's chair and fly to a free slot,
 * which is enabled with triggerModOnEnable set. ModIconPanel reads both fields to close other
 * slots' tips.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModsPanel : MonoBehaviour
{
    public ModIconPanel translatorModIconPanel;
    public ModIconPanel[] modIconPanels;

    [Tooltip("The sprite that appears over the captain's chair and flies up to position in the mod panel")]
    public Image modPreviewIcon;
    [SerializeField] float previewIconTravelDuration = 2;

    private void Start()
    {
        List<Mod> existingMods = GameController.I.modC.activeMods;

        if (existingMods.Count > 0)
        {
            // A separate index keeps the translator mod from using a general slot. For example,
            // mods [A, translator, B] fill slots 0 and 1.
            int modPanelActivationIndex = 0;

            for (int i = 0; i < existingMods.Count; i++)
            {
                if (existingMods[i] == GameController.I.modC.translatorMod)
                {
                    translatorModIconPanel.EnableModPanel(existingMods[i], false);
                    translatorModIconPanel.image.gameObject.SetActive(true);
                }
                else if (modIconPanels.Length > modPanelActivationIndex)
                {
                    modIconPanels[modPanelActivationIndex].EnableModPanel(existingMods[i], false);
                    modIconPanels[modPanelActivationIndex].image.gameObject.SetActive(true);
                    modPanelActivationIndex++;
                }
                else
                {
                    Debug.LogError("Too many mods active to display");
                }
            }
        }

        // The listener is added after existing mods are shown, so mods present at start aren't
        // animated.
        GameController.I.modC.modActivatedEvent.AddListener(FlyModIntoPosition);
    }

    public void FlyModIntoPosition()
    {
        // Coroutines can't start on an inactive object; in that case this method assigns no slot
        // for the new mod.
        if (gameObject.activeInHierarchy)
            StartCoroutine(FlyModPreviewToPosition());
    }

    IEnumerator FlyModPreviewToPosition()
    {
        // Takes the last entry of activeMods as the newly activated mod.
        Mod mod = GameController.I.modC.activeMods[GameController.I.modC.activeMods.Count - 1];

        ModIconPanel targetPanel = null;

        if (mod == GameController.I.modC.translatorMod)
        {
            targetPanel = translatorModIconPanel;
        }
        else
        {
            // get first panel thats assigned to nothing (panels are assigned when the upgrade is taken, to prevent it from appearing twice)
            for (int i = 0; i < modIconPanels.Length; i++)
            {
                if (modIconPanels[i].activeMod == null)
                {
                    targetPanel = modIconPanels[i];
                    break;
                }
            }
        }

        if (targetPanel)
        {
            RectTransform panelImageRect = targetPanel.GetComponent<RectTransform>();
            // The target is the rect's pivot position plus its centre offset.
            Vector2 targetPosition = (Vector2)panelImageRect.position + panelImageRect.rect.center;
            
            // enable mod panel before activating icon - this way icon is not disabled/reenabled when it flies in
            targetPanel.EnableModPanel(mod, true);

            // Set icon
            modPreviewIcon.sprite = mod.sprite;

            Vector2 startingPosition = Camera.main.WorldToScreenPoint(GameController.I.variables.captainsChair.transform.position);
            modPreviewIcon.rectTransform.position = startingPosition;

            Vector2 waitingPosition = startingPosition + Vector2.up * 100;
            Vector2 waitingTravelVector = waitingPosition - startingPosition;

            modPreviewIcon.transform.localScale = Vector3.zero;
            modPreviewIcon.gameObject.SetActive(true);

            float timer = 0;
            // First phase: over 0.3 s the icon rises 100 pixels and grows from scale 0 towards 2.
            while (timer < 1)
            {
                modPreviewIcon.rectTransform.position = startingPosition + waitingTravelVector * timer;
                modPreviewIcon.transform.localScale = Vector3.one * timer * 2;

                timer += Time.deltaTime / 0.3f;
                yield return null;
            }

            // wait a moment before flying towards the panel
            yield return new WaitForSeconds(1);

            // Second phase: over previewIconTravelDuration the icon shrinks from 2 towards 1 while
            // moving to the slot. With a duration of 2, it is at scale 1.5 halfway after 1 s.
            Vector2 travelVector = targetPosition - waitingPosition;

            float timer2 = 0;
            while (timer2 < 1)
            {
                modPreviewIcon.transform.localScale = (Vector3.one * 2) - (Vector3.one * timer2);
                modPreviewIcon.rectTransform.position = waitingPosition + travelVector * timer2;

                timer2 += Time.deltaTime / previewIconTravelDuration;
                yield return null;
            }

            // The slot's icon appears only once the preview has arrived.
            targetPanel.image.gameObject.SetActive(true);
            modPreviewIcon.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogError("Too many mods active to display");
        }

        yield return null;
    }

    public void ModTriggered(Mod mod)
    {
        // Resets the first slot in modIconPanels whose mod matches, then stops; the translator
        // slot isn't in this array.
        for (int i = 0; i < modIconPanels.Length; i++)
        {
            if ((modIconPanels[i].activeMod != null) && (modIconPanels[i].activeMod == mod))
            {
                modIconPanels[i].ResetRadials();
                return;
            }
        }
    }
}
