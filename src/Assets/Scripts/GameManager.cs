/*
 * Runs one match of a turn-based card game. Start launches BeginGame (directly, or after
 * StartMultiplayerGame's ready flag), which seats and deals both players and then starts FullTurn;
 * FullTurn runs each phase in order and then starts itself again. Card effects and penalties are
 * added to a shared pool through QueueAction, and CheckQueue resolves them by priority between
 * steps. While an action resolves, currentStackResolutionDepth holds its depth so that actions
 * queued during it get one level deeper. DeclareWinner ends play and leads to Rematch or
 * ReturnToMainMenu; most methods split on gameMode between networked calls and local UI.
 */
using Mirror;
using Mirror.Discovery;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Keeps the whole match state. turnPlayer and defendingPlayer trade places each turn, while
/// localPlayer stays fixed.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Start launches a game only for Computer and Online, so Hotseat starts nothing from Start.
    /// </summary>
    public GameMode gameMode = GameMode.Computer;
    /// <summary>
    /// When set, BeginGame always swaps the two seats, so the player first placed in
    /// defendingPlayer moves first.
    /// </summary>
    public bool debug_ForceClientToGoFirst;
    /// <summary>
    /// Swapped with defendingPlayer at the end of every turn unless the turn player has extra turns
    /// left.
    /// </summary>
    public Player turnPlayer;
    public Player defendingPlayer;
    public Phase phase;
    public CombatStep combatStep;
    /// <summary>
    /// True for the whole of a CheckQueue run, even while the pool is briefly empty in the middle
    /// of resolution.
    /// </summary>
    public bool resolvingQueue = false;
    public bool gameEnded;

    public Player localPlayer;

    /// <summary>
    /// CheckQueue clears this before ChooseEffectToResolveFirst runs and reads it back afterwards
    /// as the chosen Slow action.
    /// </summary>
    public QueuedAction selectedAction = null;

    public bool readyToStartMultiplayer = false;

    /// <summary>
    /// Set elsewhere to make FullTurn skip the Climax, Attack and Encore phases; FullTurn clears it
    /// before the End phase.
    /// </summary>
    public bool skippingToEndPhase;
    public bool skipToEndOfBattle;

    /// <summary>
    /// True only when nothing is pending and CheckQueue is not running, because the pool can be
    /// empty while a resolution is still under way.
    /// </summary>
    public bool QueueIsEmpty()
    {
        return (actionPool.Count == 0 && !resolvingQueue);
    }

    public Fading3DText fadingTextPrefab;

    /// <summary>
    /// Pending actions in the order they were added. Priority is worked out inside CheckQueue, not
    /// stored here.
    /// </summary>
    private List<QueuedAction> actionPool = new List<QueuedAction>();

    /// <summary>
    /// Runs before Start, so the card library is ready before any draw.
    /// </summary>
    private void Awake()
    {
        CardLibrary.Setup();

        // Fixes the local seat as whichever player starts in turnPlayer, before BeginGame may swap
        // the seats.
        localPlayer = turnPlayer;
    }

    // Start is called before the first frame update
    void Start()
    {
        if (gameMode == GameMode.Computer)
        {
            // In Computer mode the seat that starts in defendingPlayer is always the AI, whoever
            // ends up moving first.
            defendingPlayer.isAI = true;

            StartCoroutine(BeginGame());       
        }

        if (gameMode == GameMode.Online)
        {
            StartCoroutine(StartMultiplayerGame());
        }
    }

    void Update()
    {

    }

    /// <summary>
    /// Sets up the match and hands over to FullTurn.
    /// </summary>
    IEnumerator BeginGame()
    {
        // Set before the coin flip, so the player-2 flag stays with the object that began as the
        // defender.
        defendingPlayer.NetworkisPlayer2 = true;

        //Randomly decide who goes first
        if (UnityEngine.Random.value > 0.5f || debug_ForceClientToGoFirst)
        {
            Player plr = defendingPlayer;
            defendingPlayer = turnPlayer;
            turnPlayer = plr;
        }

        SetPhaseTexts("");

        firstTurn = true;

        resolvingQueue = false;
        skippingToEndPhase = false;

        gameEnded = false;

        yield return new WaitForSeconds(1);

        if (gameMode == GameMode.Online)
        {
            turnPlayer.myNetworkPlayer.Target_DisplayBigText("Going First", 2f);
            defendingPlayer.myNetworkPlayer.Target_DisplayBigText("Going Second", 2f);

        }
        else
        {
            if (turnPlayer.ui)
            {
                turnPlayer.ui.DisplayBigText("Going First", 2f);
            }

            if (defendingPlayer.ui)
            {
                defendingPlayer.ui.DisplayBigText("Going Second", 2f);
            }
        }

        yield return new WaitForSeconds(1);


        //Draw five cards
        for (int i = 0; i < 5; i++)
        {
            StartCoroutine(defendingPlayer.DrawCard());
            yield return StartCoroutine(turnPlayer.DrawCard());
        }  

        print("cringe 1");

        // Computer mode runs the discard steps one after the other. The online branch runs both at
        // once and waits until neither player's running flag is set.
        if (gameMode == GameMode.Computer)
        {
            yield return StartCoroutine(turnPlayer.FirstTurnDiscardStep());
            yield return StartCoroutine(defendingPlayer.FirstTurnDiscardStep());
        }
        
        else
        {
            StartCoroutine(turnPlayer.FirstTurnDiscardStep());
            StartCoroutine(defendingPlayer.FirstTurnDiscardStep());

            print("cringe 2");

            yield return new WaitForEndOfFrame();
            yield return new WaitUntil(() => !turnPlayer.FTDSRoutineRunning && !defendingPlayer.FTDSRoutineRunning);

            print("cringe 3");
        }

        // Started rather than yielded, so BeginGame ends here and the turn loop goes on by itself.
        StartCoroutine(FullTurn());
    }

    /// <summary>
    /// Polls once per frame until readyToStartMultiplayer is set from outside, then waits one more
    /// frame before starting.
    /// </summary>
    public IEnumerator StartMultiplayerGame()
    {
        while (readyToStartMultiplayer == false)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForEndOfFrame();

        StartCoroutine(BeginGame());
    }

    /// <summary>
    /// Runs one full turn and then starts the next one. The phase order is Stand, Draw, Clock,
    /// Main, Climax, Attack, Encore, End.
    /// </summary>
    IEnumerator FullTurn()
    {
        localPlayer.playSoundAtPointHandler(12);

        phase = Phase.Stand;
        yield return StartCoroutine(turnPlayer.StandPhase());

        phase = Phase.Draw;
        SetPhaseTexts("Draw Phase");
        yield return StartCoroutine(DrawPhase());

        // The AI is told its turn has begun only after its draw, so it plans with the drawn card
        // in hand.
        if (turnPlayer.isAI)
        {
            turnPlayer.ai.OnTurnStart();
        }

        phase = Phase.Clock;
        SetPhaseTexts("Clock Phase");
        yield return StartCoroutine(ClockPhase());

        phase = Phase.Main;
        SetPhaseTexts("Main Phase");
        yield return StartCoroutine(MainPhase());

        // Each of the three skippable phases checks the flag again, so a skip asked for during
        // Climax also drops Attack and Encore.
        if (!skippingToEndPhase)
        {
            phase = Phase.Climax;
            SetPhaseTexts("Climax Phase");
            yield return StartCoroutine(ClimaxPhase());
        }

        if (!skippingToEndPhase)
        {
            phase = Phase.Attack;
            SetPhaseTexts("Attack Phase");
            yield return StartCoroutine(AttackPhase());
        }

        if (!skippingToEndPhase)
        {
            phase = Phase.Encore;
            SetPhaseTexts("Encore Step");
            yield return StartCoroutine(EncorePhase());
        }

        skippingToEndPhase = false;

        phase = Phase.End;
        SetPhaseTexts("End Phase");

        // End-of-turn triggers for both players are queued together and resolved by the CheckQueue
        // that follows, before the End phase itself runs.
        turnPlayer.CheckTimingForAll(AutoEffectLabel.EndOfTurn);
        turnPlayer.CheckTimingForAll(AutoEffectLabel.EndOfMyTurn);

        defendingPlayer.CheckTimingForAll(AutoEffectLabel.EndOfTurn);
        defendingPlayer.CheckTimingForAll(AutoEffectLabel.EndOfOpponentsTurn);

        yield return StartCoroutine(CheckQueue());

        yield return StartCoroutine(EndPhase());

        yield return StartCoroutine(CheckQueue());

        firstTurn = false;

        // An extra turn is used up by leaving the seats as they are. For example, with extraTurns
        // at 1 the same player goes again and the count drops to 0.
        if (turnPlayer.extraTurns > 0)
        {
            turnPlayer.extraTurns--;
        }
        else
        {
            Player plr = defendingPlayer;
            defendingPlayer = turnPlayer;
            turnPlayer = plr;
        }

        yield return new WaitForSeconds(0.5f);

        //Do a new turn
        StartCoroutine(FullTurn());
    }

    /// <summary>
    /// True until the first FullTurn finishes; BeginGame sets it back to true for a new match.
    /// </summary>
    public bool firstTurn = true;

    /// <summary>
    /// Clears both players' no-damage-from-auto flags, queues start-of-draw triggers, and resolves
    /// them before the card is drawn. A second CheckQueue then handles anything the draw itself
    /// queued.
    /// </summary>
    IEnumerator DrawPhase()
    {
        turnPlayer.takeNoDamageFromAutoThisPhase = false;
        turnPlayer.opponent.takeNoDamageFromAutoThisPhase = false;

        turnPlayer.CheckTimingForAll(AutoEffectLabel.StartDrawPhase);
        defendingPlayer.CheckTimingForAll(AutoEffectLabel.StartOpponentDrawPhase);

        yield return StartCoroutine(CheckQueue());

        yield return StartCoroutine(turnPlayer.DrawCard());

        yield return StartCoroutine(CheckQueue());
    }

    IEnumerator ClockPhase()
    {
        yield return StartCoroutine(turnPlayer.ClockPhase());

        yield return StartCoroutine(CheckQueue());
    }

    /// <summary>
    /// Has no CheckQueue of its own. ClimaxPhase resolves whatever Main queued before anything
    /// else.
    /// </summary>
    IEnumerator MainPhase()
    {
        yield return StartCoroutine(turnPlayer.MainPhase());
    }

    IEnumerator ClimaxPhase()
    {
        yield return StartCoroutine(CheckQueue());

        yield return StartCoroutine(turnPlayer.ClimaxPhase());

        yield return StartCoroutine(CheckQueue());
    }

    IEnumerator AttackPhase()
    {
        yield return StartCoroutine(CheckQueue());

        yield return StartCoroutine(turnPlayer.AttackPhase());
        
    }

    /// <summary>
    /// Both players' encore steps run, the turn player's first. The defender is also sent
    /// StartEncorePhase, but only the turn player gets StartMyEncorePhase.
    /// </summary>
    IEnumerator EncorePhase()
    {
        turnPlayer.takeNoDamageFromAutoThisPhase = false;
        turnPlayer.opponent.takeNoDamageFromAutoThisPhase = false;

        turnPlayer.CheckTimingForAll(AutoEffectLabel.StartEncorePhase);
        turnPlayer.CheckTimingForAll(AutoEffectLabel.StartMyEncorePhase);

        defendingPlayer.CheckTimingForAll(AutoEffectLabel.StartEncorePhase);

        yield return StartCoroutine(CheckQueue());

        yield return StartCoroutine(turnPlayer.EncorePhase());
        yield return StartCoroutine(defendingPlayer.EncorePhase());

        yield return StartCoroutine(CheckQueue());
        
    }

    /// <summary>
    /// The player's end step is resolved first. Then both players' end-phase hooks run, and
    /// anything they queued is resolved.
    /// </summary>
    IEnumerator EndPhase()
    {
        turnPlayer.takeNoDamageFromAutoThisPhase = false;
        turnPlayer.opponent.takeNoDamageFromAutoThisPhase = false;

        yield return StartCoroutine(turnPlayer.EndPhase());

        yield return StartCoroutine(CheckQueue());

        turnPlayer.OnEndPhase();

        defendingPlayer.OnOpponentsEndPhase();

        yield return StartCoroutine(CheckQueue());
    }

    /// <summary>
    /// Resolves the pool until it is empty or the game has ended. Each pass first clears out
    /// penalties and card effects that have used up their limit, then resolves the highest-priority
    /// group. Priority is Instant +8, turn player +4, Quick +2, anything not Slow +1. For example,
    /// a turn player's Instant scores 13, a turn player's Normal 5, a turn player's Slow 4, an
    /// opponent's Quick 3 and an opponent's Normal 1.
    /// </summary>
    public IEnumerator CheckQueue()
    {
        resolvingQueue = true;

        turnPlayer.UpdateStageStats();

        // Only the turn player's stage is checked. Any character there at zero power or less is
        // sent to the waiting room before actions resolve, and again after each pass.
        foreach (DeckCard card in turnPlayer.GetCardsInLocation(GameLocation.AnyStage))
        {
            if (card.GetPower() <= 0)
            {
                yield return StartCoroutine(card.Networkowner.SendCharacterFromStageToWaitingRoom(card, false));
                yield return new WaitForEndOfFrame();
            }
        }

        while (actionPool.Count > 0 && !gameEnded)
        {
            // Walks a snapshot so actions can be taken out of actionPool during the loop.
            QueuedAction[] copyOfActions = actionPool.ToArray();

            foreach (QueuedAction action in copyOfActions)
            {
                // Penalties skip the priority ordering and resolve at once, in pool order.
                if (action.type == ActionType.Penalty)
                {
                    yield return StartCoroutine(ResolveQueueAction(action));

                    actionPool.Remove(action);

                    yield return new WaitForEndOfFrame();
                }

                // Counts this effect's UsesPerTurnCounter entries on its card. Once the count
                // reaches activationLimit the action is dropped without resolving; for example,
                // with a limit of 1, one existing counter removes it.
                if (action.type == ActionType.CardEffect && action.autoEffect.activationLimit > 0)
                {
                    int currentTimesActivated = 0;

                    foreach (AppliedEffect aEff in action.card.appliedEffects)
                    {
                        if (aEff.effectType == AppliedEffectType.UsesPerTurnCounter && aEff.givenEffect == action.autoEffect)
                        {
                            currentTimesActivated++;
                        }
                    }

                    if (currentTimesActivated >= action.autoEffect.activationLimit)
                    {
                        actionPool.Remove(action);
                    }
                }
            }

            if (actionPool.Count == 0) break;

            //Order by speed
            var orderedBySpeed = actionPool.GroupBy(x => (x.effectSpeed == EffectSpeedType.Instant ? 8 : 0) + (x.player == turnPlayer ? 4 : 0) + (x.effectSpeed == EffectSpeedType.Quick ? 2 : 0) + ((x.effectSpeed == EffectSpeedType.Slow) ? 0 : 1)).OrderByDescending(g => g.Key);

            var highestSpeed = orderedBySpeed.First();

            // A non-Slow top group resolves entirely, in pool order, with no player choice.
            if (highestSpeed.First().effectSpeed != EffectSpeedType.Slow)
            {
                foreach (QueuedAction action in highestSpeed)
                {   
                    // Set before each resolution so that actions queued during it get this depth
                    // plus one.
                    currentStackResolutionDepth = action.stackDepth;

                    yield return StartCoroutine(ResolveQueueAction(action));

                    actionPool.Remove(action);

                    yield return new WaitForEndOfFrame();
                }
            }

            else if (highestSpeed.Count() == 1)
            {   
                currentStackResolutionDepth = highestSpeed.First().stackDepth;

                yield return StartCoroutine(ResolveQueueAction(highestSpeed.First()));

                actionPool.Remove(highestSpeed.First());

                yield return new WaitForEndOfFrame();
            }

            else
            {
                // Only the chosen action resolves in this pass. The rest are regrouped on the next
                // pass, together with anything queued in the meantime.
                selectedAction = null;

                List<QueuedAction> queuedActions = new List<QueuedAction>(highestSpeed);
                yield return StartCoroutine(queuedActions[0].card.Networkowner.ChooseEffectToResolveFirst(queuedActions));

                currentStackResolutionDepth = selectedAction.stackDepth;

                yield return StartCoroutine(ResolveQueueAction(selectedAction));

                actionPool.Remove(selectedAction);

                yield return new WaitForEndOfFrame();
            }

            turnPlayer.UpdateStageStats();

            foreach (DeckCard card in turnPlayer.GetCardsInLocation(GameLocation.AnyStage))
            {
                if (card.GetPower() <= 0)
                {
                    yield return StartCoroutine(card.Networkowner.SendCharacterFromStageToWaitingRoom(card, false));
                    yield return new WaitForEndOfFrame();
                }
            }

        }

        // Back to zero, so actions queued outside a resolution get depth 1.
        currentStackResolutionDepth = 0;
        resolvingQueue = false;

        turnPlayer.UpdateStageStats();

        yield return null;
    }

    /// <summary>
    /// Queues an action with no card, such as a penalty. Only its type, player and depth are set.
    /// </summary>
    public void QueueAction(ActionType type, Player player)
    {
        QueuedAction action = new QueuedAction();
        action.type = type;
        action.player = player;

        actionPool.Add(action);

        // Stamped one deeper than the action now resolving; with nothing resolving this gives 1.
        action.stackDepth = currentStackResolutionDepth + 1;
    }

    /// <summary>
    /// Queues a card's auto effect. The effect's own speed is used unless a speed other than Normal
    /// is passed in, so passing Normal can never override it.
    /// </summary>
    public void QueueAction(CardEffect auto, Player player, DeckCard card, EffectSpeedType speed = EffectSpeedType.Normal, DeckCard otherCard = null, List<DeckCard> startingTargets = null)
    {
        QueuedAction action = new QueuedAction();
        action.type = ActionType.CardEffect;
        action.player = player;

        action.card = card;
        action.autoEffect = auto;
        action.otherCard = otherCard;

        actionPool.Add(action);

        action.effectSpeed = auto.effectSpeed;

        if (speed != EffectSpeedType.Normal)
        {
            action.effectSpeed = speed;
        }

        action.stackDepth = currentStackResolutionDepth + 1;

        // Without explicit targets, the effect starts out targeting its own card. A list that is
        // passed in is copied, so later changes to the caller's list do not reach the queued
        // action.
        if (startingTargets == null)
        {
            action.startingTargets = new List<DeckCard>();
            action.startingTargets.Add(card);
        }
        else
        {
            action.startingTargets = new List<DeckCard>(startingTargets.ToArray());
        }
    }

    /// <summary>
    /// Resolves one action: a penalty goes to the player, a card effect goes to the card's
    /// DoEffect.
    /// </summary>
    IEnumerator ResolveQueueAction(QueuedAction act)
    {
        if (act.type == ActionType.Penalty)
        {
            yield return StartCoroutine(act.player.TakePenalty());
        }

        if (act.type == ActionType.CardEffect)
        {
            if (act.card.IsClimax())
            {
                print("Climax Auto is activating");
            }

            // 1-based position of the effect among the card's auto effects; it comes out as 0 if
            // the effect is not in that list.
            int effInd = act.card.GetAutoEffects().IndexOf(act.autoEffect) + 1;

            CardEffect auto = act.autoEffect;

            // The limit is checked again here, because earlier resolutions can have added counters
            // since the action was screened.
            if (auto.activationLimit > 0)
            {
                int currentTimesActivated = 0;

                foreach (AppliedEffect aEff in act.card.appliedEffects)
                {
                    if (aEff.effectType == AppliedEffectType.UsesPerTurnCounter && aEff.givenEffect == auto)
                    {
                        currentTimesActivated++;
                    }
                }

                if (currentTimesActivated >= auto.activationLimit)
                {
                    yield break;
                }
            }

            yield return StartCoroutine(act.card.DoEffect(act.autoEffect, act.otherCard, act.autoEffect.category, effInd, act.startingTargets));
        }
    }

    /// <summary>
    /// Ends the match. Music is stopped before the gameEnded check, so a repeated call still stops
    /// music but returns without announcing again.
    /// </summary>
    public IEnumerator DeclareWinner(Player winner, bool surrender = false)
    {
        if (gameMode == GameMode.Online)
        {
            winner.myNetworkPlayer.Rpc_StopBGM();
            winner.opponent.myNetworkPlayer.Rpc_StopBGM();
        }
        else
        {
            winner.bgmPlayer.StopBGM();
        }

        if (gameEnded) yield break;

        // Both players are marked busy, and setting gameEnded makes any running CheckQueue loop
        // stop at its next check.
        winner.busy = true;
        winner.opponent.busy = true;

        SetPhaseTexts("Game Ended");

        gameEnded = true;

        if (gameMode == GameMode.Online)
        {
            print("Declare winner");

            winner.myNetworkPlayer.Target_DisplayBigText("You Win" + (surrender ? "\n(surrender)" : ""), 4f);
            winner.playSoundAtPointHandlerTarget(13);
            winner.opponent.myNetworkPlayer.Target_DisplayBigText("You Lose", 4f);
            winner.opponent.playSoundAtPointHandlerTarget(14);

            winner.myNetworkPlayer.Target_OnMatchEnds();
            winner.opponent.myNetworkPlayer.Target_OnMatchEnds();

            winner.StopAllCoroutines();
            winner.opponent.StopAllCoroutines();

            yield return new WaitForSeconds(3.5f);

            winner.myNetworkPlayer.rematchAccepted = false;
            winner.myNetworkPlayer.rematchRefused = false;
            winner.myNetworkPlayer.Target_OpenRematchWindow();

            winner.opponent.myNetworkPlayer.rematchAccepted = false;
            winner.opponent.myNetworkPlayer.rematchRefused = false;
            winner.opponent.myNetworkPlayer.Target_OpenRematchWindow();

            // Waits until either player refuses, or both accept. A refusal from either side leads
            // to the main menu.
            yield return new WaitUntil(() => winner.myNetworkPlayer.rematchRefused || winner.opponent.myNetworkPlayer.rematchRefused || (winner.myNetworkPlayer.rematchAccepted && winner.opponent.myNetworkPlayer.rematchAccepted));

            if (winner.myNetworkPlayer.rematchAccepted && winner.opponent.myNetworkPlayer.rematchAccepted)
            {
                Rematch();
            }
            else
            {
                ReturnToMainMenu();
            }
        }
        else
        {
            // Offline, both players' coroutines are stopped, and the result is shown only on sides
            // that have a UI.
            turnPlayer.StopAllCoroutines();
            defendingPlayer.StopAllCoroutines();

            if (winner.ui)
            {
                winner.ui.DisplayBigText("You Win", 4f);
                localPlayer.playSoundAtPointHandler(13);
            }

            if (winner.opponent.ui)
            {
                winner.opponent.ui.DisplayBigText("You Lose", 4f);
                localPlayer.playSoundAtPointHandler(14);
            }

            yield return new WaitForSeconds(4);

            ReturnToMainMenu();
        }
    }

    /// <summary>
    /// Online, this stops discovery, the client and the host, each in its own try block so a
    /// failure in one does not skip the others. Offline, it loads the MainMenu scene.
    /// </summary>
    public void ReturnToMainMenu()
    {
        print("Called ReturnToMainMenu()");

        if (gameMode == GameMode.Online)
        {
            if (NetworkManager.singleton)
            {
                NetworkDiscovery netDisc = NetworkManager.singleton.GetComponent<NetworkDiscovery>();

                if (netDisc != null)
                {
                    netDisc.StopDiscovery();
                }

                try
                {
                    NetworkManager.singleton.StopClient();
                }
                catch
                {

                }

                try
                {
                    NetworkManager.singleton.StopHost();
                }
                catch
                {

                }
            }
        }
        else
        {
            SceneManager.LoadScene("MainMenu");
        }
    }

    /// <summary>
    /// Sends the same phase name to both sides with a different prefix; for example, "Draw Phase"
    /// shows as "Your Draw Phase" to the turn player and "Opponent's Draw Phase" to the defender.
    /// An empty string is sent to both unchanged.
    /// </summary>
    void SetPhaseTexts(string txt)
    {
        string txt1 = txt;
        string txt2 = txt;

        if (txt != "")
        {
            txt1 = "Your " + txt;
            txt2 = "Opponent's " + txt;
        }

        if (gameMode == GameMode.Online)
        {
            // Exceptions from the network calls are caught and ignored.
            try
            {
                turnPlayer.myNetworkPlayer.Target_SetPhaseText(txt1);
                defendingPlayer.myNetworkPlayer.Target_SetPhaseText(txt2);
            }
            catch
            {

            }
        }
        else
        {
            if (turnPlayer.ui)
            {
                turnPlayer.ui.phaseText.SetText(txt1);
            }

            if (defendingPlayer.ui)
            {
                defendingPlayer.ui.phaseText.SetText(txt2);
            }   
        }
    }

    /// <summary>
    /// Spawns a fading 3D text at the given position and rotation.
    /// </summary>
    public void Create3DText(Vector3 position, Quaternion rotation, string str)
    {
        Fading3DText text = Instantiate(fadingTextPrefab);
        text.transform.position = position;
        text.transform.rotation = rotation;
        text.SetText(str);
    }

    /// <summary>
    /// Shows a pulse at the target only to the opponent of the card's owner. Online, it is sent to
    /// that opponent's client. Offline, it plays only when the owner is not the local player.
    /// </summary>
    public void CreatePulseEffect(DeckCard target, DeckCard user, PulseEffect.PulseEffectType effectType)
    {
        // Returns without effect when there is no user card or that card has no owner.
        if (!user || user.Networkowner == null)
        {
            return;
        }

        if (gameMode == GameMode.Online)
        {
            user.Networkowner.opponent.myNetworkPlayer.Target_CreatePulseEffect(target.transform.position, effectType);
        }
        else
        {
            if (user.Networkowner != localPlayer)
            {
                CreatePulseEffect(target.transform.position, effectType);
            }
        }
    }

    public PulseEffect pulseEffectPrefab;

    public void CreatePulseEffect(Vector3 cardPos, PulseEffect.PulseEffectType effectType)
    {
        PulseEffect eff = Instantiate(pulseEffectPrefab);

        eff.Activate(effectType, cardPos);     
    }

    /// <summary>
    /// Depth of the action now resolving, or 0 when none is. QueueAction reads it.
    /// </summary>
    public int currentStackResolutionDepth = 0;

    /// <summary>
    /// Online, this clears the pool, resets both players and their UIs and music, then asks
    /// GameManagerNetworking to start again. Offline, it shuts down any active Mirror client or
    /// server and reloads the Duel scene.
    /// </summary>
    public void Rematch()
    {
        if (gameMode == GameMode.Online)
        {
            print("attempting rematch");

            combatStep = CombatStep.None;

            actionPool.Clear();

            localPlayer.ClearDataForRematch();
            localPlayer.opponent.ClearDataForRematch();
            
            localPlayer.StopAllCoroutines();
            localPlayer.opponent.StopAllCoroutines();

            localPlayer.myNetworkPlayer.Target_ResetUIForRematch();
            localPlayer.opponent.myNetworkPlayer.Target_ResetUIForRematch();

            localPlayer.myNetworkPlayer.Rpc_RestartBGM();
            localPlayer.opponent.myNetworkPlayer.Rpc_RestartBGM();

            FindObjectOfType<GameManagerNetworking>().StartRematchGame();
        }
        else
        {
            if (NetworkClient.active)
            {
                NetworkClient.Shutdown();
            }

            if (NetworkServer.active)
            {
                NetworkServer.Shutdown();
            }

            SceneManager.LoadScene("Duel");
        }
    }

    /// <summary>
    /// Hotseat has no branch in Start, so nothing starts in that mode from here.
    /// </summary>
    public enum GameMode
    {
        Hotseat,
        Computer,
        Online
    }

    public enum ActionType
    {
        CardEffect,
        Penalty
    }

    /// <summary>
    /// One pending entry in actionPool. Penalties use only type, player and stackDepth; card
    /// effects fill in the rest.
    /// </summary>
    public class QueuedAction
    {
        public ActionType type;
        public Player player;

        public CardEffect autoEffect;
        public DeckCard card;

        public EffectSpeedType effectSpeed;

        public DeckCard otherCard;

        /// <summary>
        /// One more than the depth of the action that was resolving when this one was queued.
        /// </summary>
        public int stackDepth;

        public List<DeckCard> startingTargets;

        public QueuedAction()
        {

        }
    }
}
