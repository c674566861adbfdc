/*
 * Defines the four selectable error-correction levels as an enum.
 */
namespace QRLib {
    public enum ErrorCorrectionLevelExternal {

        /// <summary>
        /// Members have no explicit values, so they take 0 through 3 in declaration order.
        /// </summary>
        L,

        M,

        Q,

        H
    }
}
