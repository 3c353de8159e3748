/*
 * Adds sounds to a UI control through AudioController. On enable it hooks a sibling Button's click
 * or Toggle's value change and unhooks them on disable, and selection plays the highlight sound.
 * Pointer enter and exit only track hover, so selection sounds are skipped while the mouse is over
 * the control.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class UISound : MonoBehaviour, ISelectHandler, IPointerEnterHandler, IPointerExitHandler
{
   [Tooltip("Sound played when the object is selected/highlighted")]
   [EventRef]
   public string selectedSound;
   [Tooltip("Sound played when object is clicked")]
   [EventRef]
   public string clickedSound;
   [Tooltip("Sound played when user attempts to click the object but it is not interactable")]
   [EventRef]
   public string clickFailedSound;

   private Button button;
   private Toggle toggle;
   private bool mouseOver;

   /// <summary>
   /// Components are fetched on each enable, and OnDisable removes the same listeners, so enable
   /// cycles don't stack duplicate handlers.
   /// </summary>
   void OnEnable()
   {
      button = GetComponent<Button>();
      toggle = GetComponent<Toggle>();

      if (button != null)
      {
         button.onClick.AddListener(PlayClicked);
      }
      if (toggle != null)
      {
         toggle.onValueChanged.AddListener(PlayToggled);
      }
   }

   public void PlayClicked()
   {
      // An interactable button plays the click sound and a non-interactable one plays the failure
      // sound; an empty path skips either.
      if (button.interactable && clickedSound != "")
      {
         AudioController.I.PlayOneShot(clickedSound, transform, Ship.Type.none);
      }
      else if (!button.interactable && clickFailedSound != "")
      {
         AudioController.I.PlayOneShot(clickFailedSound, transform, Ship.Type.none);
      }
   }

   public void PlayToggled(bool on)
   {
      // Only turning a toggle on makes a sound; turning it off is silent.
      if (on && clickedSound != "")
      {
         AudioController.I.PlayOneShot(clickedSound, transform, Ship.Type.none);
      }
   }

   public void OnSelect(BaseEventData eventData)
   {
      if (mouseOver)   //Mouse hover already highlights the object
      {
         return;
      }

      if (selectedSound != "")
      {
         AudioController.I.PlayOneShot(selectedSound, transform, Ship.Type.none);
      }
   }

   void OnDisable()
   {
      if (button != null)
      {
         button.onClick.RemoveListener(PlayClicked);
      }
      if (toggle != null)
      {
         toggle.onValueChanged.RemoveListener(PlayToggled);
      }
   }

   public void OnPointerEnter(PointerEventData eventData)
   {
      mouseOver = true;
   }

   public void OnPointerExit(PointerEventData eventData)
   {
      mouseOver = false;
   }
}
