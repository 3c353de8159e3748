/*
 * Cycles a CustomButtonSprite between the controllers in use, showing each device's button glyph
 * in turn. Each OnEnable builds a fresh list of distinct controllers. The list holds either every
 * joystick plus the keyboard, or one controller for each character-select player. Cycling starts
 * only when there is more than one controller. The coroutine shows each controller for
 * delayBetweenSwitching seconds, then starts itself again while the object is active in the
 * hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

[RequireComponent(typeof(CustomButtonSprite))]
public class DialogueChoiceCustomButtonSwapper : MonoBehaviour
{
	[SerializeField] float delayBetweenSwitching = 2f;
	/// <summary>
	/// When true, lists every connected joystick and the keyboard instead of only the controllers
	/// of the character-select players.
	/// </summary>
	[SerializeField] bool includeNonPlayingRewiredPlayers = false;
	
	CustomButtonSprite customButtonSprite;

	private void OnEnable()
	{
		customButtonSprite = GetComponent<CustomButtonSprite>();
        
        List<Controller> controllers = new List<Controller>();
        
        if(includeNonPlayingRewiredPlayers == true)
        {
	        Controller[] joystickControllers = ReInput.controllers.GetControllers(ControllerType.Joystick);
            
	        if(joystickControllers.Length > 0)
	        {
		        for(int i = 0; i < joystickControllers.Length; i++)
		        {
			        if(!controllers.Contains(joystickControllers[i])) controllers.Add(joystickControllers[i]);
		        }
	        }
	        
	        Controller keyboardController = ReInput.controllers.Keyboard;
	        if(keyboardController != null)
	        {
		        if(!controllers.Contains(keyboardController)) controllers.Add(keyboardController);
	        }
        }
        else
        {
	        for(int i = 0; i < CharacterSelectController.I.rewiredPlayers.Length; i++)
	        {
		        if(CharacterSelectController.I.rewiredPlayers[i] != null)  
		        {
			        Controller controller = CharacterSelectController.I.rewiredPlayers[i].controllers.GetLastActiveController();
			        // Fallback order for each player: last active controller, then the first
			        // gamepad-template controller, then the keyboard.
			        if(controller == null) controller = CharacterSelectController.I.rewiredPlayers[i].controllers.GetFirstControllerWithTemplate<IGamepadTemplate>();
			        if(controller == null) controller = ReInput.controllers.Keyboard;
			        if(controller != null)
			        {
				        if(!controllers.Contains(controller)) controllers.Add(controller);
			        }
		        }
	        }
        }

        // With one controller or none, the sprite is left as it is and nothing cycles.
        if(controllers.Count > 1) StartCoroutine(SwitchBetweenSprites(controllers));
	}

    IEnumerator SwitchBetweenSprites(List<Controller> controllers)
    {
        for(int i = 0; i < controllers.Count; i++)
        {
            customButtonSprite.ChangeSprite(controllers[i], customButtonSprite.buttonType);
            yield return new WaitForSeconds(delayBetweenSwitching);
        }
        
        // Each pass ends by starting a new coroutine rather than looping. Deactivating the object
        // stops it, and re-enabling rebuilds the list.
        if(gameObject.activeInHierarchy) StartCoroutine(SwitchBetweenSprites(controllers));
    }
}
