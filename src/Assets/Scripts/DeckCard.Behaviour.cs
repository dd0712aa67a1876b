/*
 * Presents one networked card on the table, animates it, and keeps clients in step with the
 * server. Initialize binds the card data, textures and per-card effect copies. Update then redraws
 * the glow, stage stats and animated artwork every frame. The Flip, Move, AnimateShuffle,
 * QuickMove and ChangeBattlePosition coroutines each send a matching Rpc first when run on the
 * server, so clients play the same animation. The moving and rotating flags they set stop Update
 * from snapping the card's rotation mid-animation. SetLocation and UpdateStats mark cached stats
 * dirty, and the mouse handlers route clicks and previews through the local player or a server
 * command.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public partial class DeckCard : NetworkBehaviour {
    /// <summary>
    /// Duration in seconds of a flip; ChangeBattlePosition also runs for this long.
    /// </summary>
    public const float flipTime = 0.2f;
    public const float moveTime = 0.2f;
    public const float shuffleTime = 0.2f;

    [SerializeField]
    protected GameObject frontFace;
    [SerializeField]
    protected GameObject backFace;
    [SerializeField]
    protected GameObject[] soulIcons;
    [SerializeField]
    protected TextMeshPro powerText;
    [SerializeField]
    protected TextMeshPro soulText;
    [SerializeField]
    protected TextMeshPro levelText;
    [SerializeField]
    protected GameObject stageUI;
    [SerializeField]
    protected Transform modelTransform;
    [SerializeField]
    protected GameObject cardGlow;
    [SerializeField]
    protected Material selectableGlowMat;
    [SerializeField]
    protected Material selectedGlowMat;
    [SerializeField]
    protected Texture soulIcon;
    [SerializeField]
    protected Texture negativeSoulIcon;
    [SerializeField]
    protected GameObject attentionGrabbingParticles;
    [SerializeField]
    protected GameObject greatPerformanceParticles;
    [SerializeField]
    protected TextMeshPro specialText;

    [SerializeField]
    protected WeissCard identity;

    /// <summary>
    /// Path to an image file on disk; when set and present, Initialize uses it instead of the
    /// library image.
    /// </summary>
    public string localImageOverride = null;

    [SyncVar]
    public Player owner;

    /// <summary>
    /// Set only by Flip, before the flip animation starts, so faceUp already reports the new side
    /// while the card is still turning.
    /// </summary>
    [SerializeField]
    protected bool _faceUp = false;
    public bool faceUp {
        get {
            return _faceUp;
        }
    }
    [SyncVar]
    public bool onStage = false;
    [SyncVar]
    public bool playedThisTurn = false;
    [SyncVar]
    public CardPosition position; // position on stage (rest, stand, reverse)

    /// <summary>
    /// The setter toggles the glow at once; Update keeps re-applying it every frame anyway.
    /// </summary>
    private bool _selectable = false;
    public bool selectable {
        get {
            return _selectable;
        }

        set {
            cardGlow.SetActive(value);
            _selectable = value;
        }
    }
    public bool selected = false;
    [SyncVar]
    private CardZone _location = null; // current location
    public CardZone location {
        get {
            return Network_location;
        }
    }
    [SyncVar]
    private CardZone _realLocation = null; // legal location
    public CardZone realLocation {
        get {
            return Network_realLocation;
        }
    }
    public bool locationIsKnowable = false;
    public bool exactLocationIsKnowable = false;
    public bool locationIsKnowableToOpponent = false;
    public bool blindStocked = false;
    public bool dontStandDuringNextStandPhase = false;
    public CardZone previousPosition = null;

    [SyncVar]
    public bool online_visibleToOwner = true;
    [SyncVar]
    public bool online_visibleToOpponent = false;
    /// <summary>
    /// -1 until Start copies the printed level in; UpdateStats later refreshes it with the computed
    /// level.
    /// </summary>
    [SyncVar]
    public int storedLevel = -1;
    [SyncVar]
    public bool specialFaceDown = false;


    public string chosenTrait;
    public List<DeckCard> rememberedTargets;
    public bool isClientInitialized;
    /// <summary>
    /// Time of the last periodic rotation resync that Update runs on client-only instances.
    /// </summary>
    private float lastRotationCheckTime;

    /// <summary>
    /// moving and rotating are set while a coroutine animates the card, so Update neither overrides
    /// its rotation nor resyncs the model mid-animation.
    /// </summary>
    public bool moving = false;
    private bool rotating = false;

    [SyncVar]
    private int savedLevel;
    [SyncVar]
    private int savedCost;
    [SyncVar]
    private int savedPower;
    private string[] savedTraits;
    [SyncVar]
    public string savedPreviewText;
    private List<string> savedNames;
    private TriggerIcon[] savedTriggerIcons;

    public bool AI_FreeRest;
    public bool AI_PrioritiseReverse;
    public bool AI_Obsolete;
    public bool hasBeenUsed; // attacked or used an act this turn
    public bool hasBeenRested; // rested this turn

    private static int valueOfX;

    private static List<DeckCard> ItAntecedent = new List<DeckCard>();

    CardEffect[] savedContEffects;
    CardEffect[] savedEffects;

    private static bool currentlyUpdatingAppliedEffects;

    /// <summary>
    /// Resets synced stage state, seeds storedLevel from the printed level, hides glow and stage
    /// UI, then builds the initial preview text.
    /// </summary>
    private void Start() {
        NetworkonStage = false;
        NetworkstoredLevel = identity.level;

        cardGlow.SetActive(false);
        stageUI.SetActive(false);
        if (specialText) {
            specialText.SetText("");
        }
        UpdatePreviewText();
    }

    private void Update() {
        // While idle, the card is held to its zone's orientation every frame; moves handle
        // rotation themselves.
        if (!moving && location != null) {
            transform.rotation = location.transform.rotation;
        }

        if (cardGlow != null) {
            if (selectable) {
                cardGlow.SetActive(true);
                if (selected) {
                    cardGlow.GetComponent<MeshRenderer>().material = selectedGlowMat;
                } else {
                    cardGlow.GetComponent<MeshRenderer>().material = selectableGlowMat;
                }
            } else {
                cardGlow.SetActive(false);
            }
        }

        // Stage characters show power, soul and level; a character in hand shows only a changed
        // level; every other case hides the stage UI.
        if (onStage && IsCharacter()) {
            stageUI.SetActive(true);
            powerText.gameObject.SetActive(true);
            int soul = GetSoul();
            // A soul from 0 to 8 lights that many positive icons. For example, soul 3 enables
            // icons 0 to 2 and hides 3 to 7.
            if (soul >= 0 && soul <= 8) {
                for (int i = 0; i < 8; i++) {
                    if (soul > i) {
                        soulIcons[i].gameObject.SetActive(true);
                        soulIcons[i].GetComponent<MeshRenderer>().material.SetTexture("_MainTex", soulIcon);
                    } else {
                        soulIcons[i].gameObject.SetActive(false);
                    }
                }
            }

            // A negative soul lights |soul| icons with the negative texture; -2 shows two. Below
            // -8 all eight are shown and no count text appears.
            if (soul < 0) {
                for (int i = 0; i < 8; i++) {
                    if (-soul > i) {
                        soulIcons[i].gameObject.SetActive(true);
                        soulIcons[i].GetComponent<MeshRenderer>().material.SetTexture("_MainTex", negativeSoulIcon);
                    } else {
                        soulIcons[i].gameObject.SetActive(false);
                    }
                }
            }


            // Above 8 there are too few icons, so a single icon plus a count is shown; soul 11
            // displays one icon and "x11".
            if (soul > 8) {
                soulIcons[0].gameObject.SetActive(true);
                soulIcons[0].GetComponent<MeshRenderer>().material.SetTexture("_MainTex", soulIcon);
                for (int i = 1; i < 8; i++) {
                    soulIcons[i].gameObject.SetActive(false);
                }
                soulText.SetText("x" + soul.ToString());
                soulText.gameObject.SetActive(true);
            } else {
                soulText.SetText("");
            }
            powerText.SetText(GetPower().ToString() ?? "");
            int currentLevel = GetLevel();
            // Level text appears only when effects have changed the level from the printed value.
            if (currentLevel == identity.level) {
                levelText.gameObject.SetActive(false);
            } else {
                levelText.gameObject.SetActive(true);
                levelText.SetText(currentLevel.ToString() ?? "");
            }
        } else if (owner && location == owner.hand && IsCharacter()) {
            int currentLevel = GetLevel();
            if (currentLevel != identity.level) {
                stageUI.SetActive(true);
                powerText.gameObject.SetActive(false);
                soulText.SetText("");
                levelText.gameObject.SetActive(true);
                levelText.SetText(currentLevel.ToString() ?? "");
                for (int i = 0; i < 8; i++) {
                    soulIcons[i].gameObject.SetActive(false);
                }
            } else {
                stageUI.SetActive(false);
            }
        } else {
            stageUI.SetActive(false);
        }

        // On client-only instances, every two seconds the model rotation is rebuilt from the
        // synced position and faceUp, unless an animation is in progress.
        if (Time.time - lastRotationCheckTime > 2 && isClientOnly) { //every 2 seconds update rotation
            lastRotationCheckTime = Time.time;
            if (!moving && !rotating) {
                modelTransform.localRotation = RotationForPosition(position, faceUp);
            }
        }

        // Play animated artwork if appropriate
        if (identity.animatedArtworkData != null) {
            MeshRenderer frontFaceRenderer = frontFace.GetComponent<MeshRenderer>();
            int frames = identity.animatedArtworkData.frames;
            // Boomerang artwork plays forward and then back, so the cycle length becomes
            // 2*frames-2; indices at or past frames are folded back by frames - (index - frames +
            // 1).
            if (identity.animatedArtworkData.boomerang) {
                frames = 2 * frames - 2;
            }
            float fps = identity.animatedArtworkData.framesPerSecond;
            int columns = identity.animatedArtworkData.columns;
            // Rows come from the real frame count and not the boomerang length; 5 frames in 2
            // columns need 3 rows.
            int rows = (int)Mathf.Ceil((float)identity.animatedArtworkData.frames / columns);
            float duration = frames / fps;

            // Time.time modulo the cycle duration, giving the position inside the current loop.
            float frameTime = Time.time - Mathf.Floor(Time.time / duration) * duration;

            int currentFrame = (int)Mathf.Floor((frameTime / duration) * frames);
            if (identity.animatedArtworkData.boomerang && currentFrame >= identity.animatedArtworkData.frames) {
                currentFrame = identity.animatedArtworkData.frames - (currentFrame - identity.animatedArtworkData.frames + 1);
            }
            // Texture V runs upward, so row 0 of the sheet is the bottom band. With 2 columns and
            // 2 rows, frame 0 maps to offset (0, 0.5) and frame 3 to (0.5, 0); the scale is always
            // one cell.
            int row = rows - (currentFrame / columns) - 1;
            int col = currentFrame % columns;

            frontFaceRenderer.material.SetTextureOffset("_MainTex", new Vector2(1.0f / columns * col, 1.0f / rows * row));
            frontFaceRenderer.material.SetTextureScale("_MainTex", new Vector2(1.0f / columns, 1.0f / rows));
        }
    }

    /// <summary>
    /// Must run before the card is shown. It sets identity, front and back textures, owner and this
    /// card's own copy of the effect list.
    /// </summary>
    public void Initialize(WeissCard weissCard, Player owner) {
        identity = weissCard;

        Texture image = null;

        if (localImageOverride != null) {
            if (System.IO.File.Exists(localImageOverride)) {
                var data = System.IO.File.ReadAllBytes(localImageOverride);
                if (data != null) {
                    // The 2x2 size is only a placeholder; LoadImage replaces the size and pixels
                    // with the decoded file.
                    image = new Texture2D(2, 2);
                    ImageConversion.LoadImage((Texture2D)image, data);
                }
            }
        }

        if(image == null) {
            image = CardLibrary.GetImage(weissCard);
        }

        MeshRenderer frontFaceRenderer = frontFace.GetComponent<MeshRenderer>();

        if(MainMenuSingleton.instance.useUnlitShaders) {
            frontFaceRenderer.material = MainMenuSingleton.instance.unlitShaderMaterial;
        }
        frontFaceRenderer.material.SetTexture("_MainTex", image);
        frontFaceRenderer.material.SetTextureOffset("_MainTex", Vector2.zero);
        frontFaceRenderer.material.SetTextureScale("_MainTex", new Vector2(1, 1));

        Networkowner = owner;
        writtenEffects.Clear();
        // Each effect is cloned, so state held by one card's effects does not leak into the shared
        // WeissCard definition or other copies.
        foreach (CardEffect effect in identity.cardEffectList) {
            writtenEffects.Add(effect.Clone());
        }
        if (owner.cardSleeveTexture != null) {
            ApplyBackTexture(owner.cardSleeveTexture);
        }

        if (isClient) {
            isClientInitialized = true;
        }
    }

    public void ApplyBackTexture(Texture2D image) {
        MeshRenderer backFaceRenderer = backFace.GetComponent<MeshRenderer>();

        backFaceRenderer.material.SetTexture("_MainTex", image);
        backFaceRenderer.material.SetTextureOffset("_MainTex", Vector2.zero);
        backFaceRenderer.material.SetTextureScale("_MainTex", new Vector2(1, 1));
    }

    /// <summary>
    /// Turns the model about its local Y axis: 180 degrees is face down and 0 is face up. Nothing
    /// animates when the card is already on the requested side, but the server still refreshes
    /// visibility.
    /// </summary>
    public IEnumerator Flip(bool setFaceUp = false) {
        if (isServer) {
            Rpc_Flip(setFaceUp);
        }
        rotating = true;
        if (_faceUp != setFaceUp) {
            float startTime = Time.time;
            _faceUp = setFaceUp;
            while (Time.time - startTime <= flipTime) {
                float lerpT = (Time.time - startTime) / flipTime;
                if (setFaceUp) {
                    modelTransform.localRotation = Quaternion.Euler(modelTransform.localEulerAngles.x, 180 * (1 - lerpT), modelTransform.localEulerAngles.z);
                } else {
                    modelTransform.localRotation = Quaternion.Euler(modelTransform.localEulerAngles.x, 180 * lerpT, modelTransform.localEulerAngles.z);
                }
                // Lifts the card along a half circle toward the viewer: z is 0 at the start and
                // end and -0.5 at the midpoint (lerpT 0.5).
                modelTransform.localPosition = new Vector3(0, 0, -0.5f * Mathf.Sqrt(1 - Mathf.Pow(2 * lerpT - 1, 2)));
                yield return new WaitForEndOfFrame();
            }
            // Snaps to the exact end angle, since the last frame of the loop stops short of lerpT
            // 1.
            if (setFaceUp) {
                modelTransform.localRotation = Quaternion.Euler(modelTransform.localEulerAngles.x, 0, modelTransform.localEulerAngles.z);
            } else {
                modelTransform.localRotation = Quaternion.Euler(modelTransform.localEulerAngles.x, 180, modelTransform.localEulerAngles.z);
            }
            modelTransform.localPosition = new Vector3(0, 0, 0);
        }
        rotating = false;
        if (isServer) {
            UpdateOnlineVisibility();
        }
    }

    /// <summary>
    /// Moves in an arc that peaks 0.1 above the higher endpoint, unless dontLift is set. Rotation
    /// is blended toward the current zone's rotation.
    /// </summary>
    public IEnumerator Move(Vector3 targetPos, bool dontLift = false) {
        if (isServer) {
            Rpc_Move(targetPos, dontLift);
        }

        Vector3 originalPos = transform.position;
        Quaternion originalRotation = transform.rotation;
        // For example, moving from y 0 to y 0.2 rises to 0.3 by the midpoint, then descends to
        // 0.2.
        float middleY = 0.1f + Mathf.Max(targetPos.y, originalPos.y);
        float startTime = Time.time;
        moving = true;
        float moveDur = moveTime;
        // The loop ends early if the card loses its location, since the rotation target would be
        // gone; the position is still snapped to the target.
        while (Time.time - startTime <= moveDur && location != null) {
            float lerpT = (Time.time - startTime) / moveDur;
            if (dontLift) {
                transform.position = Vector3.Lerp(originalPos, targetPos, lerpT);
            } else {
                float yCoord;
                if (lerpT <= 0.5f) {
                    yCoord = Mathf.Lerp(originalPos.y, middleY, lerpT * 2);
                } else {
                    yCoord = Mathf.Lerp(middleY, targetPos.y, (lerpT - 0.5f) * 2);
                }
                transform.position = new Vector3(Mathf.Lerp(originalPos.x, targetPos.x, lerpT), yCoord, Mathf.Lerp(originalPos.z, targetPos.z, lerpT));
            }
            transform.rotation = Quaternion.Lerp(originalRotation, location.transform.rotation, lerpT);
            yield return new WaitForEndOfFrame();
        }
        transform.position = targetPos;
        if (location != null) {
            transform.rotation = location.transform.rotation;
        }
        moving = false;
        if (isServer) {
            UpdateOnlineVisibility();
        }
    }

    /// <summary>
    /// Slides straight to targetPos with a random sideways swerve. Unlike Move, it does not refresh
    /// online visibility afterward.
    /// </summary>
    public IEnumerator AnimateShuffle(Vector3 targetPos) {
        if (isServer) {
            Rpc_AnimateShuffle(targetPos);
        }
        moving = true;
        Vector3 originalPos = transform.position;
        // The swerve size is within [-0.3, 0.3] along X, and it peaks at a random time between 20%
        // and 80% of the animation.
        float offset = (Random.value - 0.5f) * 0.6f;
        float middleT = 0.2f + Random.value * 0.6f;
        float startTime = Time.time;
        while (Time.time - startTime <= shuffleTime) {
            float lerpT = (Time.time - startTime) / shuffleTime;
            // The swerve fades linearly to zero within 0.2 of middleT. With middleT 0.5, it is
            // full at lerpT 0.5 and gone by 0.3 and 0.7.
            float offsetRate = Mathf.Max(0, 1 - Mathf.Abs(lerpT - middleT) / shuffleTime);
            transform.position = (Vector3.Lerp(originalPos, targetPos, lerpT)) + (Vector3.left * offset * offsetRate);
            yield return new WaitForEndOfFrame();
        }
        transform.position = targetPos;
        moving = false;
    }

    /// <summary>
    /// A fixed 0.1-second straight slide with no lift. Rotation snaps to the zone at both ends
    /// instead of blending.
    /// </summary>
    public IEnumerator QuickMove(Vector3 targetPos) {
        if (isServer) {
            Rpc_QuickMove(targetPos);
        }
        moving = true;
        Vector3 originalPos = transform.position;
        float startTime = Time.time;
        if (location != null) {
            transform.rotation = location.transform.rotation;
        }

        while (Time.time - startTime <= 0.1f) {
            float lerpT = (Time.time - startTime) / 0.1f;
            transform.position = Vector3.Lerp(originalPos, targetPos, lerpT);
            yield return new WaitForEndOfFrame();
        }
        transform.position = targetPos;
        if (location != null) {
            transform.rotation = location.transform.rotation;
        }
        moving = false;
    }

    /// <summary>
    /// Rotates the model between stand, rest and reverse. When the card is on stage and both
    /// players exist, it then fires the matching automatic triggers for this card, its owner and
    /// the opponent.
    /// </summary>
    public IEnumerator ChangeBattlePosition(CardPosition pos) {
        rotating = true;

        if (isServer) {
            Rpc_ChangeBattlePosition(pos);
        }
        if (position != pos) {
            CardPosition oldPos = position;
            // The synced position is written before animating, so Update's resync and any reader
            // already see the new state.
            Networkposition = pos;
            float startTime = Time.time;
            while (Time.time - startTime <= flipTime) {
                // The divisor is half of flipTime, so lerpT reaches 1 halfway through;
                // Quaternion.Lerp clamps it, and the turn finishes in 0.1 s and then holds.
                float lerpT = (Time.time - startTime) / (flipTime * 0.5f);
                modelTransform.localRotation = Quaternion.Lerp(RotationForPosition(oldPos, faceUp), RotationForPosition(pos, faceUp), lerpT);
                yield return new WaitForEndOfFrame();
            }
            modelTransform.localRotation = RotationForPosition(pos, faceUp);

            // do automatic triggers
            if (onStage && owner != null && owner.opponent != null) {
                // Transition-specific triggers fire before the general OnRested and OnStand
                // checks, so effects see events in that order.
                if (pos == CardPosition.Rest && oldPos == CardPosition.Stand) {
                    owner.opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentsCharacterRests, this);
                    owner.CheckTimingForAll(AutoEffectLabel.OnOtherRest, this);
                }
                if (pos == CardPosition.Rest && oldPos == CardPosition.Reverse) {
                    owner.opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentReversedCardRested, this);
                    owner.CheckTimingForAll(AutoEffectLabel.OnOtherReversedCardRested, this);
                }

                if (pos == CardPosition.Rest) {
                    CheckForAutoEffects(AutoEffectLabel.OnRested);
                    if (oldPos == CardPosition.Stand) {
                        CheckForAutoEffects(AutoEffectLabel.OnRestedFromStanding);
                    }
                    if (oldPos == CardPosition.Reverse) {
                        CheckForAutoEffects(AutoEffectLabel.OnRestedFromReversed);
                    }
                }

                if (pos == CardPosition.Stand) {
                    CheckForAutoEffects(AutoEffectLabel.OnStand);
                    owner.CheckTimingForAll(AutoEffectLabel.OnOtherStand, this);
                    owner.opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentStand, this);
                }

            }
        }
        rotating = false;
        if (isServer) {
            // Runs on the server even when the position did not change.
            Networkowner.UpdateStageStats();
        }
    }

    /// <summary>
    /// Face-down adds -180 degrees about Y; rest turns -90 and reverse -180 about Z. Any other
    /// value is treated as stand.
    /// </summary>
    Quaternion RotationForPosition(CardPosition pos, bool isFaceUp) {
        switch (pos) {
            case CardPosition.Stand:
                return Quaternion.Euler(0, isFaceUp ? 0 : -180, 0);
            case CardPosition.Rest:
                return Quaternion.Euler(0, isFaceUp ? 0 : -180, -90);
            case CardPosition.Reverse:
                return Quaternion.Euler(0, isFaceUp ? 0 : -180, -180);
        }
        return Quaternion.Euler(0, isFaceUp ? 0 : -180, 0);
    }

    public void SetSparkles(bool state) {//boolean to determine activation of sparkly particles
        attentionGrabbingParticles.SetActive(state);
        if (isServer) {
            Rpc_SetSparkles(state);
        }
    }

    /// <summary>
    /// Updates the displayed zone. It keeps realLocation unchanged while the card sits in the
    /// owner's scry area, so rules still see the legal zone.
    /// </summary>
    public void SetLocation(CardZone newLocation) {
        _location = newLocation;
        // Stats depend on the zone, so they are marked stale before the preview text is rebuilt.
        DirtyStats();
        if(owner == null || newLocation != owner.scryArea) {
           _realLocation = newLocation;
        }
        UpdatePreviewText();
    }

    /// <summary>
    /// Marks every cached stat, including effect lists, colour, traits, names and trigger icons, as
    /// stale so it will be computed again.
    /// </summary>
    public void DirtyStats() {
        dirtySoul = true;
        dirtyLevel = true;
        dirtyPower = true;
        dirtyEffectList = true;
        dirtyColor = true;
        dirtyCost = true;
        dirtyTraits = true;
        dirtyNames = true;
        dirtyTriggerIcon = true;
        dirtyContEffects = true;
    }

    /// <summary>
    /// Also dirties all stats. A specially face-down card skips everything else, including the
    /// storedLevel refresh.
    /// </summary>
    public void UpdateStats() {
        DirtyStats();

        if(specialFaceDown) {
            return;
        }
        UpdatePreviewText();
        if (onStage) {
            specialText.SetText("");
            if(HasAppliedEffect(AppliedEffectType.GreatPerformance)) {
                specialText.SetText("Great Performance");
                // Great Performance particles show only while the owner is defending during the
                // Attack phase. Online games drive them through an Rpc, and local games toggle the
                // object directly.
                if (owner.game.gameMode == GameManager.GameMode.Online) {
                    if (owner.game.defendingPlayer == owner && owner.game.phase == Phase.Attack) {
                        Rpc_SetGreatPerformanceParticles(true);
                    } else {
                        Rpc_SetGreatPerformanceParticles(false);
                    }
                } else {
                    if (owner.game.defendingPlayer == owner && owner.game.phase == Phase.Attack) {
                        greatPerformanceParticles.SetActive(true);
                    } else {
                        greatPerformanceParticles.SetActive(false);
                    }
                }
            } else {
                if (owner.game.gameMode == GameManager.GameMode.Online) {
                    Rpc_SetGreatPerformanceParticles(false);
                } else {
                    greatPerformanceParticles.SetActive(false);
                }
            }
            if(isServer) {
                Rpc_SetSpecialText(specialText.text);
            }
        }
        storedLevel = GetLevel();
    }

    /// <summary>
    /// Ignored while clicks are locked or a search or quick view is open. Online clients send a
    /// server command; otherwise the local player handles the click directly.
    /// </summary>
    public virtual void OnMouseDown() {
        if (owner) {
            if (!owner.game.localPlayer.clicksLocked) {
                if (owner.game.gameMode == GameManager.GameMode.Online && isClient) {
                    if (!owner.game.localPlayer.searchOpen && !owner.game.localPlayer.ui.quickViewOpen) {
                        owner.game.localPlayer.myNetworkPlayer.Cmd_CardClicked(this);
                    }
                } else {
                    if (!owner.game.localPlayer.searchOpen && !owner.game.localPlayer.ui.quickViewOpen) {
                        owner.game.localPlayer.CardClicked(this);
                    }
                }
            }
        }
    }

    public virtual void OnMouseEnter() {
        // Holding Space, or hovering a card in its owner's hand, skips the early return for open
        // quick view or search.
        if(!Input.GetKey(KeyCode.Space) && owner && location != owner.hand) {
            if(owner.ui) {
                if(owner.ui.quickViewOpen) {
                    return;
                }
            }
            if(owner.game) {
                if(owner.game.localPlayer) {
                    if(owner.game.localPlayer.ui.quickViewOpen || owner.game.localPlayer.searchOpen) {
                        return;
                    }
                }
            }
        }
        // In online play, the preview follows the synced visibility flag for whoever the local
        // player is relative to the owner. Offline, it needs a face-up card in a zone, no open
        // search, and either local ownership or a zone not hidden from the opponent.
        if (owner && owner.game.gameMode == GameManager.GameMode.Online) {
            if (owner == owner.game.localPlayer) {
                if (online_visibleToOwner) {
                    owner.myNetworkPlayer.ui.PreviewCardInGame(this);
                }
            } else {
                if (online_visibleToOpponent) {
                    owner.game.localPlayer.myNetworkPlayer.ui.PreviewCardInGame(this);
                }
            }
        } else {
            if (faceUp && location != null && owner != null) {
                if(!owner.game.localPlayer.searchOpen) {
                    if (owner.game.localPlayer == owner || location.hiddenFromOpponent == false) {
                        owner.game.localPlayer.ui.PreviewCardInGame(this);
                    }
                }
            }
        }
    }

    public virtual void OnMouseExit() {
    }

    /// <summary>
    /// A specially face-down card counts as no category, so this returns false, as do IsCharacter
    /// and IsEvent.
    /// </summary>
    public bool IsClimax() {
        if(specialFaceDown) {
            return false;
        }
        return identity.category == CardCategory.Climax;
    }

    public bool IsCharacter() {
        if (specialFaceDown) {
            return false;
        }
        return identity.category == CardCategory.Character;
    }

    public bool IsEvent() {
        if (specialFaceDown) {
            return false;
        }
        return identity.category == CardCategory.Event;
    }
}
