using System;

namespace Torrozo.Triton160.Common
{
    /// <summary>
    /// Module names; ToString() of a member is the module part of data keys and the recipe store.
    /// </summary>
    public enum ModuleName
    {
        System,
        PM,
        Triton160,
        DataPump,
        Default,
    }

    public static class ModuleNameString
    {
        public static ModuleName ToEnum(string chamId)
        {
            return (ModuleName)Enum.Parse(typeof(ModuleName), chamId, true);
        }
    }
}
