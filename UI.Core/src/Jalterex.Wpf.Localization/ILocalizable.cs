namespace Jalterex.Wpf.Localization
{
    public interface ILocalizable
    {
    }
}
