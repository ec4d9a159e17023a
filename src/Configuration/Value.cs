using System;
using OverStore.Configuration.Mapping;
using OverStore.Runtime.Accessors;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration
{
    /// <summary>
    /// Exposes single-value configuration of mapper
    /// 
    /// </summary>
    public sealed class Value<TInstance, TValue> : MapperElement<TInstance>
        where TInstance : class
    {
        #region Constructors
        
        /// <summary>
        /// Creates new instance of Value element.
        /// </summary>
        public Value()
        {
            
        }

        /// <summary>
        /// Creates new instance of Value element.
        /// </summary>
        public Value(string name, ITypedAccessor<TInstance, TValue> accessor)
            : base(name)
        {
            // The name goes to the base class. The parameterless constructor leaves Accessor null,
            // and GetValue or ApplyValue would then fail until it is set.
            if (accessor == null)
                throw new ArgumentNullException("accessor");

            Accessor = accessor;
        }

        /// <summary>
        /// Creates new instance of Value element.
        /// </summary>
        public Value(string name)
            : this(name, new PropertyAccessor<TInstance, TValue>(name))
        {

        }
        #endregion

        #region MapperElement members overriden
        /// <summary>
        /// Value element is used in both Save and Load process. 
        /// </summary>
        public override MapperElementUsage ElementUsage
        {
            // The element takes part in both directions: data is read from the object when saving
            // and written to it when loading.
            get
            {
                return MapperElementUsage.ExtractData | MapperElementUsage.ApplyData; 
            }
        }        
        #endregion

        #region Extra properties
        /// <summary>
        /// Gets or sets value accessor.
        /// </summary>
        public ITypedAccessor<TInstance, TValue> Accessor
        { get; set; }
        #endregion

        #region Members Overriden
        /// <summary>
        /// Gets data from object.
        /// </summary>
        public override object GetValue(TInstance instance, IPersistenceServiceProvider provider)
        {
            // Returns the raw property value with no conversion.
            return Accessor.GetValue(instance);
        }
        /// <summary>
        /// Applies data to object.
        /// </summary>
        public override void ApplyValue(TInstance instance, IRecord data, IPersistenceServiceProvider provider)
        {
            // A missing column leaves the property unchanged. A column that is present but holds a
            // value not castable to TValue throws InvalidCastException at the cast.
            object rawValue;
            // if value is not contained in result set then do not change object at all.
            if (!data.TryGetValue(Name, out rawValue)) return;

            //just get and set value.
            var value = (TValue)rawValue;
            Accessor.SetValue(instance, value);
        }
        #endregion
    }
}
