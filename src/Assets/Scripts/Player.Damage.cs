/*
 * Resolves damage to this player one card at a time and settles the choice between effects queued
 * at the same timing. TakeDamage may stop auto-effect damage from the opponent's cards before any
 * card moves. Otherwise it moves top deck cards into the damage zone and calls CheckForEmptyDeck
 * after each one, which may refresh the deck and run the level check. A climax ends the damage as
 * a cancel and sends the zone to the waiting room; with no climax the zone goes to the clock.
 * ChooseEffectToResolveFirst sets game.selectedAction and, when it has to prompt, waits until that
 * is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine.UI;
using System.Linq;

public partial class Player : NetworkBehaviour
{

    /// <summary>
    /// Holds one effect with the card that owns it, that card's targets and flags for when the
    /// effect is dropped. Only cancelIfTargetLeavesStage and perTarget start as true.
    /// </summary>
    [System.Serializable]
    public class ScheduledEffect
    {
        public CardEffect effect;
        public DeckCard effectOwner;
        public List<DeckCard> targets;
        public bool cancelIfOwnerLeavesStage;
        public bool cancelIfTargetLeavesStage = true;
        public bool perTarget = true;
        public AutoEffectLabel cancelTiming;
        public bool dontCancelOnActivation;

        public ScheduledEffect(CardEffect effect, DeckCard effectOwner, List<DeckCard> targets)
        {
            this.effect = effect;
            this.effectOwner = effectOwner;
            // Copies the caller's list, so later changes to that list do not change these targets;
            // the card objects are shared. A null targets argument throws here.
            this.targets = new List<DeckCard>(targets.ToArray());
        }
    }

    /// <summary>
    /// Coroutine that ends with game.selectedAction set to one entry of actions. One action is
    /// picked with no prompt, the AI picks for itself, an online human answers through a client
    /// call, and a local human clicks one of the buttons made here.
    /// </summary>
    public IEnumerator ChooseEffectToResolveFirst(List<GameManager.QueuedAction> actions)
    {
        if (game.gameMode == GameManager.GameMode.Online)
        {
            opponent.myNetworkPlayer.Target_SetUIMessage("Opponent choosing effect order.");
        }
        // Stored before the empty check, so it is replaced even when the method exits early.
        actionsToChooseFromOnline = actions;
        if (actions.Count == 0)
        {
            Debug.LogWarning("ChooseEffectToResolveFirst called with empty list");
            yield break;
        }
        if (actions.Count == 1)
        {
            game.selectedAction = actions[0];
        }
        else if (isAI)
        {
            game.selectedAction = ai.ChooseEffectToResolveFirst(actions);
        }
        else if (game.gameMode == GameManager.GameMode.Online)
        {
            // Cleared so that the WaitUntil below only ends once the client's answer sets it. The
            // three arrays run in parallel: entry i of each describes actions[i].
            game.selectedAction = null;
            List<DeckCard> cards = new List<DeckCard>();
            List<string> texts = new List<string>();
            List<GameLocation> locations = new List<GameLocation>();
            foreach (var action in actions)
            {
                cards.Add(action.card);
                texts.Add(action.autoEffect.text);
                locations.Add(action.card.GetGameLocation());
            }
            myNetworkPlayer.Target_ChooseEffectToResolveFirst(cards.ToArray(), texts.ToArray(), locations.ToArray());
            Debug.Log("Chooseing effect to resolve first");
            // There is no timeout, so this coroutine waits for as long as no answer arrives.
            yield return new WaitUntil(() => game.selectedAction != null);
            Debug.Log("Effect has been chosen");
        }
        else
        {
            game.selectedAction = null;
            ui.SetMessage("Choose which effect to resolve first");
            List<EffectOrderChoice> orderChoices = new List<EffectOrderChoice>();
            int counter = 0;
            foreach (var action in actions)
            {
                EffectOrderChoice choice = Instantiate(ui.EffectResolutionOrderChoicePrefab, ui.transform);
                orderChoices.Add(choice);
                counter++;
                // Lays the buttons out four to a row. counter goes up before it is used: the first
                // button gets mod 1, divide 0, so x 0.12 and y 0.75. The fourth gets mod 0, divide
                // 1, so x 0 and y 0.6.
                int mod = counter % 4;
                int divide = counter / 4;
                UIObjectScalerType2 scaler = choice.GetComponent<UIObjectScalerType2>();
                if (scaler)
                {
                    scaler.size = new Vector2(0.1f, 0.1f);
                    scaler.topLeftCorner = new Vector2(0.12f * mod, 0.9f - 0.15f + -0.15f * divide);
                }
                Button button = choice.GetComponentInChildren<Button>();
                RawImage image = choice.cardImage;
                TMP_Text text = choice.GetComponentInChildren<TMP_Text>();
                choice.card = action.card;
                choice.queuedAction = action;
                // Each pass of the foreach has its own choice, so each listener sets the action of
                // its own button.
                button.onClick.AddListener(() => game.selectedAction = choice.queuedAction);
                image.texture = CardLibrary.GetImage(action.card.GetIdentity());
                text.SetText(CardLibrary.TryTranslatingTraits(action.autoEffect.text));
                // The slot icon shows for cards on stage, and for cards that reached the waiting
                // room under an OnSentFromStageToWaitingRoom effect. For those, previousPosition
                // still names the stage slot they left.
                if (action.card.onStage || (action.autoEffect.label == (int)AutoEffectLabel.OnSentFromStageToWaitingRoom && action.card.location == action.card.Networkowner.waitingRoom))
                {
                    choice.positionIcon.gameObject.SetActive(true);
                    // These checks are separate ifs. If location and previousPosition match
                    // different slots, the call made later in this order wins.
                    if (action.card.location == action.card.Networkowner.leftCenterStage || action.card.previousPosition == action.card.Networkowner.leftCenterStage)
                    {
                        choice.SetPositionIcon(GameLocation.LeftCenterStage);
                    }
                    if (action.card.location == action.card.Networkowner.middleCenterStage || action.card.previousPosition == action.card.Networkowner.middleCenterStage)
                    {
                        choice.SetPositionIcon(GameLocation.MiddleCenterStage);
                    }
                    if (action.card.location == action.card.Networkowner.rightCenterStage || action.card.previousPosition == action.card.Networkowner.rightCenterStage)
                    {
                        choice.SetPositionIcon(GameLocation.RightCenterStage);
                    }
                    if (action.card.location == action.card.Networkowner.leftBackstage || action.card.previousPosition == action.card.Networkowner.leftBackstage)
                    {
                        choice.SetPositionIcon(GameLocation.LeftBackStage);
                    }
                    if (action.card.location == action.card.Networkowner.rightBackstage || action.card.previousPosition == action.card.Networkowner.rightBackstage)
                    {
                        choice.SetPositionIcon(GameLocation.RightBackStage);
                    }
                }
                else
                {
                    choice.positionIcon.gameObject.SetActive(false);
                }
            }
            // Once a button is clicked, every choice object is destroyed and the prompt is
            // cleared.
            yield return new WaitUntil(() => game.selectedAction != null);
            foreach (var choice in orderChoices.ToArray())
            {
                Destroy(choice.gameObject);
            }
            ui.SetMessage("");
            orderChoices = null;
        }
    }

    /// <summary>
    /// Acts only when the deck is empty. While a card in the scry area still belongs to the deck,
    /// it waits unless ignoreScryArea is set. With both deck and waiting room empty, the opponent
    /// is declared the winner. fromDamage is passed on to LevelCheck.
    /// </summary>
    public IEnumerator CheckForEmptyDeck(bool ignoreScryArea = false, bool fromDamage = false)
    {
        if (deck.size != 0)
        {
            yield break;
        }
        if (!ignoreScryArea)
        {
            foreach (DeckCard card in scryArea.GetContents())
            {
                if (card.realLocation == card.Networkowner.deck)
                {
                    yield break;
                }
            }
        }
        if (waitingRoom.size == 0 && deck.size == 0)
        {
            Debug.Log("Deck out");
            // This stops coroutines running on game, then starts DeclareWinner on game.
            game.StopAllCoroutines();
            game.StartCoroutine(game.DeclareWinner(opponent, false));
            yield break;
        }
        // With 7 or more cards in the clock, both a refresh and a level check are due, so the
        // player is asked which comes first. The AI always refreshes first.
        if (clock.size >= 7)
        {
            if (isAI)
            {
                yesNoAnswer = true;
            }
            else
            {
                yield return StartCoroutine(AskYesNoQuestion("Two Interrupt Actions occured with the same timing. Would you like to reshuffle before leveling up?", null, null, null, null, false));
            }
            if (yesNoAnswer)
            {
                yield return StartCoroutine(RefreshDeck(false));
                yield return StartCoroutine(LevelCheck(fromDamage));
            }
            else
            {
                Debug.Log("level first");
                yield return StartCoroutine(LevelCheck(fromDamage));
                Debug.Log("level check done, Level = " + level + ". Cards in stock = " + stock.size);
                yield return StartCoroutine(RefreshDeck(false));
            }
        }
        else if (deck.size == 0)
        {
            yield return StartCoroutine(RefreshDeck(true));
        }
    }

    /// <summary>
    /// Damage of zero or less does nothing. The preventions below apply only to damage from an auto
    /// effect whose dealer belongs to the opponent.
    /// </summary>
    public IEnumerator TakeDamage(int damage, DeckCard dealer = null, bool fromAuto = false)
    {
        if (damage <= 0)
        {
            yield break;
        }

        if (fromAuto && dealer != null && dealer.Networkowner == opponent)
        {
            if (CheckForAppliedEffect(AppliedEffectType.ReceiveNoDamageFromAutoEffects))
            {
                Debug.Log("Damage prevented by cont effect");
                yield break;
            }
            // This prevention and the CannotReceive1 one below apply only when damage is exactly
            // 1. The Neither checks look at either player's applied effects.
            if (CheckForAppliedEffect(AppliedEffectType.NeitherPlayerTakes1DamageFromAutoEffects) || opponent.CheckForAppliedEffect(AppliedEffectType.NeitherPlayerTakes1DamageFromAutoEffects))
            {
                if (damage == 1)
                {
                    Debug.Log("Damage prevented by cont effect.");
                    yield break;
                }
            }
            if (CheckForAppliedEffect(AppliedEffectType.NeitherPlayerTakesDamageFromAutoEffects) || opponent.CheckForAppliedEffect(AppliedEffectType.NeitherPlayerTakesDamageFromAutoEffects))
            {
                Debug.Log("Damage prevented by cont effect.");
                yield break;
            }
            if (CheckForAppliedEffect(AppliedEffectType.CannotReceive1DamageFromAutoEffects) && damage == 1)
            {
                Debug.Log("Damage prevented by cont effect.");
                yield break;
            }
            if (takeNoDamageFromAutoThisPhase)
            {
                Debug.Log("Damage prevented by non-cont effect.");
                yield break;
            }
        }
        // Moves one deck card per point of damage. After each card it checks for an empty deck
        // with fromDamage true, so a refresh can happen in the middle of the damage.
        for (int i = 0; i < damage; i++)
        {
            DeckCard topCard = deck.topCard;
            playSoundHandler(9);
            yield return StartCoroutine(CardZone.MoveCard(topCard, damageZone, false, false, false, true));
            yield return new WaitForSeconds(0.15f);
            yield return StartCoroutine(CheckForEmptyDeck(false, true));
            // The first climax cancels the whole damage. For example, with damage 3 and a climax
            // as the second card, both revealed cards go to the waiting room and the third point
            // is never dealt.
            if (topCard.IsClimax())
            {
                playSoundHandler(6);
                if (dealer)
                {
                    // This flag on the dealer's owner is set to false again at the end of the path
                    // where the damage is not canceled.
                    dealer.Networkowner.lastDamageCanceled = true;
                }
                cancelsThisTurn += 1;
                // Places the "Cancel" text from the clock's position. Online, the text is sent to
                // both players' clients; offline, it is created locally.
                Vector3 pos = new Vector3(0, 0.09f, clock.transform.position.z) + clock.transform.up * 0.5f;
                if (game.gameMode == GameManager.GameMode.Online)
                {
                    myNetworkPlayer.Target_Create3DText(pos, "Cancel");
                    opponent.myNetworkPlayer.Target_Create3DText(pos, "Cancel");
                }
                else
                {
                    game.Create3DText(pos, Quaternion.identity, "Cancel");
                }
                yield return new WaitForSeconds(cancelTime);
                // The cards move to the waiting room before the cancel triggers are checked, so
                // those effects see the zone already empty.
                yield return StartCoroutine(CardZone.MoveAllCards(damageZone, waitingRoom, false));
                if (dealer)
                {
                    dealer.CheckForAutoEffects(AutoEffectLabel.OnDamageCancel, null, null, damage);
                }
                CheckTimingForAll(AutoEffectLabel.OnCancel, dealer, null, damage);
                opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentCancel, dealer, null, damage);
                if (dealer)
                {
                    // Only the first card facing the dealer gets the facing trigger.
                    List<DeckCard> cardsFacing = GetCardsInLocation(GameLocation.Facing, dealer);
                    if (cardsFacing.Count > 0)
                    {
                        cardsFacing[0].CheckForAutoEffects(AutoEffectLabel.OnDamageDealtByCharacterFacingThisCanceled, dealer, null, damage);
                    }
                }
                yield break;
            }
        }
        // No climax came up: every revealed card goes to the clock. LevelCheck runs before the
        // receive-damage triggers are checked.
        playSoundHandler(7);
        yield return StartCoroutine(CardZone.MoveAllCards(damageZone, clock, true, false));
        yield return StartCoroutine(LevelCheck(true));
        CheckTimingForAll(AutoEffectLabel.OnReceiveDamage, dealer, null, damage);
        opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentReceiveDamage, dealer, null, damage);
        if (dealer)
        {
            dealer.CheckForAutoEffects(AutoEffectLabel.OnDamageNotCanceled, dealer, null, damage);
        }
        if (dealer)
        {
            // On this path too, only the first card facing the dealer is checked, this time for
            // the not-canceled trigger.
            List<DeckCard> cardsFacing = GetCardsInLocation(GameLocation.Facing, dealer);
            if (cardsFacing.Count > 0)
            {
                cardsFacing[0].CheckForAutoEffects(AutoEffectLabel.OnDamageDealtByCharacterFacingThisNotCanceled, dealer, null, damage);
            }
            dealer.Networkowner.lastDamageCanceled = false;
        }
    }
}
