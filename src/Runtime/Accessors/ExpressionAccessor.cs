/*
 * Wraps a getter and setter delegate pair as a typed accessor for one value of TInstance. It also
 * exposes the pair through the untyped IAccessor interface. The constructor requires both
 * delegates, so neither GetValue nor SetValue ever invokes a null delegate.
 */
using System;
using OverStore.Utility.Expressions;

namespace OverStore.Runtime.Accessors
{
	public sealed class ExpressionAccessor<TInstance, TValue> : ITypedAccessor<TInstance, TValue>
		where TInstance : class
	{
		readonly Func<TInstance, TValue> _GetValueFunction;
		readonly Action<TInstance, TValue> _SetValueFunction;

		#region CTOR
		public ExpressionAccessor ( Func<TInstance, TValue> getValue, Action<TInstance, TValue> setValue )
		{
			if ( object.ReferenceEquals ( getValue, null ) )
				throw new ArgumentNullException ( "getValue" );

			if ( object.ReferenceEquals ( setValue, null ) )
				throw new ArgumentNullException ( "setValue" );

			_GetValueFunction = getValue;
			_SetValueFunction = setValue;
		}
		#endregion

		public TValue GetValue ( TInstance instance )
		{
			return ( _GetValueFunction.Invoke ( instance ) );
		}

		#region IMPL - IAccessor - SetValue
		public void SetValue ( TInstance instance, TValue value )
		{
			_SetValueFunction.Invoke ( instance, value );
		}
		#endregion
		#region IMPL - IAccessor - GetValue / SetValue
		object IAccessor.GetValue ( object instance )
		{
			return ( GetValue ( ( TInstance ) instance ) );
		}

		/// <summary>
		/// Routes through the typed interface to the public SetValue. The casts throw
		/// InvalidCastException for a wrong type, and a null value throws when TValue is a value
		/// type, because unboxing null fails.
		/// </summary>
		void IAccessor.SetValue ( object instance, object value )
		{
			( ( ITypedAccessor<TInstance, TValue> ) this ).SetValue ( ( TInstance ) instance, ( TValue ) value );
		}
		#endregion

		
	}
}
