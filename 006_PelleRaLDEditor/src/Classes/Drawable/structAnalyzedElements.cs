/*
 * Declares the contact and coil kinds as two enums, each member pinned to an explicit consecutive
 * integer starting at zero.
 */
namespace PelleRa.LDEditor.Classes.Drawable {
    //Enumerator with contact types
    public enum ContactEnum {
        /// <summary>
        /// Explicit values keep each number fixed even if members are reordered.
        /// </summary>
        NormallyOpenContact = 0,
        NormallyClosedContact = 1,
        PositiveTransitionSensingContact = 2,
        NegativeTransitionSensingContact = 3
    }

    //Enumerator with coil types
    public enum CoilEnum {
        Coil = 0,
        NegatedCoil = 1,
        SetCoil = 2,
        ResetCoil = 3,
        PositiveTransitionSensingCoil = 4,
        NegativeTransitionSensingCoil = 5
    }
}
