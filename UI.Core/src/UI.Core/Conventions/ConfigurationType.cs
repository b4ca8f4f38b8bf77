/*
 * The two configuration kinds that the code tells apart.
 */
namespace UI.Core.Conventions
{
    public enum ConfigurationType
    {
        Configurator,
        ConfiguratorIob
    }
}
