/*
 * Reads property information out of lambda expressions, and resource strings by key.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Garvanex.Infrastructure.Utililities
{
	public static class ReflectionHelpers
	{
		public static PropertyInfo GetPropertyInfo(LambdaExpression expression)
		{
			var property = GetMemberExpression(expression.Body)?.Member as PropertyInfo;
			if (property == null)
				throw new ArgumentException("The expression must select a property", nameof(expression));
			return property;
		}

		public static Func<TObject, TProperty> GetGetter<TObject, TProperty>(Expression<Func<TObject, TProperty>> expression, bool nonPublic = false)
		{
			if (GetPropertyInfo(expression).GetGetMethod(nonPublic) == null)
				throw new InvalidOperationException("Unable to read property");
			return expression.Compile();
		}

		/// <summary>
		/// The dotted member path of the selector, e.g. "A.B" for x => x.A.B.
		/// </summary>
		public static string GetPropertyPath(LambdaExpression expression)
		{
			var names = new List<string>();
			for (var member = GetMemberExpression(expression.Body); member != null; member = GetMemberExpression(member.Expression))
				names.Insert(0, member.Member.Name);
			if (names.Count == 0)
				throw new ArgumentException("The expression must select a member", nameof(expression));
			return string.Join(".", names);
		}

		/// <summary>
		/// Reads the static string property named by the key from a resource class; an unknown key
		/// gives the key itself.
		/// </summary>
		public static string LookupResource(Type resourceManagerProvider, string resourceKey)
		{
			var property = resourceManagerProvider.GetProperty(resourceKey, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			return property != null && property.PropertyType == typeof(string)
				? (string)property.GetValue(null, null)
				: resourceKey;
		}

		private static MemberExpression GetMemberExpression(Expression expression)
		{
			while (expression is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
				expression = unary.Operand;
			return expression as MemberExpression;
		}
	}
}
