// Stand-in for the host server's assembly loader: creates classes by name or by attribute from
// the loaded assemblies and the .dll files beside the program, so that plug-ins need no
// reference.
namespace torneTec.Common.AssemblyLoader
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;

	public static class AssemblyLoad
	{
		/// <summary>
		/// Creates the class of that full name with the given constructor arguments.
		/// </summary>
		public static T CreateObject<T>(string typeName, object[] args)
		{
			Type type = FindTypes().First(candidate => candidate.FullName == typeName);
			return (T)Activator.CreateInstance(type, args);
		}

		/// <summary>
		/// Creates the first class assignable to T that carries an attribute equal to the given
		/// one; default(T) when there is none.
		/// </summary>
		public static T CreateObjectHavingAttribute<T>(Attribute attribute, object[] args)
		{
			Type type = FindTypes().FirstOrDefault(candidate => candidate.IsClass && !candidate.IsAbstract && typeof(T).IsAssignableFrom(candidate)
				&& candidate.GetCustomAttributes(attribute.GetType(), false).Contains(attribute));
			return null == type ? default(T) : (T)Activator.CreateInstance(type, args);
		}

		/// <summary>
		/// The types of the loaded assemblies first, then those of the .dll files beside the
		/// program; what cannot be loaded or read is passed over.
		/// </summary>
		private static IEnumerable<Type> FindTypes()
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type type in TypesOf(assembly))
				{
					yield return type;
				}
			}
			foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
			{
				Assembly assembly;
				try
				{
					assembly = Assembly.LoadFrom(file);
				}
				catch (Exception)
				{
					continue;
				}
				foreach (Type type in TypesOf(assembly))
				{
					yield return type;
				}
			}
		}

		private static IEnumerable<Type> TypesOf(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(type => null != type);
			}
			catch (Exception)
			{
				return Type.EmptyTypes;
			}
		}
	}
}
