/*
 * Adds a generic GetService that looks up typeof(T) and casts the result to T.
 */
using System;

namespace Garvanex.Infrastructure.Extensions
{
	public static class ServiceProviderExtensions
	{
		public static T GetService<T>(this IServiceProvider serviceProvider)
		{
			return (T)serviceProvider.GetService(typeof(T));
		}
	}
}
