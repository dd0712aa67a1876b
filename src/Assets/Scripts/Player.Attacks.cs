/*
 * Runs one attack by a character card as a sequence of combat steps: declaration, trigger, damage
 * and end, plus counter and battle steps for frontal attacks. Each coroutine marks the player
 * busy, records the attacker, and sets the shared game.combatStep before each step. It fires
 * auto-effect timings for the cards involved, then waits on game.CheckQueue so queued effects
 * finish before the next step. After steps that can move the attacker, it compares the attacker's
 * zone with the one captured at declaration and ends early. Every exit path, early or complete,
 * finishes with PostAttack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public partial class Player : NetworkBehaviour
{
    /// <summary>
    /// Direct attack with no defending character: battleOpponent is cleared, the attacker gains 1
    /// soul, and the opponent takes damage equal to the attacker's soul.
    /// </summary>
    public IEnumerator DirectAttack(DeckCard card)
    {
        playSoundHandler(5);
        busy = true;
        directAttacking = true;
        // Cleared at the start so a value left over from an earlier attack cannot affect this one.
        game.skipToEndOfBattle = false;
        attacksThisTurn++;

        // The label floats 0.09 units above the attacker's zone.
        Vector3 textPosition = card.location.transform.position + Vector3.up * 0.09f;
        // Online, each player's network object is told separately so the label appears on both
        // clients; offline it is created once locally.
        if (game.gameMode == GameManager.GameMode.Online)
        {
            myNetworkPlayer.Target_Create3DText(textPosition, "Direct Attack");
            opponent.myNetworkPlayer.Target_Create3DText(textPosition, "Direct Attack");
        }
        else
        {
            game.Create3DText(textPosition, Quaternion.identity, "Direct Attack");
        }

        attackingCharacter = card;
        battleOpponent = null;
        // Captured at declaration so later steps can tell whether resolved effects moved the
        // attacker out of the zone it attacked from.
        CardZone attackerZone = card.location;

        game.combatStep = CombatStep.Declaration;
        yield return StartCoroutine(card.ChangeBattlePosition(CardPosition.Rest));

        // Adds +1 soul to the attacker through an applied ChangeSoul effect before any attack
        // timings fire, so those effects see the raised soul.
        card.ApplyEffect(new AppliedEffect(AppliedEffectType.ChangeSoul, 1, false, false));
        // Timings are fired in a fixed order: the attacker's own, the opponent's, then this
        // player's other cards. The single CheckQueue wait below covers all of them.
        card.CheckForAutoEffects(AutoEffectLabel.OnAttack, card, null, 0);
        card.CheckForAutoEffects(AutoEffectLabel.OnDirectAttack, card, null, 0);
        opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentDirectAttacks, card, null, 0, null);
        CheckTimingForAll(AutoEffectLabel.OnOtherCharacterAttacks, card, null, 0, null);
        // Only the top card of the owner's middle center stage counts as the middle character.
        if (card == card.owner.middleCenterStage.topCard)
        {
            CheckTimingForAll(AutoEffectLabel.OnMiddleCharacterAttacks, card, null, 0, null);
        }
        // Only the first card found in the Facing location gets the OnFacingAttacks check; with no
        // facing card nothing fires.
        List<DeckCard> facing = GetCardsInLocation(GameLocation.Facing, card);
        if (facing.Count > 0)
        {
            facing[0].CheckForAutoEffects(AutoEffectLabel.OnFacingAttacks, card, null, 0);
        }
        yield return StartCoroutine(game.CheckQueue());

        // If effects moved the attacker, the attack ends with no trigger check or damage.
        if (attackerZone != card.location)
        {
            PostAttack();
            yield break;
        }

        game.combatStep = CombatStep.Trigger;
        yield return StartCoroutine(TriggerCheck(true));
        yield return StartCoroutine(game.CheckQueue());

        // Compared through attackingCharacter, which is the same card unless an effect reassigned
        // it during the queue.
        if (attackingCharacter.location != attackerZone)
        {
            PostAttack();
            yield break;
        }

        game.combatStep = CombatStep.Damage;
        // A CannotDealDamage attacker skips only the damage; the end step below still runs.
        if (!card.HasAppliedEffect(AppliedEffectType.CannotDealDamage, null))
        {
            // Split damage deals the soul one point at a time. With soul 3, TakeDamage(1) runs
            // three times, each awaited. GetSoul is re-read on every loop pass, so a soul change
            // mid-loop changes the number of hits.
            if (card.HasAppliedEffect(AppliedEffectType.SplitSoulDamage, null))
            {
                for (int i = 0; i < card.GetSoul(null); i++)
                {
                    yield return StartCoroutine(opponent.TakeDamage(1, card, false));
                }
            }
            else
            {
                // Otherwise a single TakeDamage call carries the whole soul, e.g. soul 2 becomes
                // one hit of 2.
                yield return StartCoroutine(opponent.TakeDamage(card.GetSoul(null), card, false));
            }
            yield return StartCoroutine(game.CheckQueue());
        }

        if (attackerZone != card.location)
        {
            PostAttack();
            yield break;
        }

        game.combatStep = CombatStep.End;
        // End-of-attack timings fire only while the attacker is still on stage, but the queue is
        // checked either way.
        if (card.onStage)
        {
            card.CheckForAutoEffects(AutoEffectLabel.OnEndOfAttack, null, null, 0);
            CheckTimingForAll(AutoEffectLabel.OnEndOfOtherCharactersAttack, card, null, 0, null);
        }
        yield return StartCoroutine(game.CheckQueue());

        PostAttack();
    }

    /// <summary>
    /// Side attack against a target character without a battle: the attacker's soul is reduced by
    /// the target's level, and the opponent takes soul damage.
    /// </summary>
    public IEnumerator SideAttack(DeckCard card, DeckCard target)
    {
        playSoundHandler(5);
        busy = true;
        game.skipToEndOfBattle = false;
        attacksThisTurn++;

        Vector3 textPosition = card.location.transform.position + Vector3.up * 0.09f;
        if (game.gameMode == GameManager.GameMode.Online)
        {
            myNetworkPlayer.Target_Create3DText(textPosition, "Side Attack");
            opponent.myNetworkPlayer.Target_Create3DText(textPosition, "Side Attack");
        }
        else
        {
            game.Create3DText(textPosition, Quaternion.identity, "Side Attack");
        }

        attackingCharacter = card;
        battleOpponent = null;
        DeckCard sideTarget = target;
        CardZone attackerZone = card.location;

        game.combatStep = CombatStep.Declaration;
        yield return StartCoroutine(card.ChangeBattlePosition(CardPosition.Rest));

        // Without FreeSideAttack, a target of level 2 applies ChangeSoul -2 to the attacker. A
        // level of 0 or below leaves soul unchanged.
        if (!card.HasAppliedEffect(AppliedEffectType.FreeSideAttack, null))
        {
            int targetLevel = sideTarget.GetLevel(null);
            if (targetLevel > 0)
            {
                card.ApplyEffect(new AppliedEffect(AppliedEffectType.ChangeSoul, -targetLevel, false, false));
            }
        }
        card.CheckForAutoEffects(AutoEffectLabel.OnAttack, card, null, 0);
        card.CheckForAutoEffects(AutoEffectLabel.OnSideAttack, card, null, 0);
        CheckTimingForAll(AutoEffectLabel.OnOtherCharacterAttacks, card, null, 0, null);
        opponent.CheckTimingForAll(AutoEffectLabel.OnOpponentSideAttacks, card, null, 0, null);
        // The target gets OnAttacked. The opponent's OnOtherAttacked check below is passed the
        // target, not the attacker, as its source card.
        sideTarget.CheckForAutoEffects(AutoEffectLabel.OnAttacked, card, null, 0);
        if (card == card.owner.middleCenterStage.topCard)
        {
            CheckTimingForAll(AutoEffectLabel.OnMiddleCharacterAttacks, card, null, 0, null);
        }
        opponent.CheckTimingForAll(AutoEffectLabel.OnOtherAttacked, sideTarget, null, 0, null);
        List<DeckCard> facing = GetCardsInLocation(GameLocation.Facing, card);
        if (facing.Count > 0)
        {
            facing[0].CheckForAutoEffects(AutoEffectLabel.OnFacingAttacks, card, null, 0);
        }
        yield return StartCoroutine(game.CheckQueue());

        // Unlike a direct attack, a side attack also ends early when an effect has set
        // skipToEndOfBattle.
        if (attackerZone != card.location || game.skipToEndOfBattle)
        {
            PostAttack();
            yield break;
        }

        game.combatStep = CombatStep.Trigger;
        yield return StartCoroutine(TriggerCheck(true));
        yield return StartCoroutine(game.CheckQueue());

        if (attackerZone != card.location || game.skipToEndOfBattle)
        {
            PostAttack();
            yield break;
        }
        // A second exit check through attackingCharacter, in case it no longer matches card.
        if (attackingCharacter.location != attackerZone)
        {
            PostAttack();
            yield break;
        }

        game.combatStep = CombatStep.Damage;
        if (!card.HasAppliedEffect(AppliedEffectType.CannotDealDamage, null))
        {
            if (card.HasAppliedEffect(AppliedEffectType.SplitSoulDamage, null))
            {
                for (int i = 0; i < card.GetSoul(null); i++)
                {
                    yield return StartCoroutine(opponent.TakeDamage(1, card, false));
                }
            }
            else
            {
                yield return StartCoroutine(opponent.TakeDamage(card.GetSoul(null), card, false));
            }
            yield return StartCoroutine(game.CheckQueue());
        }

        if (attackerZone != card.location || game.skipToEndOfBattle)
        {
            PostAttack();
            yield break;
        }

        game.combatStep = CombatStep.End;
        if (card.onStage)
        {
            card.CheckForAutoEffects(AutoEffectLabel.OnEndOfAttack, null, null, 0);
            CheckTimingForAll(AutoEffectLabel.OnEndOfOtherCharactersAttack, card, null, 0, null);
        }
        yield return StartCoroutine(game.CheckQueue());

        PostAttack();
    }

    /// <summary>
    /// Frontal attack against a target character: it adds a counter step for the opponent and a
    /// battle step that can reverse either card by power.
    /// </summary>
    public IEnumerator FrontalAttack(DeckCard card, DeckCard target)
    {
        playSoundHandler(5);
        busy = true;
        game.skipToEndOfBattle = false;
        // Cleared so that only a replacement defender named during this attack is used when
        // choosing the battle opponent.
        opponent.battleOpponentReplacement = null;
        attacksThisTurn++;

        Vector3 textPosition = card.location.transform.position + Vector3.up * 0.09f;
        if (game.gameMode == GameManager.GameMode.Online)
        {
            myNetworkPlayer.Target_Create3DText(textPosition, "Frontal Attack");
            opponent.myNetworkPlayer.Target_Create3DText(textPosition, "Frontal Attack");
        }
        else
        {
            game.Create3DText(textPosition, Quaternion.identity, "Frontal Attack");
        }

        attackingCharacter = card;
        battleOpponent = target;
        CardZone attackerZone = card.location;
        // The target's zone is captured so the battle step can tell whether the defender left it.
        CardZone targetZone = target.location;

        game.combatStep = CombatStep.Declaration;
        yield return StartCoroutine(card.ChangeBattlePosition(CardPosition.Rest));

        card.CheckForAutoEffects(AutoEffectLabel.OnAttack, card, null, 0);
        card.CheckForAutoEffects(AutoEffectLabel.OnFrontalAttack, card, null, 0);
        CheckTimingForAll(AutoEffectLabel.OnOtherCharacterAttacks, card, null, 0, null);
        if (card == card.owner.middleCenterStage.topCard)
        {
            CheckTimingForAll(AutoEffectLabel.OnMiddleCharacterAttacks, card, null, 0, null);
        }
        // The attacker's side resolves its timings before the defender's OnFrontalAttacked and
        // OnAttacked timings are fired.
        yield return StartCoroutine(game.CheckQueue());

        battleOpponent.CheckForAutoEffects(AutoEffectLabel.OnFrontalAttacked, card, null, 0);
        battleOpponent.CheckForAutoEffects(AutoEffectLabel.OnAttacked, card, null, 0);
        opponent.CheckTimingForAll(AutoEffectLabel.OnOtherFrontalAttacked, battleOpponent, null, 0, null);
        opponent.CheckTimingForAll(AutoEffectLabel.OnOtherAttacked, battleOpponent, null, 0, null);
        List<DeckCard> facing = GetCardsInLocation(GameLocation.Facing, card);
        if (facing.Count > 0)
        {
            facing[0].CheckForAutoEffects(AutoEffectLabel.OnFacingAttacks, card, null, 0);
        }
        yield return StartCoroutine(game.CheckQueue());

        if (target.location != targetZone || !target.onStage)
        {
            if (targetZone.topCard != null)
            {
                target = targetZone.topCard;
            }
        }
        if (attackerZone != card.location || game.skipToEndOfBattle)
        {
            PostAttack();
            yield break;
        }

        game.combatStep = CombatStep.Trigger;
        yield return StartCoroutine(TriggerCheck(true));
        yield return StartCoroutine(game.CheckQueue());

        game.combatStep = CombatStep.Counter;
        // The counter step runs as a coroutine on the opponent's component, and this attack waits
        // for it to finish.
        yield return opponent.StartCoroutine(opponent.CounterStep(card, battleOpponent));
        yield return StartCoroutine(game.CheckQueue());

        // After trigger and counter, the attack ends if the attacker moved or an effect asked to
        // skip to the end of battle.
        if (attackingCharacter.location != attackerZone || game.skipToEndOfBattle)
        {
            PostAttack();
            yield break;
        }

        game.combatStep = CombatStep.Damage;
        if (!card.HasAppliedEffect(AppliedEffectType.CannotDealDamage, null))
        {
            if (card.HasAppliedEffect(AppliedEffectType.SplitSoulDamage, null))
            {
                for (int i = 0; i < card.GetSoul(null); i++)
                {
                    yield return StartCoroutine(opponent.TakeDamage(1, card, false));
                }
            }
            else
            {
                yield return StartCoroutine(opponent.TakeDamage(card.GetSoul(null), card, false));
            }
            yield return StartCoroutine(game.CheckQueue());
        }

        if (attackerZone != card.location || game.skipToEndOfBattle)
        {
            PostAttack();
            yield break;
        }

        // A replacement set by the opponent takes over as defender. If the original defender left
        // its zone and no replacement was set, battleOpponent becomes null, which skips the
        // battle.
        if (opponent.battleOpponentReplacement != null || (battleOpponent && battleOpponent.location != targetZone))
        {
            battleOpponent = opponent.battleOpponentReplacement;
        }

        // The battle step needs a defender that exists and is still on stage.
        if (battleOpponent && battleOpponent.onStage)
        {
            game.combatStep = CombatStep.Battle;
            // StartBattleStep timings fire for both owners and resolve before powers are compared.
            attackingCharacter.owner.CheckTimingForAll(AutoEffectLabel.StartBattleStep, null, null, 0, null);
            battleOpponent.owner.CheckTimingForAll(AutoEffectLabel.StartBattleStep, null, null, 0, null);
            yield return StartCoroutine(game.CheckQueue());

            // The attacker is reversed when its power is at most the defender's. At 3000 against
            // 3000, both this block and the next fire, so both cards are reversed. At 4000 against
            // 3000, only the defender is.
            if (card.GetPower(null) <= battleOpponent.GetPower(null) &&
                card.position != CardPosition.Reverse &&
                !card.HasAppliedEffect(AppliedEffectType.CannotBeReversed, null))
            {
                // Reversal goes through each card's own owner, so this player reverses the
                // attacker and the defender's owner reverses the defender below.
                yield return StartCoroutine(ReverseCharacter(card, battleOpponent));
                card.CheckForAutoEffects(AutoEffectLabel.OnReversed, battleOpponent, null, 0);
                battleOpponent.CheckForAutoEffects(AutoEffectLabel.OnReverseOpponent, card, null, 0);
                CheckTimingForAll(AutoEffectLabel.OnOtherReversed, card, null, 0, null);
                opponent.CheckTimingForAll(AutoEffectLabel.OnOtherOpponentReversed, battleOpponent, null, 0, null);
            }

            // Powers are read again here, after the first reversal and its checks, so an effect
            // from that reversal can change this comparison.
            if (card.GetPower(null) >= battleOpponent.GetPower(null) &&
                battleOpponent.position != CardPosition.Reverse &&
                !battleOpponent.HasAppliedEffect(AppliedEffectType.CannotBeReversed, null))
            {
                yield return StartCoroutine(battleOpponent.owner.ReverseCharacter(battleOpponent, card));
                card.CheckForAutoEffects(AutoEffectLabel.OnReverseOpponent, battleOpponent, null, 0);
                battleOpponent.CheckForAutoEffects(AutoEffectLabel.OnReversed, card, null, 0);
                CheckTimingForAll(AutoEffectLabel.OnOtherOpponentReversed, card, null, 0, null);
                opponent.CheckTimingForAll(AutoEffectLabel.OnOtherReversed, battleOpponent, null, 0, null);
            }

            yield return StartCoroutine(game.CheckQueue());
        }

        // The end step runs whether or not a battle took place.
        game.combatStep = CombatStep.End;
        if (card.onStage)
        {
            card.CheckForAutoEffects(AutoEffectLabel.OnEndOfAttack, null, null, 0);
            CheckTimingForAll(AutoEffectLabel.OnEndOfOtherCharactersAttack, card, null, 0, null);
        }
        yield return StartCoroutine(game.CheckQueue());

        PostAttack();
    }
}
