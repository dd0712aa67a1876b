/*
 * Controls one card object in the deck editor scene. On Awake it finds a DeckEditorRedo in the
 * scene. Left, right and middle clicks go to that editor, and hovering, while not lifted, asks the
 * editor's UI to preview the card. Initialize has to run before the first Update, since Update
 * reads the card's identity each frame to step sprite-sheet artwork. Flip, Move and QuickMove are
 * coroutines that raise the moving flag while they animate, which stops Update from snapping the
 * rotation to the current zone's rotation. The remaining accessors read values straight from the
 * identity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DeckEditorCard : MonoBehaviour
{
    private DeckEditorRedo editor;
    private void Awake()
    {
        // The editor is found once; every click and hover handler below dereferences it.
        editor = FindObjectOfType<DeckEditorRedo>();
    }

    [SerializeField]
    protected GameObject frontFace;
    [SerializeField]
    protected GameObject backFace;
    [SerializeField]
    protected Transform modelTransform;

    /// <summary>
    /// DragCard keeps following the mouse only while this is true; it is set by other code.
    /// </summary>
    public bool lifted = false;
    protected WeissCard identity;
    public const float flipTime = 0.2f;
    public const float moveTime = 0.2f;
    public const float shuffleTime = 0.2f;
    /// <summary>
    /// Only Flip changes this; the read-only faceUp property exposes it.
    /// </summary>
    public bool _faceUp = false;
    public CardPosition position;

    public bool mouseOver = false;

    private DeckEditorZone _location;
    /// <summary>
    /// True while Flip, Move or QuickMove is animating; Update leaves the rotation alone while it
    /// is set.
    /// </summary>
    private bool moving = false;

    /// <summary>
    /// Each frame while lifted, a ray is cast from the mouse through the editor's camera onto a
    /// horizontal plane at y = 0.5, and the card is placed at the hit point. If the ray misses the
    /// plane, the card stays where it was. The coroutine ends once lifted becomes false.
    /// </summary>
    public IEnumerator DragCard()
    {
        while (lifted)
        {
            Vector2 cursorPosition = Input.mousePosition;
            // Create a ray from the Mouse click position
            Ray ray = editor.mainCamera.ScreenPointToRay(cursorPosition);
            // Create a logical plane at this object's position
            // and perpendicular to world Y
            Plane xzPlane = new Plane(Vector3.up, new Vector3(0, .5f, 0));
            float distance = 0; // this will return the distance from the camera
            if (xzPlane.Raycast(ray, out distance))
            { // if plane hit...
                transform.position = ray.GetPoint(distance); // get the point
            }
            yield return new WaitForEndOfFrame();
        }
    }

    public void OnMouseDown()
    {
        editor.CardClicked(this);
    }

    void OnRightClicked()
    {

        editor.CardRightClicked(this);
    }

    void OnMiddleClicked()
    {

        editor.CardMiddleClicked(this);
    }

    public void OnMouseEnter()
    {
        mouseOver = true;
        // Hovering does not change the preview while the card is being dragged.
        if (!lifted)
        {
            editor.playerUI.PreviewCard(identity);
            Debug.Log(id);
        }
    }

    public bool faceUp { get { return _faceUp; } }
    public DeckEditorZone location { get { return _location; } }

    public void SetLocation(DeckEditorZone newLocation)
    {
        _location = newLocation;
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        

        // Outside an animation, the card keeps matching its zone's rotation, so a zone that
        // rotates carries its cards with it.
        if (!moving && location != null)
        {
            transform.rotation = location.transform.rotation;
        }

        // OnMouseDown handles only the left button, so right and middle presses are polled here,
        // gated by the hover flag set in OnMouseEnter and OnMouseExit.
        if (Input.GetMouseButtonDown(1) && mouseOver)
        {
            OnRightClicked();
        }
        if (Input.GetMouseButtonDown(2) && mouseOver)
        {
            OnMiddleClicked();
        }

        // Animated art is a grid sheet read left to right, top to bottom. Without boomerang, take
        // 6 frames, 4 columns and 12 fps: that gives 2 rows and a 0.5 s loop. At time 1.3 s, 0.3 s
        // into the loop, the frame is floor(0.3 / 0.5 * 6) = 3, which is row 1 and column 3. That
        // makes the offset (0.75, 0.5) and the scale (0.25, 0.5).
        if (identity.animatedArtworkData != null)
        {
            MeshRenderer renderer = frontFace.GetComponent<MeshRenderer>();
            int totalFrames = identity.animatedArtworkData.frames;
            if (identity.animatedArtworkData.boomerang)
            {
                totalFrames = (totalFrames * 2) - 2; // cut off duplicate bookending frames
            }
            float framesPerSecond = identity.animatedArtworkData.framesPerSecond;
            int sheetColumns = identity.animatedArtworkData.columns;
            int sheetRows = Mathf.CeilToInt((float)identity.animatedArtworkData.frames / (float)sheetColumns);
            float totalDuration = (float)totalFrames / framesPerSecond;
            // Elapsed time is wrapped to the loop duration and scaled to a frame index from 0 to
            // totalFrames - 1.
            int currentFrame = (int)Mathf.Floor((Time.time - (Mathf.Floor(Time.time / totalDuration) * totalDuration)) / totalDuration * totalFrames);
            if (identity.animatedArtworkData.boomerang && currentFrame >= identity.animatedArtworkData.frames)
            {
                // this math is definitely not derived intuitively esp. considering how arbitrary the silly little parse-the-frame-out-of-a-grid loop is
                currentFrame = identity.animatedArtworkData.frames - ((currentFrame - identity.animatedArtworkData.frames) + 1);
            }
            int row = sheetRows - (currentFrame / sheetColumns) - 1; // invert because unity counts rows from bottom
            int col = currentFrame % sheetColumns;
            Debug.Log("Frame " + currentFrame + " at row " + row + " col " + col);

            // The offset and scale select a single grid cell of the texture.
            renderer.material.SetTextureOffset("_MainTex", new Vector2(1f / sheetColumns * col, 1f / sheetRows * row));
            renderer.material.SetTextureScale("_MainTex", new Vector2(1f / sheetColumns, 1f / sheetRows));
        }
    }

    /// <summary>
    /// The offset is reset to zero and the scale to 1 so the whole texture shows; for animated art,
    /// Update then narrows it to one cell every frame.
    /// </summary>
    public void Initialize(WeissCard weissCard)
    {
        identity = weissCard;
        MeshRenderer renderer = frontFace.GetComponent<MeshRenderer>();
        renderer.material.SetTexture("_MainTex", CardLibrary.GetImage(weissCard));
        renderer.material.SetTextureOffset("_MainTex", Vector2.zero);
        renderer.material.SetTextureScale("_MainTex", new Vector2(1, 1));
    }

    /// <summary>
    /// Does nothing but toggle moving when the card is already in the requested state. Otherwise
    /// the model turns about its local Y axis from 180 to 0 degrees (face up) or from 0 to 180,
    /// over 0.2 s.
    /// </summary>
    public IEnumerator Flip(bool faceUp)
    {
        moving = true;
        if (_faceUp != faceUp)
        {
            float startTime = Time.time;
            // Set before animating, so faceUp already reports the new side during the flip.
            _faceUp = faceUp;
            while (Time.time - startTime <= flipTime)
            {
                float animTime = (Time.time - startTime) / flipTime;

                if (faceUp)
                {
                    modelTransform.localRotation = Quaternion.Euler(modelTransform.localRotation.x,
                        180f * (1 - animTime),
                        modelTransform.localRotation.z);
                }
                else
                {
                    modelTransform.localRotation = Quaternion.Euler(modelTransform.localRotation.x,
                        180f * (animTime),
                        modelTransform.localRotation.z);
                }

                // The model lifts along a half circle while it turns: z is 0 at animTime 0 and 1,
                // and -0.5 at animTime 0.5, where sqrt(1 - 0) = 1.
                modelTransform.localPosition = new Vector3(0, 0, -1 / 2f * Mathf.Sqrt(1 - Mathf.Pow(2 * animTime - 1, 2)));

                yield return new WaitForEndOfFrame();
            }
            // The loop can end before animTime reaches 1, so the final angle and position are set
            // exactly here.
            if (faceUp)
            {
                modelTransform.localRotation = Quaternion.Euler(modelTransform.localRotation.x,
                        0f,
                        modelTransform.localRotation.z);
            }
            else
            {
                modelTransform.localRotation = Quaternion.Euler(modelTransform.localRotation.x,
                        180f,
                        modelTransform.localRotation.z);
            }
            modelTransform.localPosition = new Vector3(0, 0, 0);
        }
        moving = false;
    }

    /// <summary>
    /// The card travels in a straight line when fromHand is true; otherwise it arcs through a peak
    /// 0.1 above the higher endpoint. Going from y 0 to y 0.2 peaks at 0.3, and at animTime 0.25 y
    /// is lerp(0, 0.3, 0.5) = 0.15. The loop stops early if location becomes null.
    /// </summary>
    public IEnumerator Move(Vector3 targetPos, bool fromHand = false)
    {
        Vector3 originalPos = transform.position;
        Quaternion originalRotation = transform.rotation;
        float middleY = 0.1f + Mathf.Max(targetPos.y, originalPos.y);

        float startTime = Time.time;
        moving = true;
        while (Time.time - startTime <= moveTime && location != null)
        {
            float animTime = (Time.time - startTime) / moveTime;

            if (fromHand)
            {
                transform.position = Vector3.Lerp(originalPos, targetPos, animTime);
            }
            else
            {
                float yAnimTime;
                if (animTime <= 0.5f)
                {
                    yAnimTime = Mathf.Lerp(originalPos.y, middleY, animTime * 2);
                }
                else
                {
                    yAnimTime = Mathf.Lerp(middleY, targetPos.y, (animTime - 0.5f) * 2);
                }

                transform.position = new Vector3(Mathf.Lerp(originalPos.x, targetPos.x, animTime), yAnimTime, Mathf.Lerp(originalPos.z, targetPos.z, animTime));
            }
            
            transform.rotation = Quaternion.Lerp(originalRotation, location.transform.rotation, animTime);
            yield return new WaitForEndOfFrame();
        }

        // Snapped to the target because the last frame rarely lands on animTime 1; the rotation is
        // snapped only when a zone remains.
        transform.position = targetPos;

        if (location != null)
        {
            transform.rotation = location.transform.rotation;
        }
        moving = false;
    }

    /// <summary>
    /// A straight move taking half of moveTime, 0.1 s. The rotation is set up front and again at
    /// the end, so location must not be null here.
    /// </summary>
    public IEnumerator QuickMove(Vector3 targetPos)
    {
        moving = true;
        Vector3 originalPos = transform.position;
        float startTime = Time.time;
        transform.rotation = location.transform.rotation;

        while (Time.time - startTime <= (moveTime / 2))
        {
            float animTime = (Time.time - startTime) / (moveTime / 2);
            transform.position = Vector3.Lerp(originalPos, targetPos, animTime);

            yield return new WaitForEndOfFrame();
        }
        transform.position = targetPos;
        transform.rotation = location.transform.rotation;
        moving = false;
    }

    /// <summary>
    /// Maps a card position to a Z-axis rotation of 0, 90 or 180 degrees; any other value gives no
    /// rotation.
    /// </summary>
    static Quaternion RotationForPosition(CardPosition pos)
    {
        switch (pos)
        {
            case CardPosition.Stand: return Quaternion.Euler(0, 0, 0); // stand
            case CardPosition.Rest: return Quaternion.Euler(0, 0, 90); // rest
            case CardPosition.Reverse: return Quaternion.Euler(0, 0, 180); // reverse
        }
        return Quaternion.Euler(0, 0, 0);
    }

    public bool inBinder = true;
    public virtual void OnMouseExit()
    {
        mouseOver = false;
    }

    public bool IsClimax()
    {
        return identity.category == CardCategory.Climax;
    }

    public bool IsCharacter()
    {
        return identity.category == CardCategory.Character;
    }

    public bool IsEvent()
    {
        return identity.category == CardCategory.Event;
    }

    public CardColor GetColor()
    {
        return identity.color;
    }

    public int GetLevel()
    {
        return identity.level;
    }

    public int GetCost()
    {
        return identity.cost;
    }

    public int GetPower()
    {
        return identity.power;
    }
    public int GetSoul()
    {
        return identity.soul;
    }

    /// <summary>
    /// Compares the underlying cards through WeissCard.SameCard, not the two scene objects.
    /// </summary>
    public bool SameIdentity(DeckEditorCard other)
    {
        return identity.SameCard(other.identity);
    }

    public WeissCard GetIdentity() { return identity; }
    public string name { get { return identity.name; } }
    public string id { get { return identity.id; } }

    public int originalLevel { get { return identity.level; } }

    public int originalPower { get { return identity.power; } }

    public int backupValue { get { return identity.backupValue; } }
}
