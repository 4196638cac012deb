/*
 * Declares attributes that attach metadata to code. They cover an identifier string, a display
 * name read from resources, and markers for nullability, purity, implicit use, string-format
 * parameters and path parameters. Most hold no logic and only store their constructor arguments
 * for tools or reflection to read. LocalizedDisplayNameAttribute is the one that computes
 * something: it resolves its text when the attribute instance is created.
 */
using System;
using System.ComponentModel;

using Garvanex.Infrastructure.Utililities;

namespace Garvanex.Infrastructure.Annotations
{
	/// <summary>
	/// Inherited = false, so a derived type does not report its base type's Id.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public class IdAttribute: Attribute
	{
		private readonly string _id;
		public IdAttribute(string id)
		{
			_id = id;
		}

		public string Id
		{
			get { return _id; }
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event)]
	public class LocalizedDisplayNameAttribute : DisplayNameAttribute
	{
		/// <summary>
		/// The resource lookup runs each time reflection instantiates the attribute, and whatever
		/// LookupResource returns for the key becomes the fixed DisplayName.
		/// </summary>
		public LocalizedDisplayNameAttribute(string resourceKey, Type resourceManagerProvider)
			: base(ReflectionHelpers.LookupResource(resourceManagerProvider, resourceKey))
		{
		}
	}

	/// <summary>
	/// Only one marker is allowed per target; passing false to the bool constructor lets a target
	/// state explicitly that localization is not required.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class LocalizationRequiredAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form means Required is true.
		/// </summary>
		public LocalizationRequiredAttribute() : this(true)
		{
		}

		public LocalizationRequiredAttribute(bool required)
		{
			Required = required;
		}

		[UsedImplicitly]
		public bool Required { get; private set; }

		/// <summary>
		/// Two instances are equal exactly when their Required flags match.
		/// </summary>
		public override bool Equals(object obj)
		{
			var attribute = obj as LocalizationRequiredAttribute;
			return attribute != null && attribute.Required == Required;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
	public sealed class CanBeNullAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
	public sealed class CannotApplyEqualityOperatorAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
	public sealed class InstantHandleAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	public sealed class InvokerParameterNameAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
		public NotifyPropertyChangedInvocatorAttribute()
		{
		}

		/// <summary>
		/// The argument names the parameter of the marked method that receives the property name.
		/// </summary>
		public NotifyPropertyChangedInvocatorAttribute(string parameterName)
		{
			ParameterName = parameterName;
		}

		[UsedImplicitly]
		public string ParameterName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
	public sealed class NotNullAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public class PathReferenceAttribute : Attribute
	{
		public PathReferenceAttribute()
		{
		}

		[UsedImplicitly]
		public PathReferenceAttribute([PathReference] string basePath)
		{
			BasePath = basePath;
		}

		[UsedImplicitly]
		public string BasePath { get; private set; }
	}

	/// <summary>
	/// No AttributeUsage is given, so the defaults apply: any target, one use per target,
	/// inherited.
	/// </summary>
	[MeansImplicitUse]
	public sealed class PublicAPIAttribute : Attribute
	{
		public PublicAPIAttribute()
		{
		}

		/// <summary>
		/// The comment is accepted but not stored anywhere.
		/// </summary>
		public PublicAPIAttribute(string comment)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public sealed class PureAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class StringFormatMethodAttribute : Attribute
	{
		/// <summary>
		/// Stores the name of the parameter that receives the format string.
		/// </summary>
		public StringFormatMethodAttribute(string formatParameterName)
		{
			FormatParameterName = formatParameterName;
		}

		[UsedImplicitly]
		public string FormatParameterName { get; private set; }
	}

	/// <summary>
	/// Marks a symbol that is used only through reflection or other implicit means.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class UsedImplicitlyAttribute : Attribute
	{
		public UsedImplicitlyAttribute()
			: this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
		{
		}

		public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags = ImplicitUseTargetFlags.Default)
		{
			UseKindFlags = useKindFlags;
			TargetFlags = targetFlags;
		}

		public ImplicitUseKindFlags UseKindFlags { get; private set; }

		public ImplicitUseTargetFlags TargetFlags { get; private set; }
	}

	/// <summary>
	/// Marks an attribute whose targets count as used implicitly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class MeansImplicitUseAttribute : Attribute
	{
		public MeansImplicitUseAttribute()
			: this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
		{
		}

		public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags = ImplicitUseTargetFlags.Default)
		{
			UseKindFlags = useKindFlags;
			TargetFlags = targetFlags;
		}

		public ImplicitUseKindFlags UseKindFlags { get; private set; }

		public ImplicitUseTargetFlags TargetFlags { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
	public sealed class ItemNotNullAttribute : Attribute
	{
	}
}
