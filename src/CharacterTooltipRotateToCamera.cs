/*
 * Each LateUpdate, copies the main camera's rotation onto the first child.
 */
using UnityEngine;

public class CharacterTooltipRotateToCamera : MonoBehaviour
{
   private void LateUpdate()
   {
       transform.GetChild(0).rotation = Camera.main.transform.rotation; 
   }
}
