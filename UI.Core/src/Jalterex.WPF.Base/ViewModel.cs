namespace Jalterex.WPF.Base
{
    public abstract class ViewModel : Model
    {
    }
}
