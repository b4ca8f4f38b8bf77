namespace Jalterex.Wpf.Localization
{
    public interface ILocalizable
    {
        string LocalizationKey { get; }

        string UnlocalizedValue { get; }

        object[] Params { get; }
    }
}
