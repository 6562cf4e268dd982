/*
 * Holds a start step id, an end step id and a condition string, with a copy method and value
 * equality, so two instances holding the same three values compare equal and hash alike.
 */
namespace PelleRa.SFCEditor.Classes
{
    public class TranslationData
    {
        #region properties

        public int StartStepId { get; set; }

        public int EndStepId { get; set; }

        public string Condition { get; set; }

        #endregion

        #region public methods

        public TranslationData Clone()
        {
            return new TranslationData()
            {
                StartStepId = StartStepId,
                EndStepId = EndStepId,
                Condition = Condition,
            };
        }

        public override bool Equals(object obj)
        {
            if (obj is TranslationData other)
            {
                // Condition is compared with string ==, by content, so two null conditions count
                // as equal.
                return StartStepId == other.StartStepId && EndStepId == other.EndStepId && Condition == other.Condition;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing; a null
            // Condition adds 0, matching Equals.
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + StartStepId;
                hash = hash * 31 + EndStepId;
                hash = hash * 31 + (Condition?.GetHashCode() ?? 0);
                return hash;
            }
        }


        #endregion
    }
}
