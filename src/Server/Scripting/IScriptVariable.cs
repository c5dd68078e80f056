/*
 * Named script variable that can clone itself and report its value type.
 */
using System;

namespace Seltalia.Server.Scripting{

    public interface IScriptVariable
    {
        string GetName();
        IScriptVariable Clone();
        
        Type GetValueType();
    }
}
