/*
 * Turns pre and post conditions into lines of IF/THEN/ELSE text around a body placed between the
 * two outputs. Pre conditions open a guarding IF. The post step closes that IF with an ELSE that
 * writes the safe-state assignments, then adds a check that writes them again when the post
 * conditions do not all hold. The closing lines pair with the opening IF only when both methods
 * get the same condition list.
 */
using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes
{
	using System;

	public class ConditionTranslator
	{
		public static List<string> TranslatePreConditions(List<Condition> conditions)
		{
			List<string> translatedConditions = new List<string>();
			List<Condition> preConditions = conditions.FindAll(c => c.Type == ConditionTypeEnum.Pre);

			if (preConditions.Count > 0)
			{
				// Each expression is parenthesised and joined by AND, and two or more get an outer
				// pair. So A and B give 'IF ((A) AND (B)) THEN', A alone gives 'IF (A) THEN', and
				// no pre conditions give an empty list.
				string tempPreCondition = string.Format("IF {0}", preConditions.Count > 1 ? "(" : string.Empty);
				for (int i = 0; i < preConditions.Count; i++)
				{
					tempPreCondition += string.Format("({0}){1}", preConditions[i].Expression, i < preConditions.Count - 1 ? " AND " : string.Empty);
				}

				tempPreCondition += string.Format("{0} THEN", preConditions.Count > 1 ? ")" : string.Empty);
				translatedConditions.Add(tempPreCondition);
			}

			return translatedConditions;
		}

		public static List<string> TranslatePostConditions(List<Condition> conditions, List<SafeStateValue> safeStateValues)
		{
			List<string> translatedConditions = new List<string>();

			List<Condition> preConditions = conditions.FindAll(c => c.Type == ConditionTypeEnum.Pre);
			if (preConditions.Count > 0)
			{
				translatedConditions.Add("ELSE");
				translatedConditions.AddRange(TranslateSafeState(safeStateValues));
				translatedConditions.Add("END_IF;");
			}

			List<Condition> postConditions = conditions.FindAll(c => c.Type == ConditionTypeEnum.Post);
			if (postConditions.Count > 0)
			{
				// A and B give 'IF (NOT((A) AND (B))) THEN', while A alone gives 'IF (NOT(A))
				// THEN'.
				string tempPostCondition = string.Format("IF (NOT{0}", postConditions.Count > 1 ? "(" : string.Empty);
				for (int i = 0; i < postConditions.Count; i++)
				{
					tempPostCondition += string.Format("({0}){1}", postConditions[i].Expression, i < postConditions.Count - 1 ? " AND " : string.Empty);
				}

				tempPostCondition += string.Format("{0}) THEN", postConditions.Count > 1 ? ")" : string.Empty);
				translatedConditions.Add(tempPostCondition);
				translatedConditions.AddRange(TranslateSafeState(safeStateValues));
				translatedConditions.Add("END_IF;");
			}

			return translatedConditions;
		}

		/// <summary>
		/// Writes one 'Variable := Value;' line per safe-state value, in list order; an empty list
		/// gives no lines, leaving the branch empty.
		/// </summary>
		private static List<string> TranslateSafeState(List<SafeStateValue> safeStateValues)
		{
			List<string> translatedConditions = new List<string>();

			string translatedSafeState;
			foreach (SafeStateValue safeStateValue in safeStateValues)
			{
				translatedSafeState = string.Format("{0} := {1};", safeStateValue.Variable, safeStateValue.Value);
				translatedConditions.Add(translatedSafeState);
			}

			return translatedConditions;
		}
	}
}
