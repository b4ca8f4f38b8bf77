/*
 * The SIM PIN and PUK operations that a request can name.
 */
namespace UI.Core.Conventions
{
    public enum SimPinOperationCode
    {
        EnterPin,
        ChangePin,
        EnablePin,
        DisablePin,
        EnterPuk
    }
}
