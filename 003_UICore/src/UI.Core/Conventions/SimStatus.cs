namespace UI.Core.Conventions
{
    public enum SimStatus
    {
        Unknown,
        NotInserted,
        Ready,
        PinRequired,
        PukRequired
    }
}
