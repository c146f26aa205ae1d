/*
 * Copies each instance field of an object into a new instance of T, sharing references rather than
 * cloning them. T must be the object's own type or a subclass, and T needs a parameterless
 * constructor. Fields come from the source type and its base chain; readonly and const fields are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SeltaVo.Utils
{
	internal static class ShallowCloneHelper
	{		
		static public T GetShallowCopyByReflection<T>(this object objIn)
		{
			var sourceType = objIn.GetType();
			var targetType = typeof(T);
			var info = targetType.GetTypeInfo();
			
			if (!(targetType.Equals(sourceType) || info.IsSubclassOf(sourceType)))
				throw new ArgumentException($"{targetType} is not a sublcass of {sourceType}");

			var objFields = new List<FieldInfo>();
			objFields.AddRange(sourceType.GetRuntimeFields());
			for (var baseT = sourceType.GetTypeInfo().BaseType; baseT != null; baseT = baseT.GetTypeInfo().BaseType)
			{
				foreach (var fld in baseT.GetRuntimeFields())
				{
					if (!objFields.Any(x => x.Name == fld.Name))
					{
						objFields.Add(fld);
					}
				}
			}

			var objdto = (T)Activator.CreateInstance(typeof(T));

			foreach (var field in objFields)
			{
				if(field.IsStatic || field.IsLiteral || field.IsInitOnly)
					continue;

				field.SetValue(objdto, field.GetValue(objIn));
			}
			return objdto;
		}		
	}
}
