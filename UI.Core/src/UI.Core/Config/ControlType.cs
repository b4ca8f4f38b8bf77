/*
 * The editor kinds that UiControl.DetectedControlType can choose from.
 */
namespace UI.Core.Config
{
    public enum ControlType
    {
        TextBox,
        ComboBox,
        List
    }
}
