/*
 * Shows a player's name, in the model's player colour, over that player, smoothly following their
 * screen position.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerNamePanel : MonoBehaviour
{
    [SerializeField]
    private Vector3 positionOffset = new Vector3(0f, 3f, 0f);
    [SerializeField]
    private float lerpSpeed = 5f;
    [SerializeField]
    private Text nameText;

    private PlayerController _player;
    /// <summary>
    /// Looked up lazily from the parent so the first access, even before OnEnable, finds the owning
    /// player.
    /// </summary>
    PlayerController player {
        get {
            if(_player == null) {
                _player = GetComponentInParent<PlayerController>();
            }
            return _player;
        }
    }

    private Camera cam;
    void OnEnable()
    {
        if (!cam) {
            cam = Camera.main;
        }
    }
    /// <summary>
    /// Running in LateUpdate lets the label follow the player's position after that frame's
    /// movement; each frame it moves a share of the way equal to deltaTime times lerpSpeed.
    /// </summary>
    void LateUpdate()
    {
        if (player != null)
        {
            transform.position = Vector3.Lerp(transform.position, RectTransformUtility.WorldToScreenPoint(cam, player.transform.position + positionOffset), Time.deltaTime * lerpSpeed);
        }
    }

    public void EnablePlayerName(string name) {
        nameText.text = name;
        nameText.color = player.model.playerColor;
        gameObject.SetActive(true);
    }
}
