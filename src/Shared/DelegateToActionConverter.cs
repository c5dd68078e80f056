/*
 * Lazily derives, once per delegate type T, the matching System.Action type and the parameter
 * types of T's Invoke method, cached in static fields of the closed generic class. Each property
 * calls CreateActionType while _actionType is null. When T is not a delegate, returns a value or
 * takes more than four parameters, a failure is logged and the fields stay null, so later reads
 * repeat the check.
 */
using System;
using System.Linq;

namespace Seltalia.Shared
{
	// A generic helper class that makes it easier to extract the types of the parameters of a delegate.
    public static class DelegateToActionConverter<T>
    {
        private static Type _actionType;
        private static Type[] _paramTypes;
        /// <summary>
        /// Padding for parameterless delegates, so paramTypesVoidFilled always has four slots.
        /// </summary>
        private static readonly Type[] _allVoid = new[] { typeof(void), typeof(void), typeof(void), typeof(void) };
        private static Type[] _paramTypesVoidFilled;

        public static Type actionType { get { if (_actionType == null) CreateActionType(); return _actionType; } }
        public static Type[] paramTypes { get { if (_actionType == null) CreateActionType(); return _paramTypes; } }
        public static Type[] paramTypesVoidFilled { get { if (_actionType == null) CreateActionType(); return _paramTypesVoidFilled; } }

        private static void CreateActionType()
        {
            // Reflection exceptions are logged rather than thrown, leaving the cached fields as
            // they were.
            try{
            var messagePrefix = "Cannot convert '" + typeof(T).Name + "' to an Action. ";
            if (!typeof(Delegate).IsAssignableFrom(typeof(T)))
            { LoggingBase<int>.Fail(messagePrefix + "{0} must be a delegate", typeof(T).Name); return; }
            var invoke = typeof(T).GetMethod("Invoke");
            var abort = false;
            if (invoke.ReturnType != typeof(void))
            { LoggingBase<int>.Fail(messagePrefix + "Return value of delegate type must be void"); abort = true; }
            if (invoke.GetParameters().Length > 4)
            { LoggingBase<int>.Fail(messagePrefix + "Only up to 4 parameter are supported in .NET's Action type."); abort = true; }
            if (abort) return;
            var d = typeof(T).GetMethod("Invoke");
            var parameters = d.GetParameters();
            if (parameters.Length == 0)
            {
                _paramTypes = Type.EmptyTypes;
                _paramTypesVoidFilled = _allVoid;
                _actionType = typeof(Action);
            }
            else
            {
                _paramTypes = parameters.Select(p => p.ParameterType).ToArray();
                // Example: Invoke(int, string) gives {int, string, void, void} here and
                // Action<int, string> as actionType.
                _paramTypesVoidFilled = new Type[4];
                for (int i = 0; i < _paramTypesVoidFilled.Length; i++)
                    _paramTypesVoidFilled[i] = i < _paramTypes.Length ? _paramTypes[i] : typeof(void);
                Type act = null;
                switch (_paramTypes.Length)
                {
                    case 1: act = typeof(Action<>); break;
                    case 2: act = typeof(Action<,>); break;
                    case 3: act = typeof(Action<,,>); break;
                    case 4: act = typeof(Action<,,,>); break;
                }
                // act would stay null only for a length outside 1 to 4, which the earlier checks
                // exclude.
                _actionType = act == null ? null : act.MakeGenericType(_paramTypes);
            }
            } catch (Exception ex) { LoggingBase<int>.Error(ex); }
    }
    }
}
