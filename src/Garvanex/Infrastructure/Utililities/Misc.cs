/*
 * Shared static helpers: expression casting, stream copying, registry access, call-stack text,
 * random strings, version checks, directory size and copying, fluent calls, and the Windows
 * version query. Registry writes and deletes come in pairs, a throwing worker plus a Try wrapper
 * that turns any exception into false. All reads funnel into the hive-based TryGetRegistryValue,
 * which swallows errors, and the Get variants substitute a caller-supplied default when a read
 * fails.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Garvanex.Infrastructure.Utililities
{
	public static class Misc
	{
		/// <summary>
		/// Rebuilds the lambda with its body converted to object while reusing the original
		/// parameter expressions. x =&gt; x.Id of type int becomes x =&gt; (object)x.Id, still
		/// bound to the same x.
		/// </summary>
		public static Expression<Func<TInput, object>> CastToObject<TInput, TOutput>(Expression<Func<TInput, TOutput>> expression)
		{
			return Expression.Lambda<Func<TInput, object>>(Expression.Convert(expression.Body, typeof(object)), expression.Parameters);
		}
		/// <summary>
		/// Reads from the current position to the end; the input stream is not disposed here.
		/// </summary>
		public static byte[] CopyToArray(this Stream input)
		{
			using (var ms = new MemoryStream())
			{
				input.CopyTo(ms);
				return ms.ToArray();
			}
		}

      
      /// <summary>
      /// The 26 uppercase letters followed by the ten digits, usable through ToCharArray() as
      /// RandomString's allowedChars.
      /// </summary>
      public const string ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

		/// <summary>
		/// keyName is a full path starting with the root name, such as
		/// HKEY_CURRENT_USER\Software\X. A path that does not parse, a missing value or any read
		/// error yields defaultValue.
		/// </summary>
		[Localizable(false)]
		public static T GetRegistryValue<T>(string keyName, string valueName, RegistryView registryView = RegistryView.Default, T defaultValue = default(T))
		{
			T value;
			return !TryGetRegistryValue(keyName, valueName, registryView, out value) ? defaultValue : value;
		}


		/// <summary>
		/// Every exception, including the one a null keyName raises in the split, is swallowed and
		/// reported as false.
		/// </summary>
		[Localizable(false)]
        public static bool TryGetRegistryValue<T>(string keyName, string valueName, RegistryView registryView, out T value)
        {
	        try
	        {
		        RegistryHive            registryHive;
		        string                  key;
		        if(TryParseRegistryKey(keyName, out registryHive, out key))
		        {
			        return TryGetRegistryValue(registryHive, key, valueName, registryView, out value);
		        }
	        }
	        catch(Exception)
	        {
		        // ignored
	        }

	        value = default(T);
	        return false;
        }

		[Localizable(false)]
		public static T GetRegistryValue<T>(RegistryHive registryHive, string keyName, string valueName, RegistryView registryView = RegistryView.Default, T defaultValue = default(T))
		{
			return !TryGetRegistryValue<T>(registryHive, keyName, valueName, registryView, out var value) ? defaultValue : value;
		}

		/// <summary>
		/// GetValueNames is checked first so a missing value is told apart from a stored one. The
		/// cast to T must match the stored type (a REG_DWORD comes back as int), and a mismatch is
		/// caught and reported as false.
		/// </summary>
		[Localizable(false)]
		public static bool TryGetRegistryValue<T>(RegistryHive registryHive, string keyName, string valueName, RegistryView registryView, out T value)
		{
			try
			{
				using (var rk = RegistryKey.OpenBaseKey(registryHive, registryView))
				{
					using (var sk = rk.OpenSubKey(keyName))
					{
						if (sk != null && sk.GetValueNames().Contains(valueName))
						{
							value = (T)sk.GetValue(valueName);
							return true;
						}
					}
				}
			}
			catch
			{
				// ignored
			}
			value = default(T);
			return false;
		}

		/// <summary>
		/// On success the caller owns the returned subkey and must dispose it. A missing subkey or
		/// any exception gives false and null.
		/// </summary>
		[Localizable(false)]
		public static bool TryGetSubKey(RegistryHive registryHive, string keyName, RegistryView registryView, out RegistryKey value)
		{
			try
			{
				var rk = RegistryKey.OpenBaseKey(registryHive, registryView);
				value = rk.OpenSubKey(keyName);
				if(value != null)
				{
					return true;
				}
			}
			catch
			{
				// ignored
			}

			value = null;
			return false;
		}

		[Localizable(false)]
		public static bool TrySetRegistryValue(RegistryHive registryHive, string keyName, string valueName, RegistryView registryView, object value, RegistryValueKind registryValueKind = RegistryValueKind.Unknown)
		{
			try
			{
				SetRegistryValue(registryHive, keyName, valueName, registryView, value, registryValueKind);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Opens the key writable or creates it, intermediate keys included. With
		/// RegistryValueKind.Unknown, SetValue infers the kind from the .NET type of value.
		/// </summary>
		[Localizable(false)]
		public static void SetRegistryValue(RegistryHive registryHive, string keyName, string valueName, RegistryView registryView, object value, RegistryValueKind registryValueKind = RegistryValueKind.Unknown)
		{
			var baseKey 	= RegistryKey.OpenBaseKey(registryHive, registryView);
			using var regKey 	= baseKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree) ?? baseKey.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
			if (regKey == null)
			{
				throw new Exception("Unable to create registry key");
			}

			if (registryValueKind == RegistryValueKind.Unknown)
				regKey.SetValue(valueName, value);
			else
				regKey.SetValue(valueName, value, registryValueKind);
		}

		[Localizable(false)]
		public static bool TryCreateRegistryKey(RegistryHive registryHive, string keyName, RegistryView registryView)
		{
			try
			{
				CreateRegistryKey(registryHive, keyName, registryView);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Only ensures the key exists; an existing key is opened read-only and its handle is
		/// released at once.
		/// </summary>
		[Localizable(false)]
		public static void CreateRegistryKey(RegistryHive registryHive, string keyName, RegistryView registryView)
		{
			var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView);            
			using var regKey = baseKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree) ?? baseKey.CreateSubKey(keyName);
			if (regKey == null)
			{
				throw new Exception("Unable to create registry key");
			}
		}

		[Localizable(false)]
		public static bool TryDeleteRegistryValue(RegistryHive registryHive,  string keyName, string valueName, RegistryView registryView)
		{
			try
			{
				DeleteRegistryValue(registryHive, keyName, valueName, registryView);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// A missing key or a missing value is not an error, so TryDeleteRegistryValue still
		/// returns true in both cases.
		/// </summary>
		[Localizable(false)]
		public static void DeleteRegistryValue(RegistryHive registryHive, string keyName, string valueName, RegistryView registryView)
		{
			var baseKey 	= RegistryKey.OpenBaseKey(registryHive, registryView);
			using var regKey 	= baseKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
			if(regKey == null)
			{
				return;
			}
			regKey.DeleteValue(valueName, throwOnMissingValue:false);
		}

		[Localizable(false)]
		public static bool TryDeleteRegistryKey(RegistryHive registryHive,  string keyName, RegistryView registryView)
		{
			try
			{
				DeleteRegistryKey(registryHive, keyName, registryView);
				return true;
			}
			catch
			{
				return false;
			}
		}

		[Localizable(false)]
		public static void DeleteRegistryKey(RegistryHive registryHive, string keyName, RegistryView registryView)
		{
			var baseKey = RegistryKey.OpenBaseKey(registryHive, registryView);
			baseKey.DeleteSubKeyTree(keyName, throwOnMissingSubKey:false);
		}

		/// <summary>
		/// Hives are tried in order and the first hit wins. { CurrentUser, LocalMachine } lets a
		/// per-user value take precedence over a machine-wide one, and an empty sequence yields
		/// false.
		/// </summary>
		[Localizable(false)]
		public static bool TryGetRegistryValue<T>(IEnumerable<RegistryHive> registryHives, string keyName, string valueName, RegistryView registryView, out T value)
		{
			foreach (var registryHive in registryHives)
			{
				if(TryGetRegistryValue(registryHive, keyName, valueName, registryView, out value))
				{
					return true;
				}
			}
			value = default(T);
			return false;
		}
		
		[Localizable(false)]
		public static T GetRegistryValue<T>(IEnumerable<RegistryHive> registryHives, string keyName, string valueName, RegistryView registryView = RegistryView.Default, T defaultValue = default(T))
		{
			T value;
			return !TryGetRegistryValue(registryHives, keyName, valueName, registryView, out value) ? defaultValue : value;
		}

      /// <summary>
      /// Splits at the first backslash only, so HKEY_USERS\S\Software gives hive Users and key
      /// S\Software. Root names must match exactly, case included. Input with no backslash or an
      /// unknown root returns false.
      /// </summary>
      private static bool TryParseRegistryKey(string registryKey, out RegistryHive registryHive, out string key)
      {
	      var split = registryKey.Split(new [] { '\\' }, 2);
	      if(split.Length != 2)
	      {
		      registryHive  = RegistryHive.LocalMachine;
		      key           = default(string);
		      return false;
	      }
	      key		= registryKey.Substring(split[0].Length + 1);
	      switch(split[0])
	      {
		      case "HKEY_LOCAL_MACHINE":
			      registryHive = RegistryHive.LocalMachine;
			      break;
		      case "HKEY_CLASSES_ROOT":
			      registryHive = RegistryHive.ClassesRoot;
			      break;
		      case "HKEY_CURRENT_CONFIG":
			      registryHive = RegistryHive.CurrentConfig;
			      break;
		      case "HKEY_CURRENT_USER":
			      registryHive = RegistryHive.CurrentUser;
			      break;
		      case "HKEY_DYN_DATA":
			      registryHive = RegistryHive.DynData;
			      break;
		      case "HKEY_PERFORMANCE_DATA":
			      registryHive = RegistryHive.PerformanceData;
			      break;
		      case "HKEY_USERS":
			      registryHive = RegistryHive.Users;
			      break;
		      default:
			      registryHive  = RegistryHive.LocalMachine;
			      return false;
	      }
	      return true;
      }

      /// <summary>
      /// Leaves out this method's own frame plus skipFrames callers. It keeps only frames with a
      /// line number, which needs debug symbols, so without them the result is empty. Each line
      /// reads tab, file(line,column) : method.
      /// </summary>
      public static string FormatCallStack(int skipFrames = 0)
		{
			var output = new StringBuilder();
			var frames = new StackTrace(1 + skipFrames, true).GetFrames();
			if (frames == null)
			{
				return null;
			}
			foreach (var frame in frames.Where(frame => frame.GetFileLineNumber() != 0))
			{
				output.AppendFormat(CultureInfo.InvariantCulture, "\t{0}({1},{2}) : {3}", frame.GetFileName(), frame.GetFileLineNumber(), frame.GetFileColumnNumber(), frame.GetMethod()).AppendLine();
			}

			return output.ToString();
		}

		/// <summary>
		/// Removed from builds without DEBUG. Passing 1 also drops this method's frame.
		/// </summary>
		[Conditional("DEBUG")]
		public static void DebugCallStack()
		{
			Debug.WriteLine(FormatCallStack(1));
		}


      /// <summary>
      /// Draws one cryptographic random byte per character and indexes the alphabet with byte
      /// modulo its size. With 36 characters, a byte of 200 gives 200 % 36 = 20, which is U in the
      /// letter-digit set. Length zero returns an empty string.
      /// </summary>
      public static string RandomString(int length, IList<char> allowedChars)
      {
         if (length < 0)
         {
            throw new ArgumentOutOfRangeException(nameof(length), "length cannot be less than zero.");
         }
            
         if (!allowedChars.Any())
         {
            throw new ArgumentException("allowedChars may not be empty.");
         }

         var sb = new StringBuilder();
         var buff = new byte[length];

         using (var rng = new RNGCryptoServiceProvider())
         {
            rng.GetBytes(buff);
         }

         foreach (var item in buff)
         {
            sb.Append(allowedChars[item % allowedChars.Count]);  
         }

         return sb.ToString();
      }

		public static bool IsEmpty(this Version version)
		{
			return version == null || version.Major <= 0 && version.Minor <= 0 && version.Build <= 0 && version.Revision <= 0;
		}

		public static Version NewVersion(this Version version, int fieldCount)
		{
			return Version.Parse(version.ToString(fieldCount));
		}

		/// <summary>
		/// The compiler supplies the calling member's name when the argument is omitted, so a call
		/// inside Save returns "Save".
		/// </summary>
		public static string GetCallerMemberName([CallerMemberName] string name = null)
		{
			return name;
		}

      /// <summary>
      /// Sums file lengths in bytes over the whole tree; a missing directory counts as 0. Access
      /// errors from GetFiles or GetDirectories propagate.
      /// </summary>
      public static long CalculateDirectorySize(DirectoryInfo directoryInfo)
      {
         if(!directoryInfo.Exists)
         {
            return 0;
         }

         long size = directoryInfo.GetFiles().Sum(x => x.Length);
         var dis = directoryInfo.GetDirectories();
         size += dis.Sum(x => CalculateDirectorySize(x));

         return size;
      }
      ///<summary>
      /// Calculates the size of all files within the directory
      ///</summary>
      public static long CalculateDirectorySize(string path)
      {
         return CalculateDirectorySize(new DirectoryInfo(path));
      }

      /// <summary>
      /// Depth-first, creating each subdirectory under target before recursing into it. CopyTo
      /// without overwrite throws if a target file already exists.
      /// </summary>
      public static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
      {
         foreach (var dir in source.GetDirectories())
            CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
         foreach (var file in source.GetFiles())
            file.CopyTo(Path.Combine(target.FullName, file.Name));
      }

      public static void CopyFilesRecursively(string source, string target)
      {
         CopyFilesRecursively(new DirectoryInfo(source), new DirectoryInfo(target));
      }

      /// <summary>
      /// Creates the target's folder when needed and overwrites an existing file. A failure is
      /// printed to the console, then rethrown with its stack intact.
      /// </summary>
      public static void CopyFile(string source, string target)
      {
	      try
	      {
		      var dirName = Path.GetDirectoryName(target);
		      if(!string.IsNullOrEmpty(dirName) && !Directory.Exists(dirName))
		      {
			      Directory.CreateDirectory(dirName);
		      }
            File.Copy(source, target, true);
	      }
	      catch(Exception ex)
	      {
		      Console.WriteLine($"Error copying {source} to {target}: {ex.Message}");
		      throw;
	      }
      }

      /// <summary>
      /// Runs action on the object and returns the same object, so setup can be chained inside an
      /// expression, e.g. new Form().With(f =&gt; f.Text = "x").
      /// </summary>
      public static T With<T>(this T @object, Action<T> action)
	      where T : class
      {
	      action(@object);
	      return @object;
      }

      public static TResult Get<T, TResult>(this T @object, Func<T, TResult> func)
      {
	      return func(@object);
      }

		public static Version GetWindowsVersion()
		{
			var status = WinApi.RtlGetVersion(out var osVersionInfo);
			if (status != 0)
			{
				// RtlGetVersion failed; it returns an NTSTATUS and sets no last error
				throw new Win32Exception(status);
			}

			// The result has three parts; its revision stays undefined.
			return new Version((int)osVersionInfo.MajorVersion, (int)osVersionInfo.MinorVersion, (int)osVersionInfo.BuildNumber);
		}
	}
}
