/*
 * Calls a method by name on a stored object through reflection, choosing among same-named
 * overloads by argument count and runtime argument types. DoAction checks IsValid, then
 * TryInvokeMember gathers candidates and FindBestMatch picks one; any failure is logged and
 * reported as false instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeltaVo.Service;

namespace SeltaVo.Utils
{
    public class ActionWithParameters
    {
        protected object Obj;
        protected string MethodName;
        protected object[] Parameters;

        public ActionWithParameters(object obj, string methodName, object[] parameters)
        {
            Obj = obj;
            MethodName = methodName;
            Parameters = parameters;
        }

        public object GetObj
        {
            get
            {
                return Obj;
            }
        }

        public virtual bool DoAction()
        {
            object result;
            return DoAction(out result);
        }

        /// <summary>
        /// Returns true only when a method was found and ran without throwing; result holds its
        /// return value, or null for a void method or on failure.
        /// </summary>
        public virtual bool DoAction(out object result)
        {
            result = null;
            if (!IsValid)
            {
                return false;
            }

            return TryInvokeMember(Obj, MethodName, Parameters, out result);
        }

        public virtual bool IsValid
        {
            get { return Obj != null && !String.IsNullOrEmpty(MethodName); }
        }

        private bool TryInvokeMember(object obj, string methodName, object[] args, out object result)
        {
            result = null;

            try
            {
                List<Type> argTypes = new List<Type>();
                if (args != null)
                {
                    // A null argument has no runtime type, so it is represented by the private
                    // TheNullObj type, which IsAssignable accepts for any parameter.
                    argTypes = args.Select(p => p == null ? typeof(TheNullObj) : p.GetType()).ToList();
                }

                int argCount = args?.Length ?? 0;
                // GetRuntimeMethods also returns non-public methods, so private methods can be
                // targeted.
                List<MethodInfo> infos = obj.GetType().GetRuntimeMethods().Where(n => n.Name == methodName && n.GetParameters().Length == argCount).ToList();

                MethodInfo info;
                if (infos == null || infos.Count == 0 || !this.FindBestMatch(infos, argTypes, out info))
                {
                    throw new Exception(String.Format("Method '{0}' not found or do not have matching parameter(s).", methodName));
                }

                // For ref parameters, Invoke writes the new values back into the args array.
                result = info.Invoke(obj, args);
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteException("ActionWithParameters", ex);
                return false;   // failed
            }
        }

        private bool FindBestMatch(List<MethodInfo> infos, List<Type> args, out MethodInfo info)
        {
            info = null;
            // A single candidate with the right count is used without checking types; with
            // several, the first whose parameter types all accept the arguments wins, in the order
            // reflection returns them.
            if (infos.Count == 1)
            {
                // we had overloaded methods with different arg count
                info = infos[0];
                return true;
            }
            else
            {
                foreach (var item in infos)
                {
                    List<Type> infoParameterTypes = item.GetParameters().Select(x => x.ParameterType).ToList();
                    if (this.IsSameArgumentType(infoParameterTypes, args))
                    {
                        info = item;
                        return true;
                    }
                }
            }

            return false;
        }

        private bool IsSameArgumentType(List<Type> a, List<Type> b)
        {
            if (a.Count == 0 && b.Count == 0)
            {
                return true;
            }
            
            // we already know we have the same amount of arguments, so we can iterate just one list
            for (int i = 0; i < a.Count; i++)
            {
                if (!this.IsAssignable(a[i], b[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsAssignable(Type a, Type b)
        {
            if (a.GetTypeInfo().IsAssignableFrom(b.GetTypeInfo()))
            {
                return true;    // derived types are assignable
            }
            else if (a.IsByRef && a.FullName.TrimEnd('&') == b.FullName)
            {
                return true;    // can a refer to b 
            }
            else if (b == typeof(TheNullObj))
            {
                return true;    // this is our hidden null object
            }

            return false;
        }

        private class TheNullObj
        {
        }
    }
}
