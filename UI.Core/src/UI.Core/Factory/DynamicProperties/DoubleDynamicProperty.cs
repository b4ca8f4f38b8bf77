namespace UI.Core.Factory.DynamicProperties
{
    public class DoubleDynamicProperty : NumericDynamicPropertyBase<double>
    {
        public DoubleDynamicProperty(double value, double increament = 1, double minValue = double.MinValue, double maxValue = double.MaxValue)
            : base(value, increament, minValue, maxValue)
        {
        }
    }
}
