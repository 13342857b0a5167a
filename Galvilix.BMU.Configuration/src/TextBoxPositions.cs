/*
 * Pairs two public integer fields, both zero until set, with no behavior.
 */
namespace Galvilix.BMU.Configuration
{
    internal class TextBoxPositions
    {
        #region Fields

        public int OriginalTop;
        public int ResizeTop;
        #endregion
    }
}
