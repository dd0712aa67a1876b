/*
 * Runs an AI player for a card game from a text script. OnStartup normalizes the script's lines
 * once. The main phase then fills the stage by priority, runs the search acts listed in the
 * script's SearchActs section, and either plays a one-card combo or passes control to
 * MainPhaseActionLines. Card scores come from GetValueFromCard, and many calls pass the cards
 * already considered, so later cards are judged against earlier ones. tempReservedStock is shared
 * state that the combo and search-act code raise and lower around stock checks. A climax picked
 * during the main phase is kept in plannedClimax and played in the climax phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public partial class AIVersion5 : AI
{
	/// <summary>
	/// Script asset; when it is null, OnStartup reads the raw lines from AIFileLines instead.
	/// </summary>
	public TextAsset AIFile;
	/// <summary>
	/// Before OnStartup this holds the raw script when no asset is set; afterwards it holds the
	/// normalized lines: trimmed, with no comments, no blank lines, and each trailing "{" on a line
	/// of its own.
	/// </summary>
	public string[] AIFileLines;
	
	/// <summary>
	/// Index into the normalized AIFileLines of the "{" that opens the PowerSources block; see the
	/// trace in OnStartup.
	/// </summary>
	private int powerSourceStartLine;
	private int cardValuesStartLine;
	private int tempReservedStock;
	private DeckCard plannedClimax;
	/// <summary>
	/// Cleared at the start of each main phase; AIClimaxPhase reads it together with plannedClimax.
	/// </summary>
	private int plannedClimaxPowerBoost;
	/// <summary>
	/// OneCombo and OneComboSaveTwo last for at most one main phase, because DoOneCombo resets this
	/// to Normal and ChooseStrategy can downgrade it.
	/// </summary>
	private Strategy currentStrategy;

	protected override void OnStartup()
	{
		base.OnStartup();
		// Splitting on '\n' alone can leave a trailing '\r' on each line; the Trim below removes
		// it.
		string[] textLines = this.AIFile == null ? AIFileLines : AIFile.text.Split('\n');
		List<string> strippedLines = new List<string>();
		for (int i = 0; i < textLines.Length; i++)
		{
			string strippedLine = textLines[i].Trim();
			if (strippedLine.Contains("//"))
			{
				// Drops everything from the first "//" on, so a line that is only a comment
				// becomes empty and is skipped below.
				strippedLine = strippedLine.Substring(0, strippedLine.IndexOf("//")).Trim();
			}
			// The header test is case-insensitive, since ignoreCase is true and a null culture
			// means the current culture.
			if (strippedLine.StartsWith("PowerSources", true, null))
			{
				// Count + 1 is the index of the "{" that follows the header. For "PowerSources {"
				// at Count 7, index 7 gets "PowerSources" and index 8 gets "{". A header on its
				// own line followed by "{" on the next line also puts the brace at 8.
				this.powerSourceStartLine = strippedLines.Count + 1;
			}
			if (strippedLine.StartsWith("CardValues", true, null))
			{
				cardValuesStartLine = strippedLines.Count + 1;
			}
			if (strippedLine.Length > 0)
			{
				// The Length > 1 test keeps a lone "{" from being split into an empty line plus a
				// brace.
				if (strippedLine.EndsWith("{") && strippedLine.Length > 1)
				{
					strippedLines.Add(strippedLine.Substring(0, strippedLine.Length - 1).Trim());
					strippedLines.Add("{");
				}
				else
				{
					strippedLines.Add(strippedLine);
				}
			}
		}
		AIFileLines = strippedLines.ToArray();
		strippedLines.Clear();
	}

	/// <summary>
	/// Debug hotkeys: 0 logs hand-card values, 9 logs both compression predictions, and 8 logs
	/// predicted power in each center slot.
	/// </summary>
	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.Alpha0))
		{
			List<DeckCard> onStageCards = player.GetCardsInLocation(GameLocation.Stage, null);
			var hand = player.GetCardsInLocation(GameLocation.Hand, null);
			foreach (DeckCard card in hand)
			{
				UnityEngine.Debug.Log("For "+card.name);
				UnityEngine.Debug.Log("Hand = "+GetValueFromCard(card, CardValue.Hand, onStageCards));
				UnityEngine.Debug.Log("Backstage = " + GetValueFromCard(card, CardValue.Backstage, onStageCards));
				// Each hand card is added after it is logged, so the next card is valued with the
				// earlier hand cards counted as already on stage.
				onStageCards.Add(card);
			}
		}

		if(Input.GetKeyDown(KeyCode.Alpha9))
		{
			UnityEngine.Debug.Log("Predict AI's compression: "+PredictMyCompression());
			UnityEngine.Debug.Log("Predict opponent's compression: " + PredictOpponentCompression());
		}

		if(Input.GetKeyDown(KeyCode.Alpha8))
		{
			UnityEngine.Debug.Log("For cards on stage.");
			var onStage = player.GetCardsInLocation(GameLocation.Stage);
			foreach (DeckCard card in onStage)
			{
				UnityEngine.Debug.Log("For " + card.name + ":");
				UnityEngine.Debug.Log("Left "+PredictPowerInSlot(card, player.leftCenterStage));
				UnityEngine.Debug.Log("Middle "+PredictPowerInSlot(card, player.middleCenterStage));
				UnityEngine.Debug.Log("Right "+PredictPowerInSlot(card, player.rightCenterStage));
			}
			UnityEngine.Debug.Log("For cards in hand.");
			var hand = player.GetCardsInLocation(GameLocation.Hand);
			foreach (DeckCard card in hand)
			{
				if(card.IsCharacter())
				{
					UnityEngine.Debug.Log("For " + card.name + " in hand:");
					UnityEngine.Debug.Log("Left "+PredictPowerInSlot(card, player.leftCenterStage));
					UnityEngine.Debug.Log("Middle "+PredictPowerInSlot(card, player.middleCenterStage)); 
					UnityEngine.Debug.Log("Right "+PredictPowerInSlot(card, player.rightCenterStage));
				}
			}
		}
	}

	/// <summary>
	/// Returns the cards to discard, which are all the options that are not kept.
	/// </summary>
	public override List<DeckCard> ChooseCardsToDiscardAtStart(List<DeckCard> options)
	{
		List<DeckCard> discarded = new List<DeckCard>();
		List<DeckCard> previousOptions = new List<DeckCard>();
		// Counts every level-0 character among the options, whether or not it is kept later.
		int level0Count = 0;
		foreach(DeckCard card in options)
		{
			if(card.IsCharacter() && card.GetIdentity().level == 0)
		  	{
				level0Count++;
			}
		}

		int keptCount = 0;
		foreach (DeckCard card in options)
		{
			bool keep = false;

			// A level-0 character is kept when its Hand value, computed against an empty list, is
			// above 100.
			if(card.IsCharacter() && card.GetIdentity().level == 0 && GetValueFromCard(card, CardValue.Hand, new List<DeckCard>()) > 100 )
			{
				keep = true;
			}
			else if(GetValueFromCard(card, CardValue.Hand, previousOptions) > 500 && level0Count >= 3 && keptCount < 2)
			{
				keep = true;
				keptCount++;
			}

			if (!keep)
			{
				discarded.Add(card);
			}
			// Every option is added, kept or not, so each later card is valued against all the
			// cards before it.
			previousOptions.Add(card);
		}
		return discarded;
	}

	public override IEnumerator AIMainPhase()
	{
		// Each level-0 character in hand is paid for and placed while GetStageSlots(true, true,
		// false) still returns a slot.
		foreach(DeckCard card in player.hand.GetContents())
		{
			if(card.IsCharacter() && card.GetIdentity().level == 0 && player.GetStageSlots(true, true, false).Count > 0)
			{
				yield return StartCoroutine(player.PayStock(card.GetCost(null)));
				yield return StartCoroutine(player.PlaceCardOnStage(card, ChooseSlotToPlaceCard(card, player.GetStageSlots(true, true, false), false), false, null, null, false));
			}
		}
		bool mayUseSearchActs = true;
		bool doNormalStuffForAiForUsingSearchActs = true;
		// The climax plan is cleared each main phase, so AIClimaxPhase only acts on a plan made
		// during this phase.
		plannedClimax = null;
		plannedClimaxPowerBoost = 0;
		
		while (true)
		{
			// This test uses the strategy from before ChooseStrategy runs. A phase that starts in
			// one-combo mode skips the fill step even if ChooseStrategy then falls back to Normal.
			if(currentStrategy != Strategy.OneCombo && currentStrategy != Strategy.OneComboSaveTwo)
			{
				yield return StartCoroutine(PriorityModeFillStage());
			}

			ChooseStrategy();
			if(mayUseSearchActs)
			{
				yield return StartCoroutine(DoSearchActs());
			}

			if (doNormalStuffForAiForUsingSearchActs)
			{
				if (currentStrategy == Strategy.OneCombo || currentStrategy == Strategy.OneComboSaveTwo)
				{
					yield return StartCoroutine(DoOneCombo());
				}
				else
				{
					yield return StartCoroutine(MainPhaseActionLines());
				}
			}

			// The loop body ends here, so it runs a single pass.
			yield break;
		}
	}

	/// <summary> keeps a one-combo strategy, set by a Strategy(OneCombo, card name) command, only while its combo card is on stage or in hand and a climax is in hand </summary>
	private void ChooseStrategy()
	{
		if (currentStrategy != Strategy.OneCombo && currentStrategy != Strategy.OneComboSaveTwo)
		{
			return;
		}
		// Looks for the combo card by name, ignoring case, in both the stage and the hand.
		bool haveComboCard = player.GetCardsInLocation(GameLocation.Stage).Concat(player.hand.GetContents()).Any(card => card.name.ToLower() == strategyString.ToLower());
		if (!haveComboCard || !player.hand.GetContents().Any(card => card.IsClimax()))
		{
			currentStrategy = Strategy.Normal;
		}
	}

	/// <summary> coroutine: plays the strategy's combo character to the center stage and plans a climax to go with it, once. OneComboSaveTwo keeps 2 stock aside </summary>
	private IEnumerator DoOneCombo()
	{
		// Assigns the reserve outright and does not add to it; it stays 2 or 0 after this method
		// ends.
		tempReservedStock = currentStrategy == Strategy.OneComboSaveTwo ? 2 : 0;
		List<DeckCard> onStage = player.GetCardsInLocation(GameLocation.Stage);
		DeckCard comboCard = player.hand.GetContents().FirstOrDefault(card => card.name.ToLower() == strategyString.ToLower() && card.IsCharacter() && card.CanPlayFromHand());
		// The combo character is played only when no card of that name is already on stage and
		// PlayingCharacterIsResourceSafe allows it.
		if (comboCard != null && !onStage.Any(card => card.name.ToLower() == strategyString.ToLower()) && PlayingCharacterIsResourceSafe(comboCard))
		{
			CardZone zone = ChooseSlotToPlaceCard(comboCard, player.GetStageSlots(false, true, false, true, null), false);
			if (zone != null)
			{
				yield return StartCoroutine(player.PayStock(comboCard.GetCost(null)));
				yield return StartCoroutine(player.PlaceCardOnStage(comboCard, zone, false, null, null, false));
				// Lets queued game effects from the placement resolve before the climax is chosen.
				yield return StartCoroutine(player.game.CheckQueue());
			}
		}
		// Only climaxes that match the player's colors count, and the one with the highest PlayCx
		// value is chosen.
		DeckCard climax = player.hand.GetContents().Where(card => card.IsClimax() && player.HasMatchingColor(card)).OrderByDescending(card => GetValueFromCard(card, CardValue.PlayCx, onStage)).FirstOrDefault();
		if (climax != null && !player.climaxBlocked)
		{
			PlanClimax(climax);
		}
		// Resetting here keeps the combo from running again in later main phases.
		currentStrategy = Strategy.Normal;
	}


	/// <summary>
	/// Coroutine: each pass builds a list of candidate acts and plays, carries out one of them, and
	/// repeats. It stops when the stage holds five cards or no candidate is left.
	/// </summary>
	IEnumerator PriorityModeFillStage()
	{
		bool done = false;
		while (!done)
		{
			yield return new WaitForEndOfFrame();
			// The backstage counts as open while it holds fewer than two cards.
			bool backstageIsOpen = player.GetCardsInLocation(GameLocation.BackStage).Count < 2;

			if(player.GetCardsInLocation(GameLocation.Stage).Count == 5)
			{
				done = true;
				break;
			}
			List<PriorityResult> results = new List<PriorityResult>();
			List<DeckCard> onStageCards = new List<DeckCard>();
			foreach(DeckCard card in player.GetCardsInLocation(GameLocation.Stage))
			{
				// Starting at 0 with a strict greater-than means an act needs a positive
				// ActPriority to be picked; an actNumber of -1 means no act qualified.
				int maxActPriority = 0;
				int actNumber = -1;
				List<CardAction> actions = card.GetActionList(false, player);

				foreach(CardAction action in actions)
				{
					if(action.actionType == CardActionType.UseAct && MayUseAct(card, action.actNumber))
					{
						int priority = GetValueFromCardEffect(card, EffectValue.ActPriority, card, CardSection.Act, action.actNumber);
						if(priority > maxActPriority)
						{
							actNumber = action.actNumber;
							maxActPriority = priority;
						}
					}
				}

				if(actNumber >= 0)
				{
					PriorityResult actResult = new PriorityResult(card);
					actResult.actNumber = actNumber;
					actResult.actPriority = maxActPriority;
					results.Add(actResult);
				}
				onStageCards.Add(card);
			}


			foreach(DeckCard card in player.hand.GetContents())
			{
				if(card.IsCharacter() && card.CanPlayFromHand())
				{
					// A character prefers backstage when its Backstage value beats its CenterStage
					// value.
					bool preferBackstage = GetValueFromCard(card, CardValue.Backstage, onStageCards) > GetValueFromCard(card, CardValue.CenterStage, onStageCards);

					int playPriority = GetValueFromCard(card, CardValue.PlayPriority, onStageCards);
					if(preferBackstage && !backstageIsOpen)
					{
						// If the backstage is full, a character that prefers it has its priority
						// halved with integer division, so 301 becomes 150 and -1 stays negative
						// and is left out.
						playPriority = playPriority / 2;
					}
				
					// Characters are accepted at priority 0 or more, while events below need more
					// than 0.
					if(playPriority >= 0)
					{
						PriorityResult result = new PriorityResult(card);
						result.playPriority = playPriority;
						result.preferBackstage = preferBackstage;
						results.Add(result);
					}
				}
				if(card.IsEvent() && card.CanPlayFromHand())
				{
					int playPriority = GetValueFromCard(card, CardValue.PlayPriority, onStageCards);
					if(playPriority > 0)
					{
						PriorityResult result = new PriorityResult(card);
						result.playPriority = playPriority;
						results.Add(result);
					}
				}
				// Every hand card, playable or not, is added, so later hand cards are valued with
				// earlier ones treated as already on stage.
				onStageCards.Add(card);
			}

			// Candidates are sorted by the larger of their play and act priorities, and the first
			// one after sorting is acted on.
			var sortedResults = results.OrderBy(result => Mathf.Max(result.playPriority, result.actPriority));
			if(sortedResults.Count() > 0)
			{
				PriorityResult chosenResult = sortedResults.First();
				// An on-stage candidate came from the act scan; any other came from the hand.
				if (chosenResult.card.onStage)
				{
					List<CardAction> actions = chosenResult.card.GetActionList(false, player);
					foreach (CardAction action in actions)
					{
						if (action.actionType == CardActionType.UseAct && action.actNumber == chosenResult.actNumber)
						{
							// The usage is recorded before the act runs, for MayUseAct to consult
							// later.
							RecordActUsage(chosenResult.card.name, chosenResult.actNumber);
							yield return StartCoroutine(player.UseAct(chosenResult.card, action.actEffect));
						}

					}
				}
				else
				{
					if (chosenResult.card.IsCharacter())
					{
						DeckCard chara = chosenResult.card;
						if(chara.CanPlayFromHand())
						{
							var emptyBackstageZones = player.GetStageSlots(true, false, true, true, null);
							var emptyCenterstageZones = player.GetStageSlots(true, true, false, true, null);
							CardZone chosenZone;

							// The preferred area is tried first, and the other area is the
							// fallback when the preferred one has no empty slot.
							if (chosenResult.preferBackstage)
							{
								if(emptyBackstageZones.Count > 0)
								{
									chosenZone = emptyBackstageZones[UnityEngine.Random.Range(0,emptyBackstageZones.Count-1)];
								}
								else
								{
									chosenZone = emptyCenterstageZones[UnityEngine.Random.Range(0,emptyCenterstageZones.Count-1)];
								}
							}
							else
							{
								if(emptyCenterstageZones.Count > 0)
								{
									chosenZone = emptyCenterstageZones[UnityEngine.Random.Range(0,emptyCenterstageZones.Count-1)]; 
								}
								else
								{
									chosenZone = emptyBackstageZones[UnityEngine.Random.Range(0,emptyBackstageZones.Count-1)]; 
								}
							}
							
							if(chosenZone != null)
							{
								yield return StartCoroutine(player.PayStock(chara.GetCost(null)));
								yield return StartCoroutine(player.PlaceCardOnStage(chara, chosenZone, false, null, null, false));
							}
						}						
					}
					if(chosenResult.card.IsEvent())
					{
						yield return StartCoroutine(player.PlayEvent(chosenResult.card));
					}
				}
			}
			else
			{
				done = true;
			}
		}

		yield break;
	}
	
	IEnumerator DoSearchActs()
	{
		UnityEngine.Debug.Log("Do search acts.");
		bool addReserve = false;
		// At a compression of 0.25 or more, the brainstorm acts are tried before the plain rest
		// acts.
		float compression = PredictMyCompression();
		if(compression >= 0.25f)
		{
			addReserve = true;
		}
		List<SearchActType> actTypeOrder = new List<SearchActType>();
		if(addReserve)
		{
			// The low-value threshold grows with level: 151 at level 0 and 451 at level 2.
			if(HasLowValueCardInHand(150*(player.level+1)+1))
			{
				actTypeOrder.Add(SearchActType.BrainstormPay1);
				actTypeOrder.Add(SearchActType.BrainstormRestSelf);
				actTypeOrder.Add(SearchActType.BrainstormRest2);
			}
			else
			{
				actTypeOrder.Add(SearchActType.BrainstormRestSelf);
				actTypeOrder.Add(SearchActType.BrainstormRest2);
			}
		}
		actTypeOrder.Add(SearchActType.RestSelf);
		actTypeOrder.Add(SearchActType.Rest2);
		
		if(!addReserve)
		{
			if(HasLowValueCardInHand(150*(player.level+1)+1))
			{
				actTypeOrder.Add(SearchActType.BrainstormPay1);
				actTypeOrder.Add(SearchActType.BrainstormRestSelf);
				actTypeOrder.Add(SearchActType.BrainstormRest2);
			}
			else
			{
				actTypeOrder.Add(SearchActType.BrainstormRestSelf);
				actTypeOrder.Add(SearchActType.BrainstormRest2);
			}
		}
		// Makes sure BrainstormPay1 is in the order. It is missing only in the no-low-value
		// branches, so there it goes last. For example, at compression 0.3 with no low-value card
		// the order is BrainstormRestSelf, BrainstormRest2, RestSelf, Rest2, BrainstormPay1.
		if(!actTypeOrder.Contains(SearchActType.BrainstormPay1))
		{
			actTypeOrder.Add(SearchActType.BrainstormPay1);
		}

		List<string> section = FindFileSection(FileSection.SearchActs);
		
		// First half: for each act type in order, the matching script entries "Type(actNumber,
		// card name)" are checked against characters already on stage.
		foreach (SearchActType searchActType in actTypeOrder)
		{
			foreach (string line in section)
			{
				int indexOfParens = line.IndexOf("(");
				if (indexOfParens > 0)
				{
					string parensInsides = GetInsideOfParentheses(line, indexOfParens);
					SearchActType currentType;
					if (Enum.TryParse(line.Substring(0, indexOfParens), out currentType) && currentType == searchActType)
					{
						var linesLinesEntries = SplitAtCommas(parensInsides);
						int actNumber = int.Parse(linesLinesEntries[0]);
						string cardName = RemoveEscapeCharactersFromCardName(linesLinesEntries[1]);

						foreach (DeckCard card in player.GetCardsInLocation(GameLocation.Stage))
						{

							if (card.name.ToLower() == cardName.ToLower())
							{
								UnityEngine.Debug.Log("Found a " + cardName);

								var actions = card.GetActionList(false, player);
								UnityEngine.Debug.Log("Looking for act number " + actNumber);
								foreach (CardAction action in actions)
								{
									UnityEngine.Debug.Log("ActionType: " + action.actionType);
									UnityEngine.Debug.Log(" Act Number: " + action.actNumber);
									// The script's act numbers are one less than action.actNumber,
									// so an entry "RestSelf(0, Name)" matches the act whose
									// actNumber is 1.
									if (action.actionType == CardActionType.UseAct && action.actNumber - 1 == actNumber)
									{
										UnityEngine.Debug.Log("Found a character with this act effect on the stage and it can be used. SearchActType = " + searchActType);
										bool searchActTypeCondition = false;

										if(searchActType == SearchActType.BrainstormPay1)
										{
											if (player.stock.size >= TotalSavedStock())
											{
												searchActTypeCondition = true;
											}
										}

										if (searchActType == SearchActType.BrainstormRestSelf || searchActType == SearchActType.RestSelf)
										{
											// The reserve is raised by one only while the stock
											// check runs and is lowered again at the end of the
											// block, so the field is unchanged afterwards.
											tempReservedStock += 1;
											// Brainstorm variants also need PredictMyCompression()
											// above 0; plain RestSelf skips that test.
											if(searchActType != SearchActType.BrainstormRestSelf || PredictMyCompression() > 0)
											{
												// Resting one character must still leave at least
												// two potential attackers.
												if (EvaluateNumber("PotentialAttackers", card) >= 2 && player.stock.size >= TotalSavedStock())
												{
													searchActTypeCondition = true;
												}
											}
											else
											{
												UnityEngine.Debug.Log("Not using brainstorm since there are no climax left in deck.");
											}
											tempReservedStock -= 1;
										}

										if (searchActType == SearchActType.BrainstormRest2 || searchActType == SearchActType.Rest2)
										{
											tempReservedStock += 1;
											// Resting two characters needs at least three
											// potential attackers.
											if (EvaluateNumber("PotentialAttackers", card) >= 3)
											{
												if(searchActType != SearchActType.BrainstormRest2 || PredictMyCompression() > 0)
												{
													if (player.stock.size >= TotalSavedStock())
													{
														searchActTypeCondition = true;
													}
													else
													{
														UnityEngine.Debug.Log("not enough saved stock for rest 2 act");
													}
												}
												else
												{
													UnityEngine.Debug.Log("not using brainstorm rest 2 since there are no climax left in deck");
												}
											}
											else
											{
												UnityEngine.Debug.Log("Not using rest 2 act because there would be too few possible attackers afterwards");
											}
											tempReservedStock -= 1;
										}

										if (searchActTypeCondition)
										{
											if(MayUseAct(card, actNumber))
											{
												RecordActUsage(card.name, actNumber);
												UnityEngine.Debug.Log("Using act in the act for cards section");
												yield return StartCoroutine(player.UseAct(card, action.actEffect));
											}
											else
											{
												UnityEngine.Debug.Log("The AI would use act here but MayUseAct returned false.");
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		// Second half: characters in hand that the script lists are played so that their acts can
		// be used.
		UnityEngine.Debug.Log("Second half of DoSearchActs");
		foreach (SearchActType searchActType in actTypeOrder)
		{
			foreach (string line in section)
			{
				int indexOfParens = line.IndexOf("(");
				if (indexOfParens > 0)
				{
					string parensInsides = GetInsideOfParentheses(line, indexOfParens);
					SearchActType currentType;
					if (Enum.TryParse(line.Substring(0, indexOfParens), out currentType) && currentType == searchActType)
					{
						var linesLinesEntries = SplitAtCommas(parensInsides);
						int actNumber = int.Parse(linesLinesEntries[0]);
						string cardName = RemoveEscapeCharactersFromCardName(linesLinesEntries[1]);

						foreach (DeckCard card in player.hand.GetContents())
						{

							if (card.IsCharacter() && card.name.ToLower() == cardName.ToLower() && card.CanPlayFromHand())
							{
								UnityEngine.Debug.Log("Found a " + cardName + " in hand.");
								
								bool searchActTypeCondition = false;
								// The card's own cost is reserved during the checks unless
								// ResourceIsSavedForPlayingCard already covers it. The addition is
								// undone at the matching step below, so the net change is zero.
								if (!ResourceIsSavedForPlayingCard(card))
								{
									tempReservedStock += card.GetCost(null);
								}

								// These checks use a strict greater-than, unlike the first half,
								// because the stock must still cover the character's cost.
								if (searchActType == SearchActType.BrainstormPay1 && player.stock.size > TotalSavedStock())
								{
									searchActTypeCondition = true;
								}

								if(searchActType == SearchActType.BrainstormRestSelf || searchActType == SearchActType.RestSelf)
								{
									tempReservedStock += 1;
									if((searchActType != SearchActType.BrainstormRestSelf || PredictMyCompression() > 0) && EvaluateNumber("PotentialAttackers", card) >= 2 && player.stock.size > TotalSavedStock())
									{
										searchActTypeCondition = true;
									}
									tempReservedStock -= 1;
								}

								if (searchActType == SearchActType.BrainstormRest2 || searchActType == SearchActType.Rest2)
								{
									tempReservedStock += 1;
									if (EvaluateNumber("PotentialAttackers", card) >= 3)
									{
										if(searchActType != SearchActType.BrainstormRest2 || PredictMyCompression() > 0)
										{
											if (player.stock.size > TotalSavedStock())
											{
												searchActTypeCondition = true;
											}
										}
									}
									tempReservedStock -= 1;
								}

								if (!ResourceIsSavedForPlayingCard(card))
								{
									tempReservedStock -= card.GetCost(null);
								}
								if (searchActTypeCondition)
								{
									if (MayUseAct(card, actNumber))
									{
										List<DeckCard> onStageCards = player.GetCardsInLocation(GameLocation.Stage);
										if(onStageCards.Count(a => true) < 5)
										{
											UnityEngine.Debug.Log("Playing character to use its act. "+card.name);
											var emptyZones = player.GetOpenStagePositions();
											yield return StartCoroutine(player.PayStock(card.GetCost(null)));
											yield return StartCoroutine(player.PlaceCardOnStage(card, emptyZones[UnityEngine.Random.Range(0, emptyZones.Count)], false, null, null, false));
											yield return StartCoroutine(player.game.CheckQueue());
										}
										else
										{
											// Candidates are ranked by weight: 4 if overplayable,
											// 2 if rested, 1 if free. A rested free card scores 3
											// and loses to one in overplayableCharacters, which
											// scores at least 4. Ties are broken by OverplayValue.
											var overplaySorted = onStageCards.Where(overplay => overplayableCharacters.Contains(overplay) || overplay.position == CardPosition.Rest || overplay.GetCost(null) == 0).OrderByDescending(overplay => (overplayableCharacters.Contains(overplay)?4:0)+(overplay.position == CardPosition.Rest?2:0)+(overplay.GetCost(null)==0?1:0)).ThenByDescending(overplay => GetValueFromCard(overplay, CardValue.OverplayValue, onStageCards));
											if(overplaySorted.Count() > 0)
											{
												UnityEngine.Debug.Log("Playing character to use its act. (overplay) "+card.name);
												yield return StartCoroutine(player.PayStock(card.GetCost(null)));
												yield return StartCoroutine(player.PlaceCardOnStage(card, overplaySorted.First().location, false, null, null, false));
												yield return StartCoroutine(player.game.CheckQueue());
											}
										}
										
										onStageCards = player.GetCardsInLocation(GameLocation.Stage);
										if (searchActType == SearchActType.BrainstormRest2 || searchActType == SearchActType.Rest2)
										{
											// A Rest2 act needs another standing character with a
											// RestPriority of at least 500. When there is none and
											// the stage has room, a character is played as a
											// target.
											var restTarget = onStageCards.Where(other => other != card && other.position == CardPosition.Stand && GetValueFromCard(other, CardValue.RestPriority, onStageCards) >= 500).OrderByDescending(other => GetValueFromCard(other, CardValue.RestPriority, onStageCards)).FirstOrDefault();
											if(restTarget == null && onStageCards.Count() < 5)
											{
												yield return StartCoroutine(PlayGenericRestTarget());
											}
										}


										// The card can still be in hand here if neither placement
										// branch could run.
										if(card.onStage)
										{
											var actions = card.GetActionList(false, player);
											foreach (CardAction action in actions)
											{
												if (action.actionType == CardActionType.UseAct && action.actNumber - 1 == actNumber)
												{
													UnityEngine.Debug.Log("Use the act.");
													RecordActUsage(card.name, actNumber);
													yield return StartCoroutine(player.UseAct(card, action.actEffect));
												}
											}
										}
										else
										{
											UnityEngine.Debug.Log("Card is not on stage (what?)");
										}
									}
									else
									{
										UnityEngine.Debug.Log("Act prevented by MayUseAct");
									}
								}
							}
						}
					}
				}
			}
		}

		// Rested center-stage characters that can move are swapped into open backstage slots, each
		// of which is used once and removed from the list.
		var openBackstage = player.GetStageSlots(true, false, true, true, null);

		foreach (DeckCard card in player.GetCardsInLocation(GameLocation.CenterStage))
		{
			if (openBackstage.Count > 0 && card.position == CardPosition.Rest && card.CanMove())
			{
				yield return StartCoroutine(CardZone.SwapContents(card.location, openBackstage[0]));
				openBackstage.RemoveAt(0);
			}
		}


		yield break;
	}

	/// <summary>
	/// Coroutine: plays the resource-safe hand character with the highest Backstage value, either
	/// into an open position or over a chosen overplay target.
	/// </summary>
	IEnumerator PlayGenericRestTarget()
	{
		var onStage = player.GetCardsInLocation(GameLocation.Stage);
		var options = player.hand.GetContents().Where(card => card.IsCharacter() && card.CanPlayFromHand() && PlayingCharacterIsResourceSafe(card)).OrderByDescending(card => GetValueFromCard(card, CardValue.Backstage, onStage)).ToList();
		if(options.Count() > 0)
		{

			if(onStage.Count(a => true) < 5)
			{
				var emptyZones = player.GetOpenStagePositions();
				yield return StartCoroutine(player.PayStock(options.First().GetCost(null)));
				yield return StartCoroutine(player.PlaceCardOnStage(options.First(), emptyZones[UnityEngine.Random.Range(0, emptyZones.Count)], false, null, null, false));
				UnityEngine.Debug.Log("Play character as generic rest target. "+options.First().name);
			}
			else
			{
				var overplayTarget = ChooseOverplayTarget(null, options.First());
				if(overplayTarget)
				{
					yield return StartCoroutine(player.PayStock(options.First().GetCost(null)));
					yield return StartCoroutine(player.PlaceCardOnStage(options.First(), overplayTarget.location, false, null, null, false));
					UnityEngine.Debug.Log("Play character as generic rest target. (overplay) "+options.First().name);
				}
			}
		}
	}

	/// <summary>
	/// Picks the card to play over, skipping excludedCard and anything not overplayable. Cards with
	/// an ElderCard value come first, then higher OverplayValue, then lower StageValue. The result
	/// is null when no card qualifies.
	/// </summary>
	DeckCard ChooseOverplayTarget(DeckCard excludedCard, DeckCard playedCard)
	{
		var onStageCards = player.GetCardsInLocation(GameLocation.Stage);
		OverplayTargetKeys keys = new OverplayTargetKeys { ai = this, excludedCard = excludedCard, playedCard = playedCard, onStage = onStageCards };
		var overplayTarget = onStageCards.Where(card => card != excludedCard).Where(card => overplayableCharacters.Contains(card)).OrderByDescending(card => HasValueFromCard(card, CardValue.ElderCard, onStageCards)).ThenByDescending(card => GetValueFromCard(card, CardValue.OverplayValue, onStageCards)).ThenBy(keys.StageValue);
		return overplayTarget.FirstOrDefault();
	}

	/// <summary> true iff the AI file gives the card a positive value (values such as ElderCard default to 0) </summary>
	bool HasValueFromCard(DeckCard card, CardValue value, List<DeckCard> alreadyChecked)
	{
		return GetValueFromCard(card, value, alreadyChecked) > 0;
	}

	public override IEnumerator AIClimaxPhase()
	{
		// A plan whose card has left the hand only logs a warning and is not played.
		if(plannedClimax != null && plannedClimax.location != player.hand)
		{
			UnityEngine.Debug.LogWarning("The planned climax is no longer in the AI player's hand.");
		}
		if (plannedClimax != null && plannedClimax.location == player.hand)
		{
			yield return StartCoroutine(player.PlayClimax(plannedClimax, false));
		}
	}

	public override IEnumerator AICounterStep(DeckCard attacker, DeckCard defender)
	{
		// The counter step is carried out by a CounterStepRoutine object returned as the
		// enumerator; it starts at state 0 and holds the attacker, the defender and this AI.
		return new CounterStepRoutine(0) { attacker = attacker, defender = defender, ai = this };
	}

	/// <summary> order of the counters in hand for the counter step: lowest BackupPriority first </summary>
	private int BackupPriority(DeckCard card)
	{
		return GetValueFromCard(card, CardValue.BackupPriority);
	}
	
	
}
