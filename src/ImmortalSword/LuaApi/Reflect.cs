/*
 * Static reflection helpers exposed to Lua through XLua: look up a non-public instance field by
 * name, then write a typed value into it on an object.
 */
using System;
using System.Reflection;
using XLua;

namespace ImmortalSword.LuaApi
{
    [LuaCallCSharp(GenFlag.No)]
    public static class Reflect
    {
        /// <summary>
        /// 获取实例的非公开字段
        /// </summary>
        public static FieldInfo GetPrivateField(Type type, string name)
        {
            // Returns null when no such field exists; private fields declared on base types are
            // not found this way.
            return type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Each setter fixes the boxed value's CLR type; FieldInfo.SetValue throws when it doesn't
        /// match the field's type.
        /// </summary>
        public static void SetInt32Field(object obj, FieldInfo field, int value)
        {
            field.SetValue(obj, value);
        }

        public static void SetInt16Field(object obj, FieldInfo field, short value)
        {
            field.SetValue(obj, value);
        }

        public static void SetFloatField(object obj, FieldInfo field, float value)
        {
            field.SetValue(obj, value);
        }

        public static void SetDoubleField(object obj, FieldInfo field, double value)
        {
            field.SetValue(obj, value);
        }
    }
}
