/*
 * Drives one player's slot on the character select screen: a tube of pre-spawned 3D character
 * models, a portrait with name and stat sliders, input icons and ready/back prompts.
 * PopulateCharacters must run first, because ShowCharacter, ShowCharacterSynced and the scroll
 * coroutine all search or index charactersInTube. A change of character goes from ShowCharacter,
 * either as an RPC to every client or as a local call, into ShowCharacterSynced. That method swaps
 * the visible model, writes the owning player's choice to Photon custom properties and refreshes
 * the info panel through UpdateInfoPanel. The scrollCo and canChangeCharacter fields gate how
 * often and whether the player can scroll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class CharacterInfoPanel : MonoBehaviour
{
    #region Variables
    #region Components
    public TMP_Text playerNameText;
    [SerializeField] private Image characterImage;
    [SerializeField] private GameObject questionMarkImage;
    [SerializeField] private TMP_Text characterNameText;

    [Header("Prestige")]
    public Image prestigePanel;
    public Image prestigeIcon;

    [SerializeField] private Image playerColorPanel;
    [SerializeField] private Image playerColorHighlight;

    [Header("Input")]
    [Tooltip("Icon that shows that the player is using a controller as input")]
    public Image controllerInputConfirmation;
    [Tooltip("Icon that shows that the player is using keyboard as input")]
    public Image keyboardInputConfirmation;

    [Header("Panel")]
    public GameObject panel;
    [SerializeField] private Animator arrowAnim;
    [SerializeField] private GameObject backPrompt;
    [SerializeField] private CustomButtonSprite backButton;
    [SerializeField] private CustomButtonSprite readyButton;
    [SerializeField] private CustomButtonSprite backButton2;
    [SerializeField] private GameObject readyPrompt;
    /// <summary>
    /// Localization key whose translated, upper-cased text replaces the character name while a
    /// locked character is shown.
    /// </summary>
    [SerializeField] private string isLockedKey = "locked";

    [Tooltip("Panel containing the elements that only display for local players (arrows & button prompts)")]
    public GameObject localPanel;
    [Tooltip("Panel containing the elements that only display when players can select a character slot from a loaded game")]
    public GameObject autosaveSelectionPanel;

    [Header("3D Model")]
    [SerializeField] private Transform characterParent;
    public GameObject pedestal;
    public GameObject characterLockedIcon;

    [Header("Character Stats")]
    public Slider gunSlider;
    public Slider repairSlider;
    public Slider moveSlider;
    [SerializeField] private float sliderFillDuration = 0.5f;
    #endregion

    #region Debug
    [Header("Debug")]
    [ReadOnly]public List<CharacterModel> charactersInTube = new List<CharacterModel>();
    [ReadOnly]public CharacterModel currentCharacter;
    [ReadOnly]public bool canChangeCharacter = true;
    /// <summary>
    /// Holds the running scroll coroutine; while it is non-null, further scroll requests are
    /// ignored.
    /// </summary>
    private IEnumerator scrollCo = null;
    /// <summary>
    /// Reused for every property write, so the same table is sent each time with only
    /// "characterName" overwritten.
    /// </summary>
    Hashtable customProperties = new Hashtable();
    #endregion

    #region Instance Variables
    private PhotonView photonView = null;
    CharacterSelectionPanel _characterSelection;
    /// <summary>
    /// Looked up lazily from the parent on first use and cached; every method here assumes the
    /// panel sits under a CharacterSelectionPanel.
    /// </summary>
    CharacterSelectionPanel characterSelection
    {
        get
        {
            if (_characterSelection == null)
            {
                _characterSelection = GetComponentInParent<CharacterSelectionPanel>();
            }

            return _characterSelection;
        }
    }
    #endregion
    #endregion

    #region Setup
    /// <summary>
    /// ConfirmInput runs on every enable, so the input icon follows whichever devices the assigned
    /// player has at that moment. The button prompt sprites are only switched offline, and only
    /// when a player is assigned.
    /// </summary>
    private void OnEnable()
    {
        ConfirmInput();
        pedestal.SetActive(true);
        if (!NetworkingController.I.isConnected && characterSelection.assignedRewiredPlayer != null)
        {
            backButton.ChangeSprite(characterSelection.assignedRewiredPlayer.controllers.GetLastActiveController(), CustomButtonSprite.Button.back);
            readyButton.ChangeSprite(characterSelection.assignedRewiredPlayer.controllers.GetLastActiveController(), CustomButtonSprite.Button.interact);
            backButton2.ChangeSprite(characterSelection.assignedRewiredPlayer.controllers.GetLastActiveController(), CustomButtonSprite.Button.back);
        }
    }

    public void ToggleInfoPanel(bool on)
    {
        panel.SetActive(on);
    }

    /// <summary>
    /// Colors the slot with the player's color and shows either the character's image, name and
    /// stats or a question mark and the locked text. playerID indexes
    /// CharacterSelectController.I.playerColors, so it must be within that array.
    /// </summary>
    public void UpdateInfoPanel(int playerID, CharacterSelectController.CharacterName characterName, bool isLocked)
    {
        var color = CharacterSelectController.I.playerColors[playerID];
        Sprite newImage = CharacterSelectController.I.GetCharacterFullBodyImage(characterName);
        if (isLocked)
            newImage = null;

        // Hides the image when the sprite changes; the unlocked branch below turns it back on, and
        // a locked character leaves it hidden.
        if (characterImage.sprite != newImage)
            characterImage.gameObject.SetActive(false);

        characterImage.sprite = newImage;
        questionMarkImage.SetActive(false);

        playerColorPanel.color = color;
        playerColorHighlight.color = color;
        playerNameText.color = color;

        controllerInputConfirmation.color = color;
        keyboardInputConfirmation.color = color;

        if (!isLocked)
        {
            characterImage.gameObject.SetActive(true);

            //update text
            characterNameText.text = LocalizationController.I.GetLocalizedValue((characterName).ToString()).ToUpper();

            //update stats
            CharacterModelAttribute model = CharacterSelectController.I.GetCharacterModel(characterName);
            if (model == null)
            {
                Debug.LogError("Couldn't find character model in character select controller: " + characterName);
                // Returning here leaves the name text already updated but the sliders at their
                // previous values.
                return;
            }

            // Coroutines can't be started on an inactive object, so a hidden panel sets the slider
            // values directly instead of animating them.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(IncrementSlider(gunSlider, 1 + model.startingGunPoints));
                StartCoroutine(IncrementSlider(repairSlider, 1 + model.startingRepairPoints));
                StartCoroutine(IncrementSlider(moveSlider, 1 + model.startingMovePoints));
            }
            else
            {
                gunSlider.value = 1 + model.startingGunPoints;
                repairSlider.value = 1 + model.startingRepairPoints;
                moveSlider.value = 1 + model.startingMovePoints;
            }
        }
        else
        {
            characterImage.gameObject.SetActive(false);
            questionMarkImage.SetActive(true);

            characterNameText.text = LocalizationController.I.GetLocalizedValue(isLockedKey).ToUpper();
            gunSlider.value = 0;
            repairSlider.value = 0;
            moveSlider.value = 0;
        }
    }

    /// <summary>
    /// Animates a slider linearly from its current value to toValue over sliderFillDuration
    /// seconds. With a duration of 0.5 and a frame of 0.016s, timer grows 0.032 per frame, so the
    /// fill takes about 32 frames; from 1 to 4 the value is 2.5 when timer reaches 0.5. The last
    /// assignment lands exactly on toValue after the overshoot past 1.
    /// </summary>
    IEnumerator IncrementSlider(Slider slider, float toValue)
    {
        float startingValue = slider.value;
        float difference = toValue - startingValue;

        float timer = 0;
        while(timer < 1)
        {
            slider.value = startingValue + (timer * difference);

            timer += Time.deltaTime / sliderFillDuration;

            yield return null;
        }

        slider.value = toValue;

        yield return null;
    }
    #region Input
    /// <summary>
    /// Hides both icons and shows at most one. A connected joystick takes precedence over a
    /// keyboard, and with no assigned player neither icon is shown.
    /// </summary>
    private void ConfirmInput()
    {
        controllerInputConfirmation.gameObject.SetActive(false);
        keyboardInputConfirmation.gameObject.SetActive(false);

        if (characterSelection.assignedRewiredPlayer != null)
        {
            if (characterSelection.assignedRewiredPlayer.controllers.joystickCount > 0)
            {
                controllerInputConfirmation.gameObject.SetActive(true);
                return;
            }
            else if (characterSelection.assignedRewiredPlayer.controllers.hasKeyboard)
            {
                keyboardInputConfirmation.gameObject.SetActive(true);
            }
        }
    }
    #endregion

    /// <summary>
    /// Spawns one hidden model per entry of CharacterSelectController.I.characterModels under
    /// characterParent, tinted for this slot's player. Each call appends to charactersInTube. The
    /// list keeps the array order, which the scroll wraparound relies on.
    /// </summary>
    public void PopulateCharacters()
    {
        for (int i = 0; i < CharacterSelectController.I.characterModels.Length; i++)
        {
            GameObject g = GameObject.Instantiate(CharacterSelectController.I.characterModels[i].model, characterParent.position, characterParent.rotation, characterParent);
            // Layer 8 goes onto the whole hierarchy, because a child does not take its parent's
            // layer.
            SetLayerRecursively(g, 8);

            var cm = g.GetComponent<CharacterModel>();
            cm.UpdateColor(false, characterSelection.characterSelectionPlayerID);
            charactersInTube.Add(cm);
            g.SetActive(false);
        }
    }

    /// <summary>
    /// Depth-first assignment of the layer to obj and all its descendants; a null object ends that
    /// branch.
    /// </summary>
    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach(Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// Entry point for a character change. With syncAcrossPlayers, RpcTarget.All runs
    /// ShowCharacterSynced on every client, this one included. Otherwise only the local panel
    /// changes.
    /// </summary>
    public void ShowCharacter(CharacterSelectController.CharacterName characterToShow, bool syncAcrossPlayers, bool isLocked)
    {
        if (photonView == null)
        {
            photonView = PhotonView.Get(this);
        }

        //use byte instead of enum to make it more network efficient
        byte characterName = (byte)characterToShow;

        if (syncAcrossPlayers)
            photonView.RPC("ShowCharacterSynced", RpcTarget.All, characterName, isLocked);
        else
            ShowCharacterSynced(characterName, isLocked);
    }

    [PunRPC]
    void ShowCharacterSynced(byte characterName, bool isLocked)
    {
        // The byte maps back to the enum by its explicit numeric value, so the enum values must
        // stay below 256 and match on every client.
        CharacterSelectController.CharacterName characterToShow = (CharacterSelectController.CharacterName)characterName;

        if (currentCharacter)
            currentCharacter.gameObject.SetActive(false);

        characterLockedIcon.SetActive(isLocked);

        if (charactersInTube.Count > 0)
        {
            //find the character
            for (int i = 0; i < charactersInTube.Count; i++)
            {
                if (charactersInTube[i].characterName == characterToShow)
                {
                    currentCharacter = charactersInTube[i];
                    break;
                }
            }
            if(currentCharacter == null)
            {
                Debug.LogError("Couldn't find character: " + characterToShow);
                return;
            }

            //activate the character to show
            if (!isLocked)
            {
                // Only the client whose Photon player number matches this slot's player ID writes
                // the choice, so each player publishes only their own character, as an int.
                if(PhotonNetwork.LocalPlayer.GetPlayerNumber() == characterSelection.characterSelectionPlayerID)
                {
                    int characterValue = (int)currentCharacter.characterName;
                    customProperties["characterName"] = characterValue;
                    PhotonNetwork.LocalPlayer.SetCustomProperties(customProperties);
                }

                currentCharacter.gameObject.SetActive(true);
            }

            UpdateInfoPanel(characterSelection.characterSelectionPlayerID, currentCharacter.characterName, isLocked);
        }
        else
        {
            Debug.LogError("No characters found in tube");
        }
    }

    /// <summary>
    /// Photon-callable wrapper that drops the request when character changes are turned off, for
    /// example while picking from an autosave.
    /// </summary>
    [PunRPC]public void ScrollCharacters(float direction)
    {
        if (canChangeCharacter)
            ScrollCharactersSynced(direction);
    }
    public void ScrollCharactersSynced(float direction)
    {
        if (scrollCo != null) return;
        // Scrolling is also blocked once the player has confirmed a choice.
        if (characterSelection.currentState == CharacterSelectionPanel.State.playerConfirmed || !canChangeCharacter) return;

        scrollCo = ScrollCoroutine(direction);
        StartCoroutine(scrollCo);
    }

    /// <summary>
    /// Moves one step through the tube, wrapping at both ends. Any positive direction goes right
    /// and zero or negative goes left. With 5 models, index 4 goes right to 0 and index 0 goes left
    /// to 4. The new character is shown on every client, locked or not, and further scrolls wait
    /// 0.5 seconds.
    /// </summary>
    IEnumerator ScrollCoroutine(float direction)
    {
        int currentCharacterIndex = charactersInTube.IndexOf(currentCharacter);
        AudioController.I.PlayOneShot(characterSelection.characterSwitchSound, transform);

        //scroll right
        if (direction > 0)
        {
            arrowAnim.SetTrigger("pulseRight");
            currentCharacterIndex++;
            if (currentCharacterIndex == charactersInTube.Count) currentCharacterIndex = 0;
            ShowCharacter(charactersInTube[currentCharacterIndex].characterName, true, !CharacterSelectController.I.CheckIfCharacterUnlocked(charactersInTube[currentCharacterIndex].characterName));
        }
        //scroll left
        else
        {
            arrowAnim.SetTrigger("pulseLeft");
            currentCharacterIndex--;
            if (currentCharacterIndex < 0) currentCharacterIndex = charactersInTube.Count - 1;
            ShowCharacter(charactersInTube[currentCharacterIndex].characterName, true, !CharacterSelectController.I.CheckIfCharacterUnlocked(charactersInTube[currentCharacterIndex].characterName));
        }

        yield return new WaitForSeconds(0.5f);

        scrollCo = null;
        yield return null;
    }
    #endregion

    #region Confirm Choice
    /// <summary>
    /// Switches the slot between confirmed and choosing. Confirming shows the highlight and ready
    /// prompt, plays a short victory dance and turns the model to face backwards (180° yaw).
    /// Cancelling restores the prompts and animator flags and turns hovering back on.
    /// </summary>
    public void ToggleChoiceConfirmed(bool confirmed)
    {
        if (confirmed)
        {
            playerColorHighlight.gameObject.SetActive(true);
            backPrompt.SetActive(false);
            readyPrompt.SetActive(true);
            autosaveSelectionPanel.SetActive(false);

            //make the character victory dance
            Animator currentCharacterAnimator = null;

            if (currentCharacter)
            {
                currentCharacterAnimator = currentCharacter.GetComponent<Animator>();
            }

            if(currentCharacterAnimator)
            {
                currentCharacterAnimator.SetBool("isVictoryDancing", true);
                currentCharacterAnimator.SetBool("Walking", true);
            }
            // Clears isVictoryDancing 0.1s later, so it acts as a brief pulse while Walking stays
            // true until the choice is cancelled.
            Invoke("TurnOffVictoryDance", 0.1f);

            characterParent.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 0));
        }
        else
        {
            playerColorHighlight.gameObject.SetActive(false);
            backPrompt.SetActive(true);
            readyPrompt.SetActive(false);

            //make sure the autosave selection is on (if we're choosing from an autosave game)
            if (!canChangeCharacter)
            {
                autosaveSelectionPanel.SetActive(true);
            }

            Animator currentCharacterAnimator = null;
            if (currentCharacter)
            {
                currentCharacterAnimator = currentCharacter.GetComponent<Animator>();
            }

            if (currentCharacterAnimator)
            {
                currentCharacterAnimator.SetBool("Walking", false);
                currentCharacterAnimator.SetBool("isVictoryDancing", false);
            }

            Hover hoverer = characterParent.GetComponent<Hover>();
            if (hoverer)
                hoverer.ToggleHovering(true, true);
        }
    }

    void TurnOffVictoryDance()
    {
        Animator currentCharacterAnimator = null;

        if (currentCharacter)
        {
            currentCharacterAnimator = currentCharacter.GetComponent<Animator>();
        }

        if (currentCharacterAnimator)
        {
            currentCharacterAnimator.SetBool("isVictoryDancing", false);
        }
    }
    #endregion

    #region Autosave
    /// <summary>
    /// The local arrows and prompts and the autosave slot picker are mutually exclusive: either the
    /// player scrolls freely or picks from a save.
    /// </summary>
    public void ToggleCanChangeCharacter(bool on)
    {
        localPanel.SetActive(on);
        autosaveSelectionPanel.SetActive(!on);
        canChangeCharacter = on;
    }
    #endregion

    /// <summary>
    /// Clearing scrollCo matters because deactivating the object stops the scroll coroutine before
    /// it resets the field, which would otherwise block scrolling after re-enable.
    /// </summary>
    private void OnDisable()
    {
        pedestal.SetActive(false);
        scrollCo = null;
    }
}
