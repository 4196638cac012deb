/*
 * Gives uniform untyped get and set access to a member through IAccessor.Get and IMutator.Set.
 * PropertyWrapper2 takes its getter from ReflectionHelpers and its setter from the caller.
 * PropertyWrapper and FieldWrapper use reflection and check accessibility on every call.
 * PropertyWrapper<,> layers typed delegates over that reflection path, and PropertyWrapperFactory
 * only forwards to constructors.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Garvanex.Infrastructure.Utililities
{
	public class PropertyWrapper2<TObject, TProperty> : IPropertyWrapper
	{
		/// <summary>
		/// The setter is not derived from the lambda, so the caller decides how writes happen.
		/// nonPublic affects only the getter lookup.
		/// </summary>
		public PropertyWrapper2(Expression<Func<TObject, TProperty>> propertyLambda, Action<TObject, TProperty> setter, bool nonPublic = false)
		{
			Name			= ReflectionHelpers.GetPropertyInfo(propertyLambda).Name;
			Get 			= ReflectionHelpers.GetGetter(propertyLambda, nonPublic);
			Set				= setter;
		}

		public Action<TObject, TProperty> 	Set { get; }

		public Func<TObject, TProperty> 	Get { get; }

		public string 						Name { get; }

		/// <summary>
		/// The untyped delegates cast at call time. An argument of the wrong type throws
		/// InvalidCastException, and null for a value-type TProperty throws NullReferenceException.
		/// </summary>
		Action<object, object> IMutator.	Set 	=> (o, o1) => Set((TObject)o, (TProperty)o1);

		Func<object, object> IAccessor.		Get		=> o => Get((TObject)o);
		
	}

	public class PropertyWrapper<TObject, TProperty> : PropertyWrapper
	{
		public PropertyWrapper(Expression<Func<TObject, TProperty>> propertyLambda, bool nonPublic = false)
            : base(ReflectionHelpers.GetPropertyInfo(propertyLambda), nonPublic)
		{
		}

		/// <summary>
		/// Each read of Set or Get builds a new delegate over the reflection path, so access rules
		/// apply per call.
		/// </summary>
		public Action<TObject, TProperty> 	Set => (TObject o, TProperty property) => ((IMutator)this).Set(o, property);

		public Func<TObject, TProperty> 	Get => (TObject o) => (TProperty)((IAccessor)this).Get(o);

	}

	
	public class PropertyWrapper : IPropertyWrapper
	{
		private readonly bool		_nonPublic;
		private readonly PropertyInfo _propertyInfo;

		public PropertyWrapper(PropertyInfo propertyInfo, bool nonPublic = false)
		{
			_propertyInfo	= propertyInfo;
			_nonPublic		= nonPublic;
		}

		public string Name => _propertyInfo.Name;

		/// <summary>
		/// Writes throw InvalidOperationException when the property has no setter, or when the
		/// setter is not public and nonPublic was false. Reads below apply the same rule to the
		/// getter.
		/// </summary>
		Action<object, object> IMutator.Set => (o, o1) =>
			{
				if (!_propertyInfo.CanWrite || (!_nonPublic && !_propertyInfo.SetMethod.IsPublic))
				{
					throw new InvalidOperationException("Unable to write property");
				}
				_propertyInfo.SetValue(o,o1);
			};
		       

		Func<object, object> IAccessor.Get => o =>
		{
			if (_propertyInfo.CanRead && (_nonPublic || _propertyInfo.GetMethod.IsPublic))
			{
				return _propertyInfo.GetValue(o);
			}
			throw new InvalidOperationException("Unable to read property");
		};
	}

	public class FieldWrapper : IPropertyWrapper
	{
		private readonly FieldInfo	_fieldInfo;
		private readonly bool		_nonPublic;

		public FieldWrapper(FieldInfo fieldInfo, bool nonPublic = false)
		{
			_fieldInfo		= fieldInfo;
			_nonPublic		= nonPublic;
		}

		public string Name => _fieldInfo.Name;

		/// <summary>
		/// A field has no separate accessors, so the single IsPublic check governs both reading and
		/// writing.
		/// </summary>
		Action<object, object> IMutator.Set => (o, o1) =>
			{
				if(!_nonPublic && !_fieldInfo.IsPublic)
				{
					throw new InvalidOperationException("Unable to write field");
				}
				_fieldInfo.SetValue(o,o1);
			};

		Func<object, object> IAccessor.Get => o =>
			{
				if(_nonPublic || _fieldInfo.IsPublic)
				{
					return _fieldInfo.GetValue(o);
				}
				throw new InvalidOperationException("Unable to write property");
			};
	}

	public static class PropertyWrapperFactory
	{
		public static FieldWrapper CreateFieldWrapper(FieldInfo fieldInfo, bool nonPublic = false)
		{
			return new FieldWrapper(fieldInfo, nonPublic);
		}

		public static PropertyWrapper<TObject, TProperty> CreatePropertyWrapper<TObject, TProperty>(Expression<Func<TObject, TProperty>> propertyLambda, bool nonPublic = false) where TObject : class
		{
			return new PropertyWrapper<TObject, TProperty>(propertyLambda, nonPublic);
		}

		public static PropertyWrapper CreatePropertyWrapper(PropertyInfo propertyInfo, bool nonPublic = false)
		{
			return new PropertyWrapper(propertyInfo, nonPublic);
		}
	}
}
