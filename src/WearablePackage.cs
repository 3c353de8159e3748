/*
 * A wearable package that shows or hides the spacesuit pieces on the character it is parented
 * under and sets that character's isWearingSpacesuit flag. The character is looked up on first use
 * and cached.
 */
using UnityEngine;

public class WearablePackage : Package
{
    [Tooltip("What package type the instance of the object is")]
    [SerializeField] private WearableType wearableType;
    public enum WearableType
    {
        Spacesuit
    }
    
    private Character _character;

    private Character character
    {
        get
        {
            if (_character == null)
            {
                _character = GetComponentInParent<Character>();
            }
            return _character;
        }
    }

    public void ToggleWearable(bool on)
    {
        if (on)
        {
            //spacesuit is already perma-on in space
            if (character.floorCheck.state == FloorCheck.State.inSpace)
            {
                // Putting the suit on while in space turns off the character's spacesuit
                // particles.
                character.model.spacesuitParticles.gameObject.SetActive(false);
            }

            foreach (GameObject spacesuitPiece in character.model.spacesuitPieces)
            {
                // Null entries in the pieces list are skipped.
                if (spacesuitPiece)
                {
                    spacesuitPiece.SetActive(true);
                }
            }

            if (wearableType == WearableType.Spacesuit)
            {
                character.isWearingSpacesuit = true;
            }
        }
        else
        {
            foreach (GameObject spacesuitPiece in character.model.spacesuitPieces)
            {
                if (spacesuitPiece)
                {
                    spacesuitPiece.SetActive(false);
                }
            }

            if (wearableType == WearableType.Spacesuit)
            {
                character.isWearingSpacesuit = false;
                // Taking the suit off while in space freezes the character, and the suit object
                // itself is then deactivated.
                if (character.floorCheck.state == FloorCheck.State.inSpace)
                {
                    character.ChangeCharacterState(Character.State.frozen);
                }

                gameObject.SetActive(false);
            }
            
        }
    }
}
