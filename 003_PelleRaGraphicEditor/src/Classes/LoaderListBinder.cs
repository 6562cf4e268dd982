using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace PelleRa.GraphicEditor.Classes
{
	/// <summary>
	/// Lets the binary formatter build only the types that a stored LoaderList holds: the types of
	/// this assembly, lists and arrays of them, strings and primitives. Editor data that names any
	/// other type is refused with a SerializationException.
	/// </summary>
	public class LoaderListBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), Load, null);
			if (type == null || !Allowed(type))
				throw new SerializationException(string.Format("The type {0} is not allowed in editor data.", typeName));
			return type;
		}

		// only this assembly and the core library are looked in; the editors load this assembly
		// as a plug-in, where a lookup by its name does not find it
		static Assembly Load(AssemblyName name)
		{
			Assembly own = typeof(LoaderList).Assembly;
			if (name.Name == own.GetName().Name)
				return own;
			return name.Name == typeof(string).Assembly.GetName().Name ? typeof(string).Assembly : null;
		}

		static bool Allowed(Type type)
		{
			if (type.IsArray)
				return Allowed(type.GetElementType());
			if (type.IsGenericType)
				return type.GetGenericTypeDefinition() == typeof(List<>) && Allowed(type.GetGenericArguments()[0]);
			return type.Assembly == typeof(LoaderList).Assembly || type.IsPrimitive || type == typeof(string);
		}
	}
}
