namespace Jalterex.Functional
{
    /// <summary>
    /// A value type with no fields, so all instances are equal.
    /// </summary>
    public struct Empty
    {
    }
}
