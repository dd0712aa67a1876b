/*
 * Reads per-card tuning values and tags from a brace-nested text file held in AIFileLines,
 * beginning at cardValuesStartLine, and evaluates the condition expressions written in that file
 * against live game state. GetValueFromCardEffect and CheckCardForTag walk the file the same way:
 * section headers sit at depth 0, card names at depth 1, and If(...) guards and effect sections
 * sit below them, with any block that does not apply skipped until its closing brace. Each If
 * condition goes to TestIfStatement, which splits it on &&, || and comparison operators and passes
 * each operand to EvaluateNumber. EvaluateNumber resolves literals, user variables, functions
 * handed to SolveIfFunction, and named game readings such as stock, levels, attacker counts and
 * climax fractions. GetParenthesisLevel and GetInsideOfParentheses supply the nesting arithmetic
 * that both the file walker and the expression parser depend on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class AIVersion5: AI
{
	/// <summary>
	/// Returns the integer assigned to `value` inside the effect section that matches `section`,
	/// effectNumber and givenEffectNumber, within the block named after cardGivingEffect. If none
	/// is found it returns -1. If guards inside the matched effect section are tested against
	/// `card`, and guards outside it against cardGivingEffect. A jokerchange Unique line can return
	/// 0 or 1 before any section is reached.
	/// </summary>
	int GetValueFromCardEffect (DeckCard card, EffectValue value, DeckCard cardGivingEffect, CardSection section, int effectNumber = 0, int givenEffectNumber = 0)
	{
		// -1 is the "not found" result; a later matching assignment overwrites an earlier one, so
		// the last one in the file wins.
		int foundValue = -1;
		int currentParenthesisLevel = 0;
		// Depth whose closing brace ends the current exclusion; a skipped block is entered one
		// level deeper than this.
		int curentSectionExculdingParenthesisLevel = 0;
		bool excludingSection = false;
		bool excludingParenthesis = false;
		Stack<bool> excludingParenthesisStack = new Stack<bool> ();
		bool parsingCardSection = false;
		// Depth recorded when a matching effect section header is read; the brace that returns to
		// it ends value collection.
		int returnToParenthesisLevel = -1;

		for (int i = cardValuesStartLine; i < AIFileLines.Length; i++) 
		{
			string currentLine = AIFileLines[i];

			FileSection newSection;
			// Header lines are recognised only at depth 0, so a line inside a block that happens
			// to match a FileSection name is not treated as a new section.
			if (currentParenthesisLevel == 0 && System.Enum.TryParse (currentLine, true, out newSection) && newSection != FileSection.CardValues) 
			{
				excludingSection = true;
				curentSectionExculdingParenthesisLevel = 0;
			} 
			else if (currentLine == "{") 
			{
				currentParenthesisLevel += 1;
				// The stack is kept in step with braces so every "}" has a matching entry to pop.
				excludingParenthesisStack.Push (excludingParenthesis);
			} 
			else if (currentLine == "}") 
			{
				currentParenthesisLevel -= 1;
				if (currentParenthesisLevel < 0) 
				{
					Debug.LogError ("Unexpected } in AI file");
				}

				excludingParenthesis = excludingParenthesisStack.Pop ();

				if (curentSectionExculdingParenthesisLevel == currentParenthesisLevel) 
				{
					excludingSection = false;
				}
				if (currentParenthesisLevel == returnToParenthesisLevel) 
				{
					parsingCardSection = false;
				}
			} 
			else if (!excludingSection) 
			{
				// At depth 1 the only meaningful lines are card names; a name that differs
				// case-insensitively excludes everything until the brace depth returns to 1.
				if (currentParenthesisLevel == 1) 
				{
					if (currentLine.ToLower() != cardGivingEffect.name.ToLower()) 
					{
						excludingSection = true;
						curentSectionExculdingParenthesisLevel = currentParenthesisLevel;
					} 
					else 
					{
						Debug.Log ("Found section for " + card.name);
					}
				}
				else
				{
					int openParenthesis = currentLine.IndexOf ("(");
					// Requiring an index above 0 ignores lines that begin with "(" and lines with
					// no parenthesis at all.
					if (openParenthesis > 0) 
					{
						string unparsedParameters = GetInsideOfParentheses (currentLine, openParenthesis);
						EffectFunction function;
						CardSection cardSection;

						if (System.Enum.TryParse (currentLine.Substring (0, openParenthesis), true, out function))
						{
							if (function == EffectFunction.If) 
							{
								if (TestIfStatement(unparsedParameters, (parsingCardSection ? card : cardGivingEffect)))
								{
									excludingParenthesis = false;
									continue;
								}
								else
								{
									// A failed guard excludes from this depth; the block after it
									// opens one level deeper. For example, an If at depth 2 is
									// followed by "{" to depth 3, and its "}" back to 2 turns
									// reading back on.
									excludingSection = true;
									curentSectionExculdingParenthesisLevel = currentParenthesisLevel;
									excludingParenthesis = true;
									continue;
								}
							}
							else if (parsingCardSection && function == EffectFunction.Unique)
							{
								// Get jokerchange function parameters
								int param2start = unparsedParameters.IndexOf ("(");
								if (param2start > 0)
								{
									List<string> funcParams = SplitAtCommas (GetInsideOfParentheses (unparsedParameters, param2start));

									// Only a jokerchange call asked for EffectValue.Answer returns
									// early here; any other Unique line falls through to the
									// section check below.
									if (unparsedParameters.Substring (0, param2start).ToLower() == "jokerchange" && value == EffectValue.Answer)
									{
										if (card.onStage)
										{
											bool foundMatchingCard = false;
											// Check “assigned” onto marker.
											foreach (DeckCard c in player.GetCardsInLocation (GameLocation.Marker, card)) {
												if (c.name.ToLower() == funcParams [0].Trim().ToLower())
													foundMatchingCard = true;
											}
											foreach (DeckCard c in player.GetCardsInLocation (GameLocation.WaitingRoom)) {
												if (c.name.ToLower() == funcParams [0].Trim().ToLower())
													foundMatchingCard = true;
											}
											if (foundMatchingCard)
											{
												List<CardColor> cardColorOptions = new List<CardColor> ();
												// Parameters after the first are read as colours;
												// any that do not parse as CardColor are skipped.
												for (int j = 1; j < funcParams.Count; j += 1) {
													CardColor color;
													if (System.Enum.TryParse (funcParams [j], true, out color)) {
														cardColorOptions.Add (color);
													}
												}

												List<DeckCard> cardsFacing = player.GetCardsInLocation (GameLocation.Facing, card);
												// When a card faces `card`, its colour alone decides
												// the answer: 1 if it is among the options,
												// otherwise 0.
												if (cardsFacing.Count > 0) 
												{
													if (!cardColorOptions.Contains (cardsFacing [0].GetColor (null))) {
														return 0;
													} else {
														return 1;
													}
												} 
												else 
												{
													// With nothing facing, opponent cards are tallied.
													// For example, 3 opponent stage cards with 2 in the
													// options give friendly 4 and enemy 2; one level-1
													// waiting room card outside the options makes enemy
													// 3, so the result is 1. Level-0 cards in waiting
													// room and clock are not counted.
													int friendlyCrisis = 0;
													int enemyCrisis = 0;
													// Tally on stage, then waiting room, then clock
													// Stage cards count double.
													foreach (DeckCard c in player.GetCardsInLocation (GameLocation.OpponentStage)) {
														if (cardColorOptions.Contains (c.GetColor (null))) {
															friendlyCrisis += 2;
														} else {
															enemyCrisis += 2;
														}
													}
													foreach (DeckCard c in player.GetCardsInLocation (GameLocation.OpponentWaitingRoom)) {
														if (c.GetLevel(null) > 0) {
															if (cardColorOptions.Contains (c.GetColor (null))) {
																friendlyCrisis += 1;
															} else {
																enemyCrisis += 1;
															}
														}
													}
													foreach (DeckCard c in player.GetCardsInLocation (GameLocation.OpponentClock)) {
														if (c.GetLevel(null) > 0) {
															if (cardColorOptions.Contains (c.GetColor (null))) {
																friendlyCrisis += 1;
															} else {
																enemyCrisis += 1;
															}
														}
													}

													if (friendlyCrisis > enemyCrisis) {
														return 1;
													} else if (friendlyCrisis < enemyCrisis) {
														return 0;
													} else if (Random.value < 0.5f) {
														return 1;
													} else {
														return 0;
													}
												}
											}
										}
										// Reached when `card` is off stage or no named card was
										// found.
										return 0;
									}
								}
							}
						}

						// An effect section header; the first parameter carries the effect number,
						// and Given variants also carry a second, given effect number.
						if (System.Enum.TryParse (currentLine.Substring (0, openParenthesis).Trim(), true, out cardSection) && cardSection == section)
						{
							List<string> split = SplitAtCommas (unparsedParameters);
							bool functionMatches = false;
							if (section == CardSection.Event) {
								functionMatches = true;
							}
							if (section == CardSection.Auto || section == CardSection.Cont || section == CardSection.Act) 
							{
								int cardEffectNumber;
								// A first parameter that is not an integer fails to match, so the
								// whole section is excluded.
								if (int.TryParse (split [0], out cardEffectNumber)
									&& cardEffectNumber == effectNumber) {
									functionMatches = true;
								}
							}
							if (section == CardSection.AutoGivenAuto || section == CardSection.ContGivenAuto || section == CardSection.ActGivenAuto || section == CardSection.ContGivenAct) 
							{
								int cardEffectNumber;
								int givenNumber;
								if (int.TryParse (split [0], out cardEffectNumber) 
									&& int.TryParse (split [1], out givenNumber)
									&& cardEffectNumber == effectNumber
									&& givenNumber == givenEffectNumber) 
								{
									functionMatches = true;
								}
							}
							if (functionMatches) 
							{
								// Collection continues through nested lines until a "}" returns to
								// this depth; the header line itself is also checked for "="
								// below.
								returnToParenthesisLevel = currentParenthesisLevel;
								parsingCardSection = true;
							} 
							else 
							{
								excludingSection = true;
								curentSectionExculdingParenthesisLevel = currentParenthesisLevel;
							}
						}
					}

					if (parsingCardSection) 
					{
						// Value lines take the form "Name = number". The name must parse
						// case-insensitively as the requested EffectValue, and a right-hand side
						// that is not an integer leaves foundValue unchanged.
						int equalsIndex = currentLine.IndexOf ("=");
						EffectValue currentValue;
						int number;

						if (equalsIndex > 0) 
						{
							if (System.Enum.TryParse (currentLine.Substring (0, equalsIndex).Trim (), true, out currentValue) && currentValue == value) 
							{
								if (int.TryParse (currentLine.Substring (equalsIndex + 1).Trim (), out number)) {
									foundValue = number;
								} 
							}
						}
					}
				}
			}
		}

		return foundValue;
	}

	/// <summary>
	/// Returns true if `tag` parses as an AICardTags value the card already has, or if a Tag(...)
	/// line inside the card's own block matches it. The enum parse here is case-sensitive. In the
	/// file walk, Tag lines count at any depth below the card name, not only inside effect
	/// sections, provided every enclosing If guard passes for `card`.
	/// </summary>
	bool CheckCardForTag (DeckCard card, string tag)
	{
		AICardTags cardtag;
		if (System.Enum.TryParse (tag, out cardtag) && card.HasTag (cardtag)) {
			return true;
		}

		int currentParenthesisLevel = 0;
		int curentSectionExculdingParenthesisLevel = 0;
		bool excludingSection = false;
		bool excludingParenthesis = false;
		Stack<bool> excludingParenthesisStack = new Stack<bool>();

		for (int i = cardValuesStartLine; i < AIFileLines.Length; i++) 
		{
			string currentLine = AIFileLines [i];

			FileSection newSection;
			if (currentParenthesisLevel == 0 && System.Enum.TryParse (currentLine, true, out newSection) && newSection != FileSection.CardValues) 
			{
				excludingSection = true;
				curentSectionExculdingParenthesisLevel = 0;
			} 
			else if (currentLine == "{") 
			{
				currentParenthesisLevel += 1;
				excludingParenthesisStack.Push (excludingParenthesis);
			} 
			else if (currentLine == "}") 
			{
				currentParenthesisLevel -= 1;
				if (currentParenthesisLevel < 0) 
				{
					Debug.LogError ("Unexpected } in AI file");
				}

				excludingParenthesis = excludingParenthesisStack.Pop ();

				if (curentSectionExculdingParenthesisLevel == currentParenthesisLevel) 
				{
					excludingSection = false;
				}
			} 
			else if (!excludingSection) 
			{
				if (currentParenthesisLevel == 1) 
				{
					if (currentLine.ToLower() != card.name.ToLower()) 
					{
						excludingSection = true;
						curentSectionExculdingParenthesisLevel = currentParenthesisLevel;
					} 
				}
				else
				{
					// Matching "If(" ignores case; the null culture argument means the current
					// culture.
					if (currentLine.StartsWith ("If(", true, null)) 
					{
						string unparsedParameters = GetInsideOfParentheses (currentLine, currentLine.IndexOf ("("));

						if (TestIfStatement (unparsedParameters, card)) 
						{
							excludingParenthesis = false;
							continue;
						} 
						else 
						{
							// Unlike GetValueFromCardEffect this does not continue, but a line
							// beginning with "If(" cannot also begin with "Tag(", so the check
							// below is harmlessly false.
							excludingSection = true;
							curentSectionExculdingParenthesisLevel = currentParenthesisLevel;
							excludingParenthesis = true;
						}
					}
					if (currentLine.StartsWith ("Tag(", true, null)) {
						string unparsedParameters = GetInsideOfParentheses (currentLine, currentLine.IndexOf ("("));
						// Tag text is compared trimmed and case-insensitively, and the first match
						// returns at once.
						if (unparsedParameters.ToLower ().Trim () == tag.Trim ().ToLower ()) {
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the text between the "(" at startIndex and its matching ")", counting nested pairs.
	/// For example, "If(A(1,2)&gt;0)" with startIndex 2 gives "A(1,2)&gt;0". Backslashes are not
	/// escapes here. When no match is found the error is logged and "" is returned.
	/// </summary>
	static string GetInsideOfParentheses(string line, int startIndex)
	{
		if (line [startIndex] != '(') {
			throw new System.Exception ("GetInsideOfParenthesis failed because there is not a ( in index " +
				startIndex + " of " + line);
		}
		string parameterString = line.Substring (startIndex + 1);
		int openParenthesis = 0;

		for (int i = 0; i < parameterString.Length; i += 1) 
		{
			if (parameterString [i] == '(') {
				openParenthesis += 1;
			}
			if (parameterString [i] == ')') {
				if (openParenthesis == 0) {
					return parameterString.Substring (0, i);
				} else {
					openParenthesis -= 1;
				}
			}
		}

		Debug.LogError ("Unmatched parentheses in " + line);
		return "";
	}

	/// <summary>
	/// Counts the unescaped parentheses before `index`, and a ")" at `index` adds one, so closing
	/// parentheses never read as level 0 in a balanced string. For "a(b)c": index 1 gives 0, index
	/// 2 gives 1, index 3 gives 2, and index 4 gives 0. `index` must lie inside the string.
	/// </summary>
	static int GetParenthesisLevel (string line, int index)
	{
		int parenthesisLevel = 0;
		for (int i = 0; i < index; i += 1) 
		{
			// A character directly preceded by a backslash is ignored, so "\(" does not open a
			// group.
			if (i == 0 || line [i - 1] != '\\') {
				if (line [i] == '(') {
					parenthesisLevel += 1;
				}
				if (line [i] == ')') {
					parenthesisLevel -= 1;
				}
			}
		}
		if (line [index] == ')') 
		{
			if (index == 0 || line[index - 1] != '\\') {
				parenthesisLevel += 1;
			}
		}

		return parenthesisLevel;
	}

	/// <summary>
	/// Evaluates a condition string to a bool by recursion: "Not " prefix, then the first top-level
	/// &amp;&amp; or ||, then a single comparison, and finally a bare number tested for &gt; 0.
	/// </summary>
	bool TestIfStatement(string condition, DeckCard card)
	{
		condition = condition.Trim ();
		// Not covers the whole remainder, so "Not A && B" means !(A && B).
		if (condition.StartsWith ("Not ", true, null)) {
			return !TestIfStatement (condition.Substring (4), card);
		}

		// The first top-level && or || found splits the string, and the right side recurses.
		// Grouping is therefore right-to-left with no precedence: "A || B && C" is A || (B && C),
		// and "A && B || C" is A && (B || C).
		for (int i = 1; i < condition.Length - 1; i += 1) {
			if (GetParenthesisLevel (condition, i) == 0) {
				if (condition [i] == '&' && condition [i + 1] == '&') {
					if (!TestIfStatement (condition.Substring (0, i), card)) {
						return false;
					} else {
						return TestIfStatement (condition.Substring (i + 2), card);
					}
				}
				if (condition [i] == '|' && condition [i + 1] == '|') {
					if (TestIfStatement (condition.Substring (0, i), card)) {
						return true;
					} else {
						return TestIfStatement (condition.Substring (i + 2), card);
					}
				}
			}
		}

		BoolOperator op = BoolOperator.None;
		string str1 = condition;
		string str2 = "";
		// Only the first top-level comparison operator is used; everything after it becomes the
		// right operand.
		for (int j = 1; j < condition.Length - 1; j += 1) {
			if (GetParenthesisLevel (condition, j) == 0) {
				// A backslash skips the following character, so an escaped operator is not treated
				// as one.
				if (condition [j] == '\\') {
					j += 1;
				} else if (condition [j] == '=') {
					if (condition [j + 1] == '=') {
						op = BoolOperator.Equals;
						str1 = condition.Substring (0, j).Trim();
						str2 = condition.Substring (j + 2).Trim();
						break;
					}
					else
					{
						// A single "=" leaves op as None, so the whole condition is then evaluated
						// as one number.
						Debug.LogError ("Use == for comparisons in AIVersion5. " + condition);
						break;
					}
				} else if (condition [j] == '<') {
					if (condition [j + 1] == '=') {
						op = BoolOperator.LessThanOrEqual;
						str1 = condition.Substring (0, j).Trim();
						str2 = condition.Substring (j + 2).Trim();
						break;
					}
					else {
						op = BoolOperator.LessThan;
						str1 = condition.Substring (0, j).Trim();
						str2 = condition.Substring (j + 1).Trim();
						break;
					}
				} else if (condition [j] == '>') {
					if (condition [j + 1] == '=') {
						op = BoolOperator.GreaterThanOrEqual;
						str1 = condition.Substring (0, j).Trim();
						str2 = condition.Substring (j + 2).Trim();
						break;
					}
					else {
						op = BoolOperator.GreaterThan;
						str1 = condition.Substring (0, j).Trim();
						str2 = condition.Substring (j + 1).Trim();
						break;
					}
				}
			}
		}

		// A bare operand is true when positive. For example, "Stock" with 2 cards in stock is
		// true, and with 0 it is false.
		if (op == BoolOperator.None) {
			return EvaluateNumber (str1, card) > 0;
		}
		if (op == BoolOperator.Equals) {
			return EvaluateNumber (str1, card) == EvaluateNumber (str2, card);
		}
		if (op == BoolOperator.GreaterThan) {
			return EvaluateNumber (str1, card) > EvaluateNumber (str2, card);
		}
		if (op == BoolOperator.GreaterThanOrEqual) {
			return EvaluateNumber (str1, card) >= EvaluateNumber (str2, card);
		}
		if (op == BoolOperator.LessThan) {
			return EvaluateNumber (str1, card) < EvaluateNumber (str2, card);
		}
		if (op == BoolOperator.LessThanOrEqual) {
			return EvaluateNumber (str1, card) <= EvaluateNumber (str2, card);
		}
		return false;
	}

	/// <summary>
	/// Resolves a string to a number in this order: numeric literal, user variable
	/// (case-insensitive), function call, then ReadableValue name. The last two are parsed
	/// case-sensitively. Unknown names log a warning and give 0.
	/// </summary>
	float EvaluateNumber (string str, DeckCard card = null) 
	{
		float number;
		if (float.TryParse (str, out number)) {
			return number;
		}
		foreach (AIFileVariable variable in userVariables) 
		{
			if (variable.name.ToLower () == str.Trim().ToLower()) {
				return variable.value;
			}
		}

		int parenthesis = str.IndexOf ('(');
		if (parenthesis >= 0) 
		{
			IfFunction function;
			if (System.Enum.TryParse (str.Substring (0, parenthesis).Trim (), out function)) 
			{
				string unparsedParameters = GetInsideOfParentheses (str, parenthesis);

				if (function == IfFunction.DeckCardIf) {
					// DeckCardIf hands the parameters to the card's own TestIfStatement and turns
					// the bool into 1 or 0.
					if (card) {
						return card.TestIfStatement (unparsedParameters, card) ? 1 : 0;
					} else {
						Debug.LogError ("DeckCardIf cannot be used without a DeckCard to reference.");
					}
				}

				List<string> parameters = new List<string> ();
				int funcParamStart = 0;
				// Splits on top-level commas not preceded by a backslash; "A(1,2),3" becomes
				// "A(1,2)" and "3". The backslash itself stays in the parameter text.
				for (int i = 1; i < unparsedParameters.Length; i += 1) {
					if (GetParenthesisLevel(unparsedParameters, i) == 0 && unparsedParameters [i] == ',' && unparsedParameters [i - 1] != '\\') {
						parameters.Add (unparsedParameters.Substring (funcParamStart, i - funcParamStart));
						funcParamStart = i + 1;
					}
				}
				parameters.Add (unparsedParameters.Substring (funcParamStart));
				return SolveIfFunction (function, parameters, card);
			} 
			else 
			{
				Debug.LogError ("Unknown function name " + str);
			}
		} 
		else 
		{
			ReadableValue value;
			if (System.Enum.TryParse (str, out value)) {
				switch (value) {
				case (ReadableValue.Level):
					return player.level;
				case (ReadableValue.OpponentLevel):
					return player.opponent.level;
				case (ReadableValue.Stock):
					return player.stock.size;
				case (ReadableValue.OpponentStock):
					return player.opponent.stock.size;
				case (ReadableValue.Clock):
					return player.clock.size;
				case (ReadableValue.OpponentClock):
					return player.opponent.clock.size;
				case (ReadableValue.CardsInHand):
					return player.hand.size;
				case (ReadableValue.MyTurn):
					return (player.game.turnPlayer == player ? 1 : 0);
				case (ReadableValue.OpponentsTurn):
					return (player.game.turnPlayer != player ? 1 : 0);
				case (ReadableValue.StageCount):
					return player.GetCardsInLocation (GameLocation.Stage).Count;
				case (ReadableValue.BackstageCount):
					return player.GetCardsInLocation (GameLocation.BackStage).Count;
				case (ReadableValue.ClimaxInWaitingRoom):
					return player.waitingRoom.CountClimax ();
				case (ReadableValue.ClimaxInOpponentWaitingRoom):
					return player.opponent.waitingRoom.CountClimax ();
				// Both compression readings are climax fractions of a deck, not counts.
				case (ReadableValue.Compression):
					return PredictMyCompression ();
				case (ReadableValue.OpponentCompression):
					return PredictOpponentCompression ();
				// Counts standing stage cards that can move or are already in centre stage, plus
				// the hand characters the remaining stock can pay for.
				case (ReadableValue.PotentialAttackers):
					int attackerCount = 0;
					foreach (DeckCard c in player.GetCardsInLocation (GameLocation.Stage)) {
						if (c.position == CardPosition.Stand) {
							if (c.CanMove () || player.GetCardsInLocation (GameLocation.CenterStage).Contains (c)) {
								attackerCount += 1;
							}
						}
					}
					attackerCount += CountPlayableCharactersInHand ();
					return attackerCount;
				case (ReadableValue.IdealAttackers):
					attackerCount = 0;
					foreach (DeckCard c in player.GetCardsInLocation (GameLocation.Stage)) {
						if (c.position == CardPosition.Stand) {
							if (c.CanMove () || player.GetCardsInLocation (GameLocation.CenterStage).Contains (c)) {
								// Same as PotentialAttackers, except that cards in heldBackstage
								// are left out.
								if (!heldBackstage.Contains(c)) {
									attackerCount += 1;
								}
							}
						}
					}
					attackerCount += CountPlayableCharactersInHand ();
					return attackerCount;
				case (ReadableValue.FreeStock):
					return player.stock.size - TotalSavedStock ();
				case (ReadableValue.OnStage):
					// Card-specific readings from here on dereference `card`, so they need a
					// non-null card.
					return (card.onStage ? 1 : 0);
				case (ReadableValue.Unplayable):
					return (card.CanPlayFromHand () ? 0 : 1);
				case (ReadableValue.IsCharacter):
					return (card.IsCharacter () ? 1 : 0);
				case (ReadableValue.IsClimax):
					return (card.IsClimax () ? 1 : 0);
				case (ReadableValue.IsEvent):
					return (card.IsEvent () ? 1 : 0);
				case (ReadableValue.InHand):
					// True when the card sits in its owner's hand, whichever player's AI is
					// asking.
					return (card.location == card.Networkowner.hand ? 1 : 0);
				case (ReadableValue.CopiesInHand):
					int copies = 0;
					foreach (DeckCard c in player.hand.GetContents()) {
						// Matches by identity, so a card already in hand counts itself.
						if (c.GetIdentity ().SameCard (card.GetIdentity())) {
							copies += 1;
						}
					}
					return copies;
				case (ReadableValue.AttackerCount):
					int r = 0;
					foreach (DeckCard c in player.GetCardsInLocation (GameLocation.CenterStage)) {
						if (c.position == CardPosition.Stand) {
							r += 1;
						}
					}
					return r;
				case (ReadableValue.ClimaxInDeck):
					return player.deck.CountClimax ();
				case (ReadableValue.HighestOpponentPower):
					int highest = 0;
					foreach (DeckCard c in player.GetCardsInLocation (GameLocation.OpponentCenterStage)) {
						int power = c.GetPower (null);
						if (power > highest) {
							highest = power;
						}
					}
					return highest;
				case (ReadableValue.LowestOpponentPower):
					// 50000 is returned when the opponent centre stage is empty, while
					// HighestOpponentPower returns 0 in that case.
					int lowest = 50000;
					foreach (DeckCard c in player.GetCardsInLocation (GameLocation.OpponentCenterStage)) {
						int power = c.GetPower (null);
						if (power < lowest) {
							lowest = power;
						}
					}
					return lowest;
				default:
					Debug.LogWarning ("ReadableValue " + value.ToString () + " has not been coded yet.");
					return 0;
				}
			} 
			else 
			{
				Debug.LogWarning ("Unknown ReadableValue name " + str + " in " + (card == null ? "no specific card." : card.name));
				return 0;
			}
		}
		// Reached only after an unrecognised function name.
		Debug.LogWarning ("EvaluateNumber failed with " + str);
		return 0;
	}

	/// <summary>
	/// Greedy count of affordable characters, taken cheapest first from stock minus
	/// tempReservedStock. For example, with stock 5 and 1 reserved, costs 0, 1, 2 and 3 fit three
	/// cards (0+1+2=3), and the cost-3 card does not fit the 1 left.
	/// </summary>
	int CountPlayableCharactersInHand ()
	{
		int characters = 0;
		int availableStock = player.stock.size - tempReservedStock;

		foreach (DeckCard c in player.hand.GetContents().Where(card => card.IsCharacter() && card.CanPlayFromHand()).OrderBy(card => card.GetCost(null))) {
			if (availableStock >= c.GetCost ()) {
				characters += 1;
				availableStock -= c.GetCost ();
			}
		}

		return characters;
	}

	float PredictOpponentCompression ()
	{
		// If a card is known to the attacking player,
		// it was not in the deck at the start of the game.
		// Thus it does not need to be counted.

		List<DeckCard> cardsNoTLongerInDeck = player.opponent.waitingRoom.GetContents();
		// Every card gathered here is public, so it is subtracted from the pool the opponent's
		// deck is drawn from.
		foreach (DeckCard c in player.opponent.memory.GetContents()) {
			cardsNoTLongerInDeck.Add (c);
		}
		foreach (DeckCard c in player.opponent.clock.GetContents()) {
			cardsNoTLongerInDeck.Add (c);
		}
		foreach (DeckCard c in player.opponent.levelZone.GetContents()) {
			cardsNoTLongerInDeck.Add (c); // Climax cards can go here.
		}
		foreach (DeckCard c in player.GetCardsInLocation (GameLocation.OpponentStage)) {
			cardsNoTLongerInDeck.Add (c);
		}
		foreach (DeckCard c in player.opponent.hand.GetContents()) {
			if (c.locationIsKnowable) {
				cardsNoTLongerInDeck.Add (c);
			}
		}
		foreach (DeckCard c in player.opponent.stock.GetContents()) {
			if (c.locationIsKnowable) {
				cardsNoTLongerInDeck.Add (c);
			}
		}
		foreach (DeckCard c in player.opponent.GetCardsInLocation (GameLocation.AllMarkers)) {
			if (c.faceUp) {
				cardsNoTLongerInDeck.Add (c);
			}
		}

		// k counts climax cards among the public cards.
		int k = 0;
		foreach (DeckCard c in cardsNoTLongerInDeck) {
			if (c.IsClimax ()) {
				k += 1;
			}
		}

		// Because player.deck.size cancels, the divisor below equals 50 minus the number of public
		// cards.
		int unknownCards = 50 - player.deck.size - cardsNoTLongerInDeck.Count;

		// For example, 20 public cards containing 3 climaxes give (8 - 3) / 30, about 0.167.
		return (8 - k) / (float)(player.deck.size + unknownCards);
	}

	/// <summary>
	/// Fraction of climax cards in the player's own deck; an empty deck makes the divisor zero, and
	/// float division does not throw on that.
	/// </summary>
	float PredictMyCompression ()
	{
		// Since you aren’t attacking yourself, you have
		// full knowledge of the contents of your Deck, 
		// so you get to use that information.
		return player.deck.CountClimax () / (float)player.deck.size;
	}
}
