/*
 * Defines an internal contract for one settable value of any type.
 */
namespace UI.Core.MvvmBuilder.Interfaces
{
    internal interface IParameter
    {
        #region Properties
        /// <summary>
        /// Typed as object, so readers must cast the value.
        /// </summary>
        object Value { get; set; }
        #endregion
    }
}
