/*
 * Keeps one dynamic property per parameter id in a shared table. Each property is built from a UI
 * control description the first time it is requested and reused after that. Generation picks a
 * typed property from the control's parameter type, registers it with the messenger, and queues
 * min/max callbacks under the id of the parameter that supplies the limit. After every generation
 * attempt, the queue is drained into whichever of those properties now exist. Device responses and
 * imported configurations reset, then commit or update, each matching property, and a flag set by
 * device loads decides whether ResolveChanges returns every value or only the modified ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FMB.Portation;
using log4net;
using SerialPortWrapper;
using Jalterex.Functional;
using UI.Core.Config;
using UI.Core.Conventions;
using UI.Core.Factory.DynamicProperties;
using UI.Core.EventMessenger;

namespace UI.Core.Factory
{
    public sealed class PropertyVault
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        #region Constructors

        /// <summary>
        /// Static lock object, so the lazy creation in Default is guarded across all threads.
        /// </summary>
        private static readonly object Lock = new object();
        private static PropertyVault _default;

        /// <summary>
        /// Callbacks waiting for a property that may not exist yet, keyed by the parameter id whose
        /// property will receive them; an entry leaves once it has been attached.
        /// </summary>
        private readonly Dictionary<int, Action<dynamic>> _dependencies;

        /// <summary>
        /// Lazy shared instance using double-checked locking; because the constructor is public,
        /// other instances can still be created, each with its own table.
        /// </summary>
        public static PropertyVault Default
        {
            get
            {
                // Fast path once the instance exists, which avoids taking the lock on every read.
                if (_default != null) return _default;

                lock (Lock)
                {
                    // Checked again inside the lock, so two threads that both passed the first
                    // check create only one instance.
                    if (_default == null)
                        _default = new PropertyVault();
                }

                return _default;
            }
        }

        /// <summary>
        /// Keys are boxed int parameter ids. The Hashtable indexer returns null for a missing key,
        /// which the "as"/null checks throughout rely on.
        /// </summary>
        public Hashtable DynamicProperties { get; } = new Hashtable();

        public PropertyVault()
        {
            _dependencies = new Dictionary<int, Action<dynamic>>();
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Also resets the loaded flag, so the next ResolveChanges returns every property; pending
        /// dependencies are kept until ClearDependenciesList is called.
        /// </summary>
        public void Clear()
        {
            DynamicProperties.Clear();
            _loadedFromDevice = false;
        }

        /// <summary>
        /// Returns the stored property for the control's id if one exists; otherwise it builds one
        /// by type, and an unrecognised type yields null with nothing stored.
        /// </summary>
        public DynamicPropertyBase GenerateProperty(UiControl uiControl)
        {
            DynamicPropertyBase propertyToReturn = DynamicProperties[uiControl.ParameterId] as DynamicPropertyBase;
            if (propertyToReturn != null)
            {
                // This return comes before the try, so a cache hit does not drain the pending
                // dependencies.
                return propertyToReturn;
            }
            
            // The finally drains dependencies after every dispatch, including a null result or an
            // exception thrown by a handler or by a null ParameterType.
            try
            {
                // Lowercasing makes the match case-insensitive, so "Int32" and "INT32" both select
                // the Int32 handler.
                switch (uiControl.ParameterType.ToLower())
                {
                    case "object":
                        {
                            return HandleObjectDynamicPropertyGeneration(uiControl);
                        }


                    // All four of these type names produce a string property.
                    case "mac":
                    case "pin":
                    case "string":
                    case "lls":
                        {
                            return HandleStringDynamicPropertyGeneration(uiControl);
                        }


                    case "byte":
                        {
                            return HandleByteDynamicPropertyGeneration(uiControl);
                        }


                    case "int16":
                        {
                            return HandleInt16DynamicPropertyGeneration(uiControl);
                        }


                    case "uint16":
                        {
                            return HandleUInt16DynamicPropertyGeneration(uiControl);
                        }


                    case "int32":
                        {
                            return HandleInt32DynamicPropertyGeneration(uiControl);
                        }


                    case "uint32":
                        {
                            return HandleUInt32DynamicPropertyGeneration(uiControl);
                        }


                    case "int64":
                        {
                            return HandleInt64DynamicPropertyGeneration(uiControl);
                        }


                    case "uint64":
                        {
                            return HandleUInt64DynamicPropertyGeneration(uiControl);
                        }


                    case "float":
                        {
                            return HandleFloatDynamicPropertyGeneration(uiControl);
                        }


                    case "double":
                        {
                            return HandleDoubleDynamicPropertyGeneration(uiControl);
                        }


                    default:
                        {
                            return null;
                        }
                }
            }
            finally
            {
                //dependenci handling

                List<int> parameterIds = new List<int>();
                // Attaches each queued callback whose parameter now has a property. For example,
                // if control 10 has MaxId 20, its callback waits under key 20 and is attached once
                // property 20 is generated.
                foreach (KeyValuePair<int, Action<dynamic>> dependency in _dependencies)
                {
                    DynamicPropertyBase property = DynamicProperties[dependency.Key] as DynamicPropertyBase;

                    if (property == null)
                    {
                        continue;
                    }

                    property.AddDependency(dependency.Value);
                    parameterIds.Add(dependency.Key);
                }

                // Removal happens after the loop because changing a Dictionary while enumerating
                // it throws InvalidOperationException.
                foreach (int parameterId in parameterIds)
                {
                    _dependencies.Remove(parameterId);
                }
            }
        }

        /// <summary>
        /// Drops callbacks for parameters that were never generated, so they cannot attach to a
        /// later property with the same id.
        /// </summary>
        public void ClearDependenciesList()
        {
            _dependencies.Clear();
        }

        // Several properties may wait for the same parameter (or one for it as both its min and its max): each gets its value.
        private void AddDependency(int parameterId, Action<dynamic> dependency)
        {
            // Combining with + keeps the earlier callbacks in a multicast delegate, which invokes
            // them in the order they were added.
            _dependencies[parameterId] = _dependencies.TryGetValue(parameterId, out Action<dynamic> others) ? others + dependency : dependency;
        }

        private ObjectDynamicProperty HandleObjectDynamicPropertyGeneration(UiControl uiControl)
        {
            ObjectDynamicProperty propertyToReturn = PropertyObjectCreator.CreateObjectDynamicProperty(uiControl);
            // The property is stored before it is registered, so a later request for this id gets
            // the cached instance; no min/max dependencies apply to object properties.
            DynamicProperties.Add(uiControl.ParameterId, propertyToReturn);

            Messenger.Instance.Register(propertyToReturn, x => x.Value, uiControl.ParameterId);

            return propertyToReturn;
        }

        private StringDynamicProperty HandleStringDynamicPropertyGeneration(UiControl uiControl)
        {
            StringDynamicProperty propertyToReturn = PropertyObjectCreator.CreateStringDynamicProperty(uiControl);

            DynamicProperties.Add(uiControl.ParameterId, propertyToReturn);

            // String properties shown as lists are stored but not registered with the messenger.
            if (uiControl.DetectedControlType != ControlType.List)
            {
                Messenger.Instance.Register(propertyToReturn, x => x.Value, uiControl.ParameterId);
            }

            return propertyToReturn;
        }

        private ByteDynamicProperty HandleByteDynamicPropertyGeneration(UiControl uiControl)
        {
            ByteDynamicProperty propertyToReturn = PropertyObjectCreator.CreateByteDynamicProperty(uiControl);

            DynamicProperties.Add(uiControl.ParameterId, propertyToReturn);

            // A MinId or MaxId of 0 means "no dependency", so parameter 0 can never supply a
            // limit.
            if (uiControl.MinId != 0)
                AddDependency(uiControl.MinId, x => propertyToReturn.MinValue = x);

            if (uiControl.MaxId != 0)
                AddDependency(uiControl.MaxId, x =>
                {
                    // The closure reads uiControl.Max when the callback fires, not when it is
                    // queued. Because x is dynamic, the comparison below is resolved at runtime.
                    var max = (byte) uiControl.Max;
                    // A positive configured Max that is lower than the incoming value wins. For
                    // example, Max 100 with x 200 gives 100, x 50 gives 50, and Max 0 always takes
                    // x.
                    propertyToReturn.MaxValue = max > 0 && max < x ? max : x;
                });

            Messenger.Instance.Register(propertyToReturn, x => x.Value, uiControl.ParameterId);

            return propertyToReturn;
        }

        private Int16DynamicProperty HandleInt16DynamicPropertyGeneration(UiControl uiControl)
        {
            // Same min/max scheme as the byte handler, with the configured Max cast to short.
            Int16DynamicProperty propertyToReturn = PropertyObjectCreator.CreateInt16DynamicProperty(uiControl);

            DynamicProperties.Add(uiControl.ParameterId, propertyToReturn);

            if (uiControl.MinId != 0)
                AddDependency(uiControl.MinId, x => propertyToReturn.MinValue = x);

            if (uiControl.MaxId != 0)
                AddDependency(uiControl.MaxId, x =>
                {
                    var max = (short)uiControl.Max;
                    propertyToReturn.MaxValue = max > 0 && max < x ? max : x;
                });

            Messenger.Instance.Register(propertyToReturn, x => x.Value, uiControl.ParameterId);

            return propertyToReturn;
        }

        private UInt16DynamicProperty HandleUInt16DynamicPropertyGeneration(UiControl uiControl)
        {
            // Same min/max scheme as the byte handler, with the configured Max cast to ushort.
            UInt16DynamicProperty propertyToReturn = PropertyObjectCreator.CreateUInt16DynamicProperty(uiControl);

            DynamicProperties.Add(uiControl.ParameterId, propertyToReturn);

            if (uiControl.MinId != 0)
                AddDependency(uiControl.MinId, x => propertyToReturn.MinValue = x);

            if (uiControl.MaxId != 0)
                AddDependency(uiControl.MaxId, x =>
                {
                    var max = (ushort)uiControl.Max;
                    propertyToReturn.MaxValue = max > 0 && max < x ? max : x;
                });

            Messenger.Instance.Register(propertyToReturn, x => x.Value, uiControl.ParameterId);

            return propertyToReturn;
        }

        private Int32DynamicProperty HandleInt32DynamicPropertyGeneration(UiControl uiControl)
        {
            // Same min/max scheme as the byte handler, with the configured Max cast to int.
            Int32DynamicProperty propertyToReturn = PropertyObjectCreator.CreateInt32DynamicProperty(uiControl);

            DynamicProperties.Add(uiControl.ParameterId, propertyToReturn);

            if (uiControl.MinId != 0)
                AddDependency(uiControl.MinId, x => propertyToReturn.MinValue = x);

            if (uiControl.MaxId != 0)
                AddDependency(uiControl.MaxId, x =>
                {
                    var max = (int)uiControl.Max;
                    propertyToReturn.MaxValue = max > 0 && max < x ? max : x;
                });

            Messenger.Instance.Register(propertyToReturn, x => x.Value, uiControl.ParameterId);

            return propertyToReturn;
        }

        private UInt32DynamicProperty HandleUInt32DynamicPropertyGeneration(UiControl uiControl)
        {
            // Same min/max scheme as the byte handler, with the configured Max cast to uint.
            UInt32DynamicProperty propertyToReturn = PropertyObjectCreator.CreateUInt32DynamicProperty(uiControl);

            DynamicProperties.Add(uiControl.ParameterId, propertyToReturn);

            if (uiControl.MinId != 0)
                AddDependency(uiControl.MinId, x => propertyToReturn.MinValue = x);

            if (uiControl.MaxId != 0)
                AddDependency(uiControl.MaxId, x =>
                {
                    var max = (uint)uiControl.Max;
                    propertyToReturn.MaxValue = max > 0 && max < x ? max : x;
                });

            Messenger.Instance.Register(propertyToReturn, x => x.Value, uiControl.ParameterId);

            return propertyToReturn;
        }

        private Int64DynamicProperty HandleInt64DynamicPropertyGeneration(UiControl uiControl)
        {
            // Same min/max scheme as the byte handler, with the configured Max cast to long.
            Int64DynamicProperty propertyToReturn = PropertyObjectCreator.CreateInt64DynamicProperty(uiControl);

            DynamicProperties.Add(uiControl.ParameterId, propertyToReturn);

            if (uiControl.MinId != 0)
                AddDependency(uiControl.MinId, x => propertyToReturn.MinValue = x);

            if (uiControl.MaxId != 0)
                AddDependency(uiControl.MaxId, x =>
                {
                    var max = (long)uiControl.Max;
                    propertyToReturn.MaxValue = max > 0 && max < x ? max : x;
                });

            Messenger.Instance.Register(propertyToReturn, x => x.Value, uiControl.ParameterId);

            return propertyToReturn;
        }

        private UInt64DynamicProperty HandleUInt64DynamicPropertyGeneration(UiControl uiControl)
        {
            // Same min/max scheme as the byte handler, with the configured Max cast to ulong.
            UInt64DynamicProperty propertyToReturn = PropertyObjectCreator.CreateUInt64DynamicProperty(uiControl);

            DynamicProperties.Add(uiControl.ParameterId, propertyToReturn);

            if (uiControl.MinId != 0)
                AddDependency(uiControl.MinId, x => propertyToReturn.MinValue = x);

            if (uiControl.MaxId != 0)
                AddDependency(uiControl.MaxId, x =>
                {
                    var max = (ulong)uiControl.Max;
                    propertyToReturn.MaxValue = max > 0 && max < x ? max : x;
                });

            Messenger.Instance.Register(propertyToReturn, x => x.Value, uiControl.ParameterId);

            return propertyToReturn;
        }

        private FloatDynamicProperty HandleFloatDynamicPropertyGeneration(UiControl uiControl)
        {
            FloatDynamicProperty propertyToReturn = PropertyObjectCreator.CreateFloatDynamicProperty(uiControl);

            DynamicProperties.Add(uiControl.ParameterId, propertyToReturn);

            if (uiControl.MinId != 0)
                AddDependency(uiControl.MinId, x => propertyToReturn.MinValue = x);

            // Unlike the integer handlers, the incoming maximum is applied as-is, with no cap from
            // the control's Max.
            if (uiControl.MaxId != 0)
                AddDependency(uiControl.MaxId, x => propertyToReturn.MaxValue = x);

            Messenger.Instance.Register(propertyToReturn, x => x.Value, uiControl.ParameterId);

            return propertyToReturn;
        }

        private DoubleDynamicProperty HandleDoubleDynamicPropertyGeneration(UiControl uiControl)
        {
            DoubleDynamicProperty propertyToReturn = PropertyObjectCreator.CreateDoubleDynamicProperty(uiControl);

            DynamicProperties.Add(uiControl.ParameterId, propertyToReturn);

            if (uiControl.MinId != 0)
                AddDependency(uiControl.MinId, x => propertyToReturn.MinValue = x);

            // As with float, the dependent maximum is taken directly from the other parameter's
            // value.
            if (uiControl.MaxId != 0)
                AddDependency(uiControl.MaxId, x => propertyToReturn.MaxValue = x);

            Messenger.Instance.Register(propertyToReturn, x => x.Value, uiControl.ParameterId);

            return propertyToReturn;
        }

        /// <summary>
        /// Overwrites the caller's control with the given id before generating. The default applies
        /// whenever the control has no Default text, even when the property was already cached.
        /// </summary>
        public DynamicPropertyBase GenerateProperty(int parameterId, UiControl uiControl, object defaultValue)
        {
            uiControl.ParameterId = parameterId;
            var property = GenerateProperty(uiControl);

            if (property == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(uiControl.Default))
            {
                property.ResetToDefault(defaultValue);
                // Committing right after the reset makes the default the committed baseline rather
                // than a pending change.
                property.Commit();
            }

            return property;
        }

        #region Get requests

        /// <summary>
        /// Before any device load, every property is returned for writing; after one, only the
        /// properties whose WasModified is set are returned. The result is always Ok.
        /// </summary>
        public Result<Dictionary<int, dynamic>> ResolveChanges()
        {
            Dictionary<int, dynamic> valuesToWrite = new Dictionary<int, dynamic>();
            foreach (DictionaryEntry entry in DynamicProperties)
            {
                DynamicPropertyBase property = entry.Value as DynamicPropertyBase;

                if (property == null)
                {
                    continue;
                }

                if (!_loadedFromDevice || (_loadedFromDevice && property.WasModified))
                {
                    dynamic value = property.GetValue();
                    Log.DebugFormat("{0} changed to {1}", property.Id, value);

                    // Keyed by each property's Id rather than by the table key.
                    valuesToWrite.Add(property.Id, value);
                }
            }

            return Result.Ok(valuesToWrite);
        }

        /// <summary>
        /// Commits each given value to its property, skips ids with no property, and marks the
        /// vault as loaded even when the dictionary is empty.
        /// </summary>
        public Result UpdateVault(Dictionary<int, dynamic> propertyValues)
        {
            foreach (KeyValuePair<int, dynamic> propertyValue in propertyValues)
            {
                (DynamicProperties[propertyValue.Key] as DynamicPropertyBase)?.CommitValue(propertyValue.Value);
            }

            _loadedFromDevice = true;

            return Result.Ok();
        }

        #endregion

        /// <summary>
        /// Reset, commit and commit again over the same response. The sequence completes
        /// synchronously despite the async signature, and the result is always Ok.
        /// </summary>
        public async Task<Result> UpdatePropertyVaultWithNewValues(IEnumerable<ResponseValue> parameters)
        {
            Result result = Result.Ok();

            // Materialised once, because the sequence is walked three times.
            List<ResponseValue> set = parameters.ToList();

            foreach (var parameter in set)
            {
                // Keys are converted to int because Hashtable compares boxed values by type and
                // value, so a boxed long 5 would not find int key 5. A non-numeric or out-of-range
                // key makes Convert throw.
                DynamicPropertyBase property = DynamicProperties[Convert.ToInt32(parameter.Key)] as DynamicPropertyBase;

                if (property == null)
                {
                    continue;
                }

                // Every matching property is reset before any is committed, so each commit starts
                // from the default state regardless of response order.
                property.ResetToDefault();
            }

            foreach (var parameter in set)
            {
                DynamicPropertyBase property = DynamicProperties[Convert.ToInt32(parameter.Key)] as DynamicPropertyBase;

                if (property == null)
                {
                    continue;
                }

                property.CommitValue(parameter.Value);
            }
            //to be sure
            foreach (var parameter in set)
            {
                DynamicPropertyBase property = DynamicProperties[Convert.ToInt32(parameter.Key)] as DynamicPropertyBase;

                if (property == null)
                {
                    continue;
                }

                property.CommitValue(parameter.Value);
            }


            // After this, ResolveChanges returns only modified properties.
            _loadedFromDevice = true;

            return await TaskEx.FromResult(result);
        }

        /// <summary>
        /// Applies an imported configuration with the same reset and double-update sequence, but
        /// through UpdateValue. It leaves the loaded flag unchanged.
        /// </summary>
        public Result SetProperties(ConfigurationPortation portation)
        {
            Result result = Result.Ok();

            foreach (var item in portation.ConfigurationPortationItems)
            {
                DynamicPropertyBase property = DynamicProperties[item.Id] as DynamicPropertyBase;

                if (property == null)
                {
                    continue;
                }

                property.ResetToDefault();
            }

            foreach (var item in portation.ConfigurationPortationItems)
            {
                DynamicPropertyBase property = DynamicProperties[item.Id] as DynamicPropertyBase;

                if (property == null)
                {
                    continue;
                }

                property.UpdateValue(item.Value);
            }
            //TO BE SURE
            foreach (var item in portation.ConfigurationPortationItems)
            {
                DynamicPropertyBase property = DynamicProperties[item.Id] as DynamicPropertyBase;

                if (property == null)
                {
                    continue;
                }

                property.UpdateValue(item.Value);
            }

            return result;
        }



        /// <summary>
        /// Returns every property's value by Id, modified or not; Hashtable enumeration order is
        /// unspecified.
        /// </summary>
        public Result<Dictionary<int, dynamic>> GetCurrentValues()
        {
            Dictionary<int, dynamic> result = new Dictionary<int, dynamic>();
            foreach (DictionaryEntry entry in DynamicProperties)
            {
                DynamicPropertyBase property = entry.Value as DynamicPropertyBase;

                if (property == null)
                {
                    continue;
                }

                result.Add(property.Id, property.GetValue());
            }

            return Result.Ok(result);
        }

        #endregion
        /// <summary>
        /// False after construction and after Clear; UpdateVault and
        /// UpdatePropertyVaultWithNewValues set it, and ResolveChanges reads it.
        /// </summary>
        private bool _loadedFromDevice;
    }
}
