namespace UI.Core.Config
{
    /// <summary>
    /// Geozone item control
    /// </summary>
    /// <seealso cref="UI.Core.Config.UiControl" />
    public sealed class GeozoneItem : UiControl
    {
    }
}
