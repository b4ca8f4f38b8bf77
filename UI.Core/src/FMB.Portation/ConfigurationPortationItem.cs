namespace FMB.Portation
{
    public sealed class ConfigurationPortationItem
    {
        public int Id { get; set; }

        public string Value { get; set; }
    }
}
