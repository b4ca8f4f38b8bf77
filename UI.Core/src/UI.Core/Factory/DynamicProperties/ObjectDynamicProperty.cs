/*
 * Dynamic property whose value is an untyped object; it adds only a public parameterless
 * constructor.
 */
using UI.Core.Config;

namespace UI.Core.Factory.DynamicProperties
{
    public class ObjectDynamicProperty : DynamicPropertyBase<object>
    {
        #region Constructors

        public ObjectDynamicProperty()
        {
            
        }
        
       #endregion

    }
}
