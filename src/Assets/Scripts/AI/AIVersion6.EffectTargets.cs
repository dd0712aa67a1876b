using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using Mirror;
#if UNITY_EDITOR
using TMPro;
#endif

public partial class AIVersion6 : AI
{
	public override void ChooseEffectTargets(List<DeckCard> options, AIChoiceSettings settings, bool optional, int amount, DeckCard effectOwner)
    {
		player.selectedCards.Clear();
		if(amount >= options.Count)
		{
			foreach(DeckCard card in options)
			{
				player.selectedCards.Add(card);
			}
			return;
		}
		List<DeckCard> betterOptions = new List<DeckCard>();
		if(effectOwner)
		{
			AIFileSection section = GetFileSection("[" + effectOwner.name + "]");
			if(section != null)
			{
				for(int i = 0; i < section.lines.Count; i++)
				{
					DivideLine(section.lines[i], out string key, out string value, out string condition);
					var arguments = SplitAtCommasNotInsideParenthesis(value);
					if(Enum.TryParse(key, true, out CardLabel label))
					{
						if((label == CardLabel.AutoTarget && settings.cardEffectCategory == CardEffectCategory.Auto) || (label == CardLabel.ActTarget && settings.cardEffectCategory == CardEffectCategory.Act))
						{
							if(int.Parse(arguments[0]) == settings.effectNumber)
							{
								foreach(DeckCard card in options)
								{
									if(TestCondition(arguments[1], card))
									{
										betterOptions.Add(card);
									}
								}
							}
						}
					}
				}
			}
		}
		List<DeckCard> committedTargets = new List<DeckCard>();
		foreach(EffectTargetCommitment effectTargetCommitment in effectTargetCommitments)
		{
			if(effectTargetCommitment.effectCard == effectOwner && effectTargetCommitment.cardEffectText == settings.cardEffectText)
			{
				//Add committed targets to the committedTargets list
				foreach(DeckCard card in options)
				{
					if(card.location == effectTargetCommitment.targetZone || card == effectTargetCommitment.targetCard)
					{
						committedTargets.Add(card);
						break;
					}
				}
			}
		}
		if(settings.context == AIChoiceContext.Discard)
		{
			while(player.selectedCards.Count < amount && committedTargets.Count > 0)
			{
				player.selectedCards.Add(committedTargets[0]);
				committedTargets.RemoveAt(0);
			}
            if(player.selectedCards.Count < amount)
            {
                List<DeckCard> cardsToDiscard = ChooseCardsToDiscard(options, amount - player.selectedCards.Count);
                foreach(DeckCard cardToDiscard in cardsToDiscard)
                {
                    player.selectedCards.Add(cardToDiscard);
                }
            }
			return;
		}
		bool stopChoosing = false;
		while(player.selectedCards.Count < amount && !stopChoosing)
		{
            DeckCard chosenCard = null;
            switch(settings.context)
            {
                case AIChoiceContext.AddToHand:
                    if(effectOwner && effectOwner.GetIdentity().trigger == TriggerIcon.Gate && player.game.phase == Phase.Attack && optional)
                    {
                        //Decide if we're going to use the gate trigger
                        AILog("Decision for gate trigger.");
                        bool willChooseTrigger = false;
                        foreach (DeckCard characterInStage in player.GetCardsInLocation(GameLocation.Stage))
                        {
                            if(CheckForCardLabel(characterInStage, CardLabel.AlwaysUseGateTrigger))
                            {
                                willChooseTrigger = true;
                            }
                        }
                        if(willChooseTrigger)
                        {
                            chosenCard = ChooseCardToAddToHand(options);
                        }
                        else
                        {
                            int climaxesInHand = 0;
                            List<string> climaxNames = new List<string>();
                            foreach(DeckCard climaxInHand in player.hand.GetContents())
                            {
                                if(climaxInHand.IsClimax())
                                {
                                    climaxesInHand++;
                                    climaxNames.Add(climaxInHand.name);
                                }
                            }
                            bool levelUpClimax = false;
                            foreach(DeckCard card in options.ToArray())
                            {
                                if(card.IsClimax() && !climaxNames.Contains(card.name))
                                {
                                    int requiredLevel = GetValueFromCardLabel(card, CardLabel.ComboLevel);
                                    if(requiredLevel == 3 && player.level >= 2 || requiredLevel < 3 && player.level < requiredLevel + 1 && player.level < 3)
                                    {
                                        levelUpClimax = true;
                                    }
                                }
                            }
                            bool stockIsLow = player.deck.size < 20 && player.stock.CountClimax() + climaxesInHand > 2;
                            if((climaxesInHand == 0 || !stockIsLow && climaxesInHand <= 1) || levelUpClimax)
                            {
                                chosenCard = ChooseCardToAddToHand(options);
                            }
                            else
                            {
                                stopChoosing = true;//renders this while loop pointless
                                AILog("Chose not to add a climax with the gate trigger.");
                            }
                        }
                        //if so, choose a card. If not, chose not to use the gate trigger and set stopChoosing to true to end the loop.
                    }
                    else
                    {
                        AILog("Choice context AddToHand");
                        if(committedTargets.Count > 0)
                        {
                            chosenCard = ChooseCardToAddToHand(committedTargets);
                            AILog("Chose [" + chosenCard + "] from committedTargets.");
                        }
                        else if(betterOptions.Count > 0)
                        {
                            chosenCard = ChooseCardToAddToHand(betterOptions);
                            AILog("Chose [" + chosenCard + "] from betterOptions.");
                        }
                        else
                        {
                            chosenCard = ChooseCardToAddToHand(options);
                            AILog("Chose [" + chosenCard + "] from options.");
                        }
                    }
                    break;
                case AIChoiceContext.AddToOpponentsHand:
                    chosenCard = options.OrderByDescending(x => x.GetComboLevel(player))
						.ThenByDescending(x => x.CountCombo(player))
						.ThenByDescending(x => GetPriority(SectionName.ForceHandValue, x))
						.ThenBy(x => GetPriority(SectionName.LevelValue, x))
						.FirstOrDefault();
					break;
				case AIChoiceContext.Attacker:
					chosenCard = options.OrderByDescending(x => GetPriority(SectionName.StandbyValue, x))
						.ThenByDescending(x => GetPriority(SectionName.BackstageValue, x))
						.ThenByDescending(x => GetPriority(SectionName.DefenderValue, x))
						.ThenBy(x => GetPriority(SectionName.SearchValue, x))
						.FirstOrDefault();
					break;
				case AIChoiceContext.Bounce:
					break;
				case AIChoiceContext.CannotStand:
					chosenCard = options.OrderByDescending(x => x.GetComboLevel(player))
						.ThenByDescending(x => GetPriority(SectionName.StandbyValue, x))
						.ThenBy(x => GetPriority(SectionName.LevelValue, x))
						.FirstOrDefault();
					break;
				case AIChoiceContext.CanReverseOpponent:
					chosenCard = options.OrderByDescending(x => x.GetComboLevel(player))
						.ThenByDescending(x => x.CountCombo(player))
						.ThenByDescending(x => GetPriority(SectionName.ReverseOpponentValue, x))
						.ThenBy(x => GetPriority(SectionName.LevelValue, x))
						.FirstOrDefault();
					break;
				case AIChoiceContext.Discard:
					break;
				case AIChoiceContext.GainPower:
					//There's two decisions to make here.
					//1) Do I use my own power to break opponent's combo?
					//2) Which card do I use if I'm not using it on the opponent?
					int power = settings.value;
					if(player.game.turnPlayer == player)//My turn
					{
						chosenCard = options.OrderByDescending(x => x.GetLevel() > power)
							.ThenByDescending(x => x.WouldBeReversed(power))
							.ThenByDescending(x => x.GetComboLevel(player) != 3 && player.level >= 3)
							.ThenByDescending(x => x.position == CardPosition.Rest && x.CountCombo(player) > 0 && player.opponent.level < 3)
							.ThenByDescending(x => (player.game.phase == Phase.Attack || player.game.phase == Phase.Climax) && player.attackingCharacter && player.attackingCharacter.GetTriggerIcons().Contains(TriggerIcon.Bag))
							.ThenByDescending(x => x.IsClimax())
							.ThenBy(x => GetPriority(SectionName.LevelValue, x))
							.FirstOrDefault();
					}
					else if(player.game.phase == Phase.Attack || player.game.phase == Phase.Climax)
					{
						chosenCard = options.OrderByDescending(x => x.GetLevel() > power)
							.ThenByDescending(x => x.WouldBeReversed(power))
							.ThenByDescending(x => GetPriority(SectionName.LevelValue, x))
							.ThenBy(x => GetPriority(SectionName.ReverseOpponentValue, x))
							.FirstOrDefault();
					}
					else//their turn
					{
						chosenCard = options.OrderByDescending(x => x.GetLevel() > power)
							.ThenByDescending(x => x.WouldBeReversed(power))
							.ThenByDescending(x => GetPriority(SectionName.BackstageValue, x) > 0 && player.attackingCharacter != null && Math.Abs(GetPriority(SectionName.DefenderValue, player.attackingCharacter)) < GetPriority(SectionName.DefenderValue, x))
							.ThenByDescending(x => GetPriority(SectionName.DefenderValue, x))
							.ThenBy(x => GetPriority(SectionName.LevelValue, x))
							.FirstOrDefault();
					}
					break;
				case AIChoiceContext.GiveFreeEncore:
                    chosenCard = options.OrderByDescending(x => x.GetLevel() > settings.value)
                        .ThenByDescending(x => x.WouldBeReversed(settings.value))
                            .ThenByDescending(x => x.position == CardPosition.Rest && x.CountCombo(player) > 0)
							.ThenByDescending(x => x.GetLevel() <= settings.value)
							.ThenBy(x => GetPriority(SectionName.LevelValue, x))
							.FirstOrDefault();
					break;
				case AIChoiceContext.GiveReversePower:
					break;
				case AIChoiceContext.If:
					chosenCard = options.OrderByDescending(x => x.GetComboLevel(player))
						.ThenByDescending(x => x.CountCombo(player))
						.ThenByDescending(x => GetPriority(SectionName.SearchValue, x))
						.ThenBy(x => GetPriority(SectionName.LevelValue, x))
						.FirstOrDefault();
					break;
				case AIChoiceContext.KeepForMemory:
					break;
				case AIChoiceContext.LoseSoul:
					chosenCard = options.OrderByDescending(x => GetPriority(SectionName.SoulLossValue, x))
						.ThenByDescending(x => GetPriority(SectionName.HandValue, x))
						.ThenByDescending(x => GetPriority(SectionName.StockValue, x))
						.ThenBy(x => GetPriority(SectionName.LevelValue, x))
						.ThenByDescending(x => x.CountCombo(player))
						.ThenByDescending(x => GetPriority(SectionName.SearchValue, x))
						.ThenBy(x => GetPriority(SectionName.LevelValue, x))
						.FirstOrDefault();
					break;
				case AIChoiceContext.MemoryFaceDown:
					if(options[0].Networkowner == player)
					{
						chosenCard = options.OrderByDescending(x => x.CountCombo(player))
							.ThenByDescending(x => GetPriority(SectionName.MemoryValue, x))
							.ThenBy(x => GetPriority(SectionName.LevelValue, x))
							.FirstOrDefault();
					}
					break;
				case AIChoiceContext.MemoryFaceUp:
					break;
				case AIChoiceContext.MostThreatening:
					chosenCard = options.OrderByDescending(x => x.GetComboLevel(player))
						.ThenByDescending(x => x.CountCombo(player))
						.ThenByDescending(x => GetPriority(SectionName.StandbyValue, x))
						.ThenByDescending(x => GetPriority(SectionName.AttackerValue, x))
						.ThenBy(x => GetPriority(SectionName.LevelValue, x))
						.FirstOrDefault();
					break;
				case AIChoiceContext.MoveToBackStageOrOpponent:
					break;
				case AIChoiceContext.PlaceOnStageRested:
				case AIChoiceContext.PlaceOnStageStanding when player.game.phase == Phase.Encore || player.game.turnPlayer != player:
					//To make this easier, lets figure out what the lowest values currently are in each defending and backstage position and store them as integers.
					//Then, we select the highest priority character in all resting defending and backstage characters and subtract the value of the lowest match a couple if to Guard and Main.
					int lowestDefenderValue = 10000;
					if(player.GetCardsInLocation(GameLocation.CenterStage).Count < 3)
						lowestDefenderValue = 0;
					else
					{
						foreach(DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage))
						{
							if(player.attackingCharacter != card)
							{
								if(card.position != CardPosition.Stand)
								{
									int defenderValue = GetPriority(SectionName.DefenderValue, card);
									if(defenderValue < lowestDefenderValue)
										lowestDefenderValue = defenderValue;
								}
								if(card.position == CardPosition.Reverse)
									lowestDefenderValue = 0;
							}
						}
					}
					int lowestBackstageValue = 10000;
					if(player.GetCardsInLocation(GameLocation.BackStage).Count < 2)
						lowestBackstageValue = 0;
					else
					{
						foreach(DeckCard card in player.GetCardsInLocation(GameLocation.BackStage))
						{
							int backstageValue = GetPriority(SectionName.BackstageValue, card);
							if(backstageValue < lowestBackstageValue)
								lowestBackstageValue = backstageValue;
						}
					}
					AILog("Lowest defender value = " + lowestDefenderValue);
					AILog("Lowest backstage value = " + lowestBackstageValue);
					//Now we check
					chosenCard = options.Where(
						x => x.WouldBeReversed(GetExtraPowerFromFutureEffects(x)) == false
							&& x.CountCombo(player.opponent) == 0
							&& (
								x.position == CardPosition.Stand
								&& ((GetPriority(SectionName.BackstageValue, x) > lowestBackstageValue
									&& (x.CountCombo(player) > 0 || x.GetComboLevel(player) == 3))
									|| (player.hand.CountFriends(player.opponent.attackingCharacter) > 0
										&& player.opponent.level >= 3)
								)
								|| x.position != CardPosition.Stand
								&& (GetPriority(SectionName.DefenderValue, x) > lowestDefenderValue
								|| (GetPriority(SectionName.DefenderValue, x) > 0
									&& player.level < 3
									&& settings.context == AIChoiceContext.PlaceOnStageRested
									&& lowestDefenderValue <= 0))))
						.OrderByDescending(x => x.GetComboLevel(player))
						.ThenByDescending(x => x.CountCombo(player))
						.ThenByDescending(x => GetPriority(SectionName.DefenderValue, x))
						.ThenBy(x => GetPriority(SectionName.BackstageValue, x))
						.FirstOrDefault();
					if(chosenCard != null)
                    {
						AILog("Chose [" + chosenCard.name + "] with StandbyValue:" + GetPriority(SectionName.StandbyValue, chosenCard) + " BackstageValue:" + GetPriority(SectionName.BackstageValue, chosenCard) + " DefenderValue:" + GetPriority(SectionName.DefenderValue, chosenCard));
					}
                    else
                    {
						stopChoosing = true;
						AILog("AI Chose not to standby");
                    }
					break;
				case AIChoiceContext.PlaceOnStageStanding when player.game.turnPlayer == player && player.game.phase != Phase.Encore:
					chosenCard = options.OrderByDescending(x => x.CanAttackAnything())
						.ThenByDescending(x => !x.WouldBeReversed(GetExtraPowerFromFutureEffects(x)))
						.ThenByDescending(x => x.CountCombo(player.opponent) == 0)
						.First();
					break;
				case AIChoiceContext.Random:
					chosenCard = options.OrderByDescending(x => x.GetLevel() <= player.level)
						.ThenByDescending(x => x.GetLevel() <= player.level + 1)
						.FirstOrDefault();
					break;
				case AIChoiceContext.RefreshyWizard:
					break;
				case AIChoiceContext.RestAndMoveToBackstage:
					chosenCard = options.OrderByDescending(x => x.CountCombo(player))
						.ThenByDescending(x => x.GetComboLevel(player))
						.ThenByDescending(x => GetPriority(SectionName.BackstageValue, x))
						.ThenByDescending(x => GetPriority(SectionName.DefenderValue, x))
						.ThenByDescending(x => GetPriority(SectionName.StandbyValue, x))
						.ThenByDescending(x => x.GetComboLevel(player.opponent))
						.ThenByDescending(x => GetPriority(SectionName.SoulModifierValue, x))
						.ThenByDescending(x => GetPriority(SectionName.LevelValue, x))
						.ThenBy(x => GetPriority(SectionName.SearchValue, x))
						.FirstOrDefault();
					break;
				case AIChoiceContext.Reversed:
					chosenCard = options.OrderByDescending(x => x.HasFriendsInLocation(GameLocation.BackStage))
						.ThenByDescending(x => GetPriority(SectionName.BackstageValue, x) > 3)
						.ThenByDescending(x => x.GetLevel() <= player.level + 1)
						.ThenBy(x => GetPriority(SectionName.SearchValue, x))
						.FirstOrDefault();
					break;
				case AIChoiceContext.HandOrStage:
					break;
				case AIChoiceContext.Stand:
					chosenCard = options.OrderByDescending(x => x.CountCombo(player))
						.ThenByDescending(x => x.WouldBeReversed(GetExtraPowerFromFutureEffects(x)) == false)
						.ThenByDescending(x => x.GetComboLevel(player) > player.level)
						.ThenByDescending(x => GetPriority(SectionName.StandbyValue, x))
						.ThenBy(x => GetPriority(SectionName.SearchValue, x))
						.FirstOrDefault();
					break;
				case AIChoiceContext.Standby:
					break;
			}
			if(chosenCard == null && !stopChoosing)
			{
				chosenCard = options.OrderByDescending(x => x.GetLevel())
					.ThenBy(x => GetPriority(SectionName.SearchValue, x))
					.FirstOrDefault();
			}
			if(chosenCard != null)
			{
                AILog(string.Concat(new string[] { "[", (effectOwner == null ? "???" : effectOwner.name), "] chose [", chosenCard.name, "] with effect #", settings.effectNumber.ToString(), " SearchValue = ", GetPriority(SectionName.SearchValue, chosenCard).ToString() }));
				player.selectedCards.Add(chosenCard);
				options.Remove(chosenCard);
				betterOptions.Remove(chosenCard);
				committedTargets.Remove(chosenCard);
			}
		}
		if(effectOwner && CheckForCardLabel(effectOwner, CardLabel.AutoAssign, settings.effectNumber, out string autoAssignLabel))
		{
			foreach(DeckCard card in player.selectedCards)
			{
				if(card.Networkowner == player)
				{
					card.ApplyEffect(new AppliedEffect(AppliedEffectType.AILabel, autoAssignLabel, true, false));
				}
			}
		}
		if(player.selectedCards.Count > amount)
		{
			MainMenuSingleton.instance.ErrorMessage("AI Chose more targets than it was supposed to with " + settings.context);
		}
    }
}
