namespace SerialPortWrapper
{
    public sealed class ResponseValue
    {
        public ResponseValue(int key, string value)
        {
            Key = key;
            Value = value;
        }

        public int Key { get; }

        public string Value { get; }

        public override string ToString() => $"{Key}:{Value}";
    }
}
