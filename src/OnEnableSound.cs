/*
 * Plays the set sound once at this object, with no ship origin, each time the object is enabled.
 */
using FMODUnity;
using UnityEngine;

public class OnEnableSound : MonoBehaviour
{
   [Tooltip("Sound that plays when the object is enabled")]
   [EventRef]
   [SerializeField] private string sound = "";

   void OnEnable()
   {
      AudioController.I.PlayOneShot(sound, transform, Ship.Type.none);
   }
}
