/*
 * Coroutine that offers the given cards as a pick of between min and max cards. It marks each card
 * selectable and unselected through the networked player and stores them in cardChoiceOptions. It
 * then sets the making-choice flag and limits and waits until that flag is cleared. Afterwards it
 * unmarks the stored cards and hides the hand done button.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public partial class Player : NetworkBehaviour
{
	private IEnumerator ChooseCardsFromOptionsCoroutineSub(
		bool withDifferentNames,
		List<DeckCard> options,
		int min,
		int max
	)
	{
		this.ClearSelectedCards();
		this.NetworkchoiceUsingDeckViewer = false;
		this.NetworkchosenCardsNeedDifferentNames = withDifferentNames;
		// A minimum larger than the number of options is lowered to fit, e.g. 2 options with min 3
		// gives min 2.
		if (options.Count < min && min > 0)
		{
			min = options.Count;
		}
		if (options.Count < min)
		{
			this.NetworkchoiceFailed = true;
			this.NetworkmakingChoice = false;
			yield break;
		}
		this.myNetworkPlayer.Target_SetHandDoneButtonVisible(true);
		this.UpdateStateOfDoneButtons();
		foreach (DeckCard card in options)
		{
			this.myNetworkPlayer.Target_SetCardSelectable(
				card: card,
				state: true
			);
			this.myNetworkPlayer.Target_SetCardSelected(
				card: card,
				state: false
			);
		}
		// The options are copied into cardChoiceOptions because the cleanup after the wait walks
		// that list, not the argument.
		this.cardChoiceOptions.Clear();
		foreach (DeckCard card in options)
		{
			this.cardChoiceOptions.Add(card);
		}
		// The flag and the limits are set only after the options and button state are ready, so
		// nothing waiting on makingChoice sees a half-built choice.
		this.NetworkmakingChoice = true;
		this.NetworkchoiceMax = max;
		this.NetworkchoiceMin = min;
		// Suspends until makingChoice turns false; the answer itself arrives by other paths and is
		// not read here.
		yield return new WaitWhile(() => this.makingChoice);
		// in the middle of the function we get the networked answer handed to us
		// we then fall through to the next block to cleanup
		foreach (DeckCard card in this.cardChoiceOptions)
		{
			this.myNetworkPlayer.Target_SetCardSelectable(
				card: card,
				state: false
			);
			this.myNetworkPlayer.Target_SetCardSelected(
				card: card,
				state: false
			);
		}
		this.cardChoiceOptions.Clear();
		this.myNetworkPlayer.Target_SetHandDoneButtonVisible(false);
		yield break;
	}
}
