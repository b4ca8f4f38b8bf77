using System;
using System.Collections.Generic;
using System.Globalization;
using Jalterex.WPF.Base;

namespace UI.Core.Factory.DynamicProperties
{
    /// <summary>
    /// This is the untyped view of a setting. It keeps a default and a committed snapshot, and
    /// WasModified compares the current value against that snapshot.
    /// </summary>
    public abstract class DynamicPropertyBase : Model
    {
        private readonly List<Action<dynamic>> _dependencies = new List<Action<dynamic>>();
        private object _default;
        private object _committed;

        public int Id { get; set; }

        /// <summary>
        /// The values are compared boxed. Before the first Commit the snapshot is null, so any
        /// non-null value counts as modified.
        /// </summary>
        public bool WasModified => !Equals((object)GetValue(), _committed);

        public abstract dynamic GetValue();

        // Parses the text; a value that doesn't parse or is out of range leaves the property unchanged.
        public bool UpdateValue(string value) => Apply(value, true);

        public void CommitValue(object value)
        {
            UpdateValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            // The commit happens even when the update was rejected, so the unchanged current value
            // becomes the baseline.
            Commit();
        }

        public void Commit() => _committed = GetValue();

        public void ResetToDefault()
        {
            if (_default != null)
                Apply(Convert.ToString(_default, CultureInfo.InvariantCulture), false);
        }

        public void ResetToDefault(object defaultValue)
        {
            _default = defaultValue;
            ResetToDefault();
        }

        // The dependency gets this property's value now and after each change (e.g. to set another's MinValue).
        public void AddDependency(Action<dynamic> dependency)
        {
            _dependencies.Add(dependency);
            // The dependency is called at once so its target matches this value without waiting
            // for a change.
            dependency(GetValue());
        }

        protected abstract bool Apply(string text, bool validate);

        protected void NotifyDependencies()
        {
            foreach (var dependency in _dependencies)
                dependency(GetValue());
        }
    }
}
