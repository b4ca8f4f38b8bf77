/*
 * Observable option that pairs a key and a value with localized text. Key, Value and
 * CollectionName notify through SetProperty, and LocalizedKey asks the current language dictionary
 * to translate the composed key, passing the constructor's text as UnlocalizedValue.
 */
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;

namespace UI.Core.Factory.DynamicProperties
{
    public class SelectableDynamicPropertyBase<T> : Model, ILocalizable
    {
        private readonly string _unlocalizedText;

        private string _key;
        private T _value;
        private string _collectionName;

        public SelectableDynamicPropertyBase(string unlocalizedText)
        {
            _unlocalizedText = unlocalizedText;
        }

        public string LocalizedKey => LanguageDictionary.Current.Translate(LocalizationKey, null, UnlocalizedValue,
            new object[0]);

        public string Key { get => _key; set => SetProperty(ref _key, value); }
        public T Value { get => _value; set => SetProperty(ref _value, value); }
        public string CollectionName { get => _collectionName; set => SetProperty(ref _collectionName, value); }

        public string PropertyId => Key;
        /// <summary>
        /// Composed from three parts, so Key "mode", Value 2 and CollectionName "speeds" give
        /// "mode.2.speeds", and the tooltip key becomes "mode.2.speeds.tooltip".
        /// </summary>
        public string LocalizationKey => $"{Key}.{Value}.{CollectionName}";
        public string TooltipLocalizationKey => $"{LocalizationKey}.tooltip";
        public string UnlocalizedValue => _unlocalizedText;

        public object[] Params { get; private set; }
    }
}
