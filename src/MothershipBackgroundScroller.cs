/*
 * Moves a row of background pieces toward negative local Z to look like flight through the
 * mothership trench. When the piece at furthestLeftBackgroundPiece passes the reset depth, it is
 * moved to the far end and its decorative turrets are re-armed. The speed used each frame is
 * temporaryMoveSpeed. ToggleScrolling either sets it to the default speed, or, when accelerating
 * from a start, sets it to zero so that Update raises it toward defaultMoveSpeed. Other scripts
 * also write temporaryMoveSpeed directly. Trench turrets are switched off when the
 * mission-complete event fires while this component is enabled.
 */
using Photon.Pun;
using UnityEngine;

public class MothershipBackgroundScroller : MonoBehaviourPun
{
    [Header("Move Speed")]
    public float defaultMoveSpeed = 20f;
    [SerializeField] private float acceleration = 2f;
    
    [Header("Background Pieces")]
    public Transform[] backgroundPieces;
    [Tooltip("The Z distance between background pieces")]
    [SerializeField] private float backgroundPieceZDistance = 1000f;
    [Tooltip("The Z value at which the background piece object is no longer in view and can be moved to the end approaching the player")]
    [SerializeField] private float backgroundPieceZPosReset = -2000f;
    [Tooltip("The front piece of the mothership that is disabled when players start flying through the trench")]
    [SerializeField] private GameObject mothershipFront;
    public GameObject[] trenchTurrets;

    [Header("Debug")] 
    public bool movePiecesAtThreshhold = true;
    /// <summary>
    /// The speed actually applied each frame. Child ships overwrite it while they move into
    /// position.
    /// </summary>
    public float temporaryMoveSpeed = 100f;
    public bool scrollingEnabled;
    /// <summary>
    /// Index of the next piece to recycle. It advances cyclically, so the array order must match
    /// the pieces' order along Z, starting with the lowest.
    /// </summary>
    [SerializeField] private int furthestLeftBackgroundPiece;
    [Tooltip("How long has the background been scrolling since the last stop")]
    [ReadOnly] public float currentScrollingDuration;
    [SerializeField] private bool isAccelerating;

    private void OnEnable()
    {
        // Paired with the RemoveListener in OnDisable, so repeated enable and disable cycles do
        // not stack listeners.
        GameController.I.missionC.completeMissionEvent.AddListener(DisableTrenchTurrets);
    }

    private void Update()
    {
        if (scrollingEnabled)
        {
            for (int i = 0; i < backgroundPieces.Length; i++)
            {
                Vector3 newPos = backgroundPieces[i].localPosition;
                
                // Read before the acceleration step below, so any increase shows up on the next
                // use.
                float movementSpeed = temporaryMoveSpeed;
                if (isAccelerating)
                {
                    // Held between 0 and defaultMoveSpeed, so acceleration stops at the default
                    // speed.
                    temporaryMoveSpeed = Mathf.Clamp(temporaryMoveSpeed + acceleration * Time.deltaTime, 0, defaultMoveSpeed);
                }

                newPos.z -= movementSpeed * Time.deltaTime;
                backgroundPieces[i].localPosition = newPos;
            }

            currentScrollingDuration += Time.deltaTime;

            if (movePiecesAtThreshhold)
            {
                // Compares the world Z position, while movement uses local Z. At most one piece is
                // recycled per frame.
                if (backgroundPieces[furthestLeftBackgroundPiece].position.z <= backgroundPieceZPosReset)
                {
                    // move backgroundpiece
                    MoveLeftMostBackgroundPiece();
                }
            }
        }
    }

    private void MoveLeftMostBackgroundPiece()
    {
        Vector3 newPos = backgroundPieces[furthestLeftBackgroundPiece].localPosition;
        // Moving forward by spacing times piece count assumes the spacing and the piece count together span the
        // trench. Any mismatch leaves gaps or overlaps.
        newPos.z += backgroundPieceZDistance * backgroundPieces.Length;
        // For example, with 4 pieces 1000 apart the piece's local Z rises by 4000, placing it
        // behind the farthest piece.
        backgroundPieces[furthestLeftBackgroundPiece].localPosition = newPos;
        
        // Turrets on the recycled piece get a new firing depth and start charging again, so they
        // fire once more as the piece passes.
        MothershipDecorativeTurret[] decorativeTurrets = backgroundPieces[furthestLeftBackgroundPiece].GetComponentsInChildren<MothershipDecorativeTurret>();
        if (decorativeTurrets != null && decorativeTurrets.Length > 0)
        {
            for (int i = 0; i < decorativeTurrets.Length; i++)
            {
                decorativeTurrets[i].ResetTurret();
            }
        }

        // Wraps back to 0 after the last piece.
        if (furthestLeftBackgroundPiece < backgroundPieces.Length - 1)
        {
            furthestLeftBackgroundPiece += 1;
        }
        else
        {
            furthestLeftBackgroundPiece = 0;
        }
    }

    public void ToggleScrolling(bool on, bool lerpAcceleration)
    {
        // When lerpAcceleration is false, the speed jumps straight to the default. When it is true
        // and scrolling starts, the speed begins at zero. When it is true and scrolling stops, the
        // speed is left unchanged.
        isAccelerating = lerpAcceleration;

        if (!isAccelerating)
        {
            temporaryMoveSpeed = defaultMoveSpeed;
        }
        else
        {
            if (on)
            {
                temporaryMoveSpeed = 0;
            }
            
        }
        currentScrollingDuration = 0;
        scrollingEnabled = on;
        // Hidden on both starting and stopping.
        mothershipFront.SetActive(false);
        
        // The engines follow the scrolling state: standard mode while scrolling, off when stopped.
        foreach (Engine engine in GameController.I.variables.captainsChair.engines)
        {
            if (on)
            {
                engine.ChangeMode(Engine.Mode.standard);
            }
            else
            {
                engine.ChangeMode(Engine.Mode.off);
            }
        }
    }

    private void DisableTrenchTurrets()
    {
        for (int i = 0; i < trenchTurrets.Length; i++)
        {
            trenchTurrets[i].SetActive(false);
        }
    }

    private void OnDisable()
    {
        GameController.I.missionC.completeMissionEvent.RemoveListener(DisableTrenchTurrets);
    }
}
